/*
 * Drives the dialog shown before a level and after a win or loss, as chosen by the inherited mode.
 * Start picks the banner ad slot, sets the character art and may start the pregame powerup
 * tutorial. It then either fills the Orange Throne progress nodes or runs crStarPres, which lights
 * earned stars and tallies the score through crRunScore. The tutorial moves from ClickPowerup to
 * ClickPlay when a powerup is picked, and PlayGame ends it; while it runs, play, close and cancel
 * are held back. Buttons pass results on as "play" or "next" UIMessageEvents, or through the
 * Puzzle round calls in CloseWindow and Retry.
 */
#define ENABLE_LOG_ERROR

using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using leash.core.localization.ui;
using leash.core.logging;
using leash.game.progress;
using leash.game.ui;
using leash.core.subsystems;
using leash.core.assets;
using leash.game.state;
using leash.game;
using leash.core.time;
using Assets.Pets.Scripts;

public class UIPrePostGame : UIPrePostFailCommon
{
    /// <summary>
    /// crStarPres indexes these lists by star number, so each needs at least as many entries as the
    /// stars shown.
    /// </summary>
    public List<GameObject> m_StarsOff;
    public List<GameObject> m_StarsOn;
    public Image[] m_ObjectiveIcons;
    public Image m_CharacterImage;
    public GameObject m_PreGameFtuePrefab;
    public GameObject m_PlayArrow;
    public GameObject m_OrangeThroneBar;
    public GameObject m_SnowballDefeatedText;
    public UIOrangeThronePregameProgress[] m_OrangeThroneProgressNodes;
    public GameObject m_ExtraMovesIcon;
    public GameObject m_CarrotsIcon;
    public GameObject m_StarsBar;
    public GameObject m_ScoreTarget;
    public TMPro_LocalizedLabel m_MovesCounterText;
    public TMPro_LocalizedLabel m_CarrotCounterText;
    public GameObject m_RetryButton;
    public GameObject m_CarrotDisplay;
    public GameObject m_HardLevelObject;
    /// <summary>
    /// Written instead of the running tally while m_bForceFinalScore is set. It is filled from the
    /// round's score on success.
    /// </summary>
    private int m_nFinalScore;
    private bool m_bForceFinalScore;
    private GameObject m_PreGameFtueInstance;
    /// <summary>
    /// None outside the tutorial. ClickPowerup while the pregame powerup dialog waits for a pick.
    /// ClickPlay while the play arrow waits for PlayGame.
    /// </summary>
    private FTUESteps m_CurrentFTUEStep;
    private ZEventBank m_EventBank;
    /// <summary>
    /// Set by CancelDialog so that CloseWindow sends the map to FocusOnNode instead of
    /// OpenNextRoundScreen.
    /// </summary>
    private bool m_CanceledPopup = false;
    private bool m_HardLevel;
    /// <summary>
    /// Mirrors the latest SendGiftEvent. While it is true, PlayGame and Next do nothing.
    /// </summary>
    private bool isGifiting;
    public int IncrementScoreBy = 100;
    private enum FTUESteps
    {
        None,
        ClickPowerup,
        ClickPlay,
    }

    protected void OnEnable ()
    {
        // All three listeners live in one bank and are removed together in OnDisable, so events
        // reach this dialog only while it is enabled.
        m_EventBank = new ZEventBank(ZEventBank.Listener<UIPreGamePowerupSelected>(new ZEventSystem.EventDelegate<UIPreGamePowerupSelected>(OnPowerupSelected)), ZEventBank.Listener<UIPowerupUnlockPresentationEvent>(new ZEventSystem.EventDelegate<UIPowerupUnlockPresentationEvent>(OnUIPowerupUnlockPresentationEvent)), ZEventBank.Listener<SendGiftEvent>(new ZEventSystem.EventDelegate<SendGiftEvent>(OnSendGiftEvent)));
    }

    protected override void OnDisable ()
    {
        base.OnDisable ();
        m_EventBank.RemoveAll();
    }

    private void OnUIPowerupUnlockPresentationEvent(UIPowerupUnlockPresentationEvent e)
    {
        IUIGlobal ui = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();

        switch (e.type)
        {
            case UIPowerupUnlockPresentationEvent.types.Start:
            {
                // Forcing tutorial mode during the unlock presentation makes PlayGame and
                // CancelDialog hold back until End arrives.
                ui.forceInFTUE(true);
            }
            break;

            case UIPowerupUnlockPresentationEvent.types.End:
            {
                ui.forceInFTUE(false);
            }
            break;
        }
    }

