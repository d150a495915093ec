/*
 * Editor-made asset of tuning values for relationships: social interaction factors and cooldowns,
 * bossing around, initial relationship ranges, dating, arguing, marriage, player donations and
 * seizures, leaving, visiting the deceased, organization reputation curves, execution and high
 * council bonuses. Nearly all fields are plain inspector values, many limited by Range sliders.
 * The only logic is OnValidate, which rewrites the derived neutral and bad visit chances from
 * their base chances and badRelationshipChanceReduction each time Unity validates the asset in the
 * editor.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(fileName = "RelationshipData", menuName = "Data/RelationshipData")]
public class RelationshipData : ScriptableObject
{
    [Header("Social Interaction")]
    [Range(0, 1)]
    public float familyRelationshipFactor;
    [Range(0, 1)]
    public float personalRelationshipFactor;
    [Range(0, 1)]
    public float moodOfEachAgentFactor;
    /// <summary>
    /// Range runs from -1 to 0, unlike the other factors in this block, so it can only hold a
    /// non-positive value; default -0.25.
    /// </summary>
    [Range(-1, 0)]
    public float arguingFactor = -0.25f;
    [Range(0, 1)]
    public float datingFactor = 0.25f;
    [Range(0, 1)]
    public float mutalSpecialInterestFactor;
    [Range(0, 1)]
    public float INTStatFactor;
    public float baseInteractionChange = 0.05f;
    public float extremeInteractionMultiplier = 3f;
    /// <summary>
    /// Both argument cooldowns are in minutes and unsigned, so they cannot be set below zero.
    /// </summary>
    public uint anyPersonArgumentCooldownMinutes;
    public uint specificPersonArgumentCooldownMinutes;
    [Range(0, 1)]
    public float argumentBreakUpChance;
    [Range(0, 1)]
    public float maxArgumentChancePerHour;

    public int marriageProposalWealthThreshold;

    [Header("Bossing around")]
    public Vector2Int minMaxImportantPeopleBossAroundHours;
    public int bossAroundExecutionTimeMinutes;
    public uint bossingAroundPerformCooldownHours;
    public uint bossingAroundTargetCooldownHours;
    public int bossingAroundContextWalkToMaxDistance;
    public int bossingAroundExecutionStayWithinMaxDistance;
    public float bossingAroundBaseProbability;
    [Range(0f, 1f)]
    public float bossingAroundPersonalRelationshipProbabilityImpact;
    [Range(0f, 1f)]
    public float bossingAroundIntelligenceProbabilityImpact;
    [Range(0f, 1f)]
    public float bossingAroundOrganizationRelationshipProbabilityImpact;


    [Header("Initial Relationship")]
    public Vector2 initialMinMaxRelationshipEngaged = new Vector2(0.75f, 1f);
    public Vector2 initialMinMaxRelationshipFamily = new Vector2(0.1f, 0.75f);
    public Vector2 initialMinMaxRelationshipStrangers = new Vector2(0, 0.25f);

    public Vector2 initialMinMaxFamilyRelationship = new Vector2(0, 0);

    [Header("Special Interest")]
    public float specialInterestBaseChance = 0.4f;
    public float specialInterestProfessionChance = 0.1f;

    [Header("Vicinity")]
    public int npcRandomInderectInteractionDistance = 5;
    public uint indirectVicinityRelationshipInteractionCooldownMinutes = 120;
    public uint indirectVicinityPersonalInteractionCooldownMinutes = 60;
    public float indirectVicinityInteractionChancePerMinute = 0.2f;

    [Header("Table")]
    public uint indirectTableRelationshipInteractionCooldownMinutes = 40;
    public uint indirectTablePersonalInteractionCooldownMinutes = 20;
    public float indirectTableInteractionChancePerMinute = 0.2f;

    [Header("Dating")]
    public uint directRelationshipDateCooldownMinutes = 2880;
    public uint directPersonalDateCooldownMinutes = 1440;
    public uint directPersonalDateMarriedCooldownMultiplier = 4;
    /// <summary>
    /// With defaults, romance uses 0.5 while breakup uses the lower 0.25, leaving a gap between the
    /// two values.
    /// </summary>
    public float romanceRelationshipThreshold = 0.5f;
    public float romanceRelationshipBrakeupThreshold = 0.25f;

    [Header("Arguing")]
    [Range(0, 1)]
    public float moodArgumentThreshold = 0.5f;

    [Header("Marriage")]
    public float marriagePercentageCost = 0.1f;
    /// <summary>
    /// Unlike the other cooldowns, this one is in seconds: 86400 seconds is one day.
    /// </summary>
    public uint marriageRequestCooldownSeconds = 86400;

    public float failedNegotationRelationshipPenaltyMajor = 0.2f;
    public float failedNegotationRelationshipPenaltyMinor = 0.1f;
    public float successNegotationRelationshipBonus = 0.1f;
    public float impactOnOtherNobleFamilies = 0.25f;

    [Header("Fighting")]
    public uint directRelationshipFightCooldownMinutes = 2880;
    public uint directPersonalFightCooldownMinutes = 1440;


    [Header("Changes by player input")]
    public float relationshipDonationBonusPerBaseAmountGold = 0.001f;
    public float relationshipSeizureBonusPerBaseAmountGold = 0.001f;
    public float relationshipSeizureNobleMultiplier = 5;
    public float baseAmountForRelationshipChange = 100;

    [Header("Leaving")]
    [FormerlySerializedAs("nobleChanceToLeaveIfRelationshipBad")]
    public float familyLeftOrExpelledPenaltyNoble = 0.25f;
    public float familyLeftOrExpelledPenaltyPeasant = 0.05f;

    [Header("Visiting deceased")]
    [Range(0,1)]
    public float visitPartnerBaseChance = 0.5f;
    [Range(0, 1)]
    public float visitRomanceBaseChance = 0.25f;
    [Range(0, 1)]
    public float highEndAncestryParentOrChildBaseChance = 0.5f;
    [Range(0, 1)]
    public float lowEndAncestryCousinBaseChance = 0.15f;
    /// <summary>
    /// The derived fields from here through lowEndAncestryCousinBadChance are overwritten in
    /// OnValidate, so a value typed into one of them is replaced at the next validation.
    /// </summary>
    [MReadOnly]
    public float visitPartnerNeutralChance;
    [MReadOnly]
    public float visitPartnerBadChance;
    [MReadOnly]
    public float visitRomanceNeutralChance;
    [MReadOnly]
    public float visitRomanceBadChance;
    [MReadOnly]
    public float highEndAncestryParentOrChildNeutralChance;
    [MReadOnly]
    public float highEndAncestryParentOrChildBadChance;
    [MReadOnly]
    public float lowEndAncestryCousinNeutralChance;
    [MReadOnly]
    public float lowEndAncestryCousinBadChance;
    /// <summary>
    /// Range 0 to 1, default 0.9.
    /// </summary>
    [Range(0,1)]
    public float goodFriendRelationshipThreshold = 0.9f;
    [Range(0, 1)]
    public float visitGoodFriendBaseChance = 0.15f;
    /// <summary>
    /// OnValidate subtracts half of this from each base chance to get the neutral chance and all of
    /// it to get the bad chance.
    /// </summary>
    [Range(0, 1)]
    public float badRelationshipChanceReduction = 0.6f;

    [Header("Organization relationship changes")]
    public AnimationCurve organizationReputationImpactGraph;
    public AnimationCurve happinessToReputationImpactGraph;

    [Header("Execution")]
    public float executionReputationPenalty = 0.5f;

    [Header("High Council")]
    public float importantPersonRulerPersonalRelationshipPermanentBonus;
    public float importantPersonRulerOrganizationRelationshipPermanentBonus;
    public float importantPersonRulerPersonalRelationshipSinglePenalty;
    public float importantPersonRulerOrganizationRelationshipSinglePenalty;

    /// <summary>
    /// Runs in the editor when the asset is loaded or changed in the inspector. Results are not
    /// clamped: with defaults (reduction 0.6) partner gives 0.5 - 0.3 = 0.2 neutral and 0.5 - 0.6 =
    /// -0.1 bad, romance gives -0.05 and -0.35, and cousin gives -0.15 and -0.45.
    /// </summary>
    void OnValidate()
    {
        // The same pattern of half reduction for neutral and full reduction for bad repeats for
        // all four visitor kinds.
        visitPartnerNeutralChance = visitPartnerBaseChance - badRelationshipChanceReduction * 0.5f;
        visitPartnerBadChance = visitPartnerBaseChance - badRelationshipChanceReduction;

        visitRomanceNeutralChance = visitRomanceBaseChance - badRelationshipChanceReduction * 0.5f;
        visitRomanceBadChance = visitRomanceBaseChance - badRelationshipChanceReduction;

        highEndAncestryParentOrChildNeutralChance = highEndAncestryParentOrChildBaseChance - badRelationshipChanceReduction * 0.5f;
        highEndAncestryParentOrChildBadChance = highEndAncestryParentOrChildBaseChance - badRelationshipChanceReduction;

        lowEndAncestryCousinNeutralChance = lowEndAncestryCousinBaseChance - badRelationshipChanceReduction * 0.5f;
        lowEndAncestryCousinBadChance = lowEndAncestryCousinBaseChance - badRelationshipChanceReduction;
    }
}
