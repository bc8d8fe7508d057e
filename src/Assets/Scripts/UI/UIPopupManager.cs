/*
 * Queues, stacks and shows popup dialogs one at a time on one of two animator parents, and holds
 * them back while a billboard is tracked. Popups are built from prefab paths given through
 * PopupPrefabDictionary, loaded from Resources and cached, then parked inactive in a FIFO queue or
 * a LIFO stack. Each UpdatePopupManager poll, if nothing is on screen, takes the stack first and
 * then the queue into m_CurrentDialog and animates it in. Closing animates the dialog out, and
 * OnAnimateOutComplete then destroys or hides it and promotes any on-deck dialog.
 * InitializePopupManager and the prefab dictionary must both be set before any popup is created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using leash.core.logging;
using leash.core.subsystems;
using UnityEngine;


namespace leash.game.ui 
{

	public class UIPopupManager : Singleton<UIPopupManager>
	{

		/// <summary>
		/// Write-only. GetPrefab and SpawnPopup read this map of dialog type to asset path without
		/// a null check, so it must be assigned before any popup is created.
		/// </summary>
		public Dictionary<UIDialogType, string> PopupPrefabDictionary
		{
			set { m_PopupReferences = value; }
		}

		public void OnCloseSurfaceClicked()
		{
			if (m_CurrentDialog != null)
			{
				m_CurrentDialog.OnCloseSurfaceClicked();
			}
		}

		/// <summary>
		/// Unlike IsPopupShowing, this also counts dialogs waiting in the queue or the stack.
		/// m_OnDeckDialog is not checked.
		/// </summary>
		public bool IsAnyDialogQueuedOrShowing()
		{
			return m_CurrentDialog != null
				|| m_DialogQueue.Count > 0
				|| m_DialogStack.Count > 0;
		}

		public bool IsDialogTypeShowing(UIDialogType dialogType)
		{
			return (m_CurrentDialog != null && m_CurrentDialog.DialogType == dialogType);
		}

		/// <summary>
		/// Checks the current dialog, then the queue, then the stack. A dialog on deck in
		/// CreateStackedPopup is not counted.
		/// </summary>
		public bool IsDialogTypeQueuedOrShowing(UIDialogType dialogType)
		{
			if (m_CurrentDialog != null && m_CurrentDialog.DialogType == dialogType)
			{
				return true;
			}

			foreach (UILeashDialog dialog in m_DialogQueue)
			{
				if (dialog.DialogType == dialogType)
				{
					return true;
				}
			}

			foreach (UILeashDialog dialog in m_DialogStack)
			{
				if (dialog.DialogType == dialogType)
				{
					return true;
				}
			}

			return false;
		}

		// Returns true if there is any popup up active on the screen
		public bool IsPopupShowing()
		{
			return m_CurrentDialog != null;
		}

		/// <summary>
		/// Buttons respond only while a dialog is current and neither parent animator is
		/// mid-transition.
		/// </summary>
		public bool AllowButtonPress()
		{
			return m_CurrentDialog != null && !IsPopupAnimating();
		}

		/// <summary>
		/// An animator counts as idle only when layer 0 is in the state named "Inactive"; any in or
		/// out animation state counts as animating. The stacked parent is optional and is skipped
		/// when null.
		/// </summary>
		public bool IsPopupAnimating()
		{
			AnimatorStateInfo stateInfo = m_DialogParent.GetCurrentAnimatorStateInfo(0);
			if (!stateInfo.IsName("Inactive")) 
			{
				return true;
			}

			if (m_StackedDialogParent == null)
			{
				return false;
			}

			stateInfo = m_StackedDialogParent.GetCurrentAnimatorStateInfo(0);
			if (!stateInfo.IsName("Inactive")) 
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Must run before any popup is created. It resets the prefab cache and needs a
		/// UIDialogAnimParent on each given parent. The billboard handlers registered here are
		/// removed in DestroySingleton. When no stacked parent is given, high-priority popups
		/// always go through the stack or the queue.
		/// </summary>
		public void InitializePopupManager(Animator popupParent, Animator stackedPopupParent = null, GameObject dimSurface = null)
		{
			m_DialogParent = popupParent;
			m_StackedDialogParent = stackedPopupParent;
			m_DimmingSurface = dimSurface;
			m_PopupPrefabs = new Dictionary<UIDialogType, GameObject>();

			UIDialogAnimParent animParent = m_DialogParent.GetComponent<UIDialogAnimParent>();
			animParent.Setup(this);

			if (m_StackedDialogParent != null)
			{
				UIDialogAnimParent stackAnimParent = m_StackedDialogParent.GetComponent<UIDialogAnimParent>();
				stackAnimParent.Setup(this);
			}

			UpsightManager.onBillboardDismissEvent += OnBillboardDismissEvent;
			UpsightManager.onBillboardAppearEvent += OnBillboardAppearEvent;
		}
			
		/// <summary>
		/// Returns the cached prefab when a non-null one is stored. Otherwise it loads from
		/// Resources by the trimmed path and caches the result. A null result is cached too, but
		/// the non-null check means the load is tried again on the next call. Unknown types log an
		/// error and return null.
		/// </summary>
		public GameObject GetPrefab(UIDialogType dialogType)
		{
			GameObject PrefabObject = null;

			if (m_PopupPrefabs.TryGetValue(dialogType, out PrefabObject))
			{
				if (PrefabObject != null)
				{
					return PrefabObject;
				}
			}

			string PrefabName;
			if (m_PopupReferences.TryGetValue(dialogType, out PrefabName))
			{
				string assetPath = GetTrimmedAssetPath(PrefabName);
				PrefabObject = Resources.Load<GameObject>(assetPath);
				m_PopupPrefabs[dialogType] = PrefabObject;
			}
			else
			{
				Log.Error("GetPrefab", "No prefab found for type {0}", dialogType);
			}

			return PrefabObject;
		}

		/// <summary>
		/// With a dialog on screen and a second parent available, the new popup is shown over it at
		/// once. Otherwise it is queued with high priority.
		/// </summary>
		public GameObject CreateHighPriorityPopup(UIDialogType popup)
		{
			if (IsPopupShowing() && m_StackedDialogParent != null)
			{
				return CreateStackedPopup(popup);
			}

			return CreateAndQueuePopup(popup, true);
		}

		public GameObject CreateAndQueuePopup(UIDialogType popup)
		{
			return CreateAndQueuePopup(popup, false);
		}

		public void RegisterBlockingUIObject(GameObject blocker)
		{
			m_BlockingUIObjects.Add(blocker);
		}

		protected override void DestroySingleton()
		{
			UpsightManager.onBillboardDismissEvent -= OnBillboardDismissEvent;
			UpsightManager.onBillboardAppearEvent -= OnBillboardAppearEvent;
			base.DestroySingleton();
		}

		/// <summary>
		/// Types not in TypesThatAllowDuplicates are rejected with null when already current,
		/// queued or stacked. Example: queue holds one dialog, stack empty, highPriority true → the
		/// new dialog is pushed and, because UpdatePopupManager drains the stack first, shows
		/// before the queued one. The object stays inactive until it is shown.
		/// </summary>
		private GameObject CreateAndQueuePopup(UIDialogType popup, bool highPriority)
		{
			// if already queued or showing, don't create another one.
			if (!DoesTypeAllowDuplicates(popup) && IsDialogTypeQueuedOrShowing(popup))
			{
				return null;
			}

			GameObject go = SpawnPopup(popup);
			if (go != null)
			{
				UILeashDialog dialog = GetLeashDialog(go);
				if (dialog != null)
				{
					dialog.m_Manager = this;
					dialog.InitializeDialog();
					if ((highPriority && m_DialogQueue.Count > 0 ) || m_DialogStack.Count > 0)
					{
						m_DialogStack.Push(dialog);
					}
					else
					{
						m_DialogQueue.Enqueue(dialog);
					}
				}

				go.SetActive(false);
				return go;
			}

			Log.Error("CreateAndQueuePopup", "Unable to create popup: {0}", popup);
			return null;
		}

		/// <summary>
		/// The current dialog's buttons are disabled and the new dialog waits in m_OnDeckDialog.
		/// The current dialog is pushed and animated out. When its out animation completes,
		/// OnAnimateOutComplete finds it in the stack, only hides it, and makes the on-deck dialog
		/// current. UpdatePopupManager pops it back after that.
		/// </summary>
		private GameObject CreateStackedPopup(UIDialogType popup)
		{
			if (m_CurrentDialog == null)
			{
				Log.Error("CreateStackedPopup", "Can't stack a popup when no current popup!!!");
				return null;
			}

			m_CurrentDialog.DisableAllButtons();
			
			GameObject go = SpawnPopup(popup);
			if (go != null)
			{
				UILeashDialog dialog = GetLeashDialog(go);
				if (dialog != null)
				{
					dialog.m_Manager = this;
					dialog.InitializeDialog();
					m_OnDeckDialog = dialog;	
				}

				go.SetActive(false);

				// While a close is in progress, the current dialog is already animating out toward
				// destruction, so it is not pushed onto the stack.
				if (!m_ClosingTopPopup)
				{
					m_DialogStack.Push(m_CurrentDialog);
					m_CurrentDialog.TriggerAnimation(m_CurrentParent, UILeashDialog.DialogAnimationMode.Out);
				}

				// m_CurrentParent still holds the current dialog's parent, so this returns the
				// other animator.
				Animator stackedParent = GetUnusedParent();
				m_OnDeckDialog.transform.SetParent(stackedParent.transform, false);
				m_OnDeckDialog.TriggerAnimation(stackedParent, UILeashDialog.DialogAnimationMode.In);
				SetupDialogOrdering(stackedParent.gameObject);
				return go;
			}

			return null;
		}

		/// <summary>
		/// The scope is only recorded while the billboard service reports it is available.
		/// UpdatePopupManager consumes it later.
		/// </summary>
		public void SetBillboardScope(string scope)
		{
			if (scope != m_BillboardScope && UpsightSystemManager.IsUpsightAvailable())
			{
				m_BillboardScope = scope;
			}
		}

		public bool DoesPopupExist(UIDialogType popoupType)
		{
			return m_PopupReferences != null && m_PopupReferences.ContainsKey(popoupType);
		}

		/// <summary>
		/// Plays the close sound and destroys the billboard. It records the milestone only for
		/// HUD-button milestone scopes with no further content ready. Clearing both billboard
		/// fields lets UpdatePopupManager resume showing popups.
		/// </summary>
		private void OnBillboardDismissEvent(string scope)
		{
			var audioManager = SubsystemContainerSingleton<GameSystems>.Get<Assets.Pets.Scripts.IAudioManager>();
			audioManager.PlaySFX("ui_button_close", Assets.Pets.Scripts.SFXFlags.None);

			Log.Assert( scope == m_CurrentBillboard, "OnBillboardDismissEvent", "Dismissing a different billboard than the one we are tracking!  How?");
			Upsight.destroyBillboard(scope);
			if (!Upsight.isContentReadyForBillboardWithScope(scope) && UpsightConstants.HudButtonMilestones.Contains(scope))
			{
				Upsight.recordMilestoneEvent(scope, null);
			}
			ResetBillboard();
		}

		private void OnBillboardAppearEvent(string scope)
		{

		}

		/// <summary>
		/// The type must be in m_PopupReferences. The instance is built from the prefab with a null
		/// parent.
		/// </summary>
		private GameObject SpawnPopup(UIDialogType popup)
		{
			if (!m_PopupReferences.ContainsKey(popup))
			{
				Log.Error("SpawnPopup", "Attempting to launch popup not in UIGlobal.m_AllUIPopupsAndScreens: {0}", popup);
				return null;
			}

			GameObject spawnedObject = GetPrefab(popup);
			if (spawnedObject != null)
			{
				return UIPrefabber.Build(spawnedObject, null);
			}
			
			Log.Error("SpawnPopup", "Failed to create popup type: {0}", popup);
			return null;
		}

		private bool DoesTypeAllowDuplicates(UIDialogType type)
		{
			for(int i = 0; i < TypesThatAllowDuplicates.Length; i++)
			{
				if(type == TypesThatAllowDuplicates[i])
				{
					return true;
				}
			}

			return false;
		}

		private UILeashDialog GetLeashDialog(GameObject popup)
		{
			if (popup != null)
			{
				UILeashDialog dialog = popup.GetComponent<UILeashDialog>();
				return dialog;
			}
			return null;
		}

		public void OnBackButton()
		{
			if (m_CurrentDialog != null)
			{
				m_CurrentDialog.CancelDialog();
			}
		}

		/// <summary>
		/// Takes the normal close path, which DoCloseBehavior can veto.
		/// </summary>
		public void CloseTopPopup(UILeashDialog dialog)
		{
			Log.Assert(dialog == m_CurrentDialog, "CloseTopPopup", "Dialog being closed isn't the expected one!");
			AttemptClosePopup(false);
		}

		public void ForceCloseTopPopup()
		{
			AttemptClosePopup(true);
		}

		/// <summary>
		/// DoCloseBehavior is evaluated first, so it runs even on a forced close. A false result
		/// cancels only a non-forced close. m_ClosingTopPopup tells CreateStackedPopup and
		/// DestroyAllPopupsWithoutAnimation that the current dialog is already on its way out.
		/// </summary>
		public void AttemptClosePopup(bool forceClosed)
		{
			if (m_CurrentDialog != null)
			{
				if (m_CurrentDialog.DoCloseBehavior() || forceClosed)
				{
					m_ClosingTopPopup = true;
					m_CurrentDialog.TriggerAnimation(m_CurrentParent, UILeashDialog.DialogAnimationMode.Out);
				}
			}
			else
			{
				Log.Error("AttemptClosePopup", "Attempting to close a dialog when there is none!");
			}
		}

		/// <summary>
		/// Runs the close steps by hand for the current dialog, then the stacked ones, then the
		/// queued ones. The first loop repeats because OnAnimateOutComplete can promote an on-deck
		/// dialog to current. Stacked dialogs are popped before completion, so they are destroyed
		/// rather than just hidden.
		/// </summary>
		public void DestroyAllPopupsWithoutAnimation()
		{
			// send the current dialog through the motions
			while (m_CurrentDialog != null)
			{
				// make sure to not redo close behavior, if it was done in CloseTopPopup
				if (!m_ClosingTopPopup)
				{
					m_CurrentDialog.DoCloseBehavior();
				}

				m_CurrentDialog.OnAnimationOutBegin();
				OnAnimateOutComplete();
			}

			// close the stacked dialogs
			while (m_DialogStack.Count > 0)
			{
				m_CurrentDialog = m_DialogStack.Pop();
				m_CurrentDialog.DoCloseBehavior();
				m_CurrentDialog.OnAnimationOutBegin();
				OnAnimateOutComplete();
			}

			// close the dialogs in the queue
			while (m_DialogQueue.Count > 0)
			{
				m_CurrentDialog = m_DialogQueue.Dequeue();
				m_CurrentDialog.DoCloseBehavior();
				m_CurrentDialog.OnAnimationOutBegin();
				OnAnimateOutComplete();
			}
		}

		/// <summary>
		/// If the current dialog reports WaitForSubanimation, only its completion hook runs and all
		/// state is left as is. Otherwise a dialog still held in the stack is just deactivated so
		/// it can be re-shown, and any other dialog is destroyed. The dim surface hides once
		/// nothing is stacked or on deck. The on-deck dialog then takes over the other parent, and
		/// UIDialogClosedEvent is raised.
		/// </summary>
		public void OnAnimateOutComplete()
		{

			bool waitForSub = false;
			if (m_CurrentDialog != null)
			{
				waitForSub = m_CurrentDialog.WaitForSubanimation;
				m_CurrentDialog.OnAnimationOutComplete();
			}

			if(!waitForSub)
			{
				if (m_CurrentDialog != null && !m_DialogStack.Contains(m_CurrentDialog))
				{
					ZDestroy.Destroy(m_CurrentDialog.gameObject, 0f, ZDestroy.Flags.Default);
					if(m_DialogStack.Count == 0 && m_OnDeckDialog == null && m_DimmingSurface != null)
					{
						m_DimmingSurface.SetActive(false);
					}

					m_CurrentDialog = null;
				}
				else if (m_CurrentDialog != null)
				{
					m_CurrentDialog.gameObject.SetActive(false);
					m_CurrentDialog = null;
				}

				if (m_OnDeckDialog != null)
				{
					m_CurrentDialog = m_OnDeckDialog;
					// m_CurrentParent still names the closing dialog's parent, so this returns the
					// animator that CreateStackedPopup placed the on-deck dialog under.
					m_CurrentParent = GetUnusedParent();
					m_OnDeckDialog = null;
				}
				else
				{
					m_CurrentParent = null;
				}

				m_ClosingTopPopup = false;

				//Raise close event
				ZEventSystem.Raise(new UIDialogClosedEvent());
			}
		}

		/// <summary>
		/// Acts only when no dialog is current, no blocking object counts and no billboard is
		/// tracked. A pending billboard scope wins over popups: it is prepared if it is a
		/// HUD-button milestone with content ready, and otherwise dropped with a warning.
		/// </summary>
		public void UpdatePopupManager()
		{
			if (!IsAnythingShowing() && string.IsNullOrEmpty(m_CurrentBillboard))
			{
				if (!string.IsNullOrEmpty(m_BillboardScope))
				{
					if (UpsightConstants.HudButtonMilestones.Contains(m_BillboardScope) && Upsight.isContentReadyForBillboardWithScope(m_BillboardScope))
					{
						ProcessNextBillboard();
					}
					else
					{
						Log.Warning("UpdatePopupManager", "Billboard was not prepared when requested: {0}", m_BillboardScope);
						ResetBillboard();
					}
				}
				else
				{
                    if (m_DialogStack.Count > 0)
                    {
                        m_CurrentDialog = m_DialogStack.Pop();
                    }
                    else if (m_DialogQueue.Count > 0)
                    {
                        m_CurrentDialog = m_DialogQueue.Dequeue();
                    }

					if (m_CurrentDialog != null)
					{
						// m_CurrentParent is normally null when this is reached, so the main
						// parent is picked. The dim surface moves under that parent's own parent
						// and is ordered just below it.
						m_CurrentParent = GetUnusedParent();
						if(m_DimmingSurface != null)
						{
							m_DimmingSurface.transform.SetParent(m_CurrentParent.transform.parent, false);
							m_DimmingSurface.SetActive(true);	
						}

						m_CurrentDialog.transform.SetParent(m_CurrentParent.transform, false);
						m_CurrentDialog.TriggerAnimation(m_CurrentParent, UILeashDialog.DialogAnimationMode.In);
						SetupDialogOrdering(m_CurrentParent.gameObject);
					}
				}
			}
		}

		/// <summary>
		/// Moving the scope into m_CurrentBillboard blocks popups until the dismiss event clears
		/// it.
		/// </summary>
		private void ProcessNextBillboard()
		{
			m_CurrentBillboard = m_BillboardScope;
			m_BillboardScope = null;
			Upsight.prepareBillboard(m_CurrentBillboard);
		}

		private void ResetBillboard()
		{
			m_BillboardScope = null;
			m_CurrentBillboard = null;
		}

		/// <summary>
		/// Blocking objects count only when there is no puzzle or it is not paused. Destroyed
		/// entries compare equal to null and are pruned during the scan; i is stepped back so the
		/// next entry is not skipped.
		/// </summary>
		private bool IsAnythingShowing()
		{
			if (m_CurrentDialog != null)
			{
				return true;
			}

			Puzzle puzzle = Puzzle.get;

			if(puzzle == null || !puzzle.IsPaused)
			{
				for(int i = 0; i < m_BlockingUIObjects.Count; i++)
				{
					if(m_BlockingUIObjects[i] == null)
					{
						m_BlockingUIObjects.RemoveAt(i);
						i--;
					}
					else
					{
						return true;
					}
				}
			}

			return false;

		}

		/// <summary>
		/// Puts the parent last so it draws on top, and puts the dim surface one index below it.
		/// Example: the parent ends at index 5, so the dim surface goes to 4. Math.Max keeps the
		/// index at 0 or above.
		/// </summary>
		private void SetupDialogOrdering(GameObject parent)
		{
			parent.transform.SetAsLastSibling();
			int dimOrder = Math.Max(parent.transform.GetSiblingIndex() - 1, 0);

			if(m_DimmingSurface != null)
			{
				m_DimmingSurface.transform.SetSiblingIndex(dimOrder);
			}
		}

		/// <summary>
		/// Returns the main parent unless it is the current one, in which case the stacked parent
		/// is returned; that may be null when none was configured.
		/// </summary>
		private Animator GetUnusedParent()
		{
			if(m_CurrentParent != m_DialogParent)
			{
				return m_DialogParent;
			}
			return m_StackedDialogParent;
		}

		/// <summary>
		/// Keeps what follows the last "Resources" plus one separator, then drops the extension,
		/// the form Resources.Load takes. Example: "Assets/UI/Resources/Popups/Ok.prefab" →
		/// "Popups/Ok".
		/// </summary>
		private string GetTrimmedAssetPath(string assetname)
		{
			Log.Assert(assetname.Contains("Resources"), "GetTrimmedAssetPath", "AssetNameReference ({0}) must reference an object in a Resources folder.", assetname);
			string path = assetname.Substring(assetname.LastIndexOf("Resources") + "Resources".Length + 1);
			path = Path.ChangeExtension(path, null);
			return path;
		}

		private static readonly LogEmitter s_LogEmitter = new LogEmitter(LogGroups.UI, "UIPopupManager");

		private static LogEmitter Log
		{
			get { return s_LogEmitter; }
		}

		private UILeashDialog m_CurrentDialog = null;
		/// <summary>
		/// Dialog built by CreateStackedPopup; it waits here until the current dialog finishes
		/// animating out.
		/// </summary>
		private UILeashDialog m_OnDeckDialog = null;
		private Queue<UILeashDialog> m_DialogQueue  = new Queue<UILeashDialog>();
		private Stack<UILeashDialog> m_DialogStack  = new Stack<UILeashDialog>();

		//To be used by levels that run outside of GameManager. Blocks the popup queue.
		private List<GameObject> m_BlockingUIObjects = new List<GameObject>();

		//To be reset after the billboard is ready
		private string m_BillboardScope = null;
		//To be reset after the billboard is closed
		private string m_CurrentBillboard = null;

		private Dictionary<UIDialogType, string> m_PopupReferences = null;
		private Dictionary<UIDialogType, GameObject> m_PopupPrefabs = null;
		private Animator m_DialogParent;
		private Animator m_StackedDialogParent;
		private Animator m_CurrentParent;
		private GameObject m_DimmingSurface;
		/// <summary>
		/// True from AttemptClosePopup until OnAnimateOutComplete finishes a close.
		/// </summary>
		private bool m_ClosingTopPopup = false;

		/// <summary>
		/// Types exempt from the already-queued-or-showing check in CreateAndQueuePopup.
		/// </summary>
		private UIDialogType[] TypesThatAllowDuplicates = new UIDialogType[]{UIDialogType.OKPopup, UIDialogType.ConfirmationDialog, UIDialogType.SmallTwoButtonDialog, UIDialogType.OrangeThronePreround};
	}
}
