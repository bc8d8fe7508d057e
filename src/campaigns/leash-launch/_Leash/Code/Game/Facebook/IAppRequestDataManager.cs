/*
 * Builds the data string for a LeashAppRequestData request.
 */
using leash.core.subsystems;

namespace leash.game.facebook
{
	public interface IAppRequestDataManager : ISubsystem
	{
		string MakeDataString(LeashAppRequestData request);
	}
}
