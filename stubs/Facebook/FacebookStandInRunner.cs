// Stand-in for the Facebook SDK for Unity's plug-in GameObject ("UnityFacebookSDKPlugin"): runs the FB stand-in's callbacks on the next frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
	internal class FacebookStandInRunner : MonoBehaviour
	{
		private static readonly List<Action> s_Pending = new List<Action>();
		private static FacebookStandInRunner s_Runner;

		public static void Post(Action callback)
		{
			lock (s_Pending)
			{
				s_Pending.Add(callback);
			}
			if (s_Runner == null)
			{
				GameObject host = new GameObject("UnityFacebookSDKPlugin");
				DontDestroyOnLoad(host);
				s_Runner = host.AddComponent<FacebookStandInRunner>();
			}
		}

		public static void Clear()
		{
			lock (s_Pending)
			{
				s_Pending.Clear();
			}
		}

		private void Update()
		{
			Action[] due;
			lock (s_Pending)
			{
				due = s_Pending.ToArray();
				s_Pending.Clear();
			}
			foreach (Action callback in due)
			{
				callback();
			}
		}
	}
}
