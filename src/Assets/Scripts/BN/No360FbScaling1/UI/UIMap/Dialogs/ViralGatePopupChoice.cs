/*
 * Fills in one challenge button of the gate popup and starts that challenge when pressed.
 * Initialize picks a completed, play or locked sprite from how many of the selected chapter's
 * challenges are done. It also makes that challenge the game manager's selected level, so the last
 * button initialized leaves its level selected. StartQuest then launches the stored quest number,
 * by queuing it and leaving the puzzle, or directly from the map.
 */
using UnityEngine;
using System.Collections.Generic;
using leash.game.progress;
using leash.core.subsystems;
using leash.game;
using UnityEngine.UI;
using leash.game.puzzleflow;

public class ViralGatePopupChoice : MonoBehaviour
{
    public Image m_ButtonImage;
    public Image m_CharacterImage;
    public Button m_Button;

    public List<GameObject> m_Stars;
    public Sprite m_PlayImage, m_CompletedImage, m_LockedImage;

    /// <summary>
    /// One-based quest number, set by Initialize as the challenge index plus one.
    /// </summary>
    public int m_Quest;

    public void Initialize(int levelIndex, int challengeLevelIndex, bool locked)
    {
        m_Quest = challengeLevelIndex + 1;

        var gameManager = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.IGameManager>();
        var chapterRuntime = gameManager.SelectedChapterRuntime;

        var levelRuntime = chapterRuntime.ChallengeLevels[challengeLevelIndex];

        if (m_ButtonImage != null)
        {
            int nCompleteChallenges = chapterRuntime.GetCompletedChallengeLevelsCount();
            // With 2 challenges done, indices 0 and 1 show completed and index 2 shows play. Later
            // indices show play only when not locked; otherwise they show locked and their button
            // is disabled.
            if (nCompleteChallenges > challengeLevelIndex)
            {
                m_ButtonImage.sprite = m_CompletedImage;
            }
            else if ((nCompleteChallenges == challengeLevelIndex) || !locked)
            {
                m_ButtonImage.sprite = m_PlayImage;
            }
            else
            {
                m_ButtonImage.sprite = m_LockedImage;
                if (m_Button != null)
                {
                    m_Button.enabled = false;
                }
            }
        }

        IGameManager galaxyManager = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.IGameManager>();
        galaxyManager.SetSelected(levelRuntime);
        m_CharacterImage.sprite = levelRuntime.SceneResources.m_MapNodeSprite;
    }

    public void StartQuest()
    {
        var gameManager = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.IGameManager>();

        if (gameManager.gameState == leash.game.state.eStates.puzzle)
        {
            //Need to queue the next puzzle and go back to the map
            int nOverallIndex = gameManager.SelectedLevelRuntime.OverallLevelIndex + 1;
            // Queues the level after the one being played, together with this quest number, before
            // leaving the puzzle.
            SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<IPuzzleFlowManager>().SetQueuedPuzzle(nOverallIndex, true, m_Quest);
            Puzzle.get.returnToMap();
        }
        else
        {
            UIManager.Get.TryQuest(m_Quest);

            ZUserKeys.SetBool(UserGameKeys.LocalKeys.ShouldPlayVideoAdForChallenge, true);
        }
    }
}
