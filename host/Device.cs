using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using leash.renrobexplugin;
using UnityEngine;

namespace Host
{
	// The device's side of the game's Java plug-in (com.renrobexplugin.Bridge), and the phone's network: the host plays
	// the device, so the plug-in answers the app's bundle version, grants audio focus, gives the phone's language and
	// country (a host setting, English by default), keeps the values written for the other match-3 apps, and prints what
	// the phone would show (a scheduled notification, an opened URL, an e-mail or SMS invite); every other call does
	// nothing and answers the default.
	public class Device : DispatchProxy
	{
		public const string kBundleVersion = "1.0.0";
		private const string kNetworkValuesFile = "match3network.txt";

		public static string Language = "en";
		public static string Country = "US";
		// Whether the phone grants the app audio focus (it does, unless another app holds it).
		public static bool AudioFocusGranted = true;

		private static readonly NetworkSwitch s_Network = new NetworkSwitch();
		// The address of every request the game made through the phone's network since the host's start, on or off.
		public static readonly System.Collections.Concurrent.ConcurrentQueue<Uri> Requested = new System.Collections.Concurrent.ConcurrentQueue<Uri>();
		private int m_NextRequestCode = 1;

		public static void Install()
		{
			typeof(RenrobexPlugin).GetField("s_Instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, Create<IRenrobexPlugin, Device>());
			Application.systemLanguage = Language == "es" ? SystemLanguage.Spanish : SystemLanguage.English;
			Requested.Clear();
			SetOnline(true);
		}

		// The phone's network on or off: off, the game's requests fail as with no connection. Every request the game
		// makes (its HTTP client, WWW, downloads) goes through it, from the first.
		public static void SetOnline(bool online)
		{
			HttpClient.DefaultProxy = s_Network;
			WebRequest.DefaultWebProxy = s_Network;
			s_Network.Online = online;
			Application.internetReachability = online ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
		}

		protected override object Invoke(MethodInfo method, object[] args)
		{
			switch (method.Name)
			{
				case "getBundleVersion":
					return kBundleVersion;
				case "RequestAudioFocus":
					return AudioFocusGranted;
				case "CanOpenURL":
					return true;
				case "GetLanguageCode":
					return Language;
				case "GetCountryCode":
					return Country;
				case "scheduleNotification":
					return Schedule(new[] { (long)args[0] }, new[] { (string)args[1] }, new[] { (string)args[2] }, (int)args[7]);
				case "scheduleStackedNotifications":
					return Schedule((long[])args[0], (string[])args[1], (string[])args[2], (int)args[7]);
				case "cancelNotification":
					Console.WriteLine("[host] notification cancelled: " + args[0]);
					return null;
				case "OpenURL":
					Console.WriteLine("[host] open url: " + args[0]);
					return null;
				case "ShowEmailInvite":
					Console.WriteLine("[host] e-mail invite: " + args[0] + ": " + args[1]);
					return true;
				case "ShowSMSInvite":
					Console.WriteLine("[host] SMS invite: " + args[0]);
					return true;
				case "ReadMatchThreeNetworkValueForKey":
					string value;
					return NetworkValues().TryGetValue((string)args[0], out value) ? value : null;
				case "WriteMatchThreeNetworkValueForKey":
				case "ResetMatchThreeNetworkValueForKey":
					Dictionary<string, string> values = NetworkValues();
					values.Remove((string)args[0]);
					if (method.Name.StartsWith("Write"))
					{
						values[(string)args[0]] = (string)args[1];
					}
					File.WriteAllLines(Path.Combine(StandIn.DataPath, kNetworkValuesFile), values.Select(v => v.Key + "\t" + v.Value));
					return null;
			}
			return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
		}

		private int Schedule(long[] seconds, string[] titles, string[] texts, int requestCode)
		{
			if (requestCode == -1)
			{
				requestCode = m_NextRequestCode++;
			}
			for (int i = 0; i < seconds.Length; i++)
			{
				Console.WriteLine("[host] notification in " + seconds[i] + " s: " + titles[i] + ": " + texts[i] + " (" + requestCode + ")");
			}
			return requestCode;
		}

		// The values the match-3 apps share on the phone (kept in the data folder).
		private static Dictionary<string, string> NetworkValues()
		{
			string file = Path.Combine(StandIn.DataPath, kNetworkValuesFile);
			return File.Exists(file) ? File.ReadAllLines(file).Select(l => l.Split('\t')).ToDictionary(p => p[0], p => p[1]) : new Dictionary<string, string>();
		}

		// The phone's network as the game's requests see it: on, they go straight to their address; off, through a port
		// that refuses them.
		private class NetworkSwitch : IWebProxy
		{
			public bool Online = true;

			public ICredentials Credentials { get; set; }

			public Uri GetProxy(Uri destination)
			{
				return new Uri("http://127.0.0.1:9");
			}

			public bool IsBypassed(Uri host)
			{
				Requested.Enqueue(host);
				return Online;
			}
		}
	}
}
