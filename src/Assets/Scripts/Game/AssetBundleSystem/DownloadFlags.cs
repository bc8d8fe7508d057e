using System;

namespace leash.core.assetbundles
{
	/// <summary>
	/// How a download is asked for: Blocking when the player waits on it (it goes ahead of background downloads).
	/// </summary>
	[Flags]
	public enum DownloadFlags
	{
		None = 0,
		Blocking = 1 << 0,
	}
}
