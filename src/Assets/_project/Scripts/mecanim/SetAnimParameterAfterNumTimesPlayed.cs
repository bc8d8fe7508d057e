using UnityEngine;
using System.Collections;

using leash.core.logging;

/**
 * This state machine behaviour sets parameters based on the the number of times that this
 * state / animation clip has been played.
 * 
 * WARNING:
 * Currently this does not take into account Transition Animations between states, so if you
 * go A -> B -> A -> C it will INCORRECTLY count it as A played 2 times.
 */
public class SetAnimParameterAfterNumPlays : StateMachineBehaviour
{
	//=====================================================================
	// Public Members
	//=====================================================================
	public StateTypes m_StateType;

	public SupportedParamTypes m_ParameterType;

	public TrackingScope m_TrackingScope;

	public string	m_StatePath;
	public string	m_ParameterName;

	public int		m_NumPlaysToTrigger;

	public string	m_Value;

	public SupportedPersistentDataStorageKeys m_PersistentDataKey = SupportedPersistentDataStorageKeys.Invalid;

	//=====================================================================
	// Private Members
	//=====================================================================

	//how many times we've played each animation
	private static Hashtable	m_pTracker = new Hashtable();

	/// <summary>
	/// Both tables are static and shared by every instance. Counts are keyed by state path hash, so
	/// behaviours tracking the same path share one count per scope.
	/// </summary>
	private static Hashtable	m_pGameScopeTracker = new Hashtable();

	private int m_nParameterNameHash;

	private int m_nStatePathHash;

	/// <summary>
	/// Per-instance count; neither clear method resets it.
	/// </summary>
	private int m_nLocalTrackingInt;

	//=====================================================================
	// Logging
	//=====================================================================
	private static readonly LogEmitter s_Log = new LogEmitter( LogGroups.Animation, "SetAnimParameterAfterNumPlays" );

	public void OnEnable()
	{
		m_nParameterNameHash = Animator.StringToHash( m_ParameterName );
		m_nStatePathHash = Animator.StringToHash( m_StatePath );
	}
	
	//=====================================================================
	// ANIMATOR EVENTS
	//=====================================================================
	public override void OnStateMachineEnter( Animator pAnimator, int nStateMachinePathHash )
	{
		base.OnStateMachineEnter( pAnimator, nStateMachinePathHash );

		if( m_StateType == StateTypes.StateMachine &&
		    nStateMachinePathHash == m_nStatePathHash )
		{
			IncCounter( pAnimator );
		}
	}

	public override void OnStateEnter( Animator pAnimator, AnimatorStateInfo oStateInfo, int nLayerIndex )
	{
		base.OnStateEnter( pAnimator, oStateInfo, nLayerIndex );

		// A path hash of zero counts every state entry, whatever m_StateType is.
		if( ( m_StateType == StateTypes.AnimState &&
			  oStateInfo.fullPathHash == m_nStatePathHash ) || 
			  m_nStatePathHash == 0 )	//check for if we should track any ganim state
		{
			IncCounter( pAnimator );
		}
	}

