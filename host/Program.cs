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
	//   drag X1 Y1 X2 Y2 ... a touch that moves from one point to the next, through each point in turn
	//   press PATH [N]       presses the active button at that GameObject path (the N-th of those that share it, as
	//                        `buttons` numbers them), running frames until it shows (a few seconds of real time at most)
	//   slide PATH VALUE     moves the active slider at that GameObject path to a value, once it shows
	//   buttons              lists the active buttons and sliders, and an open native alert with its buttons
	//   alert N              presses the N-th button of the open native alert
	//   texts                lists the active labels with the text they show
	//   board                lists the puzzle's pieces (column, row, type) at their screen coordinates ("hint" on those the hint
	//                        shows, "viper" on those under the viper), the moves and score
	//   wait N               runs N frames
	//   back                 the phone's back button
	//   away S               the app goes to the background for S seconds (the device's home button) and comes back
	//   offline, online      turns the phone's network off and on
	//   quit                 ends the game
	public static class Program
	{
		private const int kFramesPerStep = 5;
		private const double kControlWaitSeconds = 5;
		private static int s_UrlsShown;

		public static int Main(string[] args)
		{
			// The lines come from FILE if one is named first; the options after it (-startuplevel N, -simulate, ...) are
			// the process's arguments, which the game's TestSetup reads.
			TextReader input = args.Length > 0 && !args[0].StartsWith("-") ? new StreamReader(args[0]) : Console.In;
			// Added again each time the start scene is built: a restart's shutdown removes the game's listeners.
			StartScene.StateListener = e => Console.WriteLine("[host] state: " + e.state);
			Device.Language = Environment.GetEnvironmentVariable("PETS_LANGUAGE") ?? Device.Language;
			Device.Country = Environment.GetEnvironmentVariable("PETS_COUNTRY") ?? Device.Country;
			StartScene.ServerFolder = Environment.GetEnvironmentVariable("PETS_SERVER_FOLDER");
			StartScene.Start(Path.Combine(Directory.GetCurrentDirectory(), "host-data"));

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
				case "drag":
					Touch(Enumerable.Range(0, (words.Length - 1) / 2).Select(i => new Vector2(float.Parse(words[1 + 2 * i]), float.Parse(words[2 + 2 * i]))).ToArray());
					break;
				case "press":
					string path = line.Substring(6).Trim();
					int index = 1;
					int space = path.LastIndexOf(' ');
					if (space > 0 && int.TryParse(path.Substring(space + 1), out index))
					{
						path = path.Substring(0, space);
					}
					else
					{
						index = 1;
					}
					Button button = null;
					WaitFor(() => (button = ActiveButtons().Where(b => PathOf(b.transform) == path).Skip(index - 1).FirstOrDefault()) != null);
					if (button == null)
					{
						Console.WriteLine("[host] no active button " + line.Substring(6).Trim());
						break;
					}
					button.onClick.Invoke();
					StandIn.RunFrames(kFramesPerStep);
					break;
				case "slide":
					Slider slider = null;
					WaitFor(() => (slider = UnityEngine.Object.FindObjectsOfType<Slider>().FirstOrDefault(s => s.isActiveAndEnabled && PathOf(s.transform) == words[1])) != null);
					if (slider == null)
					{
						Console.WriteLine("[host] no active slider " + words[1]);
						break;
					}
					slider.value = float.Parse(words[2]);
					StandIn.RunFrames(kFramesPerStep);
					break;
				case "buttons":
					List<string> paths = ActiveButtons().Select(b => PathOf(b.transform)).ToList();
					for (int i = 0; i < paths.Count; i++)
					{
						int shared = paths.Count(p => p == paths[i]);
						Console.WriteLine("[host] button " + paths[i] + (shared > 1 ? " " + (paths.Take(i).Count(p => p == paths[i]) + 1) : ""));
					}
					foreach (Slider s in UnityEngine.Object.FindObjectsOfType<Slider>().Where(s => s.isActiveAndEnabled))
					{
						Console.WriteLine("[host] slider " + PathOf(s.transform));
					}
					EtceteraAndroidStandInDialog alert = EtceteraAndroid.StandInOpenAlert;
					if (alert != null)
					{
						Console.WriteLine("[host] alert \"" + alert.Title + "\": " + alert.Message + string.Concat(alert.Buttons.Select((b, i) => " [" + (i + 1) + "] " + b)));
					}
					break;
				case "alert":
					alert = EtceteraAndroid.StandInOpenAlert;
					int number = int.Parse(words[1]);
					if (alert == null || number < 1 || number > alert.Buttons.Count)
					{
						Console.WriteLine("[host] no alert button " + words[1]);
						break;
					}
					EtceteraAndroid.StandInPressAlertButton(alert.Buttons[number - 1]);
					StandIn.RunFrames(kFramesPerStep);
					break;
				case "texts":
					foreach (Component label in UnityEngine.Object.FindObjectsOfType<Text>().Cast<Component>().Concat(UnityEngine.Object.FindObjectsOfType<TMPro.TextMeshProUGUI>()).Where(l => ((Behaviour)l).isActiveAndEnabled))
					{
						string text = label is Text ? ((Text)label).text : ((TMPro.TextMeshProUGUI)label).text;
						if (!string.IsNullOrEmpty(text))
						{
							Console.WriteLine("[host] text " + PathOf(label.transform) + ": " + text.Replace("\n", " "));
						}
					}
					break;
				case "back":
					Input.StandInKey(KeyCode.Escape, true);
					StandIn.RunFrames(1);
					Input.StandInKey(KeyCode.Escape, false);
					StandIn.RunFrames(kFramesPerStep);
					break;
				case "offline":
				case "online":
					Device.SetOnline(words[0] == "online");
					StandIn.RunFrames(kFramesPerStep);
					break;
				case "wait":
					// A millisecond of real time a frame at least, as the game's server answers take real time.
					for (int frame = int.Parse(words[1]); frame > 0; frame--)
					{
						StandIn.RunFrames(1);
						System.Threading.Thread.Sleep(1);
					}
					break;
				case "board":
					PrintBoard();
					break;
				case "away":
					StandIn.SetFocus(false);
					StandIn.SetPaused(true);
					System.Threading.Thread.Sleep((int)(float.Parse(words[1]) * 1000));
					StandIn.SetPaused(false);
					StandIn.SetFocus(true);
					StandIn.RunFrames(kFramesPerStep);
					break;
				case "quit":
					return false;
				default:
					Console.WriteLine("[host] unknown line: " + line);
					break;
			}
			// What the phone shows of a URL the game opens.
			for (s_UrlsShown = Math.Min(s_UrlsShown, StandIn.OpenedUrls.Count); s_UrlsShown < StandIn.OpenedUrls.Count; s_UrlsShown++)
			{
				Console.WriteLine("[host] open url: " + StandIn.OpenedUrls[s_UrlsShown]);
			}
			return !StandIn.QuitRequested;
		}

		// Runs frames until the condition holds (the game answers the server in real time), for a few seconds at most.
		private static void WaitFor(Func<bool> condition)
		{
			DateTime end = DateTime.UtcNow.AddSeconds(kControlWaitSeconds);
			while (!condition() && DateTime.UtcNow < end)
			{
				StandIn.RunFrames(1);
				System.Threading.Thread.Sleep(1);
			}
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
				Animation layer = piece.GetAnimLayer((int)PuzzlePiece.eAnimLayers.all);	// where the piece plays the hint's clip
				bool hint = puzzle.m_HintAnimClip != null && layer != null && layer.IsPlaying(puzzle.m_HintAnimClip.name);
				Console.WriteLine(string.Format("[host] piece {0},{1} {2} at {3:0} {4:0}{5}{6}", piece.coordinates.col, piece.coordinates.row, piece.m_PieceType, screen.x, screen.y, hint ? " hint" : "", piece.boardSpot.m_Viper ? " viper" : ""));
			}
		}

		// Where a board spot shows on the screen, through the puzzle scene's camera.
		public static Vector2 ScreenOf(global::Puzzle puzzle, CRPair spot)
		{
			Vector3 world = puzzle.transform.TransformPoint(puzzle.GetBoardSpot(spot).localPosition);
			return ZEnvironment.get.m_SceneCamera.WorldToScreenPoint(world);
		}

		// One touch: down at the first point, moving on to each next point in turn, up at the last.
		private static void Touch(Vector2[] points)
		{
			Input.StandInTouch(0, TouchPhase.Began, points[0]);
			StandIn.RunFrames(1);
			for (int point = 1; point < points.Length; point++)
			{
				for (int step = 1; step <= kFramesPerStep; step++)
				{
					Input.StandInTouch(0, TouchPhase.Moved, Vector2.Lerp(points[point - 1], points[point], step / (float)kFramesPerStep));
					StandIn.RunFrames(1);
				}
			}
			Input.StandInTouch(0, TouchPhase.Ended, points[points.Length - 1]);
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
