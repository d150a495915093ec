/*
 * Holds tuning values for villager behaviour as a ScriptableObject asset edited in the Unity
 * inspector, grouped by header. Most fields are plain inputs, but OnValidate rewrites a few. It
 * keeps wealthClassificationsPerPerson aligned one-to-one with the WealthClass enum. When a
 * procreate need definition is assigned, it derives averageSexAmountPerSeason from that definition
 * and the season length, then pregnancyChance from that value and lifetimeKids. Both derived
 * fields are marked MReadOnly, so edits belong on their inputs.
 */
using System.Collections.Generic;
using UnityEngine;
using Debuffs;
using UnityEngine.Serialization;

[CreateAssetMenu(fileName = "NPCData", menuName = "Data/NPCDataNPCData")]
public class NPCData : ScriptableObject
{
    public int lowOnMoneyPerNPCAmount;
    [Header("General")]
    public float averageDailyWorkHours;
    /// <summary>
    /// Derived in OnValidate from the procreate need definition; any hand-set value is overwritten
    /// whenever the asset validates with a definition assigned.
    /// </summary>
    [MReadOnly]
    public float averageSexAmountPerSeason;
    public float maximumProfessionLevelImpact = 0.5f;
    /// <summary>
    /// Target number of children over a lifetime; OnValidate divides it by the lifetime count of
    /// tries to get pregnancyChance.
    /// </summary>
    public float lifetimeKids = 1.5f;
    /// <summary>
    /// Derived per try in OnValidate; the 0.025 initializer only holds until a procreate need
    /// definition is assigned and validation runs.
    /// </summary>
    [MReadOnly]
    public float pregnancyChance = 0.025f;
    public uint pregnancyDaysLength = 7;
    public uint adoptionDaysLength = 7;
    public uint adoptionCaretakerMaxStayHoursLength = 12;
    public int waitingForSettlingDecisionInMinutes = 1440;
    public Needs.ProcreateNeedNPCDefinition procreateNeedNpcDefinition;

    [Header("Settlement size rating")]
    public Vector2Int minMaxSettlementSizeRatingSettlementSize;
    public Vector2 minMaxSettlementSizeRatingMultiplierBySize;

    [Header("Peasant Family Spawning")]
    public int peasantRandomSpawnBaseHours;
    public int peasantRandomSpawnDelayBySizeHours;
    public Vector2Int peasantMinMaxVisitorsStayHours;
    public Vector2 peasantMinMaxChanceToStay;

    [Header("Artisan Family Spawning")]
    public int artisanRandomSpawnBaseHours;
    public int artisanRandomSpawnDelayBySizeHours;
    public Vector2Int artisanMinMaxVisitorsStayHours;
    public Vector2 artisanMinMaxChanceToStay;
    public Vector2Int minMaxRandomPassiveIncome;
    [Range(0, 1)]
    public float badMealDebuffImpact;
    [Range(0, 1)]
    public float badBedDebuffImpact;

    [Header("Orientation")]
    public float biSexOrientationChance = 0.2f;
    public float sameSexOrientationChance = 0.1f;

    [Header("Nobles")]
    [FormerlySerializedAs("minMaxStartingRelationshipValue")]
    public Vector2 minMaxStartingNobleToRulerRelationshipValue;
    public float proposeMarriageRThreshold;
    public int questLastsForDays;
    public int maxActiveQuests;
    public float dailyReputaitonLoss;
    [Range(0, 1)]
    public float dailyChanceToGenerateQuest;
    public float nobleUseInfluenceThreshold;
    public float nobleInfluenceCooldownInYears;
    public float nobleInfluenceReputationDamage;
    [FormerlySerializedAs("nobleHostingInYears")]
    public float nobleHostingLengthInYears;
    public Vector2 minMaxNobleHostingImpact;
    public float daysToArriveForHosting;

    [Header("Noble Donations")]
    public List<ResourceCostTupleSO> nobleDonationResources;
    public float dailyChanceForDonation;
    public Vector2 minMaxDonationMultiplier;
    public float chanceToBeIncluded;
    public float nobleDonationThreshold;
    public float nobleDonationCooldownInYears;
    
    [Header("Money")]
    public int maxMoneyForCarryingPerPeasantForPublicCelebration;
    [FormerlySerializedAs("maxMoneyForCarryingPerNobleOrPrivilegedForPublicCelebration")]
    public int maxMoneyForCarryingPerArtisanOrPrivilegedForPublicCelebration;
    public float moneyBufferBuyListMultiplierForCarrying;
    [FormerlySerializedAs("wealthClassifications")]
    public List<WealthClassification> wealthClassificationsPerPerson = new List<WealthClassification>();

