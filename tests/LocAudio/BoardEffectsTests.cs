using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Host;
using Pets.Tests.Puzzle;
using UnityEngine;
using Xunit;

namespace Pets.Tests.LocAudio
{
	public class BoardEffectsTests
	{
		// Two moves played on the host's lines: the selected piece (one a move) carries the selection's FX, each cleared piece the clear
		// FX, both tinted to the piece's color, and the match's pop (one, built once) bursts in each cleared piece's color.
		[Fact]
		public void AMatchAndAPiecesSelectionBuildTheirEffectsAndTheMatchsPop()
		{
			using PuzzleBoard board = PuzzleBoard.Start();
			board.Listen<PieceSelectionEvent>();
			Dictionary<int, List<string>> fxAtTheEnd = new Dictionary<int, List<string>>();	// by the piece's instance id
			List<PuzzlePiece> cleared = new List<PuzzlePiece>();
			List<Color32> pops = new List<Color32>();
			ZEventSystem.EventDelegate<PuzzlePieceDestroyed> onDestroyed = e =>
			{
				fxAtTheEnd[e.pp.GetInstanceID()] = TintedFx(e.pp);
				// A plain piece cleared (not one replaced by the special piece a match makes, nor a special piece that went off)
				if (e.type == PuzzlePieceDestroyed.types.normal && e.pp.m_PieceType <= CommonLevelSetRes.ePrefabTypes.P4)
				{
					cleared.Add(e.pp);
					ParticleSystem particles = board.Puzzle.GetComponentInChildren<ParticlePop>().m_ParticleSystems[0].m_System;
					ParticleSystem.Particle[] emitted = new ParticleSystem.Particle[particles.particleCount];
					particles.GetParticles(emitted);
					pops.Add(emitted[emitted.Length - 1].startColor);
				}
			};
			ZEventSystem.AddListener(onDestroyed);
			for (int i = 0; i < 2; i++)
			{
				MatchThree.CBoardAnalyzer.CPotentialMatch move = board.Puzzle.MatchThree_GetBoardAnalyzer().GetPotentialMatches().First(m => m.m_pBlocks != null && m.m_pBlocks.Count > 0);
				Vector2 from = board.ScreenOf(move.m_crFrom);
				Vector2 to = board.ScreenOf(move.m_crTo);
				Assert.True(Program.Play(string.Format(CultureInfo.InvariantCulture, "drag {0:0} {1:0} {2:0} {3:0}", from.x, from.y, to.x, to.y)));
				Assert.True(Program.Play("wait 200"));
			}
			ZEventSystem.RemoveListener(onDestroyed);

			List<PuzzlePiece> selected = board.Raised<PieceSelectionEvent>().Where(e => e.type == PieceSelectionEvent.EType.selected).Select(e => e.PuzzlePiece).Distinct().ToList();
			Assert.Equal(2, selected.Count);
			Assert.All(selected, pp => Assert.Contains("PieceSelect(Clone)", pp != null ? TintedFx(pp) : fxAtTheEnd[pp.GetInstanceID()]));
			Assert.True(cleared.Count >= 6);
			Assert.All(cleared, pp => Assert.Contains("PieceClear(Clone)", fxAtTheEnd[pp.GetInstanceID()]));
			Assert.Single(board.Puzzle.GetComponentsInChildren<ParticlePop>());
			Assert.Equal(cleared.Select(pp => (Color32)pp.m_FXColor), pops);
			Assert.Empty(board.BoardErrors());
		}

		// An area bomb hit in a match (a drag on the host's lines) plays its trigger's board effect (the host's), whose clip
		// shakes the puzzle scene's camera and then ends the effect.
		[Fact]
		public void AnAreaBombsBoardEffectShakesThePuzzlesCamera()
		{
			using PuzzleBoard board = PuzzleBoard.Start("puzzle-objects-collect");
			// Swapping d3 and e3 matches e2-e3-e4; e2 carries the area clear.
			board.Lay("12341", "34123", "12341", "34113", "12341");
			board.Puzzle.GetPiece(new CRPair(4, 2)).AttachSpecialPiece(Resources.Load<GameObject>("Puzzle/Mods/Bomb"));
			Animator camera = ZEnvironment.get.m_SceneCamera.GetComponent<Animator>();
			Vector2 from = board.ScreenOf(new CRPair(3, 3));
			Vector2 to = board.ScreenOf(new CRPair(4, 3));
			Assert.Equal("Still", camera.StandInState);

			Assert.True(Program.Play(string.Format(CultureInfo.InvariantCulture, "drag {0:0} {1:0} {2:0} {3:0}", from.x, from.y, to.x, to.y)));
			PuzzleBoard.RunUntil(() => camera.StandInState == "Shake");
			Assert.NotNull(Object.FindObjectOfType<BoardEffect>());
			PuzzleBoard.RunUntil(() => camera.StandInState == "Still" && Object.FindObjectOfType<BoardEffect>() == null);

			Assert.Empty(board.BoardErrors());
		}

