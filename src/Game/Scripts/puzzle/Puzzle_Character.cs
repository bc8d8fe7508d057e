/*
 * Drives a character's Mecanim animator from puzzle game events. OnEnable finds the Animator and
 * registers handlers on the event system, and each handler turns an event into an animator
 * trigger, bool or integer named after a StateTypes value. Triggers go through Trigger, where a
 * helper component on the same object can veto them through onAnimationTriggeredCallback;
 * onObjectiveCollectedCallback can likewise veto the objective-collected animation. Animation
 * events relayed as MecanimStateEvent come back into this class to raise board-reveal and intro
 * events, so animator timing drives parts of the game flow. It also holds puzzle input with a
 * reference count and applies sorting layers to child renderers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

//This is currently a clean up/rewrite of the Pete_Character.cs script to remove
//the Code based animation state machine and replace it with a more designer flexible
//Mecanim State machine. Be mindful future developer
public class Puzzle_Character : MonoBehaviour
	{
	/// <summary>
	/// Listeners created in OnEnable and removed in OnDisable; it stays null when OnEnable finds no
	/// Animator.
	/// </summary>
	protected ZEventBank m_EventBank;
	
	//The reference to which character this is. Will allow one script to define the interactions instead of having
	//a bunch of scripts.
	public Character m_Character = Character.Invalid;

	//Distinguishes if this character's animator has rewards on pass events or if PuzzleAchievements has them
	public bool m_HasAnimTriggeredRewards = false;

	//Strenum list of Character Names.
	public enum Character
		{
		Max,
		Leonard,
		Snowball,
		Chloe,
		Mel,
		Duke,
		Gidget,
		Norman,
		OrangeThrone,
		Invalid
		}
	
	//State machine enumeration. Full list of States from design doc.
	public enum StateTypes
		{
		/// <summary>
		/// Each member name is passed through ToString as an animator parameter name, so renaming
		/// or removing a member needs the same change in the animator controller.
		/// </summary>
		Bonus_Complete,
		Move_Bonus,
		Move_Bonus_Loop,
		Lose,
		Win,
		Moves_Purchased,
		Out_Of_Moves,
		Celebrate,
		Tiles_Cleared_SuperCombo,
		Objective_GetReady,
		Objective_ExecuteAction,
		Tiles_Cleared_Combo,
		Tiles_Cleared_Normal,
		Tiles_Cleared,
		InIdle,
		Intro,
		StartIntro,
		Objective_ActionType,
		Objective_FinishAction,
		IdleBreakout,
		EnterLoop,
		ExitLoop,
		Animation_Variation,
		Happy,
		SuperHappy,
		Mad,
		SuperMad,
		Duke_ExecuteAction,
		FinishWinFlow,
		ExistingCombosPlayOut,
		MovesBecomeCombos,
		BonusCombosPlayOut,
		PrepForWinFlow,
		SkipSecondBite
		}

	public enum CharacterSortingStates
		{
		/// <summary>
		/// Invalid makes SetSortingState do nothing; the other values are looked up in
		/// m_SortingStates.
		/// </summary>
		Invalid = -1,
		Default,
		JumpOut,
		AbovePuzzle
		}

	/// <summary>
	/// The return value decides whether Trigger fires the animator trigger; with several
	/// subscribers only the last one's result counts.
	/// </summary>
	public delegate bool OnAnimationTriggered(StateTypes state);

	/// <summary>
	/// Returning false stops OnObjectiveCollected from setting the variation and firing
	/// Objective_ExecuteAction; achievement progress is updated before this is asked.
	/// </summary>
	public delegate bool OnObjectiveCollectedCallback();

	//The hold ref is for the case where the character ask a fridge for some pieces, they will need some amount of time
	//to get those pieces, and then give them to the puzzle operation. Ref is to ensure that we handle more than one character
	//being delayed at a time
	private int m_HoldRefCount = 0;

	/// <summary>
	/// Identifies this character to Puzzle.HoldInput and EnableInput, so holds from different
	/// characters are kept apart.
	/// </summary>
	private System.Guid m_CharGuid = HoldSystem.NewID;

	[NonSerialized]
	private readonly List<BoardReveal> m_BoardRevealScripts = new List<BoardReveal>();

	/// <summary>
	/// Piece type from the last PieceDropper collect; the next non-clock objective collection uses
	/// it once as the animation variation and then resets it to Invalid.
	/// </summary>
	private PieceDropper.Types m_DropperPieceType = PieceDropper.Types.Invalid;

	/// <summary>
	/// When true, a level blocker keyed by this object's name is added as the intro presentation
	/// finishes and removed when the animator reports IntroComplete.
	/// </summary>
	public bool m_DelayGameForIntro = false;

	public string m_StartLevelMusic;

	public event OnAnimationTriggered onAnimationTriggeredCallback;

	public event OnObjectiveCollectedCallback onObjectiveCollectedCallback;

	[Serializable]
	public class ObjectiveProgressInfo
		{
		public GameObject m_WaitLocation;
		public GameObject m_EatLocation;
		/// <summary>
		/// Animator bool parameter names; Start hashes them once and the query methods read the
		/// bools by those hashes.
		/// </summary>
		public string m_ReadyParameterName = "InObjectiveProgressReadyState";
		public string m_InIdleParameterName = "InIdle";
		public string m_InObjectiveProgressParameterName = "InObjectiveProgress";
		public float m_AnimateTimeToWaitLocation = 0.5f;
		public float m_AnimateTimeToEatLocation = 0.5f;
		public float m_AnimateTimeToSyncWithAttachJoint = 0.25f;
		}

	public ObjectiveProgressInfo m_ObjectiveProgressInfo = null;

	[HideInInspector]
	public float m_MP4AnimationClipPercentage = 0f;

	/// <summary>
	/// Thresholds on the fraction of a clock objective still left to collect; once entry i is
	/// reached it selects variation i + 1, one time only.
	/// </summary>
	public float[] m_SpecialCollectionPercentages;

	protected Animator m_Animator = null;

	public int m_FramesPerUpdate = 5;

	/// <summary>
	/// Set to the object's name in Start; while it is null the blocker add and remove calls are
	/// skipped.
	/// </summary>
	private string m_LevelBeginBlockerName = null;

	/// <summary>
	/// When false, board collect events only record the item and leave the animator alone.
	/// </summary>
	public bool m_TriggerObjectiveExecuteAction = true;

	/// <summary>
	/// Runs after OnEnable, so m_Animator is already looked up; the shown-flags array is sized to
	/// give one flag per threshold entry.
	/// </summary>
	public void Start()
		{
		m_ObjectiveProgressReadyParameterNameHash = Animator.StringToHash(m_ObjectiveProgressInfo.m_ReadyParameterName);
		m_InIdleParameterNameHash = Animator.StringToHash(m_ObjectiveProgressInfo.m_InIdleParameterName);
		m_InObjectiveProgressParameterNameHash = Animator.StringToHash(m_ObjectiveProgressInfo.m_InObjectiveProgressParameterName);
		m_MovesRewardEvent = new MovesLeftRewardsEvent();
		m_LevelBeginBlockerName = this.gameObject.name;
		// Only set when a puzzle exists; nothing here ever clears the flag.
		if( Puzzle.get != null && m_HasAnimTriggeredRewards )
			{
			Puzzle.get.m_bTriggeredMovesLeftRewards = true;
			}
		m_SpecialAnimationShown = new bool[m_SpecialCollectionPercentages.Length];
		}

	public void OnPuzzlePresentationEvent(PuzzlePresentationEvent e)
		{
		// Maps puzzle presentation events to animator states; other event types are ignored.
		switch(e.type)
			{
			case PuzzlePresentationEvent.types.DeclinedMoreMoves:
			{
			Trigger(StateTypes.Lose);
			break;
			}
			case PuzzlePresentationEvent.types.BoughtMoreMoves:
			{
			Trigger(StateTypes.Moves_Purchased);
			// Clears an Out_Of_Moves trigger that may still be pending so it does not fire after
			// the purchase; EnablePuzzleInput releases the hold taken in OnPuzzleOutOfMovesEvent.
			m_Animator.ResetTrigger(StateTypes.Out_Of_Moves.ToString());
			EnablePuzzleInput();
			break;
			}
			case PuzzlePresentationEvent.types.DoggySpawnComplete:
			{
			Trigger( StateTypes.ExitLoop);
			break;
			}
			case PuzzlePresentationEvent.types.IntroObjectivePresentationFinish:
			{
			//if Snowball hasn't finished standing up yet, wait for her
			if( m_DelayGameForIntro && Puzzle.get != null && m_LevelBeginBlockerName != null )
				{
				// Keeps the level from beginning until OnIntroComplete removes the same name.
				Puzzle.get.m_pLevelBlocker.Add(m_LevelBeginBlockerName);
				}
			Trigger(StateTypes.StartIntro);
			break;
			}
		}
		}


	public void SetIdleVariation( int variation )
		{
		// Writes the IdleVariation integer the animator reads to pick an idle clip.
		m_Animator.SetInteger( "IdleVariation", variation );
		}

	public int GetIdleVariation()
		{
		return m_Animator.GetInteger("IdleVariation");
		}

	/// <summary>
	/// Reached from OnMecanimStateEvent on IntroComplete; removing the name lets the level begin.
	/// </summary>
	public void OnIntroComplete()
		{
		if(Puzzle.get != null && m_LevelBeginBlockerName != null)
			{
			Puzzle.get.m_pLevelBlocker.Remove(m_LevelBeginBlockerName);
			}
		}

	/// <summary>
	/// Raises the single event instance created in Start each time, so Start must have run first.
	/// </summary>
	public void OnMoveBonusHit()
		{
		//RAISE A MOVES_BONUS EVENT WITH THE CORRECT NUMBER OF MOVES
		ZEventSystem.Raise(m_MovesRewardEvent);
		}

	/// <summary>
	/// Disables every SkinnedMeshRenderer under this object; renderers of other types stay visible.
	/// </summary>
	public void HideCharacter()
		{
		//hide the skinned mesh renderers, among other things...
		SkinnedMeshRenderer[] skinnedMeshRenderers = this.gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
		for(int i = 0; i < skinnedMeshRenderers.Length; ++i)
			{
			SkinnedMeshRenderer skinnedMeshRenderer = skinnedMeshRenderers[i];
			skinnedMeshRenderer.enabled = false;
			}
		}

	public void OnBoardRevealGetReadyEvent(BoardReveal.GetReadyEvent e)
		{
		Trigger(StateTypes.Objective_GetReady);
		}

	public void OnBoardCollectEvent(BoardReveal.CollectEvent e)
		{
		// The collected item is recorded whether or not the trigger fires.
		if(m_TriggerObjectiveExecuteAction)
			{
			Trigger(StateTypes.Objective_ExecuteAction);
			}
		m_BoardRevealScripts.Add(e.CollectItem);
		}

	public void OnPieceDropperCollectEvent(PieceDropper.PieceDropperCollectEvent e)
		{
		// Only stores the type; OnObjectiveCollected consumes it.
		m_DropperPieceType = e.m_eType;
		}

	public void OnPieceDropperFinishCollectEvent(PieceDropper.PieceDropperFinishCollectEvent e)
		{
		Trigger(StateTypes.Objective_FinishAction);
		}

	public void OnBoardCollectFinished()
		{
		ZEventSystem.Raise(new BoardReveal.CollectFinishedEvent());
		}

	public void OnFullCakeEatFinish()
		{
		ZEventSystem.Raise(new BoardReveal.FinalCakeEatEvent());
		}

	public void OnFinalCakeAppeared(BoardReveal.FinalCakeAppearedEvent e)
		{
		// Sets a bool rather than a trigger, so the value stays set in the animator.
		SetBool(StateTypes.SkipSecondBite, true);
		}

	/// <summary>
	/// Order matters: achievement progress is counted for every collection first, then the helper
	/// callback may veto the animation.
	/// </summary>
	private void OnObjectiveCollected(ObjectiveCollectedEvent e)
		{
		UpdateObjectiveBasedAchievements(e.m_CollectedThisRound);
		bool trigger = true;
		if(onObjectiveCollectedCallback != null)
			{
			trigger = onObjectiveCollectedCallback();
			}

		if(trigger)
			{
			//clear out the variation state first
			m_Animator.SetInteger(StateTypes.Animation_Variation.ToString(), 0);

			//handle any clock objective special animations
			if(e.m_ObjectiveType == Objective.Types.Clock)
				{
				// Fraction still to collect. Example: 3 of 4 collected gives 0.25; with thresholds
				// {0.5, 0.25} both unshown flags are set and the variation ends at 2, because the
				// loop does not stop at the first match.
				float probabilityLeft = 1f - (((float)e.m_CollectedCount) / ((float)e.m_RequiredCount));
				for(int i = 0; i < m_SpecialCollectionPercentages.Length; ++i)
					{
					if(!m_SpecialAnimationShown[i] && probabilityLeft <= m_SpecialCollectionPercentages[i])
						{
						m_SpecialAnimationShown[i] = true;
						m_Animator.SetInteger(StateTypes.Animation_Variation.ToString(), i + 1);
						}
					}
				}
			else if(m_DropperPieceType != PieceDropper.Types.Invalid)
				{
				// Uses the enum's numeric value as the variation and clears the stored type so it
				// applies to one collection only.
				m_Animator.SetInteger(StateTypes.Animation_Variation.ToString(), (int)m_DropperPieceType);
				m_DropperPieceType = PieceDropper.Types.Invalid;
				}

			// Fires with whatever variation was chosen, 0 when no special case applied; it still
			// passes through Trigger's veto.
			Trigger(StateTypes.Objective_ExecuteAction);
			}
		}

	private void UpdateObjectiveBasedAchievements(int progressMade)
		{
		// Each registered type gets the same progress amount; helper components such as Chloe's
		// and Duke's fill the list through SetObjectiveBasedAchievementTypes.
		foreach(AchievementInfo.AchievementType type in m_ObjectiveAchievements)
			{
			AchievementTracker.Instance.UpdateAchievementProgressInPuzzle(type, progressMade);
			}
		}

	public void OnPuzzleOutOfMovesEvent(PuzzleOutOfMovesEvent e)
		{
		// The animation depends on the user's age flag, but the input hold is always taken; the
		// BoughtMoreMoves path releases it.
		if(zCurrentUser.instance.IsOfAge )
			{
			Trigger(StateTypes.Out_Of_Moves);
			}

		HoldPuzzleInput();
		}

	/// <summary>
	/// Common path for animator triggers, also used by other classes, so the veto callback applies
	/// to their triggers too; the trigger name is the enum member's name.
	/// </summary>
	public void Trigger(StateTypes eType)
		{
		bool executeTrigger = true;
		if(onAnimationTriggeredCallback != null)
			{
			executeTrigger = onAnimationTriggeredCallback(eType);
			}

		if(executeTrigger == true)
			{
			m_Animator.SetTrigger(eType.ToString());
			}
		}

	//Puzzle animation states allow for various audio events to occur at certain thresholds
	//in the animation for a more fully developed experience
	//Handles audio triggers based on animation transitions
	public void TriggerAudio(string audioAsset)
		{
		// Passes the asset name straight to AudioController.Play with no checks.
		AudioController.Play(audioAsset);
		}

	public void SetBool(StateTypes eType, bool b)
		{
		m_Animator.SetBool(eType.ToString(), b);
		}

	private void OnMecanimTrackerStateChange(MecanimTracker.MecanimTrackerStateChange e)
		{
		// Only the ready parameter is forwarded; changes to other tracked parameters are ignored.
		if(m_ObjectiveProgressReadyParameterNameHash == e.m_ParameterNameHash)
			{
			ZEventSystem.Raise(new BoardRevealManager.ReadyForBoardRevealStateChange(e.m_State));
			}
		}

	public bool IsObjectiveProgessReady()
		{
		// Reads by the hash computed in Start; before Start the hash is -1.
		return m_Animator.GetBool(m_ObjectiveProgressReadyParameterNameHash);
		}

	public bool IsObjectiveProgress()
		{
		return m_Animator.GetBool(m_InObjectiveProgressParameterNameHash);
		}

	/// <summary>
	/// Looks up by name, unlike the other getters, which use cached hashes.
	/// </summary>
	public bool GetAnimatorBool(string parameter)
		{
		return m_Animator.GetBool(parameter);
		}

	public bool IsInIdle()
		{
		return m_Animator.GetBool(m_InIdleParameterNameHash);
		}

	//Added in so Puzzle_Character_Chloe can 
	//do her character specific stuffz..
	public Animator GetAnimator()
		{
		return m_Animator;
		}

	public void OnChangeSortingState(ChangeSortingState e)
		{
		SetSortingState(e.m_State);
		}

	/// <summary>
	/// Event that moves every renderer under this character to another sorting state through
	/// OnChangeSortingState.
	/// </summary>
	public class ChangeSortingState : ZGameEvent
		{
		public ChangeSortingState(CharacterSortingStates state)
			{
			m_State = state;
			}
		public CharacterSortingStates m_State { get; private set; }
		}

	[Serializable]
	public class CharacterSortingState
		{
		/// <summary>
		/// One entry per state; the first entry is also the fallback in SetSortingState.
		/// </summary>
		public CharacterSortingStates m_SortingState;
		public int m_SortingLayerID;
		public int m_SortingOrder;
		}

	public List<CharacterSortingState> m_SortingStates = new List<CharacterSortingState>();

	/// <summary>
	/// The Animator may sit on this object or on a child. Unscaled time keeps it animating
	/// independent of the game's time scale until IntroReady switches it back to Normal.
	/// </summary>
	protected virtual void OnEnable()
		{
		m_Animator = GetComponent<Animator>();
		if(m_Animator == null)
			{
			m_Animator = GetComponentInChildren<Animator>();
			}

		if(m_Animator != null)
			{
			m_Animator.updateMode = AnimatorUpdateMode.UnscaledTime;

			// - setup events
			m_EventBank = new ZEventBank(
				ZEventBank.Listener<PuzzlePresentationEvent>( new ZEventSystem.EventDelegate<PuzzlePresentationEvent>( OnPuzzlePresentationEvent ) ),
				ZEventBank.Listener<PuzzleOutOfMovesEvent>( new ZEventSystem.EventDelegate<PuzzleOutOfMovesEvent>( OnPuzzleOutOfMovesEvent ) ),
				ZEventBank.Listener<BoardReveal.GetReadyEvent>( new ZEventSystem.EventDelegate<BoardReveal.GetReadyEvent>( OnBoardRevealGetReadyEvent ) ),
				ZEventBank.Listener<BoardReveal.CollectEvent>( new ZEventSystem.EventDelegate<BoardReveal.CollectEvent>( OnBoardCollectEvent ) ),
				ZEventBank.Listener<PieceDropper.PieceDropperCollectEvent>( new ZEventSystem.EventDelegate<PieceDropper.PieceDropperCollectEvent>( OnPieceDropperCollectEvent ) ),
				ZEventBank.Listener<PieceDropper.PieceDropperFinishCollectEvent>( new ZEventSystem.EventDelegate<PieceDropper.PieceDropperFinishCollectEvent>( OnPieceDropperFinishCollectEvent ) ),
				ZEventBank.Listener<MecanimTracker.MecanimTrackerStateChange>(new ZEventSystem.EventDelegate<MecanimTracker.MecanimTrackerStateChange>(OnMecanimTrackerStateChange)),
				ZEventBank.Listener<ChangeSortingState>( new ZEventSystem.EventDelegate<ChangeSortingState>( OnChangeSortingState ) ),
				ZEventBank.Listener<ObjectiveCollectedEvent>(new ZEventSystem.EventDelegate<ObjectiveCollectedEvent>(OnObjectiveCollected)),
				ZEventBank.Listener<MecanimTracker.MecanimStateEvent>(new ZEventSystem.EventDelegate<MecanimTracker.MecanimStateEvent>(OnMecanimStateEvent)),
				ZEventBank.Listener<leash.game.winflowcontrol.WinFlowControlEvent>(new ZEventSystem.EventDelegate<leash.game.winflowcontrol.WinFlowControlEvent>(OnWinFlowControlEvent)),
				ZEventBank.Listener<BoardReveal.FinalCakeAppearedEvent>(new ZEventSystem.EventDelegate<BoardReveal.FinalCakeAppearedEvent>(OnFinalCakeAppeared)));
			}

		// A new empty list on each enable; helper components fill it from their Start, which Unity
		// runs after this.
		m_ObjectiveAchievements = new List<AchievementInfo.AchievementType>();
		}

	public void OnDisable()
		{
		m_ObjectiveAchievements.Clear();

		m_EventBank.RemoveAll();
		}

	public void SetSortingState(CharacterSortingStates eState = CharacterSortingStates.Default)
		{
		SetSortingState(this.gameObject, eState);
		}

	/// <summary>
	/// Finds the entry for state, falling back to m_SortingStates[0] when none matches, and applies
	/// its layer and order to all renderers under the given object. Example: asking for JumpOut
	/// when only Default and AbovePuzzle are listed applies whichever is first. Invalid or an empty
	/// list changes nothing.
	/// </summary>
	public void SetSortingState(GameObject gameObject, CharacterSortingStates state = CharacterSortingStates.Default, Material customMaterial = null)
		{
		if (state != CharacterSortingStates.Invalid && m_SortingStates.Count > 0)
			{
			CharacterSortingState sortState = m_SortingStates[0];
			for(int i = 0; i < m_SortingStates.Count; ++i)
				{
				if(m_SortingStates[i].m_SortingState == state)
					{
					sortState = m_SortingStates[i];
					break;
					}
				}

			Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
			for (int index = 0; index < renderers.Length; ++index)
				{
				Renderer rRenderer = renderers[index];
				rRenderer.sortingLayerID = sortState.m_SortingLayerID;
				rRenderer.sortingOrder = sortState.m_SortingOrder;

				// Assigning Renderer.material gives each renderer its own material instance.
				if(customMaterial != null)
					{
					rRenderer.material = customMaterial;
					}
				}
			}
		}

	/// <summary>
	/// Reference counted: only the first of nested holds calls Puzzle.HoldInput, and
	/// EnablePuzzleInput releases input when the count returns to zero. Example: hold, hold, enable
	/// leaves input held at count 1; a second enable releases it.
	/// </summary>
	public void HoldPuzzleInput()
		{
		m_HoldRefCount++;

		if(m_HoldRefCount == 1)
			{
			//Hold puzzle input
			Puzzle.get.HoldInput(m_CharGuid);
			}
		}

	public void EnablePuzzleInput()
		{
		m_HoldRefCount--;

		if(m_HoldRefCount == 0)
			{
			//We're out of hold so let the puzzle roll again
			Puzzle.get.EnableInput(m_CharGuid);
			}
		}

	public void SetObjectiveBasedAchievementTypes(AchievementInfo.AchievementType lowType, AchievementInfo.AchievementType medType)
		{
		m_ObjectiveAchievements.Add(lowType);
		m_ObjectiveAchievements.Add(medType);
		}

	private MovesLeftRewardsEvent m_MovesRewardEvent;
	private int m_ObjectiveProgressReadyParameterNameHash = -1;
	private int m_InObjectiveProgressParameterNameHash = -1;
	private int m_InIdleParameterNameHash = -1;
	private bool[] m_SpecialAnimationShown;
	private List<AchievementInfo.AchievementType> m_ObjectiveAchievements;

	/// <summary>
	/// Handles animator-driven events relayed by MecanimTracker; unlisted events are ignored, and
	/// Chloe's component handles its own events from the same stream.
	/// </summary>
	private void OnMecanimStateEvent(MecanimTracker.MecanimStateEvent e)
		{
		switch(e.m_StateEvent)
			{
			case MecanimTracker.StateEvents.FullCakeCollectFinish:
			{
			OnFullCakeEatFinish();
			break;
			}
			case MecanimTracker.StateEvents.MarkCakeForEating:
			{
			BoardReveal.MarkCakeForEating();
			break;
			}
			case MecanimTracker.StateEvents.IntroReady:
			{
			ZEventSystem.Raise(new DismissScreenWipe());
			if(m_Animator != null)
				{
				// From here on the animator follows the game's time scale again.
				m_Animator.updateMode = AnimatorUpdateMode.Normal;
				}
			break;
			}
			case MecanimTracker.StateEvents.IntroComplete:
			{
			OnIntroComplete();
			break;
			}
			case MecanimTracker.StateEvents.PieceCollectFinished:
			{
			OnBoardCollectFinished();
			break;
			}
			default:
			{
			break;
			}
			}
		}

	private void OnWinFlowControlEvent(leash.game.winflowcontrol.WinFlowControlEvent e)
		{
		// Steps the character through the win flow stages; ShowWinPopup sets a bool instead of a
		// trigger, and unlisted stages do nothing.
		switch(e.ControlStageType)
			{
			case leash.game.winflowcontrol.WinFlowControlStage.ExistingCombosPlayOut:
				{
				Trigger(StateTypes.ExistingCombosPlayOut);
				break;
				}
			case leash.game.winflowcontrol.WinFlowControlStage.MovesBecomeCombos:
				{
				Trigger(StateTypes.MovesBecomeCombos);
				break;
				}
			case leash.game.winflowcontrol.WinFlowControlStage.BonusCombosPlayOut:
				{
				Trigger(StateTypes.BonusCombosPlayOut);
				break;
				}
			case leash.game.winflowcontrol.WinFlowControlStage.PrepForWinFlow:
				{
				Trigger(StateTypes.PrepForWinFlow);
				break;
				}
			case leash.game.winflowcontrol.WinFlowControlStage.ShowBonusMovesPopup:
				{
				Trigger(StateTypes.Move_Bonus);
				break;
				}
			case leash.game.winflowcontrol.WinFlowControlStage.ShowWinPopup:
				{
				SetBool(StateTypes.FinishWinFlow, true);
				break;
				}
			}
		}
	}
