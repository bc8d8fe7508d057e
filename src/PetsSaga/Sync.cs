using System.Collections;
using leash.core.subsystems;
using leash.game;
using leash.core.logging;
using LogGroups = leash.core.logging.LogGroups;
using leash.game.info;
using UnityEngine;

public class Sync : MonoBehaviour
{
    private static bool m_bSyncSucceeded = false;

    public static bool SyncGameData { get; set; }

    private void Start()
    {
		StartCoroutine( crWaitToStart() );
    }


    private IEnumerator crWaitToStart()
    {
		// If SagaMap.Get is null, the sync starts at once.
		while(SagaMap.Get != null && SagaMap.Get.IsAnyLoading())
		{
			yield return null;	// Wait until all data is loaded
		}

		// The flag is read and cleared before the coroutine starts, so the next pass sees false
		// unless someone sets it again.
		bool bSyncGameData = SyncGameData;
		SyncGameData = false;	// To catch out leaks from the last time we ran through Sync

        StartCoroutine( SyncCoroutine(syncDone, bSyncGameData) );
    }


	/// <summary>
	/// Runs to completion in the frame it starts, since nothing yields before the break. The save
	/// happens only for a logged-in user, and endSync always receives true from here.
	/// </summary>
	public static IEnumerator SyncCoroutine(zFriendFlixUser.syncCallback endSync, bool bSyncGameData)
	{
		m_bSyncSucceeded = true;

        StaticLogEmitter.Info(LogGroups.Service, "Sync", "SyncCoroutine", "bSyncGameData: {0}", bSyncGameData);

		if(zCurrentUser.instance.isLoggedIn() )
		{
			zCurrentUser.instance.save(UserDataStore.LocalAndServer, "Low-mem device sync state");
		}

		if(endSync != null)
		{
			endSync(m_bSyncSucceeded);
		}

		yield  break;
	}

	//Callback from sync/login to set bool for sync success
	private static void endSyncCallback(bool bSuccess)
	{
		m_bSyncSucceeded = bSuccess;
	}

	// Our callback delegate on Sync should be a trigger to exit the state
	private void syncDone(bool bSuccess)
	{
		// bSuccess is ignored; the state exits four frames later whatever the result.
		StartCoroutine(delayedExit(4));
	}

	private IEnumerator delayedExit(int nFrames)
	{
		for(int i = 0; i < nFrames; ++i)
		{
			yield return null;
		}

		SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().Next();
	}
}
