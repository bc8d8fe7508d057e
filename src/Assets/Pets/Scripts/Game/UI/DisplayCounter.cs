/*
 * Shows a numeric label for one gift type and animates it toward a target value. OnEnable reads
 * the starting value, shows it and subscribes OnIncrementDisplay to IncrementDisplayEvent until
 * OnDisable. Each matching event raises the target, and Update moves the shown value linearly from
 * the spin's start value to the target over the UI global's TotalCounterSpinTime. While it counts,
 * coins play short ticks whose pitch rises and other types play a looping tally sound, which stops
 * when the count reaches its target. If the live value drops below the target, the label jumps
 * straight down to it.
 */
using com.ea.corona.zGlobal.zEvents.zUserEvents;
using leash.core.localization.ui;
using UnityEngine;
using leash.core.subsystems;
using leash.game.progress;
using leash.game.ui;

public class DisplayCounter : MonoBehaviour
{
	public TMPro_LocalizedLabel m_Label;
	public zFriendFlixUser.GiftTypes m_Type;
	/// <summary>
	/// Created in OnEnable and cleared in OnDisable, so the event listener exists only while the
	/// component is enabled.
	/// </summary>
	private ZEventBank m_EventBank;

	/// <summary>
	/// The shown and target values differ only while a spin is running; Update and
	/// PlayTickAudioIfNeeded both treat equality as "done".
	/// </summary>
	private int m_CurrentlyDisplayedValue;
	private int m_CurrentTargetValue;
	/// <summary>
	/// The spin's start value and time are the lerp origin; they are set once per spin and kept
	/// while later increments arrive.
	/// </summary>
	private int m_SpinStartValue;
	private float m_SpinStartTime;
	/// <summary>
	/// Number of ticks played in the current burst; it raises the coin tick pitch and resets after
	/// one quiet second.
	/// </summary>
	private int m_IncrementCount;
	private float m_LastAudioPlayedTime;
	private bool m_PlayingTallySFX;

	private static readonly leash.core.logging.LogEmitter s_Log
		= new leash.core.logging.LogEmitter(leash.core.logging.LogGroups.Game, "DisplayCounter");
	public void Start()
	{
		m_LastAudioPlayedTime = Time.time;
		m_IncrementCount = 0;
		m_PlayingTallySFX = false;
	}

	public void OnEnable()
	{
		// For ExtraMoves the start value excludes last level's earned moves, so those moves can be
		// counted up by a later increment event.
		m_CurrentTargetValue = m_CurrentlyDisplayedValue = GetInitialValue();
		SetUILabel( m_CurrentlyDisplayedValue );

		m_EventBank = new ZEventBank(ZEventBank.Listener<IncrementDisplayEvent>(OnIncrementDisplay));
	}

	public void OnDisable()
	{
		m_EventBank.RemoveAll();

		if (m_PlayingTallySFX)
		{
			var audio = SubsystemContainerSingleton<GameSystems>.Get<Assets.Pets.Scripts.IAudioManager>();
			audio.StopSFX("ui_point_tally");
			m_PlayingTallySFX = false;
		}
	}

	public void OnIncrementDisplay( IncrementDisplayEvent e )
	{
		if ( e.m_Type == m_Type )
		{
			// Track an audio sfx  if we are not already spinning our numbers.
			bool isSpinningNumbers = m_CurrentlyDisplayedValue != m_CurrentTargetValue;

			// Now update our target.
			m_CurrentTargetValue += e.m_AmountToAdd;

            // Do not penalize the spin for only a few to translate..
            if ((Mathf.Abs(m_CurrentlyDisplayedValue - m_CurrentTargetValue) <= 1))
            {
                // Short circuit.
				m_CurrentlyDisplayedValue = m_CurrentTargetValue;
				SetUILabel(m_CurrentlyDisplayedValue);

				// Play our tick sounds..
				PlayTickAudioIfNeeded();
            }
            else
            {
                // Do not restart if already in the process of spinning.. we don't want to reset the total time.. 
                if (!isSpinningNumbers)
                {
					// Coins get per-step ticks from PlayTickAudioIfNeeded instead of the tally
					// loop.
					if ( m_Type != zFriendFlixUser.GiftTypes.Coins )
					{
                        if (!m_PlayingTallySFX)
						{
							var audio = SubsystemContainerSingleton<GameSystems>.Get<Assets.Pets.Scripts.IAudioManager>();
							audio.PlaySFX("ui_point_tally");
							m_PlayingTallySFX = true;
						}
					}

                    // Kick off our spin timer.
                    m_SpinStartTime = Time.time;
                    m_SpinStartValue = m_CurrentlyDisplayedValue;
                }
            }
		}
	}

