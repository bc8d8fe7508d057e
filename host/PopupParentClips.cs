using leash.game.ui;
using UnityEngine;

namespace Host
{
	// Plays the popup parents' animator controller as Unity would: an Enter* or Exit* trigger set by a dialog plays its
	// clip (one frame here), whose closing animation event tells UIDialogAnimParent that the dialog is in or out.
	public class PopupParentClips : MonoBehaviour
	{
		private static readonly string[] kSides = { "Right", "Left", "Top", "Bottom" };

		private void LateUpdate()
		{
			Animator animator = GetComponent<Animator>();
			UIDialogAnimParent parent = GetComponent<UIDialogAnimParent>();
			foreach (string side in kSides)
			{
				if (animator.StandInIsTriggerSet("Enter" + side))
				{
					animator.ResetTrigger("Enter" + side);
					parent.OnAnimationInComplete();
				}
				if (animator.StandInIsTriggerSet("Exit" + side))
				{
					animator.ResetTrigger("Exit" + side);
					parent.OnAnimationOutComplete();
				}
			}
		}
	}
}
