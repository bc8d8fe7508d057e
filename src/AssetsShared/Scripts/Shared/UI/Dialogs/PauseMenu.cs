/*
 * Pause dialog. It raises a "pause" UI message when initialized and a "pause resume" message when
 * closed, each before the base behaviour runs. Its quit-confirm and retry actions are passed
 * straight to the current Puzzle.
 */
using UnityEngine;
using leash.core.localization;
using leash.game.localization;
using leash.game.eventManager;
using Puzzler;

namespace leash.game.ui
{
	public class PauseMenu : UILeashDialog
	{
		protected PauseMenu() : base("PauseMenu") { }

		/// Setup the system
		public override void InitializeDialog()
		{
			ZEventSystem.Raise(new UIMessageEvent ("pause", 0, null));

			base.InitializeDialog();
		}

		/// Handle the confirm quit
		public void DoQuitConfirm()
		{
		    Puzzle.get.DoQuitConfirm();
		}

		/// Handle the retry
		public void DoQuitRetry()
		{
		    Puzzle.get.DoQuitRetry();
		}

		/// Press the close button
		public override bool DoCloseBehavior()
		{
            
			ZEventSystem.Raise(new UIMessageEvent ("pause resume", 0, null));
			return base.DoCloseBehavior();
		}
	}
}
