/*
 * Activates a list of GameObjects when a chosen NGUI input message arrives, either at once or
 * after a delay run by a coroutine. Only the message that matches m_Trigger has an effect, and
 * only while the component is enabled. This component never deactivates the objects.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIEnableOnTrigger : MonoBehaviour
{
   #region Misc Types
   public enum Trigger
   {
      OnClick, OnPress, OnRelease
   }
   #endregion
   #region Member Vars
   public Trigger               m_Trigger;
   public float                  m_Delay;
   public List<GameObject>       m_GameObjects;
   #endregion
   //---------------------------------------------------------------------------
   #region NGUI Overrides
   void OnClick()
   {
      if(enabled && m_Trigger == Trigger.OnClick)
      {
         OnTrigger();
      }
   }

   void OnPress()
   {
      if(enabled && m_Trigger == Trigger.OnPress)
      {
         OnTrigger();
      }
   }

   void OnRelease()
   {
      if(enabled && m_Trigger == Trigger.OnRelease)
      {
         OnTrigger();
      }
   }
   #endregion

   void OnTrigger()
   {
      // A delay of zero or less activates the objects in the same call. A delay of 0.5 waits half
      // a second first.
      if(m_Delay <= 0.0f)
      {
         EnableGameObjects();
      }
      else
      {
         StartCoroutine(EnableGameObjectsDelayed());
      }
   }

   IEnumerator EnableGameObjectsDelayed()
   {
      yield return new WaitForSeconds(m_Delay);
      EnableGameObjects();
   }

   void EnableGameObjects()
   {
      foreach(GameObject go in m_GameObjects)
      {
         UIGlobal.setActiveSafe(go, true);
      }
   }
}
