using UnityEngine;

/// <summary>
/// Controller for imprisoned friends in levels.
/// </summary>
public class PuzzleCharacterCagedFriend : MonoBehaviour
{
    /// <summary>
    /// Called from mecanim - moves the quad to the foreground character layer.
    /// </summary>
    public void OnSwitchSorting()
    {
        // SetQuad must have run first. Moves the quad from the background character layer to the
        // foreground one.
        m_pQuad.layer = LayerMask.NameToLayer("EnvForegroundChar");
    }
    /// <summary>
    /// Called from Mecanim - raises the escape finished event.
    /// </summary>
    public void OnEscapeFinished()
    {
        ZEventSystem.Raise(new EscapeFinishedEvent());
    }

    /// <summary>
    /// Stores the quad and puts it on the EnvBackgroundChar layer.
    /// </summary>
    public void SetQuad(GameObject pQuad)
    {
        // Both layer names must exist in the project's layer settings.
        m_pQuad = pQuad;
        m_pQuad.layer = LayerMask.NameToLayer("EnvBackgroundChar");
    }

    /// <summary>
    /// Raised by OnEscapeFinished and carries no data.
    /// </summary>
    public class EscapeFinishedEvent : ZGameEvent { }
    /// <summary>
    /// We need to point to it, as the color layers are 1 movie clip from Flash...
    /// So we can't adjust the whole thing, we have detatch the grid item, and add to the 
    ///    background layer...
    /// </summary>
    private GameObject m_pQuad;
}
