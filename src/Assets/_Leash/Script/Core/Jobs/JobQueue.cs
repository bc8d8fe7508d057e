using System;
using System.Threading;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using leash.core.logging;

namespace leash.core.jobs
{
	public class Job
	{
		public IEnumerator Coroutine;
		public string DebugName;

		internal Func<bool> Internal_ReadyFunc;
		internal Action Internal_MainThreadAction;

		/// <summary>
		/// Things that this job depends on
		/// </summary>
		private readonly List<Job> m_Dependencies = new List<Job>();

		/// <summary>
		/// Things that depend on this job
		/// </summary>
		private readonly List<Job> m_Dependents = new List<Job>();

		private bool m_Completed = false;

		/// <summary>
		/// Is this job ready to be executed
		/// </summary>
		public bool IsReady
		{
			get
			{
				if(m_Dependencies.Count > 0 || Internal_MainThreadAction != null)
				{
					return false;
				}
				return !IsBusyWaiting;
			}
		}

		public bool IsBusyWaiting
		{
			get
			{
				if(Internal_ReadyFunc == null)
				{
					return false;
				}
				if(Internal_ReadyFunc())
				{
					Internal_ReadyFunc = null;
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Will return true when the job has finished executing
		/// </summary>
		public bool IsComplete
		{
			get { return m_Completed; }
		}

		/// <summary>
		/// Mark this job as dependent on another job
		/// </summary>
		/// <param name="other"></param>
		public void DependsOn(Job other)
		{
			if(other.IsComplete)
			{
				// Its Complete has run: nothing would remove it again
				return;
			}
			m_Dependencies.Add(other);
			other.m_Dependents.Add(this);
		}

		public void Complete()
		{
			m_Completed = true;
			for(int dependentIndex = 0; dependentIndex < m_Dependents.Count; ++dependentIndex)
			{
				m_Dependents[dependentIndex].m_Dependencies.Remove(this);
			}
			m_Dependents.Clear();
		}

		public override string ToString()
		{
			return string.Format("(Job: {0})", DebugName ?? Coroutine.GetType().Name);
		}
	}

	public class JobQueue : IDisposable
	{
		public abstract class CoroutineResultHandler
		{
			public abstract bool TryHandleResult(JobQueue queue, Job job, object result);
		}

		private List<Thread> m_Threads;
		private AutoResetEvent m_JobsAvailable;
		private ManualResetEvent m_RunThreads;
		private ManualResetEvent m_ExitThreads;

		private volatile int m_ThreadsWaiting = 0;

		private readonly List<Job> m_AllJobs = new List<Job>();
		private readonly List<Job> m_PendingJobs = new List<Job>();
		private readonly List<Job> m_BusyWaitingJobs = new List<Job>();
		private readonly Queue<Job> m_MainThreadActions = new Queue<Job>();

		private readonly List<CoroutineResultHandler> m_CoroutineResultHandlers = new List<CoroutineResultHandler>();
		private readonly HashSet<Job> m_SynchronouslyRunJobs = new HashSet<Job>();

		private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.Util, "JobQueue");


		public bool AreThreadsRunning
		{
			get { return m_RunThreads != null && m_RunThreads.WaitOne(0); }
		}

		public bool IsComplete
		{
			get
			{
				lock(m_AllJobs)
				{
					for(int index = 0; index < m_AllJobs.Count; ++index)
					{
						if(!m_AllJobs[index].IsComplete)
						{
							return false;
						}
					}
				}
				return true;
			}
		}

		public JobQueue()
		{
			m_CoroutineResultHandlers.Add(new MainThreadActionResultHandler());
			m_CoroutineResultHandlers.Add(new JobCoroutineResultHandler());
			m_CoroutineResultHandlers.Add(new WaitHandleResultHandler());
			m_CoroutineResultHandlers.Add(new AsyncOperationResultHandler());
			m_CoroutineResultHandlers.Add(new WaitForCallbackResultHandler());
			m_CoroutineResultHandlers.Add(new LoadWWWResultHandler());


		}

		public void AddCoroutineResultHandler(CoroutineResultHandler handler)
		{
			if(m_CoroutineResultHandlers.Contains(handler))
			{
				s_Log.Warning("AddCoroutineResultHandler", "Handler has already been added: {0}", handler.GetType().ToString());
				return;
			}
			m_CoroutineResultHandlers.Add(handler);
		}

		/// <summary>
		/// Add a job to be executed
		/// </summary>
		/// <param name="coroutine"></param>
		/// <returns></returns>
		public Job Add(IEnumerator coroutine)
		{
			Job job = new Job{ Coroutine = coroutine };

			Add(job);

			return job;
		}

		/// <summary>
		/// Has the job been added (it is pending, waiting, running or complete)
		/// </summary>
		internal bool Contains(Job job)
		{
			lock(m_AllJobs)
			{
				return m_AllJobs.Contains(job);
			}
		}

		public void Add(Job job)
		{
			lock(m_AllJobs)
			{
				if(!m_AllJobs.Contains(job))
				{
					m_AllJobs.Add(job);
				}
			}

			if(job.IsBusyWaiting)
			{
				lock(m_BusyWaitingJobs)
				{
					m_BusyWaitingJobs.Add(job);
				}
			}
			else if(job.Internal_MainThreadAction != null)
			{
				lock(m_MainThreadActions)
				{
					m_MainThreadActions.Enqueue(job);
				}
			}
			else
			{
				lock(m_PendingJobs)
				{
					m_PendingJobs.Add(job);
					if(m_JobsAvailable != null && job.IsReady)
					{
						// Wake up a thread
						m_JobsAvailable.Set();
					}
				}
			}
		}

		/// <summary>
		/// Run each job in turn until all jobs are complete.
		/// </summary>
		public void RunSynchronously()
		{
			m_SynchronouslyRunJobs.Clear();

			int safetyIndex = 0;
			Job executedJob;

			#pragma warning disable IDE0039 // Use local function
			Func<Job, bool> jobFilter = delegate(Job j) { return !m_SynchronouslyRunJobs.Contains(j); };
			#pragma warning restore IDE0039 // Use local function

			while (RunStepSynchronously(jobFilter, out executedJob))
			{
				if (executedJob != null)
				{
					m_SynchronouslyRunJobs.Add(executedJob);
				}

				// Check if we are stuck in a loop
				if (safetyIndex++ > 100)
				{
					s_Log.Warning("RunSynchronously", "Infinite Loop Detected in JobQueue.");
					break;
				}
			}
			m_SynchronouslyRunJobs.Clear();
		}

		/// <summary>
		/// Execute one step of one job. Best to call RunSynchronously. Will never block.
		/// </summary>
		/// <returns></returns>
		public bool RunStepSynchronously()
		{
			Job job;
			return RunStepSynchronously(null, out job);
		}

		public void Start(int threads)
		{
			Initialize();

			while(m_Threads.Count < threads)
			{
				var thread = new Thread(ThreadRoutine);
				thread.Start();
				m_Threads.Add(thread);
			}

			m_RunThreads.Set();
		}

		public void Update()
		{
			RunMainThreadActions();
			CheckBusyWaitingJobs();
		}

		private bool RunStepSynchronously(Func<Job, bool> jobFilter, out Job executedJob)
		{
			executedJob = null;

			// Run one main thread action first
			if(RunOneMainThreadAction())
			{
				return true;
			}

			// Check if any of the busy waiting jobs are finished
			CheckBusyWaitingJobs();

			// Find something to do
			executedJob = FindSomethingToDo(jobFilter);
			if(executedJob == null)
			{
				return false;
			}

			Execute(executedJob);
			return true;
		}

		private void CheckBusyWaitingJobs()
		{
			lock(m_BusyWaitingJobs)
			{
				for(int jobIndex = m_BusyWaitingJobs.Count - 1; jobIndex >= 0; --jobIndex)
				{
					var job = m_BusyWaitingJobs[jobIndex];
					if(!job.IsBusyWaiting)
					{
						m_BusyWaitingJobs.RemoveAt(jobIndex);
						Add(job);
					}
				}
			}
		}


		private void Initialize()
		{
			// Lazy initialize signal
			if(m_Threads == null)
			{
				m_Threads = new List<Thread>();
			}
			if(m_JobsAvailable == null)
			{
				m_JobsAvailable = new AutoResetEvent(m_PendingJobs.Count > 0);
			}
			if(m_RunThreads == null)
			{
				m_RunThreads = new ManualResetEvent(false);
			}
			if(m_ExitThreads == null)
			{
				m_ExitThreads = new ManualResetEvent(false);
			}
		}

		private bool RunOneMainThreadAction()
		{
			int count;
			Job mainJob = null;
			lock(m_MainThreadActions)
			{
				count = m_MainThreadActions.Count;
				if(count == 0)
				{
					return false;
				}
				mainJob = m_MainThreadActions.Dequeue();
			}

			// need one action per job if the job requires a unity thread

			if(mainJob.Internal_MainThreadAction != null)
			{
				mainJob.Internal_MainThreadAction();
				mainJob.Internal_MainThreadAction = null;
			}
			Add(mainJob);
			// If there are still actions, return true to indicat that
			return count > 1;
		}

		public void Stop()
		{
			m_RunThreads.Reset();
		}

		public void Dispose()
		{
			if(m_ExitThreads != null)
			{
				m_ExitThreads.Set();

				if(m_Threads != null)
				{
					for(int threadIndex = 0; threadIndex < m_Threads.Count; ++threadIndex)
					{
						m_Threads[threadIndex].Join();
					}
					m_Threads.Clear();
				}
				m_ExitThreads.Close();
				m_ExitThreads = null;
			}

			if(m_JobsAvailable != null)
			{
				m_JobsAvailable.Close();
				m_JobsAvailable = null;
			}
			if(m_RunThreads != null)
			{
				m_RunThreads.Close();
				m_RunThreads = null;
			}
		}

		private void RunMainThreadActions()
		{
			while(RunOneMainThreadAction())
			{}
		}

		/// <summary>
		/// Find a job to work on
		/// </summary>
		private Job FindSomethingToDo(Func<Job, bool> jobFilter = null)
		{
			lock(m_PendingJobs)
			{
				for(int pendingIndex = 0; pendingIndex < m_PendingJobs.Count; ++pendingIndex)
				{
					var job = m_PendingJobs[pendingIndex];
					if(!job.IsReady)
					{
						continue;
					}
					if(jobFilter != null)
					{
						if(!jobFilter(job))
						{
							continue;
						}
					}
					m_PendingJobs.RemoveAt(pendingIndex);
					return job;
				}
			}
			return null;
		}

		private bool Execute(Job job)
		{
			if(job.IsComplete)
			{
				s_Log.Info("Execute", "{0} is already complete", job);
				return true;
			}

			s_Log.Info("Execute", "{0} running", job);

			// Advance the job
			object coroutineResult;

			try
			{
				if(!job.Coroutine.MoveNext())
				{
					s_Log.Info("Execute", "{0} is complete", job);
					job.Complete();
					return true;
				}
				// Grab the result before processing anything
				coroutineResult = job.Coroutine.Current;
			}
			catch(Exception e)
			{
				job.Internal_MainThreadAction = delegate{ throw new Exception("Exception in job execution:\n" + e.ToString(), e); };
				lock(m_MainThreadActions)
				{
					m_MainThreadActions.Enqueue(job);
				}
				return false;
			}

			// Immediately re-add the job so that other threads can execute it, until proven otherwise
			if(coroutineResult == null)
			{
				// Simple continuation of coroutine
				Add(job);
				return false;
			}

			int index = 0;
			int numHandlers = m_CoroutineResultHandlers.Count;

			for(; index < numHandlers; ++index)
			{
				if(m_CoroutineResultHandlers[index].TryHandleResult(this, job, coroutineResult))
				{
					return false;
				}
			}

			// This happens if none of the handlers were able to handle the coroutineResult
			Add(job);
			return false;
		}


		private void ThreadRoutine()
		{
			WaitHandle[][] handles =
			{
				new WaitHandle[] { m_RunThreads, m_ExitThreads },
				new WaitHandle[] { m_JobsAvailable, m_ExitThreads }
			};
			while(true)
			{
				// Always wait until we are to be running

				// Try both waiting sets, since when jobs are added we need to check pending jobs after we grab a signal
				bool inLoop = false;
				// Increment the number of waiting threads
				m_ThreadsWaiting += 1;
				try
				{
					for(int handleSet = 0; handleSet < handles.Length && !inLoop; ++handleSet)
					{
						int index = WaitHandle.WaitAny(handles[handleSet]);
						switch(index)
						{
							case 0:
								// This was to start running threads, re-evaluate
								break;
							case 1:
								// This was to exit all threads, so just return
								return;
							default:
								inLoop = true;
								break;
						}
					}
				}
				finally
				{
					m_ThreadsWaiting -= 1;
				}

				// If we didn't get anything to do, wait again
				if(inLoop)
				{
					continue;
				}

				// Continue until there is nothing to do
				while(true)
				{
					var job = FindSomethingToDo();
					if(job == null)
					{
						// m_RunThreads will have been unset by now, but it will be reset by the next update
						// So we can just loop back around and it will wait
						break;
					}
					Execute(job);
				}
			}
		}
	}

	#region Internal Job Queue Support Classes

	/// <summary>
	/// When a Coroutine (Job) returns a Job or IEnumerable of Jobs, handle it
	/// </summary>
	internal class JobCoroutineResultHandler : JobQueue.CoroutineResultHandler
	{
		public override bool TryHandleResult (JobQueue queue, Job job, object coroutineResult)
		{
			if (coroutineResult is Job)
			{
				var dependentJob = (Job)coroutineResult;
				job.DependsOn(dependentJob);
				if (!queue.Contains(dependentJob))
				{
					queue.Add(dependentJob);
				}
				queue.Add(job);
				return true;
			}
			else if (coroutineResult is IEnumerable<Job>)
			{
				foreach (var dependentJob in (IEnumerable<Job>)coroutineResult)
				{
					job.DependsOn(dependentJob);
					if (!queue.Contains(dependentJob))
					{
						queue.Add(dependentJob);
					}
				}
				queue.Add(job);
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Allow Waiting on a WaitHandle in the Coroutine
	/// </summary>
	internal class WaitHandleResultHandler : JobQueue.CoroutineResultHandler
	{
		public override bool TryHandleResult (JobQueue queue, Job job, object coroutineResult)
		{
			if(coroutineResult is WaitHandle)
			{
				var wh = (WaitHandle)coroutineResult;
				job.Internal_ReadyFunc = delegate { return wh.WaitOne(0); };
				queue.Add(job);
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Allow Waiting on an AsyncOperation in the Coroutine
	/// </summary>
	internal class AsyncOperationResultHandler : JobQueue.CoroutineResultHandler
	{
		public override bool TryHandleResult (JobQueue queue, Job job, object coroutineResult)
		{
			if (coroutineResult is AsyncOperation)
			{
				var ao = (AsyncOperation)coroutineResult;
				job.Internal_ReadyFunc = delegate { return ao.isDone; };
				queue.Add(job);
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Run an Action on the main thread
	/// </summary>
	internal class MainThreadActionResultHandler : JobQueue.CoroutineResultHandler
	{
		public override bool TryHandleResult (JobQueue queue, Job job, object coroutineResult)
		{
			if(coroutineResult is Action)
			{
				job.Internal_MainThreadAction = (Action)coroutineResult;
				queue.Add(job);
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Allow Waiting until a callback happens in the Coroutine
	/// </summary>
	internal class WaitForCallbackResultHandler : JobQueue.CoroutineResultHandler
	{
		public override bool TryHandleResult (JobQueue queue, Job job, object coroutineResult)
		{
			if(coroutineResult is WaitForCallbackBase)
			{
				var waitForCallback = (WaitForCallbackBase)coroutineResult;
				job.Internal_ReadyFunc = delegate { return waitForCallback.Called; };
				queue.Add(job);
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Wait for a WWW to load in the Coroutine
	/// </summary>
	internal class LoadWWWResultHandler : JobQueue.CoroutineResultHandler
	{
		public override bool TryHandleResult (JobQueue queue, Job job, object coroutineResult)
		{
			var loadWWWResult = coroutineResult as WWW;
			if (loadWWWResult != null)
			{
				job.Internal_ReadyFunc = delegate { return loadWWWResult.isDone; };
				queue.Add(job);
				return true;
			}
			return false;
		}
	}

	#endregion

	public class LoadAsset
	{
		public string AssetBundleName;
		public string AssetName;
		public UnityEngine.Object Asset;
		public bool Succeeded;
		public Action<LoadAsset, int, int> Callback;

		public static LoadAsset CreateLoadAsset(string assetName, string assetBundleName)
		{
			var loadAsset = new LoadAsset();
			loadAsset.AssetName = assetName;
			loadAsset.AssetBundleName = assetBundleName;
			return loadAsset;
		}
	}
}
