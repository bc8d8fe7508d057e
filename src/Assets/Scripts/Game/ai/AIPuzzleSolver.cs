/*
 * Scores every candidate move on a match-three board and returns one of the top-scoring moves,
 * chosen at random among ties. Once per board it fills a per-spot map of weighted static factors
 * (walls, cages, tile spread, reveals, height in the fill, paths below climbers). It also records
 * droppers with their preferred sideways direction. Then, for each move, it simulates the hits of
 * the matched spans, of merges, of the special pieces they set off (bombs, line clears,
 * AI-targeted radial clears, color bombs) and of dropper shifts, summing weights into a
 * PotentialMatchScore. String IDs make each factor count once per move, and a set of destroyed
 * pieces makes each piece count once, which also ends chain reactions. The spot map must be reset
 * before any other step because IsInRange reads its dimensions, and dropper state is cloned afresh
 * for every move.
 */
using System;
using System.Collections.Generic;
using leash.core.logging;
using MatchThree;
using UnityEngine;

namespace leash.game.ai
{
    /// <summary>
    /// Implements FindBestMatch from AIBase; all per-board state lives in fields and is rebuilt on
    /// each call, so an instance scores one board at a time.
    /// </summary>
    public class AIPuzzleSolver : AIBase
    {
        // scoring ID prefixes.  If you modify the id string, make sure that 2 different instances of a factor won't score multiple times.
        private const string kCagePrefix = "CAGE";
        private const string kBreakableWallPrefix = "BW";
        private const string kTileSpreadPrefix = "TS";
        private const string kBoardRevealPrefix = "BR";
        private const string kVerticalBonusPrefix = "VB";
        private const string kClimberFallPrefix = "CLMB";
        private const string kDropperFallPrefix = "DRP";

        // AI damage limits - don't apply damage beyond these points
        private const int kBoardRevealOverVisibleLimit = 2;
        /// <summary>
        /// With the over limit, a spot with more than 2 over-layers or more than 1 under-layer is
        /// scored as an unknown reveal; any other spot covering the reveal area gets the
        /// known-reveal weight instead.
        /// </summary>
        private const int kBoardRevealUnderVisibleLimit = 1;
        /// <summary>
        /// Steps are counted from the origin even when they land off the grid or on skipped spots,
        /// so a clear reaches at most 8 spots each way and never yields the origin itself.
        /// </summary>
        private const int kLineClearLength = 8; // for column/row clears, how far do we search for blockers or edges?
        /// <summary>
        /// Two merged RadialAI pieces run this many radial clears, each picking a different target
        /// because targeted spots are remembered per move.
        /// </summary>
        private const int kNumberOfAITargetersInMerge = 3; // how many AI targeted hits do 2 active AI targeters cause?
        /// <summary>
        /// Separates prefix, row and column so that row 1 column 23 ("-1-23") and row 12 column 3
        /// ("-12-3") give different IDs.
        /// </summary>
        private const char kDash = '-'; // used for creating ids

        /// <summary>
        /// Set at the start of each FindBestMatch; every helper reads the board through it, so none
        /// may run before that assignment.
        /// </summary>
        private CBoardAnalyzer.CSimpleBoard m_Board;
        private AIWeights m_Weights;
        /// <summary>
        /// Rows by columns, allocated once and reset in place on later calls; IsInRange takes the
        /// board bounds from its lengths.
        /// </summary>
        private BoardSpotScore[][] m_BoardSpotScores; // map of potential hits with static value modifications

        // sorting/using collections
        private List<KeyValuePair<CBoardAnalyzer.CPotentialMatch, long>> m_MatchScores = new List<KeyValuePair<CBoardAnalyzer.CPotentialMatch, long>>();
        /// <summary>
        /// Holds every move tied for the top score; FindBestMatch picks one of them at random.
        /// </summary>
        private List<CBoardAnalyzer.CPotentialMatch> m_BestMatches = new List<CBoardAnalyzer.CPotentialMatch>();

        // to track droppers independently (to reset drop step values)
        private List<DropperData> m_DropperBaseCollection = new List<DropperData>();
        /// <summary>
        /// Per-move copy of the base dropper list, rebuilt before each move is scored; move scoring
        /// changes dropper columns here, and every dropper lookup reads this copy, so the base list
        /// stays as found on the board.
        /// </summary>
        private List<DropperData> m_DropperClone = new List<DropperData>();

        /// <summary>
        /// Declared in priority order: a radial clear prefers any objective over any obstacle and
        /// any obstacle over a special piece, comparing scores only within one type; None is the
        /// starting value and loses to all.
        /// </summary>
        private enum AITargetType
        {
            Objective,
            Obstacle,
            SpecialPiece,
            None,
        }

        public AIPuzzleSolver(AIWeights weights)
        {
            m_Weights = weights;
        }

        private static LogEmitter s_LogEmitter = new LogEmitter(LogGroups.AI, "AIPuzzleSolver");
        #region Properties

        private AIWeights Weights
        {
            get { return m_Weights; }
        }

        private int BoardWidth
        {
            get { return m_Board.m_nNumColumns; }
        }

        private int BoardHeight
        {
            get { return m_Board.m_nNumRows; }
        }

        private static LogEmitter Log
        {
            get { return s_LogEmitter; }
        }

        #endregion

        /// <summary>
        /// Scores each move against the board, keeps all moves sharing the highest total and
        /// returns one of them at random; the result is true only when a move was picked.
        /// </summary>
        protected override bool FindBestMatch(CBoardAnalyzer.CSimpleBoard board, List<CBoardAnalyzer.CPotentialMatch> matches, out CBoardAnalyzer.CPotentialMatch bestMatch)
        {
            m_Board = board;
            // Reset must precede populate, which writes into the map, and both must precede the
            // dropper pass, because IsInRange reads the map's size.
            this.ResetBoardSpotScoreMap();
            this.PopulateBoardSpotScoreMap();
            this.PopulateDropperData();

            m_MatchScores.Clear();
            foreach (var match in matches)
            {
                // Scoring a move can shift a dropper's column in the clone, so each move starts
                // again from the positions found on the board.
                this.CloneDropperData();  // This is the most efficient way we found to reset drop values.
                var matchScore = new PotentialMatchScore();
                this.CalculateScore(matchScore, match);
                m_MatchScores.Add(new KeyValuePair<CBoardAnalyzer.CPotentialMatch, long>(match, matchScore.TotalScore));
            }

            m_BestMatches.Clear();
            if (m_MatchScores.Count == 0)
            {
                // m_MatchScores has one entry per move, so this branch runs only when no moves
                // were given, and it adds nothing.
                m_BestMatches.AddRange(matches);
            }
            else
            {
                // Single pass: a higher score clears the list, and the same pair then passes the
                // equality test below. Scores 5, 7, 3, 7 leave both 7s in the list.
                long maxScore = long.MinValue;
                foreach (var pair in m_MatchScores)
                {
                    long pairScore = pair.Value;
                    if (pairScore > maxScore)
                    {
                        m_BestMatches.Clear();
                        maxScore = pairScore;
                        // no break; since we want all the best matches.
                    }
                    if (pairScore == maxScore) m_BestMatches.Add(pair.Key);
                }
            }

            bestMatch = AIUtils.RandomElement(m_BestMatches);
            return bestMatch != null;
        }

