using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using com.ea.pets.model.proto;
using leash.core.logging;
using leash.core.subsystems;

namespace WelmeRa
{
	/// <summary>
	/// Keeps the player's preferences, the table of ZUserKeys: loads them from the local file when it
	/// initializes, or from the player state's ExtendedPlayerState; Flush writes them to the local file.
	/// </summary>
	public class PlayerPrefsSubsystem : IPlayerPrefs
	{
		public delegate void DeferredLoadDelegate();

		private const string kFileName = "WelmeRaPlayerPrefs.dat";
		private const int kFormatVersion = 1;

		// Win32 ERROR_DISK_FULL / ERROR_HANDLE_DISK_FULL and POSIX ENOSPC, as IOException.HResult carries them.
		private const int kErrorDiskFull = 0x70;
		private const int kErrorHandleDiskFull = 0x27;
		private const int kENOSPC = 28;

		private enum ValueType : byte
		{
			String,
			Int,
			Long,
			Float,
			Double,
			Bool
		}

		private readonly List<DeferredLoadDelegate> m_DeferredLoads = new List<DeferredLoadDelegate>();
		private readonly object m_FileLock = new object();
		private bool m_Loaded;
		private bool m_DiskFull;
		private bool m_FileError;

		private static readonly LogEmitter s_Log = new LogEmitter( LogGroups.Util, "PlayerPrefsSubsystem" );

		public bool DiskFull
		{
			get { return m_DiskFull; }
		}

		public bool FileError
		{
			get { return m_FileError; }
		}

		private static string FilePath
		{
			get { return Path.Combine( Samite.PersistentDataPath, kFileName ); }
		}

		#region ISubsystem

		public Type[] GetDependencies()
		{
			return new Type[0];
		}

		public IEnumerator Initialize( SubsystemContainer container )
		{
			LoadFromFile();
			yield return InitializeResult.Success;
		}

		public void Shutdown()
		{
			m_DeferredLoads.Clear();
		}

		#endregion

		/// <summary>
		/// Calls back once the preferences are loaded (at once if they are).
		/// </summary>
		public void ExecuteAfterLoad( DeferredLoadDelegate callback )
		{
			if ( callback == null )
			{
				return;
			}

			if ( m_Loaded )
			{
				callback();
			}
			else
			{
				m_DeferredLoads.Add( callback );
			}
		}

		/// <summary>
		/// Writes the preferences to the local file: now, or from a worker thread when not immediate.
		/// </summary>
		public void Flush( bool immediate )
		{
			byte[] data = GetPlayerPrefs( null );
			if ( immediate )
			{
				WriteFile( data );
			}
			else
			{
				Samite.ExecuteOnWorkerThread( () => WriteFile( data ) );
			}
		}

		public IEnumerable<string> GetKeys()
		{
			List<string> keys = new List<string>();
			foreach ( object key in ZUserKeys.GetHashtable().Keys )
			{
				keys.Add( (string)key );
			}
			return keys;
		}

		/// <summary>
		/// Takes the preferences kept in the player state, when it keeps any.
		/// </summary>
		public void LoadPlayerPrefs( PlayerStateDTO playerState )
		{
			if ( playerState == null || playerState.ExtendedPlayerState == null || playerState.ExtendedPlayerState.Length == 0 )
			{
				return;
			}

			if ( Deserialize( playerState.ExtendedPlayerState ) )
			{
				SetLoaded();
			}
		}

		/// <summary>
		/// The preferences as bytes, without the ignored keys.
		/// </summary>
		public byte[] GetPlayerPrefs( List<string> ignoreKeys )
		{
			Hashtable table = ZUserKeys.GetHashtable();
			List<string> keys = new List<string>();
			foreach ( DictionaryEntry entry in table )
			{
				string key = (string)entry.Key;
				if ( entry.Value != null && ( ignoreKeys == null || !ignoreKeys.Contains( key ) ) )
				{
					keys.Add( key );
				}
			}
			keys.Sort( StringComparer.Ordinal );

			using ( MemoryStream stream = new MemoryStream() )
			{
				using ( BinaryWriter writer = new BinaryWriter( stream ) )
				{
					writer.Write( kFormatVersion );
					writer.Write( keys.Count );
					for ( int i = 0; i < keys.Count; i++ )
					{
						writer.Write( keys[i] );
						WriteValue( writer, table[keys[i]] );
					}
				}
				return stream.ToArray();
			}
		}

