/*
 * Loads the asset named "Powerups" from Unity Resources once, during subsystem initialization, and
 * exposes it as PowerupsDB. It declares no dependencies and does nothing on shutdown.
 */
using System;
using System.Collections;

using leash.core.subsystems;
using leash.game.events;
using leash.game.levelupdate;
using leash.game.progress;

namespace leash.game.powerups
{
	internal class PowerupDefinitionManager : ISubsystem, IPowerupDefinitionManager
	{
		public Powerups PowerupsDB { get; private set; }

		public PowerupDefinitionManager()
		{
		}

		public Type[] GetDependencies()
		{
			return new Type[0];
		}

		public IEnumerator Initialize(SubsystemContainer container)
		{
			// PowerupsDB stays null until this runs, and also stays null when Resources finds no
			// asset by that name.
			PowerupsDB = (Powerups)UnityEngine.Resources.Load( "Powerups" );
			
			yield return InitializeResult.Success;
		}

		public void Shutdown()
		{
		}
	}
}
