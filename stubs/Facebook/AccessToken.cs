// Stand-in for the Facebook SDK for Unity's Facebook.Unity.AccessToken (the logged-in user's token; set by the FB stand-in's log-in).
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
	public class AccessToken
	{
		internal AccessToken(string tokenString, string userId, DateTime expirationTime, IEnumerable<string> permissions)
		{
			TokenString = tokenString;
			UserId = userId;
			ExpirationTime = expirationTime;
			Permissions = new List<string>(permissions ?? new string[0]);
			LastRefresh = DateTime.UtcNow;
		}

		/// <summary>The token of the logged-in user, or null when not logged in.</summary>
		public static AccessToken CurrentAccessToken { get; internal set; }

		public string TokenString { get; private set; }
		public DateTime ExpirationTime { get; private set; }
		public IEnumerable<string> Permissions { get; private set; }
		public string UserId { get; private set; }
		public DateTime? LastRefresh { get; private set; }
	}
}
