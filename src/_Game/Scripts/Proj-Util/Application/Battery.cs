using UnityEngine;

/// <summary>
/// The device's battery, as the Android BatteryManager reports it: the charge level (0 to 1) and whether it charges.
/// </summary>
public static class Battery
{
	private const string kBatteryClass = "com.renrobexplugin.Battery";

	public static double GetBatteryLevel()
	{
		using ( AndroidJavaClass battery = new AndroidJavaClass( kBatteryClass ) )
		{
			return battery.CallStatic<float>( "getLevel" );
		}
	}

	public static bool IsBatteryCharing()
	{
		using ( AndroidJavaClass battery = new AndroidJavaClass( kBatteryClass ) )
		{
			return battery.CallStatic<bool>( "isCharging" );
		}
	}
}
