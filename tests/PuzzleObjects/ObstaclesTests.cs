using System.Collections.Generic;
using System.Linq;
using Pets.Tests.Puzzle;
using Xunit;

namespace Pets.Tests.PuzzleObjects
{
	public class ObstaclesTests
	{
		[Fact]
		public void TheLevelsVentHoldsItsCellsTakesTheHitsOfMatchesBesideItAndBreaks()
		{
			using PuzzleBoard board = PuzzleBoard.Start(startupLevel: 5);
			IceBlock vent = board.Puzzle.GetComponentInChildren<IceBlock>();
			List<BoardSpot> held = board.Puzzle.board.Where(bs => bs.isInIceBlock).ToList();
			Assert.Equal(new[] { "a0", "b0", "a1", "b1", "a2", "b2" }, held.Select(bs => bs.coordinates.print).ToArray());
			Assert.Equal("3", vent.m_HitsLabel.text);

			List<IceBlockEvent.eActions> heard = new List<IceBlockEvent.eActions>();
			ZEventSystem.EventDelegate<IceBlockEvent> listener = e => heard.Add(e.action);
			ZEventSystem.AddListener(listener);
			try
			{
				for (int i = 0; i < 15 && !vent.destroyed; i++)
				{
					board.PlayAMatch();
				}
			}
			finally
			{
				ZEventSystem.RemoveListener(listener);
			}

			// Each hit counts down; the third breaks it and frees its cells.
			Assert.True(vent.destroyed);
			Assert.Equal(3, vent.hits);
			Assert.Equal(new[] { IceBlockEvent.eActions.hit, IceBlockEvent.eActions.hit, IceBlockEvent.eActions.hit, IceBlockEvent.eActions.destroyed }, heard.ToArray());
			Assert.False(vent.m_HitsLabel.gameObject.activeSelf);
			Assert.DoesNotContain(held, bs => bs.isInIceBlock);
			Assert.Empty(board.BoardErrors());
		}
	}
}
