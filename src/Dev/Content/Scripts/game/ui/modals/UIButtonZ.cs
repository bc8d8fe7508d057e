/*
 * Turns button clicks into UIMessageEvent events carrying the button's command, int data and the
 * button itself. OnClick throttles clicks: it ignores multi-touch and waits out a first-click
 * delay and a reclick interval. A negative reclick time makes the button one-shot. It can also
 * play a sound effect.
 */
using UnityEngine;
using Assets.Pets.Scripts;
using leash.core.subsystems;

public class UIMessageEvent : ZGameEvent
{
    public UIButtonZ buttonZ { get; private set; }
    public string command { get; private set; }
    public int intData { get; private set; }
    public string submittedInput { get; private set; }

    // A button's press: its click command and int data; sSubmittedInput is the text a field submitted, or null.
    public UIMessageEvent( UIButtonZ button, string sSubmittedInput )
        : this( button != null ? button.m_ClickCommand : null, button != null ? button.m_IntData : 0, button )
    {
        submittedInput = sSubmittedInput;
    }

    /// <summary>
    /// A click with no submitted text.
    /// </summary>
    public UIMessageEvent( UIButtonZ button )
        : this( button, null )
    {
    }

    /// <summary>
    /// A command with no button; intData is 0 and buttonZ is null.
    /// </summary>
    public UIMessageEvent( string sCommand )
        : this( sCommand, 0, null )
    {
    }

    public UIMessageEvent( string sCommand, int nIntData, UIButtonZ button )
    {
        command = sCommand;
        intData = nIntData;
        buttonZ = button;
    }
}

public class UIButtonZ : MonoBehaviour
{
    public string m_ClickCommand = "click";
    public int m_IntData;
    public string m_StringData;
    /// <summary>
    /// Minimum seconds between accepted clicks; a negative value lets only the first click through.
    /// </summary>
    public float m_ReclickTime = 1.5f;
    /// <summary>
    /// Seconds after Start before the first click is accepted.
    /// </summary>
    public float m_FirstClickDelay = 0;
    public string m_ButtonLocation;

    public GameObject m_Owner;

    public string m_ButtonSFX;

    private float m_fLastClickTime;
    private float m_fStartTime;

    private bool m_bOneShotClicked;

    public void simulateClick()
    {
        OnClick();
    }

    public void OnClick()
    {
        // Presses made with more than one finger down are ignored.
        if ( UnityEngine.Input.touchCount > 1 )
        {
            return;
        }

        if ( m_bOneShotClicked )
        {
            return;
        }

        float fTime = Time.realtimeSinceStartup;
        // A click counts only once both the start delay and the reclick interval have passed.
        // Example: Start at 10.0 with FirstClickDelay 0.5 and ReclickTime 1.5 gives a last-click
        // time of -1.5, so the threshold is max(10.5, 0) = 10.5. A click at 10.6 passes, and the
        // next threshold becomes max(10.5, 12.1) = 12.1.
        if ( fTime > Mathf.Max( m_fStartTime + m_FirstClickDelay, m_fLastClickTime + m_ReclickTime ) )
        {
            ZEventSystem.Raise( new UIMessageEvent( this, null ) );
            m_fLastClickTime = fTime;
            // For a negative ReclickTime, this locks out every later click.
            m_bOneShotClicked = m_ReclickTime < 0;

            if (!string.IsNullOrEmpty(m_ButtonSFX))
            {
                IAudioManager audioManager = SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>();
                audioManager.PlaySFX(m_ButtonSFX, SFXFlags.None);
            }
        }
    }

    public void TriggerAudio()
    {
        IAudioManager audioManager = SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>();
        audioManager.PlaySFX(m_ButtonSFX, SFXFlags.None);
    }


    private void OnSubmit( string s )
    {
        // Submitted text is raised straight away, without the click throttling.
        ZEventSystem.Raise( new UIMessageEvent( this, s ) );
    }

    void Start()
    {
        m_fStartTime = Time.realtimeSinceStartup;
        // Setting the last click to minus the reclick time makes the reclick term equal zero, so
        // only the start delay holds back the first click.
        m_fLastClickTime = -m_ReclickTime;
    }
}
