/*
 * Hook handed an IRequest to preprocess, with no return value, so any changes go into the request
 * itself.
 */
namespace leash.core.network
{
	public interface IRequestPreprocessor
	{
		void preprocess (IRequest request);
	}
}
