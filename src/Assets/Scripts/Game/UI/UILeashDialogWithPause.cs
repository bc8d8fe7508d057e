/*
 * Dialog that raises a "pause time" UI message when Start runs and an "unpause time" message when
 * the close behavior runs, then returns the base result of true.
 */
using UnityEngine;
using UnityEngine.UI;
using leash.core.logging;
using leash.core.subsystems;

namespace leash.game.ui
{
	public class UILeashDialogWithPause : UILeashDialog
	{
		protected UILeashDialogWithPause(string scope)
			: base(scope)
		{
		}
		
		protected UILeashDialogWithPause()
			: base("LeashDialogWithPause")
		{
		}
		

		public virtual void Start()
		{
			ZEventSystem.Raise(new UIMessageEvent("pause time", 0, null));
		}
		
		public override bool DoCloseBehavior()
		{
			ZEventSystem.Raise(new UIMessageEvent("unpause time", 0, null));
			return base.DoCloseBehavior();
		}
	}

}
