using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds on input: while any hold is on, isHeld is true and the puzzle takes no moves. A hold is kept
/// under an id (HoldSystem.NewID) until RemoveHold(id), or for a duration of game time, or both; the same id
/// held twice is one hold.
/// </summary>
public class HoldSystem
{
	// Time at which each hold ends (float.MaxValue: only RemoveHold ends it).
	private readonly Dictionary<Guid, float> m_Holds = new Dictionary<Guid, float>();

	public static Guid NewID
	{
		get { return Guid.NewGuid(); }
	}

	public bool isHeld
	{
		get
		{
			RemoveExpired();
			return m_Holds.Count > 0;
		}
	}

	public void Hold(Guid id)
	{
		Hold(id, float.MaxValue);
	}

	/// <summary>
	/// A hold without an id, for fDuration seconds.
	/// </summary>
	public void Hold(float fDuration)
	{
		Hold(NewID, fDuration);
	}

	public void Hold(Guid id, float fDuration)
	{
		float fEnd = (fDuration >= float.MaxValue - Time.time) ? float.MaxValue : Time.time + fDuration;
		m_Holds[id] = fEnd;
	}

	/// <summary>
	/// Ends the hold kept under id; true when there was one.
	/// </summary>
	public bool RemoveHold(Guid id)
	{
		return m_Holds.Remove(id);
	}

	private void RemoveExpired()
	{
		if (m_Holds.Count == 0)
		{
			return;
		}
		float fNow = Time.time;
		List<Guid> expired = null;
		foreach (KeyValuePair<Guid, float> hold in m_Holds)
		{
			if (hold.Value <= fNow)
			{
				if (expired == null)
				{
					expired = new List<Guid>();
				}
				expired.Add(hold.Key);
			}
		}
		if (expired != null)
		{
			foreach (Guid id in expired)
			{
				m_Holds.Remove(id);
			}
		}
	}
}
