using System;
using System.Collections;
using System.Collections.Generic;
using leash.core.logging;
using UnityEngine;

/// <summary>
/// Shows one group of a screen's objects at a time. Each group names the objects that are on while it shows
/// (the objects of the other groups go off), the special cases run in order when it comes on, and the group
/// that the back button goes to from it. The starting group shows at Start. While a group comes on, input is
/// locked under m_InputLockKey (m_AllowInput is false while any lock is held). Backbutton() goes back in the
/// most recently enabled ToggleGroups that has somewhere to go back to.
/// </summary>
public class ToggleGroups : MonoBehaviour
{
	private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.UI, "ToggleGroups");

	/// <summary>
	/// A step run when a group comes on (build, label, play an animation, destroy...).
	/// </summary>
	public abstract class ToggleSpecialCase : MonoBehaviour
	{
		public abstract IEnumerator Execute();
	}

	[Serializable]
	public class Group
	{
		public string m_Name;
		public List<GameObject> m_Objects = new List<GameObject>();
		public List<ToggleSpecialCase> m_SpecialCases = new List<ToggleSpecialCase>();
		public string m_BackGroup;
	}

	/// <summary>
	/// False while a group of any ToggleGroups is coming on under an input lock.
	/// </summary>
	public static bool m_AllowInput = true;

	private static readonly List<ToggleGroups> s_Enabled = new List<ToggleGroups>();
	private static readonly HashSet<string> s_InputLocks = new HashSet<string>();

	public string m_InputLockKey;
	public string m_StartingGroup;
	public Group[] m_Groups = new Group[0];

	private Group m_Current;
	private bool m_bToggling;

	/// <summary>
	/// Goes back from the group showing to its back group; true when a ToggleGroups took the press.
	/// </summary>
	public static bool Backbutton()
	{
		for (int i = s_Enabled.Count - 1; i >= 0; i--)
		{
			ToggleGroups groups = s_Enabled[i];
			if (groups == null)
			{
				continue;
			}
			if (groups.m_bToggling)
			{
				return true;
			}
			if (groups.m_Current != null && !string.IsNullOrEmpty(groups.m_Current.m_BackGroup))
			{
				groups.StartCoroutine(groups.crToggle(groups.m_Current.m_BackGroup));
				return true;
			}
		}
		return false;
	}

	void OnEnable()
	{
		s_Enabled.Add(this);
	}

	void OnDisable()
	{
		s_Enabled.Remove(this);
		if (m_bToggling)
		{
			m_bToggling = false;
			Unlock();
		}
	}

	protected virtual void Start()
	{
		if (!string.IsNullOrEmpty(m_StartingGroup))
		{
			StartCoroutine(crToggle(m_StartingGroup));
		}
	}

	/// <summary>
	/// Adds the objects and special cases of a bridged prefab's groups to the groups of the same name here
	/// (a group not found here is added), and shows them as the group showing here says.
	/// </summary>
	internal void Join(Group[] groups)
	{
		List<Group> all = new List<Group>(m_Groups ?? new Group[0]);
		foreach (Group group in groups ?? new Group[0])
		{
			Group mine = all.Find(g => g.m_Name == group.m_Name);
			if (mine == null)
			{
				mine = new Group { m_Name = group.m_Name, m_BackGroup = group.m_BackGroup };
				all.Add(mine);
			}
			mine.m_Objects.AddRange(group.m_Objects);
			mine.m_SpecialCases.AddRange(group.m_SpecialCases);
		}
		m_Groups = all.ToArray();

		if (m_Current != null)
		{
			ShowObjects(m_Current);
		}
	}

	private IEnumerator crToggle(string sGroup)
	{
		Group group = Array.Find(m_Groups ?? new Group[0], g => g.m_Name == sGroup);
		if (group == null)
		{
			s_Log.Warning("crToggle", "{0} has no group {1}", name, sGroup);
			yield break;
		}

		m_bToggling = true;
		Lock();

		ShowObjects(group);
		m_Current = group;
		foreach (ToggleSpecialCase specialCase in group.m_SpecialCases)
		{
			if (specialCase != null)
			{
				yield return StartCoroutine(specialCase.Execute());
			}
		}

		m_bToggling = false;
		Unlock();
	}

	private void ShowObjects(Group shown)
	{
		foreach (Group group in m_Groups)
		{
			if (group == shown)
			{
				continue;
			}
			foreach (GameObject go in group.m_Objects)
			{
				if (go != null && !shown.m_Objects.Contains(go))
				{
					go.SetActive(false);
				}
			}
		}
		foreach (GameObject go in shown.m_Objects)
		{
			if (go != null)
			{
				go.SetActive(true);
			}
		}
	}

	private void Lock()
	{
		if (!string.IsNullOrEmpty(m_InputLockKey))
		{
			s_InputLocks.Add(m_InputLockKey);
			m_AllowInput = false;
		}
	}

	private void Unlock()
	{
		if (!string.IsNullOrEmpty(m_InputLockKey))
		{
			s_InputLocks.Remove(m_InputLockKey);
			m_AllowInput = s_InputLocks.Count == 0;
		}
	}
}
