using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using leash.core.fsm;
using leash.core.jobs;
using leash.core.logging;
using leash.core.subsystems;
using leash.game;
using UnityEngine;
using Xunit;

namespace Pets.Tests.Core
{
	public interface IFirstSubsystem : ISubsystem { }
	public interface ISecondSubsystem : ISubsystem { }

	// A subsystem that records its start order, and fails its first tries when asked.
	public class RecordingSubsystem : IFirstSubsystem, ISecondSubsystem
	{
		public static readonly List<string> Started = new List<string>();
		private readonly string m_Name;
		private readonly Type[] m_Dependencies;
		private readonly bool m_Fails;
		private readonly int m_Frames;

		public RecordingSubsystem(string name, bool fails = false, int frames = 0, params Type[] dependencies)
		{
			m_Name = name;
			m_Fails = fails;
			m_Frames = frames;
			m_Dependencies = dependencies;
		}

		public Type[] GetDependencies() { return m_Dependencies; }

		public IEnumerator Initialize(SubsystemContainer container)
		{
			for (int i = 0; i < m_Frames; i++)
			{
				yield return null;
			}
			Started.Add(m_Name);
			yield return m_Fails ? InitializeResult.Failure : InitializeResult.Success;
		}

		public void Shutdown() { }
	}

	public class CoreFrameworkTests
	{
		private static InitializeResult RunContainer(SubsystemContainer.CreatorDefinitions defs, Action eachFrame = null)
		{
			StandIn.Reset();
			GameSystems.Instance.Shutdown();
			RecordingSubsystem.Started.Clear();
			InitializeResult result = InitializeResult.None;
			GameSystems.Instance.Initialize(defs, new List<ISubsystem>(), r => result = r);
			for (int i = 0; i < 20 && result == InitializeResult.None; i++)
			{
				if (eachFrame != null)
				{
					eachFrame();
				}
				StandIn.RunFrames(1);
			}
			return result;
		}

		[Fact]
		public void SubsystemContainerInitializesInDependencyOrderAndAnswersOnlyOnceInitialized()
		{
			var defs = new SubsystemContainer.CreatorDefinitions();
			defs.Register<ISecondSubsystem>(() => new RecordingSubsystem("second", false, 0, typeof(IFirstSubsystem)));
			defs.Register<IFirstSubsystem>(() => new RecordingSubsystem("first", false, 3));
			var seenBeforeReady = new List<bool>();

			InitializeResult result = RunContainer(defs, () => seenBeforeReady.Add(GameSystems.Get<ISecondSubsystem>() != null));

			Assert.Equal(InitializeResult.Success, result);
			Assert.Equal(new[] { "first", "second" }, RecordingSubsystem.Started);
			Assert.False(seenBeforeReady[0]);
			Assert.NotNull(GameSystems.Get<ISecondSubsystem>());
		}

		[Fact]
		public void SubsystemContainerFallsBackToTheNextCreatorAndFailsWhenAllFail()
		{
			var defs = new SubsystemContainer.CreatorDefinitions();
			defs.Register<IFirstSubsystem>(() => new RecordingSubsystem("broken", true));
			defs.Register<IFirstSubsystem>(() => new RecordingSubsystem("fallback"));
			Assert.Equal(InitializeResult.Success, RunContainer(defs));
			Assert.Equal(new[] { "broken", "fallback" }, RecordingSubsystem.Started);

			var failing = new SubsystemContainer.CreatorDefinitions();
			failing.Register<IFirstSubsystem>(() => new RecordingSubsystem("broken", true));
			Assert.Equal(InitializeResult.Failure, RunContainer(failing));
			Assert.Null(GameSystems.Get<IFirstSubsystem>());
		}

		private static IEnumerator WaitsOn(List<string> log, Job before, WaitHandle handle)
		{
			yield return before;
			log.Add("after job");
			yield return handle;
			log.Add("after handle");
		}

		private static IEnumerator Step(List<string> log)
		{
			log.Add("job");
			yield break;
		}

		[Fact]
		public void JobQueueRunsCoroutinesAndWaitsOnWhatTheyYield()
		{
			var log = new List<string>();
			var handle = new ManualResetEvent(false);
			var queue = new JobQueue();
			Job main = queue.Add(WaitsOn(log, new Job { Coroutine = Step(log) }, handle));

			for (int frame = 0; frame < 5; frame++)
			{
				queue.RunSynchronously();
			}
			Assert.Equal(new[] { "job", "after job" }, log);
			Assert.False(main.IsComplete);

			handle.Set();
			for (int frame = 0; frame < 5; frame++)
			{
				queue.RunSynchronously();
			}
			Assert.Equal("after handle", log[log.Count - 1]);
			Assert.True(queue.IsComplete);

			// A job that yields one already complete goes on.
			Job again = queue.Add(WaitsOn(log, main, handle));
			for (int frame = 0; frame < 5; frame++)
			{
				queue.RunSynchronously();
			}
			Assert.True(again.IsComplete);
		}

		// A coroutine that adds a job and then yields it: on the worker threads, the job runs each of its steps, one thread at a
		// time, before it is complete.
		[Fact]
		public void AJobAddedAndThenYieldedRunsEveryStepOnWorkerThreads()
		{
			var queue = new JobQueue();
			int steps = 0;
			var slow = new Job { Coroutine = Slow(() => Interlocked.Increment(ref steps)) };
			queue.Add(AddsThenWaits(queue, slow));
			queue.Start(2);
			DateTime deadline = DateTime.UtcNow.AddSeconds(10);
			while (!queue.IsComplete && DateTime.UtcNow < deadline)
			{
				Thread.Sleep(10);
			}
			queue.Dispose();

			Assert.True(slow.IsComplete);
			Assert.Equal(5, steps);
		}

