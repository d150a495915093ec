/*
 * A sleep variant for jailed NPCs. The planner edge exists only while the NPC is in jail and
 * CriminalityManager lists at least one prison bed. The targets are all prison beds, nearest
 * first.
 */
using System.Collections.Generic;

public class ACNPCSleepInPrisonBed : ACNPCSleep
{
    public ACNPCSleepInPrisonBed(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(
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
        var npc = (ActiveNPC) AIAgent.AIAgentType;
        if (!npc.IsInJail()) {
            return null;
        }

        if (CriminalityManager.instance.GetPrisonBeds().Count > 0) {
            return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, effects: this.stateEffects,
                parentNode: node, preconditions: this.statePreconditions, weight: weight);
        }

        return null;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        // The prison bed list is fetched again at target time; an empty list yields null.
        var targets = CriminalityManager.instance.GetPrisonBeds();
        if (targets.Count == 0) {
            return null;
        }

        // The beds are copied into a new IAITargetable list so they can be passed to the distance
        // sort.
        return AIActivity.SortTargetsByDistance(new List<IAITargetable>(targets), AIAgent.GetPosInGrid());
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }
}
