using System.Collections.Generic;
using leash.game.effects;
using UnityEditor.Animations;
using UnityEngine;
using Xunit;

namespace Pets.Tests.LocAudio
{
	public class AnimationAndEffectsTests
	{
		[Fact]
		public void MecanimStateTrackerSetsItsBoolAndRaisesItsStateEventsAsTheAnimatorEntersAndLeavesItsState()
		{
			LocalizationTests.ResetEngine();
			AnimatorController controller = new AnimatorController();
			AnimatorState idle = controller.AddState("Idle");
			AnimatorState celebrate = controller.AddState("Celebrate", 0.5f);
			idle.AddTransition(celebrate).AddCondition(AnimatorConditionMode.If, 0f, "celebrate");
			celebrate.AddExitTimeTransition(idle);
			MecanimStateTracker tracker = celebrate.AddStateMachineBehaviour<MecanimStateTracker>();
			tracker.m_StatePath = "Base Layer.Celebrate";
			tracker.m_TrackingName = "isCelebrating";
			tracker.m_Type = MecanimTracker.TrackerTypes.Bool;
			tracker.m_EnterEvent = MecanimTracker.StateEvents.PlaySFX;
			tracker.m_EnterEventParam = "sfx_max_bark";
			tracker.m_ExitEvent = MecanimTracker.StateEvents.AnimationFinish;
			Animator animator = new GameObject("Max").AddComponent<Animator>();
			animator.runtimeAnimatorController = controller;
			var raised = new List<MecanimTracker.MecanimStateEvent>();
			ZEventSystem.EventDelegate<MecanimTracker.MecanimStateEvent> onState = e => raised.Add(e);
			ZEventSystem.AddListener(onState);
			try
			{
				StandIn.RunFrames(2);
				Assert.Empty(raised);
				animator.SetTrigger("celebrate");
				StandIn.RunFrames(1);
				Assert.True(animator.GetBool("isCelebrating"));
				Assert.Equal("Celebrate", animator.StandInState);
				Assert.False(animator.StandInIsTriggerSet("celebrate"));

				StandIn.RunFrames(16);	// the clip's end: back to Idle
				Assert.False(animator.GetBool("isCelebrating"));
				Assert.Equal("Idle", animator.StandInState);

				Assert.Equal(2, raised.Count);
				Assert.Equal(MecanimTracker.StateEvents.PlaySFX, raised[0].m_StateEvent);
				Assert.Equal("sfx_max_bark", raised[0].m_StateParams);
				Assert.Same(animator, raised[0].CallingAnimator);
				Assert.Equal(MecanimTracker.StateEvents.AnimationFinish, raised[1].m_StateEvent);
			}
			finally
			{
				ZEventSystem.RemoveListener(onState);
			}
		}

		[Fact]
		public void AStateTriggersTheAnimatorsRegisteredUnderItsIdentifiersUnlessDisabled()
		{
			LocalizationTests.ResetEngine();
			GameObject duke = new GameObject("Duke");
			Animator dukeAnimator = duke.AddComponent<Animator>();
			duke.SetActive(false);
			duke.AddComponent<AnimatorRegisterWithManager>().m_Identifier = "duke";
			duke.SetActive(true);
			AnimatorController controller = new AnimatorController();
			AnimatorState idle = controller.AddState("Idle");
			AnimatorState greet = controller.AddState("Greet");
			controller.AddAnyStateTransition(greet).AddCondition(AnimatorConditionMode.If, 0f, "greet");
			greet.AddExitTimeTransition(idle);
			TriggerAnimatorOnStateEnter onEnter = greet.AddStateMachineBehaviour<TriggerAnimatorOnStateEnter>();
			onEnter.m_AnimatorIdentifiers = new List<string> { "duke" };
			onEnter.m_Trigger = "wave";
			onEnter.m_BlockIfAnimatorIsDisabled = true;
			Animator max = new GameObject("Max").AddComponent<Animator>();
			max.runtimeAnimatorController = controller;

			max.SetTrigger("greet");
			StandIn.RunFrames(2);
			Assert.True(dukeAnimator.StandInIsTriggerSet("wave"));

			dukeAnimator.ResetTrigger("wave");
			dukeAnimator.enabled = false;
			max.SetTrigger("greet");
			StandIn.RunFrames(2);
			Assert.False(dukeAnimator.StandInIsTriggerSet("wave"));

			// Leaving the scene unregisters it.
			dukeAnimator.enabled = true;
			duke.SetActive(false);
			max.SetTrigger("greet");
			StandIn.RunFrames(2);
			Assert.False(dukeAnimator.StandInIsTriggerSet("wave"));
		}

