/*
 * A sleep variant using the NPC's own bed. The planner edge exists only when GetBed returns a bed,
 * and the sole target is that bed's structure. A weight of 5 is set.
 */
using System.Collections.Generic;
using UnityEngine;

public class ACNPCSleepInOwnBed : ACNPCSleep
{
    public ACNPCSleepInOwnBed(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(
        aiAgent, sfxData, bonusEquipment, "")
    {
        weight = 5;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC npc = (ActiveNPC) AIAgent.AIAgentType;
        if (npc.GetBed() == null) {
            return null;
        }

        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, effects: this.stateEffects,
            parentNode: node, preconditions: this.statePreconditions, weight: weight);
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }
    
    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        var npc = (ActiveNPC) AIAgent.AIAgentType;
        // HasBed is checked again at target time, because the bed can be lost after planning.
        if (!npc.HasBed()) {
            return null;
        }
        
        // A one-element list, so no distance sorting is needed.
        return new List<IAITargetable>{npc.GetBed().GetStructure()};
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }
}
