/*
 * Names the win-flow stages, numbered from 0 in declared order.
 */
namespace leash.game.winflowcontrol
{
	public enum WinFlowControlStage
	{
		ShowWinPopup,
		ShowBonusMovesPopup,
		ExistingCombosPlayOut,
		MovesBecomeCombos,
		BonusCombosPlayOut,
		FeedBackTextShowing,
		PrepForWinFlow
	}
}
