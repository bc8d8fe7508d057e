using System;
using System.Collections;

using leash.core.logging;
using leash.core.subsystems;
using leash.game.resourcemanager;

namespace leash.game.progress
{
	/// <summary>
	/// Runs after the resource manager is up: reads each level's metadata (star scores) from its
	/// level asset, then restores end-of-chapter scores that older saves lost.
	/// </summary>
	public class PlayerProgressPostDLCInitialization : ISubsystem, IPlayerProgressPostDLCInitialization
	{
		private static readonly LogEmitter s_LogEmitter = new LogEmitter(LogGroups.Game, "PlayerProgressPostDLCInitialization");
		private static LogEmitter Log
		{
			get { return s_LogEmitter; }
		}

		public Type[] GetDependencies()
		{
			return new Type[]
			{
				typeof(IPlayerProgress),
				typeof(IResourceManager),
			};
		}

		public IEnumerator Initialize(SubsystemContainer container)
		{
			IPlayerProgress progress = container.Get<IPlayerProgress>();
			if (progress == null || !progress.RebuildAllMetadata())
			{
				Log.Error("Initialize", "Could not read the levels' metadata.");
				yield return InitializeResult.Failure;
			}

			progress.FixMissingEndOfChapterScores();
			yield return InitializeResult.Success;
		}

		public void Shutdown()
		{
		}
	}
}
