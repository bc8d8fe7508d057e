/*
 * Creates an IRequest for the resource at the given URI string.
 */
namespace leash.core.network
{
	public interface IRequestFactory
	{
		IRequest Resource(string uri);
	}
}
