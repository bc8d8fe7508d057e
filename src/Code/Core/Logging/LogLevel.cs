namespace leash.core.logging
{
	/// <summary>
	/// Values rise with verbosity, from Error 0 to Verbose 4; Count 5 is not a level.
	/// </summary>
	public enum LogLevel
	{
		None = -1,
		/// <summary>
		/// Errors
		/// </summary>
		Error = 0,
		/// <summary>
		/// Expected, recoverable errors
		/// </summary>
		Warning = 1,
		/// <summary>
		/// Informational - additional context useful for initial playtests and debugging
		/// </summary>
		Info = 2,
		/// <summary>
		/// Debugging - additional context useful for deep debugging
		/// </summary>
		Debug = 3,
		/// <summary>
		/// Spewage - do not use unless you're trying to fix a serious issue and need everything you can find out
		/// </summary>
		Verbose = 4,
		Count = 5
	}
}
