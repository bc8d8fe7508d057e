using System.Collections;
using leash.game.ui;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Pets.Tests.UI
{
	// Job 3: the screen wipe between states, the loading screen under it, and its loading bar.
	public class WipeAndLoadingTests
	{
		[Fact]
		public void StartWipeWaitFadesInAWipeThatDismissScreenWipeFadesOutAndDestroys()
		{
			UIGlobal global = UIRig.Start();
			UIRig.Record<WipeDoneEvent>();
			GameObject splash = global.transform.Find("Splash").gameObject;
			bool bReadyToLoad = false;
			global.StartCoroutine(Wait(global.StartWipeWait(), () => bReadyToLoad = true));

			StandIn.RunFrames(3);
			Assert.True(bReadyToLoad);
			Assert.True(global.inWipe);
			Assert.True(splash == null);
			UIScreenWipe wipe = Object.FindObjectOfType<UIScreenWipe>();
			Assert.NotNull(wipe);

			ZEventSystem.Raise(new DismissScreenWipe());
			StandIn.RunFrames(15);
			Assert.Single(UIRig.Raised);
			Assert.False(global.inWipe);
			Assert.True(wipe == null);
			Assert.False(global.isModalDialogActive());
		}

		[Fact]
		public void TheLoadingBarOnTheWipeShowsTheProgressItIsGivenUntilDismissed()
		{
			UIGlobal global = UIRig.Start();
			global.ShowLoadingBarOnWipe(() => 0.4f);

			StandIn.RunFrames(10);
			LoadingBar bar = Object.FindObjectOfType<LoadingBar>();
			Assert.Equal(0.4f, bar.m_Fill.fillAmount);
			Assert.Equal("ChildRoot", bar.transform.parent.name);

			global.DismissLoadingBar();
			StandIn.RunFrames(1);
			Assert.True(bar == null);
		}

		private static IEnumerator Wait(IEnumerator inner, System.Action done)
		{
			yield return inner;
			done();
		}
	}
}
