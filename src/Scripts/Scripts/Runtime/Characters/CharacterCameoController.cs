/*
 * Spawns character cameo prefabs for shuffles, combos and powerups, and tracks each cameo through
 * two events. A Play method checks its category's enable flag and whether a cameo is already
 * running. PlayCameo then builds the prefab, places it on the board or at a fixed offset, and
 * raises the wait flags. The trigger event clears one wait, and the complete event ends the cameo
 * and destroys its prefab; callers yield on the crWait coroutines to pause until each event
 * arrives.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using leash.core.behaviour;
using leash.core.logging;
using leash.core.subsystems;
using leash.game.ui;

using UnityEngine;

namespace leash.game.characterCameo
{
    public class CharacterCameoController : BaseBehaviour
    {
        /// <summary>
        /// Column from which cameos are mirrored: with 4, columns 0 to 3 keep their facing and
        /// column 4 onward flip.
        /// </summary>
        private const int kMinColumnForHorizontalFlip = 4;

        // Prefab assets
        public CharacterCameoData m_ShuffleCameoData;
        /// <summary>
        /// Looked up by ComboType with List.Find, so the first entry for a type wins.
        /// </summary>
        public List<CharacterCameoComboData> m_CameoComboData;
        public List<CharacterCameoPowerupData> m_CameoPowerupData;
        public GameObject m_BestFriendsPrefab;
        /// <summary>
        /// Instance created from m_BestFriendsPrefab on a Mecanim state event, and destroyed on its
        /// end event or in Cleanup.
        /// </summary>
        private GameObject m_BestFriendsObject;
        
        // State
        private GameObject m_ActiveCameoPrefab;
        private ZEventBank m_EventBank;
        /// <summary>
        /// Set by PlayCameo and cleared only by the complete event. While it is true, every Play
        /// method returns early, so a complete event that never arrives blocks all further cameos.
        /// </summary>
        private bool m_IsPlayingCameo = false;
        /// <summary>
        /// The category switches start false and are changed only by the debug-menu callbacks added
        /// in OnEnable.
        /// </summary>
        private bool m_ComboCameosEnabled = false;
        private bool m_ShuffleCameoEnabled = false;
        private bool m_PowerupCameosEnabled = false;
        private bool m_WaitingForCharacterCameoTrigger = false;
        private bool m_WaitingForCharacterCameoComplete = false;

        public CharacterCameoController()
            : base(LogGroups.Game, "Character Cameo")
        {
        }

        public bool IsPlayingCameo
        {
            get { return m_IsPlayingCameo; }
        }

        public void PlayCharacterCameoForShuffle()
        {
            if (m_ShuffleCameoEnabled == false)
            {
                return;
            }

            if (IsPlayingCameo)
            {
                Log.Warning("PlayCharacterCameoForShuffle", "Character Cameo is already playing");
                return;
            }

            if (m_ShuffleCameoData != null)
            {
                // CRPair.zero is used as the location; column 0 is below the flip threshold, so a
                // shuffle cameo is never mirrored.
                PlayCameo(m_ShuffleCameoData, CRPair.zero);
            }
        }

        public void PlayCharacterCameoForCombo(CommonLevelSetRes.eComboPrefabTypes comboType, CRPair boardLocation, out bool shouldWaitBeforeFill) 
        {
            // Defaults to false, so a skipped cameo (disabled, busy or with no matching data)
            // never asks the caller to wait.
            shouldWaitBeforeFill = false;

            if (m_ComboCameosEnabled == false)
            {
                return;
            }

            if (IsPlayingCameo)
            {
                Log.Warning("PlayCharacterCameoForCombo", "Character Cameo is already playing");
                return;
            }

            CharacterCameoComboData cameoData = GetCameoDataForCombo(comboType);
            if (cameoData != null)
            {
                PlayCameo(cameoData, boardLocation);
                shouldWaitBeforeFill = cameoData.WaitForCameoBeforeFill; 
            }
        }

        public void PlayCharacterCameoForPowerup(zFriendFlixUser.GiftTypes powerupType, CRPair boardLocation) 
        {
            if (m_PowerupCameosEnabled == false)
            {
                return;
            }

            if (IsPlayingCameo)
            {
                Log.Warning("PlayCharacterCameoForPowerup", "Character Cameo is already playing");
                return;
            }

            CharacterCameoPowerupData cameoData = GetCameoDataForPowerup(powerupType);
            if (cameoData != null)
            {
                PlayCameo(cameoData, boardLocation);
            }
        }

        /// <summary>
        /// Both wait flags are raised before the prefab is built, so coroutines started after this
        /// call block until their matching events arrive.
        /// </summary>
        private void PlayCameo(CharacterCameoData cameoData, CRPair boardLocation)
        {
            Log.Info("PlayCameo", "Playing cameo: {0}", cameoData.name);

            m_IsPlayingCameo = true;
            m_WaitingForCharacterCameoTrigger = true;
            m_WaitingForCharacterCameoComplete = true;

            // Dynamic cameos are parented to the board root; other cameos are built without a
            // parent, and CameoOffset sets their position.
            Transform parentTransform = cameoData.DynamicLocation ? Puzzle.get.m_pBoardRoot.transform : null;
            m_ActiveCameoPrefab = Prefabber.Build(cameoData.CameoPrefab, parentTransform, true);

            if (cameoData.DynamicLocation)
            {
                CRPair location = boardLocation;
                // Moves the target to the previous row index, so row 8 becomes row 7, unless the
                // data sets IgnoreBottomRowAdjustment.
                if (!Puzzle.get.IsRowBelowVisible(location.row) && !cameoData.IgnoreBottomRowAdjustment)
                {
                    --location.row;
                }

                PositionCameoPrefab(m_ActiveCameoPrefab, location);
            }
            else
            {
                m_ActiveCameoPrefab.transform.localPosition = cameoData.CameoOffset;
            }

            if (cameoData.AllowHorizontalFlipping)
            {
                // Uses the unadjusted boardLocation; only the row was changed above, and flipping
                // reads only the column.
                UpdateHorizontalFlipping(m_ActiveCameoPrefab, boardLocation);
            }
        }

        private CharacterCameoComboData GetCameoDataForCombo(CommonLevelSetRes.eComboPrefabTypes comboType)
        {
            // Returns null when no entry matches, and the caller then skips the cameo.
            return m_CameoComboData.Find(x => x.ComboType == comboType);
        }

        private CharacterCameoPowerupData GetCameoDataForPowerup(zFriendFlixUser.GiftTypes powerupType)
        {
            return m_CameoPowerupData.Find(x => x.PowerupType == powerupType);
        }

        /// <summary>
        /// Called from OnDestroy, so an unfinished cameo or best-friends object does not outlive
        /// the controller.
        /// </summary>
        private void Cleanup()
        {
            if (m_ActiveCameoPrefab != null)
            {
                Destroy(m_ActiveCameoPrefab);
            }

            if(m_BestFriendsObject != null)
            {
                Destroy(m_BestFriendsObject);
            }
        }

        private static void PositionCameoPrefab(GameObject cameoPrefab, CRPair boardLocation)
        {
            BoardCell boardCell = Puzzle.get.GetBoardCell(boardLocation);
            cameoPrefab.transform.position = boardCell.transform.position;
        }

        private static void UpdateHorizontalFlipping(GameObject cameoPrefab, CRPair boardLocation)
        {
            // Mirrors by negating the local x scale; at column 5 a scale of 1 becomes -1.
            if (boardLocation.col >= kMinColumnForHorizontalFlip)
            {
                Vector3 scale = cameoPrefab.transform.localScale;
                scale.x *= -1;
                cameoPrefab.transform.localScale = scale;
            }
        }

        /// <summary>
        /// Polls once per frame until the trigger event clears the flag. If no cameo has started
        /// since the flag was last cleared, it finishes at once.
        /// </summary>
        public IEnumerator crWaitForCharacterCameoTrigger()
        {
            while (m_WaitingForCharacterCameoTrigger)
            {
                yield return null;
            }
        }

        public IEnumerator crWaitForCharacterCameoComplete()
        {
            while (m_WaitingForCharacterCameoComplete)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Listeners are rebuilt on each enable and removed in OnDisable, so events raised while
        /// the controller is disabled do not clear the wait flags.
        /// </summary>
        private void OnEnable()
        {
            m_EventBank = new ZEventBank();
            m_EventBank.Add(
                ZEventBank.Listener<CharacterCameoTriggerEvent>(OnCharacterCameoTriggerEvent),
                ZEventBank.Listener<CharacterCameoCompleteEvent>(OnCharacterCameoCompleteEvent),
                ZEventBank.Listener<MecanimTracker.MecanimStateEvent>(OnMecanimStateEvent)
            );

            DebugMenu.AddBool("Character Cameo/Combo Cameos Enabled", true, (bool b) => m_ComboCameosEnabled = b);
            DebugMenu.AddBool("Character Cameo/Shuffle Cameos Enabled", true, (bool b) => m_ShuffleCameoEnabled = b);
            DebugMenu.AddBool("Character Cameo/Powerup Cameos Enabled", true, (bool b) => m_PowerupCameosEnabled = b);
            DebugMenu.AddAction("Character Cameo/Char Cameo Trigger", OnSendCharacterCameoTriggerEvent);
            DebugMenu.AddAction("Character Cameo/Char Cameo Complete", OnSendCharacterCameoCompleteEvent);
        }

        private void OnDisable()
        {
            if(m_EventBank != null)
            {
                m_EventBank.RemoveAll();
            }
        }

        private void OnDestroy()
        {
            Cleanup();
        }

        private void OnCharacterCameoTriggerEvent(CharacterCameoTriggerEvent e)
        {
            Log.Info("OnCharacterCameoTriggerEvent", "Received Cameo Trigger Event");
            m_WaitingForCharacterCameoTrigger = false;
        }

        /// <summary>
        /// Ends the cameo: it clears the playing and completion flags and destroys the active
        /// prefab, letting the next Play call through.
        /// </summary>
        private void OnCharacterCameoCompleteEvent(CharacterCameoCompleteEvent e)
        {
            Log.Info("OnCharacterCameoCompleteEvent", "Received Cameo Complete Event");
            m_IsPlayingCameo = false;
            m_WaitingForCharacterCameoComplete = false;
            Destroy(m_ActiveCameoPrefab);
        }

        private void OnMecanimStateEvent(MecanimTracker.MecanimStateEvent e)
        {
            switch(e.m_StateEvent)
            {
                case MecanimTracker.StateEvents.BestFriendsCameo:
                    // The best-friends object is built under the HUD canvas rather than the board
                    // and is independent of the playing flag.
                    if(m_BestFriendsPrefab != null)
                    {
                        IUIGlobal uiSystem = leash.core.subsystems.GameSystems.Get<IUIGlobal>();
                        m_BestFriendsObject = Prefabber.Build(m_BestFriendsPrefab, uiSystem.HUDCanvas.transform, true);
                    }

                    break;
                case MecanimTracker.StateEvents.BestFriendsCameoEnd:
                    if(m_BestFriendsObject != null)
                    {
                        Destroy(m_BestFriendsObject);
                    }
                break;
            }
        }

        /// <summary>
        /// Debug-menu actions; the int argument is unused, and each one raises the same event as
        /// CharacterCameoAnimation.
        /// </summary>
        private static void OnSendCharacterCameoTriggerEvent(int dummy)
        {
            ZEventSystem.Raise(new CharacterCameoTriggerEvent());
        }

        private static void OnSendCharacterCameoCompleteEvent(int dummy)
        {
            ZEventSystem.Raise(new CharacterCameoCompleteEvent());
        }
    }
}
