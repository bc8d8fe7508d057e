// Stand-in for ClockStone Audio Toolkit's SingletonMonoBehaviour<T> (plain: finds the scene's instance or creates one on a new GameObject).
using UnityEngine;

public abstract class SingletonMonoBehaviour<T> : MonoBehaviour where T : SingletonMonoBehaviour<T>
{
	private static T s_Instance;

	public static T Instance
	{
		get
		{
			if (s_Instance == null)
			{
				s_Instance = Object.FindObjectOfType<T>();
			}
			if (s_Instance == null)
			{
				GameObject go = new GameObject(typeof(T).Name);
				s_Instance = go.AddComponent<T>();
			}
			return s_Instance;
		}
	}

	public static bool DoesInstanceExist()
	{
		if (s_Instance == null)
		{
			s_Instance = Object.FindObjectOfType<T>();
		}
		return s_Instance != null;
	}
}
