/*
 * Runs an NPC's childbirth, and the planner gets an edge only while the NPC is pregnant. The
 * target list puts beds nearest first, with the NPC's own tile last as a fallback. On a bed the
 * NPC occupies it; on bare ground it lies on its side without shadows. A timed wait follows, and
 * if it completes the pregnancy is cleared and a child is spawned with the recorded father.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACNPCGiveBirth : AIActivity
{
    public override bool ActivityIsNotDifficultyScalable => true;
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    public ACNPCGiveBirth(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "", Debuffs.ActivityLaborCategory.None)
    {
        AddStateEffect("NPC_GiveBirth", true);
        weight = 2;
        requiresProfession = false;
        baseExecutionTime = 120;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.GivingBirth);
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        bool isSuitableTarget = false;

        Structure structure = targetable as Structure;
        if (structure != null)
        {
            // Accepts eight bed types: single and double beds of the straw, wooden, noble and
            // expensive kinds.
            if (structure.GetStructureAsset().structureName == StructureName.StrawBed
                || structure.GetStructureAsset().structureName == StructureName.StrawDoubleBed
                || structure.GetStructureAsset().structureName == StructureName.WoodenBed
                || structure.GetStructureAsset().structureName == StructureName.WoodenDoubleBed
                || structure.GetStructureAsset().structureName == StructureName.NobleBed
                || structure.GetStructureAsset().structureName == StructureName.NobleDoubleBed
                || structure.GetStructureAsset().structureName == StructureName.ExpensiveBed
                || structure.GetStructureAsset().structureName == StructureName.ExpensiveDoubleBed
                )
                isSuitableTarget = true;
        }

        return isSuitableTarget;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC aiAgent = AIAgent.AIAgentType as ActiveNPC;

        // Only a pregnant NPC gets an edge; returning null keeps the activity out of the plan.
        if (aiAgent.isPregnant)
            return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight);

        return null;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if (activityTargets.Count == 0)
        { // Just give birth on spot
            List<IAITargetable> valids = new List<IAITargetable>();
            valids.Add(WorldManager.instance.mapData[AIAgent.posInGrid.x, AIAgent.posInGrid.y].locationTargetable);
            return valids;
        }

        // With beds present, they are sorted by distance. For example, beds 3 and 8 cells away
        // come first and second, and the current tile is appended third.
        List<IAITargetable> sortedActivityTargets = AIActivity.SortTargetsByDistance(activityTargets, AIAgent.posInGrid);
        sortedActivityTargets.Add(WorldManager.instance.mapData[AIAgent.posInGrid.x, AIAgent.posInGrid.y].locationTargetable); // If no structure is accessible, just give birth anywhere
        return sortedActivityTargets;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        Structure structure = activityExecutionTarget as Structure;
        ActiveNPC npc = (ActiveNPC)AIAgent.AIAgentType;

        // A bed is occupied as usual. The ground-tile case instead faces down and tilts the sprite
        // by -45 degrees.
        if (structure != null)
            AIAgent.OccupyTargetable(activityExecutionTarget);
        else
        {
            npc.SetFacingDirection(Utils.FacingDirection.R0_Down);
            npc.RotateVisuals(Quaternion.Euler(0, 0, -45));
            npc.ToggleShadows(false);
        }

        // Act
        if (targetTime == -1)
            targetTime = CalculateTargetTime(baseExecutionTime);
        // targetTime is computed only while it is -1, so an interrupted birth keeps its earlier
        // target time for the next attempt. Success sets it back to -1.
        yield return ExecuteForTime(targetTime);

        // Execute
        if (!executionInterrupted)
        {
            executedSuccessfuly = true;
            ResetTimePassed();
            targetTime = -1;
            // Clearing isPregnant also stops TryCalculateContext from offering another birth edge.
            npc.isPregnant = false;
            npc.hoursTillBirth = 0;
            NPCManager.instance.SpawnChildForParents(npc, npc.nextChildFather);
        }

        if (structure == null)
        {
            // The ground pose is undone whether or not the wait was interrupted.
            npc.SetFacingDirection(Utils.FacingDirection.R0_Down);
            npc.RotateVisuals(Quaternion.Euler(0, 0, 0));
            npc.ToggleShadows(true);
        }
    }
    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        // Only the ground-tile fallback reserves access points; bed targets do not.
        if (target as LocationTargetable != null)
            return true;
        return false;
    }
}
