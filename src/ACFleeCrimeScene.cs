/*
 * Abstract base for activities that flee a crime scene. It adds the NPC_fleeCrimeScene state
 * effect and has no execution cost. It reserves no access points and does not care when no access
 * point is found.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class ACFleeCrimeScene : AIActivity
{
    protected ACFleeCrimeScene(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments, "", Debuffs.ActivityLaborCategory.None) {
        AddStateEffect("NPC_fleeCrimeScene", true, true);
    }

    public override bool IsReservingAccessPoints(IAITargetable target) {
        return false;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target) {
        return null;
    }

    public override bool CareForNoAccessPointFound(IAITargetable target) {
        return false;
    }
}
