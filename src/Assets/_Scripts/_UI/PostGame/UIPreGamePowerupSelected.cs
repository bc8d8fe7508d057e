/// <summary>
/// Payload-free event; raising it signals by its type alone.
/// </summary>
public class UIPreGamePowerupSelected : ZGameEvent {}
