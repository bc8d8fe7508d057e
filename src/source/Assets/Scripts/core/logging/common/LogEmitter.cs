/*
 * Turns level-specific logging calls into LogEvent objects for LogManager. Each public level
 * method carries a Conditional attribute, so with its symbol undefined the call and its argument
 * evaluation are compiled out. Remaining calls reach Emit, which runs this emitter's filters,
 * writes a "[scope.method] " prefix, formats the message, optionally captures a stack trace and
 * passes the event with the optional logger-type list to LogManager.Instance.OutputLogEvent. The
 * fluent setters change this instance and return it for chaining. Attached data lasts for one
 * emitted event, and one StringBuilder per instance is reused by every Emit call.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Runtime.CompilerServices;
using UnityEngine;
using leash.core.debug;
using Diagnostics = System.Diagnostics;

namespace leash.core.logging
{
	public sealed class LogEmitter
	{
		public LogEmitter(LogGroup logGroup, string logScope = null)
		{
			m_Group   = logGroup;
			m_Scope   = logScope;
			m_Data    = null;
			m_Emit    = null;
			m_LoggerTypes = null;
			m_Filters = null;
		}

		/// <summary>
		/// Copies the array into a fresh list, so later WithLogger or WithoutLogger calls change
		/// only this emitter's list. An empty array gives an empty list, not null.
		/// </summary>
		public LogEmitter(LogGroup logGroup, string logScope, params System.Type[] supportedLoggers) : this(logGroup, logScope)
		{
			m_LoggerTypes = new List<System.Type>();
			for (int i = 0; i < supportedLoggers.Length; i++)
			{
				m_LoggerTypes.Add(supportedLoggers[i]);
			}
		}

		#region Logging

		#region Error

		/// <summary>
		/// Without ENABLE_LOG_ERROR defined, calls to this method are removed at compile time,
		/// arguments included. Each level below works the same way with its own symbol.
		/// </summary>
		[Diagnostics.Conditional("ENABLE_LOG_ERROR")]
		public void Error(string method, string format, params object[] args)
		{
			Error(ErrorType.Gameplay, method, format, args);
		}

		[Diagnostics.Conditional("ENABLE_LOG_ERROR")]
		public void Error(ErrorType errorType, string method, string format, params object[] args)
		{
			Emit(LogLevel.Error, method, format, args);
		}
		#endregion

		#region Assert

		[Diagnostics.Conditional("ENABLE_LOG_ERROR")]
		public void Assert(bool condition, string method, string format, params object[] args)
		{
			if (!condition)
			{
				Emit(LogLevel.Error, method, format, args);
			}
		}

		[Diagnostics.Conditional("ENABLE_LOG_ERROR")]
		public void Assert(bool condition, string method, string format)
		{
			if (!condition)
			{
				Emit(LogLevel.Error, method, format, null);
			}
		}

		/// <summary>
		/// The fixed-arity overloads pass their arguments unrolled with a count instead of a params
		/// array. This lets FormatAndAppendMessage borrow a pooled array rather than allocate one
		/// per call.
		/// </summary>
		[Diagnostics.Conditional("ENABLE_LOG_ERROR")]
		public void Assert(bool condition, string method, string format, object arg0)
		{
			if (!condition)
			{
				Emit(LogLevel.Error, method, format, null, 1, arg0);
			}
		}

		[Diagnostics.Conditional("ENABLE_LOG_ERROR")]
		public void Assert(bool condition, string method, string format, object arg0, object arg1)
		{
			if (!condition)
			{
				Emit(LogLevel.Error, method, format, null, 2, arg0, arg1);
			}
		}

		#endregion

		#region Warning

		[Diagnostics.Conditional("ENABLE_LOG_WARNING")]
		public void Warning(string method, string format, params object[] args)
		{
			Emit(LogLevel.Warning, method, format, args);
		}

		#endregion

		#region Info

		[Diagnostics.Conditional("ENABLE_LOG_INFO")]
		public void Info(string method, string format, params object[] args)
		{
			Emit(LogLevel.Info, method, format, args);
		}

		[Diagnostics.Conditional("ENABLE_LOG_INFO")]
		public void Info(string method, string format)
		{
			// With null args and no unrolled count, the format text is appended verbatim, so
			// braces in it are not treated as placeholders.
			Emit(LogLevel.Info, method, format, null);
		}

		[Diagnostics.Conditional("ENABLE_LOG_INFO")]
		public void Info(string method, string format, object arg0)
		{
			Emit(LogLevel.Info, method, format, null, 1, arg0);
		}

		[Diagnostics.Conditional("ENABLE_LOG_INFO")]
		public void Info(string method, string format, object arg0, object arg1)
		{
			Emit(LogLevel.Info, method, format, null, 2, arg0, arg1);
		}

		#endregion

		#region Debug

		[Diagnostics.Conditional("ENABLE_LOG_DEBUG")]
		public void Debug(string method, string format, params object[] args)
		{
			Emit(LogLevel.Debug, method, format, args);
		}

		[Diagnostics.Conditional("ENABLE_LOG_DEBUG")]
		public void Debug(string method, string format)
		{
			Emit(LogLevel.Debug, method, format, null);
		}

		[Diagnostics.Conditional("ENABLE_LOG_DEBUG")]
		public void Debug(string method, string format, object arg0)
		{
			Emit(LogLevel.Debug, method, format, null, 1, arg0);
		}

		[Diagnostics.Conditional("ENABLE_LOG_DEBUG")]
		public void Debug(string method, string format, object arg0, object arg1)
		{
			Emit(LogLevel.Debug, method, format, null, 2, arg0, arg1);
		}

		#endregion

		#region Verbose

		[Diagnostics.Conditional("ENABLE_LOG_VERBOSE")]
		public void Verbose(string method, string format, params object[] args)
		{
			Emit(LogLevel.Verbose, method, format, args);
		}

		[Diagnostics.Conditional("ENABLE_LOG_VERBOSE")]
		public void Verbose(string method, string format)
		{
			Emit(LogLevel.Verbose, method, format, null);
		}

		[Diagnostics.Conditional("ENABLE_LOG_VERBOSE")]
		public void Verbose(string method, string format, object arg0)
		{
			Emit(LogLevel.Verbose, method, format, null, 1, arg0);
		}

		[Diagnostics.Conditional("ENABLE_LOG_VERBOSE")]
		public void Verbose(string method, string format, object arg0, object arg1)
		{
			Emit(LogLevel.Verbose, method, format, null, 2, arg0, arg1);
		}

		#endregion
		#endregion
		#region Mutability

		/// <summary>
		/// Creates the list on first use; the same type can be added more than once.
		/// </summary>
		public LogEmitter WithLogger(System.Type type)
		{
			if (m_LoggerTypes == null)
			{
				m_LoggerTypes = new List<System.Type>(1);
			}
			m_LoggerTypes.Add(type);

			return this;
		}

		public LogEmitter WithoutLogger(System.Type type)
		{
			if (m_LoggerTypes != null)
			{
				// List.Remove drops only the first matching entry and does nothing if the type is
				// absent.
				m_LoggerTypes.Remove(type);
			}

			return this;
		}

		public LogEmitter SetGroup(LogGroup g)
		{
			m_Group = g;

			return this;
		}

		public LogEmitter SetScope(string s)
		{
			m_Scope = s;

			return this;
		}

		/// <summary>
		/// Filters accumulate, and IsLogged drops an event as soon as any one of them reports it
		/// filtered.
		/// </summary>
		public LogEmitter Filter(LogFilter filter)
		{
			if (m_Filters == null)
			{
				m_Filters = new List<LogFilter>(1);
			}

			m_Filters.Add(filter);

			return this;
		}

		/// <summary>
		/// Attached only to the next event that passes the filters, since Emit clears the field
		/// after emitting. Filtered calls leave it in place.
		/// </summary>
		public LogEmitter Data(IDictionary<string, object> data)
		{
			m_Data = data;

			return this;
		}

		/// <summary>
		/// Copies the string dictionary and nests it under one key. For example, Data("ctx", {"a":
		/// "1"}) sets the payload to {"ctx": {"a": "1"}}, replacing any earlier data.
		/// </summary>
		public LogEmitter Data(string named, IDictionary<string, string> data)
		{
			var dict = new Dictionary<string, object>();
			foreach (var kvp in data)
			{
				dict.Add(kvp.Key, kvp.Value);
			}

			m_Data = new Dictionary<string, object>();
			m_Data.Add(named, dict);

			return this;
		}

		#endregion
		#region Implementation

		/// <summary>
		/// Static pools shared by all emitters, one per argument count. Return rejects arrays of
		/// any other length.
		/// </summary>
		private static readonly ObjectArrayPool m_SingleObjectArrays = new ObjectArrayPool(1);
		private static readonly ObjectArrayPool m_DoubleObjectArrays = new ObjectArrayPool(2);
		private static readonly ObjectArrayPool m_TripleObjectArrays = new ObjectArrayPool(3);

		private void Emit(LogLevel level, string method, string format, object[] args, int unrolledArgLen = 0, object arg0 = null, object arg1 = null, object arg2 = null)
		{
			Emit(level, ErrorType.Gameplay, method, format, args, unrolledArgLen, arg0, arg1, arg2);
		}

		private void Emit(LogLevel level, ErrorType errorType, string method, string format, object[] args, int unrolledArgLen = 0, object arg0 = null, object arg1 = null, object arg2 = null)
		{
			// Filters run before any string work, so a filtered call costs no formatting or stack
			// capture.
			bool isLogged = IsLogged(level, format);
			if (isLogged)
			{
				InitStringBuilder();

				// Scope "Net" with method "Connect" gives "[Net.Connect] ". Only one of them gives
				// "[Net] " or "[Connect] ", and neither gives no prefix.
				bool hasScope = !string.IsNullOrEmpty(m_Scope);
				bool hasMethod = !string.IsNullOrEmpty(method);
				if (hasScope && hasMethod)
				{
					m_Emit.AppendFormat("[{0}.{1}] ", m_Scope, method);
				}
				else if (hasScope)
				{
					m_Emit.AppendFormat("[{0}] ", m_Scope);
				}
				else if (hasMethod)
				{
					m_Emit.AppendFormat("[{0}] ", method);
				}

				FormatAndAppendMessage(m_Emit, format, args, arg0, arg1, arg2, unrolledArgLen);

				bool shouldIncludeStackTrace = true;
				// Whether a stack trace is captured follows the LogManager's LogStackTrace flag.
				shouldIncludeStackTrace = LogManager.Instance.IsLogged(LogFlags.LogStackTrace);

				// Skipping two frames drops both Emit overloads, so the trace starts at the public
				// level method such as Info.
				var stackTrace = shouldIncludeStackTrace ? new Diagnostics.StackTrace(2, true) : null;
				var actualStackTrace = (stackTrace == null) ? null : new global::leash.core.debug.StackTrace(stackTrace);

				// ToString copies the builder's text, so clearing the builder on the next call
				// leaves this event's message unchanged.
				LogEvent logEvent = new LogEvent(this.m_Group, m_Emit.ToString(), m_Data, actualStackTrace, level, DateTime.UtcNow, errorType, m_Scope);
				LogManager.Instance.OutputLogEvent(logEvent, m_LoggerTypes);
				m_Data = null;
			}
		}

		private static void FormatAndAppendMessage(StringBuilder builder, string format, object[] args, object arg0, object arg1, object arg2, int unrolledArgLen)
		{
			try
			{
				// There are three paths: a caller-supplied array, no arguments (plain append), or
				// one to three unrolled arguments copied into a pooled array.
				if (args != null)
				{
					builder.AppendFormat(format, args);
				}
				else if (unrolledArgLen == 0)
				{ //If no operands, it can't be a formattable string.
					builder.Append(format);
				}
				else
				{
					ObjectArrayPool pool = null;

					switch (unrolledArgLen)
					{
						case 1:
							pool = m_SingleObjectArrays;
							args = pool.Get();

							args[0] = arg0;
							break;

						case 2:
							pool = m_DoubleObjectArrays;
							args = pool.Get();

							args[0] = arg0;
							args[1] = arg1;
							break;

						case 3:
							pool = m_TripleObjectArrays;
							args = pool.Get();

							args[0] = arg0;
							args[1] = arg1;
							args[2] = arg2;
							break;

						default:
							throw new Exception("Internal LogEmitter exception: FormatAndAppendMessage: invalid unrolledArgLen value");
					}

					builder.AppendFormat(format, args);
					// Return nulls the slots before pooling, so the array does not keep the logged
					// objects alive.
					pool.Return(args);
				}
			}
			catch (FormatException)
			{
				// A malformed format, such as "{1}" with one argument, falls back to listing the
				// format and raw arguments. The call still produces output instead of throwing.
				builder.AppendFormat("{0}, args: {1}, arg0: {2}, arg1: {3}, arg2: {4}, unrolledArgLen: {5}", format, args, arg0, arg1, arg2, unrolledArgLen);
			}
		}

		private void InitStringBuilder()
		{
			if (m_Emit == null)
			{
				// Allocated lazily, so an emitter that never logs holds no builder.
				m_Emit = new StringBuilder(16);
			}
			else
			{ //Clear the emit string builder.
				// Setting Length to 0 empties the builder but keeps its capacity for reuse.
				m_Emit.Length = 0;
			}
		}

		private bool IsLogged(LogLevel level, string format)
		{
			bool result = true;

			if (m_Filters != null)
			{
				// Stops at the first filter that reports the event filtered; with no filters the
				// result stays true.
				for (int index = 0; result && index < m_Filters.Count; index++)
				{
					result &= !m_Filters[index].IsFiltered(level, m_Group, m_Scope, format);
				}
			}

			return result;
		}

		#endregion
		#region Fields

		private LogGroup m_Group;
		private string m_Scope;
		private IDictionary<string, object> m_Data;
		private StringBuilder m_Emit;
		private List<System.Type> m_LoggerTypes;
		private List<LogFilter> m_Filters;

		#endregion
	}
}
