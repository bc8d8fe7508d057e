using leash.core.subsystems;
using leash.game.progress;
using Pets.Tests.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Pets.Tests.UIScreens
{
	public class MapLabelTests
	{
		// The map's lives counter (a UIConnector of process LivesCountUpdated, refreshed once a second) shows the
		// player's lives from the lives subsystem, and a lost life within its update period.
		[Fact]
		public void TheLivesLabelShowsThePlayersLivesAndFollowsALostLife()
		{
			UIRig.Start(typeof(IPlayerLives));
			IPlayerLives lives = GameSystems.Get<IPlayerLives>();
			GameObject label = new GameObject("LivesCount");
			Text text = label.AddComponent<Text>();
			UIConnector connector = label.AddComponent<UIConnector>();
			connector.m_Component = text;
			connector.m_ProcessType = UIConnector.eProcesses.LivesCountUpdated;
			connector.m_UpdateRate = 1f;
			StandIn.RunFrames(1);
			int before = lives.lives;
			Assert.Equal(before.ToString(), text.text);

			lives.LostLife();
			Assert.Equal(before.ToString(), text.text);
			StandIn.RunFrames(Mathf.CeilToInt(1f / StandIn.FrameStep) + 1);

			Assert.Equal((before - 1).ToString(), text.text);
		}
	}
}
