using UnityEngine;

public class PuzzlePresentationEvent : ZGameEvent
{
	/// <summary>
	/// Several values come in Start/Finish or On/Off pairs, each raised as its own event.
	/// </summary>
	public enum types
	{
		IntroStart,
		IntroComplete,
		IntroFTUEComplete,
		
		IntroObjectivePresentationStart,
		IntroObjectivePresentationFinish,

		PowerupPregameStart,
        PowerupPregameFinish,

        FTUEDialogOn,
        FTUEDialogOff,

        PowerupFTUESelect,

        PowerupActivationStart,
        PowerupActivationFinish,

		BoardEntryStart,
		BoardEntryFinish,
		
		RoundOverRemainingMoves,
		RoundOverLastCall,
		
		RoundOverGoalAchieved,
		RoundOverGoalFailed,
		
		PowerupIndividualPregameStart,
		
		PowerupHammerStart,
		PowerupHammerCancelSelect,
		PowerupHammerSmash,
		PowerupHammerAbort,
 		
		PowerupSpatulaStart,
		PowerupSpoonStart,
		PowerupTossToBoard,

		PowerupWhiskStart,
		PowerupMixerStart,
		PowerupMixerCancelSelect,
	
		DoggySpawnComplete,		//from board destroy events when no proper matches, doggy cookie event happens
		DoggySpawnSpawn,		//final signal to spawn off a cookie, should coincide
								//toss and doggy created (as opposed to just a doggy created, some doggies have
								//other origins

        MovesLeftRewardsBegin,

		LevelUnlock,

        ChainBoosterCreated,

        ReactionTextCreated,
        PieceAnimateToHUD,

        BoughtMoreMoves,
        DeclinedMoreMoves,

        RoundOverAwardBonusMoves,
    }

    /// <summary>
    /// Callers that omit dimmer get m_dimmer set to true, so pass false to leave it off.
    /// </summary>
    public PuzzlePresentationEvent(types e, bool dimmer = true)
    {
        type = e;
        m_dimmer = dimmer;
    }


	public types type { get; private set; }
	
	/// <summary>
	/// Unlike type, this is a public field, so listeners can change it after construction.
	/// </summary>
	public bool m_dimmer;   
}
