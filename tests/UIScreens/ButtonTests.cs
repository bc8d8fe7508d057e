using Pets.Tests.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Pets.Tests.UIScreens
{
	public class ButtonTests
	{
		// A command button as the prefabs join it (Button.onClick calls UIButtonZ.OnClick) raises UIMessageEvent with
		// its command and int data; a second press within the reclick time is ignored.
		[Fact]
		public void ButtonZRaisesItsCommandOncePerReclickTime()
		{
			UIRig.Start();
			UIRig.Record<UIMessageEvent>();
			StandIn.RegisterPrefab("UI/TestBankButton", go => Host.Prefabs.CommandButton(go, "Open", "openbank").m_IntData = 7);
			GameObject bank = Object.Instantiate(Resources.Load<GameObject>("UI/TestBankButton"));
			UIButtonZ buttonZ = bank.GetComponentInChildren<UIButtonZ>();
			StandIn.RunFrames(5);

			Button button = buttonZ.GetComponent<Button>();
			button.onClick.Invoke();
			button.onClick.Invoke();

			UIMessageEvent e = Assert.IsType<UIMessageEvent>(Assert.Single(UIRig.Raised));
			Assert.Equal("openbank", e.command);
			Assert.Equal(7, e.intData);
			Assert.Same(buttonZ, e.buttonZ);
		}
	}
}
