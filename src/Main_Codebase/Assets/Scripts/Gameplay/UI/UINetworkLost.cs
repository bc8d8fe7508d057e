/*
 * No-network popup that closes itself once the network returns. On cancel or retry it either
 * re-raises the no-network event or asks the asset bundle system to retry blocking downloads.
 * ShouldRePrompt makes that choice, and m_InternalRetry decides whether an offline retry prompts
 * again.
 */
using UnityEngine;

using leash.core.app;
using leash.core.assetbundles;
using leash.core.subsystems;

public class UINetworkLost : MonoBehaviour {
	
	bool m_InternalRetry = true;

	public class Cancelled : ZGameEvent {
		
	}

	public void Update()
	{
		if(DLCCache.IsNetworkAvailable())
		{
			OnCancel();
		}
	}

	public void OnCancel() {
		// Cleared first so an offline cancel re-prompts only when RePromptOnNoNetwork is set.
		m_InternalRetry = false;

		Destroy(this.gameObject);

		if(ShouldRePrompt(true))
		{
			ZEventSystem.Raise(new NetworkNotAvailableEvent(DLCCache.UseCellularNetwork));
		}

		if(!DLCCache.IsNetworkAvailable())
		{
			ZEventSystem.Raise(new UINetworkLost.Cancelled());
		}
	}

	public void OnRetry() {
		m_InternalRetry = true;
		bool rePrompt = ShouldRePrompt(true);
		Destroy(this.gameObject);
		if(rePrompt) {
			ZEventSystem.Raise(new NetworkNotAvailableEvent(DLCCache.UseCellularNetwork));
		}
	}

    public void OnEnableCellular() {
        DLCCache.NeedCellNetworkPermission = false;
        DLCCache.UseCellularNetwork = true;
        OnRetry();
    }
	
	private bool ShouldRePrompt(bool retryDownloadsIfNetworked)
	{
		if(!DLCCache.IsNetworkAvailable())
		{
			if(DLCCache.RePromptOnNoNetwork || m_InternalRetry)
			{
				return true;
			}
		}
		
		if(retryDownloadsIfNetworked)
		{
			SubsystemContainerSingleton<GameSystems>.Get< IAssetBundleSystem >().RetryDownloads(DownloadFlags.Blocking);
		}
		return false;
	}
}
