using System.Collections.Generic;
using leash.core.config.model;
using leash.core.subsystems;
using leash.core.swrve;

/// <summary>
/// A product bought with coins, from the app config's purchase products.
/// </summary>
public class CoinPurchaseProduct
{
	private const string kSwrveOverrideAttribute = "override";
	private const string kSwrveOverrideDefault = "default";

	public string ID { get; private set; }

	public int Cost { get; private set; }

	public int Quantity { get; private set; }

	public List<string> IncludedPowerUps { get; private set; }

	/// <summary>
	/// The ID of the product that Swrve puts in place of this one ("default": none).
	/// </summary>
	public string SwrveOverride { get; private set; }

	public CoinPurchaseProduct(PurchaseProduct product)
	{
		ID = product.id;
		Cost = product.cost;
		Quantity = product.quantity;
		IncludedPowerUps = product.includedPowerUps;

		SwrveOverride = kSwrveOverrideDefault;
		ISwrve swrve = SubsystemContainerSingleton<GameSystems>.Get<ISwrve>();
		if (swrve != null && !string.IsNullOrEmpty(ID))
		{
			SwrveOverride = swrve.GetResourceAttribute<string>(ID, kSwrveOverrideAttribute, kSwrveOverrideDefault);
		}
	}
}
