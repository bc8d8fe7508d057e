/// <summary>
/// Game event that pairs a sync operation type with its success flag.
/// </summary>
public class SyncOperationDone : ZGameEvent
{
	public ESyncOpType mOperation;
	public bool mSuccess;
	
	public SyncOperationDone(ESyncOpType op, bool bSuccess)
	{
		mOperation = op;
		mSuccess = bSuccess;
	}
}
