/*
 * Abstract base for crime activities: it adds the NPC_commitCrime effect, accepts no targetable,
 * reserves no access points, reports no execution cost and ignores missing access points.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// AI activity type. AI NPC commits a crime.
/// </summary>
public abstract class ACCommitCrime : AIActivity
{
    protected ACCommitCrime(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments)
    : base(aiAgent, sfxData, bonusEquipments, "", Debuffs.ActivityLaborCategory.None)
    {
        AddStateEffect("NPC_commitCrime", true, true);
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }

    public override bool CareForNoAccessPointFound(IAITargetable target)
    {
        return false;
    }
}
