/*
 * Lets an AI agent harvest honeycomb from any structure with a BeeHiveBehavior. It uses no recipe:
 * the only planner result is an uncountable HoneyComb state effect, and the edge carries no
 * consumption or production. Planning and target search both keep hives that can be harvested and
 * are not reserved or planned by another agent. Execution dozes the hive first, waits the work
 * time, checks again and then harvests.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACCollectHoneyCone : AIActivity
{
    public override bool ActivityIsNotDifficultyScalable { get { return true; } }
    public ACCollectHoneyCone(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, int weight, float baseExecutionTime, NPCProfessionName professionName = NPCProfessionName.Undefined)
        : base(aiAgent, sfxData, bonusEquipments, "", Debuffs.ActivityLaborCategory.None)
    {
        // Marks honeycomb as an uncountable state effect, since no recipe transaction is set up
        // for this activity.
        AddUncountableResourceStateEffect(ResourceName.HoneyComb, true);

        this.weight = weight;
        this.requiredProfession = professionName;
        requiresProfession = requiredProfession != NPCProfessionName.Undefined;
        // Execution time is supplied per instance instead of coming from a recipe.
        this.baseExecutionTime = baseExecutionTime;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Collecting) + " " + LocalizationManager.GetDisplayName(ResourceName.HoneyComb);
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        Structure structure = targetable as Structure;

        // Any structure whose behaviour is a BeeHiveBehavior qualifies, whatever its asset name.
        return !(structure is null) && structure.GetStructureBehavior() is StructureBehavior.BeeHiveBehavior;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        List<IAITargetable> availableTargets = new List<IAITargetable>();
        // An empty target list simply leaves availableTargets empty and yields no edge.
        foreach (IAITargetable targetable in activityTargets)
        {
            // Harvestable and unreserved are both required; the same filter is repeated in
            // TryGetValidTargets.
            if (((targetable as Structure).GetStructureBehavior() as StructureBehavior.BeeHiveBehavior).CanBeHavervested() &&
                !targetable.IsOrHasPlannedReservers(AIAgent))
            {
                availableTargets.Add(targetable);
            }
        }
            
        if (availableTargets.Count == 0)
            return null;

        List<IAITargetable> sortedAvailableTargets = SortTargetsByDistance(availableTargets, AIAgent.GetPosInGrid());

        // Null consumption and production mean the planner sees only the state effect; the nearest
        // hive is attached to the edge.
        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight, sortedAvailableTargets[0]);
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        List<IAITargetable> availableTargets = new List<IAITargetable>();
        foreach (IAITargetable targetable in activityTargets)
        {
            if (((targetable as Structure).GetStructureBehavior() as StructureBehavior.BeeHiveBehavior).CanBeHavervested() &&
                !targetable.IsOrHasPlannedReservers(AIAgent))
            {
                availableTargets.Add(targetable);
            }
        }

        if (availableTargets.Count == 0)
            return null;

        return SortTargetsByDistance(availableTargets, AIAgent.GetPosInGrid());
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        StructureBehavior.BeeHiveBehavior beeHive= (activityExecutionTarget as Structure).GetStructureBehavior() as StructureBehavior.BeeHiveBehavior;

        if (!beeHive.CanBeHavervested())
        {
            executedSuccessfuly = false;
            yield break;
        }

        // The hive is dozed before the wait begins, so it is dozed even if the harvest later
        // fails.
        beeHive.TryDozeHive();

        float time = CalculateTargetTime(baseExecutionTime);

        yield return ExecuteForTime(time, true);

        // Checked again after the wait, because the hive may have been harvested by someone else
        // in the meantime.
        if (!beeHive.CanBeHavervested())
        {
            executedSuccessfuly = false;
            yield break;
        }

        if (!IsExecutionInterrupted())
        {
            executedSuccessfuly = true;
            // Harvest runs only after a full, uninterrupted wait on a hive that is still
            // harvestable.
            beeHive.Harvest();
        }
        else
        {
            executedSuccessfuly = false;
        }
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }
    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }
}
