/*
 * Holds one log message with its group, optional data, stack trace, level, error type, scope, UTC
 * receive time and a sequence number. The constructor rejects a null group, a null message and any
 * level value that is not a declared LogLevel member, and properties only read afterwards. Fields
 * carry SerializeField so Unity can serialize the event. The time is kept as a long from
 * DateTime.ToBinary and turned back into a DateTime on each DateReceived read. ToString renders
 * the message and, when present, the stack trace through one static builder shared by all events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using UnityEngine;

namespace leash.core.logging
{
    [Serializable]
    public class LogEvent
    {
        static StringBuilder m_strBuilder = new StringBuilder(1024);
        /// <summary>
        /// Shared by all events. The pre-increment below gives the first event id 1, then 2, 3 and
        /// so on in construction order.
        /// </summary>
        static int s_NextMessageId = 0;
        [SerializeField]
        LogGroup m_logGroup;
        [SerializeField]
        string m_MessageStr;
        [SerializeField]
        object m_MessageData;
        [SerializeField]
        string m_Scope;
        [SerializeField]
        debug.StackTraceWrapper m_stackTraceWrapper;
        [SerializeField]
        LogLevel m_eLogLevel;
        [SerializeField]
        ErrorType m_ErrorType;
        [SerializeField]
        long m_iDateReceivedInBinary;
        [SerializeField]
        int m_MessageId;

        public LogEvent(LogGroup logGroup, string strMessage, object data, debug.StackTrace stackTrace, LogLevel eLogLevel, DateTime dateReceived, ErrorType errorType, string scope)
        {
            if (logGroup == null)
            {
                throw new ArgumentNullException("logGroup");
            }
            if (strMessage == null)
            {
                throw new ArgumentNullException("strMessage");
            }
            // Enum.IsDefined rejects cast values such as (LogLevel)99 that no member declares.
            if (!Enum.IsDefined(typeof(LogLevel), eLogLevel))
            {
                throw new ArgumentException("Log level is not valid.", "eLogLevel");
            }

            m_logGroup = logGroup;
            m_MessageStr = strMessage;
            m_MessageData = data;
            // A wrapper is created for every event, including when the trace is null; the
            // StackTrace property reads back through it.
            m_stackTraceWrapper = new debug.StackTraceWrapper(stackTrace);
            m_eLogLevel = eLogLevel;
            // ToBinary keeps the DateTimeKind, so the UTC time Emit passes comes back as UTC from
            // FromBinary.
            m_iDateReceivedInBinary = dateReceived.ToBinary();
            m_MessageId = ++s_NextMessageId;
            m_ErrorType = errorType;
            m_Scope = scope;
        }

        #region Properties

        public LogGroup LogGroup
        {
            get
            {
                return m_logGroup;
            }
        }

        public int MessageId
        {
            get
            {
                return this.m_MessageId;
            }
        }

        public string Message
        {
            get
            {
                return m_MessageStr;
            }
        }

        public object MessageData
        {
            get
            {
                return m_MessageData;
            }
        }

        public string Scope
        {
            get
            {
                return m_Scope;
            }
        }

        public debug.StackTrace StackTrace
        {
            get
            {
                return m_stackTraceWrapper.StackTrace;
            }
        }

        public LogLevel LogLevel
        {
            get
            {
                return m_eLogLevel;
            }
        }

        public ErrorType ErrorType
        {
            get
            {
                return m_ErrorType;
            }
        }

        // The DateTime of when this object was created (when the event was reported).
        public DateTime DateReceived
        {
            get
            {
                return DateTime.FromBinary(m_iDateReceivedInBinary);
            }
        }

        #endregion

        /// <summary>
        /// Returns a string that details everything in this log event, including the stack trace.
        /// </summary>
        public override string ToString()
        {
            m_strBuilder.Length = 0; //better than calling Clear() on every invocation of this method because Clear() destroys the memory buffer

            // Output is the message line, then a "Stack Trace:" line and the trace when one
            // exists, each ended by AppendLine.
            m_strBuilder.AppendLine(Message);

            // Include the stack trace, if the logging system was configured to include it.
            if (StackTrace != null)
            {
                m_strBuilder.AppendLine("Stack Trace:");
                m_strBuilder.AppendLine(StackTrace.ToString());
            }

            // Returns a copy, so later reuse of the shared builder does not alter strings already
            // returned.
            return m_strBuilder.ToString();
        }
    }
}
