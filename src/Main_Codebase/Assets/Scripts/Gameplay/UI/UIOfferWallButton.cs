/*
 * Button handler that plays a press sound, logs the offerwall event with the Location enum's name,
 * and opens the Supersonic offerwall.
 */
using UnityEngine;

using leash.core.subsystems;
using Assets.Pets.Scripts;

public class UIOfferWallButton : MonoBehaviour
{
	public AdLocation Location
	{
		get;
		set;
	}

	public void ShowOfferWall()
	{
		SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("ui_button_press");
		string location = System.Enum.GetName(typeof(AdLocation), Location);
		AnalyticsService.LogCustomEvent_OfferwallAdInit(location);
		Supersonic.Agent.showOfferwall();
	}
}
