/*
 * Turns game and UI events into sound. OnEnable registers one handler per event type in an event
 * bank, and OnDisable removes them all. Most handlers map an event kind, prefab name or message
 * string to a named effect on the audio manager. Others start the puzzle or map music, stop it, or
 * pause it. Falling-piece events play nothing at once: they build up in SDropInfo, and Update
 * plays at most one drop sound per frame. The music and effects switches come from saved user keys
 * once player prefs have loaded, and effects go back to the volume captured in Awake.
 */
#define ENABLE_LOG_INFO

using Assets.Pets.Scripts;
using leash.core.behaviour;
using leash.core.diagnostic;
using leash.core.logging;
using leash.core.subsystems;
using leash.game;
using leash.game.state;
using leash.game.ui;
using WelmeRa;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameAudioScript : BaseBehaviour
{
    private bool bMapMusic;
    private bool bTallying;
    private ZEventBank m_EventBank;
    /// <summary>
    /// Bonus-tile step that sets the pitch in OnPuzzlePresentationEvent. It starts at 1 so the
    /// first bonus plays at pitch 2^0 = 1.
    /// </summary>
    private int nTileBonusCount = 1;
    /// <summary>
    /// Effects volume read from the audio manager in Awake and restored whenever effects are
    /// enabled. The 100 default only applies until Awake overwrites it.
    /// </summary>
    private float m_sfxVolume = 100.0f;
    /// <summary>
    /// A mutable struct held as a field, so calling Reset and PlaySounds on it changes this field
    /// in place. Copying it to a local first would leave the stored state unchanged.
    /// </summary>
    private SDropInfo m_oLastDropInfo = new SDropInfo();

    public GameAudioScript()
        : base(LogGroups.Audio, "GameAudioScript")
    {
    }
    void OnEnable()
    {
        // Clears drop data left from before the component was disabled, so a stale drop sound does
        // not play on the first Update.
        m_oLastDropInfo.Reset();

        // Builds a new bank on every enable. OnDisable must clear it with RemoveAll.
        m_EventBank = new ZEventBank(
            ZEventBank.Listener<PlaySoundEvent>(OnPlaySoundEvent),
            ZEventBank.Listener<PuzzlePieceMotionEvent>(OnPuzzlePieceMotionEvent),
            ZEventBank.Listener<SelectionListEvent>(OnSelectionListEvent),
            ZEventBank.Listener<PieceSelectionEvent>(OnPieceSelectionEvent),
            ZEventBank.Listener<DestroyBlockEvent>(OnDestroyBlockEvent),
            ZEventBank.Listener<CreateSpecialPieceEvent>(OnCreateSpecialPiece),
            ZEventBank.Listener<PuzzlePieceDestroyed>(OnPuzzlePieceDestroyed),
            ZEventBank.Listener<BoardSpotEvent>(OnBoardSpotEvent),
            ZEventBank.Listener<UIMessageEvent>(OnUIMessageEvent),
            ZEventBank.Listener<UIPostGameStarEvent>(OnUIPostGameStarEvent),
            ZEventBank.Listener<PuzzlePresentationEvent>(OnPuzzlePresentationEvent),
            ZEventBank.Listener<AnimatorEvent>(OnAnimatorEvent),
            ZEventBank.Listener<UIFTUEAnimateOnOff>(OnMasterChefAnimateOnOff),
            ZEventBank.Listener<EnterMapEvent>(OnEnterMapEvent),
            ZEventBank.Listener<EnterTitleScreen>(OnEnterTitleScreen),
            ZEventBank.Listener<ToggleMusicEvent>(OnToggleMusicEvent),
            ZEventBank.Listener<ToggleSfxEvent>(OnToggleSfxEvent),
            ZEventBank.Listener<GameStateEndingEvent>(OnGameStateEndingEvent),
            ZEventBank.Listener<DailyRewardEvents>(OnDailyRewardEvents),
            ZEventBank.Listener<StarEarnedEvent>(OnStarEarnedEvent),
            ZEventBank.Listener<PuzzleMoveCompleteEvent>(OnPuzzleMoveCompleteEvent),
            ZEventBank.Listener<PieceAITargeter.HitSpotEvent>(OnAITargeterHitSpotEvent)
		);
    }

    void OnDisable()
    {
        // Unregisters every listener created in OnEnable, so none of the handlers below run while
        // the component is disabled.
        m_EventBank.RemoveAll();
    }

    /// <summary>
    /// Takes nothing from the event. It re-reads the stored flag and applies it.
    /// </summary>
    void OnToggleMusicEvent(ToggleMusicEvent e)
    {
        bool bEnable = ZUserKeys.GetBool("EnableMusic", true);
        EnableMusic(bEnable);
    }

    void OnToggleSfxEvent(ToggleSfxEvent e)
    {
        bool bEnable = ZUserKeys.GetBool("EnableSfx", true);
        EnableSfx(bEnable);
    }

    /// <summary>
    /// Disabling sets the effects volume to 0. Enabling restores the level captured in Awake rather
    /// than a fixed value. Music instead switches between 1 and 0.
    /// </summary>
    void EnableSfx(bool bEnable)
    {
        SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().SetVolumeForSFX(bEnable ? m_sfxVolume : 0.0f);
    }

    void EnableMusic(bool bEnable)
    {
        SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().SetVolumeForMusic(bEnable ? 1 : 0);
    }
    /// <summary>
    /// Order matters here: the volume is read before EnableSfx(true) writes it. If the order were
    /// reversed, the default of 100 would be written and then read back. LocalLoad is deferred
    /// until player prefs finish loading.
    /// </summary>
    void Awake()
    {
        m_sfxVolume = SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().GetVolumeForSFX();
        EnableMusic(true);
        EnableSfx(true);
        WelmeRa.PlayerPrefs.Instance.ExecuteAfterLoad(LocalLoad);
    }

    void LocalLoad()
    {
        // Applies the saved music and effects flags, overriding the enabled state set in Awake.
        EnableMusic(ZUserKeys.GetBool("EnableMusic", true));
        EnableSfx(ZUserKeys.GetBool("EnableSfx", true));
    }
    void OnPlaySoundEvent(PlaySoundEvent e)
    {
        SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX(e.soundName, SFXFlags.None);
    }
    /// <summary>
    /// Only the Falling motion type is handled. A drop counts when vertical movement is at least as
    /// large as horizontal, so dir (0.3, -1) counts and (1, 0.5) marks sideways.
    /// </summary>
    void OnPuzzlePieceMotionEvent(PuzzlePieceMotionEvent e)
    {
        switch (e.type)
        {
            case PuzzlePieceMotionEvent.types.Falling:
                {
                    if (Mathf.Abs(e.dir.x) <= Mathf.Abs(e.dir.y))
                    {
                        bool bPlaySound = true;
                        bool bHitSide = false;

                        PuzzlePiece pp = e.pp;
                        if (pp.boardSpotNearest != null)
                        {
                            // Looks at the spot one row further (row + 1) from the piece's nearest
                            // spot. If that spot is missing or off the board, the piece is treated
                            // as hitting the edge.
                            CRPair crpairNew = new CRPair(pp.boardSpotNearest.coordinates);
                            crpairNew.row += 1;
                            BoardSpot bsBeneath = Puzzle.@get.GetBoardSpot(crpairNew);
                            if (bsBeneath != null)
                            {
                                if (bsBeneath.offBoard)
                                {
                                    bHitSide = true;
                                }
                                else if (bsBeneath.puzzlePiece != null)
                                {
                                    // No sound if the piece in that spot is still moving, or
                                    // stopped less than 0.2 seconds ago while its timer is being
                                    // updated. Pieces landing on a settling stack stay silent.
                                    if (bsBeneath.puzzlePiece.IsMoving)
                                        bPlaySound = false;
                                    else
                                    {
                                        if (bsBeneath.puzzlePiece.m_bTimeSinceWasMovingUpdate)
                                        {
                                            if (bsBeneath.puzzlePiece.m_fTimeSinceWasMoving < 0.2f)
                                                bPlaySound = false;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                bHitSide = true;
                            }
                        }
                        if (bPlaySound)
                        {
                            // Several pieces falling in one frame merge into a single entry that
                            // keeps the highest speed. The edge flag stays set once any of them
                            // hits an edge.
                            m_oLastDropInfo.m_fSpeed = Mathf.Max(e.speed, m_oLastDropInfo.m_fSpeed);
                            m_oLastDropInfo.m_bHitEdge = m_oLastDropInfo.m_bHitEdge || bHitSide;
                        }
                    }
                    else
                        m_oLastDropInfo.m_bSideWays = true;
                }
                break;

        }
    }

    /// <summary>
    /// Flushes the drop data gathered since the last frame and resets it, giving at most one drop
    /// sound per frame.
    /// </summary>
    void Update()
    {
        m_oLastDropInfo.PlaySounds();
    }
    void OnGameStateEndingEvent(GameStateEndingEvent e)
    {
        switch (e.ending)
        {
            case eStates.puzzle:
                {
                    // Leaving the puzzle state stops and destroys all playing audio.
                    SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().StopAllAndDestroy();
                }
                break;
            default:
                break;
        }
    }

    void OnSelectionListEvent(SelectionListEvent e)
    {
    }
    void OnPieceSelectionEvent(PieceSelectionEvent e)
    {
        // A swap and a swap that returns get different sounds. Failed or other selection types are
        // silent.
        switch (e.type)
        {
            case PieceSelectionEvent.EType.swap:
                SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("sfx_puzzle_piece_swap", SFXFlags.None);
                break;
            case PieceSelectionEvent.EType.swapReturn:
                SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("sfx_puzzle_piece_swap_fail", SFXFlags.None);
                break;
            case PieceSelectionEvent.EType.failed:
                break;
            default:
                break;
        }
    }

    void OnDestroyBlockEvent(DestroyBlockEvent e)
    {
        SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("sfx_match", SFXFlags.None);
    }
    void OnCreateSpecialPiece(CreateSpecialPieceEvent e)
    {
        switch (e.m_eType)
        {
            case MatchThree.EMatchType.Match_Square:
                break;
            case MatchThree.EMatchType.Match_Q:
                break;
            case MatchThree.EMatchType.Match_U:
                break;
            case MatchThree.EMatchType.Match_L:
                break;
            case MatchThree.EMatchType.Match_T:
                break;
            case MatchThree.EMatchType.Match_Wedge:
                break;
            case MatchThree.EMatchType.Match_Q_Long_H:
                break;
            case MatchThree.EMatchType.Match_Q_Long_V:
                break;
        }
    }
    void OnPuzzlePieceDestroyed(PuzzlePieceDestroyed e)
    {
    }
    /// <summary>
    /// A hit picks its sound by the prefab's exact name. Both ice variants share one sound, both
    /// blockers share another, and any other name or a null prefab is silent. CaseHit always plays
    /// the unlock sound.
    /// </summary>
    void OnBoardSpotEvent(BoardSpotEvent e)
    {
        switch (e.action)
        {
            case BoardSpotEvent.eAction.hit:
                {

                    if (e.prefab != null)
                    {
                      switch (e.prefab.name)
                        {
                            case "pf_ice1":
                            case "pf_ice2":
                                SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("sfx_wall_glass_remove", SFXFlags.None);
                                break;
                            case "pf_Blocker1":
                            case "pf_Blocker2":
                                SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("sfx_wall_biscuit_remove", SFXFlags.None);
                                break;
                            default:
                                break;
                        }
                    }

                }
                break;
            case BoardSpotEvent.eAction.CaseHit:
                SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("sfx_tile_unlock", SFXFlags.None);
                break;
        }
    }

    /// <summary>
    /// Maps animation event names to effects. A null name or any name not listed plays nothing.
    /// </summary>
    void OnAnimatorEvent(AnimatorEvent e)
    {
        string s = e.animatorEvent;
        if (s != null)
        {
            switch (s)
            {
                case "ch3_mid_icebreak":
                    SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("sfx_tile_unlock", SFXFlags.None);
                    break;
                case "ch3_blocker_break_01":
                    SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("sfx_wall_biscuit_remove", SFXFlags.None);
                    break;
                case "ch3_blocker_break_02":
                    SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("sfx_wall_biscuit_remove", SFXFlags.None);
                    break;
                case "ch3_friend_chomp_activate":
                case "ch3_friend_chomp_exit":
                    SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("ui_panel_open", SFXFlags.None);
                    break;
                case "ch3_food_chomp":
                case "whoosh":
                    SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("ui_panel_open", SFXFlags.None);
                    break;
            }
        }

    }

    /// <summary>
    /// Plays the current puzzle's character track from fStart. Clearing bMapMusic makes the next
    /// StartTitleMusic call restart the map track. Nothing happens if the audio manager or puzzle
    /// is missing.
    /// </summary>
    void PlayPuzzleMusic(float fStart = 0f)
    {
        IAudioManager audioManager = SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>();
        if (audioManager != null && Puzzle.@get != null)
        {
            audioManager.PlayMusic(Puzzle.@get.GetMusicAssetFromCharacter(), 1f, 0f, fStart);

            bMapMusic = false;
        }
    }
    void OnUIMessageEvent(UIMessageEvent e)
    {
        ProcessInputString(e.command);
    }
    /// <summary>
    /// "pause" pauses audio only when no modal dialog is active. Resume and cancel unpause. next,
    /// retry and quit confirm stop and destroy all audio. Any other string is ignored.
    /// </summary>
    void ProcessInputString(string s)
    {
        switch (s)
        {
            case "pause":
                {
                    IUIGlobal ui = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
                    if (!ui.isModalDialogActive())
                    {
                        SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().SetPauseState(true);
                    }
                }
                break;
            case "pause resume":
            case "quit cancel":
                {
                    SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().SetPauseState(false);
                }
                break;
            case "next":
            case "retry":
            case "quit confirm":
                {
                    SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().StopAllAndDestroy();
                }
                break;
        }
    }
    /// <summary>
    /// bTallying keeps repeated PostGameStart events from replaying the tally sound until
    /// PostGameStop clears it. On event levels the flag is never set. The star sound name adds one
    /// to nStarCount, so 0 stars plays "sfx_star_win1".
    /// </summary>
    void OnUIPostGameStarEvent(UIPostGameStarEvent e)
    {
        switch (e.curState)
        {
            case UIPostGameStarEvent.state.PostGameStart:
                if (!bTallying)
                {
                    if (SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().SelectedLevelRuntime.IsOrangeThroneEventLevel ==false)
                    {
                        SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("ui_point_tally", SFXFlags.None);
                        bTallying = true;
                    }
                }
                break;
            case UIPostGameStarEvent.state.PostGameCreate:
                 if (SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().SelectedLevelRuntime.IsOrangeThroneEventLevel ==false)
                 {
                     SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("sfx_star_win"+(e.nStarCount+1), SFXFlags.None);
                 }
                break;
            case UIPostGameStarEvent.state.PostGameStop:
                bTallying = false;
                break;

        }
    }
    void OnPuzzlePresentationEvent(PuzzlePresentationEvent e)
    {
        switch (e.type)
        {
            case PuzzlePresentationEvent.types.DoggySpawnSpawn:
                // Each bonus raises the pitch by one semitone: factor 2^((n-1)/12), so n = 3 gives
                // about 1.122. n grows only while it is at most the level's step limit. With a
                // limit of 5 it stops at 6, a maximum of about 1.335. DoggySpawnComplete resets it
                // to 1.
                SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFXWithPitchChange("sfx_tile_bonus", Mathf.Pow(2f, (((nTileBonusCount - 1))) / 12.0f));
                if (nTileBonusCount <= Puzzle.@get.puzzleLevelData.PuzzleLevelGameRes.m_BonusMoveStepLimit)
                    nTileBonusCount++;
                SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("sfx_tile_bonus_fx", SFXFlags.None);
                break;
            case PuzzlePresentationEvent.types.DoggySpawnComplete:
                nTileBonusCount = 1;
                break;
            case PuzzlePresentationEvent.types.RoundOverGoalAchieved:
                SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().StopMusic();
                break;
            case PuzzlePresentationEvent.types.RoundOverGoalFailed:
                // The losing sting uses the PlayAtMusicVolume flag and is requested before the
                // music stops.
                SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("sting_gameplay_lose", SFXFlags.PlayAtMusicVolume);
                SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().StopMusic();
                break;

            // Any type not handled above comes here. IntroStart starts the puzzle music from time
            // 0, and PieceAnimateToHUD plays the increment sound.
            default:
            {
                switch(e.type)
                {
                    case PuzzlePresentationEvent.types.IntroStart:
                        PlayPuzzleMusic(0f);
                        break;
                    case PuzzlePresentationEvent.types.PieceAnimateToHUD:
                        SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("sfx_increment_generic", SFXFlags.None);
                        break;
                }
            }
            break;
        }
    }
    void OnMasterChefAnimateOnOff(UIFTUEAnimateOnOff e)
    {
        SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("ui_panel_open", SFXFlags.None);
    }
    void OnEnterMapEvent(EnterMapEvent e)
    {
        StartTitleMusic();
    }
    void OnEnterTitleScreen(EnterTitleScreen e)
    {
        StartTitleMusic();
    }
    /// <summary>
    /// Starts the map track when bMapMusic is false, for example after puzzle music cleared it. It
    /// also starts it when the map track is not playing and the game state is not OrangeThroneMap.
    /// Otherwise it only logs, so an already playing map track is not restarted.
    /// </summary>
    void StartTitleMusic(float fStart = 0f)
    {
        if (bMapMusic == false || (SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().IsPlaying("mu_map") == false && SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().gameState != eStates.OrangeThroneMap))
        {
            SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlayMusic("mu_map", 1f, 0f, fStart);
            bMapMusic = true;
        }
        else
        {
            Log.Info("StartTitleMusic", "title music already playing");
        }
    }
    /// <summary>
    /// Waits one frame before requesting the track, and passes the manager's current music volume
    /// rather than the fixed 1f used elsewhere.
    /// </summary>
    IEnumerator StartMusic(string name, float startTime)
    {
        yield return null;

        IAudioManager audioManager = SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>();
        audioManager.PlayMusic(name, audioManager.GetVolumeForMusic(), 0.0f, startTime);
    }

    /// <summary>
    /// Several reward steps share the panel-open sound. The chest opening uses a sting played with
    /// the music-volume flag.
    /// </summary>
    void OnDailyRewardEvents(DailyRewardEvents e)
    {
        switch (e.type)
        {
            case DailyRewardEvents.types.KeyCollect:
                SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("ui_panel_open", SFXFlags.None);
                break;
            case DailyRewardEvents.types.CoinCollect:
                SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("ui_panel_open", SFXFlags.None);
                break;
            case DailyRewardEvents.types.DaySuccess:
                SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("RewardCollect", SFXFlags.None);
                break;
            case DailyRewardEvents.types.KeyCharge:
                SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("ui_point_tally", SFXFlags.None);
                break;
            case DailyRewardEvents.types.ChestOpen:
                SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("sting_gameplay_score", SFXFlags.PlayAtMusicVolume);
                break;
            case DailyRewardEvents.types.ChestCollectPowerup:
                SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("ui_panel_open", SFXFlags.None);
                break;
        }
    }
    /// <summary>
    /// Skipped on event levels. The sound name has the star count appended, so 2 plays
    /// "sfx_star_get2", followed by the shared sparkle.
    /// </summary>
    void OnStarEarnedEvent(StarEarnedEvent e)
    {
        if (SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().SelectedLevelRuntime.IsOrangeThroneEventLevel==false)
        {
            SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("sfx_star_get" + e.starCount, SFXFlags.None);
            SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("sfx_star_get_sparkle", SFXFlags.None);
        }
    }
    void OnPuzzleMoveCompleteEvent(PuzzleMoveCompleteEvent e)
    {
    }
    void OnAITargeterHitSpotEvent(PieceAITargeter.HitSpotEvent e)
    {
        SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("sfx_combo_parakeet_peck", SFXFlags.None);
    }

    /// <summary>
    /// Drop data gathered from falling-motion events during one frame and consumed once per frame
    /// by Update.
    /// </summary>
    struct SDropInfo
    {
        public bool m_bSideWays;
        public float m_fSpeed;
        public bool m_bHitEdge;
        public void Reset()
        {
            m_bSideWays = false;
            m_fSpeed = 0.0f;
            m_bHitEdge = false;
        }
        /// <summary>
        /// Plays the drop sound only if some recorded speed is above zero. It then resets every
        /// field, whether or not a sound played, so the next frame starts empty.
        /// </summary>
        public void PlaySounds()
        {
            if (m_bSideWays)
            {
                m_bSideWays = false;
            }
            if (m_fSpeed > 0.0f)
            {
                SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("sfx_puzzle_piece_drop", SFXFlags.None);
            }
            Reset();
        }
    }
}
