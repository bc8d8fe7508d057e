using System;

/// <summary>
/// How an IHttpDownloader download is made: Background ones may wait behind the others.
/// </summary>
[Flags]
public enum RequestFlags
{
	None = 0,
	Background = 1 << 0,
}
