/*
 * Plans the criminal's own side of being walked to execution. The planner gets an edge that sets
 * "NPC_relocatedCriminalToExecution" once "NPC_criminalPickedUpForExecution" holds. This only
 * happens for a jailed criminal who is scheduled for execution today, while a best public stage
 * exists and at least one display near it passes
 * ACRelocateCriminalToExecution.IsValidExecutingDisplay.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Gets the relocated prisoner/criminal to the execution point.
/// </summary>
public class ACGetRelocatedCriminalToExecution : ACGetRelocatedNPC
{
    public ACGetRelocatedCriminalToExecution(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments)
        : base(aiAgent, sfxData, bonusEquipments)
    {
        AddStateEffect("NPC_relocatedCriminalToExecution", true, true);

        AddStatePrecondition("NPC_criminalPickedUpForExecution", true);

        weight = 4;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC criminal = AIAgent.AIAgentType as ActiveNPC;
        if (!criminal.IsInJail() || !CriminalityManager.instance.IsScheduledForExecutionToday(criminal))
        {
            return null;
        }

        Structure bestStage = CriminalityManager.instance.bestPublicStage;
        if (bestStage == null)
        {
            return null;
        }

        List<Structure> allowedNearbyDisplaysOfStagePos = CriminalityManager.instance.GetAllowedNearbyDisplaysOfStagePos(bestStage.GetPosInGrid());
        // Only whether some display passes matters here, so the loop stops at the first one and
        // does not keep which display it was.
        bool validExecutingDisplay = false;
        foreach (Structure display in allowedNearbyDisplaysOfStagePos)
        {
            if (ACRelocateCriminalToExecution.IsValidExecutingDisplay(display, AIAgent, criminal))
            {
                validExecutingDisplay = true;
                break;
            }
        }
        if (validExecutingDisplay)
        {
            return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight);
        }
        else
        {
            // Reached only when a stage exists but no display near it passes the check, and that
            // includes an empty display list.
            CriminalityManager.instance.OnInsufficientExecutionDisplays();
        }

        return null;
    }
}
