/*
 * A named log category whose identity is its trimmed name compared in lower case. ==, Equals and
 * GetHashCode all use the cached lower-case name, so "AI" and "ai" are equal. The constructor
 * registers each group in a static set and throws if an equal group already exists, so each name
 * can be created only once per process. IsEnabled is a settable flag serialized alongside the
 * name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace leash.core.logging
{
	[Serializable]
	public class LogGroup
	{
		private static readonly HashSet<LogGroup> s_allLogGroups = new HashSet<LogGroup>();

		[SerializeField]
		private string m_Name;

		[SerializeField]
		private bool m_Enabled;

		private string m_LowerCaseName;
		
		public LogGroup(string strName, bool bEnabled=true)
		{
			if (string.IsNullOrEmpty(strName))
			{
                throw new ArgumentException("Log group name must not be null or empty.", "strName");
			}
			else
			{
				m_Name = strName.Trim();
				m_Enabled = bEnabled;
				
				// Contains uses the overridden hash and equality, so " ui " is rejected once "UI"
				// exists. The throw comes before Add, leaving the first group registered.
				if (s_allLogGroups.Contains(this))
				{
					throw new ArgumentException("A log group with the name \"" + strName + "\" has already been created.", "strName");
				}
				s_allLogGroups.Add(this);
			}
		}

		#region Properties

		public string Name
		{
			get
			{
				return m_Name;
			}
		}

		public bool IsEnabled
		{
			get
			{
				return m_Enabled;
			}
				
			set
			{
				m_Enabled = value;
			}
		}

		/// <summary>
		/// Not serialized, so after deserialization it is rebuilt from m_Name on first use.
		/// </summary>
		private string LowerCaseName
		{
			get
			{
				if (m_LowerCaseName == null)
				{
					m_LowerCaseName = m_Name.ToLower();
				}
				
				return m_LowerCaseName;
			}
		}

		#endregion

		public override bool Equals(object obj)
		{
			var logGroup = obj as LogGroup;

			return this == logGroup;
		}

		public override int GetHashCode()
		{
			return LowerCaseName.GetHashCode();
		}

		public static bool operator ==(LogGroup logGroup1, LogGroup logGroup2)
		{
			// Treats two nulls as equal. The object casts test for null without recursing into
			// this operator.
			if (ReferenceEquals(logGroup1, logGroup2))
			{
				return true;
			}
			else if ((object)logGroup1 == null || (object)logGroup2 == null)
			{
				return false;
			}
				
			return logGroup1.LowerCaseName == logGroup2.LowerCaseName;
		}
		
		public static bool operator !=(LogGroup logGroup1, LogGroup logGroup2)
		{
			return !(logGroup1 == logGroup2);
		}
	}
}
