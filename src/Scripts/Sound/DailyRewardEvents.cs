/// <summary>
/// Raised at the steps of the daily reward presentation.
/// </summary>
public class DailyRewardEvents : ZGameEvent
{
	public enum types
	{
		KeyCollect,
		CoinCollect,
		DaySuccess,
		KeyCharge,
		ChestOpen,
		ChestCollectPowerup
	}

	public types type;

	public DailyRewardEvents(types eType)
	{
		type = eType;
	}
}
