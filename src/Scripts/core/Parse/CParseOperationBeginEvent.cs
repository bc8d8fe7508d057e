/// <summary>
/// Raised when a Parse operation starts.
/// </summary>
public class CParseOperationBeginEvent : ZGameEvent
{
	public CParseWrapper.EOperation Operation { get; private set; }

	public CParseOperationBeginEvent(CParseWrapper.EOperation eOperation)
	{
		Operation = eOperation;
	}
}
