/*
 * Declares the dropper kinds and three events that carry a kind. Of these, this class raises only
 * the destroyed event, from OnDestroy, with its own kind.
 */
using UnityEngine;

public class PieceDropper : MonoBehaviour {
	public enum Types {
		Invalid = -1,
		Cucumber = 0,
		Roses,
		Bubbles,
	}

	public Types m_Type;

	public class PieceDropperDestroyedEvent : ZGameEvent {
		public Types m_eType;

		public PieceDropperDestroyedEvent(Types eType) {
			m_eType = eType;
		}
	}

	public class PieceDropperCollectEvent : ZGameEvent {
		public Types m_eType;

		public PieceDropperCollectEvent(Types eType) {
			m_eType = eType;
		}
	}

	public class PieceDropperFinishCollectEvent : ZGameEvent {
		public Types m_eType;

		public PieceDropperFinishCollectEvent(Types eType) {
			m_eType = eType;
		}
	}

	void OnDestroy() {
		ZEventSystem.Raise(new PieceDropperDestroyedEvent(m_Type));
	}
}