        /// <summary>
        /// Sums one move's score: dropper shift first, then a combo weight per block and hits on
        /// every spot of its spans, then, for merges, hits on both swapped spots plus the effect of
        /// the combined pieces.
        /// </summary>
        private void CalculateScore(PotentialMatchScore matchScore, CBoardAnalyzer.CPotentialMatch match)
        {
            // Runs first so that a dropper column moved on the clone is already in place when the
            // later hits check for droppers above them.
            ApplyDropperMoveScore(matchScore, match);

            // go through each match block
            if (match.m_pBlocks != null)
            {
                for (int i = 0; i < match.m_pBlocks.Count; i++)
                {
                    var block = match.m_pBlocks[i];
                    // The combo weight is added straight to the total, not through an ID, so two
                    // blocks of the same match type each add it.
                    matchScore.TotalScore += Weights.GetComboScore(block.m_eMatchType);
                    if (block.m_pSpanList != null)
                    {
                        for (int j = 0; j < block.m_pSpanList.Count; j++)
                        {
                            var span = block.m_pSpanList[j];
                            if (span == null) continue;
                            foreach (var spot in m_Board.GetSimpleSpotSpan(span.m_oStart, span.m_oEnd))
                            {
                                // Span hits may set off special pieces; a spot in two spans, or a
                                // piece reached again by a later blast, is not scored twice
                                // because factors are keyed by ID and pieces are kept in
                                // PiecesDestroyed.
                                this.ApplyHit(matchScore, spot, true);
                            }
                        }
                    }
                }
            }

            if (match.m_bMerge)
            {
                var from = m_Board.GetSimpleSpot(match.m_crFrom.row, match.m_crFrom.col);
                var to = m_Board.GetSimpleSpot(match.m_crTo.row, match.m_crTo.col);
                // The swapped pieces are hit without setting off their own specials; their
                // combined effect is scored below instead. If a span already destroyed one of
                // them, it adds nothing here.
                this.ApplyHit(matchScore, from, false);
                this.ApplyHit(matchScore, to, false);

                bool isSpecialPieceMerge;
                var mergeType = GetMergeType(match, out isSpecialPieceMerge);
                // Added only when both pieces are specials, and on top of whatever the combo below
                // scores.
                if (isSpecialPieceMerge) matchScore.TotalScore += Weights.Miscellaneous.SpecialPieceMergeBonus;
                // Merges for which MatchThree_GetComboType returns Invalid are tried as an
                // AI-targeter merge first, and as a color bomb merge only if no RadialAI piece is
                // in the swap.
                if (mergeType == CommonLevelSetRes.eComboPrefabTypes.Invalid)
                {
                    if (!CheckAndApplyAITargetScore(matchScore, match))
                    {
                        CheckAndApplyColorBombScore(matchScore, match);
                    }
                }
                else this.ApplySpecialPieceMergeScore(matchScore, mergeType, match.m_crTo.row, match.m_crTo.col);
            }
        }

        /// <summary>
        ///  Apply's AI Targeting Special Piece's score if one is included in the merge..
        /// </summary>
        /// <param name="matchScore"></param>
        /// <param name="match"></param>
        private bool CheckAndApplyAITargetScore(PotentialMatchScore matchScore, CBoardAnalyzer.CPotentialMatch match)
        {
            PuzzlePiece aiTargetPiece;
            // Finds the piece swapped with the RadialAI piece; its special type becomes the effect
            // set off at the chosen target.
            if (!GetOtherPieceInMatch(match, PuzzlePieceMod.eTypes.RadialAI, out aiTargetPiece)) return false;
            PuzzlePieceMod.eTypes convertType = aiTargetPiece.specialPieceLogicType;

            // Two targeters give kNumberOfAITargetersInMerge plain radial clears; each clear
            // records its target in AITargetedSpots, so three clears pick three different spots
            // when enough qualify.
            if (convertType == PuzzlePieceMod.eTypes.RadialAI)
            {
                for (int i = 0; i < kNumberOfAITargetersInMerge; i++)
                {
                    this.ApplyRadialClear(matchScore, match.m_crTo.row, match.m_crTo.col, PuzzlePieceMod.eTypes.invalid);
                }
            }
            else
            {
                // A plain partner has type invalid, so the target is only hit; a bomb or
                // line-clear partner sets that effect off at the target as well.
                this.ApplyRadialClear(matchScore, match.m_crTo.row, match.m_crTo.col, convertType);
            }
            return true;
        }

