/*
 * Slowly changes map terrain over game time. On each second tick it walks through the map's cells
 * in index order, so that all cells are visited once per targetHours hours of ticked seconds. Each
 * visited cell gets forest growth or decline, recovery of walked-on ground, and sand regrowth near
 * water or sand. NPC walking wears grass toward clay through OnNPCWalkOnCell. AfterLoadingFinished
 * must run first to cache the game-module flags and subscribe to the tick. The tick counter and
 * cell cursor are saved and restored, so an interrupted pass resumes where it stopped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TerrainAutogenerator: ISerializable
{
  public TerrainAutogenerator(
    TerrainGenerationData terrainGenerationData
  ) {
    TerrainGenerationData = terrainGenerationData;
    SetVegetationDensity();
  }

  /// <summary>
  /// Length in hours of one full pass over the map. Per-hour rates are multiplied by it because
  /// each cell is visited once per pass.
  /// </summary>
  int targetHours = 1;
  /// <summary>
  /// Game seconds into the current pass; lastIndex is the next cell index to visit.
  /// </summary>
  int secondsPassed = 0;
  int lastIndex = 0;

  void SetVegetationDensity()
  {
    Dictionary<TerrainTypeName, float> targetDensityByTerrainType = new Dictionary<TerrainTypeName, float>();

    foreach(
      TerrainGenerationData.VegetationSpreadChance vegetationSpreadChance in TerrainGenerationData.vegetationSpreadChances
    )
    {
        targetDensityByTerrainType.Add(
          vegetationSpreadChance.terrainName,
          (float)vegetationSpreadChance.vegetationMaxFilledAreaPercentage
        );
    }

    // Divisor that turns tree counts into the density that GetVegetationDensity returns.
    targetVegetationDensity = TerrainGenerationData.terrainRegenerationData.vegetationDensityThresholdForForestGrowth;
  }

  private float targetVegetationDensity;
  public TerrainGenerationData TerrainGenerationData;

  #region Serialization

  public ISerializableItem Serialize()
  {
    return new TerrainAutogeneratorSaveData()
    {
      secondsPassed = secondsPassed,
      lastIndex = lastIndex
    };
  }
  
  public IEnumerator LoadSaveData(ISerializableItem saveData)
  {
    // Null save data keeps the fresh-start values of zero.
    if (saveData == null) yield break;
    
    TerrainAutogeneratorSaveData data = (TerrainAutogeneratorSaveData)saveData;
    secondsPassed = data.secondsPassed;
    lastIndex = data.lastIndex;

    yield break;
  }
  
  public IEnumerator BindSaveData(ISerializableItem saveData)
  {
      yield break;
  }

  #endregion

  #region Game Modules

  private bool cachedDynamicTerrainModuleActive;
  private bool cachedPermanentPathsModuleActive;

  public void ValidateDynamicTerrainGameModules ()
  {
    // Cached so per-cell updates avoid querying the game manager; call again if module activation
    // changes.
    cachedDynamicTerrainModuleActive = GameManager.instance.IsGameModuleActive(GameModuleName.DynamicTerrain);
    cachedPermanentPathsModuleActive = GameManager.instance.IsGameModuleActive(GameModuleName.PermanentPaths);
  }

  #endregion

  public IEnumerator AfterLoadingFinished()
  {
    ValidateDynamicTerrainGameModules();
    
    // From here on OnSecondTick runs, so terrain starts changing only after loading.
    GameManager.instance.onSecondsTick.
      AddListener(OnSecondTick);
    
    yield return 0;
  }

  private void OnSecondTick(uint second, uint deltaSeconds)
  {
    var mapColumns = WorldManager.instance.worldColumns;
    var mapRows = WorldManager.instance.worldRows;
    var mapData = WorldManager.instance.mapData;

    int numberOfCells = mapColumns * mapRows;

    secondsPassed += (int)deltaSeconds;
    // Integer share of the map due by now: with 100 x 100 = 10000 cells and 36 seconds passed,
    // 10000 * 36 / 3600 = 100, so cells up to index 99 get visited.
    int numberOfCellsToRegenerate = (
      numberOfCells * secondsPassed / (targetHours * 60 * 60) 
    );
    // Clamped so the cursor never runs past the last cell when more than a full pass is due.
    int newLength = Mathf.Min(numberOfCellsToRegenerate, numberOfCells);
    
    while (lastIndex < newLength)
    {
      UpdateTerrainOnCell(lastIndex, mapData, mapColumns, mapRows);
      lastIndex++;
    }

    // A full pass is due. After it is finished, one pass worth of seconds is removed and the
    // leftover share is visited from index 0. With 3610 seconds passed, cells finish up to 9999,
    // then 10 seconds remain, giving 27 cells from 0 to 26.
    while (numberOfCellsToRegenerate >= numberOfCells)
    {
      // Something is wrong if this code gets executed more than once.

      // Preserve oversaturated time (the amount of time in excess for
      // triggering a regeneration event).
      secondsPassed -= (targetHours * 60 * 60);
      numberOfCellsToRegenerate = (
        numberOfCells * secondsPassed / (targetHours * 60 * 60)
      );
      newLength = Mathf.Min(numberOfCellsToRegenerate, numberOfCells);

      lastIndex = 0;
      while (lastIndex < newLength)
      {
        UpdateTerrainOnCell(lastIndex, mapData, mapColumns, mapRows);
        lastIndex++;
      }
    }
  }

    
  /// <summary>
  /// True for any present structure other than a wild plant or one with rock, tree or door
  /// behaviour. OnNPCWalkOnCell gives such cells no walk wear.
  /// </summary>
  private bool IsNonNaturalVegetationStructure (Structure structure) {
      return structure != null && 
             structure.GetStructureAsset().structureName != StructureName.WildPlant &&
             !(structure.GetStructureBehavior() is StructureBehavior.RockBehavior) &&
             !(structure.GetStructureBehavior() is StructureBehavior.TreeBehavior) &&
             !(structure.GetStructureBehavior() is StructureBehavior.DoorBehavior);
  }

    // Remove Other Terraforming Structure Must also be included in HoverTerraformed where structure can spawn to check if it is a terraforming structure
    private bool IsNonTerraformingStructure (Structure structure) {
        // True for a digsite or any structure that StructureAsset counts as terraforming;
        // UpdateTerrainOnCell skips such cells.
        return structure != null &&
               (structure.GetStructureAsset().structureName == StructureName.Digsite || 
                StructureAsset.IsTerraformingStructure(structure.GetStructureAsset().structureName));
    }

  private void UpdateTerrainOnCell(
    int index,
    WorldManager.MapData[,] mapData,
    int worldColumns, int worldRows
  ) {
    // Cells are row-major: with 50 columns, index 123 is column 23, row 2.
    int column = index % worldColumns;
    int row = index / worldColumns;
    var data = mapData[column, row];

    // We don't need to check for terrain blocking structures in the paths, since the
    // getter already checks if the current cell has that tile tile, which includes
    // all the area already.

    if ((data.terrainType & terrainTypesToUpdate) == 0 || 
         IsNonTerraformingStructure(data.structure)
    ) return;
    
    // Each of these rules checks its own terrain mask and module conditions, so a cell that passes
    // terrainTypesToUpdate may be changed by only some of them.
    UpdateTerrainGrowth(data, column, row, mapData, worldColumns, worldRows);
    RecoverWalkedOnRate(data, column, row, mapData, worldColumns, worldRows);
    UpdateSandRecover(data, column, row, mapData, worldColumns, worldRows);
  }


  // Update Terrain Growth.
  private static TerrainTypeName terrainTypesAffectedByVegitationDensity = TerrainTypeName.Grass | TerrainTypeName.Forest;

  float GetVegetationDensity(WorldManager.MapData data)
  {
    // Blocked cells, whether in the spread area or in this cell, are left out of the count. A
    // spread area of 8 with 1 blocked cell counts 8 + 1 - 1 = 8 cells.
    int cellsToNormalize = this.TerrainGenerationData.vegetationSpreadArea + 1 - (data.otherTerrainBlockingVegetationInRegenerateArea + data.selfTerrainBlockingInCell);
    // Trees per counted cell, relative to the target: 4 trees over 8 cells with a target of 0.5
    // gives 4 / (8 * 0.5) = 1, the level at which growth starts rising.
    return (data.otherTreeWithinTerrainSpreadArea + data.selfTreeInCell) / (cellsToNormalize * this.targetVegetationDensity);
  }

  void UpdateTerrainGrowth(
      WorldManager.MapData data,
      int   x, int   y,
      WorldManager.MapData[,] mapData,
      int worldColumns, int worldRows
  )
  {
    if (
      !cachedDynamicTerrainModuleActive ||
      (data.terrainType & terrainTypesAffectedByVegitationDensity) == 0
    ) return;
    
    // In order to not change the other params in the testing data
    float terrainStrengthByDifficulty = 
      this.TerrainGenerationData.terrainRegenerationData.growthIncreasePerHour * 
      this.targetHours * GameManager.instance.GetDifficultyOptionMultiplier(DifficultyOption.TerrainGrowth);

      
    float terrainStrengthByNeighbour = this.TerrainGenerationData.terrainRegenerationData.neighbourForestIncreasePerHour * this.targetHours;

    float weakenTerrainByDifficutly = 
      this.TerrainGenerationData.terrainRegenerationData.growthDecreasePerHour *
      this.targetHours * GameManager.instance.GetDifficultyOptionMultiplier(DifficultyOption.TerrainGrowth);

    float weakedTerrainByNeighbor = this.TerrainGenerationData.terrainRegenerationData.neighbourNonForestDecreasePerHour *
      this.targetHours;

    Vector2 minMax = TerrainGenerationData.terrainRegenerationData.forestGrowthThresholdMinMaxByVariance;
    // Per-cell threshold: with min 0.6, max 0.8 and alpha 0.5, the cell becomes forest at growth
    // 0.7 and falls back to grass below it.
    float target = Mathf.Lerp(minMax.x, minMax.y, data.terrainForestThresholdAlpha);
    
    float vegetationDensity = GetVegetationDensity(data);

    // A density of 1 or more adds the hourly growth times the difficulty multiplier, plus a bonus
    // when any neighbour is forest. Below 1, growth is reduced, and reduced further when any
    // neighbour is not forest.
    if (VegetationDensityIsIncreasingGrowth(vegetationDensity))
    {
      data.terrainGrowth += terrainStrengthByDifficulty;

      if (IsNeighbourForest(x, y, mapData, worldColumns, worldRows))
          data.terrainGrowth += terrainStrengthByNeighbour;
    }
    else if (vegetationDensity < 1)
    {
      data.terrainGrowth -= weakenTerrainByDifficutly;
      
      if (IsNeighbourNonForest(x, y, mapData, worldColumns, worldRows))
          data.terrainGrowth -= weakedTerrainByNeighbor;
    }

    // Growth stays between 0 and 1, so a threshold above 1 can never be reached.
    data.terrainGrowth = Mathf.Clamp01(data.terrainGrowth);
    
    // Only cells whose type is exactly Grass or exactly Forest switch here.
    if (data.terrainGrowth >= target && data.terrainType == TerrainTypeName.Grass)
      WorldGenerator.Terraform(TerrainTypeName.Forest, new Vector3Int(x, y));
    else if (data.terrainGrowth < target && data.terrainType == TerrainTypeName.Forest)
      WorldGenerator.Terraform(TerrainTypeName.Grass, new Vector3Int(x, y));
  }

  /// <summary>
  /// Indicates whether vegetation should increase the growth density in a tile, or not.
  /// </summary>
  /// <param name="vegetationDensity">Vegetation density in a scale from -1 to 1.</param>
  /// <returns>True if should increase vegetation, false if not.</returns>
  private bool VegetationDensityIsIncreasingGrowth (float vegetationDensity)
  {
      // -1: Vegetation density is 0 or negative (terrain should revert to clay/bedrock) -> should not increase growth.
      // 0: Vegetation density is less than 50% (terrain should revert to grass) -> should not increase growth.
      // 1: Vegetation density is more than 50% (terrain should be forest) -> should increase growth.

      return vegetationDensity >= 1;
  }
  
  private bool IsNeighbourForest(int x, int y, WorldManager.MapData[,] mapData, int worldColumns, int worldRows)
  {
    // Checks the first four entries of Dictionaries.directions, skipping positions off the map,
    // and returns true on the first forest found.
    for (int index = 0; index < 4; ++index)
    {
      Vector3Int neighborPosition = new Vector3Int(
        x + Dictionaries.directions[index, 0],
        y + Dictionaries.directions[index, 1],
        0
      );

      bool isWithinBounds = GridObjectUtils.IsWithinMapBoundaries(neighborPosition, worldColumns, worldRows);
      if (!isWithinBounds) 
        continue;

      TerrainTypeName neighborTerrain = mapData[neighborPosition.x, neighborPosition.y].terrainType;

      if (neighborTerrain == TerrainTypeName.Forest)
        return true;
    }

    return false;
  }

  private bool IsNeighbourNonForest(int x, int y, WorldManager.MapData[,] mapData, int worldColumns, int worldRows)
  {
    // Returns true as soon as any in-bounds neighbour is not forest; a cell on the map edge counts
    // only its in-bounds neighbours.
    for (int index = 0; index < 4; ++index)
    {
      Vector3Int neighborPosition = new Vector3Int(x + Dictionaries.directions[index, 0], y + Dictionaries.directions[index, 1], 0);

      bool isWithinBounds = GridObjectUtils.IsWithinMapBoundaries(neighborPosition, worldColumns, worldRows);
      if (!isWithinBounds)
        continue;

      TerrainTypeName neighborTerrain = mapData[neighborPosition.x, neighborPosition.y].terrainType;

      if (neighborTerrain != TerrainTypeName.Forest)
        return true;
    }

    return false;
  }


  // Update Walked on Terrain rate.
  private static TerrainTypeName terrainTypesAffectedByWalkingOver = TerrainTypeName.Clay | TerrainTypeName.Grass;
  void RecoverWalkedOnRate(
      WorldManager.MapData data,
      int x, int y,
      WorldManager.MapData[,] mapData,
      int worldColumns, int worldRows
  )
  {
    if (
      !cachedDynamicTerrainModuleActive ||
      (data.terrainType & terrainTypesAffectedByWalkingOver) == 0 ||
      data.terrainWalkedOverPercentage == -1f // For roads.
    )
      return;

    float variance = this.TerrainGenerationData.terrainRegenerationData.walkOverChangeVariancePercentage;
    // Per-cell spread: with variance 0.2 and alpha 0.25, recovery is scaled by 0.9.
    float finalPercentage = Mathf.Lerp(1f - variance, 1f + variance, data.terrainChangeAlpha);

    float walkOverDecreasePerHour = this.TerrainGenerationData.terrainRegenerationData.walkOverRecoveryPerHour;
      
    float walkOverDecreaseAmount = 
      walkOverDecreasePerHour * this.targetHours *
      finalPercentage;

    // Walk wear drops by the hourly recovery times targetHours on each pass.
    data.terrainWalkedOverPercentage -= walkOverDecreaseAmount;
    data.terrainWalkedOverPercentage = Mathf.Clamp01(data.terrainWalkedOverPercentage);
    
    // Fully recovered clay returns to grass.
    if (data.terrainWalkedOverPercentage == 0f && data.terrainType != TerrainTypeName.Grass)
      WorldGenerator.Terraform(TerrainTypeName.Grass, new Vector3Int(x, y));
  }

  // Update Sand Recover Terrain Rate.
  private static TerrainTypeName terrainTypesForSandRegeneration =
    TerrainTypeName.Bedrock |
    TerrainTypeName.Clay |
    TerrainTypeName.Sand; // Sand to sand doesn't make sense, but maybe it's easier for all three to be here.
    
  private static TerrainTypeName terrainTypesForSandRegenerationNeighbour = TerrainTypeName.Water | TerrainTypeName.Sand;

  /// <summary>
  /// Static fields initialise in textual order, so this union must stay below the three masks it
  /// combines.
  /// </summary>
  private static TerrainTypeName terrainTypesToUpdate =
    terrainTypesAffectedByVegitationDensity |
    terrainTypesAffectedByWalkingOver |
    terrainTypesForSandRegeneration;

  bool IsNeighbourWaterOrSand(int x, int y, WorldManager.MapData[,] mapData, int worldColumns, int worldRows)
  {
    for (int index = 0; index < 4; ++index)
    {
      Vector3Int neighborPosition = new Vector3Int(x + Dictionaries.directions[index, 0], y + Dictionaries.directions[index, 1], 0);

      bool isWithinBounds = GridObjectUtils.IsWithinMapBoundaries(neighborPosition, worldColumns, worldRows);
      if (!isWithinBounds) 
        continue;

      TerrainTypeName neighborTerrain = mapData[neighborPosition.x, neighborPosition.y].terrainType;

      // Sand regrowth needs at least one neighbour that is water or sand.
      if ((neighborTerrain & terrainTypesForSandRegenerationNeighbour) != 0)
        return true;
    }

    return false;
  }

  void UpdateSandRecover(
      WorldManager.MapData data,
      int   column, int row,
      WorldManager.MapData[,] mapData,
      int worldColumns, int worldRows
  )
  {
    // Unlike the other rules, sand regrowth does not check the dynamic-terrain module flag. It
    // runs only in seasons whose flag is set in sandRegenerateSeasons.
    if (
      (GameManager.instance.GetCurrentSeasonName() &
       this.TerrainGenerationData.terrainRegenerationData.sandRegenerateSeasons) == 0 ||
       ((data.terrainType & terrainTypesForSandRegeneration) == 0) ||
       !IsNeighbourWaterOrSand(column, row, mapData, worldColumns, worldRows)
    )
      return;

    float variance = this.TerrainGenerationData.terrainRegenerationData.sandRecoveryChangeVariancePercentage;
    float finalPercentage = Mathf.Lerp(1f - variance, 1f + variance, data.terrainChangeAlpha);

    float sandRecoverPerHour = this.TerrainGenerationData.terrainRegenerationData.sandRecoveryPerHour;
    float sandRecoverAmount = sandRecoverPerHour * this.targetHours * finalPercentage;

    data.terrainRecoveringSandPercentage +=
        data.terrainSandRecoverRateByWaterPercentage * // If it is a water neigbhour this will be very high, sand neighbour it will be lower.
        sandRecoverAmount;

    // Each whole unit becomes one RecoverSand call and the fraction carries over: 0.7 plus 0.6
    // gives one call and leaves 0.3.
    while (data.terrainRecoveringSandPercentage >= 1f)
    {
      data.terrainRecoveringSandPercentage -= 1f;
      data.groundTargetable.RecoverSand();
    }
  }

  public void OnNPCWalkOnCell(Vector3Int posInGrid)
  {
    // Positions off the map are ignored before mapData is indexed.
    if (!WorldManager.IsWithinMapBoundaries(posInGrid)) return;

    WorldManager.MapData data = WorldManager.instance.mapData[posInGrid.x, posInGrid.y];
    
    if (
      !cachedDynamicTerrainModuleActive ||
      (data.terrainType & terrainTypesAffectedByWalkingOver) == 0 ||
      data.terrainWalkedOverPercentage == -1f || // For roads.
      IsNonNaturalVegetationStructure(data.structure) ||
      data.floor != null
    ) return;
    
    // Cells dense enough to be growing toward forest take no wear.
    if (VegetationDensityIsIncreasingGrowth(GetVegetationDensity(data))) return;

    float variance = this.TerrainGenerationData.terrainRegenerationData.walkOverChangeVariancePercentage;
    // This lerp runs the opposite way to RecoverWalkedOnRate: with variance 0.2 and alpha 0.25,
    // wear is scaled by 1.1 while recovery is scaled by 0.9.
    float finalPercentage = Mathf.Lerp(1f + variance, 1f - variance, data.terrainChangeAlpha);

    float walkOverIncreaseAmount = this.TerrainGenerationData.terrainRegenerationData.walkOverPenalty * finalPercentage;
    walkOverIncreaseAmount *= GameManager.instance.GetDifficultyOptionMultiplier(DifficultyOption.PathGeneration);

    data.terrainWalkedOverPercentage += walkOverIncreaseAmount;
    data.terrainWalkedOverPercentage = Mathf.Clamp01(data.terrainWalkedOverPercentage);

    // Only grass that reaches full wear becomes clay; clay already at full wear stays as it is.
    if (data.terrainWalkedOverPercentage == 1f && data.terrainType == TerrainTypeName.Grass) 
    {
      WorldGenerator.Terraform(TerrainTypeName.Clay, posInGrid);
      data.terrainGrowth = 0; // Forest to Clay Transition Should be Instant.

      // A wild plant on the cell is removed once the cell turns to clay.
      if (data.structure != null && data.structure.GetStructureAsset().structureName == StructureName.WildPlant) {
        List<Vector3Int> posList = new List<Vector3Int>();
        posList.Add(posInGrid);
        StructureAsset.RemoveFromList(posList);
      }
    }
  }
}
