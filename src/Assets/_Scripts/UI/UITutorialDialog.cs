/*
 * Displays a tutorial speech bubble holding one or more messages, and reacts to taps to advance or
 * dismiss it. A StartDialog overload stores the messages, icon and callback, and CommonSetup then
 * calls ContinueDialog(0). ContinueDialog immediately calls FinishDialog, so each message appears
 * whole. Update's per-character reveal only runs while the display index is below the message's
 * last character. Taps arrive through OnDialogTapped: they move to the next message or finish the
 * current one. Once a FtueAnimationComplete Mecanim event has allowed tapping, a tap plays the
 * dismissal coroutine, which removes the label and ends in DestroyDialog; DestroyDialog runs the
 * callback and destroys the object.
 */
using UnityEngine;
using leash.core.localization;
using leash.core.localization.ui;
using System.Collections;
using System.Collections.Generic;
using leash.game.localization;
using leash.core.debug;
using leash.core.subsystems;

public class UITutorialDialog : MonoBehaviour
{
	public delegate void DialogDoneCallback();

	private int m_nCurDisplayCharIndex = 0;
	private DialogDoneCallback m_Callback;

	private TMPro_LocalizedLabel m_InstructionLabel;

	public GameObject m_DialogDoneObjRoot;
	public GameObject m_Background;
	public Collider m_BGCollider;
	public GameObject m_ExclamationRoot;
	public GameObject m_CustomImageRoot;
	public UnityEngine.UI.Image m_Icon;
	public Animator m_Animator;

	private float m_fAutoScrollTime = 0.1f; // auto type out or scroll rate
	private float m_fNextCharTimer = -1;

	public bool m_TapToDestroy;
	public bool m_tapped;
	public float m_TipDelay;

	private bool m_AllowTapping = false;

	[System.Serializable]
	public class FTUE_Display
	{
		public GameObject m_InstructionBubble;
		public TMPro_LocalizedLabel m_InstructionLabel;
	}

	public FTUE_Display m_DefaultFTUEDisplay;

	private bool m_Wait;
	private bool m_WaitForNext;

	private List<string> m_Msgs;

	private Sprite m_CustomIcon;

	private int m_CurMsg;

	private int m_AnimateWithWiggleHash = Animator.StringToHash("animateWithWiggle");
	private int m_AnimateNoWiggleHash = Animator.StringToHash("animateNoWiggle");

	private bool bBabble;

	private bool m_InOutro;

    private void Awake()
    {
        // Both listeners are added here and removed through OnDestroy, so they stay registered for
        // the object's whole lifetime.
        ZEventSystem.AddListener<InputGestureEvent>(OnTap);
        ZEventSystem.AddListener<MecanimTracker.MecanimStateEvent>(OnMecanimStateEvent);
    }

	private void OnDestroy()
	{
		Destroy();
	}

	private void Destroy()
	{
        ZEventSystem.RemoveListener<InputGestureEvent>(OnTap);
		ZEventSystem.RemoveListener<MecanimTracker.MecanimStateEvent>(OnMecanimStateEvent);
	}

	public void addMsg(List<string> sMsgs)
	{
		m_Msgs.AddRange(sMsgs);
	}

	/// <summary>
	/// Keeps the event's own message list and resets tapping permission, so a FtueAnimationComplete
	/// event must arrive again before a tap can dismiss.
	/// </summary>
	public void StartDialog(DisplayFTUEEvent e, float fAutoScrollTime, DialogDoneCallback callback, bool bWait)
	{
		m_Msgs = e.m_sMsg;
		m_CustomIcon = e.m_CustomIcon;

		m_AllowTapping = false;

		this.gameObject.transform.localPosition = e.m_Offset;

		this.CommonSetup(fAutoScrollTime, callback, bWait);
	}

