using UnityEngine;
using leash.game.state;

/// <summary>
/// Clears the animation play tracking data whenever the game state changes.
/// </summary>
public class AuxiliaryAnimationManager : MonoBehaviour
{
    private ZEventBank m_EventBank;

    /// <summary>
    /// Listens only while enabled. Every GameStateEvent, whatever its content, clears the
    /// SetAnimParameterAfterNumPlays tracking data.
    /// </summary>
    private void OnEnable()
    {
        m_EventBank = new ZEventBank(
            ZEventBank.Listener<GameStateEvent>(OnGameStateEvent));
    }

    private void OnDisable()
    {
        m_EventBank.RemoveAll();
    }

    #region Event Handlers

    private void GameStateChangeInit()
    {
        SetAnimParameterAfterNumPlays.ClearTrackingData();
    }

    private void OnGameStateEvent(GameStateEvent e)
    {
        GameStateChangeInit();
    }
    #endregion
}
