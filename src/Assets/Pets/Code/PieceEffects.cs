/*
 * Describes and plays the audio and visual effects for puzzle pieces, board spots, icons and plain
 * objects. PlayEffect runs the steps in this order: sound event, spawned FX prefab, particle pop,
 * animation clip, object swap. The PlayXEffect wrappers only choose the transform, colour and
 * piece type to pass in. When a caller passes an Instance, it receives the spawned FX object so
 * the caller can destroy it later. PlayEffect also moves RepeatTime forward; PlayBoardSpotEffect
 * neither does that nor plays the animation.
 */
using System;
using leash.core.subsystems;
using UnityEngine;

[Serializable]
public class PieceObjectSwap
{
	public GameObject m_swapOff;
	public GameObject m_swapOn;
}

[Serializable]
public class SoundEffect
{
	// Whether or not to play a sound
	public bool m_playSound;
	public string m_soundName;
};


[Serializable]
public class PieceEffect 
{
	public bool m_FxAffectedByPieceAnim;
	public bool m_FxAsChild;

	public GameObject m_FX;
	public ParticlePop m_ParticlePopFX;
	
	public AnimationClip m_animClip;
	public PuzzlePiece.eAnimLayers m_pieceAnimLayer;

	public BoardEffect m_boardEffect;
	public SoundEffect m_sound;

	public PieceObjectSwap m_swap;
	public float m_duration;  // The duration that this effect will take to complete

	public bool m_WaitForBoardEffect;
	public bool WaitForPieceDone { get; private set; }
	
	public bool m_DoesRepeat;
	float	m_RepeatTime;
	public float RepeatTime { get { return m_RepeatTime; } }
	public float m_RepeatWait;

	public float animDuration { get; set; }

	public PieceEffect() 
	{ 
		WaitForPieceDone = false; 
		// No field has been assigned when this runs, so m_duration is 0 here and RepeatTime starts
		// at 0.
		m_RepeatTime = -m_duration;
	}

	/// <summary>
	/// Copies only the FX, particle, clip, board, sound, swap, duration and wait-for-board fields;
	/// SoundEffect and PieceObjectSwap are classes, so both copies share the same objects. A null
	/// source leaves every field at its default.
	/// </summary>
	public PieceEffect( PieceEffect pe )
	{
		if( pe != null )
		{
			m_FX = pe.m_FX;
			m_ParticlePopFX = pe.m_ParticlePopFX;
			m_animClip = pe.m_animClip;
			m_boardEffect = pe.m_boardEffect;
			m_sound = pe.m_sound;
			m_swap = pe.m_swap;
			m_duration = pe.m_duration;
			m_WaitForBoardEffect = pe.m_WaitForBoardEffect;
			WaitForPieceDone = false;
		}
		// For example, a copied duration of 0.5 gives a RepeatTime of -0.5, which is already in
		// the past.
		m_RepeatTime = -m_duration;
	}

	/// <summary>
	/// Holds the FX object spawned by PlayFX so the owner can remove it. Destroy clears the
	/// reference, so calling it twice does nothing more.
	/// </summary>
	public class Instance
	{
		public GameObject m_fx;

		public void Destroy()
		{
			if( m_fx != null )
			{
				ZDestroy.Destroy( m_fx );
			}
			m_fx = null;
		}
	}

	public void PlayEffect( GameObject go, Transform t, Color color, PuzzlePiece.eMatchingPieceType ePieceType = PuzzlePiece.eMatchingPieceType.none, Instance instance = null )
	{
		// For example, with Time.time 10, duration 1.5 and wait 0.5, RepeatTime becomes 12.
		m_RepeatTime = Time.time + m_duration + m_RepeatWait;

		PlaySound();
		PlayFX( t, color, ePieceType, instance );
		// The particle pop needs a world position, so it is skipped when no transform is given.
		if( t != null )
		{
			PlayPiecePopFX( t.position, color );
		}
		PlayAnim( go );
		PlaySwap();
	}

	public void PlayPieceEffect( PuzzlePiece pp, Instance instance = null  )
	{
		// When the FX must follow the piece's animation, it is attached to animAttach instead of
		// the piece root.
		Transform t = ( m_FxAffectedByPieceAnim == true ) ? pp.animAttach : pp.transform;
		PlayEffect( pp.gameObject, t, pp.m_FXColor, pp.m_MatchingPieceType, instance );
	}

