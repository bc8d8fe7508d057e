// Stand-in for Unity's UnityEngine.Debug (writes to Console.Error and raises Application.logMessageReceived).
using System;
using System.Diagnostics;

namespace UnityEngine
{
	public static class Debug
	{
		public static bool isDebugBuild
		{
			get { return false; }
		}

		public static void Log(object message)
		{
			Application.Emit(LogType.Log, message);
		}

		public static void Log(object message, Object context)
		{
			Application.Emit(LogType.Log, message);
		}

		public static void LogFormat(string format, params object[] args)
		{
			Application.Emit(LogType.Log, string.Format(format, args));
		}

		public static void LogFormat(Object context, string format, params object[] args)
		{
			Application.Emit(LogType.Log, string.Format(format, args));
		}

		public static void LogWarning(object message)
		{
			Application.Emit(LogType.Warning, message);
		}

		public static void LogWarning(object message, Object context)
		{
			Application.Emit(LogType.Warning, message);
		}

		public static void LogWarningFormat(string format, params object[] args)
		{
			Application.Emit(LogType.Warning, string.Format(format, args));
		}

		public static void LogWarningFormat(Object context, string format, params object[] args)
		{
			Application.Emit(LogType.Warning, string.Format(format, args));
		}

		public static void LogError(object message)
		{
			Application.Emit(LogType.Error, message);
		}

		public static void LogError(object message, Object context)
		{
			Application.Emit(LogType.Error, message);
		}

		public static void LogErrorFormat(string format, params object[] args)
		{
			Application.Emit(LogType.Error, string.Format(format, args));
		}

		public static void LogErrorFormat(Object context, string format, params object[] args)
		{
			Application.Emit(LogType.Error, string.Format(format, args));
		}

		public static void LogException(Exception exception)
		{
			Application.Emit(LogType.Exception, exception);
		}

		public static void LogException(Exception exception, Object context)
		{
			Application.Emit(LogType.Exception, exception);
		}

		[Conditional("UNITY_ASSERTIONS")]
		public static void Assert(bool condition)
		{
			if (!condition)
			{
				Application.Emit(LogType.Assert, "Assertion failed");
			}
		}

		[Conditional("UNITY_ASSERTIONS")]
		public static void Assert(bool condition, object message)
		{
			if (!condition)
			{
				Application.Emit(LogType.Assert, message);
			}
		}

		public static void DrawLine(Vector3 start, Vector3 end)
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color)
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir, Color color)
		{
		}

		public static void Break()
		{
		}
	}

	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4
	}
}
