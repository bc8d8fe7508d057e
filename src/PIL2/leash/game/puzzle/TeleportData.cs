/*
 * Holds a puzzle's teleport links as pairs of entry and exit cells built from transport records,
 * and answers lookups by cell or by column. The constructor fills a pair list and two indexes
 * keyed by source column and by destination column. The Is and Does queries scan the list, while
 * the column getters read the indexes. GetTeleportCoords maps a cell to the other end of its link
 * in either direction.
 */
using System.Collections.Generic;
using System.Linq;

namespace leash.game.puzzle
{
	public struct TeleportPair
	{
		public CRPair From;
		public CRPair To;

		public TeleportPair(CRPair from, CRPair to)
		{
			From = from;
			To = to;
		}
	}

	public class TeleportData
	{
		private List<TeleportPair> m_TeleportPairs = new List<TeleportPair>();
		/// <summary>
		/// Keyed by From.col. Each list keeps pairs in input order, and a key exists only for a
		/// column that holds at least one source.
		/// </summary>
		private Dictionary<int, List<TeleportPair>> m_TeleportSourceColumnMap = new Dictionary<int, List<TeleportPair>>();
		private Dictionary<int, List<TeleportPair>> m_TeleportDestinationColumnMap = new Dictionary<int, List<TeleportPair>>();
		
		public TeleportData(List<Transport> transportData)
		{
			BuildPuzzleTeleportData(transportData);
		}

		public void BuildPuzzleTeleportData(List<Transport> transportData)
		{
			m_TeleportPairs.Clear();
			if(transportData != null)
			{
				for(int i = 0; i < transportData.Count; ++i)
				{
					Transport transport = transportData[i];
					// Need 2 coords (rows & cols) for a valid transport
					if(transport == null
						|| transport.m_Coordinates == null
						|| transport.m_Coordinates.Count < 2)
					{
						continue;
					}
					// Only the first two coordinates are used: index 0 is the entry cell and index
					// 1 the exit. Any further coordinates are ignored.
					TeleportPair teleportPair = new TeleportPair(new CRPair(transport.m_Coordinates[0]), new CRPair(transport.m_Coordinates[1]));
					m_TeleportPairs.Add(teleportPair);

					// populate the source column map
					List<TeleportPair> columnList;
					if(!m_TeleportSourceColumnMap.TryGetValue(teleportPair.From.col, out columnList))
					{
						columnList = new List<TeleportPair>();
						m_TeleportSourceColumnMap[teleportPair.From.col] = columnList;
					}
					m_TeleportSourceColumnMap[teleportPair.From.col].Add(teleportPair);
					
					// populate the destination column map
					if(!m_TeleportDestinationColumnMap.TryGetValue(teleportPair.To.col, out columnList))
					{
						columnList = new List<TeleportPair>();
						m_TeleportDestinationColumnMap[teleportPair.To.col] = columnList;
					}
					m_TeleportDestinationColumnMap[teleportPair.To.col].Add(teleportPair);
				}
			}
		}

		/// <summary>
		/// When destination is true, row/col is matched against To and the From cell is returned;
		/// otherwise it is the reverse. The first pair in list order wins, so a cell shared by two
		/// transports resolves to the earlier one.
		/// </summary>
		public bool GetTeleportCoords(int row, int col, bool destination, out int outputRow, out int outputCol)
		{
			for(int i = 0; i < m_TeleportPairs.Count; ++i)
			{
				TeleportPair teleportPair = m_TeleportPairs[i];
				if(destination)
				{
					if(teleportPair.To.row == row &&
						teleportPair.To.col == col)
					{
						outputRow = teleportPair.From.row;
						outputCol = teleportPair.From.col;
						return true;
					}
				}
				else
				{
					if(teleportPair.From.row == row &&
						teleportPair.From.col == col)
					{
						outputRow = teleportPair.To.row;
						outputCol = teleportPair.To.col;
						return true;
					}
				}
			}

			// With no match, both outputs are -1, so callers must check the return value first.
			outputRow = outputCol = -1;
			return false;
		}

		public bool IsTeleportDestination(CRPair cr)
		{
			return m_TeleportPairs.Any(t => t.To == cr);
		}

		public bool IsTeleportSource(CRPair cr)
		{
			return m_TeleportPairs.Any(t => t.From == cr);
		}

		public bool IsTeleport(CRPair cr)
		{
			return IsTeleportSource(cr) || IsTeleportDestination(cr);
		}

		public bool DoesColumnHaveTeleportDestination(int col)
		{
			return m_TeleportPairs.Any(t => t.To.col == col);
		}

		public bool DoesColumnHaveTeleportSource(int col)
		{
			return m_TeleportPairs.Any(t => t.From.col == col);
		}

		public List<TeleportPair> GetTeleportSourcesInColumn(int col)
		{
			// Returns null rather than an empty list when no source sits in col. The list returned
			// is the stored one, so changing it changes the index.
			List<TeleportPair> columnList = null;
			m_TeleportSourceColumnMap.TryGetValue(col, out columnList);

			return columnList;
		}

		public List<TeleportPair> GetDestinationsInColumn(int col)
		{
			List<TeleportPair> columnList = null;
			m_TeleportDestinationColumnMap.TryGetValue(col, out columnList);

			return columnList;
		}
	}
}
