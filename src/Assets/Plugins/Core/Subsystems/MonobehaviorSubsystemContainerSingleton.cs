/*
 * Adds to the container singleton an array of subsystem objects supplied by the caller, kept apart
 * from those the container builds from definitions. Both Initialize overloads store the array
 * before delegating to base initialization. GetFromMonobehaviorSubsystems searches it, and
 * Shutdown drops it after the base shutdown.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace leash.core.subsystems
{
	public class MonobehaviorSubsystemContainerSingleton<T> : SubsystemContainerSingleton<T> where T : MonobehaviorSubsystemContainerSingleton<T>, new()
	{
		private ISubsystem[] m_MonobehaviorSubsystems;

		public void Initialize( SubsystemContainer.CreatorDefinitions definitions, List<ISubsystem> monobehaviorSubsystems, Action<InitializeResult> initializationCompleteCallback )
		{
			// ToArray copies the list, so later changes to the caller's list do not affect
			// lookups.
			m_MonobehaviorSubsystems = monobehaviorSubsystems.ToArray();
			Initialize( definitions, initializationCompleteCallback );
		}

		public InitializeResult InitializeSynchronous( SubsystemContainer.CreatorDefinitions definitions, List<ISubsystem> monobehaviorSubsystems )
		{
			m_MonobehaviorSubsystems = monobehaviorSubsystems.ToArray();
			return InitializeSynchronous( definitions );
		}

		public ISubsystem GetFromMonobehaviorSubsystems( Type type )
		{
			for ( int i = 0; i < m_MonobehaviorSubsystems.Length; ++i )
			{
				// This needs one of the Initialize overloads to have run first. The match is on
				// the exact runtime type, so base types and interfaces never match; the first
				// match wins and null means none.
				if ( m_MonobehaviorSubsystems[i].GetType() == type )
				{
					return m_MonobehaviorSubsystems[i];
				}
			}
			return null;
		}


		public override void Shutdown()
		{
			base.Shutdown();
			m_MonobehaviorSubsystems = null;
		}
	}
}
