/*
 * Defines one animal type as an asset and derives its breeding and sound settings in the editor.
 * OnValidate reads the single animal procreate need definition from Resources. It combines that
 * definition's cooldowns with this asset's roll, litter size and birth hours to get expected
 * births per day, per year and per lifetime, plus a female-to-male ratio. It also refreshes the
 * feeder resource names and, for a named animal, the four sound fields. At run time
 * GetTargetFemaleToMaleDistribution splits a zone cap using whichever ratio GetFemaleToMaleRatio
 * selects.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Animal", menuName = "Definitions/Animal Type")]
public class AnimalAsset : ScriptableObject
{
    [Header("General")]
    public AnimalName animalName;
    public Sprite animalIcon;
    public bool unobtainable;
    public bool isMountable;
    public bool isPet;
    public bool carnivore;
    public bool isHuntedByHunters;
    public Vector2Int minMaxSTR;
    public Vector2Int minMaxDEX;
    public Vector2Int minMaxINT;
    public float walkingSpeed = 1f;
    public float flatMeleeDamage;
    public float flatDefence;
    public Vector2Int textureGridResolution = new Vector2Int(32, 32);
    [Range(0f, 1f)]
    public float tameChance = 0.25f;
    public uint ageOnlySoldForButcheringInSeasons;
    public bool butcherable;
    public uint maxAge = 40;
    public uint ageAdultThresholdInSeasons = 15;

    [Header("Spawning")]
    public TerrainTypeName preferredBiome;
    public SeasonName activeSeasons;
    public SeasonName activeSeasonsTropics;

    [Header("Birth")]
    public Vector2Int minMaxKidsWhenBirth;
    public Vector2Int minMaxHoursToGiveBirth;
    public int pregnancyMaxRoll = 5;
    /// <summary>
    /// Filled by OnValidate only when exactly one procreate need definition is found; otherwise
    /// they keep their earlier values.
    /// </summary>
    [MReadOnly] public float averageMaxBirthByFemalePerspectivePerDay;
    [MReadOnly] public float averageMaxBirthsByFemalePerspectivePerYear;
    [MReadOnly] public float maxBirthByFemalePerspectiveBeforeButchering;
    [MReadOnly] public float maxBirthByFemalePerspectiveIncludingButchering;

    [MReadOnly] public float averageMaxBirthByMalePerspectivePerDay;
    [MReadOnly] public float averageMaxBirthsByMalePerspectivePerYear;
    [MReadOnly] public float maxBirthByMalePerspectiveBeforeButchering;
    [MReadOnly] public float maxBirthByMalePerspectiveIncludingButchering;

    [Header("Ratio")]
    public bool hasFemaleProducedResource;
    /// <summary>
    /// femaleMaleRatio is recomputed for every animal, but the sustainable ratio only when
    /// hasFemaleProducedResource is set. GetFemaleToMaleRatio returns whichever of the two applies.
    /// </summary>
    [MReadOnly]
    public float femaleMaleRatio;
    [MReadOnly]
    public Vector2 femaleMaleRatioVector;
    [ConditionalField("hasFemaleProducedResource", false, true)][MReadOnly]
    public float sustainableProductionFemaleMaleRatio;
    [ConditionalField("hasFemaleProducedResource", false, true)][MReadOnly]
    public Vector2 sustainableProductionFemaleMaleRatioVector;
    /// <summary>
    /// Preview input: OnValidate splits this cap by sex and multiplies the female count by the
    /// female per-day birth rate.
    /// </summary>
    public int testMaxCap;
    [MReadOnly] public Vector2Int testRatioByCap;
    [MReadOnly] public float testBirthrateByCap;

    [Header("Consumption")]
    public int eatWeightPerDay;
    public List<ResourceDefinition> feederFillConsumptionSO = new();
    [MReadOnly] public List<ResourceName> feederFillConsumption = new();
    public CropName eatingCrops = CropName.Undefined;
    public TreeName eatingFruitsFromTrees;
    public bool eatWorms;
    public int eatWeightPerWorm;
    public int animalWeight;
    public bool tacticalHunter;
    public List<ResourceLinkWithAmount> butcheryProductionLinked = new();

    [Header("Production")]
    public ResourceDefinition milkResource;
    public bool produceMilk;
    public uint minutesToProduceMilk;
    public ResourceDefinition woolResource;
    public bool produceWool;
    public uint minutesToProduceWool;
    public ResourceDefinition eggResource;
    public bool layEggs;
    public Vector2Int minMaxMinutesHatchEgg;

    [Header("Market")]
    public bool soldByCaravan;
    public int normalStartingPrice;
    public float normalEstimatedProduceAmountPerYear;
    [MReadOnly]
    public float standardAnimalUnitPart;

    [Header("Temperature")]
    public Vector2 defaultMinMaxTemperatureTolerance;

    [Header("Fighting")]
    [Range(0f, 1f)]
    public float initialFightBackOnCombatTriggerChance;
    [Range(0f, 1f)]
    public float aggressiveAnimalsInitialFightBackOnCombatTriggerChance;
    [Range(0f, 1f)]
    public float fightBackOnDamageTakenChance;
    [Range(0f, 1f)]
    public float aggressiveAnimalsFightBackOnDamageTakenChance;

    [Header("Debuffs")]
    public List<Debuffs.HealthConditionDebuffDefinition> receivableHealthConditionDebuffs;
    public List<Debuffs.HealthConditionDebuffDefinition> damageDealtHealthConditionDebuffs;

    [Header("Sounds")]
    public SFXName randomSound;
    public SFXName dyingSound;
    public SFXName onHitSound;
    public SFXName onAttackSound;

    [Header("Shadow")]
    public AnimalShadowCollection shadowsYoung;
    public AnimalShadowCollection shadowsAdult;

    public float GetFemaleToMaleRatio()
    {
        if (hasFemaleProducedResource)
        {
            return sustainableProductionFemaleMaleRatio;
        }
        else
        {
            return femaleMaleRatio;
        }
    }

    /// <summary>
    /// Reads the current climate through WeatherManager.instance, so that instance must exist when
    /// this is called. Only the Tropics template uses activeSeasonsTropics.
    /// </summary>
    public SeasonName GetActiveSeasons()
    {
        if (WeatherManager.instance.activeClimate.templateName == ClimateTemplateName.Tropics)
            return activeSeasonsTropics;
        else
            return activeSeasons;
    }

    /// <summary>
    /// Splits a zone cap into (female, male), with x as females. The ratio is females per male, so
    /// females = cap / (1 + 1/ratio). Cap 10 with ratio 4 gives 2 males and 8 females. A ratio of 0
    /// gives 0 females.
    /// </summary>
    public Vector2Int GetTargetFemaleToMaleDistribution(int maxInZone)
    {
        float ratio = GetFemaleToMaleRatio();

        // Mathf.RoundToInt rounds halves to the even integer, so cap 5 with ratio 1 gives 2.5,
        // then 2 females and 3 males. Males take the remainder, so the two counts always sum to
        // the cap.
        int targetNumberOfFemale = Mathf.RoundToInt(maxInZone / (1 + (1 / ratio)));
        int targetNumberOfMale = maxInZone - targetNumberOfFemale;
        return new Vector2Int(targetNumberOfFemale, targetNumberOfMale);
    }

    public uint GetAgeThresholdInDays()
    {
        return ageAdultThresholdInSeasons * WorldTime.GetSeasonLengthInDays();
    }

    /// <summary>
    /// Returns 1 plus the expected pregnancy days per cooldown day. Chance 0.2, duration 2 days and
    /// cooldown 2 days give 1 + 0.2 * 2 / 2 = 1.2 females per male.
    /// </summary>
    private static float CalculateFemaleMaleRatio(float pregnancyDuration, float pregnancyChance, float procreationCooldownDays)
    {
        float kidProductionPotential = (pregnancyChance * pregnancyDuration) / procreationCooldownDays;
        float ratio = (1 + kidProductionPotential) / 1;
        return ratio;
    }

    /// <summary>
    /// Half the active days times the average litter size, divided by the days between conceptions.
    /// For example, 60 days, 2 kids and 10 days give 0.5 * 60 * 2 / 10 = 6.
    /// </summary>
    private static float CalculateSustainableProductionFemaleMaleRatio(float sexualActiveTime, float averageKidsOBirth, float impregnationTime)
    {
       return 0.5f * sexualActiveTime * averageKidsOBirth / impregnationTime;
    }

    private void OnValidate()
    {
        var procreateAnimalNeeds = Resources.LoadAll<Needs.ProcreateNeedAnimalDefinition>("ScriptableObjects" + "/" + "AgentNeedDefinitions" + "/" + "Animal" + "/");
        
        // With no animal procreate definition, or with several, the whole statistics block is
        // skipped.
        if (procreateAnimalNeeds != null && procreateAnimalNeeds.Length == 1)
        {
            // The cooldown is the mean of the two thresholds' durations in days. Each cycle
            // succeeds with chance 1 / pregnancyMaxRoll, so a roll of 5 gives 0.2.
            float averagePreocreateCooldown = 0.5f * (procreateAnimalNeeds[0].procreationHaveSexMinThreshold.durationDays + procreateAnimalNeeds[0].procreationHaveSexThreshold.durationDays);
            float pregnancyChance = 1f / pregnancyMaxRoll;
            float averageKidsOBirth = (minMaxKidsWhenBirth.x + (float)minMaxKidsWhenBirth.y)*0.5f;

            // Expected days of cooldown cycles before a conception: 2 days at chance 0.2 gives 10
            // days. waitingTime uses the same formula and feeds the male and sustainable figures.
            float pregnancyPeriod = averagePreocreateCooldown / pregnancyChance;
            float waitingTime = averagePreocreateCooldown / pregnancyChance;
            // This mean is taken from hour values and converted to days.
            float averagePregnancyDuration = 0.5f * (minMaxHoursToGiveBirth.x + minMaxHoursToGiveBirth.y) / 24f;

            // Litter size over the whole cycle of waiting plus pregnancy, rounded to three
            // decimals. Birth hours 24 and 72 give a 2-day pregnancy, so 2 kids over 10 + 2 days
            // gives 0.1667, stored as 0.167.
            averageMaxBirthByFemalePerspectivePerDay = Mathf.Round(averageKidsOBirth / (pregnancyPeriod + averagePregnancyDuration) * 1000f) / 1000f;

            // Rounded to two decimals. kids / (kids / waitingTime) reduces to waitingTime, so with
            // the numbers above this is 10.
            averageMaxBirthByMalePerspectivePerDay = Mathf.Round(averageKidsOBirth / (averageKidsOBirth / waitingTime) * 100f) / 100f;

            femaleMaleRatio = CalculateFemaleMaleRatio(averagePregnancyDuration, pregnancyChance, averagePreocreateCooldown);

            femaleMaleRatioVector = new Vector2(1f * femaleMaleRatio, 1f);

            // Zero if the butchering age is not above the adult threshold.
            uint butcheringAgeDuration = ageOnlySoldForButcheringInSeasons > ageAdultThresholdInSeasons ? WorldTime.daysInSeason * (ageOnlySoldForButcheringInSeasons - ageAdultThresholdInSeasons) : 0;
            // maxAge is converted to seasons with seasonsInYear before the adult threshold is
            // subtracted, then to days. The guard on butcheringAgeDuration keeps its unsigned
            // subtraction from wrapping.
            uint lifeDuration = WorldTime.daysInSeason * (maxAge * WorldTime.seasonsInYear - ageAdultThresholdInSeasons);

            if (hasFemaleProducedResource)
            {
                // Active time is the adult days before butchering age, so if the butchering age is
                // not above the adult threshold the sustainable ratio is 0.
                sustainableProductionFemaleMaleRatio = CalculateSustainableProductionFemaleMaleRatio(butcheringAgeDuration, averageKidsOBirth, waitingTime);

                sustainableProductionFemaleMaleRatioVector = new Vector2(1f * sustainableProductionFemaleMaleRatio, 1f);
            }

            // Per-day rates are scaled to a year or to the adult day counts, then rounded to two
            // decimals.
            averageMaxBirthsByFemalePerspectivePerYear = Mathf.Round(WorldTime.daysInYear * averageMaxBirthByFemalePerspectivePerDay * 100f) / 100;
            averageMaxBirthsByMalePerspectivePerYear = Mathf.Round(WorldTime.daysInYear * averageMaxBirthByMalePerspectivePerDay * 100f) / 100;
            
            maxBirthByMalePerspectiveBeforeButchering = Mathf.Round(butcheringAgeDuration * averageMaxBirthByMalePerspectivePerDay * 100f) / 100f;
            maxBirthByMalePerspectiveIncludingButchering = Mathf.Round(lifeDuration * averageMaxBirthByMalePerspectivePerDay * 100f) / 100f;

            maxBirthByFemalePerspectiveBeforeButchering = Mathf.Round(butcheringAgeDuration * averageMaxBirthByFemalePerspectivePerDay * 100f) / 100f;
            maxBirthByFemalePerspectiveIncludingButchering = Mathf.Round(lifeDuration * averageMaxBirthByFemalePerspectivePerDay * 100f) / 100f;
        }

        // Runs even when the statistics block was skipped, using whatever ratio and rate are
        // stored. Example: cap 10 with ratio 4 gives 8 females, and 8 * 0.167 = 1.336 rounds to
        // 1.34.
        testRatioByCap = GetTargetFemaleToMaleDistribution(testMaxCap);
        testBirthrateByCap = Mathf.Round(testRatioByCap.x * averageMaxBirthByFemalePerspectivePerDay * 100f) / 100f;

        if (feederFillConsumptionSO != null)
        {
            feederFillConsumption = new List<ResourceName>();

            foreach (var item in feederFillConsumptionSO)
            {
                feederFillConsumption.Add(item.resourceName);
            }
        }
        
        // System.Enum.Parse throws ArgumentException if SFXName has no member for the animal with
        // the _Random, _Death, _OnHit or _OnAttack suffix, so each defined animal needs all four.
        if (animalName != AnimalName.Undefined)
        {
            randomSound = (SFXName)System.Enum.Parse(typeof(SFXName), animalName.ToString() + "_Random");
            dyingSound = (SFXName)System.Enum.Parse(typeof(SFXName), animalName.ToString() + "_Death");
            onHitSound = (SFXName)System.Enum.Parse(typeof(SFXName), animalName.ToString() + "_OnHit");
            onAttackSound = (SFXName)System.Enum.Parse(typeof(SFXName), animalName.ToString() + "_OnAttack");
        }
    }
}
