/*
 * Disposable listener that raises Notified for names registered through ListenFor.
 */
using System;

namespace leash.core.iap
{
	public interface INimbleListener : IDisposable
	{
		event NimbleCallback Notified;

		void ListenFor(string notificationName);
	}
}
