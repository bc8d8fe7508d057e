/*
 * Describes the current player's persistent state as a typed key-value store, where most getters
 * and setters take a UserDataStore that defaults to LocalAndServer and so picks where a key is
 * read or written. Besides raw keys, it offers typed accessors for pet seen counts, game logs,
 * powerups and a PlayerStateDTO. It also has session members for login, connection state, logging
 * out, and loading or saving local player state. Callers reach it through
 * IUserManager.currentUser.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.ea.pets.model.proto;
using leash.core.user;
using UnityEngine;
using UnityEngine.Events;

namespace leash.game.usermanager
{
	public interface ICurrentUser
	{
		zUser AsZUser { get; }

		float		totalSpent { get; set; }
		bool		forceLocalReadOnly { get; set; }
		bool		IsOfAge { get; }
		bool		HasEnteredAge { get; }
		bool		isConnected { get; }

		OneTimeRewardController FacebookLoginRewardController { get; }
		ZParseUser parseUser { get; set; }

		string		LastPlayerStateHash { get; set; }

		string				getString( string statKey, string sDefaultValue = "", UserDataStore eUserStore = UserDataStore.LocalAndServer );
		/// <summary>
		/// The fallback for a missing key defaults to true, not false, so a caller that wants false
		/// must pass it explicitly.
		/// </summary>
		bool				getBool( string statKey, bool bDefaultValue = true, UserDataStore eUserStore = UserDataStore.LocalAndServer );
		DateTime			getDate( string statKey, string sDateFormat, DateTime oDefaultDate, UserDataStore eUserStore = UserDataStore.LocalAndServer );
		int					getInt( string statKey, int nDefaultValue = 0, UserDataStore eUserStore = UserDataStore.LocalAndServer );
		Dictionary<string,object>
							getDictionary(string sKey, UserDataStore eUserStore = UserDataStore.LocalAndServer);
		List<int>			getListInt( string statkey, UserDataStore eUserStore = UserDataStore.LocalAndServer );
		List<string>		getListString( string statkey );
		List<object>		getList( string statKey, UserDataStore eUserStore = UserDataStore.LocalAndServer );
		Hashtable			getHashTable( string sKey, UserDataStore eUserStore = UserDataStore.LocalAndServer );

		void 				setString( string statKey, string sValue, UserDataStore eUserStore = UserDataStore.LocalAndServer );
		void 				setBool( string statKey, bool bValue, UserDataStore eUserStore = UserDataStore.LocalAndServer );
		void 				setDate( string sKey, DateTime oDate, string sDateFormat, UserDataStore eUserStore = UserDataStore.LocalAndServer );
		void 				setInt( string statKey, int nValue, UserDataStore eUserStore = UserDataStore.LocalAndServer );
		void 				setListInt( string statkey, List<int> list, UserDataStore eUserStore = UserDataStore.LocalAndServer );
		/// <summary>
		/// Defaults to Local, unlike every other setter here, which default to LocalAndServer;
		/// getListString takes no store argument at all.
		/// </summary>
		void 				setListString( string statkey, List<string> list, UserDataStore eUserStore = UserDataStore.Local );
		void 				setList<T>( string statKey, List<T> list, UserDataStore eUserStore = UserDataStore.LocalAndServer );
		void				setHashTable( string sKey, Hashtable pHashtable, UserDataStore eUserStore = UserDataStore.LocalAndServer );

		/// <summary>
		/// Takes the amount to add plus an nInitialValue that defaults to 0, and returns an int
		/// rather than void.
		/// </summary>
		int					addInt( string sKey, int nValue, int nInitialValue = 0, UserDataStore eUserStore = UserDataStore.LocalAndServer );
		bool 				hasKey( string sKey, UserDataStore eUserStore = UserDataStore.LocalAndServer );
		/// <summary>
		/// Has no default for the store, so every save call names the store along with a
		/// savePointID string.
		/// </summary>
		void 				save( UserDataStore store, string savePointID );

		void InitOnStart();
		bool isLoggedIn();

		List<int> GetPetSeenCounts();
		void SetPetSeenCounts(List<int> list);

		// Player game log stuff
		List<PlayerGameLog> GetPlayerGameLog();
		void SetPlayerGameLog(List<PlayerGameLog> list);

		// Powerup inventory stuff
		Dictionary<string, object> GetPowerups();
		string GetSwrveUserId();
        void SetSwrveUserId(string value);
		void SetPowerups(Dictionary<string, object> powerups);

		int GetCumulativeWinsForLevel( int levelIndex );
		int GetCumulativeFailsForLevel( int levelIndex );

		/// <summary>
		/// Reads or replaces the player state as one PlayerStateDTO, beside the argument-free
		/// LoadLocalPlayerState and SaveLocalPlayerState below.
		/// </summary>
		PlayerStateDTO GetPlayerStateDTO();
		void SetPlayerStateDTO( PlayerStateDTO data );

		void resetConnectionFlag();

		void LogOutFromParse();
		void LoadLocalPlayerState();
		void SaveLocalPlayerState();

		/// <summary>
		/// Takes a flag telling whether this login is the first one.
		/// </summary>
		void LoginComplete(bool bFirstLogin);
		void ResetToServerData();
		void AddAuthenticationSuccessListener();
	}
}
