/*
 * Creates and initializes subsystems keyed by registered type, using creator definitions that must
 * be set before the first Initialize. Callers poll Initialize, which steps a small state machine.
 * The Initializing entry method builds one instance per type and wraps its Initialize coroutine in
 * a Job linked to the jobs of its dependencies. Each update then runs the job queue until it
 * completes (Initialized) or a dependency or every creator fails (InitializeFailed). Types are
 * recorded as they finish, and Shutdown calls them in reverse of that order.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using leash.core.fsm;
using leash.core.jobs;
using leash.core.logging;
using ProtoBuf;

namespace leash.core.subsystems
{
	public class SubsystemContainer
	{
		public delegate ISubsystem Creator ();
		public class CreatorDefinitions
		{
			/// <summary>
			/// Creators accumulate per type in call order: the first builds the instance, and later
			/// ones are fallbacks tried after an initialization failure.
			/// </summary>
			public void Register<T>( Creator c )
				where T : class, ISubsystem
			{
				Type type = typeof(T);
				List<Creator> creators;
				if ( !m_Creators.TryGetValue( type, out creators ) )
				{
					creators = new List<Creator>();
					m_Creators[type] = creators;
				}
				creators.Add( c );
			}

			/// <summary>
			/// The entry is keyed by InterfaceT, so Get&lt;InterfaceT&gt; finds it, not
			/// Get&lt;ConcreteT&gt;.
			/// </summary>
			public void Register<InterfaceT, ConcreteT>()
				where InterfaceT : class, ISubsystem
				where ConcreteT : InterfaceT, new()
			{
				Register<InterfaceT>( () => new ConcreteT() );
			}

			internal Dictionary<Type, List<Creator>> Creators { get { return m_Creators; } }

			private readonly Dictionary<Type, List<Creator>> m_Creators = new Dictionary<Type, List<Creator>>();
		}
		private enum State
		{
			NotInitialized,
			Initializing,
			InitializeFailed,
			Initialized
		};

		/// <summary>
		/// Yields every entry's Subsystem, which is null for types that were only touched by
		/// PreInitialize or Get.
		/// </summary>
		public IEnumerable<ISubsystem> Subsystems
		{
			get
			{
				// We write the loop manually as an iterator because the simpler approach 
				// of using linq: "return m_Subsystems.Values.Select( info => info.Subsystem );"
				// allocates way too much garbage. Pun intended.
				var iter = m_Subsystems.GetEnumerator();
				try
				{
					while ( iter.MoveNext() )
					{
						yield return iter.Current.Value.Subsystem;
					}
				}
				finally
				{
					iter.Dispose();
				}
			}
		}

		public void SetCreatorDefinitions( CreatorDefinitions definitions )
		{
			m_CreatorDefinitions = definitions;
		}

		/// <summary>
		/// The stored action runs before every Initialize attempt for the type, fallback instances
		/// included. A second call replaces the first, and the action is dropped when
		/// initialization ends.
		/// </summary>
		public void PreInitialize<T>( Action<T> initializer )
			where T : ISubsystem
		{
			Action<ISubsystem> a = (subsystem) => initializer((T)subsystem);

			Type type = typeof(T);
			var info = GetSubsystemInfo( type );

			info.PreInitializer = a;
		}

		public T Get<T>() where T : class, ISubsystem
		{
			return Get( typeof(T) ) as T;
		}
		public object Get( Type type )
		{
			// This logs and returns null before Initialize or after a failure. While initializing,
			// it returns null without logging for any type whose job is unfinished.
			if ( m_StateMachine == null
			  || m_StateMachine.State == State.NotInitialized
			  || m_StateMachine.State == State.InitializeFailed )
			{
				s_Log.Error( "Get", "Container not initialized when getting {0}", type.Name );
				return null;
			}

			// An unknown type gets an empty entry here and yields null.
			var info = GetSubsystemInfo( type );

			if ( info.Job != null && !info.Job.IsComplete )
			{
				return null;
			}

			return info.Subsystem;
		}

		public T GetSaveData<T>() where T : class, IExtensible
		{
			object data;
			// Returns null when nothing is stored under T or the stored value is not a T.
			if ( !m_SubsystemSaves.TryGetValue( typeof(T), out data ) )
			{
				return null;
			}

			return data as T;
		}

		public void StoreSaveData(object saveData)
		{

		}

		public void AddCoroutineResultHandler( JobQueue.CoroutineResultHandler handler )
		{
			m_JobQueue.AddCoroutineResultHandler( handler );
		}


		/// <summary>
		/// The first call creates the machine and enters Initializing; each call then performs one
		/// update. InProgress means the caller must call again.
		/// </summary>
		public InitializeResult Initialize()
		{
			if ( m_StateMachine == null )
			{
				m_StateMachine = new SmallStateMachine<SubsystemContainer, State>( this );
				m_StateMachine.State = State.Initializing;
			}
			m_StateMachine.Update();

			switch ( m_StateMachine.State )
			{
				case State.Initialized:
					return InitializeResult.Success;

				case State.InitializeFailed:
					return InitializeResult.Failure;

				default:
					return InitializeResult.InProgress;
			}
		}

		public void Shutdown()
		{
			// Only types that finished initializing are listed, so subsystems that failed or never
			// finished are not shut down.
			for ( int i = m_InitializationOrder.Count - 1; i >= 0; i-- )
			{
				var subsystem = Get( m_InitializationOrder[i] ) as ISubsystem;
				if ( subsystem != null )
				{
					subsystem.Shutdown();
				}
			}
			m_InitializationOrder.Clear();
			m_Subsystems.Clear();
			m_JobQueue = null;
			m_StateMachine.Dispose();
		}

		[EnterStateMethod( State.Initializing )]
		private void EnterInitializingState()
		{
			CreateInstancesAndJobs();
			if ( !SetupInitializeJobs() )
			{
				m_StateMachine.State = State.InitializeFailed;
			}
		}


		[StateMethod(State.Initializing)]
		private void InitializingState()
		{
			m_JobQueue.RunSynchronously();
			// The state check keeps a failure set by a coroutine during this run from being
			// overwritten with Initialized.
			if ( m_JobQueue.IsComplete && m_StateMachine.State == State.Initializing )
			{
				m_StateMachine.State = State.Initialized;
			}
		}


		[LeaveStateMethod( State.Initializing )]
		private void ClearInitializeData()
		{
			foreach ( var infoPair in m_Subsystems )
			{
				var info = infoPair.Value;
				// With Job null, Get stops checking completion and returns the subsystem directly.
				info.Job = null;
				info.PreInitializer = null;
			}
		}

		private void CreateInstancesAndJobs()
		{
			foreach ( var cPair in m_CreatorDefinitions.Creators )
			{
				Type type = cPair.Key;
				// Only the first creator runs here; the coroutine uses index 1 and beyond.
				ISubsystem instance = cPair.Value[0]();

				var info = GetSubsystemInfo( type );
				info.Subsystem = instance;

				// C# iterators start lazily, so no Initialize code runs until the queue steps this
				// coroutine.
				info.Job = new Job()
				{
					Coroutine = InitializeSubsystemCoroutine( instance, type ),
					DebugName = type.Name
				};
			}
		}

		// Ought to be called after all subsystems are constructed.
		private bool SetupInitializeJobs()
		{
			foreach ( var infoPair in m_Subsystems )
			{
				var info = infoPair.Value;

				ISubsystem subsystem = info.Subsystem;
				Type[] dependencies = subsystem.GetDependencies();
				if ( dependencies != null )
				{
					for ( int i = 0; i < dependencies.Length; i++ )
					{
						Type depType = dependencies[i];

						SubsystemInfo depInfo;
						// Dependencies must match a registered key exactly; one missing dependency
						// aborts at once, leaving later jobs unqueued.
						if ( m_Subsystems.TryGetValue( depType, out depInfo ) )
						{
							info.Job.DependsOn( depInfo.Job );
						}
						else
						{
							s_Log.Error( "SetupInitializeJobs", "Job depends on a non existent sub-system {0}", depType.Name );
							return false;
						}
					}
				}

				m_JobQueue.Add( info.Job );
			}
			return true;
		}

		private IEnumerator InitializeSubsystemCoroutine( ISubsystem instance, Type type )
		{
			int creatorIndex = 1;	// Start at 1 since the first element is being called in CreateInstances 

			List<Creator> creators;
			if ( !m_CreatorDefinitions.Creators.TryGetValue( type, out creators ) )
			{
				// this *really* shouldn't happen.
				s_Log.Error( "InitializeSubsystemCoroutine", "Can't find creators for {0}", type.Name );
				m_StateMachine.State = State.InitializeFailed;
				yield break;
			}

			SubsystemInfo info = GetSubsystemInfo( type );
			while ( true )
			{
				if ( info.PreInitializer != null )
				{
					// Runs before each attempt, so a fallback instance gets the same
					// pre-initialization.
					info.PreInitializer( instance );
				}

				var coroutine = instance.Initialize( this );
				// Shortcut: If Initialize on the instance returns null, then the instance is
				// considered to be instantly initialized.
				if ( coroutine == null )
				{
					// A null coroutine counts as immediate success.
					m_InitializationOrder.Add( type );
					yield break;
				}

				while ( true )
				{
					if ( !coroutine.MoveNext() )
					{
						m_InitializationOrder.Add( type );
						yield break;
					}

					object result = coroutine.Current;

					// If we don't have a result or it's not an initialization result, just maintain the yield
					if ( result == null || !(result is InitializeResult) )
					{
						// Values other than InitializeResult, such as nested yields, pass through
						// to the job queue unchanged.
						yield return result;
						continue;
					}

					bool shouldBreak = false;

					switch ( (InitializeResult)result )
					{
						case InitializeResult.Success:
							m_InitializationOrder.Add( type );
							yield break;

						case InitializeResult.Failure:
							// out of options, stop now.
							if ( creatorIndex >= creators.Count )
							{
								s_Log.Error( "InitializeSubsystemCoroutine", "Initialization failed for all creators of type {0}", type.Name );
								m_StateMachine.State = State.InitializeFailed;
								yield break;
							}

							instance = creators[creatorIndex++]();
							info.Subsystem = instance;
							// Breaking the inner loop lets the outer loop call Initialize on the
							// new instance.
							shouldBreak = true;
							break;

						// In Progress is just another yield
						case InitializeResult.InProgress:
						// The person who returned this value messed up and should feel bad.
						default:
							// InProgress and unexpected values both just wait a step.
							yield return null;
							break;
					}

					if ( shouldBreak )
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Creates an entry on a miss, so every lookup, even of an unregistered type, adds a key.
		/// </summary>
		private SubsystemInfo GetSubsystemInfo( Type type )
		{
			SubsystemInfo info;
			if ( !m_Subsystems.TryGetValue( type, out info ) )
			{
				info = new SubsystemInfo();
				m_Subsystems.Add( type, info );
			}
			return info;
		}

		private class SubsystemInfo
		{
			public ISubsystem Subsystem;
			public Job Job;
            public Action<ISubsystem> PreInitializer;
		}

		private CreatorDefinitions m_CreatorDefinitions;
		/// <summary>
		/// Types are added in the order their initialization finished, which Shutdown walks
		/// backwards.
		/// </summary>
		private List<Type> m_InitializationOrder = new List<Type>();
		private readonly Dictionary<Type, SubsystemInfo> m_Subsystems = new Dictionary<Type, SubsystemInfo>();
		private readonly Dictionary<Type, object> m_SubsystemSaves = new Dictionary<Type, object>();
		private JobQueue m_JobQueue = new JobQueue();
		private SmallStateMachine<SubsystemContainer, State> m_StateMachine;

		private static readonly LogEmitter s_Log = new LogEmitter( LogGroups.Service, "SubsystemContainer" );
	}
}
