/*
 * Deactivates its GameObject in Start, because isEditor is hard-coded to true.
 */
using UnityEngine;

public class UIEditorObject : MonoBehaviour
{
   public bool m_ShowInWebplayer;

   // Use this for initialization
   void Start ()
   {
      bool isEditor = true;
      gameObject.SetActive(!isEditor);
   }
}
