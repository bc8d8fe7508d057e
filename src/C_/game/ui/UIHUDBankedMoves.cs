/*
 * Shows the player's banked move count on a HUD label and plays a rising tick sound as extra-move
 * increments arrive. Start fetches the moves system and subscribes to two events through an event
 * bank. It first shows the total minus the moves earned last level, so the later events bring the
 * label up to the full accumulated total.
 */
using Assets.Pets.Scripts;
using leash.core.localization.ui;
using leash.core.subsystems;
using leash.game.progress;
using leash.game.ui;
using UnityEngine;

public class MovesBanked : ZGameEvent
{
}

public class UIHUDBankedMoves : MonoBehaviour
{
    public TMPro_LocalizedLabel m_MovesLabel;
    private IOrangeThroneSystem m_OrangeThroneSystem;
    private ZEventBank m_EventBank;
    private float m_AudioCount;

    void Start()
    {
        m_OrangeThroneSystem = SubsystemContainerSingleton<GameSystems>.Get<IOrangeThroneSystem>();
        m_EventBank = new ZEventBank(
            ZEventBank.Listener<MovesBanked>(OnMovesBanked),
            ZEventBank.Listener<IncrementDisplayEvent>(OnIncrementDisplay));

        m_MovesLabel.text = (m_OrangeThroneSystem.AccumulatedMoves - m_OrangeThroneSystem.MovesEarnedLastLevel).ToString();
        m_AudioCount = 0;
    }

    public void Destroy()
    {
        if(m_EventBank != null)
            m_EventBank.RemoveAll();
    }

    public void OnMovesBanked(MovesBanked e)
    {
        m_MovesLabel.text = m_OrangeThroneSystem.AccumulatedMoves.ToString();
    }

    public void OnIncrementDisplay(IncrementDisplayEvent e)
    {
        if (e.m_Type == zFriendFlixUser.GiftTypes.ExtraMoves)
        {
            m_MovesLabel.text = m_OrangeThroneSystem.AccumulatedMoves.ToString();
            // Pitch rises one semitone per tick as 2^(n/12), so tick 0 plays at 1.0 and tick 12 at
            // 2.0. The cap then holds every later tick at 2.0, one octave up.
            float pitch = Mathf.Pow(2f,((float)m_AudioCount)/12f);
            if ( pitch > 2.0f ) {
                pitch = 2.0f;
            }
            SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFXWithPitchChange("ui_counter_tick",pitch);
            m_AudioCount++;
        }
    }
}
