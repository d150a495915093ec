/*
 * Abstract base for gathering toward an uprising. It adds the NPC_gatherForUprising effect at
 * weight 5 and reports the revolution gerund. It is neither difficulty-scaled nor penalisable,
 * accepts no targetables, reserves no access points and costs nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using Unity.Mathematics;

public abstract class ACGatherForUprising : AIActivity
{
    /// <summary>
    /// The subclass passes this by ref to ACWalkToRandomPosition, so its value carries over between
    /// target searches.
    /// </summary>
    protected Vector3Int lastPos;

    public override bool ActivityIsNotDifficultyScalable { get { return true; } }
    public override bool ActivityIsPenalisable { get { return false; } }

    public ACGatherForUprising(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments, "", Debuffs.ActivityLaborCategory.None) {
        AddStateEffect("NPC_gatherForUprising", true, true);
        this.weight = 5;
    }

    public override string GetActivityGerund() {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.PartakingInRevolution);
    }

    protected override bool ValidateTargetable(IAITargetable targetable) {
        return false;
    }

    public override bool IsReservingAccessPoints(IAITargetable target) {
        return false;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target) {
        return null;
    }
}
