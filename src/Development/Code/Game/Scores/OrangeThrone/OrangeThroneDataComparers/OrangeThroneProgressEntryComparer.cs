/*
 * Defines a progress entry holding a user ID, a carrot total and a snowball flag. Its comparer
 * sorts entries with the flag set ahead of those without, then orders each group by carrots from
 * most to fewest.
 */
using System.Collections.Generic;
using leash.core.subsystems;
using leash.core.utilities;
namespace leash.game.scores
{
    public struct OrangeThroneProgressEntry
    {
        public string UserID;
        public int AccumulatedCarrots;
        public bool HasDefeatedSnowball;
        
        public OrangeThroneProgressEntry(string userID, int accumulatedCarrots, bool hasDefeatedSnowball)
        {
            UserID = userID;
            AccumulatedCarrots = accumulatedCarrots;
            HasDefeatedSnowball = hasDefeatedSnowball;
        }
    }

    public class OrangeThroneProgressEntryComparer : IComparer<OrangeThroneProgressEntry>
    {
        public int Compare(OrangeThroneProgressEntry x, OrangeThroneProgressEntry y)
        {
            // The flag outranks carrots: a flagged x with 10 carrots against an unflagged y with
            // 50 returns -1, so x sorts first.
            if (x.HasDefeatedSnowball)
            {
                if (!y.HasDefeatedSnowball)
                {
                    return -1;
                }
                return CompareCarrots(x, y);
            }
            else if (y.HasDefeatedSnowball)
            {
                return 1;
            }
            
            return CompareCarrots(x, y);
        }
        
        /// <summary>
        /// Returns -1 when x has more carrots, so larger totals sort first; x with 30 against y
        /// with 20 gives -1, and equal totals give 0, leaving tie order to the sort.
        /// </summary>
        private int CompareCarrots(OrangeThroneProgressEntry x, OrangeThroneProgressEntry y)
        {
            if(x.AccumulatedCarrots > y.AccumulatedCarrots)
            {       
                return -1;
            }
            else if(y.AccumulatedCarrots > x.AccumulatedCarrots)
            {
                return 1;
            }
            
            return 0;
        }
    }
}