        /// <summary>
        /// Applies color bomb score if one is included in the merge (and updates matchScore).
        /// </summary>
        /// <param name="matchScore"></param>
        /// <param name="match"></param>
        /// <returns>Whether a color bomb existed in the merge.</returns>
        private bool CheckAndApplyColorBombScore(PotentialMatchScore matchScore, CBoardAnalyzer.CPotentialMatch match)
        {
            PuzzlePiece colorBomb;
            if (!GetOtherPieceInMatch(match, PuzzlePieceMod.eTypes.ColorBomb, out colorBomb)) return false;
            // Hits every spot on the board whose piece has the partner's matching type, with
            // triggers on, so specials among them set off their own effects.
            for (int i = 0; i < BoardHeight; i++)
            {
                for (int j = 0; j < BoardWidth; j++)
                {
                    var simpleSpot = m_Board.GetSimpleSpot(i, j);
                    if (simpleSpot.m_pp == null) continue;
                    if (simpleSpot.m_pp.m_MatchingPieceType == colorBomb.m_MatchingPieceType)
                    {
                        this.ApplyHit(matchScore, simpleSpot, true);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the piece swapped with the one of the given special type, checking the from spot
        /// first, so if both have the type the to piece is returned; false when either spot is
        /// empty or neither piece has the type.
        /// </summary>
        private bool GetOtherPieceInMatch(CBoardAnalyzer.CPotentialMatch match, PuzzlePieceMod.eTypes type, out PuzzlePiece otherPiece)
        {
            otherPiece = null;
            var from = m_Board.GetSimpleSpot(match.m_crFrom.row, match.m_crFrom.col);
            var to = m_Board.GetSimpleSpot(match.m_crTo.row, match.m_crTo.col);
            if (from.m_pp == null || to.m_pp == null) return false;
            if (from.m_pp.specialPieceLogicType == type)
            {
                otherPiece = to.m_pp;
            }
            else if (to.m_pp.specialPieceLogicType == type)
            {
                otherPiece = from.m_pp;
            }
            return otherPiece != null;
        }

        private CommonLevelSetRes.eComboPrefabTypes GetMergeType(CBoardAnalyzer.CPotentialMatch match, out bool isSpecialPieceMerge)
        {
            var from = m_Board.GetSimpleSpot(match.m_crFrom.row, match.m_crFrom.col);
            var to = m_Board.GetSimpleSpot(match.m_crTo.row, match.m_crTo.col);
            if (from.m_pp == null || to.m_pp == null)
            {
                isSpecialPieceMerge = false;
                return CommonLevelSetRes.eComboPrefabTypes.Invalid;
            }

            // True only when both pieces carry a special type, whether or not the combo lookup
            // below knows the pair.
            isSpecialPieceMerge =
                from.m_pp.specialPieceLogicType != PuzzlePieceMod.eTypes.invalid &&
                to.m_pp.specialPieceLogicType != PuzzlePieceMod.eTypes.invalid;

            CommonLevelSetRes.eComboPrefabTypes type = Puzzle.MatchThree_GetComboType(
                from.m_pp,
                to.m_pp);
            return type;
        }

        /// <summary>
        /// Scores a recognised special combo centred on the destination spot; combo types not
        /// listed add nothing beyond the hits already made.
        /// </summary>
        private void ApplySpecialPieceMergeScore(PotentialMatchScore matchScore, CommonLevelSetRes.eComboPrefabTypes type, int row, int col)
        {
            switch (type)
            {
                case CommonLevelSetRes.eComboPrefabTypes.DoubleBomb:
                    // Two bombs act as one bomb of radius 2, a 5x5 square instead of 3x3.
                    ApplyBombTriggered(matchScore, 2, row, col);
                    break;
                // These board-wide combos skip hit simulation and take fixed bonuses one apart, so
                // DoubleColorChanger ranks above DoubleColorBomb and ColorBombPlusColorChanger,
                // which rank above the two Replace types.
                case CommonLevelSetRes.eComboPrefabTypes.ReplaceColorBomb:
                case CommonLevelSetRes.eComboPrefabTypes.ReplaceColorChanger:
                    // This is what replaces color changer + color bomb and color bomb + color bomb.  It changes the entire
                    // board to one color, AND clear them all.
                    matchScore.TotalScore += (Weights.Miscellaneous.HugeMergeBonus - 1);
                    break;
                case CommonLevelSetRes.eComboPrefabTypes.DoubleColorBomb:
                case CommonLevelSetRes.eComboPrefabTypes.ColorBombPlusColorChanger:
                    matchScore.TotalScore += Weights.Miscellaneous.HugeMergeBonus;
                    break;
                case CommonLevelSetRes.eComboPrefabTypes.DoubleColorChanger:
                    matchScore.TotalScore += (Weights.Miscellaneous.HugeMergeBonus + 1);
                    break;
                // Clears the row and the column through the destination, up to kLineClearLength
                // spots each way.
                case CommonLevelSetRes.eComboPrefabTypes.RowAndColumnClear:
                    ApplyLineClear(matchScore, true, row, col);
                    ApplyLineClear(matchScore, false, row, col);
                    break;
                // Row and column clears through the destination and its two diagonal neighbours,
                // covering rows row-1 to row+1 and columns col-1 to col+1; a start outside the
                // grid is allowed because GetLineClearSpots steps before checking range.
                case CommonLevelSetRes.eComboPrefabTypes.TripleRowAndColumnClear:
                    ApplyLineClear(matchScore, true, row - 1, col - 1);
                    ApplyLineClear(matchScore, false, row - 1, col - 1);
                    ApplyLineClear(matchScore, true, row, col);
                    ApplyLineClear(matchScore, false, row, col);
                    ApplyLineClear(matchScore, true, row + 1, col + 1);
                    ApplyLineClear(matchScore, false, row + 1, col + 1);
                    break;
            }
        }

        /// <summary>
        /// Scores one destroyed piece once per move: its obstacle or trigger weight, any chained
        /// special effect, adjacent-hit factors on the four neighbours and the recipe bonus.
        /// </summary>
        private void ApplyPieceDestroyedScore(PotentialMatchScore matchScore, PuzzlePiece piece, int row, int col, bool triggerSpecial)
        {
            // The piece joins PiecesDestroyed before any trigger runs, so a blast that reaches its
            // own source, or a loop of specials, stops here. An empty spot returns before the
            // neighbour pass, so it gives no adjacent credit.
            if (piece == null || matchScore.PiecesDestroyed.Contains(piece)) return;
            matchScore.PiecesDestroyed.Add(piece);

            if (piece.specialPieceLogicType != PuzzlePieceMod.eTypes.invalid)
            {
                switch (piece.specialPieceLogicType)
                {
                    // MoveableWall and TileEater add fixed weights and never set off an effect,
                    // even when triggerSpecial is true.
                    case PuzzlePieceMod.eTypes.MoveableWall:
                        matchScore.TotalScore += Weights.Obstacles.MovableWallScore;
                        break;
                    case PuzzlePieceMod.eTypes.TileEater:
                        matchScore.TotalScore += Weights.Obstacles.StationaryTileDestroyScore;
                        break;
                    default:
                        // With triggerSpecial false, as for merge swaps, other special pieces add
                        // nothing here.
                        if (triggerSpecial)
                        {
                            matchScore.TotalScore += Weights.GetSpecialPieceTriggerScore(piece.specialPieceLogicType);
                            this.ApplyPieceDestroyedScoresFromSpecialPieceTrigger(matchScore, piece.specialPieceLogicType, row, col);
                        }
                        break;
                }
            }

            // Only factors registered with allowAdjacentHits count for neighbours, which
            // PopulateBoardSpotScoreMap sets for breakable walls and tile spread; off-grid
            // neighbours are ignored by ApplyBoardSpotScore.
            this.ApplyBoardSpotScore(matchScore, row + 1, col, true);
            this.ApplyBoardSpotScore(matchScore, row - 1, col, true);
            this.ApplyBoardSpotScore(matchScore, row, col + 1, true);
            this.ApplyBoardSpotScore(matchScore, row, col - 1, true);

            // Not keyed by ID, but PiecesDestroyed limits it to once per piece.
            if (piece.IsRecipeItem()) matchScore.TotalScore += Weights.Objectives.RecipeItemDestroyScore;
        }

        /// <summary>
        /// Maps a special type to its effect at the given spot; types not listed set off nothing
        /// here.
        /// </summary>
        private void ApplyPieceDestroyedScoresFromSpecialPieceTrigger(PotentialMatchScore matchScore, PuzzlePieceMod.eTypes specialPieceType, int row, int col)
        {
            switch (specialPieceType)
            {
                case PuzzlePieceMod.eTypes.Bomb:
                    this.ApplyBombTriggered(matchScore, 1, row, col);
                    break;
                case PuzzlePieceMod.eTypes.ColumnClear:
                    this.ApplyLineClear(matchScore, false, row, col);
                    break;
                case PuzzlePieceMod.eTypes.RowClear:
                    this.ApplyLineClear(matchScore, true, row, col);
                    break;
                case PuzzlePieceMod.eTypes.RadialAI:
                    this.ApplyRadialClear(matchScore, row, col, PuzzlePieceMod.eTypes.invalid);
                    break;
            }
        }

        /// <summary>
        /// Scores a bomb of the given radius in two passes: first the square around the trigger,
        /// then the pieces the simulated refill would drop into that square, which can themselves
        /// be hit.
        /// </summary>
        private void ApplyBombTriggered(PotentialMatchScore matchScore, int radius, int triggerRow, int triggerCol)
        {
            var pieceLocations = new List<PieceLocation>();
            for (int row = triggerRow - radius; row <= triggerRow + radius; row++)
            {
                for (int col = triggerCol - radius; col <= triggerCol + radius; col++)
                {
                    if (!this.IsInRange(row, col)) continue;
                    // The trigger spot is left to the caller, which has already scored the bomb
                    // piece.
                    if (row == triggerRow && col == triggerCol) continue;
                    var spot = m_Board.GetSimpleSpot(row, col);
                    pieceLocations.Add(new PieceLocation(spot.m_pp, spot.Coords.row, spot.Coords.col));
                }
            }
            // These hits set off specials inside the blast, which may recurse back here for other
            // bombs.
            ApplyHits(matchScore, pieceLocations, true);

            pieceLocations.Clear();
            // Walks down the trigger column through the lower half of the blast, stopping at the
            // grid edge or at the first spot with more than one layer of reveal, spread, cage or
            // wall, or at a chained or off-board spot.
            int fillStopperRowCheck = triggerRow + 1;

            // Figure out how far down 3x width spots will be filled.  The shifted fill grid doesn't necessarily mean exactly the radius.
            for (; fillStopperRowCheck <= triggerRow + radius; fillStopperRowCheck++)
            {
                if (!this.IsInRange(fillStopperRowCheck, triggerCol)) break;
                var checkSpot = m_Board.GetSimpleSpot(fillStopperRowCheck, triggerCol);
                if (checkSpot.IsOffBoard ||
                    checkSpot.BoardRevealOver > 1 ||
                    checkSpot.IsChainBlocked ||
                    checkSpot.TileSpread > 1 ||
                    checkSpot.Cage > 1 ||
                    checkSpot.BreakableWall > 1)
                {
                    break;
                }
            }
            // Steps back to the last open row. With radius 1 and trigger row 4: if row 5 is open,
            // the loop exits at 6 and this gives 5; if row 5 is blocked, it gives 4.
            fillStopperRowCheck--;

            // For each blast column, visits 2*radius+1 rows centred on fillStopperRowCheck, bottom
            // to top; downCount counts the simulated rows, so the lowest asks for index 0.
            for (int col = triggerCol - radius; col <= triggerCol + radius; col++)
            {
                int downCount = 0;
                for (int row = fillStopperRowCheck + radius; row >= fillStopperRowCheck - radius; row--)
                {
                    if (!IsInRange(row, col)) continue;
                    // Rows below the blast square keep their current piece and are hit as they
                    // are. With radius 1, trigger row 4 and no blocker, row 6 is one of these,
                    // while rows 5 and 4 take simulated pieces 0 and 1.
                    if (row > triggerRow + radius)
                    {
                        // too future to know.
                        var spot = m_Board.GetSimpleSpot(row, col);
                        pieceLocations.Add(new PieceLocation(spot.m_pp, row, col));
                        continue;
                    }
                    // The blast square is 2*radius+1 tall, and that is the distance the refill
                    // shifts pieces down.
                    var simulatedPiece = GetFillSimPieceFromIndex(triggerRow + radius, col, downCount, radius * 2 + 1);
                    pieceLocations.Add(new PieceLocation(simulatedPiece, row, col));
                    downCount++;
                }
            }

            ApplyHits(matchScore, pieceLocations, true);
        }

        /// <summary>
        /// Predicts which current piece lands in slot index of a column window after falling by
        /// downwardShift, counting slots up from startingRow; returns null when it can't be known
        /// or the slot is blocked.
        /// </summary>
        private PuzzlePiece GetFillSimPieceFromIndex(int startingRow, int col, int index, int downwardShift)
        {
            int iterationIndex = 0;
            int blockedOffset = 0;
            // First pass scans the window itself, bottom up, for spots with more than one layer,
            // or that are off board or chained.
            for (int row = startingRow; row > startingRow - downwardShift; row--)
            {
                if (!IsInRange(row, col)) return null;
                var spot = m_Board.GetSimpleSpot(row, col);
                if (spot.IsOffBoard ||
                    spot.BoardRevealOver > 1 ||
                    spot.IsChainBlocked ||
                    spot.TileSpread > 1 ||
                    spot.Cage > 1 ||
                    spot.BreakableWall > 1)
                {
                    // A blocker at the slot or higher up the window returns null; a blocker lower
                    // down records its index, and the last such index sets the offset used below.
                    if (iterationIndex >= index) return null; // looking for sim piece to go into a blocked space.
                    blockedOffset = iterationIndex;
                }
                iterationIndex++;
            }

            iterationIndex = 0; //reset
            // Second pass reads the rows just above the window, bottom up. With radius 1 and
            // startingRow 5, the window is rows 5 to 3, so with no blockers slot 0 gets row 2's
            // piece and slot 1 gets row 1's.
            for (int row = startingRow - downwardShift; row > startingRow - 2 * downwardShift; row--)
            {
                if (!IsInRange(row, col)) return null;
                var spot = m_Board.GetSimpleSpot(row, col);
                // The source spot is returned before its own layers are checked; only spots passed
                // over on the way must be fully clear, and any layer at all stops the fill.
                if (iterationIndex == index - blockedOffset) return spot.m_pp;
                if (spot.IsOffBoard ||
                    spot.BoardRevealOver > 0 ||
                    spot.IsChainBlocked ||
                    spot.TileSpread > 0 ||
                    spot.Cage > 0 ||
                    spot.BreakableWall > 0)
                {
                    return null;
                }

                iterationIndex++;
            }
            return null;
        }

        /// <summary>
        /// Scores a row or column clear on both sides of the origin; the origin itself is not
        /// yielded and is left to the caller.
        /// </summary>
        private void ApplyLineClear(PotentialMatchScore matchScore, bool isHorizontal, int row, int col)
        {
            var pieceLocations = new List<PieceLocation>();
            // Horizontal steps change only the column, vertical steps only the row.
            int rowIncrement = isHorizontal ? 0 : 1;
            int colIncrement = isHorizontal ? 1 : 0;
            foreach (var spot in GetLineClearSpots(row, col, rowIncrement, colIncrement))
            {
                pieceLocations.Add(new PieceLocation(spot.m_pp, spot.Coords.row, spot.Coords.col));
            }
            foreach (var spot in GetLineClearSpots(row, col, -rowIncrement, -colIncrement))
            {
                pieceLocations.Add(new PieceLocation(spot.m_pp, spot.Coords.row, spot.Coords.col));
            }
            ApplyHits(matchScore, pieceLocations, true);
        }

        /// <summary>
        /// An iterator: each step is taken only when the caller asks for the next spot.
        /// </summary>
        private IEnumerable<CBoardAnalyzer.CSimpleSpot> GetLineClearSpots(int row, int col, int rowIncrement, int colIncrement)
        {
            for (int i = 0; i < kLineClearLength; i++)
            {
                row += rowIncrement;
                col += colIncrement;
                bool blocked = false;
                // Out-of-grid, off-board and scroll-clipped spots are skipped but still use up a
                // step, so they don't end the line.
                if (!IsInRange(row, col)) continue;
                var spot = m_Board.GetSimpleSpot(row, col);
                if (spot.IsScrollClipped || spot.IsOffBoard) continue;
                if (spot.IsChainBlocked) blocked = true;
                if (spot.m_pp != null && spot.m_pp.specialPieceLogicType == PuzzlePieceMod.eTypes.MoveableWall) blocked = true;
                // A chained spot or a MoveableWall is yielded and scored, then ends the line in
                // that direction.
                yield return spot;
                if (blocked) break;
            }
        }

        /// <summary>
        /// Picks one target spot on the whole board, hits it with triggers on and, when convertType
        /// is set, sets off that special effect there too.
        /// </summary>
        private void ApplyRadialClear(PotentialMatchScore matchScore, int triggerRow, int triggerCol, PuzzlePieceMod.eTypes convertType)
        {
            //find AI target (AI check same as simple Obstacles because it won't be triggered)
            int maxAITypeScore = 0;
            AITargetType bestTargetType = AITargetType.None;
            CBoardAnalyzer.CSimpleSpot bestTargetSpot = null;
            for (int i = 0; i < BoardHeight; i++)
            {
                for (int j = 0; j < BoardWidth; j++)
                {
                    var spot = m_Board.GetSimpleSpot(i, j);
                    if (matchScore.AITargetedSpots.Contains(spot)) continue;
                    var piece = spot.m_pp;
                    // Objective checks always run, because Objective has the lowest value.
                    if (bestTargetType >= AITargetType.Objective)
                    {
                        if (piece != null && piece.IsRecipeItem()) this.UpdateBestAITypeScore(ref maxAITypeScore, ref bestTargetType, ref bestTargetSpot, Weights.Objectives.RecipeItemDestroyScore, AITargetType.Objective, spot);
                        if (spot.BoardRevealOver > 0 || spot.BoardRevealUnder > 0) this.UpdateBestAITypeScore(ref maxAITypeScore, ref bestTargetType, ref bestTargetSpot, Weights.Objectives.RevealUnknownSpotScore, AITargetType.Objective, spot);
                        if (spot.TileSpread > 0) this.UpdateBestAITypeScore(ref maxAITypeScore, ref bestTargetType, ref bestTargetSpot, Weights.Objectives.GetTileSpreadScore(spot.TileSpread), AITargetType.Objective, spot);
                        if (IsDropperAbove(spot.Coords.row, spot.Coords.col))
                            this.UpdateBestAITypeScore(ref maxAITypeScore, ref bestTargetType, ref bestTargetSpot, Weights.Objectives.Droppers.MoveDropperDownScore, AITargetType.Objective, spot);
                    }
                    // Obstacle checks run until an objective is found, and special-piece checks
                    // below run only while nothing better is held. A cage worth 50 is beaten by a
                    // recipe item worth 10 found later, because Objective outranks Obstacle.
                    if (bestTargetType >= AITargetType.Obstacle)
                    {
                        if (piece != null)
                        {
                            switch (piece.specialPieceLogicType)
                            {
                                case PuzzlePieceMod.eTypes.MoveableWall:
                                    this.UpdateBestAITypeScore(ref maxAITypeScore, ref bestTargetType, ref bestTargetSpot, Weights.Obstacles.MovableWallScore, AITargetType.Obstacle, spot);
                                    break;
                                case PuzzlePieceMod.eTypes.TileEater:
                                    this.UpdateBestAITypeScore(ref maxAITypeScore, ref bestTargetType, ref bestTargetSpot, Weights.Obstacles.StationaryTileDestroyScore, AITargetType.Obstacle, spot);
                                    break;
                            }
                        }
                        if (spot.BreakableWall > 0) this.UpdateBestAITypeScore(ref maxAITypeScore, ref bestTargetType, ref bestTargetSpot, Weights.Obstacles.GetBreakableWallScore(spot.BreakableWall), AITargetType.Obstacle, spot);
                        if (spot.Cage > 0) this.UpdateBestAITypeScore(ref maxAITypeScore, ref bestTargetType, ref bestTargetSpot, Weights.Obstacles.GetCageScore(spot.Cage), AITargetType.Obstacle, spot);
                    }
                    // SpecialPiece shouldn't hurt the player because it doesn't count for them.  Needs to be triggered (which is normal in this mechanic).
                    if (bestTargetType >= AITargetType.SpecialPiece && piece != null && piece.specialPieceLogicType != PuzzlePieceMod.eTypes.invalid)
                    {
                        int triggerScore = Weights.GetSpecialPieceTriggerScore(piece.specialPieceLogicType);
                        this.UpdateBestAITypeScore(ref maxAITypeScore, ref bestTargetType, ref bestTargetSpot, triggerScore, AITargetType.SpecialPiece, spot);
                    }
                }
            }

            // Only positive scores are ever stored, so this is false only when no spot qualified,
            // and then nothing is hit.
            if (maxAITypeScore > 0)
            {
                ApplyHit(matchScore, bestTargetSpot, true);
                // Recorded so that later radial clears in the same move pick other spots.
                matchScore.AITargetedSpots.Add(bestTargetSpot);
                if (convertType != PuzzlePieceMod.eTypes.invalid)
                {
                    // The target was hit with triggers on, so a special piece already on it has
                    // set off its own effect, and the converted effect runs on top of that.
                    ApplyPieceDestroyedScoresFromSpecialPieceTrigger(matchScore, convertType, bestTargetSpot.Coords.row, bestTargetSpot.Coords.col);
                }
            }
        }

        /// <summary>
        /// Keeps the best candidate. A higher-priority type wins whatever its score, while the same
        /// type wins only with a strictly larger score, so the first spot scanned keeps ties.
        /// Non-positive scores are ignored.
        /// </summary>
        private void UpdateBestAITypeScore(ref int currentBestScore, ref AITargetType currentBestType, ref CBoardAnalyzer.CSimpleSpot currentBestSpot, int newScore, AITargetType newType, CBoardAnalyzer.CSimpleSpot newSpot)
        {
            if (newScore <= 0) return;
            if (currentBestType > newType)
            {
                currentBestScore = newScore;
                currentBestType = newType;
                currentBestSpot = newSpot;
            }
            else if (currentBestType == newType && newScore > currentBestScore)
            {
                currentBestScore = newScore;
                currentBestSpot = newSpot;
            }
        }

        private void ApplyHits(PotentialMatchScore matchScore, IList<PieceLocation> locations, bool triggerSpecial)
        {
            foreach (var location in locations) this.ApplyHit(matchScore, location, triggerSpecial);
        }

        /// <summary>
        /// One hit on a board spot: destroys its piece, adds all of the spot's registered factors
        /// rather than only the adjacent-allowed ones, and credits a dropper falling if one sits
        /// above.
        /// </summary>
        private void ApplyHit(PotentialMatchScore matchScore, CBoardAnalyzer.CSimpleSpot spot, bool triggerSpecial)
        {
            if (!IsInRange(spot.Coords.row, spot.Coords.col)) return;
            ApplyPieceDestroyedScore(matchScore, spot.m_pp, spot.Coords.row, spot.Coords.col, triggerSpecial);
            ApplyBoardSpotScore(matchScore, spot.Coords.row, spot.Coords.col, false);
            ApplyDropperFallScore(matchScore, spot.Coords.row, spot.Coords.col);
        }

        /// <summary>
        /// Same as the spot overload, but the piece may be a simulated refill piece rather than the
        /// one now at that spot.
        /// </summary>
        private void ApplyHit(PotentialMatchScore matchScore, PieceLocation location, bool triggerSpecial)
        {
            if (!IsInRange(location.Row, location.Col)) return;
            ApplyPieceDestroyedScore(matchScore, location.Piece, location.Row, location.Col, triggerSpecial);
            ApplyBoardSpotScore(matchScore, location.Row, location.Col, false);
            ApplyDropperFallScore(matchScore, location.Row, location.Col);
        }

        /// <summary>
        /// Allocates the map on first use; on later calls it clears each spot's factors and keeps
        /// the objects.
        /// </summary>
        private void ResetBoardSpotScoreMap()
        {
            if (m_BoardSpotScores == null) m_BoardSpotScores = new BoardSpotScore[BoardHeight][];
            for (int i = 0; i < BoardHeight; i++)
            {
                if (m_BoardSpotScores[i] == null) m_BoardSpotScores[i] = new BoardSpotScore[BoardWidth];
                for (int j = 0; j < BoardWidth; j++)
                {
                    if (m_BoardSpotScores[i][j] == null)
                    {
                        m_BoardSpotScores[i][j] = new BoardSpotScore();
                    }
                    else
                    {
                        m_BoardSpotScores[i][j].Reset();
                    }
                }
            }
        }

        /// <summary>
        /// Registers each spot's static factors by ID before any move is scored; the factors are
        /// fixed for the board, and moves only collect them.
        /// </summary>
        private void PopulateBoardSpotScoreMap()
        {
            for (int i = 0; i < BoardHeight; i++)
            {
                for (int j = 0; j < BoardWidth; j++)
                {
                    var spot = m_Board.GetSimpleSpot(i, j);
                    // Walls, cages and tile spread are registered whatever their layer count,
                    // leaving the value to the weight getters; only walls and tile spread allow
                    // adjacent-hit credit.
                    if (spot == null) continue;

                    // Break walls
                    AddToBoardSpotScore(Weights.Obstacles.GetBreakableWallScore(spot.BreakableWall), GetBreakableWallID(i, j), i, j, true);

                    // Cages
                    AddToBoardSpotScore(Weights.Obstacles.GetCageScore(spot.Cage), GetCageID(i, j), i, j, false);

                    // Tile Spread
                    AddToBoardSpotScore(Weights.Objectives.GetTileSpreadScore(spot.TileSpread), GetTileSpreadID(i, j), i, j, true);

                    // Board Reveal
                    if (spot.BoardRevealOver > kBoardRevealOverVisibleLimit || spot.BoardRevealUnder > kBoardRevealUnderVisibleLimit)
                    {
                        AddToBoardSpotScore(Weights.Objectives.RevealUnknownSpotScore, GetBoardRevealID(i, j), i, j, false);
                    }
                    else if (spot.IsCoveringRevealArea)
                    {
                        AddToBoardSpotScore(Weights.Objectives.RevealKnownSpotScore, GetBoardRevealID(i, j), i, j, false);
                    }

                    // Bonus for height in board
                    int filledSpotsAbove = GetFillSpotsAbove(i, j);
                    // A spot with more open spots above it in the fill scores higher.
                    if (filledSpotsAbove > 0)
                    {
                        // The ratio is clamped to 0..1. With BoardFillBonusHeight 6 and
                        // BoardFillBonus 100, 3 open spots above give 50 and 9 give 100.
                        float verticalBonusRatio = Mathf.Clamp01((float)filledSpotsAbove / Weights.Miscellaneous.BoardFillBonusHeight);
                        AddToBoardSpotScore((int)(verticalBonusRatio * Weights.Miscellaneous.BoardFillBonus), GetVerticalBonusID(i, j), i, j, false);
                    }

                    // Every spot below a climber in its column gets the climber-fall factor.
                    if (spot.m_pp != null && spot.m_pp.IsClimber()) this.AddSpotScoresForClimberFall(spot.Coords.row, spot.Coords.col);
                }
            }
        }

        /// <summary>
        /// The ID is keyed on the spot below, not the climber, so two climbers in one column
        /// register the factor only once per spot.
        /// </summary>
        private void AddSpotScoresForClimberFall(int climberRow, int climberCol)
        {
            for (int i = climberRow + 1; i < BoardHeight; i++)
            {
                AddToBoardSpotScore(Weights.Objectives.MoveClimberDownScore, GetClimberFallID(i, climberCol), i, climberCol, false);
            }
        }

        /// <summary>
        /// The first factor registered under an ID at a spot wins; later ones with the same ID are
        /// ignored.
        /// </summary>
        private void AddToBoardSpotScore(int adjustment, string id, int row, int col, bool allowAdjacentHits)
        {
            if (!IsInRange(row, col)) return;
            m_BoardSpotScores[row][col].AddUniqueScore(adjustment, id, allowAdjacentHits);
        }

        /// <summary>
        /// isAdjacentHit restricts this to factors registered with allowAdjacentHits; the move's
        /// unique-ID set then makes each factor count once, however many times the spot is hit.
        /// </summary>
        private void ApplyBoardSpotScore(PotentialMatchScore matchScore, int row, int col, bool isAdjacentHit)
        {
            if (!IsInRange(row, col)) return;
            var spotScore = m_BoardSpotScores[row][col];
            spotScore.UpdateMatchScore(matchScore, isAdjacentHit);
        }

        /// <summary>
        /// Records every dropper piece on the board with its left and right shift effects; runs
        /// once per board, before moves are cloned from it.
        /// </summary>
        private void PopulateDropperData()
        {
            m_DropperBaseCollection.Clear();
            for (int i = 0; i < BoardHeight; i++)
            {
                for (int j = 0; j < BoardWidth; j++)
                {
                    var spot = m_Board.GetSimpleSpot(i, j);
                    if (spot.m_pp != null && spot.m_pp.IsDropper) AddDropperData(i, j);
                }
            }
        }

        /// <summary>
        /// Copies each entry so that changes made while scoring a move stay off the base list.
        /// </summary>
        private void CloneDropperData()
        {
            m_DropperClone.Clear();
            for (int i = 0; i < m_DropperBaseCollection.Count; i++)
            {
                m_DropperClone.Add(new DropperData(m_DropperBaseCollection[i]));
            }
        }

        /// <summary>
        /// Works out whether shifting the dropper left or right brings it nearer a collector: +1
        /// when that side is clearly best, -1 when that side has none or another route is shorter
        /// by more than DropCollectorSearchTolerance, and 0 otherwise.
        /// </summary>
        private void AddDropperData(int dropperRow, int dropperCol)
        {
            DropperData dropperData = new DropperData();
            dropperData.Row = dropperRow;
            dropperData.Col = dropperCol;
            int leftDistance;
            int rightDistance;
            int belowDistance;
            bool leftSideCollectorFound = DropCollectorSearchSide(dropperRow, dropperCol, false, Weights.Objectives.Droppers.MaxDropperSearchDepth, out leftDistance);
            bool rightSideCollectorFound = DropCollectorSearchSide(dropperRow, dropperCol, true, Weights.Objectives.Droppers.MaxDropperSearchDepth, out rightDistance);
            bool belowCollectorFound = DropCollectorSearchBelow(dropperRow, dropperCol, out belowDistance);
            int distanceTolerance = Weights.Objectives.Droppers.DropCollectorSearchTolerance;
            // Added before the check below, so a dropper with no collector in reach is still
            // tracked, with both effects 0.
            m_DropperBaseCollection.Add(dropperData);
            /*
             * Find dropper by colum.  When we move something into column, shift dropper based on collector on left/right.
             * If below is better, score is +1.  If it's shorter distance, huge penalty for going leftRight opposite way (-1)
             */
            if (!leftSideCollectorFound && !rightSideCollectorFound && !belowCollectorFound)
            {
                Log.Warning("AddDropperData", "Couldn't find drop collector using depth ({0}) in search.  Try increasing value...", Weights.Objectives.Droppers.MaxDropperSearchDepth);
                return;
            }
            // Example with tolerance 1: left 3, right 6 and nothing below give left +1, since left
            // exists, right is not shorter and there is no below route; right gets -1 because 3 <
            // 6 - 1.
            if (!leftSideCollectorFound ||
                (rightSideCollectorFound && rightDistance < leftDistance - distanceTolerance) ||
                (belowCollectorFound && belowDistance < leftDistance - distanceTolerance))
            {
                dropperData.LeftScoreEffect = -1;
            }
            else if (!belowCollectorFound || belowDistance > leftDistance + distanceTolerance)
            {
                dropperData.LeftScoreEffect = 1;
            }

            if (!rightSideCollectorFound ||
                (leftSideCollectorFound && leftDistance < rightDistance - distanceTolerance) ||
                (belowCollectorFound && belowDistance < rightDistance - distanceTolerance))
            {
                dropperData.RightScoreEffect = -1;
            }
            else if (!belowCollectorFound || belowDistance > rightDistance + distanceTolerance)
            {
                dropperData.RightScoreEffect = 1;
            }
        }

        /// <summary>
        /// Looks up by position in the per-move clone, so after ApplyDropperMoveScore changes a
        /// dropper's column, it is found at the new column.
        /// </summary>
        private DropperData GetDropperData(int row, int col)
        {
            for (int i = 0; i < m_DropperClone.Count; i++)
            {
                if (m_DropperClone[i].Row == row && m_DropperClone[i].Col == col) return m_DropperClone[i];
            }
            return null;
        }

        /// <summary>
        /// Walks up from the spot above the start and reports whether a dropper would fall into it.
        /// It returns false at an off-board or chained spot or at a fill stopper, including an
        /// empty spot, so a dropper under a cage doesn't count. It returns true at a tracked
        /// dropper.
        /// </summary>
        private bool IsDropperAbove(int startingRow, int col)
        {
            if (!IsInRange(startingRow, col)) return false;
            for (int i = startingRow - 1; i >= 0; i--)
            {
                var checkSpot = m_Board.GetSimpleSpot(i, col);
                if (IsDropperBlocker(checkSpot)) return false;
                if (IsFillStopper(checkSpot)) return false;
                if (GetDropperData(i, col) != null) return true;
                int newRow;
                int newCol;
                // A teleport at the spot moves the walk to the returned coordinates; setting i one
                // past newRow makes the loop's decrement land on it.
                if (Puzzle.@get.Teleports.GetTeleportCoords(i, col, true, out newRow, out newCol))
                {
                    col = newCol;
                    i = newRow + 1;
                }
            }
            return false;
        }

        private bool IsDropperBlocker(CBoardAnalyzer.CSimpleSpot spot)
        {
            if (spot.IsOffBoard || spot.IsChainBlocked) return true;
            return false;
        }

        /// <summary>
        /// Returns whether a collector can be reached by moving the dropper sideways from its row,
        /// writing the smallest penalised distance. Each column stepped over adds one plus
        /// GetShiftPenalty, and obstacle penalties build up along the row. For each open column,
        /// the path down is tried, and when that dead-ends, nested side searches are tried.
        /// </summary>
        private bool DropCollectorSearchSide(int startingRow, int startingCol, bool searchRight, int depthLimit, out int shortestDistance)
        {
            shortestDistance = int.MaxValue;
            // Limits the nesting: each nested level passes depthLimit - 1, so a depth of d allows
            // d+1 levels.
            if (depthLimit < 0) return false;
            int endColIndex = searchRight ? BoardWidth : -1; // Always go to extreme (exclusive)
            int colIncrement = searchRight ? 1 : -1;
            int sideDistance = 1;
            int accumulatedPenalty = 0;
            bool foundACollector = false;
            // Steps toward the edge along the starting row; skipped blocked columns still raise
            // sideDistance but add no obstacle penalty.
            for (int col = startingCol + colIncrement; col != endColIndex; col += colIncrement)
            {
                // At the second column out, sideDistance is 2, so the base cost is
                // GetShiftPenalty(2) + 2 before obstacle penalties.
                int penalizedDistance = Weights.Objectives.Droppers.GetShiftPenalty(sideDistance) + sideDistance; // Initial side penalty.
                sideDistance++;
                var checkSpot = m_Board.GetSimpleSpot(startingRow, col);
                if (checkSpot == null) break;
                if (IsDropperBlocker(checkSpot)) continue;
                accumulatedPenalty += GetDropperObstaclePenalty(checkSpot);
                penalizedDistance += accumulatedPenalty;
                // A collector or scroll-clipped spot in the row ends that route with the side cost
                // alone; the scan continues with farther columns.
                if (checkSpot.IsDropCollector || checkSpot.IsScrollClipped) // Full distance is side
                {
                    foundACollector = true;
                    shortestDistance = Mathf.Min(shortestDistance, penalizedDistance);
                    continue;
                }
                if (shortestDistance <= penalizedDistance)
                {
                    continue; // No point in checking below...  This value will never be the min distance.
                }
                // Continue turning at the bottom of the board.
                int distanceBelowStart = startingRow;
                int depthToCollector = 0;
                int colBelowStart = col;
                int destinationRow;
                int destinationCol;
                // A teleport at this column starts the downward search from its destination;
                // destinationRow - 1 makes the search's first row the destination row.
                if (Puzzle.@get.Teleports.GetTeleportCoords(startingRow, col, false, out destinationRow, out destinationCol))
                {
                    colBelowStart = destinationCol;
                    distanceBelowStart = destinationRow - 1;
                }
                // Found below: the total is side cost plus depth, so a side cost of 3 and a
                // collector 4 rows down give 7.
                if (DropCollectorSearchBelow(distanceBelowStart, colBelowStart, out depthToCollector)) //Wrap around bottom (only 1 level of recursion there, but a level of recursion here too)
                {
                    foundACollector = true;
                    shortestDistance = Mathf.Min(shortestDistance, penalizedDistance + depthToCollector);
                }
                else if (depthToCollector > 0) // Same level as below
                {
                    // No collector below, but at least one step was taken: the depth is added,
                    // then side searches one level shallower run both ways from row
                    // distanceBelowStart - 1, and the shorter one found is added.
                    penalizedDistance += depthToCollector;
                    if (shortestDistance <= penalizedDistance) continue; // too-long.
                    int distanceTowardLeft;
                    int distanceTowardRight;
                    bool leftCollector = DropCollectorSearchSide(distanceBelowStart - 1, col, false, depthLimit - 1, out distanceTowardLeft);
                    bool rightCollector = DropCollectorSearchSide(distanceBelowStart - 1, col, true, depthLimit - 1, out distanceTowardRight);
                    if (leftCollector)
                    {
                        if (rightCollector)
                        {
                            penalizedDistance += Mathf.Min(distanceTowardLeft, distanceTowardRight);
                        }
                        else
                        {
                            penalizedDistance += distanceTowardLeft;
                        }
                    }
                    else if (rightCollector)
                    {
                        penalizedDistance += distanceTowardRight;
                    }
                    else
                    {
                        // Neither nested search found a collector, so this column gives no route.
                        continue;
                    }
                    foundACollector = true;
                    shortestDistance = Mathf.Min(shortestDistance, penalizedDistance);
                }
            }
            return foundACollector;
        }

        /// <summary>
        /// Counts rows down the column until a collector or scroll-clipped spot (true), or a
        /// blocked spot or the bottom (false). Distance gets one per row plus obstacle penalties
        /// and stays set on failure, which the side search uses. Starting at row 2 with a collector
        /// at row 5 and no penalties gives 3.
        /// </summary>
        private bool DropCollectorSearchBelow(int startingRow, int col, out int distance)
        {
            distance = 0;
            if (!IsInRange(startingRow, col)) return false;
            for (int row = startingRow + 1; row < BoardHeight; row++)
            {
                var checkSpot = m_Board.GetSimpleSpot(row, col);
                if (IsDropperBlocker(checkSpot)) return false;
                distance++;
                distance += GetDropperObstaclePenalty(checkSpot);
                if (checkSpot.IsDropCollector || checkSpot.IsScrollClipped) return true;
                int newRow;
                int newCol;
                // Teleports move the walk: row is set one above newRow, so the loop's increment
                // lands on the destination in column newCol.
                if (Puzzle.@get.Teleports.GetTeleportCoords(row, col, false, out newRow, out newCol))
                {
                    col = newCol;
                    row = newRow - 1;
                }
            }
            return false;
        }

        /// <summary>
        /// Extra distance for walls and cages that a dropper must pass, taken from the dropper
        /// weight tables.
        /// </summary>
        private int GetDropperObstaclePenalty(CBoardAnalyzer.CSimpleSpot spot)
        {
            int penalty = Weights.Objectives.Droppers.GetBreakableWallPenalty(spot.BreakableWall);
            penalty += Weights.Objectives.Droppers.GetCagePenalty(spot.Cage);
            return penalty;
        }

        /// <summary>
        /// Scores a swap that moves a dropper: sideways moves use the side effects from
        /// AddDropperData, downward moves give +1, and upward moves nothing. Rows grow downward, as
        /// the upward scans in this class assume.
        /// </summary>
        private void ApplyDropperMoveScore(PotentialMatchScore matchScore, CBoardAnalyzer.CPotentialMatch match)
        {
            var from = m_Board.GetSimpleSpot(match.m_crFrom.row, match.m_crFrom.col);
            var to = m_Board.GetSimpleSpot(match.m_crTo.row, match.m_crTo.col);
            bool sameRow = from.Coords.row == to.Coords.row;
            bool fromIsDropper = from.m_pp != null && from.m_pp.IsDropper;
            if (fromIsDropper)
            {
                var dropper = GetDropperData(from.Coords.row, from.Coords.col);
                if (dropper != null)
                {
                    if (sameRow)
                    {
                        // The dropper is the from piece, so a move to a larger column is a right
                        // shift.
                        if (from.Coords.col < to.Coords.col)
                        {
                            ApplyDropperScoreEffect(matchScore, dropper.RightScoreEffect);
                        }
                        else
                        {
                            ApplyDropperScoreEffect(matchScore, dropper.LeftScoreEffect);
                        }
                        dropper.Col = to.Coords.col; // Update other for any chaining that happens.
                    }
                    else
                    {
                        // only score moving down and not for point of view of dropper.  
                        // Will score clears from below (hit) and yourself regardless in CalculateScore.
                        if (from.Coords.row < to.Coords.row)
                        {
                            ApplyDropperScoreEffect(matchScore, 1);
                        }
                    }
                }
            }
            else
            {
                // Here the dropper is the to piece and moves the opposite way to the from piece,
                // so from.col < to.col shifts it left.
                bool toIsDropper = to.m_pp != null && to.m_pp.IsDropper;
                if (toIsDropper)
                {
                    var dropper = GetDropperData(to.Coords.row, to.Coords.col);
                    if (dropper != null)
                    {
                        if (sameRow)
                        {
                            if (from.Coords.col < to.Coords.col)
                            {
                                ApplyDropperScoreEffect(matchScore, dropper.LeftScoreEffect);
                            }
                            else
                            {
                                ApplyDropperScoreEffect(matchScore, dropper.RightScoreEffect);
                            }
                            dropper.Col = from.Coords.col; // Update other for any chaining that happens (to.Coords.col would be same)
                        }
                        else
                        {
                            // only score moving down and not for point of view of dropper.  
                            // Will score clears from below (hit) and yourself regardless in CalculateScore.
                            if (from.Coords.row > to.Coords.row)
                            {
                                ApplyDropperScoreEffect(matchScore, 1);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns an effect into score: a positive effect multiplies the toward-collector weight, a
        /// negative one multiplies the away weight by its size, and 0 adds nothing.
        /// </summary>
        private void ApplyDropperScoreEffect(PotentialMatchScore matchScore, int value)
        {
            if (value > 0)
            {
                matchScore.TotalScore += Weights.Objectives.Droppers.ShiftDropperTowardsBetterCollectorScore * value;
            }
            else if (value < 0)
            {
                matchScore.TotalScore += Weights.Objectives.Droppers.ShiftDropperAwayFromCollectorScore * (-value);
            }
        }

        /// <summary>
        /// Keyed by spot, so a spot hit several times in one move credits the fall once.
        /// </summary>
        private void ApplyDropperFallScore(PotentialMatchScore matchScore, int row, int col)
        {
            if (IsDropperAbove(row, col))
                matchScore.AddToMatchScore(GetDropperFallID(row, col), Weights.Objectives.Droppers.MoveDropperDownScore);
        }

        /// <summary>
        /// A spot that stops fill from above: any over-reveal, wall, cage, chain or tile-spread
        /// layer, a TileEater piece, or an empty spot on the board. Off-board spots without a piece
        /// don't stop it.
        /// </summary>
        private bool IsFillStopper(CBoardAnalyzer.CSimpleSpot spot)
        {
            if (spot.BoardRevealOver > 0 || spot.BreakableWall != 0 || spot.Cage > 0 || spot.IsChainBlocked || spot.TileSpread > 0)
                return true;
            var pp = spot.m_pp;
            if (pp != null)
            {
                if (pp.specialPieceLogicType == PuzzlePieceMod.eTypes.TileEater) return true;
            }
            else if (!spot.IsOffBoard) return true;
            // don't make creative decisions about different colored pieces (magenta, magnet, thief)
            // off board is fine (before current row)
            return false;
        }

        /// <summary>
        /// Counts open spots straight above the start, following teleports. At the first stopper it
        /// adds the better diagonal fill from the columns left and right at that row, then stops.
        /// Returns -1 when the start is off the grid.
        /// </summary>
        private int GetFillSpotsAbove(int startingRow, int col)
        {
            if (!IsInRange(startingRow, col)) return -1;
            int spotFillCount = 0;

            for (int i = startingRow - 1; i >= 0; i--)
            {
                var checkSpot = m_Board.GetSimpleSpot(i, col);
                if (IsFillStopper(checkSpot))
                {
                    // Add more way to fill on side with highest gated fill
                    int fillDiagsLeft = GetDiagonalFillSpotsAbove(i, col - 1);
                    int fillDiagsRight = GetDiagonalFillSpotsAbove(i, col + 1);
                    // Starting at row 6, column 4, rows 5 and 4 are open and row 3 is a stopper:
                    // (3,5) open with two open spots above gives 3, and (3,3), a stopper, gives
                    // -1, so the total is 2 + 3 = 5.
                    if (fillDiagsRight > 0)
                    {
                        if (fillDiagsLeft > 0)
                        {
                            spotFillCount += Mathf.Max(fillDiagsRight, fillDiagsLeft); // score on side with max bonus.
                        }
                        else
                        {
                            spotFillCount += fillDiagsRight;
                        }
                    }
                    else if (fillDiagsLeft > 0)
                    {
                        spotFillCount += fillDiagsLeft;
                    }
                    break;
                }
                spotFillCount++;
                int newRow;
                int newCol;
                // Teleport jump, handled as in IsDropperAbove.
                if (Puzzle.@get.Teleports.GetTeleportCoords(i, col, true, out newRow, out newCol))
                {
                    col = newCol;
                    i = newRow + 1;
                }
            }
            return spotFillCount;
        }

        // Fill diag calls can only miss things going up... similar to normal fill calls.
        private int GetDiagonalFillSpotsAbove(int row, int col)
        {
            // -1 means no diagonal route: there is no spot, or the diagonal spot itself stops
            // fill. Otherwise the result is the count above it plus one for the diagonal spot.
            int fillSpotsAboveDiag = -1;
            var diagSpot = m_Board.GetSimpleSpot(row, col);
            if (diagSpot != null)
            {
                if (!IsFillStopper(diagSpot))
                {
                    fillSpotsAboveDiag = GetFillSpotsAbove(row, col);
                    if (fillSpotsAboveDiag >= 0)
                    {
                        fillSpotsAboveDiag++;
                    }
                }
            }
            return fillSpotsAboveDiag;
        }

        /// <summary>
        /// Bounds come from the spot-score map, not the board, so this is valid only after
        /// ResetBoardSpotScoreMap; the width is taken from row 0.
        /// </summary>
        private bool IsInRange(int row, int col)
        {
            if (row < 0 || row >= m_BoardSpotScores.Length) return false;
            if (col < 0 || col >= m_BoardSpotScores[0].Length) return false;
            return true;
        }

        #region ScoreHelpers

        /// <summary>
        /// IDs have the form prefix-row-col, as in "CAGE-3-4"; each factor type has its own prefix,
        /// so a spot's cage and wall factors never share an ID.
        /// </summary>
        private string GetCageID(int row, int col)
        {
            return kCagePrefix + kDash + row + kDash + col;
        }

        private string GetBreakableWallID(int row, int col)
        {
            return kBreakableWallPrefix + kDash + row + kDash + col;
        }

        private string GetTileSpreadID(int row, int col)
        {
            return kTileSpreadPrefix + kDash + row + kDash + col;
        }

        private string GetBoardRevealID(int row, int col)
        {
            return kBoardRevealPrefix + kDash + row + kDash + col;
        }

        private string GetVerticalBonusID(int row, int col)
        {
            return kVerticalBonusPrefix + kDash + row + kDash + col;
        }

        private string GetClimberFallID(int row, int col)
        {
            return kClimberFallPrefix + kDash + row + kDash + col;
        }

        private string GetDropperFallID(int row, int col)
        {
            return kDropperFallPrefix + kDash + row + kDash + col;
        }

        // Coordinate scored as a spot biggest point bonus.
        private class BoardSpotScore
        {
            /// <summary>
            /// Maps factor ID to weight and adjacent-hit flag for one spot; Reset clears it for
            /// each new board.
            /// </summary>
            private Dictionary<string, ScorePair> m_UniqueScores = new Dictionary<string, ScorePair>();

            public BoardSpotScore()
            {
            }

            public void Reset()
            {
                m_UniqueScores.Clear();
            }

            public void AddUniqueScore(int value, string id, bool allowAdjacentHits)
            {
                if (m_UniqueScores.ContainsKey(id)) return;
                m_UniqueScores[id] = new ScorePair(value, allowAdjacentHits);
            }

            /// <summary>
            /// Offers each factor to the move: adjacent hits skip factors not flagged for them, and
            /// AddToMatchScore drops IDs the move already has.
            /// </summary>
            public void UpdateMatchScore(PotentialMatchScore matchScore, bool isAdjacentHit)
            {
                foreach (var element in m_UniqueScores)
                {
                    if (isAdjacentHit)
                    {
                        var score = element.Value;
                        if (!score.AllowAdjacentHits) continue;
                    }
                    matchScore.AddToMatchScore(element.Key, element.Value.Score);
                }
            }

            private struct ScorePair
            {
                public int Score;
                public bool AllowAdjacentHits;
                public ScorePair(int score, bool allowAdjacentHits)
                {
                    this.Score = score;
                    this.AllowAdjacentHits = allowAdjacentHits;
                }
            }
        }

        /// <summary>
        /// Running score for one move, plus the sets that keep it from counting twice; a new
        /// instance is made for each move.
        /// </summary>
        private class PotentialMatchScore
        {
            public long TotalScore;
            /// <summary>
            /// IDs of factors already added, so a factor reached by several hits counts once.
            /// </summary>
            public HashSet<string> UniqueIDs = new HashSet<string>();
            /// <summary>
            /// Pieces already scored in this move, checked before any trigger runs.
            /// </summary>
            public HashSet<PuzzlePiece> PiecesDestroyed = new HashSet<PuzzlePiece>();
            /// <summary>
            /// Spots already chosen by radial clears in this move.
            /// </summary>
            public HashSet<CBoardAnalyzer.CSimpleSpot> AITargetedSpots = new HashSet<CBoardAnalyzer.CSimpleSpot>();

            public PotentialMatchScore()
            {
            }

            public void AddToMatchScore(string uniqueID, int value)
            {
                if (!UniqueIDs.Contains(uniqueID))
                {
                    UniqueIDs.Add(uniqueID);
                    TotalScore += value;
                }
            }
        }

        /// <summary>
        /// Pairs a piece with the spot it is hit at, which lets the bomb refill simulation hit a
        /// piece where it would land, or null for a slot that can't be predicted.
        /// </summary>
        private struct PieceLocation
        {
            public PuzzlePiece Piece;
            public int Row;
            public int Col;
            public PieceLocation(PuzzlePiece piece, int row, int col)
            {
                this.Piece = piece;
                this.Row = row;
                this.Col = col;
            }
        }

        /// <summary>
        /// One dropper's current position and side effects: +1 toward a better collector, -1 away
        /// from one, 0 neutral.
        /// </summary>
        private class DropperData
        {
            public int Row;
            public int Col;
            public int LeftScoreEffect;
            public int RightScoreEffect;
            public DropperData()
            {
            }
            /// <summary>
            /// Used by CloneDropperData so that per-move column changes leave the base entry as it
            /// was.
            /// </summary>
            public DropperData(DropperData other)
            {
                this.Row = other.Row;
                this.Col = other.Col;
                this.LeftScoreEffect = other.LeftScoreEffect;
                this.RightScoreEffect = other.RightScoreEffect;
            }
        }
        #endregion

    }
}