	public void PlayIconEffect( GameObject go, PuzzlePiece ppPrefab, Instance instance = null )
	{
		PlayEffect( go, go.transform, ppPrefab.m_FXColor, ppPrefab.m_MatchingPieceType, instance );
	}

	public void PlayGameObjectEffect( GameObject go, Color color, Instance instance = null )
	{
		PlayEffect( go, go.transform, color, PuzzlePiece.eMatchingPieceType.none, instance );
	}

	/// <summary>
	/// Same steps as PlayEffect but without the animation clip and without updating RepeatTime.
	/// </summary>
	public void PlayBoardSpotEffect( BoardSpot bs, Color color, PuzzlePiece.eMatchingPieceType ePieceType = PuzzlePiece.eMatchingPieceType.none, Instance instance = null )
	{
		PlaySound();
		PlayFX( bs.transform, color, ePieceType, instance );
		if( bs.transform != null )
		{
			PlayPiecePopFX( bs.transform.position, color );
		}
		PlaySwap();
	}

	public void PlayFX( Transform t, Color color, PuzzlePiece.eMatchingPieceType ePieceType, Instance instance  )
	{
		if( m_FX == null )
		{
			return;
		}

		// m_FxAsChild is passed so the prefab can be built under t rather than only placed at it.
		GameObject go = Prefabber.Build( m_FX, t, m_FxAsChild );

        PieceTypeEffect pf = go.GetComponent<PieceTypeEffect>();
		if( pf != null )
		{
            pf.Play(ePieceType);
		}

		// Unity's bool conversion on go treats a null or destroyed object as false, so no tint is
		// applied then.
		FxTintColor tintColor = ( go ) ? go.GetComponent<FxTintColor>() : null;
		if( tintColor != null )
		{
			tintColor.SetColor( color );
		}

		// Only the latest spawned FX is stored; an earlier reference in the same Instance is
		// overwritten without being destroyed.
		if( instance != null )
		{
			instance.m_fx = go;
		}
	}

	public void PlayPiecePopFX( Vector3 vPosition, Color color )
	{
		if( m_ParticlePopFX == null )
		{
			return;
		}

		ParticlePopManager.get.PlayPop( m_ParticlePopFX, vPosition, color );
	}

	public void PlayAnim( GameObject go )
	{
		if( go == null ||
		    m_animClip == null )
		{
			return;
		}

		// first try the PuzzlePiece component since we built this dynamically
		PuzzlePiece pp = go.GetComponent<PuzzlePiece>();
		if( pp != null )
		{
			// Play the animation.
			pp.PlayAnim( m_animClip, true, m_pieceAnimLayer );
		}
		// otherwise, we need to create an animated object
		else
		{
			// Without a PuzzlePiece, an Animation is looked for first on go, then on its parent.
			// If neither has one, a new "AnimParent" object is put between go and its old parent
			// so the clip has something to play on.
			Animation anim = go.GetComponent<Animation>();
			if( anim == null )
			{
				anim = ( go.transform.parent != null ) ? go.transform.parent.GetComponent<Animation>() : null;
				if( anim == null )
				{
					//create a new parent...
					GameObject parent = new GameObject( "AnimParent" );
                    anim = parent.AddComponent<Animation>();
                    parent.transform.parent = go.transform.parent;
					go.transform.SetNewParentPreserveLocal( parent.transform );
				}
			}

			// The clip is registered under its own name and then played by that name.
			anim.AddClip( m_animClip, m_animClip.name );
			anim.Play( m_animClip.name );
		}

		// The animDuration is used by CascadeMode when calculating when a clear is over
		animDuration = m_animClip.length;
	}

	public void PlaySound()
	{
		if( m_sound == null ) 
			return;

		// The sound is not played directly; it is raised as a PlaySoundEvent only when m_playSound
		// is set.
		if( m_sound.m_playSound )
		{
			ZEventSystem.Raise( new PlaySoundEvent( m_sound.m_soundName ) );
		}
	}

	/// <summary>
	/// Turns off m_swapOff before turning on m_swapOn, so if both point to the same object it ends
	/// up active.
	/// </summary>
	public void PlaySwap()
	{
		if( m_swap == null ) 
			return;
		if( m_swap.m_swapOff != null )
		{
			m_swap.m_swapOff.SetActive( false );
		}
		if( m_swap.m_swapOn != null )
		{
			m_swap.m_swapOn.SetActive( true );
		}
	}
};
