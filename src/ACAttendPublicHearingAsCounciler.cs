/*
 * Seats an NPC that PublicHearingManager says uses a councilor chair, preferring councilor chairs
 * and falling back to general attender chairs.
 */
using System.Collections.Generic;

public class ACAttendPublicHearingAsCounciler : ACAttendPublicHearing
{
    public ACAttendPublicHearingAsCounciler(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments)
    {
        weight = 5;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC ownerNPC = (ActiveNPC)this.AIAgent.AIAgentType;

        // NPCs that do not use a councilor chair never plan this activity.
        if (!PublicHearingManager.instance.UsesCouncilerChair(ownerNPC))
        {
            return null;
        }

        // The edge is offered when either kind of chair is available; TryGetValidTargets applies
        // the same preference order.
        if (PublicHearingManager.instance.GetCouncilerChairsForPublicHearingAttenders().Count > 0)
        {
            return new GOAPPlanner.GOAPEdge(this, this.AIAgent, null, null, stateEffects, statePreconditions, node, weight, null, null);
        }
        else if (PublicHearingManager.instance.GetChairsForPublicHearingAttenders().Count > 0)
        {
            return new GOAPPlanner.GOAPEdge(this, this.AIAgent, null, null, stateEffects, statePreconditions, node, weight, null, null);
        }
        else
        {
            return null;
        }
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        List<IAITargetable> validTargets = PublicHearingManager.instance.GetCouncilerChairsForPublicHearingAttenders();
        if (validTargets.Count > 0)
        {
            return validTargets;
        }
        else
        {
            validTargets = PublicHearingManager.instance.GetChairsForPublicHearingAttenders();
            // Returns null rather than an empty list when no chair of either kind exists.
            return validTargets.Count > 0 ? validTargets : null;
        }
    }
}
