using System;
using System.Collections;
using leash.core.subsystems;

namespace leash.core.threading
{
	/// <summary>
	/// Samite as a subsystem, for subsystems that depend on main thread dispatching.
	/// </summary>
	public class SamiteSubsystem : ISamiteSubsystem
	{
		public Type[] GetDependencies()
		{
			return new Type[0];
		}

		public IEnumerator Initialize( SubsystemContainer container )
		{
			if ( !Samite.IsInitialized() )
			{
				Samite.Initialize();
			}
			return null;
		}

		public void Shutdown()
		{
		}

		public void DispatchToMainThread( Action action )
		{
			Samite.DispatchToMainThread( action );
		}
	}
}
