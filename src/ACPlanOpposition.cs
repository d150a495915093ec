/*
 * A sitting activity that produces the NPC_planOpposition effect. A jailed NPC can plan it only
 * with an assigned jail bench, and any other NPC needs at least one chair target. Primary chairs
 * are listed before secondary ones.
 */
using System.Collections.Generic;
using UnityEngine;
public class ACPlanOpposition : SitOnFurnitureActivity
{
    public ACPlanOpposition(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments)
    {
        AddStateEffect("NPC_planOpposition", false, true);
    }
    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC npc = AIAgent.AIAgentType as ActiveNPC;
        // For a jailed NPC only the bench matters, and activityTargets is not checked.
        if (npc.IsInJail())
        {
            if(npc.GetAssignedJailBench() == null)
            {
                return null;
            }
        } else
        {
            if(activityTargets.Count == 0)
            {
                return null;
            }
        }
        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight);
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        List<IAITargetable> primaryChairs, secondaryChairs;
        GetPrimaryAndSecondaryChairsToSitOn(AIAgent.AIAgentType as ActiveNPC, new List<IAITargetable>(activityTargets), out primaryChairs, out secondaryChairs);

        List<IAITargetable> validTargets = new List<IAITargetable>();

        // Primary chairs are added first, so they come ahead of secondary ones in the list.
        validTargets.AddRange(primaryChairs);
        validTargets.AddRange(secondaryChairs);
        // Returns null rather than an empty list when no chair qualifies.
        if(validTargets.Count == 0)
        {
            return null;
        }

        return validTargets;
    }

}