		[Fact]
		public void ArtTriggersFromTheAnimatorsStatesToggleTheArtOfTheirEffectName()
		{
			LocalizationTests.ResetEngine();
			GameObject pet = new GameObject("Pet");
			Animator animator = pet.AddComponent<Animator>();
			GameObject sparkle = new GameObject("Sparkle");
			sparkle.transform.SetParent(pet.transform, false);
			pet.SetActive(false);
			EnableGameObjectFromMecanim enabler = pet.AddComponent<EnableGameObjectFromMecanim>();
			enabler.EffectNames = new[] { "sparkle" };
			enabler.ArtObjects = new[] { sparkle };
			// Happy turns the sparkle on as it is entered, and off half way through its clip.
			AnimatorController controller = new AnimatorController();
			AnimatorState idle = controller.AddState("Idle");
			AnimatorState happy = controller.AddState("Happy", 1f);
			idle.AddTransition(happy).AddCondition(AnimatorConditionMode.If, 0f, "happy");
			ArtTriggerFromState on = happy.AddStateMachineBehaviour<ArtTriggerFromState>();
			on.EventType = ArtEventType.Enable;
			on.StringName = "sparkle";
			on.Timer = TimeTrigger.Enter;
			ArtTriggerFromState off = happy.AddStateMachineBehaviour<ArtTriggerFromState>();
			off.EventType = ArtEventType.Disable;
			off.StringName = "sparkle";
			off.Timer = TimeTrigger.NormalizedTime;
			off.TriggerTime = 0.5f;
			animator.runtimeAnimatorController = controller;
			pet.SetActive(true);
			StandIn.RunFrames(2);
			Assert.False(sparkle.activeSelf);

			animator.SetTrigger("happy");
			StandIn.RunFrames(1);
			Assert.True(sparkle.activeSelf);
			StandIn.RunFrames(20);
			Assert.False(sparkle.activeSelf);
		}

		[Fact]
		public void PieceEffectBuildsItsFxTintedForThePieceTypeAndPlaysItsSound()
		{
			LocalizationTests.ResetEngine();
			GameObject fx = new GameObject("fx_clear");
			GameObject redPart = new GameObject("p1");
			redPart.transform.SetParent(fx.transform, false);
			GameObject bluePart = new GameObject("p2");
			bluePart.transform.SetParent(fx.transform, false);
			PieceTypeEffect typeEffect = fx.AddComponent<PieceTypeEffect>();
			typeEffect.m_TypeEffects = new[]
			{
				new PieceTypeEffect.TypeEffect { m_PieceType = PuzzlePiece.eMatchingPieceType.p1, m_Effect = redPart },
				new PieceTypeEffect.TypeEffect { m_PieceType = PuzzlePiece.eMatchingPieceType.p2, m_Effect = bluePart }
			};
			FxTintColor tint = fx.AddComponent<FxTintColor>();
			tint.m_Renderers = new Renderer[] { fx.AddComponent<MeshRenderer>() };
			PieceEffect effect = new PieceEffect
			{
				m_FX = fx,
				m_FxAsChild = true,
				m_sound = new SoundEffect { m_playSound = true, m_soundName = "sfx_tile_clear" }
			};
			// The piece prefab that the objective icon shows (a prefab: never awake in the scene).
			GameObject piecePrefab = new GameObject("pf_piece_blue");
			piecePrefab.SetActive(false);
			PuzzlePiece bluePiece = piecePrefab.AddComponent<PuzzlePiece>();
			bluePiece.m_MatchingPieceType = PuzzlePiece.eMatchingPieceType.p2;
			bluePiece.m_FXColor = Color.blue;
			GameObject icon = new GameObject("ObjectiveIcon");
			var sounds = new List<string>();
			ZEventSystem.EventDelegate<PlaySoundEvent> onSound = e => sounds.Add(e.soundName);
			ZEventSystem.AddListener(onSound);
			try
			{
				effect.PlayIconEffect(icon, bluePiece);
			}
			finally
			{
				ZEventSystem.RemoveListener(onSound);
			}

			Assert.Equal(new[] { "sfx_tile_clear" }, sounds);
			Assert.Equal(1, icon.transform.childCount);
			Transform built = icon.transform.GetChild(0);
			Assert.True(built.Find("p2").gameObject.activeSelf);
			Assert.False(built.Find("p1").gameObject.activeSelf);
			MaterialPropertyBlock block = new MaterialPropertyBlock();
			built.GetComponent<Renderer>().GetPropertyBlock(block);
			Assert.Equal(Color.blue, block.GetColor("_TintColor"));
		}
	}
}
