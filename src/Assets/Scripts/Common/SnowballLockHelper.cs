/*
 * Pools lock animators for a Snowball lock group. Active locks are stored by position from 1 up to
 * the count, and spare instances wait inactive in m_ReservePool. DoUnlock moves the lock at
 * position 1 onto a "floor" slot, and it returns to the reserve after 8 seconds or at the next
 * unlock. Setup must run first, because it creates both collections.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SnowballLockHelper : MonoBehaviour
{
	Dictionary<int,Animator> m_ActiveAnimators;
	public GameObject m_LockInstancePrefab;
	public int m_LocksPerGroup;

	Animator m_Floor;

	List<Animator> m_ReservePool;

	public void Setup( int initialCount )
	{
		m_ActiveAnimators = new Dictionary<int,Animator>();
		m_ReservePool = new List<Animator>();

		// One instance beyond m_LocksPerGroup lets a full group stay active while an unlocked lock
		// is still on the floor.
		for( int i= 0; i < m_LocksPerGroup + 1; i++ )
		{
			m_ReservePool.Add(Prefabber.Build( m_LockInstancePrefab , this.transform, true ).GetComponentInChildren<Animator>());
		}
		// Passing true for initial stops the "create" trigger during the initial fill.
		SetupLockCount(initialCount,true);

		foreach(Animator a in m_ActiveAnimators.Values )
		{
			a.SetTrigger("exit");
		}
	}

	public void EnableAnimators(bool bEnabled)
	{
	}


	public void SetupLockCount( int count, bool initial = false )
	{
		// Locks are taken from the front of the reserve, and positions stay contiguous from 1. The
		// count never goes above m_LocksPerGroup.
		while( m_ActiveAnimators.Count < count && m_ActiveAnimators.Count < m_LocksPerGroup )
		{
			Animator usedAnimator = m_ReservePool[0];
			m_ReservePool.RemoveAt(0);

			int position = m_ActiveAnimators.Count + 1;
			m_ActiveAnimators.Add( position , usedAnimator );

			usedAnimator.gameObject.SetActive(true);

			usedAnimator.SetTrigger("exit");

			// "create" fires only when this addition fills the group after setup.
			if( m_ActiveAnimators.Count == m_LocksPerGroup && !initial )
			{
				usedAnimator.SetTrigger("create");
			}

			usedAnimator.SetInteger("position",position);
		}

		while( m_ActiveAnimators.Count > count )
		{
			// Removing the highest position keeps the remaining keys contiguous.
			Animator usedAnimator = m_ActiveAnimators[m_ActiveAnimators.Count];
			m_ActiveAnimators.Remove( m_ActiveAnimators.Count );

			m_ReservePool.Add( usedAnimator );
		}

		// Each lock in the reserve, including any just returned, is hidden.
		foreach( Animator reserve in m_ReservePool )
		{
			reserve.gameObject.SetActive( false );
		}
	}

	public void DoUnlock()
	{
		// A lock still on the floor from an earlier unlock is returned right away.
		if( m_Floor != null )
		{
			RemoveLockFromFloor();
		}

		foreach( Animator a in m_ActiveAnimators.Values )
		{
			a.SetTrigger("progress");
		}

		// The dictionary must contain key 1 at this point, so at least one lock must be active.
		m_Floor = m_ActiveAnimators[1];

		// The highest-position lock takes position 1. For example, with locks at positions 1, 2
		// and 3, lock 1 goes to the floor and lock 3 becomes position 1. With a single lock, it
		// simply leaves.
		Animator newFirst = m_ActiveAnimators[m_ActiveAnimators.Count];
		m_ActiveAnimators.Remove( m_ActiveAnimators.Count );
		if( newFirst != m_Floor )
		{
			newFirst.SetInteger("position",1);
			m_ActiveAnimators[1] = newFirst;
		}

		StartCoroutine(crClearFloor( m_Floor ));
	}

	IEnumerator crClearFloor( Animator toClear )
	{
		yield return new WaitForSeconds(8);

		// If a later unlock has already replaced the floor lock, this older coroutine does
		// nothing.
		if( m_Floor != toClear )
		{
			yield break;
		}

		RemoveLockFromFloor();
	}

	void RemoveLockFromFloor()
	{
		if( m_Floor != null )
		{
			m_Floor.gameObject.SetActive(false);
			m_ReservePool.Add( m_Floor );
			m_Floor = null;
		}
	}
}
