using UnityEngine;
using leash.core.logging;

namespace leash.core.behaviour
{
	/// <summary>
	/// Base of the game's MonoBehaviours: gives each a LogEmitter for its group and scope.
	/// </summary>
	public abstract class BaseBehaviour : MonoBehaviour
	{
		protected BaseBehaviour()
		{
			m_Log = new LogEmitter( LogGroups.Game, GetType().Name );
		}

		protected BaseBehaviour( LogGroup group, string scope )
		{
			m_Log = new LogEmitter( group, scope );
		}

		protected LogEmitter Log
		{
			get { return m_Log; }
		}

		/// <summary>
		/// The log scope name for a behaviour type.
		/// </summary>
		public static string MakeName<T>()
		{
			return typeof(T).Name;
		}

		private readonly LogEmitter m_Log;
	}
}