    private void OnPowerupSelected(UIPreGamePowerupSelected e)
    {
        // Picking a powerup advances the tutorial only from its first step; in any other step the
        // event is ignored.
        if (m_CurrentFTUEStep == FTUESteps.ClickPowerup)
        {
            EnterClickPlayFtueState();
        }
    }

    private void OnSendGiftEvent(SendGiftEvent e)
    {
        isGifiting = e.isGifting;
    }

    private void EnterClickPlayFtueState()
    {
        if (m_PreGameFtueInstance != null)
        {
            ZDestroy.Destroy(m_PreGameFtueInstance);
        }

        m_CurrentFTUEStep = FTUESteps.ClickPlay;
        UIGlobal.setActiveSafe(m_PlayArrow, true);
    }

    protected override void Awake()
    {
        base.Awake();

        // Score and stars start at zero and unlit; crStarPres turns the stars on later.
        if (m_scoreText != null)
            m_scoreText.text = "0";

        foreach (GameObject obj in m_StarsOff)
            obj.SetActive(true);

        foreach (GameObject obj in m_StarsOn)
            obj.SetActive(false);

        UIGlobal.setActiveSafe(m_PlayArrow, false);
    }

    private void Start()
    {
        IGameManager game = SubsystemContainerSingleton<GameSystems>.Get<IGameManager>();
        BannerAdLocation adLocation = BannerAdLocation.ROUND_START_DIALOG;

        if (mode == eMode.fail || mode == eMode.success)
        {
            adLocation = BannerAdLocation.ROUND_END_DIALOG;
        }

        zAdManager.instance.ShowBannerAd(adLocation);

        m_CharacterImage.sprite = game.SelectedLevelRuntime.SceneResources.m_CharacterSprite;
        m_CharacterImage.material = game.SelectedLevelRuntime.SceneResources.m_CharacterSpriteMaterial;

        int nOverallLevelIndex = game.SelectedLevelRuntime.OverallLevelIndex;

        IUIGlobal ui = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
        // If the UI is already in tutorial mode, the dialog skips straight to the ClickPlay step
        // and shows the play arrow.
        if (ui.isInFTUE())
        {
            EnterClickPlayFtueState();
        }
        else
        {
            int lastPowerupFTUELevelSeen = zCurrentUser.instance.getInt("LastLevelPreGamePowerupFTUESeen", -1, UserDataStore.LocalAndServer);
            // The powerup tutorial is considered only when all of these hold: the mode is pregame,
            // the stored index of the last level where it was seen is below this level's index,
            // the game is not simulating, and SkipTutorial is not set. The stored index defaults
            // to -1, so index 0 qualifies the first time.
            if (mode == eMode.pregame && lastPowerupFTUELevelSeen < nOverallLevelIndex && !TestSetup.IsSimulating && !Singleton<leash.core.config.ConfigManager>.Instance.HasFlag(leash.core.debug.DebugFlags.SkipTutorial))
            {
                foreach (PowerupInventoryItem powerup in game.powerupInventory.getInvList(true))
                {
                    // m_PreGameUnlockLevel is compared with the level index plus one, so at index
                    // 4 a powerup with unlock level 5 matches. The break means only the first
                    // matching powerup that has tutorial text gets a dialog.
                    if (powerup.getPowerup.m_PreGameUnlockLevel == game.SelectedLevelRuntime.OverallLevelIndex + 1 && !string.IsNullOrEmpty(powerup.getPowerup.m_PresSelectFTUEText))
                    {
                        // Built without a parent, so the dialog goes under the UI root rather than
                        // under this dialog. OnDestroy and EnterClickPlayFtueState destroy it by
                        // hand.
                        m_PreGameFtueInstance = UIPrefabber.Build(m_PreGameFtuePrefab);
                        UISimpleDialog ftueDialog = m_PreGameFtueInstance.GetComponent<UISimpleDialog>();
                        ftueDialog.Init(null, powerup.getPowerup.m_PresSelectFTUEText);

                        m_CurrentFTUEStep = FTUESteps.ClickPowerup;
                        SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>().forceInFTUE(true);
                        SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>().SetPregamePowerupFTUE(true);
                        break;
                    }
                }
            }
        }

        m_HardLevel = game.SelectedLevelRuntime.Tuning.IsHardLevel;

        if (m_HardLevel && m_HardLevelObject != null)
        {
            m_HardLevelObject.SetActive(true);
        }

        // Orange Throne levels show the chapter progress bar in place of stars and score. Retry,
        // the stars bar and the score target are hidden, and the carrot display is shown only on
        // the last event level of a chapter.
        if (game.gameState == eStates.OrangeThroneMap || game.SelectedLevelRuntime.IsOrangeThroneEventLevel)
        {
            m_OrangeThroneBar.SetActive(true);

            if(game.SelectedLevelRuntime.IsLastLevelInChapter && mode == eMode.success)
            {
                m_SnowballDefeatedText.SetActive(true);
            }

            if(m_RetryButton != null)
            {
                m_RetryButton.SetActive(false);
            }
            
            if(m_CarrotDisplay != null)
            {
                m_CarrotDisplay.SetActive(game.SelectedLevelRuntime.IsOrangeThroneEventLevel && game.SelectedLevelRuntime.IsLastLevelInChapter);
            }

            if(m_StarsBar != null)
            {
                m_StarsBar.SetActive(false);
            }

            if(m_ScoreTarget != null)
            {
                m_ScoreTarget.SetActive(false);
            }

            bool isFinalLevelOfChapter = false;
            // Each node is labelled i + 1, and the last node shows the snowball icon. Example with
            // five nodes, level index 2, in fail mode: nodes 0 and 1 become PastLevel, node 2
            // becomes Failed, and nodes 3 and 4 keep their state.
            for (int i = 0; i < m_OrangeThroneProgressNodes.Length; ++i)
            {
                isFinalLevelOfChapter = (i == (m_OrangeThroneProgressNodes.Length - 1));
                m_OrangeThroneProgressNodes[i].ShowSnowballIcon(isFinalLevelOfChapter);

                if (nOverallLevelIndex == i)
                {
                    UIOrangeThronePregameProgress.ProgressState currState = UIOrangeThronePregameProgress.ProgressState.Current;
                    switch(mode)
                    {
                        case eMode.pregame:
                            break;
                        case eMode.success:
                            currState = UIOrangeThronePregameProgress.ProgressState.Completed;
                            // Winning the final level hides the snowball icon on its node, to
                            // match the defeated text turned on above.
                            if (isFinalLevelOfChapter)
                            {
                                m_OrangeThroneProgressNodes[i].ShowSnowballIcon(false);
                            }
                            break;
                        case eMode.fail:
                            currState = UIOrangeThronePregameProgress.ProgressState.Failed;
                            break;
                    }
                    m_OrangeThroneProgressNodes[i].SetState(currState);
                }
                else if (nOverallLevelIndex > i)
                {
                    m_OrangeThroneProgressNodes[i].SetState(UIOrangeThronePregameProgress.ProgressState.PastLevel);
                }
                m_OrangeThroneProgressNodes[i].SetLevel(i + 1);
            }

            // Called here directly because this branch skips crStarPres, which calls it in the
            // other branch.
            SetupObjectiveIcons();
        }
        else
        {
            if (m_OrangeThroneBar != null)
            {
                m_OrangeThroneBar.SetActive(false);
            }

            if (m_StarsBar != null)
            {
                m_StarsBar.SetActive(true);
            }

            StartCoroutine(crStarPres());
        }
    }

