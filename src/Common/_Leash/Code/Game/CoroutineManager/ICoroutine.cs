namespace leash.game
{
	/// <summary>
	/// A coroutine started through the ICoroutineManager.
	/// </summary>
	public interface ICoroutine
	{
	}
}
