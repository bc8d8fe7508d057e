/*
 * Base component for special pieces. It plays their effects and runs the shared parts of a
 * special-piece hit. Hit starts the subclass coroutine crHitSpecialPiece once per instance.
 * Subclasses call StartSpecialPieceStuff, crActivate, crTrigger, their own hits, crWaitForDestroy
 * and FinishSpecialPieceStuff in that order. crActivate chooses an effect set into
 * m_CurrentEffects, which crTrigger plays and then clears. PlayEffect increments a counter of
 * running board effects, so crWaitForEffects can block until every one has finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using iAP;
using PrefabberTools;
using com.ea.iphone;
using leash.core.subsystems;
using leash.core.logging;
using leash.game;

public class SpecialPiece : MonoBehaviour
{
	protected SpecialPieceEffects m_effects;
	protected SpecialPieceEffects m_UserTriggeredEffects;
	/// <summary>
	/// The effect set chosen by crActivate for one activate/trigger pair; it is null outside that
	/// window.
	/// </summary>
	protected SpecialPieceEffects m_CurrentEffects;
	private PieceEffect.Instance currentIdleEffect = null;
	protected PuzzlePiece m_pp;
	protected Color m_color;
	/// <summary>
	/// Incremented by each PlayEffect call and decremented when its crPlayBoardEffect ends, even
	/// when there is no board effect prefab.
	/// </summary>
	private int m_nBoardEffectsPlaying;
	private int m_nSplashEffectsPlaying;
	public float m_SplashDelay = 0.1f;
	public float m_LowMemoryAddedSplashDelay;
	public bool isPlaying { get; set; }
	/// <summary>
	/// The destruction round that must be passed before the piece may trigger again.
	/// </summary>
	private int m_TriggerCooldownDestructionRound;
	/// <summary>
	/// Static, so the one-second limit on user-triggered effects is shared by all special pieces.
	/// </summary>
	private static float m_TimeSinceUserTriggeredEffect;
	private bool m_bHasPlayed;
	/// <summary>
	/// Static toggle shared by all special pieces, alternating line-clear replacements between rows
	/// and columns.
	/// </summary>
	private static int ms_nLineClearToggle;
	
	public void InitializeEffects()
	{
		// Effects load only once. If the puzzle or its resources are missing, m_effects stays null
		// and the next enable or Start tries again.
		if (this.m_effects == null)
		{
			PuzzlePieceMod component = base.GetComponent<PuzzlePieceMod> ();
			if (Puzzle.get != null && Puzzle.get.puzzleLevelGameRes != null)
			{
				this.m_effects = Puzzle.get.puzzleLevelGameRes.m_SpecialPieceInfo.GetEffects (component.m_Type);
				if (this.m_UserTriggeredEffects == null)
				{
					this.m_UserTriggeredEffects = Puzzle.get.puzzleLevelGameRes.m_SpecialPieceInfo.GetEffects(component.m_UserTriggeredType);
				}
			}
			if (this.m_pp != null)
			{
				// SetPuzzlePiece is re-run so the idle create effect starts now that the effects
				// are loaded.
				this.SetPuzzlePiece(this.m_pp);
			}
		}
	}

	protected void OnEnable()
	{
		this.InitializeEffects();
	}
	
	protected void OnDisable()
	{
		// Drops the piece and resets the counters so a re-enabled component starts fresh; the
		// loaded effects are kept.
		this.m_pp = null;
		this.m_nBoardEffectsPlaying = 0;
		this.m_nSplashEffectsPlaying = 0;
		this.isPlaying = false;
	}
	
	protected void Awake()
	{
	}
	
	private void Start()
	{
		this.InitializeEffects();
		this.OnStartInternal();
	}

	protected virtual void OnStartInternal()
	{
	}

	public void StartJustMergedTriggerCooldown()
	{
		// With a merge at round 5 the cooldown is 6, and CanBeTriggered needs a round above 6, so
		// the piece can trigger from round 7.
		m_TriggerCooldownDestructionRound = Puzzle.get.destructionRound + 1;
	}

	public bool CanBeTriggered()
	{
		return (Puzzle.get.destructionRound > m_TriggerCooldownDestructionRound);
	}

	public void UpdateEffects()
	{
		PuzzlePieceMod component = base.GetComponent<PuzzlePieceMod> ();
		this.m_effects = Puzzle.get.puzzleLevelData.PuzzleLevelGameRes.m_SpecialPieceInfo.GetEffects (component.m_Type);
		this.m_UserTriggeredEffects = Puzzle.get.puzzleLevelData.PuzzleLevelGameRes.m_SpecialPieceInfo.GetEffects (component.m_UserTriggeredType);
	}

	public void SetPuzzlePiece(PuzzlePiece pp)
	{
		m_pp = pp;
		if (m_pp)
		{
			m_color = pp.m_FXColor;
			Puzzle puzzle = Puzzle.get;
			// The idle create effect is skipped when there are no effects, when the round is over,
			// or when level-load effects are ignored.
			if (this.m_effects != null && !puzzle.progressEvent.IsRoundOver && !puzzle.IgnoreSpecialPieceEffectsOnLevelLoad)
			{
				this.currentIdleEffect = PlayEffect (this.m_effects.m_CreateEffect);
			}
		}
	}

	public void StopIdleEffect()
	{
		StopEffect (this.currentIdleEffect);
	}
	
	public IEnumerator crPending()
	{
		if (this.m_effects == null)
		{
			yield break;
		}
		PlayEffect(this.m_effects.m_PendingEffect);
		if (ShouldWaitForEffect(this.m_effects.m_PendingEffect))
		{
			yield return base.StartCoroutine(WaitForEffect(this.m_effects.m_PendingEffect));
		}
		yield break;
	}

	private void SelectTriggerAndActivateEffects(bool bUserTriggered)
	{
		if (bUserTriggered && this.m_UserTriggeredEffects != null)
		{
			// A user trigger shows its own effects at most once per second of unscaled time;
			// otherwise the normal effects are used.
			bool canShowUserTriggeredEffect = (Time.unscaledTime - m_TimeSinceUserTriggeredEffect) > 1f;
			if ( canShowUserTriggeredEffect )
			{
				m_TimeSinceUserTriggeredEffect = Time.unscaledTime;

				this.m_CurrentEffects = this.m_UserTriggeredEffects;
				return;
			}
		}
		
		this.m_CurrentEffects = this.m_effects;
	}

	public IEnumerator crActivate(bool bUserTriggered)
	{
		SelectTriggerAndActivateEffects(bUserTriggered);

		if (this.m_CurrentEffects == null)
		{
			yield break;
		}
		PlayEffect(this.m_CurrentEffects.m_ActivateEffect);
		if (ShouldWaitForEffect(this.m_CurrentEffects.m_ActivateEffect))
		{
			yield return base.StartCoroutine(WaitForEffect(this.m_CurrentEffects.m_ActivateEffect));
		}
		yield break;
	}
	
	public IEnumerator crTrigger(bool skipAnimation = false)
	{
		if (this.m_CurrentEffects == null)
		{
			yield break;
		}
		PlayEffect(this.m_CurrentEffects.m_TriggerEffect, skipAnimation);
		if (ShouldWaitForEffect(this.m_CurrentEffects.m_TriggerEffect))
		{
			yield return base.StartCoroutine(WaitForEffect(this.m_CurrentEffects.m_TriggerEffect));
		}
		// Clearing the selection means a crTrigger without a preceding crActivate plays nothing.
		this.m_CurrentEffects = null;
		yield break;
	}
	
	public IEnumerator crWaitForEffects()
	{
		while (this.m_nBoardEffectsPlaying > 0 || this.m_nSplashEffectsPlaying > 0)
		{
			yield return null;
		}
		yield break;
	}
	

	private BoardEffect m_pBoardEffect = null;
	public BoardEffect GetBoardEffect()
	{
		return m_pBoardEffect;
	}

	protected PieceEffect.Instance PlayEffect(PieceEffect pe, bool skipAnimation = false)
	{
		pe.PlaySound();
		Transform transform = base.transform;
		if (m_pp != null)
		{
			// The FX follow the piece's animated attach point when the effect asks to be moved by
			// the piece animation.
			transform = (!pe.m_FxAffectedByPieceAnim) ? this.m_pp.transform : this.m_pp.animAttach;
		}
		PuzzlePiece.eMatchingPieceType matchingType = PuzzlePiece.eMatchingPieceType.none;
		if (m_pp != null)
		{
			m_color = m_pp.m_FXColor;
			matchingType = m_pp.m_MatchingPieceType;
		}
		PieceEffect.Instance effect = new PieceEffect.Instance();
		pe.PlayFX (transform, this.m_color, matchingType, effect);
		if (transform != null)
		{
			pe.PlayPiecePopFX(transform.position, this.m_color);
		}
		if (m_pp != null && !skipAnimation)
		{
			pe.PlayAnim (this.m_pp.gameObject);
		}
		// The counter goes up before the coroutine starts; crPlayBoardEffect decrements it on
		// every path, which keeps crWaitForEffects balanced.
		m_nBoardEffectsPlaying++;
		StartCoroutine(crPlayBoardEffect(pe.m_boardEffect));
		return effect;
	}
	
	protected void StopEffect(PieceEffect.Instance effect)
	{
		if (effect != null)
		{
			effect.Destroy();
		}
	}
	
	protected bool ShouldWaitForEffect(PieceEffect pe)
	{
		return pe.m_duration > 0f || pe.m_WaitForBoardEffect || pe.WaitForPieceDone;
	}
	
	protected IEnumerator WaitForEffect(PieceEffect pe)
	{
		if ( pe.m_duration > 0f)
		{
			yield return new WaitForSeconds(pe.m_duration);
		}
		if (pe.m_WaitForBoardEffect)
		{
			yield return base.StartCoroutine(crWaitForEffects());
		}
		// Polls once per frame until the effect reports that the piece is done.
		while (pe.WaitForPieceDone)
		{
			yield return null;
		}
		yield break;
	}
	
	private IEnumerator crPlayBoardEffect(BoardEffect bePrefab)
	{
		if (m_pp != null && bePrefab != null)
		{
			GameObject go = Prefabber.Build (bePrefab.gameObject, (!(m_pp != null)) ? base.transform.parent : this.m_pp.transform.parent, true);
			go.transform.localPosition = m_pp.transform.localPosition;
			// Holds the most recently started board effect until that effect finishes.
			m_pBoardEffect = go.GetComponent<BoardEffect> ();
			m_pBoardEffect.Play (this.m_pp.coordinates, BoardEffect.ERotation.Rot_0);
			yield return base.StartCoroutine (m_pBoardEffect.crWaitForFinish ());
			m_pBoardEffect = null;
			ZDestroy.Destroy (go, 0f, ZDestroy.Flags.Default);
		}
		m_nBoardEffectsPlaying--;
		yield break;
	}
	
	public void Hit(PuzzlePieceMod ppm, Puzzle puzzle, bool bUserTriggered, bool bReuse, int nScoreID)
	{
		// A piece plays only once; m_bHasPlayed is set by StartSpecialPieceStuff, so repeats are
		// blocked only after a subclass has called it.
		if (m_bHasPlayed)
		{
			return;
		}
		StartCoroutine(crHitSpecialPiece(ppm, puzzle, bUserTriggered, bReuse));
	}

	protected void StartSpecialPieceStuff()
	{
		isPlaying = true;
		m_bHasPlayed = true;
		Puzzle.get.AddActiveSpecialPiece(this);
	}

	protected void FinishSpecialPieceStuff(bool bKill = true)
	{
		isPlaying = false;
		Puzzle.get.RemoveActiveSpecialPiece(this);
		if (bKill)
		{
			// The piece dies by default once the special effect is finished.
			m_pp.Die(PuzzlePieceDestroyed.types.normal);
		}
	}
	
	protected virtual IEnumerator crHitSpecialPiece(PuzzlePieceMod ppm, Puzzle puzzle, bool bUserTriggered, bool bReuse)
	{
		yield break;
	}
	
	public float m_WaitForDestroy = 0;
	protected virtual IEnumerator crWaitForDestroy(PuzzlePieceMod ppm, Puzzle puzzle, bool bUserTriggered, bool bReuse)
	{
		// An optional fixed delay comes first; then it waits until all board effects have ended.
		if (m_WaitForDestroy > 0)
		{
			yield return new WaitForSeconds(m_WaitForDestroy);
		}
		yield return StartCoroutine(crWaitForEffects());
	}
	
	protected PuzzlePiece ReplacePiece(PuzzlePiece.eMatchingPieceType newPieceType, PuzzlePieceMod.eTypes newModType, int nReplaceAITargeterPower, PuzzlePiece ppToReplace, GameObject replaceVfx = null)
	{
		// Returns null for unavailable pieces, and also when no prefab with a PuzzlePiece exists
		// for the type and mod.
		if (!ppToReplace.IsAvailable)
		{
			return null;
		}

		// Row and column clears ignore the requested direction and alternate on every call: first
		// RowClear, then ColumnClear, and so on.
		if (newModType == PuzzlePieceMod.eTypes.RowClear || newModType == PuzzlePieceMod.eTypes.ColumnClear)
		{
			if (ms_nLineClearToggle == 0)
			{
				newModType = PuzzlePieceMod.eTypes.RowClear;
			}
			else
			{
				newModType = PuzzlePieceMod.eTypes.ColumnClear;
			}
			ms_nLineClearToggle = (ms_nLineClearToggle + 1) % 2;
		}

		if (ppToReplace.IsClock())
		{
			// Clock pieces always stay clocks, whatever mod was requested.
			newModType = PuzzlePieceMod.eTypes.Clock;
		}
		
		GameObject prefab = SubsystemContainerSingleton<GameSystems>.Get<IGameManager> ().levelSetPrefabs.getPiecePrefab (newPieceType, newModType);
		GameObject powerupModForType = PuzzlePieceMod.GetPowerupMod (newModType);
		if (prefab != null)
		{
			PuzzlePiece component = prefab.GetComponent<PuzzlePiece>();
			if (component != null)
			{
				PuzzlePiece puzzlePiece = Puzzle.get.ReplacePiece (ppToReplace.boardSpot, component, replaceVfx);
				if (powerupModForType != null)
				{
					puzzlePiece.AttachSpecialPiece (powerupModForType);
                    leash.core.logging.StaticLogEmitter.Assert(puzzlePiece.specialPiece != null, leash.core.logging.LogGroups.Game, "SpecialPiece", "ReplacePiece", "No SP for {0}", newModType.ToString());
                    
                }
				// The matching type is set after any special piece is attached.
				puzzlePiece.ChangeMatchingType (newPieceType);
				return puzzlePiece;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Returns the type with the highest count, skipping excludedType and none. Because the
	/// comparison is strict, the first type reached in enumeration wins a tie and a count of 0 is
	/// never chosen. An empty count therefore yields none.
	/// </summary>
	public static PuzzlePiece.eMatchingPieceType FindLargestMatchingTypeCount(PuzzlePiece.eMatchingPieceType excludedType)
	{
		int num = 0;
		PuzzlePiece.eMatchingPieceType result = PuzzlePiece.eMatchingPieceType.none;
		Dictionary<PuzzlePiece.eMatchingPieceType, int> dictionary = Puzzle.get.CountMatchingPieceTypes();
		using (Dictionary<PuzzlePiece.eMatchingPieceType, int>.Enumerator enumerator = dictionary.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				KeyValuePair<PuzzlePiece.eMatchingPieceType, int> current = enumerator.Current;
				if (current.Key == excludedType || current.Key == PuzzlePiece.eMatchingPieceType.none)
				{
					continue;
				}
				if (num < current.Value)
				{
					num = current.Value;
					result = current.Key;
				}
			}
		}
		return result;
	}
}
