using UnityEngine;

[CreateAssetMenu( fileName = "OppositionData", menuName = "Data/Opposition Data" )]
public class OppositionData : ScriptableObject
{
    [Header( "Join conditions" )]
    [Range( 0f, 1f )] public float joinOppositionHappinessThresholdPeasant;
    [Range( 0f, 1f )] public float joinOppositionHappinessThresholdNoble;
    [Range( -1f, 1f )] public float joinOppositionRulerRelationshipThreshold;

    [Range( 0f, 1f )] public float oppositionInclinedBaseProbabilityRate;
    [MReadOnly]
    public float maxOppositionInclinedOnHourProbability;
    [MReadOnly]
    public float maxOppositionAverageHoursToGetInclined;
    public float averageHoursToGetInclinedOnThreshold;
    public Duration reevaluateOppositionInclinedCooldown;

    [Header("Dismantling")]
    [Range( 0f, 1f )] public float cullChanceByAssasionation;

    [Header( "Opposition thresholds" )]
    /// <summary>Maximum population to switch from propaganda to resistance.</summary>
    public int oppositionMaxPopulationForStageResistance;
    /// <summary>Maximum population to switch from resistance to coup.</summary>
    public int oppositionMaxPopulationForStageCoup;
    /// <summary>Percentage of support at opposition ACTIVE - rising.</summary>
    [Range( 0f, 1f )] public float oppositionActivePercentageThreshold;
    /// <summary>Percentage of support at opposition DANGEROUS - brewing.</summary>
    [Range( 0f, 1f )] public float oppositionDangerousPercentageThreshold;
    /// <summary>Percentage of support at opposition RUMORED - growing.</summary>
    [Range( 0f, 1f )] public float oppositionRumoredPercentageThreshold;
    /// <summary>Daily chance to plan a change to it's future visual goal (so mine to coup, organize resistance to mine, etc...).</summary>
    [Range( 0f, 1f )] public float planFutureVisualGoalDailyChance;

    [Header( "Opposition resolution" )]
    /// <summary>Hour in a day on which uprising should prepare..</summary>
    public uint uprisingPrepareHour;
    /// <summary>Hour in a day on which uprising should start.</summary>
    public uint uprisingStartHour;
    /// <summary>Minimum percentage of opposed villagers that will do the uprising/revolution.</summary>
    [Range( 0f, 1f )] public float proceedWithRevolutionThreshold;
    /// <summary>Chances that a villager will leave the opoosition on failure of uprising.</summary>
    [Range( 0f, 1f )] public float leaveOppositionOnUprisingFailureChance;
    /// <summary>Minimum percentage of opposed guards on day of coup.</summary>
    [Range( 0f, 1f )] public float proceedWithCoupThreshold;
    /// <summary>Percentage of guardsmen from the ruler until make a depose.</summary>
    [Range( 0, 1f )] public float activeOppositionDeathPercentageSurrenderThreshold;

    private void OnValidate()
    {

        // The nested duration is validated first so that its derived values stay current.
        reevaluateOppositionInclinedCooldown.OnValidate();

        // Calculate max On Hour Probability:
        maxOppositionInclinedOnHourProbability = 1f / averageHoursToGetInclinedOnThreshold / oppositionInclinedBaseProbabilityRate;

        // Calculate max average days:
        maxOppositionAverageHoursToGetInclined = 1f / maxOppositionInclinedOnHourProbability;
    }
}
