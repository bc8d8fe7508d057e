/*
 * Scales a sprite so its bounds fit a block of puzzle cells. Both static methods take, per axis,
 * the ratio of the cell span (piece spacing times cell count) to the sprite size. They swap width
 * and height when the local Z rotation is about 90 or 270 degrees. They then use the smaller ratio
 * for a uniform fit, or each ratio separately to stretch. PerformScaleFit also scales the spacing
 * by the puzzle scale and divides by the parent's lossy scale, while PerformScaleFitLocalSpace
 * writes the ratios straight to localScale. Start fits to a single cell when enabled.
 */
using UnityEngine;

public class FitSpriteToPuzzleGridSpace : MonoBehaviour
{
	public enum FitMethod
	{
		LargestDim,
		Stretch,
	}

	// Fields
	public SpriteRenderer m_SpriteRenderer;
	public FitMethod m_FitMethod = FitMethod.LargestDim;
	public bool m_PerformFitOnStart = true;
	public float m_PostScale = 1.0f;
	public bool m_LocalSpaceOnly = true;

	// Methods

	private void Start() {
		if (this.m_PerformFitOnStart) {
			if (this.m_LocalSpaceOnly)
				FitSpriteToPuzzleGridSpace.PerformScaleFitLocalSpace(this.m_SpriteRenderer, this.m_FitMethod, 1, 1, this.m_PostScale);
			else
				FitSpriteToPuzzleGridSpace.PerformScaleFit(this.m_SpriteRenderer, this.m_FitMethod, 1, 1, this.m_PostScale);
		}
	}

	public static void PerformScaleFit(SpriteRenderer pSpriteRenderer, FitMethod eFitMethod, int nCellCountWidth, int nCellCountHeight, float fPostScale = 1.0f) {
		if (pSpriteRenderer == null || pSpriteRenderer.sprite == null)
			return;

		Vector3 vPuzzleSpace = Puzzle.get.m_PieceSpacing * Puzzle.get.fPuzzleScale;

		Transform transSpriteRenderer = pSpriteRenderer.gameObject.transform;
		Bounds largestSpriteBounds = pSpriteRenderer.sprite.bounds;

		float fSpriteWidth = largestSpriteBounds.size.x;
		float fSpriteHeight = largestSpriteBounds.size.y;

		// A quarter-turned sprite lays its height along the horizontal, so width and height are
		// swapped before fitting.
		float fZRotInDegrees = Mathf.Abs( transSpriteRenderer.localRotation.eulerAngles.z ); 
		if( Mathf.Approximately( fZRotInDegrees, 90.0f ) || Mathf.Approximately( fZRotInDegrees, 270.0f ) )
		{
			float fTempSwap = fSpriteHeight;
			fSpriteHeight = fSpriteWidth;
			fSpriteWidth = fTempSwap;
		}

		float fFitWidth = ( vPuzzleSpace.x * nCellCountWidth ) / fSpriteWidth;
		float fFitHeight = ( vPuzzleSpace.y * nCellCountHeight ) / fSpriteHeight;

		Vector3 vLossyScale = transSpriteRenderer.lossyScale;

		switch (eFitMethod) {
		case FitMethod.LargestDim:
			// Min keeps the whole sprite inside the cells. Example: spacing (1,1), sprite 2 by
			// 0.5, one cell: the ratios are 0.5 and 2, so LargestDim scales both axes by 0.5 and
			// the sprite spans 1 by 0.25, while Stretch uses 0.5 and 2 and it spans 1 by 1.
			float fBestFit = Mathf.Min( fFitWidth, fFitHeight );
			vLossyScale.x = fBestFit;
			vLossyScale.y = fBestFit;
			break;
		case FitMethod.Stretch:
		default:
			vLossyScale.x = fFitWidth;
			vLossyScale.y = fFitHeight;
			break;
		};
			
		Vector3 vFinalScale = new Vector3( );
		// Dividing by the parent's lossy scale turns the wanted world scale into a local scale, so
		// the sprite must have a parent; Z keeps its current world scale.
		vFinalScale.x = vLossyScale.x / transSpriteRenderer.parent.lossyScale.x * fPostScale;
		vFinalScale.y = vLossyScale.y / transSpriteRenderer.parent.lossyScale.y * fPostScale;
		vFinalScale.z = vLossyScale.z / transSpriteRenderer.parent.lossyScale.z * fPostScale;

		transSpriteRenderer.localScale = vFinalScale;
	}

	public static void PerformScaleFitLocalSpace(SpriteRenderer pSpriteRenderer, FitMethod eFitMethod, int nCellCountWidth, int nCellCountHeight, float fPostScale = 1.0f) {
		if (pSpriteRenderer == null || pSpriteRenderer.sprite == null)
			return;

		Vector3 vPuzzleSpace = Puzzle.get.m_PieceSpacing;

		Transform transSpriteRenderer = pSpriteRenderer.gameObject.transform;
		Bounds largestSpriteBounds = pSpriteRenderer.sprite.bounds;

		float fSpriteWidth = largestSpriteBounds.size.x;
		float fSpriteHeight = largestSpriteBounds.size.y;

		float fZRotInDegrees = Mathf.Abs( transSpriteRenderer.localRotation.eulerAngles.z ); 
		if( Mathf.Approximately( fZRotInDegrees, 90.0f ) || Mathf.Approximately( fZRotInDegrees, 270.0f ) )
		{
			float fTempSwap = fSpriteHeight;
			fSpriteHeight = fSpriteWidth;
			fSpriteWidth = fTempSwap;
		}

		float fFitWidth = ( vPuzzleSpace.x * nCellCountWidth ) / fSpriteWidth;
		float fFitHeight = ( vPuzzleSpace.y * nCellCountHeight ) / fSpriteHeight;

		// Starting from one leaves Z at fPostScale after the multiply.
		Vector3 vLossyScale = Vector3.one;

		switch (eFitMethod) {
		case FitMethod.LargestDim:
			float fBestFit = Mathf.Min( fFitWidth, fFitHeight );
			vLossyScale.x = fBestFit;
			vLossyScale.y = fBestFit;
			break;
		case FitMethod.Stretch:
		default:
			vLossyScale.x = fFitWidth;
			vLossyScale.y = fFitHeight;
			break;
		};
			
		vLossyScale *= fPostScale;

		transSpriteRenderer.localScale = vLossyScale;
	}
}
