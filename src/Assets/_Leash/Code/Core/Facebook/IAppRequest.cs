/*
 * Pairs an app request's info record with its data payload.
 */
namespace leash.core.facebook
{
	public interface IAppRequest
	{
		AppRequestInfo Info { get; }

		IAppRequestData Data { get; }
	}
}
