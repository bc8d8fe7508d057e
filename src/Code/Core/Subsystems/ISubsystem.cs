/*
 * Base subsystem contract: declared dependency types, enumerator-driven initialization with a
 * container, and shutdown.
 */
using System;
using System.Collections;

namespace leash.core.subsystems
{
	public interface ISubsystem
	{
		Type[] GetDependencies();

		IEnumerator Initialize(SubsystemContainer container);

		void Shutdown();
	}
}