	public void StartDialog(string sMsg, float fAutoScrollTime, DialogDoneCallback callback, bool bWait, Sprite customIcon = null)
	{
		// Wraps the single message in a new list. This overload leaves m_AllowTapping as it was.
		m_Msgs = new List<string>();
		m_Msgs.Add(sMsg);
		m_CustomIcon = customIcon;

		if (m_Animator != null)
		{
			m_Animator.SetTrigger(m_AnimateWithWiggleHash);
		}

		this.CommonSetup(fAutoScrollTime, callback, bWait);
	}

	private void CommonSetup(float fAutoScrollTime, DialogDoneCallback callback, bool bWait)
	{
		m_Callback = callback;
		m_fAutoScrollTime = fAutoScrollTime;
		m_Wait = bWait;

		m_InOutro = false;
        
		UIGlobal.setActiveSafe(m_DialogDoneObjRoot, false);

		// Without a wait, the hide/show coroutine runs, pausing 0.2 seconds twice.
		if (!bWait)
		{
			StartCoroutine(HideAndShowDialogBubble());
		}

		// With no custom icon, the exclamation root is shown with the wiggle trigger. With a
		// custom icon, the icon is placed in the image root and the no-wiggle trigger is used.
		if (m_CustomIcon == null)
		{
			UIGlobal.setActiveSafe(m_ExclamationRoot, true);
			UIGlobal.setActiveSafe(m_CustomImageRoot, false);

			if (m_Animator != null)
			{
				m_Animator.SetTrigger(m_AnimateWithWiggleHash);
			}
		}
		else
		{
			UIGlobal.setActiveSafe(m_ExclamationRoot, false);
			UIGlobal.setActiveSafe(m_CustomImageRoot, true);
			m_Icon.sprite = m_CustomIcon;

			if (m_Animator != null)
			{
				m_Animator.SetTrigger(m_AnimateNoWiggleHash);
			}
		}

		m_DefaultFTUEDisplay.m_InstructionBubble.SetActive(true);
		m_InstructionLabel = m_DefaultFTUEDisplay.m_InstructionLabel;

		ContinueDialog(0);
	}

	private void OnTap(InputGestureEvent evt)
	{
		m_tapped = true;
	}

	private void ContinueDialog(int nIndex)
	{
		// A waiting dialog starts one character before the text, so the label's Substring length
		// is zero.
		if (m_Wait)
			m_nCurDisplayCharIndex = -1;
		else
			m_nCurDisplayCharIndex = 0;

		m_CurMsg = nIndex;
		m_WaitForNext = false;

		UpdateDialogLabel();

		// Ends the message at once: the full text is shown, and if another message follows, the
		// next tap advances to it.
		FinishDialog();
	}

	public void EnableBG(bool bEnable)
	{
		UIGlobal.setActiveSafe(m_Background, bEnable);
	}

	public void EnableTapCollision(bool bEnable)
	{
		if (m_BGCollider != null)
		{
			m_BGCollider.enabled = bEnable;
		}
	}

	private bool IsDone()
	{
		if (m_Msgs == null)
			return false;

		// For a message of length 2, the message counts as done at index 1, when the label shows
		// both characters.
		return m_nCurDisplayCharIndex >= m_Msgs[m_CurMsg].Length - 1;
	}

	private void FinishDialog()
	{
		// Jumping to the last index makes IsDone true, so Update reveals no more characters for
		// this message.
		m_nCurDisplayCharIndex = m_Msgs[m_CurMsg].Length - 1;
		UpdateDialogLabel();

		int nextIndex = m_CurMsg + 1;

		if (nextIndex < m_Msgs.Count)
		{
			m_WaitForNext = true;
		}

		// Each call starts its own tip coroutine, so every finished message schedules the tap
		// hint.
		StartCoroutine(TapTipCr());

		TurnOffBabble();
	}

	public void DestroyDialog()
	{
		if (m_Callback != null)
			m_Callback();

		TurnOffBabble();

		ZDestroy.Destroy(gameObject);
	}

	void curDialogDone()
	{
	}