	void Update()
	{
		var actualValue = GetActualValue();
		// A live value below the target, such as after spending, snaps both values down with no
		// animation. Carrots and BankedMoves return the target itself, so they never take this
		// branch.
		if (actualValue < this.m_CurrentTargetValue)
		{
			this.m_CurrentTargetValue = m_CurrentlyDisplayedValue = actualValue;
			SetUILabel( m_CurrentlyDisplayedValue );
		}
		else if ( m_CurrentlyDisplayedValue != m_CurrentTargetValue )
		{
			var uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<leash.game.ui.IUIGlobal>();
			// Example: TotalCounterSpinTime 2 and 1 second elapsed gives 0.5, so a spin from 10 to
			// 30 shows 20.
			float normalizedSpinPos = ((Time.time - m_SpinStartTime) / uiGlobal.TotalCounterSpinTime);
			if ( normalizedSpinPos >= 1.0f )
			{
				m_CurrentlyDisplayedValue = m_CurrentTargetValue;
			}else{
				// Currently linear.
				m_CurrentlyDisplayedValue = Mathf.RoundToInt( Mathf.Lerp( m_SpinStartValue, m_CurrentTargetValue, normalizedSpinPos ) );
			}
			// Update the UI.
			SetUILabel( m_CurrentlyDisplayedValue );

			// Play our tick sounds..
			PlayTickAudioIfNeeded();
		}
	}

	private void PlayTickAudioIfNeeded()
	{
		// Coin ticks are limited to one every 0.1 seconds. Pitch is 2^(n/12), rising one semitone
		// per tick and capped at 2 (one octave) from the twelfth tick on.
		if ( m_Type == zFriendFlixUser.GiftTypes.Coins && (Time.time - m_LastAudioPlayedTime) > 0.1f )
		{
			float pitchMultiplier = Mathf.Pow(2.0f, (m_IncrementCount/12.0f));
			if (pitchMultiplier > 2.0f)
				pitchMultiplier = 2.0f;

			var audio = SubsystemContainerSingleton<GameSystems>.Get<Assets.Pets.Scripts.IAudioManager>();
            audio.PlaySFXWithPitchChange("ui_counter_tick", pitchMultiplier);

			m_LastAudioPlayedTime = Time.time;
			m_IncrementCount++;
		}

		// After more than a second without a tick, the next burst starts again at base pitch.
		if ((Time.time - m_LastAudioPlayedTime) > 1.0f)
		{
			m_IncrementCount = 0;
		}

		// The tally loop stops here as soon as the shown value reaches the target.
		if (m_PlayingTallySFX && m_CurrentlyDisplayedValue == m_CurrentTargetValue)
		{
			var audio = SubsystemContainerSingleton<GameSystems>.Get<Assets.Pets.Scripts.IAudioManager>();
			audio.StopSFX("ui_point_tally");
			m_PlayingTallySFX = false;
		}
	}

	private int GetInitialValue()
	{
		if (m_Type == zFriendFlixUser.GiftTypes.ExtraMoves)
		{
			var throneSystem = SubsystemContainerSingleton<GameSystems>.Get<IOrangeThroneSystem>();
			return (int)throneSystem.AccumulatedMoves - (int)throneSystem.MovesEarnedLastLevel;
		}
		return GetActualValue();
	}

	private int GetActualValue()
	{
		switch (m_Type)
		{
	    case zFriendFlixUser.GiftTypes.Coins:
	        return zFriendFlixUser.coins();
	    case zFriendFlixUser.GiftTypes.life:
	    {
            var playerLives = SubsystemContainerSingleton<GameSystems>.Get<IPlayerLives>();
            return playerLives.lives;
	    }
	    case zFriendFlixUser.GiftTypes.ExtraMoves:
	    {
            var throneSystem = SubsystemContainerSingleton<GameSystems>.Get<IOrangeThroneSystem>();
            return (int)throneSystem.AccumulatedMoves;
	    }
		// These types have no live source, so their value follows only the increment events.
		case zFriendFlixUser.GiftTypes.Carrots:
		case zFriendFlixUser.GiftTypes.BankedMoves:
            return m_CurrentTargetValue;
		default:
			// An unknown type yields 0, which makes Update snap any positive target down to 0.
			s_Log.Warning("GetActualValue", string.Format("Unknown type {0}", m_Type.ToString()));
			return 0;
		}
	}

	private void SetUILabel(int amount)
	{
		m_Label.text = string.Format("{0}", amount);
	}
	private void SetUILabel(string text)
	{
		m_Label.text = text;
	}
}
