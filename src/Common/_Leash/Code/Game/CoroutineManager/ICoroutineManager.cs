/*
 * Starts an IEnumerator and returns an ICoroutine handle, which StopCoroutine later takes.
 */
using System.Collections;
using leash.core.subsystems;

namespace leash.game
{
	public interface ICoroutineManager : ISubsystem
	{
		ICoroutine StartCoroutine(IEnumerator coro);

		void StopCoroutine(ICoroutine coro);
	}
}
