// Stand-in helper for the EA Nimble bridge (not Nimble's API): the host/test controls of the Nimble stand-ins and the
// frame hook that delivers the SDK's asynchronous callbacks on the next frame, as the native bridge does.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class NimbleBridge_StandIn
{
	private static readonly List<Action> s_Pending = new List<Action>();
	private static NimbleBridge_StandInRunner s_Runner;

	// Clears every Nimble stand-in: catalog, transactions, listeners, recorded tracking and push calls, pending callbacks.
	public static void Reset()
	{
		lock (s_Pending)
		{
			s_Pending.Clear();
		}
		NimbleBridge_MTX.StandInReset();
		NimbleBridge_NotificationCenter.Reset();
		NimbleBridge_Tracking.StandInReset();
		NimbleBridge_SynergyIdManager.StandInReset();
		NimbleBridge_PushTNG.StandInReset();
	}

	// Delivers now the callbacks and notifications that are waiting for the next frame (for tests that do not run frames).
	public static void DeliverPending()
	{
		while (true)
		{
			List<Action> batch;
			lock (s_Pending)
			{
				if (s_Pending.Count == 0)
				{
					return;
				}
				batch = new List<Action>(s_Pending);
				s_Pending.Clear();
			}
			foreach (Action action in batch)
			{
				action();
			}
		}
	}

	internal static void Enqueue(Action action)
	{
		lock (s_Pending)
		{
			s_Pending.Add(action);
		}
		if (s_Runner == null)
		{
			GameObject go = new GameObject("NimbleBridge_StandIn");
			UnityEngine.Object.DontDestroyOnLoad(go);
			s_Runner = go.AddComponent<NimbleBridge_StandInRunner>();
		}
	}

	internal static void DeliverFrame()
	{
		List<Action> batch;
		lock (s_Pending)
		{
			if (s_Pending.Count == 0)
			{
				return;
			}
			batch = new List<Action>(s_Pending);
			s_Pending.Clear();
		}
		foreach (Action action in batch)
		{
			action();
		}
	}
}

public class NimbleBridge_StandInRunner : MonoBehaviour
{
	private void Update()
	{
		NimbleBridge_StandIn.DeliverFrame();
	}
}
