/*
 * Matches log events against optional criteria: level, group, scope and a message regex. Each
 * setter also switches its criterion on, and unset criteria match anything. IsFiltered returns
 * true when all set criteria match and Exclude is true, and the inverse when Exclude is false. For
 * example, Level = Warning with Exclude true filters only Warning events; with Exclude false it
 * filters everything except Warning. A new filter with no criteria filters every event.
 */
using System;
using System.Text.RegularExpressions;

namespace leash.core.logging
{
	public class LogFilter
	{
		public LogFilter()
		{
			Exclude = true;
		}

		#region Properties

		public LogLevel Level
		{
			get
			{
				return m_BasisLogLevel;
			}
			
			set
			{
				m_BasisLogLevel = value;
				m_HasLogLevel = true;
			}
		}

		public LogGroup Group
		{
			get
			{
				return m_BasisLogGroup;
			}
			
			set
			{
				m_BasisLogGroup = value;
				m_HasLogGroup   = true;
			}
		}

		public string Scope
		{
			get
			{
				return m_BasisLogScope;
			}
			
			set
			{
				m_BasisLogScope = value;
				m_HasLogScope   = true;
			}
		}

		public bool Exclude { get; set; }

		#endregion

		public void Message(string regex)
		{
			m_BasisLogMessage = regex;
			// An invalid pattern throws from the Regex constructor before the flag is set, so the
			// message criterion stays off.
			m_Regex = new Regex(m_BasisLogMessage);
			m_HasLogMessage = true;
		}

		public bool IsFiltered(LogEvent logEvent)
		{
			return IsFiltered(logEvent.LogLevel, logEvent.LogGroup, logEvent.Scope, logEvent.Message);
		}

		public bool IsFiltered(LogLevel logLevel, LogGroup logGroup, string logScope, string logMessage)
		{
			bool pass = true;

			pass &= !m_HasLogLevel  || logLevel  == Level;
			pass &= !m_HasLogGroup  || logGroup  == Group;
			pass &= !m_HasLogScope  || string.Equals(logScope, Scope);
			pass &= !m_HasLogMessage  || (m_Regex != null && m_Regex.IsMatch(logMessage));

			if (Exclude)
			{
				return pass;
			}
			else
			{
				return !pass;
			}
		}
		
		private LogLevel m_BasisLogLevel;
		private LogGroup m_BasisLogGroup;
		private string   m_BasisLogScope;
		private string   m_BasisLogMessage;

		private Regex m_Regex;

		private bool m_HasLogLevel;
		private bool m_HasLogGroup;
		private bool m_HasLogScope;
		private bool m_HasLogMessage;
	}
}
