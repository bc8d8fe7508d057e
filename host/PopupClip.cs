using UnityEngine;

namespace Host
{
	// Plays an in-game popup's animator clip as Unity would: when the clip ends (a second here), its state machine
	// behaviour tells the game (MecanimTracker's InGamePopupAnimationEnd).
	public class PopupClip : MonoBehaviour
	{
		public float m_Length = 1f;

		private float m_Time;

		private void Update()
		{
			m_Time += Time.deltaTime;
			if (m_Time >= m_Length)
			{
				enabled = false;
				ZEventSystem.Raise(new MecanimTracker.MecanimStateEvent(MecanimTracker.StateEvents.InGamePopupAnimationEnd, GetComponent<Animator>()));
			}
		}
	}
}
