/*
 * Keeps only the most recently added dimmer visible by counting live instances in a static
 * counter. Each instance records its stack index when it adds itself in Start, then raises
 * DimmerAdded or DimmerRemoved. Every instance listens for both events: it hides itself when it is
 * no longer the newest, and shows itself again when a removal makes its index the top one. The
 * state checks stop add and remove from counting the same dimmer twice.
 */
using UnityEngine;

public class UIDimmer : MonoBehaviour
{
   private static int m_NumActiveDimmers;
   private int m_MyIndex;
   private DimmerState m_State;
   private ZEventBank m_EventBank;

   public void addDimmer() // should be called *by* the dimmer object
   {
      if( m_State != DimmerState.Added )
      {
         m_State = DimmerState.Added;
         // The index is taken before the increment, so the first dimmer gets 0 and the second gets
         // 1.
         m_MyIndex = m_NumActiveDimmers;
         m_NumActiveDimmers++;

         ZEventSystem.Raise( new DimmerAdded() );
      }
   }

   public void removeDimmer() // should be called by other objects that alter the z-sort
   {
      if( m_State != DimmerState.Removed )
      {
         m_State = DimmerState.Removed;

         m_NumActiveDimmers--;

         ZEventSystem.Raise( new DimmerRemoved() );
      }
   }

   public void removeDimmerIfOthersActive()
   {
      if(m_State != DimmerState.Removed && m_NumActiveDimmers > 1)
      {
         UIGlobal.setActiveSafe(gameObject, false);
         removeDimmer();
      }
   }

   #region Unity Functions
   // Use this for initialization
   void Start ()
   {
      m_EventBank = new ZEventBank(
         ZEventBank.Listener<DimmerAdded>   ( OnDimmerAdded ),
         ZEventBank.Listener<DimmerRemoved>   ( OnDimmerRemoved )
         );

      // The state is reset to None so the guard in addDimmer passes.
      m_State = DimmerState.None;
      addDimmer();
   }

   void OnDestroy()
   {
      removeDimmer();
      if(m_EventBank != null)
      {
         m_EventBank.RemoveAll();
      }
   }

   #endregion

   #region Events
   enum DimmerState
   {
      None, Added, Removed
   }

   public void HidePopup( bool bHide ) {}

   private void OnDimmerAdded( DimmerAdded e )
   {
      // With dimmers at indexes 0, 1 and 2 and a count of 3, indexes 0 and 1 deactivate.
      if( m_MyIndex < (m_NumActiveDimmers - 1))
      {
         UIGlobal.setActiveSafe(gameObject, false);
      }
   }

   private void OnDimmerRemoved( DimmerRemoved e )
   {
      // The count is lowered before this event fires. Removing index 2 leaves a count of 2, so
      // index 1 reactivates. Indexes are never renumbered.
      if( ((m_MyIndex == m_NumActiveDimmers - 1) && (m_State != DimmerState.Removed)))
      {
         UIGlobal.setActiveSafe(gameObject, true);
      }
   }   
   #endregion
}
