/*
 * Jumps straight to the "RestartTransition" scene as soon as the component wakes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(StageSet))]
public class RestartState : MonoBehaviour 
{
	void Awake () 
	{
		SceneManager.LoadScene("RestartTransition");
	}
}
