/*
 * Holds inspector references for a chapter name label, a star count label and an array of star
 * objects, with no behaviour of its own.
 */
using UnityEngine;

public class UIMapChapterStarCount : MonoBehaviour
{
	public leash.core.localization.ui.TMPro_LocalizedLabel chapterNameLabel;
	public leash.core.localization.ui.TMPro_LocalizedLabel starCountLabel;
	public GameObject[] m_StarOn;
}
