using leash.core.logging;
using leash.core.network;

/// <summary>
/// Customer support: builds the player's help page address from the config's TeslaUrlFormat and TeslaHost
/// ({0} the host, {1} the player's user id) and hands it to the consumer, or tells it that none could be had.
/// </summary>
public class TeslaCustomerSupport
{
	public static readonly TeslaCustomerSupport instance = new TeslaCustomerSupport();

	private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.UI, "TeslaCustomerSupport");

	public void IDFlow(ITeslaURLConsumer consumer)
	{
		string format = Config.getValue<string>(Config.Keys.TeslaUrlFormat, null);
		string host = Config.getValue<string>(Config.Keys.TeslaHost, null);
		if (string.IsNullOrEmpty(format) || string.IsNullOrEmpty(host) || Authentication.Session == null)
		{
			s_Log.Warning("IDFlow", "No customer support address: format {0}, host {1}", format, host);
			consumer.OnErrorGettingURL();
			return;
		}
		consumer.OpenURL(string.Format(format, host, Authentication.Session.UserID));
	}
}
