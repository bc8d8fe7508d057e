/// <summary>
/// Starting resets holds to zero and then runs the perform delegate, which may add holds; the
/// operation counts as finished while holds are zero or fewer.
/// </summary>
public class PuzzleNextMoveOperation {
	public delegate void DelegatePerform(PuzzleNextMoveOperation pOperation);
	public DelegatePerform m_pDelegatePerform;
	private int m_nHolds;
	
	public void StartOperation() {
		m_nHolds = 0;
		m_pDelegatePerform(this);
	}

	public void AddHold() {
		++m_nHolds;
	}

	public void RemoveHold() {
		--m_nHolds;
	}

	public bool IsFinished() {
		return m_nHolds <= 0;
	}
}
