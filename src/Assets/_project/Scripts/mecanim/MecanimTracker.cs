/*
 * Base behaviour that mirrors a state's activity into an animator parameter and broadcasts game
 * events. OnEnable hashes the tracking name and state path. Subclasses call SetState on enter and
 * exit, which ignores other paths, sets or clears a bool or trigger, and raises
 * MecanimTrackerStateChange. They then call TriggerEnterState or TriggerExitState, which raise
 * MecanimStateEvent unless the configured event is None. OnStateEnter records the animator those
 * events carry.
 */
using UnityEngine;

public class MecanimTracker : StateMachineBehaviour
{
	/// <summary>
	/// Values from IntroComplete on are implicit, and Unity serializes enum fields by number, so
	/// new entries belong at the end; inserting one shifts every later value already set in assets.
	/// </summary>
	public enum StateEvents
	{
		None = 0,
		IntroComplete = 1,
		PieceCollectStarted,
		PieceCollectFinished,
		GrabTile,
		DropTile,
		PickupTile,
		DestroyTile,
		IntroFridgeSwipe,
		RunRightStart,
		RunRightStop,
		RunLeftStart,
		RunLeftStop,
		ShowBall,
		HideBall,
		FetchFinished,
		SquirrelJump,
		PlaySFX,
		PlayVOSFX,
		PlayMusic,
        ChangeMusicState,
		ShowWinScreen,
		NormanVentsOpenAnimationEnd,
		ChloeStartEat,
		InGamePopupAnimationEnd,
		ObjectiveTextAnimationEnd,
		FullCakeCollectFinish,
		AnimationStart,
		AnimationFinish,
		MarkCakeForEating,
		SquirrelKnockout,
		StopAudioSFX,
		StopAudioMusic,
		OutOfMovesStart,
		MovesPurchasedEnd,
		FrogDestroyUp,
		FrogDestroyLeft,
		FrogDestroyRight,
        IntroReady,
        RunLoopExecution,
        BestFriendsCameo,
        BestFriendsCameoEnd,
        ParakeetFlyStart,
        ParakeetHitTarget,
        ParakeetDestroy,
        FrogDestroyDown,
        DestroyFrog,
        StartVFX,
        KickTile,
        PlaySFXAsMusic,
        ScratchStarted,
        FtueAnimationComplete,
        ObjectiveAnimationOutComplete
	}

	public enum TrackerTypes
	{
		Bool,
		Trigger
	}

    public class MecanimTrackerStateChange : ZGameEvent
    {
        public MecanimTrackerStateChange(int parameterNameHash, bool state)
        {
            m_ParameterNameHash = parameterNameHash;
            m_State = state;
        }

        public int m_ParameterNameHash { get; private set; }
        public bool m_State { get; private set; }
    }

	public class MecanimStateEvent : ZGameEvent
	{
		public MecanimStateEvent( StateEvents stateEvent, Animator callingAnimator, string param = "" )
        {
            m_StateEvent = stateEvent;
            m_StateParams = param;
            CallingAnimator = callingAnimator;
		}

        public StateEvents m_StateEvent { get; private set; }
        public string m_StateParams { get; private set; }
        public Animator CallingAnimator { get; private set; }
	}

	public string m_StatePath;

	public string m_TrackingName;
	public TrackerTypes m_Type;

	private int m_TrackingNameHash;
	private int m_StatePathHash;

	public StateEvents m_EnterEvent;
	public StateEvents m_ExitEvent;

	public bool m_TriggerTrackerEvents = true;
	public string m_EnterEventParam = string.Empty;
	public string m_ExitEventParam = string.Empty;

    protected Animator m_Animator;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Only assigned here, so events carry the animator seen at the last state entry, and null
        // before any entry.
        m_Animator = animator;
        base.OnStateEnter(animator, stateInfo, layerIndex);
    }

    public void OnEnable()
	{	
		m_TrackingNameHash	= Animator.StringToHash(m_TrackingName);
		m_StatePathHash		= Animator.StringToHash(m_StatePath);
	}

    protected virtual void TriggerEnterState()
	{
		// None means no event is configured. The param string is passed through unchanged and is
		// empty by default.
		if (m_EnterEvent != StateEvents.None)
		{
			ZEventSystem.Raise(new MecanimStateEvent(m_EnterEvent, m_Animator, m_EnterEventParam));
		}
	}

	protected void TriggerExitState()
	{
		if (m_ExitEvent != StateEvents.None)
		{
			ZEventSystem.Raise(new MecanimStateEvent(m_ExitEvent, m_Animator, m_ExitEventParam));
		}
	}

	protected void SetState(Animator animator, int statePath, bool state)
	{
		// A mismatched path or disabled tracking skips both the parameter change and the
		// MecanimTrackerStateChange event.
		if (m_StatePathHash != statePath || m_TriggerTrackerEvents == false)
		{
			return;
		}

		switch (m_Type)
		{
			case TrackerTypes.Bool:
                animator.SetBool(m_TrackingNameHash, state);
				break;

			case TrackerTypes.Trigger:
				// The trigger is set on enter and reset on exit, so one the animator has not
				// consumed by exit is discarded.
				if (state)
				{
                    animator.SetTrigger(m_TrackingNameHash);
				}
				else
				{
                    animator.ResetTrigger(m_TrackingNameHash);
				}
				break;
		}

        ZEventSystem.Raise(new MecanimTrackerStateChange(m_TrackingNameHash, state));
	}
}
