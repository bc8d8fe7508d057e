/*
 * Builds a flat record of static puzzle-level metadata for logging. CreatePuzzleLevelInfo reads a
 * PuzzleLevel's map, star scores, fills, objective tree, reveal layouts and cell overrides, and
 * writes the derived values through protected setters into one shared dictionary. Each typed
 * property is a view onto one string key of that dictionary, so Data exposes the same values as
 * key/value pairs. The factory's order matters: it sets the simple fields first, then ResetCounts
 * zeroes every counter, because the objective, reveal and obstacle passes add to those counters
 * with +=. The generic new() constraint lets a subclass be built through the same factory.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace leash.game.logging
{
  /// <summary>
  /// Contains static metadata about a puzzle level.
  /// </summary>
  public class PuzzleLevelInfo
  {
    /// <summary>
    /// Used when there is no puzzle-level specific information to report for a given field.
    /// </summary>
    private const string kUnknown = "Unknown";

    /// <summary>
    /// The six basic piece types. GetNumberOfFillColors counts only these, so any other piece type
    /// listed in a fill piece set never adds a fill color.
    /// </summary>
    protected static readonly CommonLevelSetRes.ePrefabTypes[] s_BasicPieceTypes = new CommonLevelSetRes.ePrefabTypes[] {
      CommonLevelSetRes.ePrefabTypes.P1,
      CommonLevelSetRes.ePrefabTypes.P2,
      CommonLevelSetRes.ePrefabTypes.P3,
      CommonLevelSetRes.ePrefabTypes.P4,
      CommonLevelSetRes.ePrefabTypes.P5,
      CommonLevelSetRes.ePrefabTypes.P6
    };

    /// <summary>
    /// Parameterless constructor required by the new() constraint in CreatePuzzleLevelInfo.
    /// </summary>
    public PuzzleLevelInfo() { }

    /// <summary>
    /// Backing store for every property below, keyed by the exact property name with boxed values.
    /// Data returns this same dictionary rather than a copy, so a caller's edits show up in the
    /// typed getters.
    /// </summary>
    protected Dictionary<string, object> m_Data = new Dictionary<string, object>();
    public Dictionary<string, object> Data
    {
      get { return m_Data; }
    }

    public string LevelName
    {
      get { return (string)GetData("LevelName"); }
      protected set { m_Data["LevelName"] = value; }
    }

    public int LevelIndex
    {
      // Unboxing a missing key throws, because GetData returns null and a null cannot be cast to
      // int. Counters are safe to read only after ResetCounts has stored a value under every key.
      // A missing LevelName simply reads as null.
      get { return (int)GetData("LevelIndex"); }
      protected set { m_Data["LevelIndex"] = value; }
    }

    public string LevelObjectiveType
    {
      get { return (string)GetData("LevelObjectiveType"); }
      protected set { m_Data["LevelObjectiveType"] = value; }
    }

    public int MoveLimit {
      get { return (int)GetData("MoveLimit"); }
      protected set { m_Data["MoveLimit"] = value; }
    }

    public int GameboardWidth
    {
      get { return (int)GetData("GameboardWidth"); }
      protected set { m_Data["GameboardWidth"] = value; }
    }

    public int GameboardHeight
    {
      get { return (int)GetData("GameboardHeight"); }
      protected set { m_Data["GameboardHeight"] = value; }
    }

    public int OneStarRequirement
    {
      get { return (int)GetData("OneStarRequirement"); }
      protected set { m_Data["OneStarRequirement"] = value; }
    }

    public int TwoStarRequirement
    {
      get { return (int)GetData("TwoStarRequirement"); }
      protected set { m_Data["TwoStarRequirement"] = value; }
    }

    public int ThreeStarRequirement
    {
      get { return (int)GetData("ThreeStarRequirement"); }
      protected set { m_Data["ThreeStarRequirement"] = value; }
    }

    public int NumberOfFillColors
    {
      get { return (int)GetData("NumberOfFillColors"); }
      protected set { m_Data["NumberOfFillColors"] = value; }
    }

    public bool IsScrollingLevel
    {
      get { return (bool)GetData("IsScrollingLevel"); }
      protected set { m_Data["IsScrollingLevel"] = value; }
    }

    public int RequiredClockCount
    {
      get { return (int)GetData("RequiredClockCount"); }
      protected set { m_Data["RequiredClockCount"] = value; }
    }

    public int RequiredClimberCount
    {
      get { return (int)GetData("RequiredClimberCount"); }
      protected set { m_Data["RequiredClimberCount"] = value; }
    }

    public int RequiredP1Count
    {
      get { return (int)GetData("RequiredP1Count"); }
      protected set { m_Data["RequiredP1Count"] = value; }
    }

    public int RequiredP2Count
    {
      get { return (int)GetData("RequiredP2Count"); }
      protected set { m_Data["RequiredP2Count"] = value; }
    }

    public int RequiredP3Count
    {
      get { return (int)GetData("RequiredP3Count"); }
      protected set { m_Data["RequiredP3Count"] = value; }
    }

    public int RequiredP4Count
    {
      get { return (int)GetData("RequiredP4Count"); }
      protected set { m_Data["RequiredP4Count"] = value; }
    }

    public int RequiredP5Count
    {
      get { return (int)GetData("RequiredP5Count"); }
      protected set { m_Data["RequiredP5Count"] = value; }
    }

    public int RequiredP6Count
    {
      get { return (int)GetData("RequiredP6Count"); }
      protected set { m_Data["RequiredP6Count"] = value; }
    }

    public int RequiredMoveableWallCount
    {
      get { return (int)GetData("RequiredMoveableWallCount"); }
      protected set { m_Data["RequiredMoveableWallCount"] = value; }
    }

    public int RequiredWrapperCount
    {
      get { return (int)GetData("RequiredWrapperCount"); }
      protected set { m_Data["RequiredWrapperCount"] = value; }
    }

    public int RequiredCageCount
    {
      get { return (int)GetData("RequiredCageCount"); }
      protected set { m_Data["RequiredCageCount"] = value; }
    }

    public int RequiredLineClearCount
    {
      get { return (int)GetData("RequiredLineClearCount"); }
      protected set { m_Data["RequiredLineClearCount"] = value; }
    }

    public int RequiredAreaBombCount
    {
      get { return (int)GetData("RequiredAreaBombCount"); }
      protected set { m_Data["RequiredAreaBombCount"] = value; }
    }

    public int RequiredColorBombCount
    {
      get { return (int)GetData("RequiredColorBombCount"); }
      protected set { m_Data["RequiredColorBombCount"] = value; }
    }

    public int RequiredColorPainterCount
    {
      get { return (int)GetData("RequiredColorPainterCount"); }
      protected set { m_Data["RequiredColorPainterCount"] = value; }
    }

    public int RequiredSweetpeaCount
    {
      get { return (int)GetData("RequiredSweetpeaCount"); }
      protected set { m_Data["RequiredSweetpeaCount"] = value; }
    }

    /// <summary>
    /// Sums the sixteen recipe counters filled from matching and blocker objectives.
    /// RequiredDropperCount and the reveal counters are not part of this total.
    /// </summary>
    public int TotalRequiredRecipeItemCount {
      get {
        return RequiredClockCount +
          RequiredClimberCount +
          RequiredP1Count +
          RequiredP2Count +
          RequiredP3Count +
          RequiredP4Count +
          RequiredP5Count +
          RequiredP6Count +
          RequiredMoveableWallCount +
          RequiredWrapperCount +
          RequiredCageCount +
          RequiredLineClearCount +
          RequiredAreaBombCount +
          RequiredColorBombCount +
          RequiredColorPainterCount +
          RequiredSweetpeaCount;
      }
    }

    public int RequiredDropperCount
    {
      get { return (int)GetData("RequiredDropperCount"); }
      protected set { m_Data["RequiredDropperCount"] = value; }
    }

    public int RequiredCakes2x1
    {
      get { return (int)GetData("RequiredCakes2x1"); }
      protected set { m_Data["RequiredCakes2x1"] = value; }
    }

    public int RequiredCakes4x2
    {
      get { return (int)GetData("RequiredCakes4x2"); }
      protected set { m_Data["RequiredCakes4x2"] = value; }
    }

    public int RequiredCakes6x3
    {
      get { return (int)GetData("RequiredCakes6x3"); }
      protected set { m_Data["RequiredCakes6x3"] = value; }
    }

    public int RequiredCarrots2x1
    {
      get { return (int)GetData("RequiredCarrots2x1"); }
      protected set { m_Data["RequiredCarrots2x1"] = value; }
    }

    public int RequiredCarrots3x2
    {
      get { return (int)GetData("RequiredCarrots3x2"); }
      protected set { m_Data["RequiredCarrots3x2"] = value; }
    }

    public int RequiredCarrots6x4
    {
      get { return (int)GetData("RequiredCarrots6x4"); }
      protected set { m_Data["RequiredCarrots6x4"] = value; }
    }

    public int RequiredBones1x1
    {
      get { return (int)GetData("RequiredBones1x1"); }
      protected set { m_Data["RequiredBones1x1"] = value; }
    }

    /// <summary>
    /// Sums the seven reveal counters. Each counter holds a number of reveal pieces, not covered
    /// cells, so two Cake_2x1 and one Bone_1x1 give 3.
    /// </summary>
    public int TotalRevealObjectiveCount {
      get {
        return RequiredCakes2x1 +
          RequiredCakes4x2 +
          RequiredCakes6x3 +
          RequiredCarrots2x1 +
          RequiredCarrots3x2 +
          RequiredCarrots6x4 +
          RequiredBones1x1;
      }
    }

    public int BoardStartingSquirrelCount
    {
      get { return (int)GetData("BoardStartingSquirrelCount"); }
      protected set { m_Data["BoardStartingSquirrelCount"] = value; }
    }

    public int BoardStartingSquirrelWithAcornCount
    {
      get { return (int)GetData("BoardStartingSquirrelWithAcornCount"); }
      protected set { m_Data["BoardStartingSquirrelWithAcornCount"] = value; }
    }

    /// <summary>
    /// Squirrels with and without acorns, as split by the tile-spread value in AddObstacleCounts.
    /// </summary>
    public int TotalBoardStartingSquirrelCount {
      get {
        return BoardStartingSquirrelCount + BoardStartingSquirrelWithAcornCount;
      }
    }

    public int BoardStartingWrapperLayerCount
    {
      get { return (int)GetData("BoardStartingWrapperLayerCount"); }
      protected set { m_Data["BoardStartingWrapperLayerCount"] = value; }
    }

    public int BoardStartingBreakableWallLayerCount
    {
      get { return (int)GetData("BoardStartingBreakableWallLayerCount"); }
      protected set { m_Data["BoardStartingBreakableWallLayerCount"] = value; }
    }

    public int BoardStartingDirtLayerCount
    {
      get { return (int)GetData("BoardStartingDirtLayerCount"); }
      protected set { m_Data["BoardStartingDirtLayerCount"] = value; }
    }

    public int BoardStartingCageLayerCount
    {
      get { return (int)GetData("BoardStartingCageLayerCount"); }
      protected set { m_Data["BoardStartingCageLayerCount"] = value; }
    }

    public int BoardStartingStationaryTileDestroyerCount
    {
      get { return (int)GetData("BoardStartingStationaryTileDestroyerCount"); }
      protected set { m_Data["BoardStartingStationaryTileDestroyerCount"] = value; }
    }

    public int BoardStartingTeleportPairCount
    {
      get { return (int)GetData("BoardStartingTeleportPairCount"); }
      protected set { m_Data["BoardStartingTeleportPairCount"] = value; }
    }

    public int BoardStartingNormanVentCount
    {
      get { return (int)GetData("BoardStartingNormanVentCount"); }
      protected set { m_Data["BoardStartingNormanVentCount"] = value; }
    }

    /// <summary>
    /// Factory method for creating new PuzzleLevelInfo instances.
    /// </summary>
    public static T CreatePuzzleLevelInfo<T>(PuzzleLevel puzzleLevel, int index)
      where T : PuzzleLevelInfo, new()
    {
      // Built once and shared by the fill-color count and the obstacle scan, so both resolve map
      // tokens the same way.
      var pieceSets = new PuzzleLevelPieceSetCollection(puzzleLevel);
      var info = new T();
      info.LevelIndex = index;
      info.LevelName = puzzleLevel.name;
      info.LevelObjectiveType = GetLevelObjectiveTypeFromScene(puzzleLevel.m_SceneObjectRef.AssetName);
      info.MoveLimit = puzzleLevel.m_Moves;
      // Height is the number of map rows. Width is the number of space-separated tokens in row 0
      // only, so the row "a b c" gives 3, and an empty map gives 0 for both.
      info.GameboardHeight = puzzleLevel.m_Map.Length;
      info.GameboardWidth = puzzleLevel.m_Map.Length > 0 ? puzzleLevel.m_Map[0].Split(' ').Length : 0;
      // Missing star thresholds read as 0. For example, star scores [100, 200] give 100, 200 and
      // 0.
      info.OneStarRequirement = puzzleLevel.m_StarScores.Count > 0 ? puzzleLevel.m_StarScores[0] : 0;
      info.TwoStarRequirement = puzzleLevel.m_StarScores.Count > 1 ? puzzleLevel.m_StarScores[1] : 0;
      info.ThreeStarRequirement = puzzleLevel.m_StarScores.Count > 2 ? puzzleLevel.m_StarScores[2] : 0;
      info.NumberOfFillColors = GetNumberOfFillColors(puzzleLevel, pieceSets);
      // A board is scrolling when it has more rows than the view shows. For example, 12 rows with
      // a view height of 9 gives true.
      info.IsScrollingLevel = info.GameboardHeight > puzzleLevel.m_ViewHeight;
      // Must run before the Add* calls. They use += on counter getters, which would throw on keys
      // that were never set.
      info.ResetCounts();
      info.AddObjectiveCounts(puzzleLevel);
      info.AddObstacleCounts(puzzleLevel, pieceSets);
      return info;
    }

    /// <summary>
    /// Maps a scene asset name to a readable objective label. Any name not listed falls back to
    /// "Unknown".
    /// </summary>
    private static string GetLevelObjectiveTypeFromScene(string sceneName) {
      switch (sceneName) {
        case "pf_PuzzleScene_MaxApartment":
          return "Max Recipe";
        case "pf_PuzzleScene_ChloeRefrigerator":
          return "Chloe Cake Reveal";
        case "pf_PuzzleScene_GidgetDaySpa":
          return "Gidget Dropper";
        case "pf_PuzzleScene_LeonardEnv1":
          return "Leonard High Score";
        case "pf_PuzzleScene_MaxAndDuke_apartment":
          return "Duke Digging Reveal";
        case "pf_PuzzleScene_SnowballEscape":
          return "Snowball Carrot Reveal";
        case "pf_PuzzleScene_MelApartment":
          return "Mel Squirrels";
        default:
          return kUnknown;
      }
    }

    /// <summary>
    /// Collects the distinct basic piece types reachable from every fill loop entry. For example,
    /// loops whose sets hold P1,P2 and P2,P3 give 3. A null fill list gives 0, and null fills or
    /// unresolved piece sets are skipped.
    /// </summary>
    private static int GetNumberOfFillColors(PuzzleLevel puzzleLevel,
      PuzzleLevelPieceSetCollection pieceSets)
    {
      var fillPieces = new HashSet<CommonLevelSetRes.ePrefabTypes>();
      if (puzzleLevel.m_Fills != null) {
        for (var i = 0; i < puzzleLevel.m_Fills.Count; i++) {
          var fill = puzzleLevel.m_Fills[i];
          if (fill == null) {
            continue;
          }
          for (var k = 0; k < fill.m_FillLoop.Length; k++) {
            var pieceSet = pieceSets.GetCombinedPieceSet(fill.m_FillLoop[k]);
            if (pieceSet != null) {
              for (var l = 0; l < pieceSet.m_Pieces.Length; l++) {
                var pieceType = pieceSet.m_Pieces[l].m_PieceType;
                // IndexOf returns -1 when the type is not one of the six basic types, so non-color
                // pieces are filtered out here.
                if (System.Array.IndexOf(s_BasicPieceTypes, pieceType) < 0) {
                  continue;
                }
                fillPieces.Add(pieceType);
              }
            }
          }
        }
      }
      return fillPieces.Count;
    }

    /// <summary>
    /// Writes 0 under every counter key. This both creates the keys and clears any earlier values,
    /// so the += passes start from zero.
    /// </summary>
    private void ResetCounts()
    {
      RequiredClockCount = 0;
      RequiredClimberCount = 0;
      RequiredP1Count = 0;
      RequiredP2Count = 0;
      RequiredP3Count = 0;
      RequiredP4Count = 0;
      RequiredP5Count = 0;
      RequiredP6Count = 0;
      RequiredMoveableWallCount = 0;
      RequiredWrapperCount = 0;
      RequiredCageCount = 0;
      RequiredLineClearCount = 0;
      RequiredAreaBombCount = 0;
      RequiredColorBombCount = 0;
      RequiredColorPainterCount = 0;
      RequiredSweetpeaCount = 0;
      RequiredDropperCount = 0;
      RequiredCakes2x1 = 0;
      RequiredCakes4x2 = 0;
      RequiredCakes6x3 = 0;
      RequiredCarrots2x1 = 0;
      RequiredCarrots3x2 = 0;
      RequiredCarrots6x4 = 0;
      RequiredBones1x1 = 0;
      BoardStartingSquirrelCount = 0;
      BoardStartingSquirrelWithAcornCount = 0;
      BoardStartingWrapperLayerCount = 0;
      BoardStartingBreakableWallLayerCount = 0;
      BoardStartingDirtLayerCount = 0;
      BoardStartingCageLayerCount = 0;
      BoardStartingStationaryTileDestroyerCount = 0;
      BoardStartingTeleportPairCount = 0;
      BoardStartingNormanVentCount = 0;
    }

    /// <summary>
    /// Walks the objective tree at most three levels deep. The root can be a Single leaf or a list
    /// of nodes. Each node can be a Single leaf or a list of nodes. Each of those can be a Single
    /// leaf or a list of leaves. Null nodes and null lists are skipped, and a null root adds
    /// nothing.
    /// </summary>
    private void AddObjectiveCounts(PuzzleLevel puzzleLevel) {
      if (puzzleLevel.m_Objectives == null) {
        return;
      }
      if (puzzleLevel.m_Objectives.m_Type == ObjectiveTree.ProcessingType.Single) {
        AddSingleObjectiveCount(puzzleLevel.m_Objectives.SingleObjective, puzzleLevel);
      }
      else if (puzzleLevel.m_Objectives.m_MultipleObjectives != null) {
        for (var i = 0; i < puzzleLevel.m_Objectives.m_MultipleObjectives.Count; i++) {
          var firstLevelObjective = puzzleLevel.m_Objectives.m_MultipleObjectives[i];
          if (firstLevelObjective == null) {
            continue;
          }
          if (firstLevelObjective.m_Type == ObjectiveTree.ProcessingType.Single) {
            AddSingleObjectiveCount(firstLevelObjective.SingleObjective, puzzleLevel);
          }
          else if (firstLevelObjective.m_MultipleObjectives != null) {
            for (var j = 0; j < firstLevelObjective.m_MultipleObjectives.Count; j++) {
              var secondLevelObjective = firstLevelObjective.m_MultipleObjectives[j];
              if (secondLevelObjective == null) {
                continue;
              }
              if (secondLevelObjective.m_Type == ObjectiveTree.ProcessingType.Single) {
                AddSingleObjectiveCount(secondLevelObjective.SingleObjective, puzzleLevel);
              }
              else if (secondLevelObjective.m_MultipleObjectives != null) {
                for (var k = 0; k < secondLevelObjective.m_MultipleObjectives.Count; k++) {
                  // Items at this depth are passed directly as leaves. A null item is ignored
                  // inside AddSingleObjectiveCount.
                  AddSingleObjectiveCount(secondLevelObjective.m_MultipleObjectives[k], puzzleLevel);
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Adds the leaf's Count to the matching counter. Leaf types not listed leave every counter
    /// unchanged, and a null leaf does nothing. The names differ between the two sides: Ice feeds
    /// the wrapper count, Case feeds the cage count, and RadialAI feeds the Sweetpea count.
    /// </summary>
    private void AddSingleObjectiveCount(ObjectiveTreeDefinition.Leaf objective, PuzzleLevel puzzleLevel) {
      if (objective != null) {
        switch (objective.Type) {
          // Reveal and digging leaves ignore objective.Count and count the reveal layout pieces
          // instead. Each such leaf adds the whole layout again.
          case Objective.Types.BoardRevealAny:
          case Objective.Types.BoardDiggingAny:
            AddRevealObjectiveCounts(puzzleLevel);
            break;

          case Objective.Types.Dropper1:
          case Objective.Types.Dropper2:
          case Objective.Types.Dropper3:
          case Objective.Types.Dropper4:
            // All four dropper variants add to one shared counter.
            RequiredDropperCount += objective.Count;
            break;

          case Objective.Types.MatchingTypeP1:
            RequiredP1Count += objective.Count;
            break;

          case Objective.Types.MatchingTypeP2:
            RequiredP2Count += objective.Count;
            break;

          case Objective.Types.MatchingTypeP3:
            RequiredP3Count += objective.Count;
            break;

          case Objective.Types.MatchingTypeP4:
            RequiredP4Count += objective.Count;
            break;

          case Objective.Types.MatchingTypeP5:
            RequiredP5Count += objective.Count;
            break;

          case Objective.Types.MatchingTypeP6:
            RequiredP6Count += objective.Count;
            break;

          case Objective.Types.Climber:
            RequiredClimberCount += objective.Count;
            break;

          case Objective.Types.Clock:
            RequiredClockCount += objective.Count;
            break;

          case Objective.Types.MoveableWall:
            RequiredMoveableWallCount += objective.Count;
            break;

          case Objective.Types.Ice:
            RequiredWrapperCount += objective.Count;
            break;

          case Objective.Types.Case:
            RequiredCageCount += objective.Count;
            break;

          case Objective.Types.LineClear:
            RequiredLineClearCount += objective.Count;
            break;

          case Objective.Types.AreaBomb:
            RequiredAreaBombCount += objective.Count;
            break;

          case Objective.Types.ColorBomb:
            RequiredColorBombCount += objective.Count;
            break;

          case Objective.Types.ColorPainter:
            RequiredColorPainterCount += objective.Count;
            break;

          case Objective.Types.RadialAI:
            RequiredSweetpeaCount += objective.Count;
            break;
        }
      }
    }

    /// <summary>
    /// Reads only the first reveal layout. Each non-null entry adds 1 to its type's counter
    /// regardless of the entry's size. Types not listed are ignored, and a null or empty layout
    /// list adds nothing.
    /// </summary>
    private void AddRevealObjectiveCounts(PuzzleLevel puzzleLevel) {
      if (puzzleLevel.m_RevealLayouts == null || puzzleLevel.m_RevealLayouts.Count == 0) {
        return;
      }
      var layout = puzzleLevel.m_RevealLayouts[0];
      if (layout == null || layout.m_DataList == null) {
        return;
      }
      for (var i = 0; i < layout.m_DataList.Count; i++) {
        var extentData = layout.m_DataList[i];
        if (extentData == null) {
          continue;
        }
        switch (extentData.m_Type) {
          case BoardReveal.Type.Bone_1x1:
            RequiredBones1x1 += 1;
            break;

          case BoardReveal.Type.Cake_2x1:
            RequiredCakes2x1 += 1;
            break;

          case BoardReveal.Type.Cake_4x2:
            RequiredCakes4x2 += 1;
            break;

          case BoardReveal.Type.Cake_6x3:
            RequiredCakes6x3 += 1;
            break;

          case BoardReveal.Type.Carrot_2x1:
            RequiredCarrots2x1 += 1;
            break;

          case BoardReveal.Type.Carrot_3x2:
            RequiredCarrots3x2 += 1;
            break;

          case BoardReveal.Type.Carrot_6x4:
            RequiredCarrots6x4 += 1;
            break;
        }
      }
    }

    /// <summary>
    /// Scans every map cell, combining the cell's piece set with its per-cell override to count
    /// starting obstacles. After the scan, the teleport pair and vent counts are assigned outright
    /// from the m_Transports and m_IceBlocks list sizes rather than added.
    /// </summary>
    private void AddObstacleCounts(PuzzleLevel puzzleLevel, PuzzleLevelPieceSetCollection pieceSets) {
      var height = puzzleLevel.m_Map.Length;
      // Uses the width of row 0 for every row, matching how GameboardWidth is derived.
      var width = height <= 0 ? 0 : puzzleLevel.m_Map[0].Split(' ').Length;
      var mapArr = new string[height][];
      for (var y = 0; y < height; y++) {
        mapArr[y] = puzzleLevel.m_Map[y].Split(' ');
      }
      // The override map is indexed row by row. The lookup below uses width * y + x, so with a
      // width of 9 the cell at x 2, y 3 is index 29.
      var cellModsArr = puzzleLevel.BuildCellOverrideMap();
      for (var y = 0; y < height; y++) {
        for (var x = 0; x < width; x++) {
          // Resolves the map token to its combined piece set. The result may be null, in which
          // case only the cell override contributes.
          var pieceSet = pieceSets.GetCombinedPieceSet(mapArr[y][x]);
          var cellMods = cellModsArr[width * y + x];

          /* Squirrel starting positions */
          var squirrelTileSpread = GetOverrideValue(pieceSet, cellMods, bm => bm.m_EvilWall, co => co.m_TileSpread);
          // A tile spread of exactly 1 counts as a plain squirrel, and any larger value counts as
          // a squirrel with an acorn. Zero or negative values count as neither.
          if (squirrelTileSpread == 1) {
            BoardStartingSquirrelCount += 1;
          } else if (squirrelTileSpread > 1) {
            BoardStartingSquirrelWithAcornCount += 1;
          }

          /* Wrappers (Jello) */
          BoardStartingWrapperLayerCount += GetOverrideValue(pieceSet, cellMods, bm => bm.m_Jelly, co => co.m_BoardRevealLayerUnder);

          /* Breakable Walls */
          BoardStartingBreakableWallLayerCount += Mathf.Max(0, GetOverrideValue(pieceSet, cellMods, bm => bm.m_Block, co => co.m_BreakableWall));

          /* Board Reveal Walls (Locks) */
          BoardStartingDirtLayerCount += GetOverrideValue(pieceSet, cellMods, bm => bm.m_LockWall, co => co.m_BoardRevealLayerOver);

          /* Cages (Cases) */
          BoardStartingCageLayerCount += GetOverrideValue(pieceSet, cellMods, bm => bm.m_Case, co => co.m_Cage);

          // Every tile-eater piece in the cell's set adds one. A set holding both the hard and
          // normal kinds adds 2 for that cell.
          if (pieceSet != null) {
            for (var i = 0; i < pieceSet.m_Pieces.Length; i++) {
              if (pieceSet.m_Pieces[i].m_PieceType == CommonLevelSetRes.ePrefabTypes.TileEaterHard ||
                pieceSet.m_Pieces[i].m_PieceType == CommonLevelSetRes.ePrefabTypes.TileEaterNormal) {
                BoardStartingStationaryTileDestroyerCount += 1;
              }
            }
          }
        }
      }

      /* Teleport/Transport Pairs */
      BoardStartingTeleportPairCount = puzzleLevel.m_Transports.Count;

      /* Norman Vents (Ice Blocks) */
      BoardStartingNormanVentCount = puzzleLevel.m_IceBlocks.Count;
    }

    /// <summary>
    /// Picks one number per cell for a given obstacle. A nonzero cell override wins; otherwise the
    /// piece set's board-mod value is used, and a null set, null board mods or null override
    /// contribute 0. For example, piece value 2 with override 0 gives 2, while override 3 gives 3.
    /// An override can never force the value back to 0.
    /// </summary>
    private int GetOverrideValue(PuzzlePieceSet pieceSet, PuzzleLevel.CellMods cellOverride,
      System.Func<PuzzlePieceSet.BoardMods, int> boardModsValueDelegate,
      System.Func<PuzzleLevel.CellMods, int> cellOverrideValueDelegate) {
      var piece = (pieceSet == null || pieceSet.m_BoardMods == null) ?
        0 : boardModsValueDelegate.Invoke(pieceSet.m_BoardMods);
      var cell = (cellOverride == null) ? 0 : cellOverrideValueDelegate.Invoke(cellOverride);
      return cell != 0 ? cell : piece;
    }

    /// <summary>
    /// Returns the stored boxed value, or null when the key was never set. The typed getters rely
    /// on this when they cast.
    /// </summary>
    protected object GetData(string id)
    {
      object res;
      if (m_Data.TryGetValue(id, out res))
      {
        return res;
      }
      return null;
    }
  }
}
