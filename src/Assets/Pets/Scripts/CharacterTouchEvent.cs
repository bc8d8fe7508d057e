/// <summary>
/// The ZEvent for when a character was touched
/// </summary>
public class CharacterTouchEvent : ZGameEvent
{
    /// <summary>
    /// Character is the m_Character string of the touched Character_Touch_Listener.
    /// </summary>
    public CharacterTouchEvent(string character)
    {
        Character = character;
    }

    public string Character { get; private set; }
}
