/*
 * A pooled, animated score pop-up. Pool.Set takes an instance, reparents it to the puzzle canvas,
 * and positions, colours and animates it. OnAnimationComplete deactivates it, which returns it to
 * the pool.
 */
using UnityEngine;

using TMPro;

using leash.game.localization;

public class UIScorePop : ZPooledGameObject
{
	public class Pool : ZPool
	{
		public Pool( UIScorePop prefab, Transform tParent ) : base( prefab.gameObject, tParent, 0, false )
		{
		}

		protected override void build ( ZPooledGameObject zp )
		{
			// Saves the local position and restores it after base.build, undoing any change the
			// base build makes to it.
			Vector3 v = zp.transform.localPosition;
			base.build(zp);
			zp.transform.localPosition = v;
		}


		public void Set( Vector3 vPosition, int nScore, Color pieceColor, Material fxMaterial )
		{
			UIScorePop s = (UIScorePop)Get();
			s.transform.SetParent(Puzzle.get.m_canvas.transform);

			// The prefab's local position acts as an offset: a position of (100,200,0) with a
			// prefab offset of (0,40,0) gives (100,240,0).
			s.transform.position = (vPosition + m_prefab.transform.localPosition);
			s.Set( nScore, pieceColor, fxMaterial );
		}
	}
	public TextMeshProUGUI m_ScoreLabel;
	public int m_ScoreStep;
	public Animation m_Animation;
	public float m_AlphaValue;

	void Set( int nScore, Color pieceColor, Material fxMaterial )
	{
        if( m_ScoreLabel != null )
		{
            m_ScoreLabel.text = PetsLocalization.FormatNumber( nScore );
            m_ScoreLabel.color = pieceColor;
        }

		if( m_Animation != null )
		{
			m_Animation.Play();
		}
    }

	public void OnAnimationComplete()
	{
		deactivate();
	}
}
