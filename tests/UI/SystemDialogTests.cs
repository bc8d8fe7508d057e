using leash.game.ui;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Pets.Tests.UI
{
	// Job 6: the system dialogs UIGlobal opens on events: OK, Yes/No, confirmation, busy, no network, save retry.
	public class SystemDialogTests
	{
		[Fact]
		public void AnOkSystemDialogQueuesTheOkPopupWithItsTexts()
		{
			UIRig.Start();
			ZEventSystem.Raise(new DisplayOkSystemDialog("#UI_ConnectionRequiredTitle", "#UI_ConnectionRequiredDesc"));
			StandIn.RunFrames(1);

			GameObject ok = UIRig.DialogParent.transform.GetChild(0).gameObject;
			Assert.True(UIGlobal.IsSystemDialogShowing);
			Assert.True(UIPopupManager.Instance.IsDialogTypeShowing(UIDialogType.OKPopup));
			Assert.Equal("No Connection", UIRig.Text(ok, "Title"));
			Assert.StartsWith("An internet connection is required", UIRig.Text(ok, "Description"));
		}

		// The player's saved data found unreadable: the game tells the player once.
		[Fact]
		public void AnUnreadableSaveIsToldInOneOkDialog()
		{
			Pets.Tests.User.UserGame.StartOnTheMap();
			int told = 0;
			ZEventSystem.EventDelegate<DisplayOkSystemDialog> onTold = e => told++;
			ZEventSystem.AddListener(onTold);

			ZHockeyApp.IsGameCorrupt = true;
			StandIn.RunFrames(10);
			ZEventSystem.RemoveListener(onTold);

			Assert.Equal(1, told);
		}

		[Fact]
		public void AYesNoSystemDialogIsANativeAlertWhoseAnswerGoesToTheCallback()
		{
			UIRig.Start();
			bool? answer = null;
			ZEventSystem.Raise(new DisplayYesNoSystemDialog("Quit?", "Really quit?", "", "", yes => answer = yes));

			Assert.Equal("Really quit?", EtceteraAndroid.StandInOpenAlert.Message);
			Assert.True(EtceteraAndroid.StandInPressAlertButton("Yes"));
			Assert.True(answer);
			Assert.False(UIGlobal.IsSystemDialogShowing);
		}

		[Fact]
		public void AConfirmationDialogAnswersItsCallbackAndCloses()
		{
			UIRig.Start();
			bool? answer = null;
			ZEventSystem.Raise(new ShowConfirmationDialogEvent("#Quit", "#GenericError_Message", accepted => answer = accepted));
			StandIn.RunFrames(1);
			UIConfirmationDialog dialog = Object.FindObjectOfType<UIConfirmationDialog>();
			UIRig.EndParentAnimation(true);

			Assert.Equal("Something went wrong. Please try again.", UIRig.Text(dialog.gameObject, "Description"));
			dialog.OnConfirmationButtonClicked(false);
			UIRig.EndParentAnimation(false);
			Assert.False(answer);
			Assert.False(UIPopupManager.Instance.IsPopupShowing());
		}

		[Fact]
		public void TheBusyDialogIsTheNativeProgressDialogWhileAsked()
		{
			UIRig.Start();
			ZEventSystem.Raise(new ShowBusyDialogEvent(true));
			StandIn.RunFrames(1);
			Assert.True(EtceteraAndroid.StandInProgressDialogShowing);

			ZEventSystem.Raise(new ShowBusyDialogEvent(false));
			StandIn.RunFrames(1);
			Assert.False(EtceteraAndroid.StandInProgressDialogShowing);
		}

		[Fact]
		public void NoNetworkShowsTheNoNetworkPromptOrOnACarrierNetworkAsksForCellularData()
		{
			UIRig.Start();
			ZEventSystem.Raise(new NetworkNotAvailableEvent(false));
			Assert.NotNull(GameObject.Find("PromptNoNetwork(Clone)"));

			Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
			DLCCache.UseCellularNetwork = false;
			ZEventSystem.Raise(new NetworkNotAvailableEvent(false));
			Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			Assert.NotNull(GameObject.Find("PromptEnableCellular(Clone)"));
			Assert.True(DLCCache.NeedCellNetworkPermission);
			DLCCache.NeedCellNetworkPermission = false;
		}

		[Fact]
		public void AFailedSaveOffersRetryAndAnOutOfStorageFailureRetitlesTheOpenDialog()
		{
			UIRig.Start();
			ZEventSystem.Raise(new FileSaveFailedEvent(null, 5, false));
			StandIn.RunFrames(1);
			ScreenDialog dialog = Object.FindObjectOfType<ScreenDialog>();

			Assert.Equal("Oops!", UIRig.Text(dialog.gameObject, "Title"));
			Assert.Equal("Retry", UIRig.Text(dialog.m_DialogChoiceBox, "Choice0/Label"));
			Assert.False(dialog.m_DialogChoiceBox.transform.Find("Choice1").gameObject.activeSelf);
			Assert.False(dialog.m_CancelButton.activeSelf);

			ZEventSystem.Raise(new FileSaveFailedEvent(null, 112, false));
			Assert.Equal("Out of Storage", UIRig.Text(dialog.gameObject, "Title"));
			Assert.Same(dialog, Object.FindObjectOfType<ScreenDialog>());
		}
	}
}
