/*
 * Base behaviour for popup dialogs run by a UIPopupManager. It sets enter and exit triggers on a
 * parent Animator and on an optional sub-animation controller, and the animation callbacks switch
 * the dialog's buttons and close-surface clicks on or off. Opening through TriggerAnimation with
 * In activates the object and plays the open sound. OnAnimationInComplete then enables the
 * buttons, unless a sub-animation is still running, in which case OnSubanimationInComplete enables
 * them. Cancel and close both hand the dialog to the manager's CloseTopPopup, and the end of the
 * exit sub-animation is reported back through m_Manager.OnAnimateOutComplete.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Game.Debug;
using leash.core.behaviour;
using leash.core.logging;
using leash.core.subsystems;
using Assets.Pets.Scripts;

namespace leash.game.ui
{
	public class UILeashDialog : BaseBehaviour
	{
		public enum DialogAnimationMode
		{
			In,
			Out
		}

		public enum DialogAnimationStyle
		{
			Left,
			Right,
			Top,
			Bottom,
			None
		}

		public UIDialogType m_DialogType = UIDialogType.None;

		public DialogAnimationStyle m_InAnimStyle = DialogAnimationStyle.Right;

		public DialogAnimationStyle m_OutAnimStyle = DialogAnimationStyle.Left;
		
		public string m_CancelSFX = "ui_button_close";
		
		public string m_AnimateInBeginSFX = "ui_panel_open";
		public string m_AnimateOutBeginSFX = "ui_panel_close";

		public GameObject[] m_PostAnimActivate;

		public Animator[] m_AnimatedButtons;

		public Animator m_SubAnimationController;

		public UIPopupManager m_Manager;

		/// <summary>
		/// True between a sub-animation's begin and complete callbacks. While it is set,
		/// OnAnimationInComplete leaves the buttons disabled and the sub-animation's completion
		/// enables them instead.
		/// </summary>
		private bool m_WaitForSubanimationCompletion;

		private bool m_CanReactToCloseSurfaceClick = true;
		
		/// <summary>
		/// Set by CancelDialog and cleared only when the buttons are re-enabled after an entrance
		/// animation. Until then a second cancel plays no sound and closes nothing.
		/// </summary>
		private bool m_Canceled;

		protected UILeashDialog()
			: base(LogGroups.UI, "LeashDialog")
		{
		}

		protected UILeashDialog(string scope)
			: base(LogGroups.UI, scope)
		{
		}

		public UIDialogType DialogType
		{
			get
			{
				return m_DialogType;
			}
		}

		public bool WaitForSubanimation
		{
			get
			{
				return m_WaitForSubanimationCompletion;
			}
		}

		public bool CanReactToCloseSurfaceClick
		{
			get
			{
				return m_CanReactToCloseSurfaceClick;
			}
		}

		public virtual void OnCloseSurfaceClicked()
		{
		}

		public virtual void OnAnimationInComplete()
		{
			if (m_PostAnimActivate != null)
			{
				for (int i = 0; i < m_PostAnimActivate.Length; i++)
				{
					if (m_PostAnimActivate[i] != null)
					{
						m_PostAnimActivate[i].SetActive(true);
					}
				}
			}
			// The array itself is read without a null check, so m_AnimatedButtons must be
			// assigned, even if it is empty.
			for (int i = 0; i < m_AnimatedButtons.Length; i++)
			{
				if (m_AnimatedButtons[i] != null)
				{
					m_AnimatedButtons[i].enabled = true;
				}
			}
			if (!m_WaitForSubanimationCompletion)
			{
				EnableAllButtons();
				m_Canceled = false;
			}
		}

		public virtual void OnAnimationInBegin()
		{
			PlaySFX(m_AnimateInBeginSFX);
		}

		public virtual void OnAnimationOutBegin()
		{
			DisableAllButtons();
			PlaySFX(m_AnimateOutBeginSFX);
		}

		public virtual void OnAnimationOutComplete()
		{
		}

		public virtual void OnSubanimationInBegin()
		{
			m_WaitForSubanimationCompletion = true;
		}

		public virtual void OnSubanimationInComplete()
		{
			m_WaitForSubanimationCompletion = false;
			EnableAllButtons();
			m_Canceled = false;
		}

		public virtual void OnSubanimationOutBegin()
		{
			m_WaitForSubanimationCompletion = true;
		}

		public virtual void OnSubanimationOutComplete()
		{
			m_WaitForSubanimationCompletion = false;
			// This is where the manager learns that the exit sub-animation has finished;
			// OnAnimationOutComplete does nothing in this class.
			m_Manager.OnAnimateOutComplete();
		}

		public virtual void InitializeDialog()
		{
		}

		public virtual void CancelDialog()
		{
			if (!m_Canceled)
			{
				m_Canceled = true;
				PlaySFX(m_CancelSFX);
				CloseDialog();
			}
		}

		public virtual void CloseDialog()
		{
			m_Manager.CloseTopPopup(this);
		}

		public virtual bool DoCloseBehavior()
		{
			return true;
		}


		/// <summary>
		/// Only In and Out are handled. For example, with m_InAnimStyle set to Right, In sets
		/// "EnterRight" on the parent. With None, no trigger is set on the parent, but a
		/// sub-animation controller still gets "AnimateIn".
		/// </summary>
		public void TriggerAnimation(Animator parent, DialogAnimationMode mode)
		{
			if (mode == DialogAnimationMode.In)
			{
				// The object is activated before the begin callback, so the dialog is active when
				// the Animator triggers are set.
				base.gameObject.SetActive(true);
				OnAnimationInBegin();
				switch (m_InAnimStyle)
				{
				case DialogAnimationStyle.Right:
					parent.SetTrigger("EnterRight");
					break;
				case DialogAnimationStyle.Left:
					parent.SetTrigger("EnterLeft");
					break;
				case DialogAnimationStyle.Top:
					parent.SetTrigger("EnterTop");
					break;
				case DialogAnimationStyle.Bottom:
					parent.SetTrigger("EnterBottom");
					break;
				case DialogAnimationStyle.None:
					break;
				default:
					Log.Error("TriggerAnimation", "Invalid dialog animation style specified.",new object[0]);
					break;
				}

				if (m_SubAnimationController != null)
				{
					// The flag is set before the trigger, so the entrance completion callback
					// keeps the buttons disabled until the sub-animation finishes.
					OnSubanimationInBegin();
					m_SubAnimationController.SetTrigger("AnimateIn");
				}
			}
			else if (mode == DialogAnimationMode.Out)
			{
				OnAnimationOutBegin();
				switch (m_OutAnimStyle)
				{
				case DialogAnimationStyle.Right:
					parent.SetTrigger("ExitRight");
					break;
				case DialogAnimationStyle.Left:
					parent.SetTrigger("ExitLeft");
					break;
				case DialogAnimationStyle.Top:
					parent.SetTrigger("ExitTop");
					break;
				case DialogAnimationStyle.Bottom:
					parent.SetTrigger("ExitBottom");
					break;
				case DialogAnimationStyle.None:
					break;
				default:
					Log.Error("TriggerAnimation", "Invalid dialog animation style specified.",new object[0]);
					break;
				}

				if (m_SubAnimationController != null)
				{
					m_SubAnimationController.SetTrigger("AnimateOut");
				}
			}
		}

		/// <summary>
		/// A null or empty name plays nothing. Any exception from the audio manager is logged as a
		/// warning instead of propagating, so a sound failure does not interrupt a dialog
		/// transition.
		/// </summary>
		public void PlaySFX(string audioSFX)
		{
			try
			{
				if (!string.IsNullOrEmpty(audioSFX))
				{
					leash.core.subsystems.SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX(audioSFX, SFXFlags.None);
				}
			}
			catch (Exception ex)
			{
				Log.Warning("PlaySFX", "Exception encountered while playing sound fx. {0}",new object[]{ex.Message});
			}
		}

		public virtual void DisableAllButtons()
		{
			// Clearing this flag makes CanReactToCloseSurfaceClick false while the dialog is
			// exiting. GetComponentsInChildren without arguments skips inactive children, so
			// buttons under inactive objects keep their state.
			m_CanReactToCloseSurfaceClick = false;
			if (base.gameObject != null)
			{
				Button[] componentsInChildren = base.gameObject.GetComponentsInChildren<Button>();
				foreach (Button button in componentsInChildren)
				{
					button.enabled = false;
				}
			}
		}

		public virtual void EnableAllButtons()
		{
			m_CanReactToCloseSurfaceClick = true;
			if (base.gameObject != null)
			{
				Button[] componentsInChildren = base.gameObject.GetComponentsInChildren<Button>();
				foreach (Button button in componentsInChildren)
				{
					button.enabled = true;
				}
			}
		}
	}
}
