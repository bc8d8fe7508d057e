/*
 * Fills the chapter-gate recipe slots on the quest dialog. After a win it shows either a countdown
 * toward the next reveal or the success label. Gate counts apply only on a chapter's last level;
 * on other levels no recipes are built.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using leash.core.time;

public class UIPrePostQuest : UIPrePostFailCommon
{
    public GameObject timerRoot;
    public UITimer timerToNextQuest;

    public List<Transform> m_RecipeSlots;
    public GameObject m_Recipe;
    public List<GameObject> m_RecipeIcons;

    public GameObject m_SuccessLabel;
    public GameObject m_UnlockNowOption;

    private void Start()
    {
        var game = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.IGameManager>();
        var chapter = game.SelectedChapterRuntime;
        var level = game.SelectedLevelRuntime;
        var nExpectedGateLevels = level.IsLastLevelInChapter ? chapter.ChallengeLevels.Count : 0;
        var nCorrectGateLevels = level.IsLastLevelInChapter ? chapter.GetCompletedChallengeLevelsCount() : 0;

        // Once the next chapter is unlocked, every gate level counts as done, whatever the
        // completed count says.
        if (zFriendFlixUser.isLevelSetUnlocked(chapter.ChapterIndex + 1))
        {
            nCorrectGateLevels = nExpectedGateLevels;
        }

        // Slot i is complete when it is below the done count, revealed up to and including the
        // done count, and new only for the last completed slot after a win. Example with three
        // gates and one done: slot 0 is complete and revealed, slot 1 is revealed only, slot 2 is
        // hidden, and slot 0 is new in success mode. m_RecipeSlots and m_RecipeIcons need one
        // entry per gate.
        for (int i = 0; i < nExpectedGateLevels; ++i)
        {
            GameObject recipeObj = Prefabber.Build(m_Recipe, m_RecipeSlots[i], true);
            bool bComplete = nCorrectGateLevels > i;
            bool bRevealed = nCorrectGateLevels >= i;
            bool bIsNew = mode == eMode.success && nCorrectGateLevels - 1 == i;

            UIRecipe recipeItem = recipeObj.GetComponent<UIRecipe>();
            recipeItem.Setup(bRevealed, bComplete, bIsNew);

            GameObject recipeIcon = m_RecipeIcons[i];
            if (recipeIcon != null)
            {
                if (bRevealed)
                {
                    var levelSet = recipeIcon.GetComponent<LevelSetPrefabBuilder>();
                    levelSet.BuildObjectFromPrefab();
                }
            }
        }

        if (mode == eMode.success)
        {
            if (nCorrectGateLevels < nExpectedGateLevels)
            {
                // The countdown target is set only when AppTime.Now is later than the gate
                // completion time, but the timer root is shown either way.
                DateTime dtReveal = chapter.GateCompletionTime;

                if (AppTime.Now.CompareTo(dtReveal) > 0) // If we're past the completion time, UIPrePostQuest will set the timer to go off
                {
                    timerToNextQuest.SetCountDownTo(dtReveal);
                }

                UIGlobal.setActiveSafe(timerRoot, true);
            }
            else
            {
                UIGlobal.setActiveSafe(m_SuccessLabel, true);
                UIGlobal.setActiveSafe(m_UnlockNowOption, false);
            }
        }
    }
}
