namespace leash.core.config
{
	/// <summary>
	/// Fired after an app config has been loaded, once its catalogs (products, rewards) can be read.
	/// </summary>
	public class CatalogDownloadedEvent : ZGameEvent
	{
	}
}