	private void IncCounter( Animator pAnimator )
	{
		int itimesPlayed = 0;
		string keyToUse = string.Empty;

		switch( m_TrackingScope )
		{
		case TrackingScope.ThisSession:
			// Counts are boxed ints in a Hashtable, and a missing key starts at zero.
			if( !m_pTracker.ContainsKey( m_nStatePathHash ) )
			{
				m_pTracker.Add( m_nStatePathHash, 0 );
			}
			itimesPlayed = ( int )m_pTracker[m_nStatePathHash];
			itimesPlayed++;
			break;

		case TrackingScope.ThisGame:
			if ( !m_pGameScopeTracker.ContainsKey( m_nStatePathHash ) )
			{
				m_pGameScopeTracker.Add( m_nStatePathHash, 0 );
			}
			itimesPlayed = ( int )m_pGameScopeTracker[m_nStatePathHash];
			itimesPlayed++;
			break;

		case TrackingScope.ThisInstance:
			itimesPlayed = m_nLocalTrackingInt;
			itimesPlayed++;
			break;

		case TrackingScope.AllSessions:

			switch( m_PersistentDataKey )
			{
			// AllSessions counts are stored under the persistent key, not the path, so every path
			// using that key shares one count.
			case SupportedPersistentDataStorageKeys.NormanLineClearCounter:
				keyToUse = "NormanLineClearCounter";
				break;
			default: 
				s_Log.Error( "IncCounter", "Attempted to init an unsupported PersistentDataStorageKey.");
				return;
			}
			// now get how many times we've played this
			itimesPlayed = ZUserKeys.GetInt( keyToUse, 0 );     
			itimesPlayed++;   
			break;

		// An unsupported scope leaves the count at zero and stores nothing. The parameter is then
		// set only if m_NumPlaysToTrigger is zero or less.
		default:
			s_Log.Error( "IncCounter","Unsupported tracking scope.");
			break;
		}
		// From the threshold onward, every play sets the parameter again.
		if( itimesPlayed >= m_NumPlaysToTrigger )
		{
			SetParameter( pAnimator );
		}
		// Storing stops once the count passes the threshold, so the stored value never exceeds it.
		// Example: with a threshold of 3, plays store 1, 2, 3. The fourth play computes 4 and sets
		// the parameter, but stores nothing, leaving 3.
		if( itimesPlayed <= m_NumPlaysToTrigger )
		{
			switch( m_TrackingScope )
			{
			case TrackingScope.ThisSession:
				m_pTracker[m_nStatePathHash] = itimesPlayed;
				break;
			case TrackingScope.ThisGame:
				m_pGameScopeTracker[ m_nStatePathHash ] = itimesPlayed;
				break;

			case TrackingScope.ThisInstance:
				m_nLocalTrackingInt = itimesPlayed;
				break;

			case TrackingScope.AllSessions:
				ZUserKeys.SetInt( keyToUse, itimesPlayed );
				break;
			default: break;
			}
		}
	}


	private void SetParameter( Animator pAnimator )
	{
		// A value that fails to parse leaves the parameter untouched. Trigger ignores m_Value.
		switch( m_ParameterType )
		{
		case SupportedParamTypes.Float:
			float fValue;
			if( float.TryParse( m_Value, out fValue ) )
			{
				pAnimator.SetFloat( m_nParameterNameHash, fValue );
			}
			break;

		case SupportedParamTypes.Int:
			int nValue;
			if( int.TryParse( m_Value, out nValue ) )
			{
				pAnimator.SetInteger( m_nParameterNameHash, nValue );
			}
			break;

		case SupportedParamTypes.Bool:
			bool bValue;
			if( bool.TryParse( m_Value, out bValue ) )
			{
				pAnimator.SetBool( m_nParameterNameHash, bValue );
			}
			break;

		case SupportedParamTypes.Trigger:
			pAnimator.SetTrigger( m_nParameterNameHash );
			break;
		}
	}

	//=====================================================================
	// PUBLIC STATIC METHODS
	//=====================================================================
	public static void ClearTrackingData()
	{
		// Clears only the ThisSession counts.
		m_pTracker.Clear();
	}

	public static void ClearGameTrackingData()
	{
		m_pGameScopeTracker.Clear();
	}

	//=====================================================================
	// DEFINITION
	//=====================================================================
	public enum StateTypes
	{
		Invalid = -1,

		/// <summary>
		/// A State Machine in the Animator
		/// </summary>
		StateMachine = 0,

		/// <summary>
		/// An Animation State
		/// </summary>
		AnimState,
	}

	public enum SupportedParamTypes
	{
		Invalid = -1,
		Float = 0,
		Int,
		Bool,
		Trigger,
	}

	public enum TrackingScope
	{
		Invalid = -1,
		ThisSession,   //tracked over one application "start" to "stop"
		ThisInstance,  //within the lifetime of one instance of a class.  For example within one state machine exit to re-entry 
		AllSessions,    //persistent across multiple starts/stops
		ThisGame
	}

	public enum SupportedPersistentDataStorageKeys
	{
		Invalid = -1,
		NormanLineClearCounter = 0,
	}
}
