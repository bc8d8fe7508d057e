using UnityEngine;

using leash.core.subsystems;
using leash.game;
using leash.game.ui;
using leash.game.state;

public class StageSet : MonoBehaviour
{
	/// <summary>
	/// Zero or less disables the timed change to m_NextState.
	/// </summary>
	public float m_TimeOut = 0.0f;
	public float m_IdleTimeContent = 120.0f; // 2 mins

	public bool m_KeepLoadingScreen = false;

	public bool m_PauseDuringWipe = false;	// Pause the game when put in a wipe. Used by 'about' game.
	private float m_PuzzleTimeScale = 1.0f;

	public eStates m_NextState;
	
	private bool m_bPaused = false;
	private float m_fTime = 0.0f;
	private float m_fIdleTime = 0.0f;

	private ZEventBank m_EventBank;

	void OnEnable()
	{
		m_EventBank = new ZEventBank(ZEventBank.Listener<WipeDoneEvent>(OnWipeDoneEvent),
									 ZEventBank.Listener<InputStartEvent>(OnInputStartEvent));
	}

	void OnDisable()
	{
		m_EventBank.RemoveAll();
	}

	void Awake()
	{
		SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().ResetMainCam();
	}

	// Use this for initialization
	void Start ()
	{
		SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().ResetMainCam();

		if(!m_KeepLoadingScreen)
		{
			// In case someone forgets to send it from the menu
			ZEventSystem.Raise(new DismissScreenWipe());
		}

		// Very hard to guarentee that dismiss screenwipe got pushed up before any art assets
		// required by this scene got flagged for delete.
		// Therefore, run the garbage collector to free unused assets.
		Resources.UnloadUnusedAssets();

		// Pause the game during the wipe ... only valid if this is the first scene (e.g. when launching the about game)
		if(m_PauseDuringWipe)
		{
			// Save the current scale so OnWipeDoneEvent can restore it. While it is zero,
			// Time.deltaTime is zero, so the timers in Update stop during the wipe.
			m_PuzzleTimeScale = Time.timeScale;
			Time.timeScale = 0;
		}

		IUIGlobal hUI = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
		if(!hUI.inWipe)
		{
			// No WipeDoneEvent will arrive when no wipe is in progress, so the handler is called
			// directly with null and must not use its argument.
			OnWipeDoneEvent(null);
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(m_bPaused == true)
			return;	// Stop updating, we're paused

		m_fIdleTime += Time.deltaTime;
		m_fTime += Time.deltaTime;

		DelayedState();
	}

	/// <summary>
	/// Once m_fTime reaches m_TimeOut, the request is raised on every unpaused frame, not just
	/// once.
	/// </summary>
	void DelayedState()
	{
		//check the timeout
		if(m_TimeOut > 0f && m_fTime >= m_TimeOut)
		{
			ZEventSystem.Raise(new GameRequestStateEvent(m_NextState, eStates.map));
		}
	}

	void OnWipeDoneEvent(WipeDoneEvent e)
	{
		if(m_PauseDuringWipe)
		{
			Time.timeScale = m_PuzzleTimeScale;
		}
	}

	void OnInputStartEvent(InputStartEvent e)
	{
		// Input arriving while paused does not reset the idle timer.
		if(!m_bPaused) m_fIdleTime = 0.0f;
	}

	/// <summary>
	/// Stops both timers; Time.timeScale is left alone.
	/// </summary>
	public void Pause()
	{
		m_bPaused = true;
	}

	public void Unpause()
	{
		m_bPaused = false;
	}
}
