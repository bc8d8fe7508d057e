using System.Collections.Generic;
using System.Globalization;
using leash.core.logging;
using UnityEngine;

/// <summary>
/// The check-in test: a simulation that plays a fixed list of levels one after the other. The list is the
/// text asset kCheckinTestDataPath in Resources/, its level numbers (1-based) separated by commas, spaces or
/// lines. GetNextCheckinTestLevel answers the level to play, -1 once the list is done (or when there is none);
/// AdvanceCheckinTest moves on after a round.
/// </summary>
public class CheckInTestManager : Singleton<CheckInTestManager>
{
	private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.Util, "CheckInTestManager");

	public const string kCheckinTestDataPath = "Test/CheckinTestLevels";

	private readonly List<int> m_Levels = new List<int>();
	private int m_nCurrent;

	public void LoadCheckinTestData()
	{
		m_Levels.Clear();
		m_nCurrent = 0;

		TextAsset data = Resources.Load<TextAsset>(kCheckinTestDataPath);
		if (data == null || string.IsNullOrEmpty(data.text))
		{
			s_Log.Warning("LoadCheckinTestData", "No check-in test levels at {0}", kCheckinTestDataPath);
			return;
		}

		foreach (string item in data.text.Split(new char[] { ',', ' ', '\t', '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries))
		{
			int level;
			if (int.TryParse(item, NumberStyles.Integer, CultureInfo.InvariantCulture, out level))
			{
				m_Levels.Add(level);
			}
			else
			{
				s_Log.Warning("LoadCheckinTestData", "'{0}' is not a level number", item);
			}
		}
		s_Log.Info("LoadCheckinTestData", "{0} check-in test levels", m_Levels.Count);
	}

	public int GetNextCheckinTestLevel()
	{
		return (m_nCurrent < m_Levels.Count) ? m_Levels[m_nCurrent] : -1;
	}

	public void AdvanceCheckinTest()
	{
		if (m_nCurrent < m_Levels.Count)
		{
			m_nCurrent++;
		}
	}
}
