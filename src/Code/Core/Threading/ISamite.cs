/*
 * Dispatches an Action to the main thread.
 */
using System;

namespace leash.core.threading
{
	public interface ISamite
	{
		void DispatchToMainThread(Action action);
	}
}