		private static IEnumerator AddsThenWaits(JobQueue queue, Job job)
		{
			queue.Add(job);
			yield return job;
		}

		private static IEnumerator Slow(Action step)
		{
			for (int count = 0; count < 5; count++)
			{
				Thread.Sleep(20);
				step();
				yield return null;
			}
		}

		private class PingEvent : ZGameEvent
		{
			public int Value;
		}

		[Fact]
		public void ZEventSystemDeliversToABankListenerUntilRemoveAll()
		{
			var heard = new List<int>();
			var bank = new ZEventBank(ZEventBank.Listener<PingEvent>(e => heard.Add(e.Value)));

			ZEventSystem.Raise(new PingEvent { Value = 1 });
			bank.RemoveAll();
			ZEventSystem.Raise(new PingEvent { Value = 2 });

			Assert.Equal(new[] { 1 }, heard);
		}

		// A listener that throws ends its event's post: what is added or removed after it takes effect at once.
		[Fact]
		public void ZEventSystemAddsAndRemovesListenersAfterOneThatThrew()
		{
			ZEventSystem.EventDelegate<PingEvent> thrower = e => throw new InvalidOperationException();
			ZEventSystem.AddListener(thrower);
			Assert.ThrowsAny<Exception>(() => ZEventSystem.Raise(new PingEvent { Value = 1 }));
			ZEventSystem.RemoveListener(thrower);

			var heard = new List<int>();
			ZEventSystem.EventDelegate<PingEvent> listener = e => heard.Add(e.Value);
			ZEventSystem.AddListener(listener);
			ZEventSystem.Raise(new PingEvent { Value = 2 });
			ZEventSystem.RemoveListener(listener);

			Assert.Equal(new[] { 2 }, heard);
		}

		private enum Phase { Idle, Running }

		private class SmallHost
		{
			public readonly List<string> Calls = new List<string>();
			[EnterStateMethod(Phase.Running)] private void EnterRunning() { Calls.Add("enter"); }
			[StateMethod(Phase.Running)] private void Running() { Calls.Add("update"); }
			[LeaveStateMethod(Phase.Running)] private void LeaveRunning() { Calls.Add("leave"); }
		}

		private class RecordingState : State
		{
			public readonly List<string> Calls;
			public RecordingState(List<string> calls) { Calls = calls; }
			public override void Enter() { Calls.Add(GetType().Name + " enter"); }
			public override void Update() { Calls.Add(GetType().Name + " update"); }
			public override void Leave() { Calls.Add(GetType().Name + " leave"); }
			public bool Go<T>() where T : State { return SetState<T>(); }
		}

		private class FirstState : RecordingState { public FirstState(List<string> c) : base(c) { } }
		private class SecondState : RecordingState { public SecondState(List<string> c) : base(c) { } }

		[Fact]
		public void StateMachinesCallEnterStateAndLeave()
		{
			var host = new SmallHost();
			var small = new SmallStateMachine<SmallHost, Phase>(host);
			small.State = Phase.Running;
			small.Update();
			small.State = Phase.Idle;
			Assert.Equal(new[] { "enter", "update", "leave" }, host.Calls);

			var calls = new List<string>();
			var big = new BigStateMachine();
			var first = new FirstState(calls);
			first.Init(big);
			new SecondState(calls).Init(big);
			big.Update();
			Assert.True(first.Go<SecondState>());
			big.Update();
			Assert.Equal(new[] { "FirstState enter", "FirstState update", "FirstState leave", "SecondState enter", "SecondState update" }, calls);
		}

		private static IEnumerator WaitThenMark(List<float> marks)
		{
			yield return new WaitForSeconds(0.5f);
			marks.Add(Time.time);
		}

		[Fact]
		public void CoroutineManagerResumesACoroutineAfterWaitForSeconds()
		{
			StandIn.Reset();
			var manager = new CoroutineManager();
			IEnumerator init = manager.Initialize(null);
			while (init.MoveNext()) { }
			var marks = new List<float>();

			manager.StartCoroutine(WaitThenMark(marks));
			StandIn.RunFrames(5);
			Assert.Empty(marks);
			StandIn.RunFrames(20);

			Assert.Single(marks);
			Assert.True(marks[0] >= 0.5f);
		}

		private class ListLogger : ILogger
		{
			public readonly List<LogEvent> Events = new List<LogEvent>();
			public void Log(LogEvent logEvent) { Events.Add(logEvent); }
			public void SetEnv(string env) { }
			public void SetUserID(string userID) { }
			public void Shutdown() { }
		}

		[Fact]
		public void LogEmittersReachLogManagerLoggersThroughLevelAndGroupFilters()
		{
			var logger = new ListLogger();
			LogManager.Instance.Add(logger);
			LogManager.Instance.Setup(LogFlags.LogLevelError | LogFlags.LogLevelWarning);
			var emitter = new LogEmitter(LogGroups.Game, "Tests");
			var filtered = new LogEmitter(LogGroups.Util, "Tests").Filter(new LogFilter { Group = LogGroups.Util, Exclude = true });
			try
			{
				emitter.Warning("Method", "kept {0}", 1);
				emitter.Info("Method", "below the level");
				filtered.Warning("Method", "filtered by group");
			}
			finally
			{
				LogManager.Instance.Remove(typeof(ListLogger));
			}

			LogEvent only = Assert.Single(logger.Events);
			Assert.Equal("[Tests.Method] kept 1", only.Message);
			Assert.Equal(LogLevel.Warning, only.LogLevel);
			Assert.Equal(LogGroups.Game, only.LogGroup);
		}
	}
}
