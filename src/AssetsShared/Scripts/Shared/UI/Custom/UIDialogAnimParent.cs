/*
 * Sits on the parent of a popup dialog and forwards the parent's animation completion.
 * In-animation completion goes to the first active child dialog, with a slower search of all
 * children as a fallback. Out-animation completion goes to the popup manager passed to Setup, so
 * Setup must run before the out-animation ends.
 */
using UnityEngine;
using leash.core.logging;
using leash.core.behaviour;

namespace leash.game.ui
{
	public class UIDialogAnimParent : BaseBehaviour
	{
		private UIPopupManager		m_Manager;

		private UIDialogAnimParent() : base(LogGroups.UI, "UIDialogAnimParent") { }

		public	void	Setup(UIPopupManager	manager)
		{
			m_Manager	=	manager;
		}

		public	void	OnAnimationInComplete()
		{
			UILeashDialog	dialog	=	null;

			// Normal path:
			if (transform.childCount > 0)
			{
				Transform child = transform.GetChild(0);
				// Walks the children from index 0 and stops at the first active one. If none is
				// active, it stops on the last child. For example, children [inactive, active]
				// select child 1.
				for (int i = 1; child != null && (!child.gameObject.activeInHierarchy && transform.childCount > i); child = transform.GetChild(i), ++i)
				{
				}

				if (child != null)
				{
					dialog = child.GetComponent<UILeashDialog>();
				}

				if (dialog == null)
				{
					Log.Warning("OnAnimationInComplete", "Child of animating parent is not a leash dialog... attempting deeper, slower search!");

					dialog	=	GetComponentInChildren<UILeashDialog>();
				}

				if(dialog != null)
				{
					dialog.OnAnimationInComplete();
				}
				else
				{
					Log.Error("OnAnimationInComplete", "Unable to find UIDialog from parent!");
				}
			}
		}

		public	void	OnAnimationOutComplete()
		{
			m_Manager.OnAnimateOutComplete();
		}
	}
}
