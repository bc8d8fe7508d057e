/*
 * Operation that can be started and canceled, raising Completed with a success flag.
 */
namespace leash.core.util.operations
{
	public interface IOperation
	{
		event CompletedCallback Completed;

		void Start();

		void Cancel();
	}
}
