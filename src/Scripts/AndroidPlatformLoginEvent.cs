/// <summary>
/// Game event that carries whether an Android platform login succeeded.
/// </summary>
public class AndroidPlatformLoginEvent : ZGameEvent
{
	public AndroidPlatformLoginEvent(bool bSuccess)
	{
		this.Success = bSuccess;
	}

	public bool Success { get; private set; }
}
