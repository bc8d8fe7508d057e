/*
 * Keeps a key-value game config that starts from built-in JSON and is then patched by app config
 * load events. Initialize parses the built-in values and subscribes to those events. Each event
 * merges its overrides into the dictionary. On the first event, or on any changed value, it marks
 * config as loaded, runs registered callbacks and raises GameConfigUpdatedEvent. Callers read
 * values through GetValue or GetString, which fall back to a default.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using leash.core.logging;
using leash.core.network;
using leash.core.subsystems;
using leash.game.progress;
using MiniJSON;

namespace leash.core.config
{
	class GameConfigManager : IGameConfigManager, ISubsystem
	{
		private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.Config, "GameConfigManager");

		private readonly ZEventBank m_EventBank = new ZEventBank();
		private readonly Object m_ConfigCallbackLock = new Object(); 
		
		private Dictionary<String, Object> m_Values;
		private bool m_InitialConfigLoaded;
		private event Action m_ConfigLoaded;

		#region ISubsystem implementation

		public Type[] GetDependencies() { return new Type[0]; }

		public System.Collections.IEnumerator Initialize(SubsystemContainer container)
		{
			LoadDefault();

			m_EventBank.Add(
				ZEventBank.Listener<AppConfigLoadedEvent>(HandleAppConfigLoaded)
				);

			DebugMenu.AddAction("Levels/Unhide Hidden Levels", DebugUnhideHiddenLevels);
			
			yield return InitializeResult.Success;
		}

		public void Shutdown()
		{
			m_EventBank.RemoveAll();
		}

		#endregion

		#region IGameConfigManager

		public Boolean ConfigLoaded
		{
			get { return m_InitialConfigLoaded; }
		}

		/// <summary>
		/// Needs Initialize to have run, because m_Values is set in LoadDefault. The cast unboxes,
		/// so the stored type must match T exactly. For example, a boxed Int64 read with T as Int32
		/// throws InvalidCastException, which is logged, and defaultValue is returned.
		/// </summary>
		public T GetValue<T>(String key, T defaultValue)
		{
			Object value;
			if (m_Values.TryGetValue(key, out value))
			{
				try
				{
					return (T) value;
				}
				catch (InvalidCastException)
				{
					s_Log.Warning("GetValue", "Cannot get value of key {0} as type {1} (Value is of type {2})", key, typeof(T).Name, value.GetType().Name);
				}
			}
			return defaultValue;
		}

		public String GetString(String key, String defaultValue = "")
		{
			return GetValue(key, defaultValue);
		}

		/// <summary>
		/// A callback added after the first load runs at once, and it stays subscribed for every
		/// later change.
		/// </summary>
		public void OnConfigLoaded(Action callback)
		{
			lock(m_ConfigCallbackLock)
			{
				m_ConfigLoaded += callback;
			}

			if (m_InitialConfigLoaded)
			{
				callback();
			}
		}

		#endregion

		/// <summary>
		/// Any parse exception is swallowed. JSON whose top level is not an object also yields
		/// null. Either way the dictionary ends up empty, so lookups return defaults.
		/// </summary>
		private void LoadDefault()
		{
			m_Values = null;

			// Load Game config
			var gameJSON = System.Text.Encoding.Default.GetString(GAEHelper.Instance.GameData);

			try
			{
				m_Values = Json.Deserialize(gameJSON) as Dictionary<String, Object>;
			}
			catch (Exception)
			{
			}

			if (m_Values == null)
			{
				s_Log.Error("LoadDefault", "Failed to parse built-in game config entries.\nJSON: {0}", gameJSON);
				m_Values = new Dictionary<String, Object>();
			}
		}

		private void HandleConfigLoaded()
		{
			lock(m_ConfigCallbackLock)
			{
				m_InitialConfigLoaded = true;
			}
			Action callback = m_ConfigLoaded;
			if (callback != null)
			{
				callback();
			}
			ZEventSystem.Raise(new GameConfigUpdatedEvent());
		}

		/// <summary>
		/// Keys are added or replaced but never removed, so a key dropped from a later app config
		/// keeps its last value.
		/// </summary>
		private void HandleAppConfigLoaded(AppConfigLoadedEvent e)
		{
			if (e.AppConfig == null)
				return;

			bool configChanged = false;

			// Update local cache, tracking changes

			foreach (KeyValuePair<string, object> kv in e.AppConfig.gameConfigOverrides)
			{
				object oldValue = null;
				// A new key counts as a change. An existing key changes only when Equals fails, so
				// overriding 5 with 5 leaves configChanged false, while 5 to 6 sets it.
				if (!m_Values.TryGetValue (kv.Key, out oldValue) || !oldValue.Equals (kv.Value))
				{
					configChanged = true;
					m_Values [kv.Key] = kv.Value;
				}
			}

			// The first event always fires, even with no changes, so that listeners learn the
			// initial config is ready.
			if (!m_InitialConfigLoaded || configChanged)
			{
				HandleConfigLoaded();
			}
		}

		private void DebugUnhideHiddenLevels (int index)
		{
			var progression = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();
			progression.ShowHiddenLevels ();
		}
	}
}
