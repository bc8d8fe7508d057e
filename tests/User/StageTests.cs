using System.Collections.Generic;
using leash.game;
using leash.game.state;
using UnityEngine;
using Xunit;

namespace Pets.Tests.User
{
	// A splash stage as the first state of the game (the title's prefab, "pfr_title", made a plain stage: a StageSet naming
	// the map as the next state, and a Stage): the stage set's time-out, or IGameManager.Next(), goes on to the map. The
	// Stage's play button cannot be built (its UIPrefabber's anchor is never assigned), so its press, which calls
	// IGameManager.Next(), is made by calling it.
	public class StageTests : System.IDisposable
	{
		private readonly List<eStates> m_States = new List<eStates>();

		public void Dispose()
		{
			Host.Prefabs.Register();	// the host's own title again
		}

		private void StartOnASplash(float timeOut)
		{
			TestEngine.Fresh();
			ZEventSystem.AddListener<GameStateEvent>(e => m_States.Add(e.state));
			Host.StartScene.Prepare(StandIn.DataPath);
			StandIn.RegisterPrefab("pfr_title", g =>
			{
				StageSet stages = g.AddComponent<StageSet>();
				stages.m_NextState = eStates.map;
				stages.m_TimeOut = timeOut;
				g.AddComponent<Stage>();
			});
			UnityEngine.SceneManagement.SceneManager.LoadScene(Host.StartScene.kSceneName);
			UserGame.RunUntil(() => m_States.Contains(eStates.title) && Object.FindObjectOfType<Stage>() != null);
		}

		[Fact]
		public void NextGoesFromTheStageToItsStageSetsNextState()
		{
			StartOnASplash(0f);
			UserGame.RunSeconds(2f);
			Assert.Equal(new[] { eStates.title }, m_States);

			UserGame.Get<IGameManager>().Next();
			UserGame.RunUntil(() => SagaMap.Get != null);
			Assert.Equal(new[] { eStates.title, eStates.map }, m_States);
		}

		[Fact]
		public void TheStageSetsTimeOutGoesToItsNextState()
		{
			StartOnASplash(1f);
			UserGame.RunUntil(() => SagaMap.Get != null);
			Assert.Equal(new[] { eStates.title, eStates.map }, m_States);
		}
	}
}
