/*
 * Subsystem contract for getting the active Upsell and ending promotions by id.
 */
using UnityEngine;
using leash.core.subsystems;
using com.ea.pets.model.proto;

namespace leash.game.upsell
{
	public interface IUpsellManager : ISubsystem
	{
		Upsell GetActiveUpsell();

		void HandlePromotionEnd(string id);
	}
}
