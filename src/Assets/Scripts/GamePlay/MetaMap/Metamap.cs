/*
 * Builds the chapter map as a scroll list: an optional coming-soon entry, then one MetamapSegment
 * for each chapter that has at least one available level, added from the last chapter down to the
 * first. It then scrolls so the furthest unlocked chapter sits near the middle of the view. When a
 * segment is chosen it calls DisableMetaMap, so no other segment can be tapped during the
 * transition.
 */
using System.Collections;
using System.Collections.Generic;
using leash.core.subsystems;
using leash.game.progress;
using leash.game.ui;
using UnityEngine;
using UnityEngine.UI;

public class Metamap : MonoBehaviour
{
    public GameObject m_MetamapSegmentPrefab;
    public GameObject m_ScrollPanel;
    public ScrollRect m_ScrollRect;
    public RectTransform m_ViewableArea;
    public List<MetamapSegment> metaMapSegments;
    public GameObject m_ComingSoonPrefab;
    public float m_ViewableChapters = 4.75f;

    public IEnumerator Start()
    {
        IPlayerProgress playerProgress = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();
        int maxLevelCount = playerProgress.GetTotalAvailableLevelCount();
        int totalLevelCount = playerProgress.GetTotalLevelCount();
        int startNode = 0;
        int totalSegments = 0;
        // The config value counts as true when it is unset.
        if (Config.getValue("ShouldShowComingSoon", true) && m_ComingSoonPrefab != null)
        {
            GameObject goMSC = ObjectPoolController.Instantiate(m_ComingSoonPrefab);
            goMSC.transform.SetParent(m_ScrollPanel.transform, false);
            ++totalSegments;
        }
        // startNode counts the levels of every chapter already visited from the end. A chapter is
        // skipped when all of its levels lie past the available count: with 100 levels total, 80
        // available and 10-level chapters, the last two chapters give 90 and 80, both >= 80, so
        // index 7 is the first one shown.
        for (int i = playerProgress.Chapters.Count - 1; i >= 0; --i)
        {
            ChapterRuntime chapter = playerProgress.Chapters[i];
            int numLevelsInChapter = chapter.Levels.Count;
            if (totalLevelCount - startNode - numLevelsInChapter >= maxLevelCount)
            {
                startNode += numLevelsInChapter;
                continue;
            }
            GameObject go = ObjectPoolController.Instantiate(m_MetamapSegmentPrefab);
            go.transform.SetParent(m_ScrollPanel.transform, false);
            MetamapSegment mms = go.GetComponent<MetamapSegment>();
            // 1-based number of the chapter's first level; in the example above it is 100 - 20 -
            // 10 + 1 = 71.
            int chapterStartNode = totalLevelCount - startNode - numLevelsInChapter + 1;
            mms.Setup(this, chapter, chapterStartNode, i);
            metaMapSegments.Add(mms);
            ++totalSegments;
            startNode += chapter.Levels.Count;
        }

        // One chapter's share of the scrollable range, e.g. 1 / (10 - 4.75) ≈ 0.19 for ten
        // segments.
        float normalizedScrollPerChapter = 1.0f / (totalSegments - m_ViewableChapters);
        // Subtracting half of the rest of the view centres the chapter: furthest index 5 gives 5 -
        // 1.875 = 3.125 chapters, about 0.6 after scaling; the clamp keeps the result inside the
        // scroll range.
        float chaptersToScroll = (playerProgress.GetStoredFurthestUnlockedChapterIndex() - ((m_ViewableChapters - 1f) / 2f));
        float yPos = Mathf.Clamp(chaptersToScroll * normalizedScrollPerChapter, 0f, 1f);
        // Waits one frame so the scroll content has been laid out with the new segments before the
        // position is applied.
        yield return null;
        m_ScrollRect.normalizedPosition = new Vector2(0f, yPos);
    }

    public void RemovePanel()
    {
        // pop window
        UIPopupAnimator.DismissAndDestroy(gameObject);
        IUIGlobal ui = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
        ui.popPopup(false, true);
    }

    public void DisableMetaMap()
    {
        foreach (MetamapSegment segment in metaMapSegments)
            segment.SetSegmentInteractable(false);
    }

}
