/*
 * Hides both marker objects in Start; Update does nothing.
 */
using UnityEngine;

public class UIFBSendGiftRefreshTest : MonoBehaviour
{
   public GameObject             m_MailMarker;
   public GameObject             m_RefreshMarker;

   void Start ()
   {
      m_MailMarker.SetActive(false);
      m_RefreshMarker.SetActive(false);
   }

   void Update ()
   {

   }
}
