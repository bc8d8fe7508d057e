/*
 * AI variant that ignores board scoring and picks a random candidate match; a move counts as found
 * only when the chosen match is non-null.
 */
using leash.game.ai;
using leash.game.assetbundles;
using leash.game.ui;
using MatchThree;
using PuzzleFish;
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace leash.game.ai
{
    public class AIRandom : AIBase
    {	
		public AIRandom() : base() {}
		
        protected override bool FindBestMatch(CBoardAnalyzer.CSimpleBoard board, List<CBoardAnalyzer.CPotentialMatch> matches, out CBoardAnalyzer.CPotentialMatch bestMatch)
        {
            bestMatch = AIUtils.RandomElement(matches);

            return bestMatch != null;
        }
    }
}
