using leash.core.logging;
using UnityEngine;

namespace leash.core.config
{
	/// <summary>
	/// A config asset: the one instance of T, loaded from Resources/Config/{name of T} on first use.
	/// </summary>
	public abstract class ConfigAsset<T> : ScriptableObject where T : ConfigAsset<T>
	{
		private const string kResourceFolder = "Config/";

		private static T s_Instance;

		private static readonly LogEmitter s_Log = new LogEmitter( LogGroups.Config, "ConfigAsset" );

		public static T Instance
		{
			get
			{
				if ( s_Instance == null )
				{
					string path = kResourceFolder + typeof(T).Name;
					s_Instance = Resources.Load<T>( path );
					if ( s_Instance == null )
					{
						s_Log.Error( "Instance", "No config asset at Resources/{0}", path );
					}
				}
				return s_Instance;
			}
		}
	}
}
