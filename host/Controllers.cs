using UnityEditor.Animations;
using UnityEngine;

namespace Host
{
	// The animator controllers of the host's prefabs (Prefabs.cs gives each to its prefab's Animator): the states, parameters, clip
	// events and state machine behaviours that the game's code names; the clips' lengths are short placeholders.
	public static class Controllers
	{
		private const AnimatorConditionMode If = AnimatorConditionMode.If;
		private const AnimatorConditionMode IfNot = AnimatorConditionMode.IfNot;

		// Max on the map (Relationship): idle; a run left or right while its bool is set (the start, a loop step per stride, the
		// stop), whose trackers tell Relationship where the walk is; the point-out, the FTUE wag and a jump around; petting and
		// scratching while their bools are set.
		public static AnimatorController Max()
		{
			AnimatorController controller = new AnimatorController();
			AnimatorState idle = controller.AddState("Idle", 1f, true);
			Run(controller, idle, "Left", 0.433f, 0.267f, 0.867f, MecanimTracker.StateEvents.RunLeftStart, MecanimTracker.StateEvents.RunLeftStop);
			Run(controller, idle, "Right", 0.6f, 0.3f, 0.9f, MecanimTracker.StateEvents.RunRightStart, MecanimTracker.StateEvents.RunRightStop);
			// His fetch while its bool is set: its clip's end (FetchFinished) leaves the prize, and Relationship clears the bool.
			AnimatorState fetch = controller.AddState("Fetch", 2f);
			Tracker(fetch, MecanimTracker.StateEvents.None, MecanimTracker.StateEvents.None).m_TimedEventTriggers.Add(new MecanimStateTracker.TimedEventTrigger { stateEvent = MecanimTracker.StateEvents.FetchFinished, normalizedTime = 1f });
			idle.AddTransition(fetch).AddCondition(If, 0f, "fetch");
			fetch.AddTransition(idle).AddCondition(IfNot, 0f, "fetch");
			AnimatorState pointOut = controller.AddState("PointOut");
			Tracker(pointOut, MecanimTracker.StateEvents.None, MecanimTracker.StateEvents.AnimationFinish);
			idle.AddTransition(pointOut).AddCondition(If, 0f, "pointOut");
			pointOut.AddExitTimeTransition(idle);
			foreach (string trigger in new[] { "ftue_wag", "jumpAround" })
			{
				AnimatorState state = controller.AddState(trigger);
				idle.AddTransition(state).AddCondition(If, 0f, trigger);
				state.AddExitTimeTransition(idle);
			}
			AnimatorState pet = controller.AddState("Pet", 1f, true);
			idle.AddTransition(pet).AddCondition(If, 0f, "pet");
			pet.AddTransition(idle).AddCondition(IfNot, 0f, "pet");
			AnimatorState scratch = controller.AddState("Scratch", 1f, true);
			Tracker(scratch, MecanimTracker.StateEvents.ScratchStarted, MecanimTracker.StateEvents.None);
			idle.AddTransition(scratch).AddCondition(If, 0f, "scratch");
			scratch.AddTransition(idle).AddCondition(IfNot, 0f, "scratch");
			return controller;
		}

