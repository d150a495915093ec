/*
 * Holds tuning for vegetation spread and terrain regeneration, and derives the read-only fields
 * from the editable ones. OnValidate recomputes the spread area and the per-spot and per-chunk
 * chances. It then passes the area to TerrainRegenerationData.OnValidate, which derives the
 * growth, decay, walking and sand-recovery rates. The two Calculate methods combine these values
 * with a WorldManager density curve to estimate fill times in seasons.
 */
using System.Collections.Generic;
using UnityEngine.Serialization;

[UnityEngine.CreateAssetMenu(fileName = "TerrainGenerationData", menuName = "Data/Terrain Generation Data")]
public class TerrainGenerationData : UnityEngine.ScriptableObject
{
    [System.Serializable]
    public class VegetationSpreadChance
    {
        public TerrainTypeName terrainName;
        /// <summary>
        /// Both values are 0–1 factors: chance multiplies into the per-spot rate in
        /// CalculateTimeToFillArea, and the max percentage sets how much of the spread area counts
        /// as full.
        /// </summary>
        [UnityEngine.Range(0, 1)] public double chance;

        [UnityEngine.Range(0, 1)]
        public double vegetationMaxFilledAreaPercentage;

        [MReadOnly]
        public double totalSeasonsToFillArea;

        [MReadOnly] public double totalSeasonsToRandomizeSingleInArea;
    }

    [System.Serializable]
    public class TerrainRegenerationData
    {
        public int minimumTreesWithinSpreadAreaForForest;
        [MReadOnly] public float vegetationDensityThresholdForForestGrowth;
        [UnityEngine.Serialization.FormerlySerializedAs("densityConsideredTerrainForSpredingMask")]
        public TerrainTypeName densityConsideredTerrainForSpreadingMask;

        public UnityEngine.Vector2 forestGrowthThresholdMinMaxByVariance;

        [UnityEngine.Header("Growth increase")]
        public int averageDaysForFreshGrassToBecomeFullGrownForest;
        [MReadOnly] public int averageDaysForFreshGrassToBecomeForest;
        [MReadOnly] public int averageDaysForFreshForestToBeFullyGrown;
        [MReadOnly] public float growthIncreasePerHour;

        [UnityEngine.Header("Growth increase - With forest neighbour")]
        public int averageDaysForFreshGrassToBecomeFullGrownForestWithForestNeighbour;
        [MReadOnly] public int averageDaysForFreshGrassToBecomeForestWithForestNeighbour;
        [MReadOnly] public int averageDaysForFreshForestToBeFullyGrownWithForestNeighbour;
        [MReadOnly] public float neighbourForestIncreasePerHour;

        [UnityEngine.Header("Growth decrease")]
        public float averageDaysForFullGrownForestToBecomeBadGrass;
        [MReadOnly] public float averageDaysForFreshForestToBecomeBadGrass;
        [MReadOnly] public float averageDaysForFullyGrownForestToBecomeGrass;
        [MReadOnly] public float growthDecreasePerHour;

        [UnityEngine.Header("Growth decrease - With non forest neighbour")]
        public float averageDaysForFullGrownForestToBecomeBadGrassWithNonForestNeighbour;
        [MReadOnly] public float averageDaysForFreshForestToBecomeBadGrassWithNonForestNeighbour;
        [MReadOnly] public float averageDaysForFullyGrownForestToBecomeGrassWithNonForestNeighbour;
        [MReadOnly] public float neighbourNonForestDecreasePerHour;


        [UnityEngine.Header("Walk over tile")]
        [UnityEngine.Range(0f, 1f)]
        public float walkOverChangeVariancePercentage;
        public int averageDaysForClayToBecomeGrass;
        public int timesWalkedOnOverDuringSingleDayToTurnClay;
        [MReadOnly] public float walkOverRecoveryPerHour;
        [MReadOnly] public float walkOverPenalty;
        [MReadOnly] public float hoursToRegeneratePenalty;


