/*
 * Holds world tuning for underground mining as an asset, including a stored-supply cap that is
 * derived from two other fields.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "WorldData", menuName = "Data/WorldData")]
public class WorldData : ScriptableObject{
    /// <summary>
    /// Recomputed on each Inspector edit. For example, 20 mining actions × scale 3 gives a maximum
    /// of 60 stored. The result sits in a read-only field.
    /// </summary>
    private void OnValidate() {
        undergroundMiningSupplyMaxStored = undergroundMiningSuppliedResourcesLastForNormalMiningActionAmount * undergroundMiningSupplyMaxStoredScale;
    }

    [Header("Underground Mining")]
    public int undergroundGeneratedMountainResourceMultiplyAmount;
    public int mineshaftUndergroundMineRadius;
    public float mineshaftUndergroundMinePowerAlpha;
    public int undergroundMiningSuppliedResourcesLastForNormalMiningActionAmount;
    public int undergroundMiningSupplyMaxStoredScale;
    [MReadOnly]
    public int undergroundMiningSupplyMaxStored;
    public int supplyPerActiveMineshaftDemand;
    public Vector2Int undergroundMiningMinMaxClayOnMiningAction;
}
