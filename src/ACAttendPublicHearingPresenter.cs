/*
 * Seats an NPC that has or had an encounter for the public hearing on a general attender chair,
 * with weight 10 replacing the base class's 5.
 */
using System.Collections.Generic;

public class ACAttendPublicHearingPresenter : ACAttendPublicHearing
{
    public ACAttendPublicHearingPresenter(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments)
    {
        weight = 10;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC ownerNPC = (ActiveNPC)this.AIAgent.AIAgentType;

        // Only NPCs with a current or past hearing encounter plan this.
        if (!PublicHearingManager.instance.HaveOrHadEncounterForPublicHearing(ownerNPC))
        {
            return null;
        }

        if (PublicHearingManager.instance.GetChairsForPublicHearingAttenders().Count > 0)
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
        // Returns null rather than an empty list when no chair is available.
        List<IAITargetable> validTargets = PublicHearingManager.instance.GetChairsForPublicHearingAttenders();

        if (validTargets.Count > 0)
        {
            return validTargets;
        }
        else
        {
            return null;
        }
    }
}