	void Update()
	{
		// While waiting for the intro animation, or for a tap to move to the next message, no
		// characters are revealed.
		if (m_Wait || m_WaitForNext)
		{
			return;
		}

		if (!IsDone())
		{
			if (!bBabble)
				TurnOnBabble();

			// Each label update resets the timer to m_fAutoScrollTime, so one character appears
			// per interval: 0.1 s gives ten characters per second.
			m_fNextCharTimer -= Time.deltaTime;

			if (m_fNextCharTimer <= 0)
			{
				m_nCurDisplayCharIndex++;

				if (IsDone())
					FinishDialog();
				else
					UpdateDialogLabel();
			}
		}
	}

	void UpdateDialogLabel()
	{
		if (m_CurMsg < m_Msgs.Count)
		{

			m_fNextCharTimer = m_fAutoScrollTime;

			if (m_InstructionLabel != null)
			{
				// Shows the first index + 1 characters, so index -1 gives an empty label.
				m_InstructionLabel.text = m_Msgs[m_CurMsg].Substring(0, m_nCurDisplayCharIndex + 1);
			}
		}
	}

	public void OnDialogTapped()
	{
		// Taps during dismissal are ignored, so the dismiss coroutine can't start a second time.
		if (m_InOutro)
		{
			return;
		}

		if (m_WaitForNext)
		{
			ContinueDialog(m_CurMsg + 1);
		}
		else if (!this.IsDone())
		{
			this.FinishDialog();
		}
		else if (m_TapToDestroy && m_AllowTapping)
		{
			StartCoroutine(crDismissDialog());

		}
	}

	private IEnumerator crDismissDialog()
	{
		m_InOutro = true;

		// Waits for the label and done-indicator removal plus two 0.2 s pauses before running the
		// callback and destroying the dialog.
		yield return StartCoroutine(takeAwayChef());

		DestroyDialog();
	}

	private IEnumerator takeAwayChef()
	{
		if (m_InstructionLabel != null)
		{
			ZDestroy.Destroy(m_InstructionLabel.gameObject);
			m_InstructionLabel = null;
		}
		ZDestroy.Destroy(m_DialogDoneObjRoot);
		m_DialogDoneObjRoot = null;

		yield return new WaitForSeconds(0.2f);
		ZEventSystem.Raise(new UIFTUEAnimateOnOff());
		yield return new WaitForSeconds(0.2f);
	}

	private IEnumerator HideAndShowDialogBubble()
	{
		HideDialog();
		yield return new WaitForSeconds(0.2f);
		ShowDialog();
		yield return new WaitForSeconds(0.2f);
	}

	public void HideDialog()
	{
	}

	public void ShowDialog()
	{
	}

	private void OnStartDialog()
	{
		m_Wait = false;
	}

	void TurnOnBabble()
	{
		ZEventSystem.Raise(new DialogAnimateStart());
		bBabble = true;
	}

	void TurnOffBabble()
	{
		ZEventSystem.Raise(new DialogAnimateStop());
		bBabble = false;
	}

	public void OnAnimParentFinished()
	{
		// If the parent animation finishes during the outro, the background is hidden. Otherwise
		// it is the intro ending, which clears m_Wait so Update may reveal text.
		if (m_InOutro)
		{
			EnableBG(false);
		}
		else
		{
			OnStartDialog();
		}
	}

	private void OnMecanimStateEvent(MecanimTracker.MecanimStateEvent e)
	{
		MecanimTracker.StateEvents mecanimStateEnum = e.m_StateEvent;

		switch (mecanimStateEnum)
		{
		case MecanimTracker.StateEvents.FtueAnimationComplete:
			m_AllowTapping = true;
			break;
		default:
			// not our event
			return;
		}
	}

	private IEnumerator TapTipCr()
	{
		yield return new WaitForSeconds(m_TipDelay);

		// The tap hint appears only for tap-to-destroy dialogs that aren't waiting.
		UIGlobal.setActiveSafe(m_DialogDoneObjRoot, m_TapToDestroy && !m_Wait);

		// In simulation, such a dialog dismisses itself one second after the hint appears.
		if (m_TapToDestroy && !m_Wait && TestSetup.IsSimulating)
		{
			yield return new WaitForSeconds(1);
			StartCoroutine(crDismissDialog());
		}
	}
}
