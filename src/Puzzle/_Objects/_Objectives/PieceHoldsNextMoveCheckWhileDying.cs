/*
 * While its piece is dying, takes each pre-enable next-move check event and calls Start on it. The
 * held event gets Finish on the next such event or when this object is destroyed.
 */
using UnityEngine;

[RequireComponent(typeof(PuzzlePiece))]
public class PieceHoldsNextMoveCheckWhileDying : MonoBehaviour {
	private PuzzlePiece m_pPuzzlePiece;
	private ZEventBank m_pEventBank;
	private PuzzlePreEnableNextMoveCheckEvent m_pHeldEvent;

	private void Awake() {
		m_pPuzzlePiece = GetComponent<PuzzlePiece>();
	}

	private void OnDestroy() {
		// Destruction finishes any held event so that it is not left started.
		TryFinishHeldEvent();
	}

	private void OnEnable() {
		m_pEventBank = new ZEventBank(
			ZEventBank.Listener<PuzzlePreEnableNextMoveCheckEvent>(OnPuzzlePreEnableNextMoveCheckEvent));
	}

	private void OnDisable() {
		if (m_pEventBank != null) {
			m_pEventBank.RemoveAll();
			m_pEventBank = null;
		}
	}

	private void TryFinishHeldEvent() {
		if (m_pHeldEvent != null) {
			m_pHeldEvent.Finish();
			m_pHeldEvent = null;
		}
	}

	private void OnPuzzlePreEnableNextMoveCheckEvent(PuzzlePreEnableNextMoveCheckEvent e) {
		// The earlier event is finished first, so at most one event is held at a time.
		TryFinishHeldEvent();
		if (m_pPuzzlePiece.IsDying) {
			m_pHeldEvent = e;
			m_pHeldEvent.Start();
		}
	}
}
