using System.Collections.Generic;
using System.Diagnostics;

namespace leash.core.logging
{
    public static class StaticLogEmitter
    {
        static readonly LogEmitter s_LogEmitter = new LogEmitter(LogGroups.Service);

        [Conditional("ENABLE_LOG_ASSERT")]
        public static void Assert(bool condition, LogGroup group, string scope, string method, string format, params object[] args)
        {
            if (!condition)
            {
                Error(group, scope, method, format, args);
            }
        }

        [Conditional("ENABLE_LOG_ASSERT")]
        public static void Assert(bool condition, LogGroup group, string scope, string method, string format)
        {
            if (!condition)
            {
                Error(group, scope, method, format, new object[0]);
            }
        }

        [Conditional("ENABLE_LOG_ASSERT")]
        public static void Assert(bool condition, LogGroup group, string scope, string method, string format, object arg0)
        {
            if (!condition)
            {
                Error(group, scope, method, format, arg0);
            }
        }

        [Conditional("ENABLE_LOG_ASSERT")]
        public static void Assert(bool condition, LogGroup group, string scope, string method, string format, object arg0, object arg1)
        {
            if (!condition)
            {
                Error(group, scope, method, format, arg0, arg1);
            }
        }

        [Conditional("ENABLE_LOG_ERROR")]
        public static void Error(LogGroup logGroup, string scope, string method, string format, params object[] args)
        {
            SetupLogEmitter(logGroup, scope);
            s_LogEmitter.Error(method, format, args);
        }

        [Conditional("ENABLE_LOG_WARNING")]
        public static void Warning(LogGroup logGroup, string scope, string method, string format, params object[] args)
        {
            SetupLogEmitter(logGroup, scope);
            s_LogEmitter.Warning(method, format, args);
        }

        [Conditional("ENABLE_LOG_INFO")]
        public static void Info(LogGroup logGroup, string scope, string method, string format, params object[] args)
        {
            SetupLogEmitter(logGroup, scope);
            s_LogEmitter.Info(method, format, args);
        }

        [Conditional("ENABLE_LOG_INFO")]
        public static void Info(LogGroup logGroup, string scope, string method, string format)
        {
            SetupLogEmitter(logGroup, scope);
            s_LogEmitter.Info(method, format);
        }

        [Conditional("ENABLE_LOG_INFO")]
        public static void Info(LogGroup logGroup, string scope, string method, string format, object arg0)
        {
            SetupLogEmitter(logGroup, scope);
            s_LogEmitter.Info(method, format, arg0);
        }

        [Conditional("ENABLE_LOG_INFO")]
        public static void Info(LogGroup logGroup, string scope, string method, string format, object arg0, object arg1)
        {
            SetupLogEmitter(logGroup, scope);
            s_LogEmitter.Info(method, format, arg0, arg1);
        }

        [Conditional("ENABLE_LOG_DEBUG")]
        public static void Debug(LogGroup logGroup, string scope, string method, string format, params object[] args)
        {
            SetupLogEmitter(logGroup, scope);
#if ENABLE_LOG_DEBUG
            s_LogEmitter.Debug(method, format, args);
#endif
        }

        [Conditional("ENABLE_LOG_DEBUG")]
        public static void Debug(LogGroup logGroup, string scope, string method, string format)
        {
            SetupLogEmitter(logGroup, scope);
#if ENABLE_LOG_DEBUG
            s_LogEmitter.Debug(method, format);
#endif
        }

        [Conditional("ENABLE_LOG_DEBUG")]
        public static void Debug(LogGroup logGroup, string scope, string method, string format, object arg0)
        {
            SetupLogEmitter(logGroup, scope);
#if ENABLE_LOG_DEBUG
            s_LogEmitter.Debug(method, format, arg0);
#endif
        }

        [Conditional("ENABLE_LOG_DEBUG")]
        public static void Debug(LogGroup logGroup, string scope, string method, string format, object arg0, object arg1)
        {
            SetupLogEmitter(logGroup, scope);
#if ENABLE_LOG_DEBUG
            s_LogEmitter.Debug(method, format, arg0, arg1);
#endif
        }

        [Conditional("ENABLE_LOG_VERBOSE")]
        public static void Verbose(LogGroup logGroup, string scope, string method, string format, params object[] args)
        {
            SetupLogEmitter(logGroup, scope);
#if ENABLE_LOG_VERBOSE
            s_LogEmitter.Verbose(method, format, args);
#endif
        }

        static void SetupLogEmitter(LogGroup group, string scope)
        {
            s_LogEmitter.SetGroup(group);
            s_LogEmitter.SetScope(scope);
        }

        public static Dictionary<string, object> MakeLogData(string named, IDictionary<string, object> data = null)
        {
            var dict = new Dictionary<string, object>();

            var newData = new Dictionary<string, object>(data ?? new Dictionary<string, object>());
            dict.Add(named, newData);

            return dict;
        }
    }
}
