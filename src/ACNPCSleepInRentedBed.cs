/*
 * A sleep variant using an inn bed. Unlike the other variants, it always offers a planner edge.
 * With an inn bed the normal preconditions apply; without one the edge requires NPC_purchasedBed,
 * so the planner must reach that state first. The target is the inn bed's structure, or null if
 * none exists at target time.
 */
using System;
using System.Collections.Generic;

public class ACNPCSleepInRentedBed : ACNPCSleep
{
    /// <summary>
    /// This list is built once and used in place of statePreconditions, not added to them.
    /// </summary>
    List<Tuple<string, bool>> purchaseBedPrecondition;
    public ACNPCSleepInRentedBed(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : 
        base(aiAgent, sfxData, bonusEquipment, "")
    {
        weight = 10;
        purchaseBedPrecondition = new() { new Tuple<string, bool>("NPC_purchasedBed", true) };
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        var npc = (ActiveNPC) AIAgent.AIAgentType;
        if (npc.HasInnBed()) {
            return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, effects: this.stateEffects,
            parentNode: node, preconditions: this.statePreconditions, weight: weight);
        }
        
        // Without an inn bed, the edge asks for the purchased-bed state instead of the usual
        // preconditions.
        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, effects: this.stateEffects,
            parentNode: node, preconditions: this.purchaseBedPrecondition, weight: weight);
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        var npc = (ActiveNPC) AIAgent.AIAgentType;
        if (!npc.HasInnBed()) {
            return null;
        }
        var res = npc.GetInnBed();
        return new List<IAITargetable>{res.GetStructure()};
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }
}
