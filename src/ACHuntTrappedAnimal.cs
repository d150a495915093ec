/*
 * Lets an armed, healthy agent finish off an animal caught in a trap. Valid targets are structures
 * whose behavior is a TrapBehavior. Planning succeeds when any such trap, checked nearest first,
 * holds a trapped animal. Target selection then makes that trapped animal the agent's fighting
 * target and returns the agent's own tile, so the fight is driven by the fighting target rather
 * than by ExecuteActivitySteps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACHuntTrappedAnimal : AIActivity
{
    public ACHuntTrappedAnimal(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments)
    {
        AddStateEffect("NPC_huntAnimal", true);
        weight = 4;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Hunting);
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return targetable is Structure structure && structure.GetStructureBehavior() is StructureBehavior.TrapBehavior;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        // Any weapon is enough here, unlike the wild hunt, which needs a ranged weapon; health
        // below 99% blocks the plan.
        if (!AIAgent.AIAgentType.HasAnyWeaponEquipped() || AIAgent.GetCurrentHealthPercentage() < 0.99f)
        {
            return null;
        }

        List<IAITargetable> sortedTargets = SortTargetsByDistance(activityTargets, AIAgent.GetPosInGrid());
        foreach (IAITargetable target in sortedTargets) 
        {
            if (((Structure)target).GetStructureBehavior() is StructureBehavior.TrapBehavior structureBehavior) 
            {
                if (structureBehavior.HasTrappedAnimal()) 
                {
                    return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight);
                }
            }
        }
        
        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if (!AIAgent.AIAgentType.HasAnyWeaponEquipped() || AIAgent.GetCurrentHealthPercentage() < 0.99f) 
        {
            return null;
        }

        List<IAITargetable> sortedTargets = SortTargetsByDistance(activityTargets, AIAgent.GetPosInGrid());
        Vector3Int pos = AIAgent.GetPosInGrid();
        
        foreach (IAITargetable target in sortedTargets) 
        {
            if (((Structure)target).GetStructureBehavior() is StructureBehavior.TrapBehavior structureBehavior) 
            {
                if (structureBehavior.HasTrappedAnimal()) 
                {
                    // Setting the fighting target is a side effect of target selection, applied to
                    // the nearest trap that holds an animal.
                    AIAgent.SetFightingTarget(structureBehavior.GetTrappedAnimal().AIAgent, true);

                    // The returned target is the agent's current tile, not the trap itself.
                    List<IAITargetable> targets = new List<IAITargetable>
                    {
                        WorldManager.instance.mapData[pos.x, pos.y].locationTargetable
                    };
                    return targets;
                }
            }
        }

        return null;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        // Nothing remains to do here because the fighting target was already set during target
        // selection.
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
