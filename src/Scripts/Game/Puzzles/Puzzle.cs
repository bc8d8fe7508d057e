/*
 * Runs a match-three puzzle round inside a Unity behaviour. The start coroutine builds the round's
 * event objects and board, waits for the screen wipe, places and scales the board, fills it, then
 * runs the objective, bonus-move, tutorial and pre-game powerup steps before starting the timer,
 * the simulation and player input. Board layout projects HUD viewport bounds into world space and
 * decides whether the board scrolls behind stencil clip bounds. OnEnable installs this instance
 * and the shared pool and particle statics and registers event listeners; OnDisable finalizes the
 * round and clears all of it again.
 */
using Assets.Pets.Scripts;
using leash.game;
using leash.game.ai;
using leash.game.ai.AICommon;
using leash.game.progress;
using leash.game.state;
using leash.game.cascadefeedback;
using leash.core;
using leash.core.subsystems;
using leash.core.behaviour;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using leash.game.ui;
using leash.game.logging;

public partial class Puzzle : BaseBehaviour
{
	IEnumerator crStartPlay()
	{
		// The moves and timer events are created here, so OnDisable treats a null movesEvent as a
		// round that never got this far.
		this.selectedList = new SelectionListEvent();
		this.movesEvent = new PuzzleMovesEvent(this.puzzleLevelData.PuzzleLevel);
		this.timerEvent = new PuzzleTimerEvent(this.puzzleLevelData.PuzzleLevel);

		MatchThree_Init();
		MatchThree_SetupBoard();

		StartCoroutine(MatchThree_crPieceSelector());

		// FirstOrDefault yields the type's default value when matchingTypes is empty.
		this.selectedList.SetLastMatchPrefab(this.matchingTypes.FirstOrDefault());
		this.m_sBackButtonFunction.Add("pause");

		IUIGlobal uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
		// The back button is disabled for 0.3 s, then the coroutine polls once per frame until the
		// UI wipe transition ends.
		uiGlobal.disableBackbutton(0.3f);
		while (uiGlobal.inWipe)
		{
			yield return null;
		}

		ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.IntroObjectivePresentationFinish));
		
		// Board placement must come before the round-start snapshot and the fill, because it sets
		// the board's scale and position.
		BoardEntryPres();
		var roundStartEvent = new PuzzleRoundStartEvent( this.puzzleLevelData.PuzzleLevel, PuzzleStateSnapshot.CreateSnapshotFromCurrentPuzzleState() );
		// The local handler runs before the event is raised, so this object's round state is set
		// before other listeners see the event.
		OnRoundStarted( roundStartEvent );
		ZEventSystem.Raise( roundStartEvent );

		yield return StartCoroutine(crFillBoard());
		yield return StartCoroutine(FinishMove());
		// This flag is cleared only after the first fill and its FinishMove have both completed.
		m_IgnoreSpecialPieceEffectsOnLevelLoad = false;
		// Input stays held through the objective popup and the bonus-move tick-up, and is released
		// only for the tutorial steps and popup that follow.
		HoldInput( m_GameHold );

		yield return StartCoroutine(crPresentObjectivePopup());

		LevelRuntime levelInfo = SubsystemContainerSingleton<GameSystems>.Get<IGameManager> ().SelectedLevelRuntime;
			
		// Extra moves are granted only when the selected level is both the last in its chapter and
		// an orange throne event level.
		if (levelInfo.IsLastLevelInChapter && levelInfo.IsOrangeThroneEventLevel) {
			var orangeThroneManager = SubsystemContainerSingleton<GameSystems>.Get<IOrangeThroneSystem> ();
			AnalyticsService.LogCustomEvent_OrangeThroneExtraMovesEarned (orangeThroneManager.AccumulatedMoves);

			yield return StartCoroutine (crTickMovesUpForOrangeThrone ());
		}
			
        EnableInput(m_GameHold);
		yield return StartCoroutine( crFTUE( this.puzzleLevelData.LevelRuntime.Tuning.FTUESteps ) );

		yield return StartCoroutine(crFTUEPopup(puzzleLevelData.LevelRuntime.Tuning.FtuePopupPrefab.LoadAsset<GameObject>()));

		// Input is held again so the powerup spawning below cannot overlap a player move.
		HoldInput(m_GameHold);
		ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.IntroFTUEComplete));
		ZEventSystem.Raise(new UIConnectorUpdateEvent());
		yield return StartCoroutine(crPowerupPresentation());
		// The timer starts only after pre-game powerups have been placed, so setup time is not
		// counted.
		StartCoroutine(crTimer());
        CheckSimStart(TestSetup.IsSimulating);
        EnableHintStart(true);
		StartCoroutine(crCheckDebugAutoComplete());
		EnableInput(m_GameHold);
        // The intro-complete event is raised only once every level blocker has been removed.
        yield return StartCoroutine(crWaitForLevelBlocker());
		ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.IntroComplete));
	}

	/// <summary>
	/// Adds the accumulated moves to the round's move count, then waits for the extra-moves reward
	/// animation to finish.
	/// </summary>
	IEnumerator crTickMovesUpForOrangeThrone(){
		var moves = SubsystemContainerSingleton<GameSystems>.Get<IOrangeThroneSystem> ().AccumulatedMoves;

		movesEvent.AddMoves (moves, false);

		var uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal> ();

		yield return StartCoroutine (uiGlobal.ShowDooberCluster (zFriendFlixUser.GiftTypes.ExtraMoves, moves));
	}
	
	/// <summary>
	/// After a 6 s delay, a debug auto-win takes priority over a debug auto-fail; with neither flag
	/// set, nothing happens.
	/// </summary>
	IEnumerator crCheckDebugAutoComplete()
	{
		yield return new WaitForSeconds(6f);
		if (TestSetup.Get.m_AutoWinLevel)
		{
			OnDebugQuestSuccess(0);
		}
		else if (TestSetup.Get.m_AutoFailLevel == true)
		{
			OnDebugQuestEnd(0);
		}
	}

	/// <summary>
	/// Builds the objective UI, tracks it, and polls each frame until the object is destroyed,
	/// which Unity's null check reports as null; skip and demo modes return at once.
	/// </summary>
	IEnumerator crPresentObjectivePopup()
	{
		if (TestSetup.Get.m_SkipPresentations || TestSetup.Get.m_DemoMode)
		{
			yield break;
		}
		ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.IntroObjectivePresentationStart));
		GameObject uiObjective = UIPrefabber.Build(m_UI.m_Objective);
		goTracker.Add(uiObjective);
		while (uiObjective != null)
		{
			yield return null;
		}
	}

	/// <summary>
	/// Raises the unlock event and polls each frame until a listener sets done; the coroutine does
	/// not end before that.
	/// </summary>
	IEnumerator crNewInGamePowerupPres()
	{
		UIPowerupUnlockEvent NewPUPresEvent = new UIPowerupUnlockEvent();

		ZEventSystem.Raise(NewPUPresEvent);

		while (!NewPUPresEvent.done)
			yield return null;
	}

	/// <summary>
	/// Maps a pre-game powerup id to a piece mod. Line clear picks row or column with even odds. An
	/// id that matches no case returns true without spawning anything.
	/// </summary>
	private bool SpawnModTypeAtRandomLocationHelper( string id, HashSet<PuzzlePiece> excludedPieces = null, PuzzlePiece ppOverride = null ) {
		bool retVal = true;

		switch( id ) {
		case "#Powerup_Pregame_Lineclear":
			if( UnityEngine.Random.value < 0.5 ) {
				retVal &= SpawnModTypeAtRandomLocation( PuzzlePieceMod.eTypes.RowClear,    excludedPieces, ppOverride );
			} else {
				retVal &= SpawnModTypeAtRandomLocation( PuzzlePieceMod.eTypes.ColumnClear, excludedPieces, ppOverride );
			}
			break;

		case "#Powerup_Pregame_Bomb":
			retVal &= SpawnModTypeAtRandomLocation( PuzzlePieceMod.eTypes.Bomb,        excludedPieces, ppOverride );
			break;

		case "#Powerup_Pregame_Colorbomb":
			retVal &= SpawnModTypeAtRandomLocation( PuzzlePieceMod.eTypes.ColorBomb,   excludedPieces, ppOverride );
			break;
		} // switch

		return retVal;
	} // SpawnModTypeAtRandomLocationHelper()

	/// <summary>
	/// Each selected pre-game powerup counts toward the powerups-used achievement even if no piece
	/// is found for it, but it is consumed only when the spawn succeeds.
	/// </summary>
	private IEnumerator crPowerupPresentation()
	{
		// Get list of pieces from the noshuffle locations to exclude attaching powerups to

		HashSet<PuzzlePiece> excludedPieces = new HashSet<PuzzlePiece>( puzzleLevelData.noShuffleCRPairs.Select( c => GetPiece( new CRPair( c ) ) ) );

		foreach( PowerupInventoryItem selectedPowerup in PreGamePowerupPanel.m_SelectedPowerups ) {
			AchievementTracker.Instance.UpdateAchievementProgressInPuzzle( AchievementInfo.AchievementType.PowerupsUsed, 1); // Track usage
			if(  SpawnModTypeAtRandomLocationHelper( selectedPowerup.getID, excludedPieces ) ) {
				UsePowerup( selectedPowerup );
			}
		} // foreach()

		// The static selection is cleared so the same powerups are not applied again in a later
		// round.
		PreGamePowerupPanel.m_SelectedPowerups.Clear( );
		yield break;
	} // crPowerupPresentation()

	/// <summary>
	/// Shuffles a copy of allPieces with the puzzle's own random sequence and returns the first
	/// piece that can be replaced and is not excluded; returns null and logs a warning when none
	/// qualifies.
	/// </summary>
	private PuzzlePiece GetRandomPieceToReplace( HashSet<PuzzlePiece> excludedPieces = null ) {
		PuzzlePiece retVal = null;

		// randomized list of all pieces
		List<PuzzlePiece> pieces = new List<PuzzlePiece>(allPieces);
		AIUtils.Shuffle (pieces, PuzzleRandomNumberSequence.Get ());

		// loop till we get a good piece
		foreach ( PuzzlePiece piece in pieces ) {
			if (CanReplacePieceWithSpecialPiece (piece)) {
				if (excludedPieces == null || !excludedPieces.Contains (piece)) {
					retVal = piece;
					break;
				}
			}
		}

		if (retVal == null) {
			Log.Warning( "GetRandomPieceToReplace", "Failed to find a boardspot for a mod" );
		}

		return retVal;
	} // GetRandomPieceToReplace()

	/// <summary>
	/// A non-null ppOverride is used directly, skipping both the exclusion set and the
	/// replaceability check. Returns false when no piece is found or no prefab exists for the mod
	/// type and colour.
	/// </summary>
	private bool SpawnModTypeAtRandomLocation( PuzzlePieceMod.eTypes eModType, HashSet<PuzzlePiece> excludedPieces = null, PuzzlePiece ppOverride = null ) {
		bool retVal = false;

		PuzzlePiece topPiece = ppOverride;

		// pick the piece to replace	
		if( topPiece == null ) {
			topPiece = GetRandomPieceToReplace( excludedPieces );

			// if we don't have one, bail out
			if (topPiece == null) {
				return retVal;
			}
		}

		// we have a valid piece so lets replace it
		PuzzlePiece ppPrefab = PuzzlePieceMod.GetPowerupPrefab( eModType, topPiece.m_MatchingPieceType );
		GameObject prefabModEffect = PuzzlePieceMod.GetPowerupMod( eModType );

		if( ppPrefab != null ) {
			PuzzlePiece newReplacementPiece =  ReplacePiece( topPiece.boardSpot, ppPrefab, m_PieceReplaceDoggyFX );

			if( prefabModEffect != null ) {
				newReplacementPiece.AttachSpecialPiece( prefabModEffect );
			}

			// The original piece's matching type is copied onto the new piece so its colour does
			// not change.
			newReplacementPiece.ChangeMatchingType( topPiece.m_MatchingPieceType );

			retVal = true;
		}
		return retVal;
	} // SpawnModTypeAtRandomLocation()

	/// <summary>
	/// In the FTUE path the powerup sends a use action for 1 and posts an analytics change of -1
	/// without expending it; otherwise it is expended and its coin and cash cost are recorded on
	/// the progress event.
	/// </summary>
	private void UsePowerup(PowerupInventoryItem inv)
	{
		this.movesEvent.AddPowerupUse( inv );

		IUIGlobal uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
		// Pre game powerups
		if (activeFTUE || uiGlobal.IsPregamePowerupFTUE())
		{
			uiGlobal.SetPregamePowerupFTUE(false);
			inv.sendEvent( PowerupInventoryItem.eActions.use, 1 );
			inv.PostAnalyticsUpdate(-1);
		}
		else
		{
			int cents = inv.expend();	// returns the actual CASH spend after discounts

			progressEvent.SpendCoinValue(inv.coinValuePerUse);
			progressEvent.AddPurchaseCents(cents);
		}
	}

	void OnOrientationChanged(ScreenOrientationChangeEvent e)
	{
		// On an orientation change the layout is rerun with the scene camera as the background
		// camera and the flag set, so the board's transform is left as it was.
		CalculatePuzzleBoardUsingBGCamera(ZEnvironment.@get.m_SceneCamera, true);
	}

	/// <summary>
	/// Fits the board into the HUD's puzzle viewport. It sets fPuzzleScale, vPuzzleWorld and
	/// vCamDepth, and when the environment defines all four puzzle corners it also places the
	/// stencil bounds and decides whether the board scrolls.
	/// </summary>
	public void CalculatePuzzleBoardUsingBGCamera(Camera pBGCamera, bool bOrientationChanged)
	{
		float borderOffset = 0.05f;
		PuzzleLevel level = puzzleLevelData.PuzzleLevel;
		UIGameHUD hud = UIGameHUD.@get;
		ZEnvironment env = ZEnvironment.@get;
		Camera unoccluded_sceneCam = env.m_SceneCamera;

		float z = unoccluded_sceneCam.transform.position.z;
		float vpXLeft = hud.viewPortPuzzleLeft.x;
		float vpXRight = hud.viewPortPuzzleRight.x;
		float vpYTop = hud.viewPortPuzzleTop.y;
		float vpYBottom = hud.viewPortPuzzleBottom.y;
		// The height is the number of map rows. The width is the spaces in the first row plus one,
		// so the row "a b c" gives 3 columns.
		int pieceCountHeight = level.m_Map.Count();
		int pieceCountWidth = level.m_Map[0].Count(f => f == ' ') + 1;

		Vector2 VP_Center = new Vector2(0.5f, (vpYTop + vpYBottom) / 2f);
		Vector2 VP_TopLeft = new Vector2(vpXLeft, vpYTop);
		Vector2 VP_TopRight = new Vector2(vpXRight, vpYTop);
		Vector2 VP_BottomLeft = new Vector2(vpXLeft, vpYBottom);
		Vector2 VP_BottomRight = new Vector2(vpXRight, vpYBottom);

		// The viewport corners below are cast this far along their camera rays to get world
		// positions.
		float distanceFromCamera = Mathf.Abs(z - unoccluded_sceneCam.nearClipPlane);

		Vector3 World_TopLeft = unoccluded_sceneCam.ViewportPointToRay(VP_TopLeft).GetPoint(distanceFromCamera);
		Vector3 World_TopRight = unoccluded_sceneCam.ViewportPointToRay(VP_TopRight).GetPoint(distanceFromCamera);
		Vector3 World_BottomLeft = unoccluded_sceneCam.ViewportPointToRay(VP_BottomLeft).GetPoint(distanceFromCamera);
		Vector3 World_BottomRight = unoccluded_sceneCam.ViewportPointToRay(VP_BottomRight).GetPoint(distanceFromCamera);

		// The narrower of the top and bottom widths and the shorter of the left and right heights
		// are used, so the board fits even if the projected area is not a rectangle.
		Vector2 World_Dist = new Vector2(Mathf.Min(World_TopRight.x - World_TopLeft.x, World_BottomRight.x - World_BottomLeft.x), Mathf.Min(World_TopLeft.y - World_BottomLeft.y, World_TopRight.y - World_BottomRight.y));
		World_Dist = unoccluded_sceneCam.transform.InverseTransformDirection(World_Dist);

		// Exploit Orientation:
		// set constraint limit % based upon horizontal vs. vertical orientation and the proportionality resulting from camera aspect ratio
		float widthConstraintLimit = (unoccluded_sceneCam.aspect >= 1.0f) ? 0.667f : 1.0f;
		float heightConstraintLimit = (unoccluded_sceneCam.aspect <= 1.0f) ? 0.667f : 0.7f;

		// With piece spacing (1,1), ViewWidth 9 and ViewHeight 9 in portrait, the space needed is
		// (9/1.0, 9/0.667) = (9, 13.5).
		Vector2 spacing = Vector2.Scale(m_PieceSpacing, new Vector2(level.m_ViewWidth / (widthConstraintLimit), level.m_ViewHeight / (heightConstraintLimit)));

		Vector2 scales = World_Dist.DividedBy(spacing);

		// With World_Dist (6,10) and spacing (9,13.5), scales are (0.667, 0.741), so the smaller
		// 0.667 is used and the board fits on both axes.
		fPuzzleScale = Mathf.Min(scales.x, scales.y);

		vPuzzleWorld = unoccluded_sceneCam.ViewportPointToRay(VP_Center).GetPoint(distanceFromCamera);

		bool useClippingBoard = false;
		if ((env.m_PuzzleTopLeft != null) && (env.m_PuzzleTopRight != null) && (env.m_PuzzleBottomLeft != null) && (env.m_PuzzleBottomRight != null))
		{
			Vector3 VPT_TopRight = pBGCamera.WorldToViewportPoint(env.m_PuzzleTopRight.position);
			Vector3 VPT_BottomLeft = pBGCamera.WorldToViewportPoint(env.m_PuzzleBottomLeft.position);

			// The target region is the overlap between the environment's puzzle corners and the
			// HUD viewport, in viewport coordinates.
			Vector2 VPT_Min = new Vector2 (Mathf.Max (VPT_BottomLeft.x, VP_BottomLeft.x), Mathf.Max (VPT_BottomLeft.y, VP_BottomLeft.y));
			Vector2 VPT_Max = new Vector2 (Mathf.Min (VPT_TopRight.x, VP_TopRight.x), Mathf.Min (VPT_TopRight.y, VP_TopRight.y));

			Vector3 Min_World = unoccluded_sceneCam.ViewportPointToRay(VPT_Min).GetPoint(distanceFromCamera);
			Vector3 Max_World = unoccluded_sceneCam.ViewportPointToRay(VPT_Max).GetPoint(distanceFromCamera);

			float vCalcPuzzle_Y = Min_World.y + ((Max_World.y - Min_World.y) / 2f);

			// Only the axis with the larger scale gets a ratio above 1, which shrinks that axis's
			// extent to match the uniform scale.
			float tempScaleY = (scales.x < scales.y) ? (scales.y / scales.x) : 1f;
			float tempScaleX = (scales.x > scales.y) ? (scales.x / scales.y) : 1f;
			float World_Puzzle_Y_ExtentY = (World_Dist.y * heightConstraintLimit) / (2f * tempScaleY);
			float World_Puzzle_Y_ExtentX = (World_Dist.x * widthConstraintLimit) / (2f * tempScaleX);

			// A map taller than its view, for example 12 rows in a 9-row view, gives 1.333, so the
			// extent grows past the visible area.
			float normPiecesHeightPerView = (float)pieceCountHeight / (float)level.m_ViewHeight;
			float normPiecesWidthPerView = (float)pieceCountWidth / (float)level.m_ViewWidth;
			float World_Puzzle_X_Extent = World_Puzzle_Y_ExtentX * normPiecesWidthPerView;
			float World_Puzzle_Y_Extent = World_Puzzle_Y_ExtentY * normPiecesHeightPerView;

			switch (env.m_PuzzlePosition)
			{
			case ZEnvironment.PuzzlePosition.Top:
				vCalcPuzzle_Y = Max_World.y - World_Puzzle_Y_Extent;
				break;
			case ZEnvironment.PuzzlePosition.Bottom:
				vCalcPuzzle_Y = Min_World.y + World_Puzzle_Y_Extent;
				break;
			case ZEnvironment.PuzzlePosition.Center:
				// noop
				break;
			default:
				Log.Error ("CalculatePuzzleBoardUsingBGCamera", "Unused puzzle position set: {0}", env.m_PuzzlePosition.ToString ());
				break;
			}
			float fixBorderWorldOffset = 0.01f;	// World offset to prevent unity frustum jitter bug
			float World_Puzzle_Left = World_TopRight.x + World_Puzzle_X_Extent - fixBorderWorldOffset;
			float World_Puzzle_Right = World_TopLeft.x - World_Puzzle_X_Extent + fixBorderWorldOffset;
			float World_Puzzle_Top = World_TopLeft.y - World_Puzzle_Y_Extent + fixBorderWorldOffset;
			float World_Puzzle_Bottom = World_BottomLeft.y + World_Puzzle_Y_Extent - fixBorderWorldOffset;

			Log.Assert ((World_Puzzle_Left < World_Puzzle_Right), "CalculatePuzzleBoardUsingBGCamera", "viewport X too small for puzzle, this should not happen as puzzle is scaled to fit in viewport");
			// When the clamp bottom lies above the clamp top, the board is taller than the space
			// available and it scrolls behind the stencils.
			var isClippedPuzzle = World_Puzzle_Bottom > World_Puzzle_Top;
			useClippingBoard = isClippedPuzzle;

			// Compute the clip boundaries regardless of whether the puzzle is being clipped or not.
			// This must be done each time because it depends on the puzzle size, which is computed at startup and then only recomputed on orientation change.
			m_BoardStencilTop.transform.position = new Vector3(0.0f, World_BottomLeft.y + (level.m_ViewHeight * m_PieceSpacing.y * fPuzzleScale) + borderOffset, 0.0f);
			m_BoardStencilBottom.transform.position = new Vector3(0.0f, World_BottomLeft.y - borderOffset, 0.0f);

			// The vertical centre from the position choice is held inside the limits computed
			// above.
			vCalcPuzzle_Y = Mathf.Clamp (vCalcPuzzle_Y, World_Puzzle_Bottom, World_Puzzle_Top);

			if( m_ScrollingOccluderContainer != null )
			{
				m_ScrollingOccluderContainer.gameObject.SetActive( isClippedPuzzle );
				if( isClippedPuzzle )
				{
					// This converts screen pixels to occluder rect units. With a 1920-unit rect on
					// a 960-pixel screen the factor is 2, so a 100-pixel gap becomes 200 units.
					float normalizedHeightToScale = this.m_ScrollingOccluderContainer.rect.height / Screen.height;
					Vector3 calcTopPos = unoccluded_sceneCam.WorldToScreenPoint( new Vector3( 0.0f, World_BottomLeft.y + (level.m_ViewHeight * m_PieceSpacing.y * fPuzzleScale) + borderOffset, vPuzzleWorld.z) );
					// This is the pixel gap from the top edge of the screen down to the top
					// stencil line; the occluder is resized only when the gap is positive.
					float calcTopHeight = Screen.height - calcTopPos.y;
					if( calcTopHeight > 0.0f )
					{
						calcTopHeight *= normalizedHeightToScale;
						m_ScrollingOccluderRectTop.sizeDelta = new Vector2( m_ScrollingOccluderRectTop.sizeDelta.x, calcTopHeight );
						m_ScrollingTeleporterOccluderRectTop.sizeDelta = new Vector2( m_ScrollingTeleporterOccluderRectTop.sizeDelta.x, calcTopHeight );

					}

					Vector3 calcBottomPos = unoccluded_sceneCam.WorldToScreenPoint( new Vector3( 0.0f, World_BottomLeft.y - borderOffset, vPuzzleWorld.z) );
					// Screen y counts up from the bottom, so the bottom stencil's screen y is
					// already its gap to the bottom edge.
					float calcBottomHeight = calcBottomPos.y;
					if( calcBottomHeight > 0.0f )
					{
						calcBottomHeight *= normalizedHeightToScale;
						m_ScrollingOccluderRectBottom.sizeDelta = new Vector2( m_ScrollingOccluderRectBottom.sizeDelta.x, calcBottomHeight );
						m_ScrollingTeleporterOccluderRectBottom.sizeDelta = new Vector2( m_ScrollingTeleporterOccluderRectBottom.sizeDelta.x, calcBottomHeight );
					}
				}
			}

			// These warnings only report overflow past the environment's region; the position is
			// not changed.
			if (vCalcPuzzle_Y + World_Puzzle_Y_Extent > env.m_PuzzleTopLeft.position.y)
				Log.Warning("CalculatePuzzleBoardUsingBGCamera", "Puzzle Board too large to fit in environment defined region, ignoring Top border");

			if (vCalcPuzzle_Y - World_Puzzle_Y_Extent < env.m_PuzzleBottomLeft.position.y)
				Log.Warning("CalculatePuzzleBoardUsingBGCamera", "Puzzle Board too large to fit in environment defined region, ignoring Bottom border");

			vPuzzleWorld = new Vector3(0.0f, vCalcPuzzle_Y, vPuzzleWorld.z);
		}

		// Only the depth along the camera's forward axis is kept from the board position in camera
		// space.
		Vector3 vCalcCamDepth = unoccluded_sceneCam.transform.InverseTransformPoint(vPuzzleWorld);
		vCalcCamDepth.x = 0.0f;
		vCalcCamDepth.y = 0.0f;

		vCamDepth = vCalcCamDepth;
		// Scale, position and scroll setup are applied only on the first layout; orientation
		// changes update depth and clipping state only.
		if (!bOrientationChanged)
		{
			transform.localScale = Vector3.one * fPuzzleScale;
			transform.position = vPuzzleWorld;
			if( useClippingBoard )
				m_ScrollForObjectiveScript.Setup(pieceCountHeight, m_PieceSpacing.y * fPuzzleScale, level.m_ViewHeight);
		}
		// The scroll script and the stencil container are switched on or off on every call,
		// including orientation changes.
		m_ScrollForObjectiveScript.enabled = useClippingBoard;
		UIGlobal.setActiveSafe( m_BoardStencilContainer, useClippingBoard );
	}

	/// <summary>
	/// Reports a point as clipped for the whole time the objective scroll animates. Otherwise, with
	/// the stencil inactive nothing is clipped, and with it active any point above the top stencil
	/// or below the bottom stencil is clipped.
	/// </summary>
	public bool IsScrollClipped(Vector3 vPoint)
	{
		if( m_ScrollForObjectiveScript.enabled && m_ScrollForObjectiveScript.IsAnimating() )
		{
			return true;
		}

		if( m_BoardStencilContainer.activeSelf == false )
		{
			return false;
		}

		if (vPoint.y > m_BoardStencilTop.transform.position.y)
			return true;
		if (vPoint.y < m_BoardStencilBottom.transform.position.y)
			return true;
		return false;
	}

	private void BoardEntryPres()
	{
		// The board layout runs between the entry start and finish events, so listeners of the
		// finish event see the final transform.
		ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.BoardEntryStart));
		CalculatePuzzleBoardUsingBGCamera( ZEnvironment.get.m_SceneCamera, false );
		ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.BoardEntryFinish));
	}

	IEnumerator crWaitForLevelBlocker()
	{
		while( m_pLevelBlocker.Count > 0 )
			yield return null;
	}

	/// <summary>
	/// Ticks once per second and skips ticks once the round is over or time has run out. Because
	/// timedOut stops later ticks, FinishMove is started only once, on the tick that first reaches
	/// the timeout.
	/// </summary>
	IEnumerator crTimer()
	{
		while( true )
		{
			yield return new WaitForSeconds(1.0f);
			if(roundOver || timerEvent.timedOut)
				continue;

			timerEvent.IncTimePlayed();

			if( timerEvent.timedOut )
			{
				StartCoroutine( FinishMove() );
			}
		}
	}

	/// <summary>
	/// The requested flag is always stored, but a simulation coroutine starts only if none has
	/// started and an AI brain could be created.
	/// </summary>
	public void CheckSimStart(bool bSimRequested)
	{
		bSim = bSimRequested;
		if( bSimStarted == false )
		{
			if( bSimRequested == true )
			{
				m_CurrentAI = CreateAIBrain();
				if( m_CurrentAI != null )
				{
					AILog.Info( "Puzzle.CheckSimStart", "Starting AI Simulation with AI type ({0}).", m_CurrentAI.GetType().ToString() );
					StartCoroutine( MatchThree_crSim() );
				}
				else
				{
					AILog.Warning( "Puzzle.CheckSimStart", "Can't start simulation with a null AI." );
				}
			}
		}
	}

	/// <summary>
	/// The wall is parked at 10000 on each local axis, out of view, until RevealEvilWalls moves it
	/// to the stored position; the appear sound plays at once.
	/// </summary>
	public void AddPendingEvilWall(GameObject gameObject, Vector3 localPosition)
	{
		gameObject.transform.localPosition = new Vector3(10000, 10000, 10000);

		PendingEvilWall pendingEvilWall = new PendingEvilWall();
		pendingEvilWall.evilWall = gameObject;
		pendingEvilWall.localPosition = localPosition;

		SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("sfx_squirrel_appear");

		m_PendingEvilWalls.Add(pendingEvilWall);
	}

	/// <summary>
	/// Walls destroyed before they were revealed fail Unity's null check and are skipped; the list
	/// is emptied afterwards either way.
	/// </summary>
	private void RevealEvilWalls()
	{
		for (int i = 0; i < m_PendingEvilWalls.Count; ++i)
		{
			PendingEvilWall pendingEvilWall = m_PendingEvilWalls[i];

			if (pendingEvilWall.evilWall != null)
			{
				pendingEvilWall.evilWall.transform.localPosition = pendingEvilWall.localPosition;
			}
		}

		m_PendingEvilWalls.Clear();
	}

	private struct PendingEvilWall
	{
		public GameObject evilWall;
		public Vector3 localPosition;
	}

	/// <summary>
	/// The wait adds kDefaultCloseCallDropsToys seconds to the simulation timeout, then picks debug
	/// success or quit with even odds.
	/// </summary>
	IEnumerator crRandomQuit()
	{
		yield return new WaitForSeconds((TestSetup.SimSetup.m_SimTimeOutMinutes * 60) + Puzzle.kDefaultCloseCallDropsToys);
		if(Random.Range(0,2) == 0)
		{
			OnDebugQuestSuccess(0);
		}
		else
		{
			PuzzleQuit();
		}
	}

	void OnEnable()
	{
		// Only one Puzzle is expected to be active; the static instance is overwritten after the
		// assert either way.
		Log.Assert(@get == null, "OnEnable", "Duplicate Puzzles?");

		@get = this;

		// Each listener is held in the bank, and OnDisable removes them all with RemoveAll.
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<InputStartEvent>(OnInputStartEvent),
			ZEventBank.Listener<InputMoveEvent>(OnInputMoveEvent),
			ZEventBank.Listener<InputStopEvent>(OnInputStopEvent),
			ZEventBank.Listener<InputGestureEvent>(OnInputGestureEvent),
			ZEventBank.Listener<UIMessageEvent>(OnUIMessageEvent),
			ZEventBank.Listener<AnimationConnectorEvent>(OnAnimationConnectorEvent),
			ZEventBank.Listener<PuzzlePieceMotionEvent>(OnPuzzlePieceMotionEvent),
			ZEventBank.Listener<GameStateEndingEvent>(OnGameStateEndingEvent),
			ZEventBank.Listener<PuzzlePieceDestroyed>(OnPuzzlePieceDestroyed),
			ZEventBank.Listener<PuzzlePieceCreated>( OnPuzzlePieceCreated ),
			ZEventBank.Listener<ModalDialogEvent>(OnModalDialogEvent),
			ZEventBank.Listener<StarterPackBoughtEvent>(OnStarterPackBoughtEvent),
			ZEventBank.Listener<ApplicationPauseEvent>(OnApplicationPauseEvent),
			ZEventBank.Listener<ApplicationQuitEvent>(OnApplicationQuitEvent),
			ZEventBank.Listener<CustomerServedEvent>(OnCustomerServedEvent),
			ZEventBank.Listener<BoardSpotEvent>(OnBoardSpotEvent),
			ZEventBank.Listener<UITimelockUnlockPurchasedEvent>(OnUITimelockUnlockPurchasedEvent),
			ZEventBank.Listener<MovesLeftRewardsEvent>(OnMovesLeftRewardsEvent),
			ZEventBank.Listener<UIPowerupButton.PressedEvent>(OnUIPowerupButtonPressedEvent),
			ZEventBank.Listener<ScreenOrientationChangeEvent>(OnOrientationChanged),
			ZEventBank.Listener<CoinsEarnedEvent>(OnCoinsEarnedEvent),
			ZEventBank.Listener<MecanimTracker.MecanimStateEvent>(OnMecanimStateEvent),
			ZEventBank.Listener<InGameFeedbackEvent>(OnInGameFeedbackEvent),
			ZEventBank.Listener<PowerupPurchaseResult>(OnPowerupPurchased),
			ZEventBank.Listener<IceBlockEvent>(OnIceBlockEvent)
		);

		// The pool and particle pop statics point at this round's managers until OnDisable sets
		// them back to null.
		GameObjectPools.@get = this.m_gameObjectManager;
		this.m_gameObjectManager.Setup(m_ObjectManagerObjects);

		ParticlePopManager popManager = new ParticlePopManager();
		ParticlePopManager.@get = popManager;
	}

	void OnDisable()
	{
		// If the round is being cleaned up without our knowledge, e.g. via an auto-unload
		// or by taking the user to the main menu, we must log it immediately.
		// Otherwise, the analytics logging code in OnRoundOver ends up operating on a null reference.
		if (this.movesEvent == null)
		{
			ZEventSystem.Raise( new PuzzleRoundOverEvent( this, PuzzleStateSnapshot.CreateSnapshotFromCurrentPuzzleState() ) );
		}
		else
		{
			Log.Assert(m_IsRoundFinal, "OnDisable", "Exiting puzzle without Finalizing Round!");
			FinalizeRound();
		}

		// The static instance and listeners are cleared after the round has been finalized or
		// reported.
		@get = null;
		m_EventBank.RemoveAll();
		destroyPowerupBasketOffer();
		MatchThree_Deinit();
		GameObjectPools.@get = null;
		ParticlePopManager.@get = null;
		DestroyUnoccludedCamera();

		IUIGlobal uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
		if (uiGlobal != null)
		{
			uiGlobal.clearFTUEStatus();
		}
	}

	/// <summary>
	/// Prefers the environment's scene camera and falls back to Camera.main when it is null.
	/// </summary>
	Camera GetMostForegroundCamera()
	{
		if( ZEnvironment.get.m_SceneCamera != null )
			return ZEnvironment.get.m_SceneCamera;

		return Camera.main;
	}

	void DestroyUnoccludedCamera()
	{
		if( m_UnoccludedCameraObject != null )
		{
			ZDestroy.Destroy( m_UnoccludedCameraObject, 0.0f );
			m_UnoccludedCameraObject = null;
		}
	}

	public bool isFTUE { get { return activeFTUE; } }

	void OnCustomerServedEvent(CustomerServedEvent e)
	{
	}

	void OnCoinsEarnedEvent(CoinsEarnedEvent e)
	{
		// Coins are recorded as bought or grinded depending on whether the event marks them as
		// purchased.
		if (e.m_IsPurchased)
		{
			progressEvent.AddCoinsBought(e.m_CoinsEarned);
		}
		else
		{
			progressEvent.AddCoinsGrinded(e.m_CoinsEarned);
		}
	}

	void OnBoardSpotEvent(BoardSpotEvent e)
	{
		// Evil wall creation adds its spot to the blocked set and block removal takes it out;
		// destroying a wall or a blocker adds the level's reward to the score.
		switch (e.action)
		{
		case BoardSpotEvent.eAction.BlockRemoved:
			m_pBlockedBoardSpots.Remove(e.boardSpot);
			break;
		case BoardSpotEvent.eAction.EvilWallCreated:
			m_pBlockedBoardSpots.Add(e.boardSpot);
			break;
		case BoardSpotEvent.eAction.EvilWallDestroyed:
			progressEvent.AdjustScore(puzzleLevelData.PuzzleLevelGameRes.m_SquirrelDestroyReward);
			break;
		case BoardSpotEvent.eAction.BlockerDestroyed:
			progressEvent.AdjustScore(puzzleLevelData.PuzzleLevelGameRes.m_BlockerReward);
			break;
		}
	}
}
