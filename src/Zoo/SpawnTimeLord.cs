using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Timed tasks run on a MonoBehaviour: a task runs its pre-task at once, its on-task after its duration, then
/// its post-task; IsRunning tells whether it is still running for that owner.
/// </summary>
public static class SpawnTimeLord
{
	public delegate void PostTask();

	public class Task
	{
		private readonly Action m_PreTask;
		private readonly PostTask m_PostTask;
		private readonly float m_fDuration;
		private readonly Action<Task> m_OnTask;
		private readonly HashSet<MonoBehaviour> m_RunningOwners = new HashSet<MonoBehaviour>();

		public Task(Action preTask, float fDuration, Action<Task> onTask = null)
		{
			m_PreTask = preTask;
			m_fDuration = fDuration;
			m_OnTask = onTask;
		}

		public Task(PostTask postTask, float fDuration, Action<Task> onTask = null)
		{
			m_PostTask = postTask;
			m_fDuration = fDuration;
			m_OnTask = onTask;
		}

		public void Execute(MonoBehaviour owner)
		{
			if (m_RunningOwners.Contains(owner))
			{
				return;
			}
			m_RunningOwners.Add(owner);
			owner.StartCoroutine(crRun(owner));
		}

		public bool IsRunning(MonoBehaviour owner)
		{
			return m_RunningOwners.Contains(owner);
		}

		private IEnumerator crRun(MonoBehaviour owner)
		{
			try
			{
				if (m_PreTask != null)
				{
					m_PreTask();
				}

				if (m_fDuration > 0f)
				{
					yield return new WaitForSeconds(m_fDuration);
				}

				if (m_OnTask != null)
				{
					m_OnTask(this);
				}

				if (m_PostTask != null)
				{
					m_PostTask();
				}
			}
			finally
			{
				m_RunningOwners.Remove(owner);	// also when a task throws, so the owner can run it again
			}
		}
	}
}
