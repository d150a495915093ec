/*
 * Holds tuning values for royal taxation, favor and the weighting of resource against soldier
 * deliveries. It is edited as an asset made from the Data menu and has no logic of its own.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(fileName = "RoyaltyData", menuName = "Data/Royalty Data")]
public class RoyaltyData : ScriptableObject
{
    [Header("Taxation")] 
    public int minPopulationLimit;
    
    /// <summary>
    /// FormerlySerializedAs keeps values saved under the earlier field name when assets reload, so
    /// the rename does not reset existing data.
    /// </summary>
    [FormerlySerializedAs("valuePerCitizen")] 
    public int valuePerPerDayCitizen;
    public Vector2 minMaxValuePopulationCountMultiplier;
    
    public float soldiersPerCitizen;
    public int combatPowerPerSoldier;
    public List<int> deliveryQuestsPerDifficulty;


    public Vector2Int minMaxBonusEqiupments;
    
    public float probabilityForNobleFamilyForFavor = 0.1f;
    public float probabilityForCarftingProfessionTier = 0.3f;
    
    public int startingFavorPoints = 100;
    public int firstYearOfSoldiers = 4;
    
    public float masterOfCoinBonus = 1.15f;
    
    // Reaction config.

    [Header("Ratio Impact")]
    [Range(0.0f, 1f)]
    public float resourceDeliveryImpact = 0.7f;
    /// <summary>
    /// The two impact weights default to 0.7 and 0.3, which sum to 1. The inspector range only
    /// limits each one to 0..1 and does not enforce that sum.
    /// </summary>
    [Range(0.0f, 1f)]
    public float soldiersDeliveryImpact = 0.3f;
    
    [Range(0.0f, 1f)]
    public float neutralReactionThreshold = 0.7f;
    
    [Range(0.0f, 1f)]
    public float favorPointThreshold = 0.75f;
    
}
