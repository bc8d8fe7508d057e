// Stand-in for Unity's UnityEngine.Application (an Android player; paths under StandIn.DataPath; Quit and OpenURL are recorded).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
		LinuxEditor = 16
	}

	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaCarrierDataNetwork = 1,
		ReachableViaLocalAreaNetwork = 2
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		internal static readonly List<string> s_OpenedUrls = new List<string>();
		internal static bool s_QuitRequested;
		[ThreadStatic]
		private static bool s_Emitting;
		internal static System.Threading.Thread s_MainThread;	// the thread that runs the frames (StandIn.RunFrames)

		public static event LogCallback logMessageReceived;
		public static event LogCallback logMessageReceivedThreaded;

		private static string Under(string name)
		{
			string path = Path.Combine(StandIn.DataPath, name);
			Directory.CreateDirectory(path);
			return path.Replace('\\', '/');
		}

		public static string persistentDataPath { get { return Under("persistent"); } }
		public static string temporaryCachePath { get { return Under("cache"); } }
		public static string dataPath { get { return Under("data"); } }
		public static string streamingAssetsPath { get { return Under("streaming"); } }

		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static bool isMobilePlatform { get { return true; } }
		public static bool isFocused { get; internal set; } = true;
		public static string version { get; set; } = "1.0.0";
		[Obsolete("use identifier")]
		public static string bundleIdentifier { get { return identifier; } }
		public static string identifier { get; set; } = "com.leash.pets";
		public static string productName { get; set; } = "Pets";
		public static string companyName { get; set; } = "Leash";
		public static string unityVersion { get { return "5.6.0f3"; } }
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }

		public static void Quit()
		{
			s_QuitRequested = true;
			PlayerLoop.SendToAll("OnApplicationQuit", null);
		}

		public static void OpenURL(string url)
		{
			s_OpenedUrls.Add(url);
		}

		internal static void Emit(LogType type, object message)
		{
			string text;
			string stack = "";
			Exception e = message as Exception;
			if (e != null)
			{
				text = e.GetType().FullName + ": " + e.Message;
				stack = e.StackTrace ?? "";
			}
			else
			{
				text = message == null ? "Null" : message.ToString();
			}
			Console.Error.WriteLine(type == LogType.Log ? text : type + ": " + text + (stack.Length > 0 ? "\n" + stack : ""));
			if (s_Emitting)
			{
				return;
			}
			s_Emitting = true;
			try
			{
				LogCallback handler = logMessageReceived;
				if (handler != null && (s_MainThread == null || s_MainThread == System.Threading.Thread.CurrentThread))	// as Unity: the main thread's logs only
				{
					handler(text, stack, type);
				}
				handler = logMessageReceivedThreaded;
				if (handler != null)
				{
					handler(text, stack, type);
				}
			}
			catch (Exception handlerError)
			{
				Console.Error.WriteLine("Exception in a log handler: " + handlerError);
			}
			finally
			{
				s_Emitting = false;
			}
		}
	}
}