		// A run: its start (AnimationStart, then the side's start event), a loop step again while the bool stays set (each one
		// RunLoopExecution), and the stop (the side's stop event) back to idle.
		private static void Run(AnimatorController controller, AnimatorState idle, string side, float startLength, float loopLength, float stopLength, MecanimTracker.StateEvents startEvent, MecanimTracker.StateEvents stopEvent)
		{
			string running = "run" + side;
			AnimatorState start = controller.AddState("Run" + side + "Start", startLength);
			Tracker(start, MecanimTracker.StateEvents.AnimationStart, MecanimTracker.StateEvents.None).m_TimedEventTriggers.Add(new MecanimStateTracker.TimedEventTrigger { stateEvent = startEvent });
			AnimatorState loop = controller.AddState("Run" + side + "Loop", loopLength);
			Tracker(loop, MecanimTracker.StateEvents.RunLoopExecution, MecanimTracker.StateEvents.None);
			AnimatorState stop = controller.AddState("Run" + side + "Stop", stopLength);
			Tracker(stop, stopEvent, MecanimTracker.StateEvents.None);
			idle.AddTransition(start).AddCondition(If, 0f, running);
			start.AddExitTimeTransition(loop).AddCondition(If, 0f, running);
			start.AddExitTimeTransition(stop).AddCondition(IfNot, 0f, running);
			loop.AddExitTimeTransition(loop).AddCondition(If, 0f, running);
			loop.AddExitTimeTransition(stop).AddCondition(IfNot, 0f, running);
			stop.AddExitTimeTransition(idle);
		}

		// The saga map's level unlock sequence (on pfr_map, registered as "map"): the "unlock" trigger (set by the node that presents
		// its stars) plays the clip whose events run SagaMap's steps, the last of which ends the sequence.
		public static AnimatorController MapUnlock()
		{
			AnimatorController controller = new AnimatorController();
			AnimatorState idle = controller.AddState("Idle");
			AnimatorState unlock = controller.AddState("UnlockSequence", 3f);
			unlock.AddEvent(0f, "StartJiggleSequence").AddEvent(0.5f, "PawWalkSequence").AddEvent(0.5f, "StartRibbonBrightenSequence");
			unlock.AddEvent(2f, "VisuallyUnlockNextNode").AddEvent(2.5f, "StartActiveVfx").AddEvent(3f, "OnLevelUnlockSequenceFinished");
			idle.AddTransition(unlock).AddCondition(If, 0f, "unlock");
			unlock.AddExitTimeTransition(idle);
			return controller;
		}

		// A map node: its transitions (MapNode.eTransitionType) by trigger; presenting a won level's stars starts the map's unlock
		// sequence.
		public static AnimatorController Node()
		{
			AnimatorController controller = new AnimatorController();
			AnimatorState idle = controller.AddState("Idle");
			foreach (global::MapNode.eTransitionType transition in System.Enum.GetValues(typeof(global::MapNode.eTransitionType)))
			{
				if (transition == global::MapNode.eTransitionType.none)
				{
					continue;
				}
				AnimatorState state = controller.AddState(transition.ToString());
				controller.AddAnyStateTransition(state).AddCondition(If, 0f, transition.ToString());
				state.AddExitTimeTransition(idle);
				if (transition == global::MapNode.eTransitionType.presentStars)
				{
					TriggerAnimatorOnStateEnter unlock = state.AddStateMachineBehaviour<TriggerAnimatorOnStateEnter>();
					unlock.m_AnimatorIdentifiers.Add("map");
					unlock.m_Trigger = "unlock";
				}
			}
			return controller;
		}

		// The Orange Throne's map: its entry (the wipe dismissed), the first visit's intro (then the spline's spark, which shows the
		// nodes) and, after a won level, the progress slam (the spark again).
		public static AnimatorController OrangeThroneMap()
		{
			AnimatorController controller = new AnimatorController();
			AnimatorState enter = controller.AddState("Enter", 0.5f);
			AnimatorState idle = controller.AddState("Idle");
			Tracker(enter, MecanimTracker.StateEvents.AnimationStart, MecanimTracker.StateEvents.AnimationFinish);
			enter.AddExitTimeTransition(idle);
			AnimatorState spark = controller.AddState("Spark", 0.1f);
			Tracker(spark, MecanimTracker.StateEvents.StartVFX, MecanimTracker.StateEvents.None);
			spark.AddExitTimeTransition(idle);
			AnimatorState intro = controller.AddState("Intro");
			Tracker(intro, MecanimTracker.StateEvents.IntroReady, MecanimTracker.StateEvents.None);
			intro.AddExitTimeTransition(spark);
			controller.AddAnyStateTransition(intro).AddCondition(If, 0f, "Intro");
			controller.AddAnyStateTransition(spark).AddCondition(If, 0f, "ObjectProgress");
			return controller;
		}