        [UnityEngine.Header("Sand recover")]
        public SeasonName sandRegenerateSeasons;
        [UnityEngine.Range(0f, 1f)]
        public float sandRecoveryChangeVariancePercentage;
        public int sandRecoveredClosestTilePerYear;
        [MReadOnly] public float sandRecoveryPerHour;
        public int sandRecoveryMaxWaterDistance;
        public void OnValidate(int vegetationSpreadArea)
        {

            // For example, 10 trees in an area of 29 gives 10 / 30 ≈ 0.333; the + 1 keeps the
            // divisor positive when the area is zero.
            vegetationDensityThresholdForForestGrowth = ((float)minimumTreesWithinSpreadAreaForForest / (vegetationSpreadArea + 1));
            
            // The midpoint of the variance range splits each total duration into two phases. For
            // 40 days with a range of 0.2–0.4, the midpoint is 0.3, giving 12 days to become
            // forest and 28 more to be fully grown.
            float average = (forestGrowthThresholdMinMaxByVariance.x + forestGrowthThresholdMinMaxByVariance.y) * 0.5f;
            averageDaysForFreshGrassToBecomeForest = UnityEngine.Mathf.RoundToInt(averageDaysForFreshGrassToBecomeFullGrownForest * average);
            averageDaysForFreshForestToBeFullyGrown = UnityEngine.Mathf.RoundToInt(averageDaysForFreshGrassToBecomeFullGrownForest * (1f - average));
            
            averageDaysForFreshGrassToBecomeForestWithForestNeighbour = UnityEngine.Mathf.RoundToInt(averageDaysForFreshGrassToBecomeFullGrownForestWithForestNeighbour * average);
            averageDaysForFreshForestToBeFullyGrownWithForestNeighbour = UnityEngine.Mathf.RoundToInt(averageDaysForFreshGrassToBecomeFullGrownForestWithForestNeighbour * (1f - average));
            
            // For decay the split is reversed: the average share goes to fresh forest becoming bad
            // grass, and the remaining share goes to fully grown forest becoming grass.
            averageDaysForFullyGrownForestToBecomeGrass = UnityEngine.Mathf.RoundToInt(averageDaysForFullGrownForestToBecomeBadGrass * (1f - average));
            averageDaysForFreshForestToBecomeBadGrass = UnityEngine.Mathf.RoundToInt(averageDaysForFullGrownForestToBecomeBadGrass * average);
            averageDaysForFullyGrownForestToBecomeGrassWithNonForestNeighbour = UnityEngine.Mathf.RoundToInt(averageDaysForFullGrownForestToBecomeBadGrassWithNonForestNeighbour * (1f - average));
            averageDaysForFreshForestToBecomeBadGrassWithNonForestNeighbour = UnityEngine.Mathf.RoundToInt(averageDaysForFullGrownForestToBecomeBadGrassWithNonForestNeighbour * average);
            
            // Each rate is the fraction per hour that completes a full 0-to-1 change over the
            // given days; for example, 40 days of 24 hours gives 1/960. A zero day count yields
            // infinity rather than an exception, because this is float division.
            growthIncreasePerHour = 1f / (averageDaysForFreshGrassToBecomeFullGrownForest * WorldTime.hoursInDay);
            growthDecreasePerHour = 1f / (averageDaysForFullGrownForestToBecomeBadGrass * WorldTime.hoursInDay);
            
            // Neighbour rates hold only the extra over the base rate, so base plus extra matches
            // the neighbour timing. A neighbour duration longer than the base makes the extra
            // negative.
            neighbourForestIncreasePerHour = 1f / (averageDaysForFreshGrassToBecomeFullGrownForestWithForestNeighbour * WorldTime.hoursInDay) - growthIncreasePerHour;
            neighbourNonForestDecreasePerHour = 1f / (averageDaysForFullGrownForestToBecomeBadGrassWithNonForestNeighbour * WorldTime.hoursInDay) - growthDecreasePerHour;

            walkOverRecoveryPerHour = 1f / (averageDaysForClayToBecomeGrass * WorldTime.hoursInDay);
            // The penalty is sized so that that many steps in one day outweigh one full unit plus
            // what recovers that day. With 10 days to recover and 5 steps, each step costs (1 +
            // 0.1) / 5 = 0.22.
            walkOverPenalty = (1 + walkOverRecoveryPerHour * WorldTime.hoursInDay) / timesWalkedOnOverDuringSingleDayToTurnClay;
            // Hours needed to heal one step's penalty; with 10 days of 24 hours, 0.22 / (1/240) =
            // 52.8 hours.
            hoursToRegeneratePenalty = walkOverPenalty / walkOverRecoveryPerHour;
            
            
            
            // Calculate sandRecoveryPerHour
            int seasonCount = 0;
            // Counts every SeasonName value except Undefined to get the number of seasons in a
            // year.
            foreach (SeasonName seasonToCount in System.Enum.GetValues(typeof(SeasonName)))
            {
                if (seasonToCount != SeasonName.Undefined)
                {
                    seasonCount += 1;
                }
            }
            
            // Tiles per year divided by hours per year. The float cast avoids integer division, so
            // 2 tiles over a 960-hour year gives 2/960 rather than 0.
            sandRecoveryPerHour = (sandRecoveredClosestTilePerYear / ((float)(seasonCount * WorldTime.daysInSeason * WorldTime.hoursInDay)));
        }
    }

