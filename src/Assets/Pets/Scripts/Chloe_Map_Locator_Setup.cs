using UnityEngine;

/// <summary>
/// Script to start the intro of Chloe's character on the map. This script needs to go on the
/// Chloe_Locator object
/// </summary>
public class Chloe_Map_Locator_Setup : MonoBehaviour
{
    private void Start()
    {
        //seect the puzzle character sript
        Puzzle_Character puzzleCharacter = gameObject.GetComponentInChildren<Puzzle_Character>();

        // Needs a Puzzle_Character on this object or a child. StartIntro is fired once, in Start.
        puzzleCharacter.Trigger(Puzzle_Character.StateTypes.StartIntro);
    }
}
