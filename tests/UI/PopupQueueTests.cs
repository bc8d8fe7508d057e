using leash.game.ui;
using UnityEngine;
using Xunit;

namespace Pets.Tests.UI
{
	// Job 2: the popup queue of UIPopupManager, as UIGlobal's frame drives it.
	public class PopupQueueTests
	{
		[Fact]
		public void QueuedPopupsShowOneAtATimeAndClosingOneRaisesDialogClosedAndShowsTheNext()
		{
			UIRig.Start();
			UIRig.Record<UIDialogClosedEvent>();
			GameObject help = UIPopupManager.Instance.CreateAndQueuePopup(UIDialogType.HelpCenter);
			GameObject rate = UIPopupManager.Instance.CreateAndQueuePopup(UIDialogType.PleaseRateDialog);
			Animator parent = UIRig.DialogParent.GetComponent<Animator>();

			StandIn.RunFrames(1);
			Assert.True(help.activeSelf);
			Assert.Same(UIRig.DialogParent.transform, help.transform.parent);
			Assert.True(parent.StandInIsTriggerSet("EnterRight"));
			Assert.False(rate.activeSelf);
			Assert.True(UIPopupManager.Instance.AllowButtonPress());

			help.GetComponent<UILeashDialog>().CloseDialog();
			Assert.True(parent.StandInIsTriggerSet("ExitLeft"));
			UIRig.EndParentAnimation(false);
			StandIn.RunFrames(1);

			Assert.Single(UIRig.Raised);
			Assert.True(help == null);
			Assert.True(rate.activeSelf);
			Assert.True(UIPopupManager.Instance.IsDialogTypeShowing(UIDialogType.PleaseRateDialog));
		}

		[Fact]
		public void ATypeIsQueuedOnceUnlessItAllowsDuplicates()
		{
			UIRig.Start();

			Assert.NotNull(UIPopupManager.Instance.CreateAndQueuePopup(UIDialogType.HelpCenter));
			Assert.Null(UIPopupManager.Instance.CreateAndQueuePopup(UIDialogType.HelpCenter));
			Assert.NotNull(UIPopupManager.Instance.CreateAndQueuePopup(UIDialogType.OKPopup));
			Assert.NotNull(UIPopupManager.Instance.CreateAndQueuePopup(UIDialogType.OKPopup));
		}

		[Fact]
		public void AHighPriorityPopupStacksOverTheShownOneWhichComesBackWhenItCloses()
		{
			UIRig.Start();
			GameObject help = UIPopupManager.Instance.CreateAndQueuePopup(UIDialogType.HelpCenter);
			StandIn.RunFrames(1);

			GameObject ok = UIPopupManager.Instance.CreateHighPriorityPopup(UIDialogType.OKPopup);
			Assert.Equal("StackedDialogParent", ok.transform.parent.name);
			UIRig.EndParentAnimation(false);
			Assert.True(UIPopupManager.Instance.IsDialogTypeShowing(UIDialogType.OKPopup));

			UIPopupManager.Instance.ForceCloseTopPopup();
			UIRig.EndParentAnimation(false, "StackedDialogParent");
			StandIn.RunFrames(1);
			Assert.True(ok == null);
			Assert.True(help.activeSelf);
			Assert.True(UIPopupManager.Instance.IsDialogTypeShowing(UIDialogType.HelpCenter));
		}

		[Fact]
		public void ButtonsWaitWhileAPopupParentAnimates()
		{
			UIRig.Start();
			UIPopupManager.Instance.CreateAndQueuePopup(UIDialogType.HelpCenter);
			StandIn.RunFrames(1);

			UIRig.DialogParent.GetComponent<Animator>().StandInState = "EnterRight";
			Assert.False(UIPopupManager.Instance.AllowButtonPress());
		}
	}
}
