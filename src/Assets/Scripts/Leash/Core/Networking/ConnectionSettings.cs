/*
 * Holds one process-wide connection limit as a settable static integer, which starts at zero.
 */
namespace leash.core.network
{
	public class ConnectionSettings
	{
		public static int ConnectionLimit { get; set; }
	}
}
