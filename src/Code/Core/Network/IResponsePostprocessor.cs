/*
 * Hook handed an IResponse to postprocess, with no return value.
 */
namespace leash.core.network
{
	public interface IResponsePostprocessor
	{
		void postprocess (IResponse response);
	}
}
