using System;
using System.Collections.Generic;
using leash.core.logging;
using UnityEngine;

/// <summary>
/// The sprites that show each gift type, per place they are shown. Loaded from Resources/GiftDisplayRes.
/// </summary>
public class GiftDisplayRes : ScriptableObject
{
	public enum Context
	{
		HiddenReveal
	}

	[Serializable]
	public class GiftDisplay
	{
		public Context m_Context;
		public zFriendFlixUser.GiftTypes m_GiftType;
		public Sprite m_Sprite;
	}

	private const string kResourcePath = "GiftDisplayRes";

	private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.UI, "GiftDisplayRes");

	public List<GiftDisplay> m_GiftDisplays;

	/// <summary>
	/// The shipped GiftDisplayRes; when it is missing (an error is logged), an empty one that shows no sprites.
	/// </summary>
	public static GiftDisplayRes LoadResource()
	{
		GiftDisplayRes res = AIUtils.LoadRes<GiftDisplayRes>(kResourcePath, true);
		return (res != null) ? res : CreateInstance<GiftDisplayRes>();
	}

	public Sprite GetDisplaySprite(Context eContext, zFriendFlixUser.GiftTypes eGiftType)
	{
		if (m_GiftDisplays != null)
		{
			foreach (GiftDisplay display in m_GiftDisplays)
			{
				if (display.m_Context == eContext && display.m_GiftType == eGiftType)
				{
					return display.m_Sprite;
				}
			}
		}

		s_Log.Warning("GetDisplaySprite", "No sprite for gift {0} in context {1}", eGiftType, eContext);
		return null;
	}
}