    private void OnDestroy()
    {
        // The tutorial dialog sits outside this hierarchy, so it has to be destroyed here or it
        // would outlive the dialog.
        if (m_PreGameFtueInstance != null)
        {
            ZDestroy.Destroy(m_PreGameFtueInstance);
        }

        zAdManager.instance.HideBannerAd();
    }

    IEnumerator crStarPres()
    {
        IGameManager game = SubsystemContainerSingleton<GameSystems>.Get<IGameManager>();

        LevelRuntime sel = game.SelectedLevelRuntime;

        int nStars;
        // Pregame shows the stars already stored for the level; after a round it shows the stars
        // just earned.
        if (mode == eMode.pregame) // pregame
            nStars = sel.Stars;
        else
            nStars = (int)Puzzle.@get.progressEvent.starLevel;

        int nScore = 0;

        // Only a win tallies a score. After a loss nScore stays 0 and the stars light without
        // counting.
        if (mode == eMode.success)
        {
            nScore = Puzzle.@get.progressEvent.score;
            m_nFinalScore = nScore;
        }

        int nPrevScore = 0;

        for (int i=0;i<nStars;++i)
        {
            // On success, each star waits for a one-second count from the previous threshold up to
            // that star's value in StarScores, leaving the tally sound running between stars.
            // Example with thresholds 1000, 2500 and 4000, two stars and a score of 3100: counts
            // run 0 to 1000, 1000 to 2500, then the final count 2500 to 3100.
            if (mode == eMode.success)
            {
                List<int> scores = sel.Metadata.StarScores;
                yield return StartCoroutine(crRunScore(nPrevScore, scores[i], 1f, false));
                nPrevScore = scores[i];
                ZEventSystem.Raise(new UIPostGameStarEvent(UIPostGameStarEvent.state.PostGameCreate, i));
            }
            m_StarsOff[i].SetActive(false);
            m_StarsOn[i].SetActive(true);
        }

        if (nStars > 0 && mode == eMode.pregame)
        {
            SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("sfx_star_start", SFXFlags.None);
        }

        SetupObjectiveIcons();

        if (mode != eMode.pregame)
        {
            // The last count is started without waiting for it. Pregame has nothing to count and
            // just waits one frame.
            StartCoroutine(crRunScore(nPrevScore, nScore, 1f));
        }
        else
        {
            yield return null;
        }

        ZEventSystem.Raise(new UIPostGameStarEvent(UIPostGameStarEvent.state.PostGameStop, 0));
    }

