/*
 * Shows a button as ready or cooling down. The cooldown ends a set number of hours after a start
 * date stored under a user key. Setup supplies the key and the length, then calls Apply, which
 * also runs on Start and OnEnable and when a scheduled timer fires. Apply computes the finish
 * time, registers one timer per distinct finish time, and toggles the two state objects or sets
 * the label according to m_SetupType. While a timer is active, Update refreshes the countdown
 * label every frame. Until Setup has run, Apply does nothing.
 */
using UnityEngine;
using System;
using leash.core.subsystems;
using leash.game.subsystems;
using leash.core.localization.ui;
using leash.game.localization;

namespace leash.game.ui
{
	public class UICooldownButtonController : MonoBehaviour
	{
		public enum SetupType
		{
			ActivateGameObjectsForState,
			SetLabelsForState,
		}

		[SerializeField]				           GameObject				m_ObjectForReadyState;
		[SerializeField]				           GameObject				m_ObjectForCooldownState;

		[SerializeField]				           SetupType				m_SetupType;

		[SerializeField]				           TMPro_LocalizedLabel		m_LabelToSet;
		[SerializeField]				           string					m_ActiveKey;
		[SerializeField]				           string					m_CooldownKey;

		/// <summary>
		/// An empty title or message key falls back to the shared request-cooldown strings in
		/// ShowCooldownDialog.
		/// </summary>
		[SerializeField]
		string					m_CooldownDialogTitleKey;
		[SerializeField]
		string					m_CooldownDialogMessageKey;

		/// <summary>
		/// m_CooldownTimerActive makes Update refresh the countdown label every frame.
		/// m_CooldownFinishedTime records the finish time for which a timer was last registered. It
		/// prevents duplicate timers and lets the callback ignore outdated targets.
		/// </summary>
		private		   			bool		m_CooldownTimerActive;
		private		   			DateTime	m_CooldownFinishedTime;

		string m_CooldownStartUserKey;
		int    m_CooldownLengthInHours;

		public void Setup(string cooldownStartUserKey, int cooldownLengthInHours)
		{
			m_CooldownStartUserKey = cooldownStartUserKey;
			m_CooldownLengthInHours = cooldownLengthInHours;

			Apply();
		}

		public void ShowCooldownDialog()
		{
			string title   = m_CooldownDialogTitleKey;
			string message = m_CooldownDialogMessageKey;

			if (string.IsNullOrEmpty(title))
			{
				title = "#FB_RequestCooldown_Title";
			}
			if (string.IsNullOrEmpty(message))
			{
				message = "#FB_RequestCooldown";
			}

			ZEventSystem.Raise(new DisplayOkSystemDialog(PetsLocalization.Get (LocalizationIDS.strings, title),
			                                				PetsLocalization.Get (LocalizationIDS.strings, message), string.Empty));
		}

		public void DeactivateButtons()
		{
			UIGlobal.setActiveSafe(m_ObjectForReadyState, false);
			UIGlobal.setActiveSafe(m_ObjectForCooldownState, false);
		}

		public bool IsCoolingDown()
		{
			// The finish instant itself still counts as cooling down, because the comparison is
			// <=.
			return leash.core.time.AppTime.Now <= GetCooldownFinishTime();
		}

		//-------------------------------------------------------------------
		private void Start()
		{
			Apply();
		}

		void OnEnable()
		{
			Apply();
		}

		void OnDisable()
		{
			// Clearing the stored finish time makes the next OnEnable register a new timer, even
			// when the finish time has not changed.
			m_CooldownFinishedTime = new DateTime(0); // reset!
		}

		private void Apply()
		{
			if (!HasBeenSetup())
			{
				return;
			}

			DateTime cooldownFinishTime = GetCooldownFinishTime();

			bool cooldownActive = leash.core.time.AppTime.Now <= cooldownFinishTime;

			if (cooldownActive)
			{
				// Start, OnEnable and the callback all call Apply. Comparing against the stored
				// time keeps one timer per finish time instead of one per call.
				if (cooldownFinishTime != m_CooldownFinishedTime)
				{
					m_CooldownFinishedTime = cooldownFinishTime;

					leash.core.subsystems.SubsystemContainerSingleton<GameSystems>.Get<leash.core.time.ITimerManager>().AddTimer(cooldownFinishTime, CooldownTimerCallback);
					m_CooldownTimerActive = true;
				}
			}
			else
			{
				m_CooldownTimerActive = false;
			}

			DoButtonPayload(cooldownActive);
		}

		private void CooldownTimerCallback(DateTime timerTarget)
		{
			// Ignores timers whose target no longer matches the stored finish time, for example
			// after OnDisable has reset it or a newer start date has moved it.
			if (timerTarget != m_CooldownFinishedTime)
			{
				return;
			}

			Apply();
		}

		private void DoButtonPayload(bool cooldownActive)
		{
			switch (m_SetupType)
			{
				case SetupType.ActivateGameObjectsForState:
				{
					bool readyActive = !cooldownActive;

					UIGlobal.setActiveSafe(m_ObjectForReadyState, readyActive);
					UIGlobal.setActiveSafe(m_ObjectForCooldownState, cooldownActive);
				}
				break;

				case SetupType.SetLabelsForState:
				{
					if (!cooldownActive)
					{
						UIGlobal.setLabelTextSafe(m_LabelToSet, m_ActiveKey);
					}
					else
					{
						UpdateCooldownLabel();
					}
				}
				break;
			}
		}

		private DateTime GetCooldownFinishTime()
		{
			if (HasBeenSetup())
			{
				// DateTime.MinValue is passed as the fallback date. A missing start date therefore
				// gives a finish time just a few hours after MinValue, and the button shows as
				// ready.
				return ZUserKeys.GetDate(m_CooldownStartUserKey, DateTime.MinValue).AddHours(m_CooldownLengthInHours);
			}
			else
			{
				// Before Setup, the finish time is the current time.
				return leash.core.time.AppTime.Now;
			}
		}

		private void UpdateCooldownLabel()
		{
			if (m_LabelToSet == null)
			{
				return;
			}

			DateTime cooldownFinishTime = GetCooldownFinishTime();

			// The remaining span is the finish time minus now. It is formatted and passed as the
			// argument of the m_CooldownKey string.
			string timeLeft	=	UIConnector.FormatTimeSpan(cooldownFinishTime.Subtract(leash.core.time.AppTime.Now));

			m_LabelToSet.text = PetsLocalization.Get ("strings", m_CooldownKey, timeLeft);
		}

		public void Update()
		{
			if (m_CooldownTimerActive)
			{
				UpdateCooldownLabel();
			}
		}

		private	bool	HasBeenSetup()
		{
			// Setup state is tracked only by the key. Calling Setup with a null key leaves the
			// controller not set up.
			return m_CooldownStartUserKey != null;
		}
	}
}
