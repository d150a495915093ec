/*
 * Holds one organization's state in serializable form: members, zones, goals, purchase and sale
 * lists, contracts, finances, taxes, meal targets, stocks, debuffs and service fees. Keyed lookups
 * are flattened into arrays or lists of IDs set beside matching amounts or values, and nested
 * save-data types carry the more structured parts. GetNumID exposes id as the record's numeric
 * key.
 */
using System.Collections.Generic;
using UnityEngine;
using Debuffs;

[System.Serializable]
public class OrganizationSaveData : IDBItemSaveData
{
    /// <summary>
    /// Numeric key returned by GetNumID.
    /// </summary>
    public int id;
    
    #region members
    /// <summary>
    /// Members are kept as int IDs rather than object references.
    /// </summary>
    public List<int> activeMemberIDs;
    public List<int> animalMembersIDs;
    #endregion

    #region zones
    public int[] ownedZonesIDs;
    public bool spawned;
    public string[] nonZoneTargetables;
    #endregion

    #region goals
    public AIGoalSaveData[] familyGoalSaveData;
    #endregion

    #region purchase
    /// <summary>
    /// Each IDs array pairs with the Amounts array of the same prefix, one entry per index, so
    /// whatever writes or reads them must keep both the same length and order.
    /// </summary>
    public int[] buyCommodityListIDs;
    public int[] buyCommodityListAmounts;
    public int[] buyMaterialsListIDs;
    public int[] buyMaterialsListAmounts;
    public int[] buyPotionsListIDs;
    public int[] buyPotionsListAmounts;
    public int[] buyDrinksListIDs;
    public int[] buyDrinksListAmounts;

    public ConditionedPurchaseEquipmentSaveData[] buyEquipmentListsData;

    public ConditionedPurchaseFoodSaveData buyFoodSaveData;
    public ConditionedPurchaseAnimalFoodSaveData buyAnimalFoodSaveData;

    public int[] groundResourceSellListIDs;
    public int[] groundResourceSellListAmounts;

    /// <summary>
    /// Here the partner array is named Values rather than Amounts, with the same index pairing.
    /// </summary>
    public int[] allowedTaxedResourcesToSellIDs;
    public int[] allowedTaxedResourcesToSellValues;

    public int[] totalDailySellDictIDs;
    public int[] totalDailySellDictAmounts;

    public GroundResourceContractSaveData[] availableContracts; 

    //MARK - Deliver
    public List<DeliveryContractSaveData> deliveryContracts;
    public List<CollectionContractSaveData> collectionContracts;

    public List<int> buyAnimalsMaleAmounts;
    public List<int> buyAnimalsMaleBaseAmounts;
    public List<int> buyAnimalsFemaleAmounts;
    public List<int> buyAnimalsFemaleBaseAmounts;
    public float buyAnyCorpseOrAnimalAmount;
    public float buyAnyCorpseOrAnimalBaseAmount;

    public List<int> normalAnimalSellIDs;
    public List<int> butcherAnimalSellIDs;

    public List<int> corpseAnimalSellIDs;

    public List<SeasonedTaxDataSaveData> seasonedTaxDataData;
    
    public List<int> taxesToPayThisSeasonIDs; //NOTE - Replaces taxDataDict 
    public List<int> taxesToPayThisSeasonAmounts; //NOTE - Replaces taxDataDict 
    public int taxReturnsThisSeason;

    public List<int> clergyTaxesToPayThisSeasonIDs; //NOTE - Replaces taxDataDict 
    public List<int> clergyTaxesToPayThisSeasonAmounts; //NOTE - Replaces taxDataDict 

    public List<int> totalyReceivedDonationsIDs; //NOTE - Replaces taxDataDict 
    public List<int> totalyReceivedDonationsAmounts; //NOTE - Replaces taxDataDict 

    //NOTE - Replace all other prior versions
    public List<uint> seasonFinanceDataYears;
    /// <summary>
    /// Years, seasons and seasonedFinanceDataData are read together by index, so entry i of each
    /// describes one season's finances; all three must stay the same length.
    /// </summary>
    public List<int> seasonFinanceDataSeasons;
    public List<SeasonFinanceDataSaveData> seasonedFinanceDataData;
    public SeasonFinanceDataSaveData currentSeasonFinanceData;

    public int totalLastDayMoney;
    public int totalLastLastDayMoney;

    public bool shouldSpendMoneyInInn;

