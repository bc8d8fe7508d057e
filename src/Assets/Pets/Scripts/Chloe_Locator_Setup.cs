using leash.core.logging;
using UnityEngine;

/// <summary>
/// To set up the necessity where Chloe's character asset will need to know where each of the two locators are in
/// the scene
/// </summary>
public class Chloe_Locator_Setup : MonoBehaviour
{
    //the waiting locator
    public GameObject m_ObjectiveProgressWaitLocator;

    //the eating locator
    public GameObject m_ObjectiveProgressEatLocator;

    private void Start()
    {
        //get the puzzle character script on the character asset
        Puzzle_Character puzzleCharacter = gameObject.GetComponentInChildren<Puzzle_Character>();
        // Requires a Puzzle_Character on this object or a child. The locators are copied once in
        // Start, so changing these fields later does not reach the character.
        StaticLogEmitter.Assert(puzzleCharacter != null, leash.core.logging.LogGroups.Game, "Chloe_Locator_Setup", "Start", "Unable to find puzzle character under chloe_locator_setup script. required");

        //give the script the game objects
        puzzleCharacter.m_ObjectiveProgressInfo.m_WaitLocation = m_ObjectiveProgressWaitLocator;
        puzzleCharacter.m_ObjectiveProgressInfo.m_EatLocation = m_ObjectiveProgressEatLocator;
    }
}