    [UnityEngine.Header("Vegetation Spawn based settings")]
    [UnityEngine.Range(0f, 1f)]
    public float forestTreeSpawnDensity;

    [UnityEngine.Range(0f, 1f)] public float plainsTreeSpawnDensity;

    [UnityEngine.Range(0f, 1f)] public float forestNonTreeVegetationDensity = 0.5f;
    [UnityEngine.Range(0f, 1f)] public float plainsNonTreeVegetationDensity = 0.2f;

    [UnityEngine.Header("Vegetation Spread settings")]
    public int vegetationSpreadRadius;

    [MReadOnly]
    public int vegetationSpreadArea;

    [MReadOnly] public double singleSpotSpreadChance;
    public double vegetationNeighbourBaseSpreadsPerSeason;

    [MReadOnly]
    public double singleSpotVegetationNeighbourSpreadChance;

    [MReadOnly]
    public double singleSpotVegetationNeighbourSpreadChancePerMinute;

    [UnityEngine.Header("Vegetation Randomization optimization")]
    public int chunkCalculationSize;

    [MReadOnly]
    public double anyChanceForChunkPerMinute;

    [MReadOnly]
    public double targetAveragePerMinute;

    public double randomSpawnBasePerSeason;

    [UnityEngine.Serialization.FormerlySerializedAs("terrainSpreadChances")] public List<VegetationSpreadChance> vegetationSpreadChances;

    [UnityEngine.Header("Wild plant hibernate")]
    public int averageDaysToBecomeSickForHibernationOutOfSeason;

    public int daysToHibernateAfterSick;

    public TerrainRegenerationData terrainRegenerationData;

    public int baseSandAmountPerTile;
    public int baseClayAmountPerTile;
    
