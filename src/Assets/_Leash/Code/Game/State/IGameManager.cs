/*
 * Declares the game state subsystem: the previous, current and transitioning eStates, the selected
 * level and chapter, the quality level and the current tile set index. SetSelected picks a level,
 * Next advances, and QualitySelector takes a normal and a low variant of any type.
 */
using System;
using leash.core.subsystems;
using leash.game.progress;
using leash.game.state;

namespace leash.game
{
	public interface IGameManager : ISubsystem
	{
		eStates prevState { get; }
		eStates gameState { get; }
		eStates TransitioningToState { get; }
		string selectedLevelAndName { get; }
		LevelRuntime SelectedLevelRuntime { get; }
		ChapterRuntime SelectedChapterRuntime { get; }
		CommonLevelSetRes levelSetPrefabs { get; }
		eQuality qualityLevel { get; }
		PowerupInventoryEvent powerupInventory { get; }
		int CurrentTileSet { get; } // Index in Common Set

		string GetStateHistoryString(int nLimit = 12);
		void SetSelected(LevelRuntime linfo);
		void Next();
		void ResetMainCam();
		T QualitySelector<T>(T normal, T low);
		eStates CalcPostPuzzleState();
		void OnGameReset(int newValue);
	}
}