		public void onAppLaunched()
		{
			if ( !m_Loaded )
			{
				LoadFromFile();
			}
			s_Log.Info( "onAppLaunched", "{0} preferences", ZUserKeys.GetHashtable().Count );
		}

		public void onAppQuit()
		{
			s_Log.Info( "onAppQuit", "Quitting" );
		}

		public void onAppPaused( bool paused )
		{
			s_Log.Info( "onAppPaused", "Paused: {0}", paused );
		}

		private void LoadFromFile()
		{
			string path = FilePath;
			try
			{
				if ( File.Exists( path ) && !Deserialize( File.ReadAllBytes( path ) ) )
				{
					s_Log.Error( "LoadFromFile", "Unreadable preferences file {0}", path );
				}
			}
			catch ( IOException e )
			{
				m_FileError = true;
				s_Log.Error( "LoadFromFile", "Cannot read {0}: {1}", path, e.Message );
			}
			SetLoaded();
		}

		private void SetLoaded()
		{
			if ( m_Loaded )
			{
				return;
			}

			m_Loaded = true;
			List<DeferredLoadDelegate> callbacks = new List<DeferredLoadDelegate>( m_DeferredLoads );
			m_DeferredLoads.Clear();
			for ( int i = 0; i < callbacks.Count; i++ )
			{
				callbacks[i]();
			}
		}

		private void WriteFile( byte[] data )
		{
			lock ( m_FileLock )
			{
				try
				{
					File.WriteAllBytes( FilePath, data );
					m_DiskFull = false;
					m_FileError = false;
				}
				catch ( IOException e )
				{
					int error = e.HResult & 0xFFFF;
					m_DiskFull = error == kErrorDiskFull || error == kErrorHandleDiskFull || error == kENOSPC;
					m_FileError = true;
					s_Log.Error( "WriteFile", "Cannot write {0}: {1}", FilePath, e.Message );
				}
				catch ( UnauthorizedAccessException e )
				{
					m_FileError = true;
					s_Log.Error( "WriteFile", "Cannot write {0}: {1}", FilePath, e.Message );
				}
			}
		}

		private bool Deserialize( byte[] data )
		{
			Dictionary<string, object> values = new Dictionary<string, object>();
			try
			{
				using ( BinaryReader reader = new BinaryReader( new MemoryStream( data ) ) )
				{
					if ( reader.ReadInt32() != kFormatVersion )
					{
						return false;
					}

					int count = reader.ReadInt32();
					for ( int i = 0; i < count; i++ )
					{
						string key = reader.ReadString();
						values[key] = ReadValue( reader );
					}
				}
			}
			catch ( EndOfStreamException )
			{
				return false;
			}
			catch ( InvalidDataException )
			{
				return false;
			}

			Hashtable table = ZUserKeys.GetHashtable();
			table.Clear();
			foreach ( KeyValuePair<string, object> pair in values )
			{
				table[pair.Key] = pair.Value;
			}
			return true;
		}

		private static void WriteValue( BinaryWriter writer, object value )
		{
			if ( value is int )
			{
				writer.Write( (byte)ValueType.Int );
				writer.Write( (int)value );
			}
			else if ( value is long )
			{
				writer.Write( (byte)ValueType.Long );
				writer.Write( (long)value );
			}
			else if ( value is float )
			{
				writer.Write( (byte)ValueType.Float );
				writer.Write( (float)value );
			}
			else if ( value is double )
			{
				writer.Write( (byte)ValueType.Double );
				writer.Write( (double)value );
			}
			else if ( value is bool )
			{
				writer.Write( (byte)ValueType.Bool );
				writer.Write( (bool)value );
			}
			else
			{
				writer.Write( (byte)ValueType.String );
				writer.Write( value.ToString() );
			}
		}

		private static object ReadValue( BinaryReader reader )
		{
			ValueType type = (ValueType)reader.ReadByte();
			switch ( type )
			{
				case ValueType.Int:
					return reader.ReadInt32();
				case ValueType.Long:
					return reader.ReadInt64();
				case ValueType.Float:
					return reader.ReadSingle();
				case ValueType.Double:
					return reader.ReadDouble();
				case ValueType.Bool:
					return reader.ReadBoolean();
				case ValueType.String:
					return reader.ReadString();
				default:
					throw new InvalidDataException( "Unknown value type " + type );
			}
		}
	}
}
