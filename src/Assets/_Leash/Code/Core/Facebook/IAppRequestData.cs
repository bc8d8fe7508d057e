/*
 * Payload of an app request: a message, plus its data as a string.
 */
namespace leash.core.facebook
{
	public interface IAppRequestData
	{
		string Message { get; }

		string GetData();
	}
}
