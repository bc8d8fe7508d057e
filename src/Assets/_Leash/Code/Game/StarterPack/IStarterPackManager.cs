/*
 * Lists available starter packs into a caller's list, takes purchased products, and recognizes
 * starter-pack Google ids.
 */
using System.Collections.Generic;
using leash.core.iap;
using leash.core.subsystems;

namespace leash.game.starterpack
{
	public interface IStarterPackManager : ISubsystem
	{
		void GetAvailablePacks(List<StarterPackDTO> outPacks);

		void OnIAPProductPurchased(InAppPurchaseProduct product);

		bool IsStarterPack(string googleId);
	}
}
