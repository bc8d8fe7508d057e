using System.Collections;

namespace leash.core
{
	/// <summary>
	/// Small coroutine helpers.
	/// </summary>
	public static class zMisc
	{
		// A coroutine that ends on the next frame.
		public static IEnumerator NextFrame()
		{
			yield return null;
		}
	}
}
