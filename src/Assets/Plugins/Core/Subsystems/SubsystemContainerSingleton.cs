using System;
using System.Collections;
using leash.core.jobs;
using leash.core.logging;
using UnityEngine;

namespace leash.core.subsystems
{
	/// <summary>
	/// A singleton holding a SubsystemContainer. Initialize pumps the container once a frame
	/// until it succeeds or fails; Get answers a subsystem only once the container hands it out.
	/// </summary>
	public class SubsystemContainerSingleton<T> : Singleton<T> where T : SubsystemContainerSingleton<T>, new()
	{
		private enum State
		{
			NotInitialized,
			Initializing,
			Initialized,
			InitializeFailed
		}

		private SubsystemContainer m_Container = new SubsystemContainer();
		private State m_State = State.NotInitialized;
		private GameObject m_PumpObject;

		private static readonly LogEmitter s_Log = new LogEmitter( LogGroups.Service, "SubsystemContainerSingleton" );

		public bool IsInitialized
		{
			get { return m_State == State.Initialized; }
		}

		/// <summary>
		/// The subsystem registered for I, or null until the container has initialized it.
		/// </summary>
		public static I Get<I>() where I : class, ISubsystem
		{
			if ( s_Instance == null )
			{
				return null;
			}
			return s_Instance.GetSubsystem<I>();
		}

		public static bool HasSubsystem<I>() where I : class, ISubsystem
		{
			return Get<I>() != null;
		}

		public void AddCoroutineResultHandler( JobQueue.CoroutineResultHandler handler )
		{
			m_Container.AddCoroutineResultHandler( handler );
		}

		/// <summary>
		/// Starts initializing the subsystems of the definitions; the container is pumped once a frame
		/// and the callback is called with Success or Failure when it is done.
		/// </summary>
		public void Initialize( SubsystemContainer.CreatorDefinitions definitions, Action<InitializeResult> initializationCompleteCallback )
		{
			if ( m_State != State.NotInitialized )
			{
				s_Log.Error( "Initialize", "{0} is already initialized or initializing", typeof(T).Name );
				return;
			}

			m_Container.SetCreatorDefinitions( definitions );
			m_State = State.Initializing;

			m_PumpObject = new GameObject( typeof(T).Name );
			UnityEngine.Object.DontDestroyOnLoad( m_PumpObject );
			MonoBehaviour pump = m_PumpObject.AddComponent<CoroutineHost>();
			pump.StartCoroutine( InitializeCoroutine( initializationCompleteCallback ) );
		}

		/// <summary>
		/// Initializes the subsystems of the definitions without yielding to the frame loop.
		/// </summary>
		public InitializeResult InitializeSynchronous( SubsystemContainer.CreatorDefinitions definitions )
		{
			if ( m_State != State.NotInitialized )
			{
				s_Log.Error( "InitializeSynchronous", "{0} is already initialized or initializing", typeof(T).Name );
				return InitializeResult.Failure;
			}

			m_Container.SetCreatorDefinitions( definitions );
			m_State = State.Initializing;

			InitializeResult result;
			do
			{
				result = m_Container.Initialize();
			}
			while ( result == InitializeResult.InProgress );

			SetResult( result );
			return result;
		}

		public virtual void Shutdown()
		{
			if ( m_PumpObject != null )
			{
				UnityEngine.Object.Destroy( m_PumpObject );
				m_PumpObject = null;
			}

			if ( m_State != State.NotInitialized )
			{
				m_Container.Shutdown();
			}

			m_Container = new SubsystemContainer();
			m_State = State.NotInitialized;
		}

		private I GetSubsystem<I>() where I : class, ISubsystem
		{
			// The container only hands out subsystems while it initializes or once it has.
			if ( m_State != State.Initializing && m_State != State.Initialized )
			{
				return null;
			}
			return m_Container.Get<I>();
		}

		private IEnumerator InitializeCoroutine( Action<InitializeResult> initializationCompleteCallback )
		{
			InitializeResult result = m_Container.Initialize();
			while ( result == InitializeResult.InProgress )
			{
				yield return null;
				if ( m_State != State.Initializing )
				{
					// Shut down while initializing.
					yield break;
				}
				result = m_Container.Initialize();
			}

			SetResult( result );

			if ( initializationCompleteCallback != null )
			{
				initializationCompleteCallback( result );
			}
		}

		private void SetResult( InitializeResult result )
		{
			if ( result == InitializeResult.Success )
			{
				m_State = State.Initialized;
				s_Log.Info( "Initialize", "{0} initialized", typeof(T).Name );
			}
			else
			{
				m_State = State.InitializeFailed;
				s_Log.Error( "Initialize", "{0} failed to initialize", typeof(T).Name );
			}
		}
	}

	// Runs the coroutines of code that is no MonoBehaviour (a container's initialization, the coroutine manager's): Unity adds no bare MonoBehaviour.
	internal class CoroutineHost : MonoBehaviour
	{
	}
}