    [Header("Spawning")]
    public Vector2Int minMaxRandomDelayBeteweenIndividualSpawn;

    [Header("Temperature")]
    public Vector2 defaultMinMaxTemperatureTolerance;
    public Vector2 lowerUpperTemperatureRangeForBodyTemperatureChange;
    public AnimationCurve temperatureByDistanceChangeCurve;

    [Header("Meals")]
    public int weightPerMeal = 250;
    public int mealsProducedPerCooking = 3;
    public float goodMealCategoryQuota = 0.25f;
    public float excellentMealCategoryQuota = 0.2f;
    public float dailyMealConsumption = 2f;
    public float mealsCookingStockDaysAmount = 2f;
    public float mealsPurchasingStockDaysAmount = 4f;
    public int wantedCarriedMeals = 3;

    [Header("Self expression")]
    public uint selfExpressionTargetBlockedTimeInHours;

    [Header("Skills")]
    public uint readingWritingAgeThreshold;
    public uint studySkillStartingHour;
    public uint studySkillEndingHour;
    public float illiterateNobleReputationPenalty = 0.05f;
    public float cookingWorkforceMultiplier;

    [Header( "Fighting" )]
    [Range( 0, 1 )] public float normalInitialFightBackOnCombatTriggerChance;
    [Range( 0, 1 )] public float normalFightBackOnDamageTakenChance;
    [Range( 0, 1 )] public float militaryInitialFightBackOnCombatTriggerChance;
    [Range( 0, 1 )] public float militaryFightBackOnDamageTakenChance;

    [Header("Debuffs")]
    public List<HealthConditionDebuffDefinition> receivableHealthConditionDebuffs;
    public List<HealthConditionDebuffDefinition> damageDealtHealthConditionDebuffs;

    private void OnValidate()
    {
        //Sync the count of wealth classifications:
        System.Array wealthClasses = System.Enum.GetValues(typeof(WealthClass));
        // Missing entries are appended from the current count upward; e.g. with 2 entries and 4
        // enum values, entries for the third and fourth values are added with amount 0.
        if (wealthClassificationsPerPerson.Count < wealthClasses.Length)
        {
            for (int i = wealthClassificationsPerPerson.Count; i < wealthClasses.Length; i++)
            {
                wealthClassificationsPerPerson.Add(new WealthClassification() { wealthClass = (WealthClass)wealthClasses.GetValue(i) });
            }
        }
        else if (wealthClassificationsPerPerson.Count > wealthClasses.Length)
        {
            // Surplus entries are cut from the end, so the first entries and their amounts are
            // kept.
            wealthClassificationsPerPerson.RemoveRange(wealthClasses.Length, (wealthClassificationsPerPerson.Count - wealthClasses.Length));
        }
        // Relabels every entry by position, so if the enum's values are reordered the amounts stay
        // at their index but take the new class labels.
        for (int i = 0; i < wealthClasses.Length; i++)
        {
            wealthClassificationsPerPerson[i].wealthClass = (WealthClass)wealthClasses.GetValue(i);
        }

        // Without a definition the derived fields keep whatever values they last had.
        if (procreateNeedNpcDefinition != null) {
            uint seasonLengthInMinutes = WorldTime.GetSeasonLengthInMinutes();

            // From Procreate Need logic:
            float multiWeeks = 1f / procreateNeedNpcDefinition.moodBufferTime.durationMinutes;
            
                    // The threshold percentage divided by multiWeeks scaled by (1 +
                    // multiplyProcreateChance * (procreateRateVarianceFactor - 1)); e.g. duration
                    // 100, threshold 0.5, chance 1 and factor 2 give 0.5 / 0.02 = 25.
                    float weeksBeforeHaveSex = procreateNeedNpcDefinition.procreationHaveSexThreshold.percentage /
                        (multiWeeks + multiWeeks * procreateNeedNpcDefinition.multiplyProcreateChance *
                          (procreateNeedNpcDefinition.procreateRateVarianceFactor - 1f));
                    // Season minutes divided by that interval, e.g. a 10000-minute season and an
                    // interval of 25 gives 400.
                    averageSexAmountPerSeason = seasonLengthInMinutes / weeksBeforeHaveSex;

            float SEASONS = 4f * 12f;
            
            float totalSexTriesPerLifetime = SEASONS * averageSexAmountPerSeason;
            // Example: lifetimeKids 1.5 and 400 per season give 1.5 / (48 * 400) = 0.000078125.
            pregnancyChance = lifetimeKids / totalSexTriesPerLifetime;
        }
    }

    [System.Serializable]
    public class WealthClassification
    {
        public WealthClass wealthClass;
        public int amount;
    }
}
