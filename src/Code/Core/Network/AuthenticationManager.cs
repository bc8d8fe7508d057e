using System;
using System.Collections;
using leash.core.subsystems;

namespace leash.core.network
{
	/// <summary>
	/// The subsystem face of Authentication: the player's current game server session.
	/// </summary>
	public class AuthenticationManager : IAuthenticationManager
	{
		public UserSession Session
		{
			get { return Authentication.Session; }
		}

		public Type[] GetDependencies()
		{
			return new Type[] { typeof(IGAEServiceSubsystem) };
		}

		public IEnumerator Initialize( SubsystemContainer container )
		{
			yield return InitializeResult.Success;
		}

		public void Shutdown()
		{
		}
	}
}
