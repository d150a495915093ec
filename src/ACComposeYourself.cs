/*
 * Ends a theft once the NPC's criminal act is in the returning state. The edge needs no resources
 * or target object, its only target is the location tile under the agent, and execution marks the
 * act finished and reports success without waiting.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class ACComposeYourself : ACFleeCrimeScene
{
    public ACComposeYourself(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments)
    {
    }

    /// <summary>
    /// Rejects every targetable object, so only the location from TryGetValidTargets is offered.
    /// </summary>
    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }


    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC activeAgentType = AIAgent.AIAgentType as ActiveNPC;
        CriminalActDefinition criminalAct = activeAgentType.GetCriminalAct();
        // Only theft acts reach this step; a vandalism act gets no edge here.
        if (criminalAct == null || activeAgentType.GetCriminalActState() != ActiveNPC.CriminalActState.Returning || criminalAct.criminalActName != CriminalActName.Theft)
        {
            return null;
        }

        return new GOAPPlanner.GOAPEdge(
            this,
            AIAgent,
            null,
            null,
            stateEffects,
            statePreconditions,
            node,
            weight,
            null,
            null,
            null,
            null,
            null);
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        Vector3Int curr = AIAgent.GetPosInGrid();
        List<IAITargetable> targets = new List<IAITargetable>();
        // The tile under the agent, so no walking is needed before finishing.
        targets.Add(WorldManager.instance.mapData[curr.x, curr.y].locationTargetable);

        return targets;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        executedSuccessfuly = true;
        (AIAgent.AIAgentType as ActiveNPC).SetCriminalActStateFinished();
        yield break;
    }
}
