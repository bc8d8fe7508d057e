/// <summary>
/// Raised when a Parse operation finishes.
/// </summary>
public class CParseOperationEvent : ZGameEvent
{
	public CParseWrapper.EOperation Operation { get; private set; }

	public bool Result { get; private set; }

	public CParseOperationEvent(CParseWrapper.EOperation eOperation, bool bResult)
	{
		Operation = eOperation;
		Result = bResult;
	}
}
