/*
 * Fills one chapter row of the meta map from a ChapterRuntime: a star tally, the localized name,
 * and a cityscape strip shifted per chapter. It then applies either a locked look (grayscale
 * background, hidden stars, inactive text colour) or the unlocked icon and background, chosen by
 * comparing the chapter index with SagaMap's highest unlocked zone. Rows alternate sides by index
 * parity. GoToChapter disables the whole map through the owning Metamap and raises the transition
 * event, but only for unlocked chapters.
 */
using leash.core.localization.ui;
using leash.core.config;
using leash.game.localization;
using leash.game.progress;
using leash.game.puzzle;
using UnityEngine;
using UnityEngine.UI;

public class MetamapSegment : MonoBehaviour
{
    public Image m_ChapterIcon;
    public Image m_LockedChapterIcon;
    public TMPro_LocalizedLabel m_ChapterName;
    public Color m_InactiveTextColor;
    public TMPro_LocalizedLabel m_StarCount;
    public Sprite m_LockSprite;
    public GameObject m_RightSpline;
    public GameObject m_LeftSpline;
    public GameObject m_RightCircle;
    public GameObject m_LeftCircle;
    public GameObject m_RightProgress;
    public GameObject m_LeftProgress;
    public TMPro_LocalizedLabel m_RightChapterNumber;
    public TMPro_LocalizedLabel m_LeftChapterNumber;
    public GameObject m_UnlockedLevels;
    public GameObject m_LockedLevels;
    public Image m_Background;
    public Image m_GrayscaleBackground;
    public RawImage m_Cityscape;
    public float m_CityscapeOffest = 0.1f;
    public GameObject m_Stars;
    public GameObject m_CurrentChapterStripe;
    int m_ChapterIndex;
    Metamap m_Metamap;

    public void Setup(Metamap metamap, ChapterRuntime chapter, int nodeStart, int chapterIndex)
    {
        m_Metamap = metamap;
        m_ChapterIndex = chapterIndex;
        // Three stars per level, so a 12-level chapter with 20 earned shows "20 / 36".
        int totalPossibleStars = chapter.Levels.Count * 3;
        int starsEarned = chapter.GetTotalStarsInChapter();
        m_StarCount.text = starsEarned.ToString() + " / " + totalPossibleStars.ToString();
        m_ChapterName.LocalizedString = PetsLocalization.CreateLocString("strings", chapter.Tuning.ChapterName);

        Rect uvRect = m_Cityscape.uvRect;
        // Shifts the strip horizontally by chapterIndex * m_CityscapeOffest of the texture width,
        // so at the default chapter 3 starts 0.3 across; Repeat wrapping lets offsets past 1 tile
        // instead of clamping.
        uvRect.Set(chapterIndex * m_CityscapeOffest, 0f, 1f, 1f);
        m_Cityscape.uvRect = uvRect;
        m_Cityscape.texture.wrapMode = TextureWrapMode.Repeat;

        // Chapters above the highest unlocked zone get the locked look; GoToChapter uses the same
        // test.
        if (m_ChapterIndex > SagaMap.Get.HighestUnlockedZone)
        {
            m_UnlockedLevels.SetActive(false);
            m_LockedLevels.SetActive(true);
            // Keeps the prefab's sprite when the chapter has no character icon.
            if (chapter.Tuning.CharacterIcon != null) m_LockedChapterIcon.sprite = chapter.Tuning.CharacterIcon;
            MapZoneConfig.MapZoneData data = ConfigAsset<MapZoneConfig>.Instance.GetMapZoneData(chapter.Tuning.ZoneType);
            m_GrayscaleBackground.sprite = data.m_MetaMapBackground;
            m_GrayscaleBackground.gameObject.SetActive(true);
            m_Background.gameObject.SetActive(false);
            m_Stars.SetActive(false);
            m_ChapterName.color = m_InactiveTextColor;
        }
        else
        {
            if (chapter.Tuning.CharacterIcon != null) m_ChapterIcon.sprite = chapter.Tuning.CharacterIcon;
            MapZoneConfig.MapZoneData data = ConfigAsset<MapZoneConfig>.Instance.GetMapZoneData(chapter.Tuning.ZoneType);
            m_Background.sprite = data.m_MetaMapBackground;
        }
		// Even indices draw the right-hand spline and node, odd ones the left, so consecutive rows
		// zigzag.
		bool showRight = chapterIndex % 2 == 0;
        ShowLeftRightNodes(showRight, nodeStart, chapterIndex);
    }

    public void GoToChapter()
    {
        // Locked chapters do nothing. Disabling the whole map first stops a second tap from
        // raising another transition.
        if (m_ChapterIndex <= SagaMap.Get.HighestUnlockedZone)
        {
            m_Metamap.DisableMetaMap();
            ZEventSystem.Raise(new SagaMap.SagaMapTransitionEvent(m_ChapterIndex));
            AnalyticsService.LogEvent_UI_Interaction("In-Game Menu", "MetaMap", m_ChapterName.ToString());
        }
    }

    public void SetSegmentInteractable(bool isInteractable)
    {
        // Only the first Button found on this object or its children is affected.
        Button b = GetComponentInChildren<Button>();
        if (b != null)
        {
            b.interactable = isInteractable;
        }
    }

    private void ShowLeftRightNodes(bool showRight, int nodeStart, int chapterIndex)
    {
        m_RightSpline.SetActive(showRight);
        m_LeftSpline.SetActive(!showRight);

        m_RightCircle.SetActive(showRight);
        m_LeftCircle.SetActive(!showRight);

        // Only the row for the current section keeps its progress markers and shows the highlight
        // stripe.
        if (SagaMap.Get.CurrentSection != chapterIndex)
        {
            m_RightProgress.SetActive(false);
            m_LeftProgress.SetActive(false);
        }
        else
        {
            m_CurrentChapterStripe.SetActive(true);
        }

        m_RightChapterNumber.SetText(nodeStart.ToString());
        m_LeftChapterNumber.SetText(nodeStart.ToString());
    }
}
