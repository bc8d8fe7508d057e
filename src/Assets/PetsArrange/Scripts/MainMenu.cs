/*
 * Hides the title animation when a TitleToPhotoBoothEvent arrives and shows it again on
 * PhotoBoothToTitleEvent. Listeners exist only while this component is enabled, so events raised
 * while it is disabled leave the animation as it was.
 */
using UnityEngine;

public class MainMenu : MonoBehaviour
{
    public GameObject m_TitleAnim;

    void OnEnable()
    {
        ZEventSystem.AddListener<TitleToPhotoBoothEvent>(OnTitleToPhotoBoothEvent);
            ZEventSystem.AddListener<PhotoBoothToTitleEvent>(OnPhotoBoothToTitleEvent);
    }

    void OnDisable()
    {
        ZEventSystem.RemoveListener<TitleToPhotoBoothEvent>(OnTitleToPhotoBoothEvent);
        ZEventSystem.RemoveListener<PhotoBoothToTitleEvent>(OnPhotoBoothToTitleEvent);
    }
    
    private void OnTitleToPhotoBoothEvent(TitleToPhotoBoothEvent e)
    {
        if (m_TitleAnim != null)
        {
            m_TitleAnim.SetActive(false);
        }
    }

    private void OnPhotoBoothToTitleEvent(PhotoBoothToTitleEvent e)
    {
        if (m_TitleAnim != null)
        {
            m_TitleAnim.SetActive(true);
        }
    }
}