    void OnValidate()
    {
        // All that info that automates Vegetation chance calculation process
        bool[,] mask = Utils.CreateCircleMask(vegetationSpreadRadius, true);
        // vegetationSpreadArea is the number of true cells in the circle mask, so it depends only
        // on vegetationSpreadRadius.
        int maskCount = 0;
        foreach (bool isNearestTile in mask)
        {
            maskCount += isNearestTile ? 1 : 0;
        }

        vegetationSpreadArea = maskCount;

        // One spot's share of the area; a zero area makes this infinity, because 1f / 0 is float
        // division.
        singleSpotSpreadChance = 1f / maskCount;
        singleSpotVegetationNeighbourSpreadChance = singleSpotSpreadChance * vegetationNeighbourBaseSpreadsPerSeason;
        // Converts the per-season chance to a per-minute chance by dividing by the minutes in a
        // season (daysInSeason × hoursInDay × 60).
        singleSpotVegetationNeighbourSpreadChancePerMinute = singleSpotVegetationNeighbourSpreadChance / (WorldTime.daysInSeason * WorldTime.hoursInDay * 60f);

        // Gives the chance that at least one of chunkCalculationSize independent spots fires in a
        // minute, 1 − (1 − p)^n, next to the expected count n × p. With p = 0.001 and n = 100,
        // these are about 0.0952 and 0.1.
        anyChanceForChunkPerMinute =
            1 - System.Math.Pow(1 - singleSpotVegetationNeighbourSpreadChancePerMinute, chunkCalculationSize);
        targetAveragePerMinute = chunkCalculationSize * singleSpotVegetationNeighbourSpreadChancePerMinute;
        
        // Must run after vegetationSpreadArea is set above, because the regeneration threshold
        // divides by it.
        terrainRegenerationData.OnValidate(vegetationSpreadArea);
        
    }

    public double CalculateTimeToFillArea(WorldManager worldManager, TerrainTypeName terrain, double assetChance)
    {
        int currentFill = 1;

        double minutesToFillAll = 0;
        #region Prepare for minutes calculation

        
        double maximumDensity = 0f;
        double initialAssetChance = 0;
        
        // Find maximumDensity and initial chance of given terrain
        foreach (TerrainGenerationData.VegetationSpreadChance generationVariable in vegetationSpreadChances)
        {
            // The first entry whose terrainName matches wins. With no match, maximumDensity stays
            // 0, goal becomes 0 and the method returns 0.
            if (terrain == generationVariable.terrainName)
            {
                maximumDensity = generationVariable.vegetationMaxFilledAreaPercentage;
                initialAssetChance = generationVariable.chance;
                break;
            }
        }

        // For example, an area of 29 with a maximum density of 0.5 gives a goal of 15, so the loop
        // covers fills 1 to 14, starting from one filled spot.
        double goal = System.Math.Ceiling(vegetationSpreadArea * maximumDensity);
        
        #endregion
        
        for (; currentFill < goal; currentFill++)
        {
            double densityProgress = currentFill / (float)vegetationSpreadArea;
            double densityChance = worldManager.GetDensityChance((float)densityProgress, maximumDensity);
            
            // Chance that any of unrandomized tile will get randomized
            double anyTileGetRandomized = 1 -
                                          System.Math.Pow(1 - singleSpotVegetationNeighbourSpreadChancePerMinute * densityChance
                                          * initialAssetChance * assetChance, vegetationSpreadArea - currentFill);

            // The expected wait for each next fill is 1 / probability minutes (a geometric wait),
            // summed over all steps; steps with zero probability add nothing.
            if (anyTileGetRandomized > 0)
            {
                minutesToFillAll += 1 / anyTileGetRandomized;
            }
        }

        // Converts the total minutes to seasons by dividing by the minutes per season.
        return minutesToFillAll / (WorldTime.daysInSeason * WorldTime.hoursInDay * 60);
    }

    public double CalculateTimeToFillSingleInAreaByRandom(double modifyingChance)
    {
        double minutesToFillSingle = 0;
        // Uses the same at-least-one formula over the whole area, with randomSpawnBasePerSeason in
        // place of the density factors. The result is the expected seasons until the first random
        // fill, or 0 when the probability is zero.
        double anyTileGetRandomized = 1 - System.Math.Pow(1 - singleSpotVegetationNeighbourSpreadChancePerMinute * modifyingChance * randomSpawnBasePerSeason, vegetationSpreadArea);
        if (anyTileGetRandomized > 0)
        {
            minutesToFillSingle += 1 / anyTileGetRandomized;
        }
        
        return minutesToFillSingle / (WorldTime.daysInSeason * WorldTime.hoursInDay * 60);
    }
}
