/*
 * Enumerates two placement values, GameLaunch and Mailbox, with default values 0 and 1.
 */
namespace leash.core.config.model
{
	public enum Placement
	{
		GameLaunch,
		Mailbox
	}
}
