/*
 * Makes an NPC join an uprising offensive by walking to the active ruler. The planner gets an edge
 * only when OppositionManager says this NPC should take part in the offence and a ruler exists.
 * The targets are the location targetables WorldManager returns around the ruler's cell, sorted
 * nearest first. Execution only reports success, so reaching the target is the whole effect.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class ACMoveToRuler : AIActivity
{
    public ACMoveToRuler(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments, "", 
        Debuffs.ActivityLaborCategory.None)
    {
        AddStateEffect("NPC_participateInUprising", true);
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.MoveToFight);
    } 

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        var activeNPC = AIAgent.AIAgentType as ActiveNPC;
        // The agent type is passed on as an ActiveNPC cast; that check decides participation.
        if (!OppositionManager.instance.ShouldParticipateInUprisingInOffence(activeNPC)) {
            return null;
        }
        if (ImportantPersonManager.instance.GetActiveImportantPerson(ImportantPersonType.Ruler) == null) {
            return null;
        }
        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, effects: this.stateEffects,
            parentNode: node, preconditions: this.statePreconditions, weight: weight);
    }

    protected override List<IAITargetable> TryGetValidTargets(
        Dictionary<ResourceName, int> targetProduction)
    {
        // The ruler is looked up again because it can change between planning and target
        // selection.
        var ruler = ImportantPersonManager.instance.GetActiveImportantPerson(ImportantPersonType.Ruler);
        if (ruler == null) {
            return null;
        }
        var posInGrid = ruler.GetPosInGrid();

        var validTargets = WorldManager.instance.GetLocationTargetablesAsEmpltyPlus(posInGrid);
        if (validTargets.Count == 0) {
            return null;
        }

        // With several cells near the ruler, the agent walks to the nearest one.
        return AIActivity.SortTargetsByDistance(validTargets, AIAgent.GetPosInGrid());
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        executedSuccessfuly = true;
        yield break;
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }
    

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }
    
}
