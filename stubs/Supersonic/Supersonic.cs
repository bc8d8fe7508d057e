// Stand-in for the Supersonic (ironSource) Unity SDK: Supersonic.Agent, SupersonicConfig, SupersonicEvents,
// SupersonicError, SupersonicPlacement. No ad is ever available: the offerwall fails to initialise, rewarded video
// initialises with no video available, a show request shows nothing, and no reward or credit is ever given. The SDK's
// answers come on a later frame, as the native SDK's do (through the Nimble stand-in's frame hook).
using System;
using System.Collections.Generic;

public class Supersonic
{
	private static readonly SupersonicAgent s_Agent = new SupersonicAgent();

	public static SupersonicAgent Agent
	{
		get { return s_Agent; }
	}
}

public class SupersonicAgent
{
	public void start()
	{
	}

	public void onPause()
	{
	}

	public void onResume()
	{
	}

	public void initOfferwall(string appKey, string userId)
	{
		NimbleBridge_StandIn.Enqueue(() => SupersonicEvents.RaiseOfferwallInitFail(new SupersonicError(SupersonicError.kNoAdsToShow, "Offerwall: no offers available")));
	}

	public void initRewardedVideo(string appKey, string userId)
	{
		NimbleBridge_StandIn.Enqueue(() =>
		{
			SupersonicEvents.RaiseRewardedVideoInitSuccess();
			SupersonicEvents.RaiseVideoAvailabilityChanged(false);
		});
	}

	public void showOfferwall()
	{
		NimbleBridge_StandIn.Enqueue(() => SupersonicEvents.RaiseOfferwallShowFail(new SupersonicError(SupersonicError.kNoAdsToShow, "Offerwall: no offers available")));
	}

	// No video is available: nothing is shown, so no rewarded or closed event follows.
	public void showRewardedVideo()
	{
	}
}

public class SupersonicConfig
{
	private static readonly SupersonicConfig s_Instance = new SupersonicConfig();

	public static SupersonicConfig Instance
	{
		get { return s_Instance; }
	}

	public void setClientSideCallbacks(bool status)
	{
	}
}

public class SupersonicError
{
	internal const int kNoAdsToShow = 509;

	private readonly int m_Code;
	private readonly string m_Description;

	public SupersonicError(int code, string description)
	{
		m_Code = code;
		m_Description = description;
	}

	public int getCode()
	{
		return m_Code;
	}

	public string getDescription()
	{
		return m_Description;
	}

	public override string ToString()
	{
		return m_Code + " : " + m_Description;
	}
}

public class SupersonicPlacement
{
	private string m_PlacementName;
	private int m_RewardAmount;

	public string getPlacementName()
	{
		return m_PlacementName;
	}

	public int getRewardAmount()
	{
		return m_RewardAmount;
	}
}

public class SupersonicEvents
{
	public static event Action onOfferwallInitSuccessEvent;
	public static event Action<SupersonicError> onOfferwallInitFailEvent;
	public static event Action<Dictionary<string, object>> onOfferwallAdCreditedEvent;
	public static event Action<SupersonicError> onOfferwallShowFailEvent;
	public static event Action<SupersonicError> onGetOfferwallCreditsFailEvent;
	public static event Action onRewardedVideoInitSuccessEvent;
	public static event Action<SupersonicError> onRewardedVideoInitFailEvent;
	public static event Action<bool> onVideoAvailabilityChangedEvent;
	public static event Action<SupersonicPlacement> onRewardedVideoAdRewardedEvent;
	public static event Action onRewardedVideoAdClosedEvent;

	internal static void RaiseOfferwallInitFail(SupersonicError error)
	{
		Action<SupersonicError> handler = onOfferwallInitFailEvent;
		if (handler != null)
		{
			handler(error);
		}
	}

	internal static void RaiseOfferwallShowFail(SupersonicError error)
	{
		Action<SupersonicError> handler = onOfferwallShowFailEvent;
		if (handler != null)
		{
			handler(error);
		}
	}

	internal static void RaiseRewardedVideoInitSuccess()
	{
		Action handler = onRewardedVideoInitSuccessEvent;
		if (handler != null)
		{
			handler();
		}
	}

	internal static void RaiseVideoAvailabilityChanged(bool available)
	{
		Action<bool> handler = onVideoAvailabilityChangedEvent;
		if (handler != null)
		{
			handler(available);
		}
	}
}
