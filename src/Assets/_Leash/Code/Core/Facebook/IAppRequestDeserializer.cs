/*
 * Turns a raw string into request data, returning a result code alongside the output.
 */
namespace leash.core.facebook
{
	public interface IAppRequestDeserializer
	{
		DeserializeResult Deserialize(string raw, out IAppRequestData deserialized);
	}
}
