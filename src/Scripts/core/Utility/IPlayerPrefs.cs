using System.Collections.Generic;
using com.ea.pets.model.proto;
using leash.core.subsystems;

namespace WelmeRa
{
	/// <summary>
	/// The player's preferences (the keys of ZUserKeys), kept in a local file and in the player state.
	/// </summary>
	public interface IPlayerPrefs : ISubsystem
	{
		bool DiskFull { get; }

		bool FileError { get; }

		void ExecuteAfterLoad( PlayerPrefsSubsystem.DeferredLoadDelegate callback );

		void Flush( bool immediate );

		IEnumerable<string> GetKeys();

		void LoadPlayerPrefs( PlayerStateDTO playerState );

		byte[] GetPlayerPrefs( List<string> ignoreKeys );

		void onAppLaunched();

		void onAppQuit();

		void onAppPaused( bool paused );
	}
}
