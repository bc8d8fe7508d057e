/// <summary>
/// A sequence of input gestures that opens the debug menu (UIGlobal.m_DebugMenuActivate). The game
/// builds none: UIGlobal.ShowDebugMenu is empty.
/// </summary>
public class InputGestureSequence
{
}