    private void SetupObjectiveIcons()
    {
        IGameManager game = SubsystemContainerSingleton<GameSystems>.Get<IGameManager>();

        // Only pregame fills the icons. Leaf objectives are taken from the level's objective tree
        // and matched to icons in order.
        if (mode == eMode.pregame && game != null && m_ObjectiveIcons != null)
        {
            List<Objective> leafObjectives = new List<Objective>();
            ObjectiveTree tree = new ObjectiveTree(game.SelectedLevelRuntime.LoadLevel().m_Objectives);
            tree.PopulateLeafObjectives(ref leafObjectives);

            int iObjective = 0;
            for (; iObjective < leafObjectives.Count && iObjective < m_ObjectiveIcons.Length; ++iObjective)
            {
                m_ObjectiveIcons[iObjective].gameObject.SetActive(true);
                m_ObjectiveIcons[iObjective].sprite = leafObjectives[iObjective].HUDSprite;
                m_ObjectiveIcons[iObjective].material = leafObjectives[iObjective].HUDMaterial;
            }

            // Icons past the leaf count are hidden. Example: two leaves and three icons show icons
            // 0 and 1 and hide icon 2; four leaves and three icons leave the fourth leaf out.
            for (; iObjective < m_ObjectiveIcons.Length; ++iObjective)
            {
                m_ObjectiveIcons[iObjective].gameObject.SetActive(false);
            }
        }
    }

    IEnumerator crRunScore(int score0, int score1, float time, bool stop = true)
    {                
        float fs0 = (float)score0;
        float fs1 = (float)score1;

        // Every tally raises PostGameStart, so a success with two stars raises it three times.
        ZEventSystem.Raise(new UIPostGameStarEvent(UIPostGameStarEvent.state.PostGameStart, 0));

        float fStart = Time.time;

        while (true)
        {
            // fRatio measures progress from fStart to fStart + time and is capped at 1 for the
            // lerp. Example: counting 0 to 1000 over 1 second shows 500 after half a second.
            float fRatio = AIUtils.Ratio(Time.time, fStart, fStart + time);

            if (m_bForceFinalScore)
            {
                SetScore(m_nFinalScore);
                SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().StopSFX("ui_point_tally");
            }
            else
            {
                SetScore((int)Mathf.Lerp(fs0, fs1, Mathf.Min(1f, fRatio)));
            }

            // Writing score1 directly makes the final display equal the target rather than a
            // truncated lerp value.
            if (fRatio >= 1)
            {            
                SetScore(score1);
                if (stop)
                    SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().StopSFX("ui_point_tally");
                break;
            }

            yield return null;
        }
    }    