		// The parakeet (PieceAITargeter): "fly" (or "pickup", carrying a merged mod) starts the flight (ParakeetFlyStart), whose stop
		// at the target ("fly_stop", "pickup_stop") hits it (ParakeetHitTarget); then the bird leaves the board (ParakeetDestroy).
		public static AnimatorController Parakeet()
		{
			AnimatorController controller = new AnimatorController();
			AnimatorState idle = controller.AddState("Idle", 1f, true);
			AnimatorState fly = controller.AddState("Fly", 0.5f, true);
			Tracker(fly, MecanimTracker.StateEvents.ParakeetFlyStart, MecanimTracker.StateEvents.None);
			AnimatorState hit = controller.AddState("Hit", 0.2f);
			Tracker(hit, MecanimTracker.StateEvents.ParakeetHitTarget, MecanimTracker.StateEvents.None);
			AnimatorState leave = controller.AddState("Leave", 0.2f);
			Tracker(leave, MecanimTracker.StateEvents.ParakeetDestroy, MecanimTracker.StateEvents.None);
			foreach (string start in new[] { "fly", "pickup" })
			{
				idle.AddTransition(fly).AddCondition(If, 0f, start);
				fly.AddTransition(hit).AddCondition(If, 0f, start + "_stop");
			}
			hit.AddExitTimeTransition(leave);
			return controller;
		}

		// The fetch ball's model: the "animateIn" trigger (set by RewardBall as it starts) plays its short entry, whose end event tells
		// the ball (through BallAnimationListener and Relationship) that it can be tapped.
		public static AnimatorController FetchBall()
		{
			AnimatorController controller = new AnimatorController();
			AnimatorState idle = controller.AddState("Idle");
			AnimatorState animateIn = controller.AddState("AnimateIn", 0.5f).AddEvent(0.5f, "OnAnimateInFinished");
			idle.AddTransition(animateIn).AddCondition(If, 0f, "animateIn");
			animateIn.AddExitTimeTransition(idle);
			return controller;
		}

		// The in-game popups' controller: their clip (a second), at whose end their tracker raises InGamePopupAnimationEnd.
		public static AnimatorController InGamePopup()
		{
			AnimatorController controller = new AnimatorController();
			AnimatorState play = controller.AddState("Play", 1f);
			play.AddExitTimeTransition(controller.AddState("Done"));
			Tracker(play, MecanimTracker.StateEvents.None, MecanimTracker.StateEvents.InGamePopupAnimationEnd);
			return controller;
		}

		// The Norman vent (IceBlock): its "open" trigger (m_VentOpenFlag, set as it breaks) plays the opening, at whose end its
		// tracker raises NormanVentsOpenAnimationEnd, on which the vent frees its cells' fill holds and leaves the board.
		public static AnimatorController NormanVent()
		{
			AnimatorController controller = new AnimatorController();
			AnimatorState idle = controller.AddState("Idle", 1f, true);
			AnimatorState open = controller.AddState("Open", 0.5f);
			Tracker(open, MecanimTracker.StateEvents.None, MecanimTracker.StateEvents.NormanVentsOpenAnimationEnd);
			idle.AddTransition(open).AddCondition(If, 0f, "open");
			open.AddExitTimeTransition(controller.AddState("Opened"));
			return controller;
		}

		// A MecanimStateTracker on the state: the event it raises as the state is entered, and the one as it is left.
		private static MecanimStateTracker Tracker(AnimatorState state, MecanimTracker.StateEvents enter, MecanimTracker.StateEvents exit)
		{
			MecanimStateTracker tracker = state.AddStateMachineBehaviour<MecanimStateTracker>();
			tracker.m_EnterEvent = enter;
			tracker.m_ExitEvent = exit;
			return tracker;
		}
	}
}