    public int leaveVillageTimer;
    /// <summary>
    /// An integer grid position, stored as a Vector3Int.
    /// </summary>
    public Vector3Int entryPosition;
    public NPCFamilyCaravanSaveData caravanSaveData;

    public List<int> totalyReceivedSeizuresIDs; //NOTE - Replaces taxDataDict 
    public List<int> totalyReceivedSeizuresAmounts; //NOTE - Replaces taxDataDict 
    #endregion

    #region Dicts

    public ResourceDictSaveData currentDaySellDict;
    public ResourceDictSaveData lastDaySellDict;
    public ResourceDictSaveData lastDayRemainingDict;

    public ResourceDictSaveData currentDayPurchasedDict;
    public ResourceDictSaveData currentDayPurchasedAdhocDict;
    public ResourceDictSaveData lastDayPurchasedDict;
    public ResourceDictSaveData lastDayPurchasedAdhocDict;

    public ResourceDictSaveData currentDaySpentPerResourceDict;
    public ResourceDictSaveData lastDaySpentPerResourceDict;

    #region Non Zone Goal dicts
    public ResourceDictSaveData nonZoneGoalTransactedResources;
    public ResourceDictSaveData nonZoneGoalConsumedResources;
    public ResourceDictSaveData nonZoneGoalSeasonalConsumedResources;
    public ResourceDictSaveData nonZoneGoalProducedResources;
    public ResourceDictSaveData nonZoneGoalSeasonalProducedResources;
    #endregion
    public int forestFeedersCount;

    #region Zone Production/Demand Dict
    /// <summary>
    /// These four lists form one flattened table: index i gives a zone, a produced resource, a
    /// consumed resource and a float demand value, so all four must stay the same length and order.
    /// </summary>
    public List<int> familyZoneProducedResourceDemandZoneID;
    public List<int> familyZoneProducedResourceDemandProducedResourecID;
    public List<int> familyZoneProducedResourceDemandConsumedResourceID;
    public List<float> familyZoneProducedResourceDemandDemandValue;
    #endregion

    public float butcheryStandardAnimalUnityDemand;

    public bool decidedToLeaveVillage;
    #endregion


    #region Meal Targets
    public bool mealTargetsAreAutomated;
    public int excellentMealsTarget;
    public int goodMealsTarget;
    public int normalMealsTarget;
    public int simpleMealsTarget;

    public bool allowSupplementingMeals;
    #endregion

    #region Supply the Player
    public int supplySeason; //NOTE - Season.None if already finished supply
    public int supplyDay;
    public int supplyPassiveIncome;
    #endregion

    #region Criminal Punishment
    public int lastFamilyTargetedCriminalAct;
    public int lastFamilyTargetedCriminal;
    public uint lastFamilyTargetCriminalActTimestamp;
    #endregion

    #region Stocks
    public float[] familyStockDataCurrent; 
    public float[] familyStockDataSoldAmounts; 
    public float corpseStockDataCurrent; 
    public float corpseStockDataAmount; 
    #endregion

    #region Misc
    public bool openedStoreLastDay;

    public uint adoptionDeliveryPassedHours;
    #endregion

    public DebuffModuleSaveData debuffModule;

    #region Service fees
    /// <summary>
    /// Fees are kept twice, once for tomorrow's accumulation and once for the current set, each as
    /// an ID list with a matching amounts list.
    /// </summary>
    public List<int> tomorrowAccumulatedServiceFeesIDs;
    public List<int> tomorrowAccumulatedServiceFeesAmounts;
    public List<int> currentServiceFeesIDs;
    public List<int> currentServiceFeesAmounts;
    #endregion

    #region Optimization Fields
    public int worldID;
    public OrganizationAIOrchestratorSaveData organizationAIOrchestratorSaveData;
    public int maxAllowedMoneyCarryAmount;
    public int totalAvoidedCrimes;

    public List<float> previousSundayServiceAttendence;
    public OrganizationIntelligenceReportSaveData lastOrganizationIntelligenceReport;
    public uint lastSellTimestamp;

    public ResourceDictSaveData plannedPurchaseFromSellDict;
    
    //NOTE - Unused since to the usage in the TickInteraction, we dont need to save this(Maybe will if DynamicContent for in-offscreen-finish-interaction happens, in this case, better to save all taskmaster data)
    public int[] loadingSitesIDs; 
    #endregion

    /// <summary>
    /// Returns id unchanged, with no lookup or check.
    /// </summary>
    public int GetNumID()
    {
        return id;
    }
}
