using leash.game.ui;
using UnityEngine;
using Xunit;

namespace Pets.Tests.UI
{
	// Job 7: the tutorial bubble UIGlobal shows on DisplayFTUEEvent.
	public class TutorialTests
	{
		[Fact]
		public void AnFtueEventShowsTheTutorialBubbleOnTheHudUntilDismissed()
		{
			UIGlobal global = UIRig.Start();
			bool bDone = false;
			ZEventSystem.Raise(new DisplayFTUEEvent("Match three pets!", true, () => bDone = true));

			UITutorialDialog tutorial = global.HUDCanvas.GetComponentInChildren<UITutorialDialog>();
			Assert.Equal("Match three pets!", tutorial.m_DefaultFTUEDisplay.m_InstructionLabel.text);
			Assert.True(tutorial.m_DefaultFTUEDisplay.m_InstructionBubble.activeSelf);
			Assert.True(global.isInFTUE());

			ZEventSystem.Raise(new DismissFTUE());
			StandIn.RunFrames(1);
			Assert.True(bDone);
			Assert.False(global.isInFTUE());
			Assert.True(tutorial == null);
		}

		[Fact]
		public void TheBackKeyDismissesATutorialThatClosesOnTap()
		{
			UIGlobal global = UIRig.Start();
			ZEventSystem.Raise(new DisplayFTUEEvent("Tap to go on", false, null, null, true));
			UITutorialDialog tutorial = global.HUDCanvas.GetComponentInChildren<UITutorialDialog>();
			Assert.True(tutorial.m_TapToDestroy);

			Input.StandInKey(KeyCode.Escape, true);
			StandIn.RunFrames(1);
			Assert.False(global.isInFTUE());
		}
	}
}
