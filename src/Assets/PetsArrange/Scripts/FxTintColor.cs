/*
 * Sets _TintColor on a list of renderers. The colour comes either from the FX colour of the puzzle
 * piece at this object's board position or from a caller. Each enable clears m_bColorSet and
 * starts a coroutine that retries TrySetColor once per frame until the lookup succeeds or an
 * explicit setter has raised the flag. SetColor and TrySetColor use a new MaterialPropertyBlock.
 * The Direct methods write through renderer.material, which gives each renderer its own material
 * instance, and OnDestroy destroys those instances.
 */
using UnityEngine;
using System.Collections;

public class FxTintColor : MonoBehaviour
{
    public bool m_MainColor = false;
    public Renderer[] m_Renderers;
    private bool m_bColorSet = false;

    void OnEnable()
    {
        // Cleared so that every enable resolves the colour again unless a setter runs first.
        m_bColorSet = false;
        StartCoroutine(crSetColor());
    }

    //
    // Coroutines
    //

    IEnumerator crSetColor()
    {
        bool setSuccessful;
        do {
            // Waits a frame before each attempt, so the puzzle and its pieces get time to exist.
            yield return null;
            setSuccessful = TrySetColor();
        }
        while (!setSuccessful);
    }

    // Can set this arbitrarily
    public void SetColor(Color color)
    {
        MaterialPropertyBlock block = new MaterialPropertyBlock();
        block.Clear();
        block.SetColor("_TintColor", color);
        foreach (Renderer renderer in m_Renderers)
        {
            if (renderer != null)
            {
                renderer.SetPropertyBlock(block);
            }
        }

        // Raising the flag makes the pending coroutine stop on its next check, so the lookup does
        // not overwrite this colour.
        m_bColorSet = true;
    }

    // Can set this arbitrarily
    public void SetColorDirect(Color color)
    {
        foreach (Renderer renderer in m_Renderers)
        {
            // m_MainColor makes the same colour also drive the main _Color.
            if (m_MainColor)
            {
                renderer.material.SetColor("_Color", color);    
            }
            
            renderer.material.SetColor("_TintColor", color);
        }
        
        m_bColorSet = true;
    }

    // Can set this arbitrarily
    public void SetMultColorDirect(Color color)
    {
        // Does nothing unless m_MainColor is set.
        if (!m_MainColor)
        {
            return;
        }
        foreach (Renderer renderer in m_Renderers)
        {
            renderer.material.SetColor("_Color", color);
        }
    }

    void OnDestroy()
    {
        foreach (Renderer renderer in m_Renderers)
        {
            if (renderer != null && renderer.material != null)
            {
                // renderer.material returns the per-renderer instance, so destroying it releases
                // the copies that the Direct setters work on.
                Destroy(renderer.material);
            }
        }
    }

    /// <summary>
    /// Returns false to mean "try again next frame". It never sets m_bColorSet itself, but
    /// returning true ends the coroutine.
    /// </summary>
    private bool TrySetColor()
    {
        // If the color is already set, return true
        if (m_bColorSet)
        {
            return true;
        }

        // Get the puzzle
        Puzzle puzzle = Puzzle.@get;
        
        // If there is no puzzle, return false
        if (puzzle == null)
            return false;
        
        // Get the puzzle piece
        BoardSpot spot = puzzle.GetBoardSpot(puzzle.transform.worldToLocalMatrix.MultiplyPoint(transform.position));
        // The lookup used this object's position converted into the puzzle's local space. No spot
        // there means retry later.
        if (spot == null)
            return false;
        
        PuzzlePiece puzzlePiece = spot.puzzlePiece;
        
        // If no puzzle piece could be retrieved, return false
        if (puzzlePiece == null)
            return false;
        
        // Set the color
        MaterialPropertyBlock block = new MaterialPropertyBlock();
        block.Clear();
        // Each renderer gets the tint from the piece's m_FXColor.
        block.SetColor("_TintColor", puzzlePiece.m_FXColor);
        
        foreach (Renderer renderer in m_Renderers)
        {
            if (renderer == null)
                continue;
            
            renderer.SetPropertyBlock(block);
        }

        return true;
    }
}
