/*
 * A ScriptableObject asset, creatable from the Assets menu, that holds settings only: a path, a
 * sample rate defaulting to 30, and for each character a list of clips with file name, length,
 * looping flag and timed function events.
 */
using UnityEngine;

[CreateAssetMenu]
public class MP4AnimClipGenerator : ScriptableObject
{
	[System.Serializable]
	public class CharacterAnim
	{
		[System.Serializable]
		public class AnimClip
		{
			[System.Serializable]
			public class Event
			{
				public string m_FunctionName;
				public float m_Time;
			}

			public string m_FileName;
			public float m_Length;
			public bool m_Looping;
			public Event[] m_Events;
		}

		public string m_CharacterName;
		public bool m_FindClips;
		public bool m_GenerateNewClipsOnly;
		public AnimClip[] m_Clips;
	}

	public string m_Path;
	public CharacterAnim[] m_Characters;
	public float m_SampleRate = 30.0f;
}
