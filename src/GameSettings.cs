/*
 * A designer-edited ScriptableObject asset of tuning values for hauling, building, corpses,
 * agents, movement, professions, sleep and deterioration, plus two lookups over its resource
 * lists. Unity calls OnValidate when the asset is loaded or edited in the editor. OnValidate fills
 * the read-only derived fields in two groups. It derives the deterioration rates from the
 * days-per-stage setting. It derives the best and worst movement multipliers from health-condition
 * debuff assets loaded from Resources, from any WorldManager and WeatherManager in the open scene,
 * from the carry-weight curve and from the DEX range. The derived values are only as current as
 * the last OnValidate run.
 */
using Debuffs;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "GameSettings", menuName = "Objects/GameSettings")]
public class GameSettings : ScriptableObject
{
    [Header("General")]
    public int storeawayInterestingStoringDistance = 10;
    public int inventoryCartFilledWeight = 50000;
    public float inventoryCartThreshold = 0.2f;
    public float blueprintBadLocationWaittime = 1000;
    public float resourceTransactionBaseTime = 100;

    [Header("Building")]
    public int buildSquareMaxWidth = 30;
    public int wallSupportCellRange = 4; //floormax
    public int maxBarDistanceForPurchasingConsumables;
    public int maxChairDistanceForConsumption;
    public uint blueprintInaccessibleTime = 21600;
    public float constructTimePercentageAsRepairTime = 0.2f;
    public List<ChanceOnMininingResources> chanceOnMininingResources;
    /// <summary>
    /// One entry per resource that mining can yield. The Range attribute holds chance to 0..1 in
    /// the Inspector, and minMaxRandomAmount stores the lower bound in x and the upper bound in y.
    /// </summary>
    [System.Serializable]
    public struct ChanceOnMininingResources
    {
        public ResourceDefinition resource;
        public Vector2Int minMaxRandomAmount;
        [Range(0, 1)] public float chance;
    }

    [Header("Logistics")]
    public int logisticsTriggerWeight;
    public int logisticsTriggerAmount;

    [Header("Game restricted")]
    public List<ResourceDefinition> unobtainableResDefinitions;

    [Header("Kings favor")]
    public uint favorFamilyRefreshSeconds = 280800;

    [Header("Corpses")]
    public float animalCorpseDamageMinute = 0.00013888889f; //la mitad de humano, o sea del animal más grande
    public float npcCorpseDamageMinute = 4.6296296e-05f; //pérdida de vida en cascarón (2 días entero)
    public int emergencyHourCooldown = 86400;

    [Header("Notification")]
    public uint notificationRefreshTime = 86400;

    [Header("Agents")]
    public float healthRegenerationPerMinute = 0.00034722223f; //1 de vida cada 2 días
    public int maxStatPoints = 10;

    [Header("Movement speed")]
    public float standardMovementSpeed = 0.04f;
    public float mountedMovementSpeedMultiplier = 1.5f;
    /// <summary>
    /// These seven values are overwritten by OnValidate. Until it first runs they keep their
    /// initial 1.
    /// </summary>
    [MReadOnly] public float worstHealthConditionSpeedMultiplier = 1;
    [MReadOnly] public float bestTerrainSpeedMultiplier = 1;
    [MReadOnly] public float worstTerrainSpeedMultiplier = 1;
    [MReadOnly] public float worstWeatherSpeedMultiplier = 1;
    [MReadOnly] public float bestAndMountedCalculatedSpeedMultiplier = 1;
    [MReadOnly] public float bestCalculatedSpeedMultiplier = 1;
    [MReadOnly] public float worstCalculatedSpeedMultiplier = 1;

    [Header("Professions")]
    public int maxProfessionLevel = 10;
    public int hoursOfWorkToLvlUp = 250;
    public float professionLevelXpLostPerHour = 0.2f;
    public int professionLoseXpAfterHours = 90;
    public int maxAbilityPoints = 10;

    public float learningSpeedBonusMIN = 1.0f;
    public float learningSpeedBonusMAX = 2.0f;

    public int uglyStructurePenalty = -10;

    public float daysForOneDeteriorateStageOnWeakLevel = 45;

    [Header("Transfer on tenure changes")]
    public List<ResourceDefinition> keptResourcesOnZoneChanges;

    public int buildServiceMaxCapPerMember;
    public float buildServiceAllowedWorkloadRatio;

    [Header("Sleeping")]
    public int sleepStartHour = 20;
    public int sleepEndHour = 6;
    public int innBedReservationMinutes = 960;

    [Header("Emergency supplies")]
    public List<ResourceCostTuple> emergencySupplies;

