/*
 * Holds an ordered list of AI run entries, each naming a weight set, a level, an optional seed and
 * difficulty, and an iteration count, plus playlist-wide speed, timeout, continuous and
 * unlimited-moves settings. EntryIndex and EntryIteration form a cursor: Reset rewinds it, Next
 * advances it, and the Get and Uses accessors read the entry under it. ImportAIPlaylistFromFile
 * builds a playlist from a text file of key=value lines. Keys before the first [ENTRY] line set
 * playlist-wide options, and keys after it fill the current entry. New entries take their weight
 * set from the AIWeightBank config asset's default.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using leash.core.config;

namespace leash.game.ai
{
	[Serializable]
	public class AIPlaylist
	{
		[Serializable]
		public class PlaylistEntry
		{
			public bool UseSpecificSeed;
			public bool UseSpecificDifficulty;
			public float SpecificDifficulty;
			public int LevelIndex;
			public int SpecificSeed;
			public int Iterations;
			public string AIWeightSet;

			public PlaylistEntry(string weightSet)
			{
				AIWeightSet = weightSet;
				LevelIndex = 1;
				SpecificSeed = 0;
				SpecificDifficulty = 0.5f;
				UseSpecificSeed = false;
				UseSpecificDifficulty = false;
				Iterations = 5;
			}
		}

		[SerializeField]
		private bool m_IsContinuous;
		[SerializeField]
		private bool m_UnlimitedMoves;

		[SerializeField]
		private List<PlaylistEntry> m_Entries = new List<PlaylistEntry>();
		[SerializeField]
		private float m_SimulationSpeed = 1f;
		[SerializeField]
		private int m_Timeout = 5;

		public int EntryIndex
		{
			get; private set;
		}

		public int EntryIteration
		{
			get; private set;
		}

		public bool IsFinished
		{
			get; private set;
		}

		public List<PlaylistEntry> Entries
		{
			get { return m_Entries; }
		}

		public bool IsContinuous
		{
			get { return m_IsContinuous; }
			set { m_IsContinuous = value; }
		}

		public float SimulationSpeed
		{
			get { return m_SimulationSpeed; }
			set { m_SimulationSpeed = value; }
		}

		public int Timeout
		{
			get { return m_Timeout; }
			set { m_Timeout = value; }
		}

		public bool UnlimitedMoves
		{
			get { return m_UnlimitedMoves; }
			set { m_UnlimitedMoves = value; }
		}

		public void Reset()
		{
			EntryIteration = EntryIndex = 0;

			// An empty playlist counts as finished at once, which keeps Next from indexing into an
			// empty list.
			IsFinished = (Entries.Count == 0);
		}

		/// <summary>
		/// Counts iterations within the current entry, then moves to the next entry. For example,
		/// with entries of 2 and 1 iterations, successive calls give (0,1), (1,0), and then index
		/// 2, which either wraps to (0,0) when continuous or sets IsFinished.
		/// </summary>
		public void Next()
		{
			EntryIteration++;

			if (EntryIteration >= Entries[EntryIndex].Iterations)
			{
				EntryIteration = 0;
				EntryIndex++;

				if (EntryIndex >= Entries.Count)
				{
					if (IsContinuous)
					{
						Reset();
					}
					else
					{
						IsFinished = true;
					}
				}
			}
		}

		public int GetLevelIndex()
		{
			// Once a non-continuous playlist finishes, EntryIndex equals Entries.Count, so the
			// accessors return their fallback values instead of throwing.
			if (EntryIndex >= 0 && EntryIndex < Entries.Count)
			{
				return Entries[EntryIndex].LevelIndex;
			}

			return -1;
		}

		public string GetAIName()
		{
			if (EntryIndex >= 0 && EntryIndex < Entries.Count)
			{
				return Entries[EntryIndex].AIWeightSet;
			}

			return null;
		}

		public bool UsesSpecificSeed()
		{
			if (EntryIndex >= 0 && EntryIndex < Entries.Count)
			{
				return Entries[EntryIndex].UseSpecificSeed;
			}

			return true;
		}

		public bool UsesSpecificDifficulty()
		{
			if (EntryIndex >= 0 && EntryIndex < Entries.Count)
			{
				return Entries[EntryIndex].UseSpecificDifficulty;
			}

			return true;
		}

		public int GetSeed()
		{
			if (EntryIndex >= 0 && EntryIndex < Entries.Count)
			{
				return Entries[EntryIndex].SpecificSeed;
			}

			return 0;
		}

		public float GetDifficulty()
		{
			if (EntryIndex >= 0 && EntryIndex < Entries.Count)
			{
				// Difficulty read from a file is not range-checked, so it is clamped here; a value
				// of 1.5 becomes 1.
				return Mathf.Clamp01(Entries[EntryIndex].SpecificDifficulty);
			}

			return 0;
		}

		public static AIPlaylist ImportAIPlaylistFromFile(string filename)
		{
			// Returns null on a missing name, on any exception while reading, and on a file with
			// no entries.
			if (string.IsNullOrEmpty(filename))
			{
				return null;
			}
			
			try
			{
				using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
				{
					using (StreamReader reader = new StreamReader(stream))
					{
						bool hasStartedAnyEntry = false;
						AIPlaylist playlist = new AIPlaylist();
						PlaylistEntry currentEntry = null;

						while (!reader.EndOfStream)
						{
							string line = reader.ReadLine();
							if (string.IsNullOrEmpty(line))
							{
								continue;
							}

							// Each [ENTRY] line commits the entry in progress and starts a new one
							// with the default values.
							if (line == "[ENTRY]")
							{
								if (currentEntry != null)
								{
									playlist.Entries.Add(currentEntry);
								}

								currentEntry = CreateNewEntry();

								hasStartedAnyEntry = true;
								continue;
							}

							// Lines with no '=' or more than one '=' are skipped. Keys are not
							// trimmed, so "level = 3" has key "level " and is ignored.
							string[] keyAndValue = line.Split('=');
							if (keyAndValue.Length != 2)
							{
								continue;
							}

							if (hasStartedAnyEntry)
							{
								switch (keyAndValue[0].ToLower())
								{
									case "level":
										{
											int level;
											// Non-positive or unparsable levels leave the default
											// of 1.
											if (int.TryParse(keyAndValue[1], out level) && level > 0)
											{
												currentEntry.LevelIndex = level;
											}
										}
										break;
									case "iterations":
										{
											int iterations;
											if (int.TryParse(keyAndValue[1], out iterations) && iterations > 0)
											{
												currentEntry.Iterations = iterations;
											}
										}
										break;
									case "ai":
										{
											// Matching is case-insensitive, and the bank's own
											// spelling is stored. An unknown name keeps the
											// default weight set.
											string nameLowerC = keyAndValue[1].ToLower();
											for (int i = 0; i < ConfigAsset<AIWeightBank>.Instance.AIWeights.Length; i++)
											{
												if (nameLowerC == ConfigAsset<AIWeightBank>.Instance.AIWeights[i].Name.ToLower())
												{
													currentEntry.AIWeightSet = ConfigAsset<AIWeightBank>.Instance.AIWeights[i].Name;
													break;
												}
											}
										}
										break;
									case "seed":
										{
											int seed;
											// Only positive seeds turn on UseSpecificSeed, so
											// seed=0 leaves the entry without a fixed seed.
											if (int.TryParse(keyAndValue[1], out seed) && seed > 0)
											{
												currentEntry.UseSpecificSeed = true;
												currentEntry.SpecificSeed = seed;
											}
										}
										break;
									case "difficulty":
										{
											float difficulty;
											// Any parsable float is accepted here, and
											// GetDifficulty clamps it later; parsing follows the
											// current culture.
											if (float.TryParse(keyAndValue[1], out difficulty))
											{
												currentEntry.UseSpecificDifficulty = true;
												currentEntry.SpecificDifficulty = difficulty;
											}
										}
										break;
								}
							}
							else
							{
								switch (keyAndValue[0].ToLower())
								{
									case "speed":
										{
											float speed;
											if (float.TryParse(keyAndValue[1], out speed) && speed > 0)
											{
												playlist.SimulationSpeed = speed;
											}
										}
										break;
									case "timeout":
										{
											int timeout;
											// No range check is made, so zero or negative timeouts
											// are stored as given.
											if (int.TryParse(keyAndValue[1], out timeout))
											{
												playlist.Timeout = timeout;
											}
										}
										break;
									case "continuous":
										{
											bool isContinuous;
											if (bool.TryParse(keyAndValue[1], out isContinuous))
											{
												playlist.IsContinuous = isContinuous;
											}
										}
										break;
									case "unlimitedmoves":
										{
											bool unlimitedMoves;
											if (bool.TryParse(keyAndValue[1], out unlimitedMoves))
											{
												playlist.UnlimitedMoves = unlimitedMoves;
											}
										}
										break;
								}
							}
						}

						// The last entry has no following [ENTRY] line to commit it.
						if (currentEntry != null)
						{
							playlist.Entries.Add(currentEntry);
						}

						// Global options alone do not make a playlist; without entries the result
						// is null.
						if (playlist.Entries.Count > 0)
						{
							return playlist;
						}
					}
				}
			}
			catch
			{
			}

			return null;
		}

		private static PlaylistEntry CreateNewEntry()
		{
			int weightIndex = ConfigAsset<AIWeightBank>.Instance.DefaultWeightIndex;
			AIWeightBank.AIWeightPair weights = ConfigAsset<AIWeightBank>.Instance.AIWeights[weightIndex];
			return new PlaylistEntry(weights.Name);
		}
	}
}
