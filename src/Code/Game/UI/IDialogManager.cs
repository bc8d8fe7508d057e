/*
 * Declares dialog and loading-screen support: loading and intro prefabs, a minimum loading time,
 * and popups shown per surface moment.
 */
using leash.core.subsystems;
using UnityEngine;

namespace leash.game.ui
{
	public interface IDialogManager : ISubsystem
	{
		bool OnLoadShown { get; set; }

		Object GetLoadingScreenVariationPrefab();
		GameObject GetPetIntroPrefab();
		float GetMinimumLoadingScreenTime();
		int ShowDialogPopups(DialogConfig.SurfaceMomentType surfaceMomentType);
	}
}