		// The puzzle scene's backdrop (the host's Puzzle/PuzzleScene) spans its camera's view where it stands.
		[Fact]
		public void ThePuzzleScenesBackdropTakesItsCamerasWidthAndHeight()
		{
			using PuzzleBoard board = PuzzleBoard.Start();
			Camera camera = ZEnvironment.get.m_SceneCamera;
			Transform backdrop = ZEnvironment.get.GetComponentInChildren<ScaleToFitCamera>().transform;
			float fDistance = Vector3.Distance(backdrop.position, camera.transform.position);

			float fWidth = Vector3.Distance(camera.ViewportToWorldPoint(new Vector3(1, 0.5f, fDistance)), camera.ViewportToWorldPoint(new Vector3(0, 0.5f, fDistance)));
			float fHeight = Vector3.Distance(camera.ViewportToWorldPoint(new Vector3(0.5f, 1, fDistance)), camera.ViewportToWorldPoint(new Vector3(0.5f, 0, fDistance)));
			Assert.Equal(fWidth, backdrop.localScale.x, 3);
			Assert.Equal(fHeight, backdrop.localScale.y, 3);	// unlimited: the view's height
		}

		// The FX on the piece whose tint is the piece's FX color.
		private static List<string> TintedFx(PuzzlePiece pp)
		{
			MaterialPropertyBlock block = new MaterialPropertyBlock();
			return pp.GetComponentsInChildren<FxTintColor>(true).Where(fx =>
			{
				fx.m_Renderers[0].GetPropertyBlock(block);
				return block.GetColor("_TintColor") == pp.m_FXColor;
			}).Select(fx => fx.name).ToList();
		}

		[Fact]
		public void AColorBombSwappedWithAPieceHitsEveryPieceOfThatPiecesColor()
		{
			using PuzzleBoard board = PuzzleBoard.Start();
			// A color bomb in the board's corner: its hit spreads over the whole board.
			PuzzlePiece bomb = board.Puzzle.GetPiece(new CRPair(0, 0));
			bomb.AttachSpecialPiece(Resources.Load<GameObject>("Puzzle/Mods/ColorBomb"));
			PuzzlePiece.eMatchingPieceType eColor = board.Puzzle.GetPiece(new CRPair(1, 0)).m_MatchingPieceType;
			List<PuzzlePiece> sameColor = board.Puzzle.allPieces.Where(pp => pp != bomb && pp.m_MatchingPieceType == eColor).ToList();
			List<PuzzlePiece> others = board.Puzzle.allPieces.Where(pp => pp != bomb && pp.m_MatchingPieceType != eColor).ToList();
			int scoreBefore = board.Puzzle.progressEvent.score;

			int othersLeft = -1;	// the other colors' pieces left when the bomb's color is gone (the fill's cascades come after)
			ZEventSystem.EventDelegate<PuzzlePieceDestroyed> onDestroyed = e => othersLeft = othersLeft < 0 && sameColor.All(pp => pp == null || pp.IsDying) ? others.Count(pp => pp != null && !pp.IsDying) : othersLeft;
			ZEventSystem.AddListener(onDestroyed);
			board.Swipe(new CRPair(0, 0), new CRPair(1, 0));
			board.WaitForTheMove();	// the move and its cascades
			ZEventSystem.RemoveListener(onDestroyed);

			Assert.All(sameColor, pp => Assert.True(pp == null || pp.IsDying));
			Assert.True(othersLeft > 0);
			Assert.True(bomb == null || bomb.IsDying);
			Assert.True(board.Puzzle.progressEvent.score > scoreBefore);
			Assert.Equal(25, board.PiecesOnTheirSpots());
			Assert.Empty(board.BoardErrors());
		}
	}
}