    public void PlayGame()
    {
        // Taps with more than one finger, and taps during a gift send, are ignored.
        if (Input.touchCount > 1 || isGifiting)
        {
            return;
        }

        IUIGlobal ui = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();

        if (ui.isInFTUE() && m_CurrentFTUEStep != FTUESteps.ClickPlay)
        {
            // If we're in the FTUE but it's not the right step of the FTUE then there's nothing to do.
            return;
        }

        // Finishing the tutorial stores this level's index and saves the user data at once. After
        // that, the check in Start stops offering the powerup tutorial on this level and on lower
        // ones.
        if (m_CurrentFTUEStep == FTUESteps.ClickPlay)
        {
            UIGlobal.setActiveSafe(m_PlayArrow, false);
            ui.forceInFTUE(false);
            zCurrentUser.instance.setInt("LastLevelPreGamePowerupFTUESeen", SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().SelectedLevelRuntime.OverallLevelIndex, UserDataStore.LocalAndServer);
            zCurrentUser.instance.setBool("HasSeenLevel1FTUE", true, UserDataStore.LocalAndServer);
            zCurrentUser.instance.save(UserDataStore.LocalAndServer, "Clicked play on Level 1 FTUE");
        }

        // Clicked PLAY
        UIButtonZ btn = new UIButtonZ();
        btn.m_IntData = 0;
        btn.m_ClickCommand = "play";

        zAdManager.instance.HideBannerAd();

        ZEventSystem.Raise(new UIMessageEvent(btn));

        Singleton<UIPopupManager>.Instance.DestroyAllPopupsWithoutAnimation();
    }

    public override void CancelDialog()
    {
        // Recorded first, so a later CloseWindow focuses the map node instead of opening the next
        // round screen.
        m_CanceledPopup = true;

        // After a win the popups are removed directly. Otherwise the base cancel runs only outside
        // tutorial mode.
        if (Puzzle.@get != null && Puzzle.@get.progressEvent != null && Puzzle.@get.progressEvent.RoundWasWin)
        {
            PlaySFX(m_CancelSFX);

            Singleton<UIPopupManager>.Instance.DestroyAllPopupsWithoutAnimation();
        }
        else
        {
            IUIGlobal ui = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
            if (!ui.isInFTUE())
            {
                base.CancelDialog();
            }
        }
    }

    public override bool DoCloseBehavior()
    {
        // Returning false during the tutorial keeps the window open. CloseWindow has the same
        // guard for direct calls.
        if (m_CurrentFTUEStep != FTUESteps.None)
        {
            return false;
        }

        CloseWindow();
        return base.DoCloseBehavior();
    }

    public void CloseWindow()
    {
        if (m_CurrentFTUEStep != FTUESteps.None)
        {
            return;
        }

        if (Puzzle.@get != null)
        {
            // A Retry result, set by Retry, only finalizes the round. A win finalizes it, chooses
            // how the map reacts and returns to the map. Any other result is logged as an error.
            if (Puzzle.@get.progressEvent.m_RoundResult == PuzzleProgressEvent.RoundResult.Retry)
            {
                Puzzle.@get.FinalizeRound();
            }
            else if (Puzzle.@get.progressEvent.RoundWasWin)
            {
                {
                  IUIGlobal global = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();

                  Puzzle.@get.FinalizeRound();
              
                  global.PostRoundMapBehavior = m_CanceledPopup ? SagaMap.PostRoundMapBehavior.FocusOnNode : SagaMap.PostRoundMapBehavior.OpenNextRoundScreen;
              }
              Puzzle.@get.PostGame(Puzzle.PostGameAction.ReturnToMap);
            }
            else
            {
                StaticLogEmitter.Error(LogGroups.UI, "UIPrePostGame", "CloseWindow", "Using UIPrePostGame in puzzle for a loss or restart... why?");
            }
        }
    }

    public void Retry()
    {
        // The result is set before PuzzleRetry so that a later CloseWindow takes the Retry path.
        Puzzle.@get.progressEvent.m_RoundResult = PuzzleProgressEvent.RoundResult.Retry;
        Puzzle.@get.PuzzleRetry();

        Singleton<UIPopupManager>.Instance.DestroyAllPopupsWithoutAnimation();
    }

    public void Next()
    {
        if (isGifiting)
        {
            return;
        }

        // Clicked NEXT
        UIButtonZ btn = new UIButtonZ();
        btn.m_IntData = 0;
        btn.m_ClickCommand = "next";

        ZEventSystem.Raise(new UIMessageEvent(btn));

        Singleton<UIPopupManager>.Instance.DestroyAllPopupsWithoutAnimation();
    }

    private void SetScore(int nScore)
    {
        if(m_scoreText != null)
        {
            m_scoreText.text = leash.game.localization.PetsLocalization.FormatNumber(nScore);
        }
    }    
}
