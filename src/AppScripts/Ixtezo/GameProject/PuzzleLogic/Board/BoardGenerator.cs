/*
 * Runs the puzzle scene's event handlers and UI commands for a round. Bird-distractor ice-block
 * events award score, and piece create, destroy and motion events keep the piece sets current. The
 * game-state ending event tears the board and its UI down. UI button strings reach ProcessMessage
 * through OnUIMessageEvent, which sends them to the retry, quit, return-to-map, out-of-moves,
 * purchase and powerup flows; the back button replays the newest entry in m_sBackButtonFunction.
 * Powerup use runs as coroutines that hold input under a Guid token, pause the timer, wait for the
 * board to settle and loop until a valid spot is touched, then apply the powerup and pass the
 * token to a finishing method.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AIs;
using com.ea.pets.model.types.exception;
using com.ea.pets.model.types;
using leash.core.subsystems;
using leash.game.puzzle;
using leash.game.state;
using UnityEngine;
using Random = UnityEngine.Random;

public partial class Puzzle : leash.core.behaviour.BaseBehaviour
{
    /// <summary>
    /// Only bird-distractor ice blocks score, with amounts taken from the level's ice-block
    /// settings. A destroyed distractor first gets the destroy reward, and the end reward then
    /// replaces it once isPostRound is set. Other block types and actions leave rPoints at 0.
    /// </summary>
    void OnIceBlockEvent(IceBlockEvent e)
    {
        int rPoints = 0;
        if (e.iceBlock.IceBlockType == PuzzleLevel.IceBlockData.eIceBlockTypes.BirdDistractor)
        {
            switch (e.action)
            {
                case IceBlockEvent.eActions.birdEnter:
                    rPoints = puzzleLevelData.PuzzleLevelGameRes.m_IceBlockSettings.m_BirdEnterReward;
                    break;
                case IceBlockEvent.eActions.birdWithPowerupEnter:
                    rPoints = puzzleLevelData.PuzzleLevelGameRes.m_IceBlockSettings.m_BirdWithPowerupEnterReward;
                    break;
                case IceBlockEvent.eActions.destroyed:
                    rPoints = puzzleLevelData.PuzzleLevelGameRes.m_IceBlockSettings.m_DistractorDestroyReward;
                    if (isPostRound)
                    {
                        rPoints = puzzleLevelData.PuzzleLevelGameRes.m_IceBlockSettings.m_DistractorEndReward;
                    }

                    break;
                default:
                    break;
            }
        }

        // A reward of 0 or less skips both the score change and the pop-up, so a setting of 0
        // silences that action entirely.
        if (rPoints > 0)
        {
            progressEvent.AdjustScore(rPoints);
            // The pop-up appears at the bird target of the block that raised the event.
            PlayScorePop(e.iceBlock.m_BirdTarget.position, rPoints);
        }
    }

    void OnMecanimStateEvent(MecanimTracker.MecanimStateEvent e)
    {
        MecanimTracker.StateEvents se = e.m_StateEvent;

        // Only the SquirrelJump state reveals the evil walls; every other mecanim state is
        // ignored.
        if (se == MecanimTracker.StateEvents.SquirrelJump)
        {
            RevealEvilWalls();
        }
    }

    void FinishRound()
    {
        // The round is finalized before the success/fail window is built.
        FinalizeRound();
        showSuccessFailWindow();
    }

    /// <summary>
    /// Keeps the highest fraction of on-board spots on fire seen so far; the stored value only ever
    /// rises. For example, 3 fires on 12 spots gives 0.25, which replaces a stored 0.2 but not a
    /// stored 0.3.
    /// </summary>
    void CalcBoardFirePct()
    {
        // A spot count of zero or less returns before the division, leaving the worst percentage
        // unchanged.
        if (m_nOnBoardSpotCount <= 0)
            return;

        // The float cast avoids integer division, which would turn 3/12 into 0.
        float fc = m_nCurrentBoardSpotFires / (float) m_nOnBoardSpotCount;
        if (fc > m_fWorstBoardFirePct)
            m_fWorstBoardFirePct = fc;
    }

    void OnModalDialogEvent(ModalDialogEvent e)
    {
        // Opening and closing a modal use the same m_ModalHold token, so the hold added on open is
        // the one released on close.
        if (e.modalEnabled)
        {
            HoldInput(m_ModalHold);
        }
        else
        {
            EnableInput(m_ModalHold);
        }
    }

    void OnInGameFeedbackEvent(leash.game.cascadefeedback.InGameFeedbackEvent e)
    {
        // Only bonus-moves feedback builds the board shimmer; other feedback types are ignored
        // here.
        if (e.FeedbackDisplayType == leash.game.cascadefeedback.InGameFeedbackEvent.FeedbackType.BonusMoves)
        {
            CreatePuzzleBoardShimmer();
        }
    }

    void OnPowerupPurchased(PowerupPurchaseResult e)
    {
        // A successful purchase selects the bought item's button and starts the same in-game
        // powerup flow as a button press. A failed purchase does nothing here.
        if (e.m_Success)
        {
            ZEventSystem.Raise(new PowerupButtonSelectedEvent(e.m_Item));
            StartCoroutine(crInGamePowerup(e.m_Item));
        }
    }

    void CreatePuzzleBoardShimmer()
    {
        Prefabber.Build(m_EndLevelShimmerFX, null);
    }

    void OnPuzzlePieceDestroyed(PuzzlePieceDestroyed e)
    {
        // Mirrors OnPuzzlePieceCreated: the piece leaves allPieces and whichever of matchingTypes
        // or multiMatchTypes its m_MatchingType put it in. Pieces of any other matching type are
        // tracked only in allPieces.
        allPieces.Remove(e.pp);
        movingPiecesBS.Remove(e.pp);
        switch (e.pp.m_MatchingType)
        {
            case PuzzlePiece.eMatchingTypes.matching:
                matchingTypes.Remove(e.pp);
                break;
            case PuzzlePiece.eMatchingTypes.multimatching:
                multiMatchTypes.Remove(e.pp);
                break;
        }
    }

    void OnPuzzlePieceCreated(PuzzlePieceCreated e)
    {
        allPieces.Add(e.pp);
        switch (e.pp.m_MatchingType)
        {
            case PuzzlePiece.eMatchingTypes.matching:
                matchingTypes.Add(e.pp);
                break;
            case PuzzlePiece.eMatchingTypes.multimatching:
                multiMatchTypes.Add(e.pp);
                break;
        }
    }

    void OnGameStateEndingEvent(leash.game.state.GameStateEndingEvent e)
    {
        // Teardown restores multitouch and clears the round-over, no-more-lives and score-pop UI
        // and the tracked objects. It then kills each board spot and deactivates the puzzle
        // object.
        InputTracker.Get.m_IgnoreMultitouch = false;

        if (m_UIRoundOver != null)
        {
            // If the popup manager has a popup showing, all of its popups are destroyed without
            // animation; otherwise the top popup on the global UI stack is popped.
            if (Singleton<leash.game.ui.UIPopupManager>.Instance.IsPopupShowing())
            {
                Singleton<leash.game.ui.UIPopupManager>.Instance.DestroyAllPopupsWithoutAnimation();
            }
            else
            {
                var uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<leash.game.ui.IUIGlobal>();
                uiGlobal.popPopup(false, true);
            }

            if (m_UIRoundOver != null)
            {
                ZDestroy.Destroy(m_UIRoundOver);
            }
        }

        if (m_UINoMoreLives != null)
        {
            ZDestroy.Destroy(m_UINoMoreLives);
            // Clearing the field lets later null checks treat the no-more-lives UI as gone.
            m_UINoMoreLives = null;
        }

        m_UIScorePopPool.DestroyAll(false);
        goTracker.Destroy();

        foreach (BoardSpot bs in board)
        {
            bs.Kill();
        }

        gameObject.SetActive(false);
    }

    void OnPuzzlePieceMotionEvent(PuzzlePieceMotionEvent e)
    {
        // movingPieces and movingPiecesBS are separate sets. The plain start and stop events touch
        // only the first, and the BS variants touch only the second.
        switch (e.type)
        {
            case PuzzlePieceMotionEvent.types.startMoving:
                movingPieces.Add(e.pp);
                break;
            case PuzzlePieceMotionEvent.types.stopMoving:
                movingPieces.Remove(e.pp);
                break;
            case PuzzlePieceMotionEvent.types.startMovingBS:
                movingPiecesBS.Add(e.pp);
                break;
            case PuzzlePieceMotionEvent.types.stopMovingBS:
                movingPiecesBS.Remove(e.pp);
                break;
        }
    }

    void OnAnimationConnectorEvent(AnimationConnectorEvent e)
    {
        switch (e.acEvent)
        {
            // On "Startup", path transforms named PuzzleCenter are bound to this puzzle's
            // transform and those named TopCenter to the environment's center anchor. Null
            // entries, other names and other events are skipped.
            case "Startup":
                foreach (Transform t in e.ac.m_Path)
                {
                    if (t == null)
                    {
                        continue;
                    }

                    switch (t.name)
                    {
                        case "PuzzleCenter":
                            e.ac.SetTarget(t, transform);
                            break;
                        case "TopCenter":
                            e.ac.SetTarget(t, ZEnvironment.get.m_CenterAnchor);
                            break;
                    }
                }

                break;
        }
    }

    void OnUIMessageEvent(UIMessageEvent e)
    {
        // Messages from a button carry its game object and button location; messages without a
        // button use ProcessMessage's defaults.
        if (e.buttonZ != null)
        {
            ProcessMessage(e.command, e.buttonZ.gameObject, e.buttonZ.m_ButtonLocation);
        }
        else
        {
            ProcessMessage(e.command);
        }
    }

    void OnUIPowerupButtonPressedEvent(UIPowerupButton.PressedEvent e)
    {
        StartCoroutine(crInGamePowerup(e.m_pButton.m_pInventory));
    }

    void OnStarterPackBoughtEvent(StarterPackBoughtEvent e)
    {
        // The identifier is stored so the purchase callback can look up the same product and
        // extend the game with it.
        m_sStarterPackProductIdentifier = e.m_sStarterPackProductIdentifier;
        leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.core.iap.IIAPManager>().PurchaseIAP(m_sStarterPackProductIdentifier, startPackPurchaseComplete);
    }

    void startPackPurchaseComplete(bool bSuccess, int nTotalPurchaseCents)
    {
        // On success the purchase is reported with its total cents, the offer popup is dismissed
        // and the game is extended. On failure the offer stays open.
        if (bSuccess)
        {
            var oIAPProduct = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.core.iap.IIAPManager>().GetIAPProduct(m_sStarterPackProductIdentifier);
            zFriendFlixUser.DoIAPPurchase(oIAPProduct, nTotalPurchaseCents, 0);
            dismissStarterPackOffer();
            extendGame(m_sStarterPackProductIdentifier);
        }
    }

    void dismissStarterPackOffer()
    {
        DismissPopup(m_UIStarterPackOffer);
        m_UIStarterPackOffer = null;
    }

    public void DoQuitConfirm()
    {
        var popup = Singleton<leash.game.ui.UIPopupManager>.Instance.CreateAndQueuePopup(leash.game.ui.UIDialogType.PauseQuitConfirm);
        UIQuitConfirmScreen qc = popup.GetComponent<UIQuitConfirmScreen>();
        // Setup runs only if the queued popup carries the quit-confirm component.
        if (qc != null)
        {
            qc.SetupQuitConfirm();
        }
    }

    public void DoQuitRetry()
    {
        // The current result is saved before the round is marked Quit/abandon, so the "cancel"
        // message or RestoreRoundResultToPreRetry can restore it.
        m_PreRetryRoundResult            = progressEvent.m_RoundResult;
        progressEvent.m_RoundResult      = PuzzleProgressEvent.RoundResult.Quit;
        progressEvent.m_GameResultPELBERIX = PuzzleProgressEvent.GameResultPELBERIX.abandon;
        // With forRestart true, crOutOfMovesQuit skips the out-of-moves popup steps and goes
        // straight to the fail window.
        StartCoroutine(crOutOfMovesQuit(true));
    }

    void showNextQuestNotificationReminder()
    {
        // Registers the reminder's cancel as the back-button action, so a back press closes the
        // reminder without accepting and returns to the map.
        m_sBackButtonFunction.Add("cancel_notifications_reminder");
        m_UINextQuestNotificationReminder = UIPrefabber.Build(m_UI.m_NextQuestNotificationReminderPrefab, null);
        var uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<leash.game.ui.IUIGlobal>();
        uiGlobal.pushPopup(m_UINextQuestNotificationReminder);
    }

    void closeNextQuestNotificationReminder(bool bAccepted)
    {
        // A null field makes repeat calls do nothing. The accept flag reaches the reminder's
        // OnClose before its object is destroyed.
        if (m_UINextQuestNotificationReminder != null)
        {
            UINotificationReminder notificationReminder = m_UINextQuestNotificationReminder.GetComponent<UINotificationReminder>();
            if (notificationReminder != null)
            {
                notificationReminder.OnClose(bAccepted);
            }
            ZDestroy.Destroy(m_UINextQuestNotificationReminder);
            m_UINextQuestNotificationReminder = null;
        }
    }

    void ShowAskFriendUnlockLevelSetPopup(string sButtonLocation = "")
    {
        // Opens a high-priority ask-for-lives dialog and sets up its invite widget for the viral
        // gate key request, if that component is present.
        GameObject popup = Singleton<leash.game.ui.UIPopupManager>.Instance.CreateHighPriorityPopup(leash.game.ui.UIDialogType.AskForLives);
        if (popup != null)
        {
            UIInviteFriends  targetWidget     = popup.GetComponent<UIInviteFriends>();
            if (targetWidget != null)
            {
                targetWidget.Setup(UIInviteFriends.MessageType.RequestViralGateKey);
            }
        }
    }
    void TryQuest()
    {
        DismissPopup(m_UIRoundOver);
        FinalizeRound();

        // Queues the level after the selected one, for example overall index 41 after 40, with a
        // fade. Returning to the map then lets the flow manager pick it up.
        var levelIndex = SubsystemContainerSingleton<GameSystems>.Get<leash.game.IGameManager>().SelectedLevelRuntime.OverallLevelIndex + 1;
        var fade = true;
        var ppfm = SubsystemContainerSingleton<GameSystems>.Get<leash.game.puzzleflow.IPuzzleFlowManager>();
        ppfm.SetQueuedPuzzle(levelIndex, fade, -1);
        returnToMap();
    }

    void TryShowOutOfLivesAd()
    {
        return;
    }

    public void Pause()
    {
        var uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<leash.game.ui.IUIGlobal>();
        // Pause is refused while the pause menu is disabled, while a modal dialog is active or in
        // demo mode.
        if (m_DisablePauseMenu || uiGlobal.isModalDialogActive() || TestSetup.Get.m_DemoMode)
            return;
        StartCoroutine(PauseGame());
    }

    void ProcessMessage(string m, GameObject go = null, string sButtonLocation = "")
    {
        var uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<leash.game.ui.IUIGlobal>();
        var gameMgr = SubsystemContainerSingleton<GameSystems>.Get<leash.game.IGameManager>();
        // Unknown message strings match no case and are ignored.
        switch (m)
        {
            case "backbutton":
                // The back button re-enters ProcessMessage with the newest registered back action;
                // the entry is read here, not removed.
                ProcessMessage(AIUtils.Last(m_sBackButtonFunction));
                break;
            case "pause resume":
                m_bResume = true;
                break;
            case "pause time":
                PauseTime();
                break;
            case "unpause time":
                UnPauseTime();
                break;
            case "quit retry":
                break;
            case "play":
                // On a retry, "play" only pops the current popup; otherwise it moves into the
                // puzzle state.
                if (isRetry)
                {
                    uiGlobal.popPopup(true, true);
                }
                else
                {
                    StartCoroutine(crPostSelect(eStates.puzzle));
                }

                break;
            case "cancelbuycoinproduct":
                dismissPowerupBasket(false);
                break;
            case "cancel lives":
                uiGlobal.popPopup(true, true);
                // The field is cleared once its popup is popped. If lives remain, one more popup
                // is popped and the puzzle retries.
                m_UINoMoreLives = null;

                var oPlayerLives = SubsystemContainerSingleton<GameSystems>.Get<leash.game.progress.IPlayerLives>();
                if (!oPlayerLives.outOfLives)
                {
                    uiGlobal.popPopup(false, true);
                    PuzzleRetry();
                }
                else
                {
                    if (m_UIPowerupBasket != null)
                    {
                        // With lives gone, an open powerup basket is dismissed with a return to
                        // the map.
                        dismissPowerupBasket(true);
                    }

                    TryShowOutOfLivesAd();
                }

                break;
            case "cancel cross promotion app popup":
                uiGlobal.popPopup(false, true);
                ZDestroy.Destroy(m_YummyGummyPopupInstance);
                m_YummyGummyPopupInstance = null;
                TryShowOutOfLivesAd();
                break;
            case "Quest Next":
                returnToMap();
                break;
            case "cancel":
                // A Quit result here comes from DoQuitRetry, so cancelling resumes play, restores
                // the saved result and removes the round-over modal. Any other result finalizes
                // the round and leaves for the map.
                if (progressEvent.m_RoundResult == PuzzleProgressEvent.RoundResult.Quit)
                {
                    m_bResume = true;
                    progressEvent.m_RoundResult = m_PreRetryRoundResult;
                    uiGlobal.removeModalDialog(m_UIRoundOver, true);
                }
                else
                {
                    FinalizeRound();
                    PostGame(Puzzle.PostGameAction.ReturnToMap);
                }
                break;
            case "cancel_notifications_reminder":
                closeNextQuestNotificationReminder(false);
                PostGame(Puzzle.PostGameAction.ReturnToMap);
                break;
            case "accept_notifications_reminder":
                closeNextQuestNotificationReminder(true);
                PostGame(Puzzle.PostGameAction.ReturnToMap);
                break;
            case "next":
                PostGame(Puzzle.PostGameAction.ReturnToMap);
                break;
            case "OutOfMovesQuit":
                // Check for duplicate messages.
                if (m_UIRoundOver != null)
                {
                    // The round is recorded as a loss before the coroutine runs. With forRestart
                    // false, it plays the quit choice on the round-over UI.
                    progressEvent.m_RoundResult = PuzzleProgressEvent.RoundResult.Loss;
                    progressEvent.m_GameResultPELBERIX = PuzzleProgressEvent.GameResultPELBERIX.fail;
                    StartCoroutine(crOutOfMovesQuit(false));
                }
                break;
            case "UseHammer":
                // Clears the no-possible-fail state and resumes the round, then starts the powerup
                // flow for the "#Powerup_Friend_Title" inventory item.
                progressEvent.NoPossibleFailReset();
                ResumeRound();
                StartCoroutine(crInGamePowerup(gameMgr.powerupInventory.getInv("#Powerup_Friend_Title")));
                break;
            case "powerup cancel":
                if (!activeFTUE)
                {
                    // The retract flag is polled by UsePowerupFlow while it waits for a target;
                    // during an FTUE the cancel is ignored.
                    m_RetractPowerupInProgress = true;
                }
                break;
            case "askfriendsunlocklevelset":
                ShowAskFriendUnlockLevelSetPopup(sButtonLocation);
                break;
            case "tryQuest":
                TryQuest();
                break;
            case "dismissFTUEPopup":
                DismissPopup(m_ftuePopupInstance);
                SubsystemContainerSingleton<GameSystems>.Get<Assets.Pets.Scripts.IAudioManager>().PlaySFX("ui_button_close");
                break;
        }
    }

    public void PuzzleRetry()
    {
        // Audio is stopped and the round finalized before either branch.
        SubsystemContainerSingleton<GameSystems>.Get<Assets.Pets.Scripts.IAudioManager>().StopAllAndDestroy();
        FinalizeRound();

        var oPlayerLives = SubsystemContainerSingleton<GameSystems>.Get<leash.game.progress.IPlayerLives>();
        if (oPlayerLives.outOfLives)
        {
            var uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<leash.game.ui.IUIGlobal>();
            // With no lives left, the map is told to open the next-round screen on return.
            uiGlobal.PostRoundMapBehavior = SagaMap.PostRoundMapBehavior.OpenNextRoundScreen;

            returnToMap();
        }
        else
        {
            // isRetry makes a later "play" message only pop a popup. m_UIRoundOver is cleared
            // before the puzzle state restarts.
            isRetry = true;
            m_UIRoundOver = null;
            StartCoroutine(crPostSelect(eStates.puzzle));
        }
    }

    public void PuzzleQuit()
    {
        // Failed throne-level handling runs before the round is marked Quit/abandon and reported
        // to the progress event.
        HandleFailedOrangeThroneLevelIfNeeded();

        progressEvent.m_RoundResult = PuzzleProgressEvent.RoundResult.Quit;
        progressEvent.m_GameResultPELBERIX = PuzzleProgressEvent.GameResultPELBERIX.abandon;
        progressEvent.quit();
        FinalizeRound();
        returnToMap();
    }

    public void RestoreRoundResultToPreRetry()
    {
        progressEvent.m_RoundResult = m_PreRetryRoundResult;
    }

    public void PostGame(PostGameAction action)
    {
        // SelectPlay is raised for every action; only ReturnToMap does anything further.
        ZEventSystem.Raise(new SelectPlay());
        switch (action)
        {
            case PostGameAction.ReturnToMap:
                returnToMap();
                break;
        }
    }

    private void OnUITimelockUnlockPurchasedEvent(UITimelockUnlockPurchasedEvent e)
    {
        // A timelock unlock purchase is handled exactly like a "cancel" message.
        ProcessMessage("cancel");
    }

    public void OnNoMoreLivesPopupNewOnCancelClicked()
    {
        ProcessMessage("cancel lives");
    }

    IEnumerator crOutOfMovesQuit(bool forRestart)
    {
        var uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<leash.game.ui.IUIGlobal>();
        if (!forRestart)
        {
            // Reached with forRestart false only from "OutOfMovesQuit", which has checked
            // m_UIRoundOver for null. The choice animation gets ms_fOutOfMovesChoiceWaitTime
            // before the popups close.
            UIOutOfMoves pOutOfMoves = m_UIRoundOver.GetComponent<UIOutOfMoves>();
            if (pOutOfMoves != null)
            {
                pOutOfMoves.DoQuitChoice();
            }

            yield return new WaitForSeconds(ms_fOutOfMovesChoiceWaitTime);
            uiGlobal.popPopup(true, true);
            DismissPopup(m_UIRoundOver);
        }

        // The two flags passed are always opposites: the second is !forRestart, the third is
        // forRestart.
        StartCoroutine(handleFailWindow(0.5f, !forRestart, forRestart));
    }

    void PurchaseExtendedMovesCallback(CPurchaseResult oPurchaseResult)
    {
        // On success the purchase and its cents are recorded at once, and the powerups and extra
        // moves are granted after a delay. Any other result goes to the failure handler.
        if (oPurchaseResult.m_oPurchaseResult == CoinPurchaseProducts.PurchaseResult.Success)
        {
            onExtendGamePurchaseComplete(oPurchaseResult.PurchaseId);
            progressEvent.AddPurchaseCents(oPurchaseResult.m_nTotalPurchaseCents);
            
            StartCoroutine(CompleteExtendedMovesPurchase(oPurchaseResult.PurchaseId));
        }
        else
        {
            HandleFailedExtendGamePurchase();
        }
    }

    IEnumerator CompleteExtendedMovesPurchase(string purchaseId)
    {
        // The delay matches the out-of-moves choice wait time before the product's powerups are
        // granted.
        yield return new WaitForSeconds(ms_fOutOfMovesChoiceWaitTime);

        CoinPurchaseProduct oProduct = CoinPurchaseProducts.instance.getProduct(purchaseId);
        grantImpulsePowerUps(oProduct);

        extendGame(purchaseId);

        // Adds 1 to the stored ImpulsePurchaseCount user key after the game is extended.
        ZUserKeys.AddInt("ImpulsePurchaseCount", 1);
    }

    void destroyPowerupBasketOffer()
    {
        // Does nothing without a basket. The UI pop is skipped if no UI subsystem is found, but
        // the basket is still destroyed and its field cleared.
        if (m_UIPowerupBasket != null)
        {
            var uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<leash.game.ui.IUIGlobal>();
            if (uiGlobal != null)
            {
                uiGlobal.popPopup(true, true);
            }
            ZDestroy.Destroy(m_UIPowerupBasket);
            m_UIPowerupBasket = null;
        }
    }

    void dismissPowerupBasket(bool bReturnToMap)
    {
        // Out of lives and staying: the out-of-lives popup is pushed and the basket is left in
        // place. Returning to the map: the basket is torn down and play leaves. Otherwise the
        // basket is dismissed with animation and the fail window follows after 0.2 seconds.
        if (SubsystemContainerSingleton<GameSystems>.Get<leash.game.progress.IPlayerLives>().outOfLives && !bReturnToMap)
        {
            // Hand off control to the dialog when we present a new popup.
            m_UINoMoreLives = UIPrefabber.Build(m_UI.m_OutOfLives, null);
            var uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<leash.game.ui.IUIGlobal>();
            uiGlobal.pushPopup(m_UINoMoreLives, true);
        }
        else if (bReturnToMap)
        {
            var uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<leash.game.ui.IUIGlobal>();
            uiGlobal.popPopup(true, true);

            destroyPowerupBasketOffer();
            returnToMap();
        }
        else
        {
            var uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<leash.game.ui.IUIGlobal>();
            uiGlobal.popPopup(true, true);

            DismissPopup(m_UIPowerupBasket);
            m_UIPowerupBasket = null;
            StartCoroutine(handleFailWindow(0.2f, false, false));
        }
    }

    public void BuyExtendedMoves(string sID)
    {
        CoinPurchaseProduct extendedMovesProduct  = CoinPurchaseProducts.instance.getProduct(sID);

        // An unknown product id returns without any purchase attempt or callback.
        if (extendedMovesProduct == null)
        {
            return;
        }

        CoinPurchaseProducts.instance.tryPurchaseProduct(sID, PurchaseExtendedMovesCallback);
    }

    public void returnToMap()
    {
        var gameMgr = SubsystemContainerSingleton<GameSystems>.Get<leash.game.IGameManager>();
        // The next state comes from CalcPostPuzzleState, so it is not fixed to the map.
        var nextState = gameMgr.CalcPostPuzzleState();
        StartCoroutine(crPostSelect(nextState));
    }

    public void TryToCancelPowerup()
    {
        // Same effect as the "powerup cancel" message.
        if (!activeFTUE)
        {
            m_RetractPowerupInProgress = true;
        }
    }

    void DismissPopup(GameObject popup, bool bImmediate = false)
    {
        // A null popup does nothing. With an animator, and unless bImmediate is set, the popup
        // animates out and is destroyed 0.4 seconds later with the real-time delay flag. Otherwise
        // it is destroyed at once.
        if (popup == null)
        {
            return;
        }

        UIPopupAnimator popUpPopupAnimator = popup.GetComponent<UIPopupAnimator>();
        if (popUpPopupAnimator != null && !bImmediate)
        {
            popUpPopupAnimator.Dismiss(true, true);
            ZDestroy.Destroy(popup, 0.4f, ZDestroy.Flags.RealTimeDelay);
        }
        else
        {
            ZDestroy.Destroy(popup);
        }
    }

    IEnumerator crInGamePowerup(PowerupInventoryItem inv)
    {
        // The request is rejected when the round is over, a selection is in progress, input is
        // held, the item is locked, or the active FTUE step disallows this powerup. A cancel event
        // lets the button reset.
        bool ignoreRequest = roundOver || !selectedList.empty || m_HoldInput.isHeld || !inv.unlocked || (activeFTUE && !ActiveFTUEStepCanPowerupSelect(inv.getID));
        if (ignoreRequest)
        {
            ZEventSystem.Raise(new CancelPowerupEvent());
            yield break;
        }

        m_PowerupInProgress       = true;
        // Resetting the retract flag keeps a stale cancel from ending the new flow at once.
        m_RetractPowerupInProgress = false;

        ZEventSystem.Raise(new PowerupButtonSelectedEvent(inv));
        // Hold input
        Guid ph = HoldInput();

        timerEvent.Pause();

        if (inv.canBuy || !inv.unlocked)
        {
            ShowBuyPowerupUI(inv, ph);
        }
        else if (inv.canUse)
        {
            StartCoroutine(UsePowerupFlow(inv, ph));
        }
        else
        {
            FinishPowerupFlow(ph);
        }
    }

    void FinishPowerupFlow(Guid ph)
    {
        // Undoes the setup from crInGamePowerup: clears the in-progress flag, resumes the timer
        // and releases the hold ph.
        m_PowerupInProgress = false;
        timerEvent.PauseResume();
        m_HoldInput.RemoveHold(ph);
    }

    void ShowBuyPowerupUI(PowerupInventoryItem inv, Guid ph)
    {
        AnalyticsService.LogEvent_StoreVisit("Puzzle", "Powerup - " + inv.getID);

        var popup = Singleton<leash.game.ui.UIPopupManager>.Instance.CreateAndQueuePopup(leash.game.ui.UIDialogType.PowerupConfirm);
        var confirmDialog = popup.GetComponent<leash.game.ui.powerup.UIPowerupConfirmDialog>();
        Log.Assert(confirmDialog != null, "ShowBuyPowerupUI", "Popup doesn't have a UIPowerupConfirmDialog component!");
        // The dialog callback always finishes the flow. It also raises a cancel when there is no
        // result or the result is unsuccessful.
        confirmDialog.DialogFinished += (result, inventory) =>
                                        {
                                            FinishPowerupFlow(ph);
                                            if (result == null || !result.m_Success)
                                            {
                                                ZEventSystem.Raise(new CancelPowerupEvent());
                                            }
                                        };
        confirmDialog.Setup(inv);
    }

    IEnumerator UsePowerupFlow(PowerupInventoryItem inv, Guid ph)
    {
        var bPopBack = false;
        // The back-button cancel is registered outside an FTUE or during the hint FTUE step.
        // bPopBack tells FinishInGamePowerup whether that entry was added.
        var bFailedInputFTUE = activeFTUE && activeFTUEStep.m_Step == PuzzleFTUESteps.eSteps.hintFTUE;

        if (bFailedInputFTUE || !activeFTUE)
        {
            m_sBackButtonFunction.Add("powerup cancel");
            bPopBack = true;
        }

        // Targeting waits until no pieces are moving and no move is finishing.
        while (anyMoving || m_bFinishingMove)
        {
            yield return null;
        }

        m_pSelectPresentation = new PowerupPresentation(inv, false, ZEnvironment.get.m_CenterAnchor);

        if (activeFTUE && !bFailedInputFTUE)
        {
            // During a non-hint FTUE step the cancel button is disabled.
            m_pSelectPresentation.CancelButtonEnable(false, false);
        }

        // Input is released so the player can touch a spot. bsLastTouched is reset so an earlier
        // touch is not taken as the target.
        m_HoldInput.RemoveHold(ph);

        // Select powerup targets
        HintReset();
        EnableHintStart(false);
        bsLastTouched = null;
        while (true)
        {
            while (bsLastTouched == null)
            {
                // While waiting for a touch, a retract request cancels the powerup, finishes with
                // the same hold token and stops the coroutine.
                if (m_RetractPowerupInProgress)
                {
                    CancelPowerupInProgess();
                    FinishInGamePowerup(ph, bPopBack);
                    ZEventSystem.Raise(new CancelPowerupEvent());
                    yield break;
                }
                yield return null;
            }

            bool canUsePowerup = true;

            if (m_pFTUEUsePowerupBoardSpot != null)
            {
                // When an FTUE spot is set, only that exact spot is accepted.
                canUsePowerup = bsLastTouched == m_pFTUEUsePowerupBoardSpot;
            }
            else
            {
                // A target needs a blocker, jelly, an ice block, or a piece that is not a dropper.
                // It must also be neither scroll-clipped nor off the board.
                bool validPowerupTarget = bsLastTouched.hasBlocker || bsLastTouched.hasJelly || bsLastTouched.isInIceBlock || (bsLastTouched.puzzlePiece != null && !bsLastTouched.puzzlePiece.IsDropper);
                bool isValidBoardSpot   = !bsLastTouched.isScrollClipped && !bsLastTouched.offBoard;

                canUsePowerup = isValidBoardSpot && validPowerupTarget;
            }

            if (canUsePowerup)
            {
                break;
            }

            // An invalid touch clears the selection and the flow waits for another.
            selectedList.Clear();
            bsLastTouched = null;
        }

        m_pSelectPresentation.CancelButtonEnable(false, true);
        // Input is held again under the same token while the powerup executes.
        HoldInput(ph);
        selectedList.Clear();
        ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.PowerupHammerCancelSelect));
        ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.PowerupHammerSmash));

        // Update the achievement progress for powerup usage.
        AchievementTracker.Instance.UpdateAchievementProgressInPuzzle(AchievementInfo.AchievementType.PowerupsUsed, 1);

        // Execute in puzzle powerup
        UsePowerup(inv);
        ZEventSystem.Raise(new CancelPowerupEvent());

        // A cameo may play at the touched spot; its trigger is awaited before the powerup's sticky
        // effect starts.
        CameoController.PlayCharacterCameoForPowerup(inv.getPowerup.m_GiftType, bsLastTouched.coordinates);
        if (CameoController.IsPlayingCameo) 
        { 
            yield return StartCoroutine(CameoController.crWaitForCharacterCameoTrigger()); 
        }

        // The listed ids run crIGPSticky with their level modifier; any other id skips this step.
        switch (inv.getID)
        {
            case "#Powerup_Double_Spatula":
                yield return StartCoroutine(crIGPSticky(puzzleLevelData.PuzzleLevelGameRes.m_DoubleSpatulaMod));
                break;
            case "#Powerup_Friend_Title":
                yield return StartCoroutine(crIGPSticky(puzzleLevelData.PuzzleLevelGameRes.m_FriendHammerMod));
                break;
            case "#Powerup_SmallMallet_Title":
                yield return StartCoroutine(crIGPSticky(puzzleLevelData.PuzzleLevelGameRes.m_SmallMalletMod));
                break;
            case "#Powerup_Row_Column_Clear":
                yield return StartCoroutine(crIGPSticky(puzzleLevelData.PuzzleLevelGameRes.m_RowColumnMod));
                break;
        }

        if (CameoController.IsPlayingCameo) { yield return StartCoroutine(CameoController.crWaitForCharacterCameoComplete()); }

        // The failed-input count is reset before the flow finishes and the hold is handed to
        // FinishInGamePowerup.
        m_nFailedInputCount = 0;
        FinishInGamePowerup(ph, bPopBack);
    }
}
