/*
 * Holds the speech text that MapCharacter shows for a character placed at this node.
 */
using UnityEngine;
using ProtoBuf;

public class MapCharacterSpeech : MonoBehaviour
{
	public string m_CharacterSpeech;
	
	void Start ()
	{
	}
}