    public Vector2 minMaxEquipmentCarryWeightBySTR;
    public AnimationCurve equipmentByCarryWeightSpeedImpactGraph; //Como afecta el peso (xp) a la velocidad del NPC (yp)
    public Vector2 minMaxSpeedModifierByDEX;
    public float hasCartPenaltySpeedModifier;

    [Header("Deterioriation")]
    [MReadOnly] public float deterioriationPerMinute;
    [MReadOnly] public float daysToDeteriorateFullyWeak;
    [MReadOnly] public float daysToDeteriorateFullySturdy;
    [MReadOnly] public float daysToDeteriorateFullyReinforced;

    /// <summary>
    /// Builds a new list on every call, copying resourceName from each entry in order. Duplicates
    /// are kept.
    /// </summary>
    public List<ResourceName> GetKeptResourcesAsKeyList()
    {
        var list = new List<ResourceName>();

        foreach (var res in keptResourcesOnZoneChanges)
        {
            list.Add(res.resourceName);
        }

        return list;
    }

    /// <summary>
    /// Linear scan that returns false on the first matching definition. An empty list makes every
    /// resource obtainable.
    /// </summary>
    public bool IsResourceObtainable(ResourceName resource)
    {
        foreach (var res in unobtainableResDefinitions)
        {
            if (res.resourceName == resource)
                return false;
        }

        return true;
    }

    public void OnValidate()
    {
        // With the default 45 days: 45 × 24 × 60 = 64800 minutes, so 0.125 / 64800 ≈ 1.93e-6 per
        // minute. Then 0.5 / 1.93e-6 / 1440 gives 180 days for weak, which is always 4 × the
        // days-per-stage value. Sturdy and reinforced scale that to 360 and 540 days. A value of 0
        // gives an infinite rate in float arithmetic and so 0 days.
        deterioriationPerMinute = ((0.5f / 4) / (daysForOneDeteriorateStageOnWeakLevel * 24 * 60)); //la mitad de una categoría de durabilidad
        daysToDeteriorateFullyWeak = (0.5f / deterioriationPerMinute / 60 / 24);
        daysToDeteriorateFullySturdy = (daysToDeteriorateFullyWeak * 2);
        daysToDeteriorateFullyReinforced = (daysToDeteriorateFullyWeak * 3);

        // Reset to 1 before taking the minimum, so definitions above 1 never raise it. With no
        // debuff assets found, it stays 1.
        worstHealthConditionSpeedMultiplier = 1f;
        foreach (var healthCondition in Resources.LoadAll<HealthConditionDebuffDefinition>(@"ScriptableObjects/DebuffDefinitions/"))
        {
            worstHealthConditionSpeedMultiplier = Mathf.Min(worstHealthConditionSpeedMultiplier, healthCondition.movementSpeedMultiplier);
        }

        // FindObjectOfType returns null when no such object is in a loaded scene. The
        // null-conditional then skips the update, and the previous terrain multipliers are kept.
        // The weather lookup below behaves the same way.
        PathingData pathingData = FindObjectOfType<WorldManager>()?.pathingData;
        if (pathingData != null)
        {
            worstTerrainSpeedMultiplier = pathingData.GetWorstSpeedByTerrainAndFlooring();
            bestTerrainSpeedMultiplier = pathingData.GetBestSpeedByTerrainAndFlooring();
        }

        WeatherData weatherData = FindObjectOfType<WeatherManager>()?.weatherData;
        if (weatherData != null)
        {
            worstWeatherSpeedMultiplier = weatherData.GetWorstSpeedByWeatherEffect();
        }

        // Evaluate(0) feeds the best-case product and Evaluate(1) the worst-case product.
        float stat1MPSpeed = equipmentByCarryWeightSpeedImpactGraph.Evaluate(0);
        float statLastMPSpeed = equipmentByCarryWeightSpeedImpactGraph.Evaluate(1);

        // Best case multiplies the top DEX modifier, the curve at 0 and the best terrain. For
        // example, 1.2 × 1 × 1 = 1.2, and mounted at 1.5 that becomes 1.8. Worst case multiplies
        // every worst factor together, including the cart penalty and the lowest DEX modifier, so
        // any zero factor makes it 0.
        bestCalculatedSpeedMultiplier = minMaxSpeedModifierByDEX.y * stat1MPSpeed * bestTerrainSpeedMultiplier;
        bestAndMountedCalculatedSpeedMultiplier = mountedMovementSpeedMultiplier * bestCalculatedSpeedMultiplier;
        worstCalculatedSpeedMultiplier = worstHealthConditionSpeedMultiplier * hasCartPenaltySpeedModifier * minMaxSpeedModifierByDEX.x * statLastMPSpeed * worstTerrainSpeedMultiplier * worstWeatherSpeedMultiplier;

    }

}
