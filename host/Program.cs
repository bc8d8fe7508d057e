using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using leash.game.state;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
	// The short program that plays Unity's part: it starts the game from its start scene, runs the frame loop and
	// plays the device, reading the player's input as lines (from a file named on the command line, else the terminal):
	//   tap X Y              a touch at screen coordinates
	//   drag X1 Y1 X2 Y2     a touch that moves from one point to another
	//   press PATH           presses the active button at that GameObject path (as `buttons` lists it)
	//   slide PATH VALUE     moves the active slider at that GameObject path to a value
	//   buttons              lists the active buttons and sliders
	//   board                lists the puzzle's pieces (column, row, type) at their screen coordinates, the moves and score
	//   wait N               runs N frames
	//   away S               the app loses focus for S seconds (the device's home button) and comes back
	//   quit                 ends the game
	public static class Program
	{
		private const int kFramesPerStep = 5;

		public static int Main(string[] args)
		{
			TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
			ZEventSystem.AddListener<GameStateEvent>(e => Console.WriteLine("[host] state: " + e.state));
			StartScene.ServerFolder = Environment.GetEnvironmentVariable("PETS_SERVER_FOLDER");
			StartScene.Start(Path.Combine(Directory.GetCurrentDirectory(), "host-data"));
			StandIn.RunFrames(60);

			string line;
			while ((line = input.ReadLine()) != null)
			{
				Console.WriteLine("> " + line);
				if (!Play(line.Trim()))
				{
					break;
				}
			}
			StartScene.Server.Dispose();
			return 0;
		}

		public static bool Play(string line)
		{
			string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0 || words[0].StartsWith("#"))
			{
				return true;
			}
			switch (words[0])
			{
				case "tap":
					Touch(new Vector2(float.Parse(words[1]), float.Parse(words[2])), null);
					break;
				case "drag":
					Touch(new Vector2(float.Parse(words[1]), float.Parse(words[2])), new Vector2(float.Parse(words[3]), float.Parse(words[4])));
					break;
				case "press":
					Button button = ActiveButtons().FirstOrDefault(b => PathOf(b.transform) == line.Substring(6).Trim());
					if (button == null)
					{
						Console.WriteLine("[host] no active button " + line.Substring(6).Trim());
						break;
					}
					button.onClick.Invoke();
					StandIn.RunFrames(kFramesPerStep);
					break;
				case "slide":
					Slider slider = UnityEngine.Object.FindObjectsOfType<Slider>().FirstOrDefault(s => s.isActiveAndEnabled && PathOf(s.transform) == words[1]);
					if (slider == null)
					{
						Console.WriteLine("[host] no active slider " + words[1]);
						break;
					}
					slider.value = float.Parse(words[2]);
					StandIn.RunFrames(kFramesPerStep);
					break;
				case "buttons":
					foreach (Button b in ActiveButtons())
					{
						Console.WriteLine("[host] button " + PathOf(b.transform));
					}
					foreach (Slider s in UnityEngine.Object.FindObjectsOfType<Slider>().Where(s => s.isActiveAndEnabled))
					{
						Console.WriteLine("[host] slider " + PathOf(s.transform));
					}
					break;
				case "wait":
					StandIn.RunFrames(int.Parse(words[1]));
					break;
				case "board":
					PrintBoard();
					break;
				case "away":
					StandIn.SetFocus(false);
					System.Threading.Thread.Sleep((int)(float.Parse(words[1]) * 1000));
					StandIn.SetFocus(true);
					StandIn.RunFrames(kFramesPerStep);
					break;
				case "quit":
					return false;
				default:
					Console.WriteLine("[host] unknown line: " + line);
					break;
			}
			return !StandIn.QuitRequested;
		}

		// What the player sees of the board: each piece where it shows on the screen (through the scene camera).
		private static void PrintBoard()
		{
			global::Puzzle puzzle = UnityEngine.Object.FindObjectOfType<global::Puzzle>();
			if (puzzle == null || ZEnvironment.get == null)
			{
				Console.WriteLine("[host] no board");
				return;
			}
			Console.WriteLine("[host] moves " + puzzle.movesEvent.movesLeft + " score " + puzzle.progressEvent.score);
			foreach (PuzzlePiece piece in puzzle.allPieces.Where(p => p != null && p.boardSpot != null).OrderBy(p => p.coordinates.row).ThenBy(p => p.coordinates.col))
			{
				Vector2 screen = ScreenOf(puzzle, piece.coordinates);
				Console.WriteLine(string.Format("[host] piece {0},{1} {2} at {3:0} {4:0}", piece.coordinates.col, piece.coordinates.row, piece.m_PieceType, screen.x, screen.y));
			}
		}

		// Where a board spot shows on the screen, through the puzzle scene's camera.
		public static Vector2 ScreenOf(global::Puzzle puzzle, CRPair spot)
		{
			Vector3 world = puzzle.transform.TransformPoint(puzzle.GetBoardSpot(spot).localPosition);
			return ZEnvironment.get.m_SceneCamera.WorldToScreenPoint(world);
		}

		private static void Touch(Vector2 from, Vector2? to)
		{
			Input.StandInTouch(0, TouchPhase.Began, from);
			StandIn.RunFrames(1);
			if (to.HasValue)
			{
				for (int step = 1; step <= kFramesPerStep; step++)
				{
					Input.StandInTouch(0, TouchPhase.Moved, Vector2.Lerp(from, to.Value, step / (float)kFramesPerStep));
					StandIn.RunFrames(1);
				}
			}
			Input.StandInTouch(0, TouchPhase.Ended, to ?? from);
			StandIn.RunFrames(kFramesPerStep);
		}

		public static IEnumerable<Button> ActiveButtons()
		{
			return UnityEngine.Object.FindObjectsOfType<Button>().Where(b => b.isActiveAndEnabled && b.interactable);
		}

		public static string PathOf(Transform t)
		{
			return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
		}
	}
}
