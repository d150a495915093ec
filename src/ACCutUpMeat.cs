/*
 * Cuts up the carcass lying on a butcher's table. For planning, the activity shows a fixed
 * transaction of one Meat with no consumption, offered at the first table that holds a carcass and
 * has no planned reservers. At execution the real output comes from the animal manager's butchery
 * table for that carcass kind, scaled down for kids. The carcass is then removed and the current
 * goal's butchery zone is told which animal was cut up.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACCutUpMeat : AIActivity
{
    public ACCutUpMeat(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "", Debuffs.ActivityLaborCategory.None)
    {
        AddProduceStateEffect(ResourceName.Meat);
        // The planner sees only this placeholder yield of one Meat; ExecuteActivitySteps produces
        // the butchery table's resources instead.
        transaction = new ActivityTransaction(new List<ResourceCostTuple>(), new List<ResourceCostTuple>() { new ResourceCostTuple(ResourceName.Meat, 1) });
        ProcessTransaction(transaction);
        weight = 2;
        requiredProfession = NPCProfessionName.Butchering;
        requiresProfession = true;

        this.baseExecutionTime = 28800f;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        Structure structure = targetable as Structure;
        if (structure != null && structure.GetStructureAsset().structureName == StructureName.ButchersTable)
        {
            return true;
        }

        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        if (activityTargets.Count == 0)
            return null;

        for (int i = 0; i < activityTargets.Count; i++)
        {
            Structure structure = activityTargets[i] as Structure;
            // The first table in activityTargets order that has a carcass and for which
            // IsOrHasPlannedReservers(AIAgent) is false becomes the edge target.
            if ((structure.GetStructureBehavior() as StructureBehavior.ButchersTableBehavior).HasCarcass() && !structure.IsOrHasPlannedReservers(AIAgent))
            {
                return new GOAPPlanner.GOAPEdge(this, AIAgent, transaction.consumption, transaction.production, stateEffects, statePreconditions, node, weight, structure, null, null, null);
            }
        }

        return null;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if (activityTargets.Count == 0)
            return null;

        // Unlike planning, target selection ignores reservations and keeps every table with a
        // carcass, nearest first.
        var targetsWithCarcass = new List<IAITargetable>();
        for (int i = 0; i < activityTargets.Count; i++)
        {
            Structure structure = activityTargets[i] as Structure;
            if ((structure.GetStructureBehavior() as StructureBehavior.ButchersTableBehavior).HasCarcass())
            {
                targetsWithCarcass.Add(activityTargets[i]);
            }
        }

        return SortTargetsByDistance(targetsWithCarcass, AIAgent.posInGrid, 0f);
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        StructureBehavior.ButchersTableBehavior butchersTable = (activityExecutionTarget as Structure).GetStructureBehavior() as StructureBehavior.ButchersTableBehavior;
        ActiveNPC npc = (ActiveNPC)this.AIAgent.AIAgentType;
        if (!butchersTable.HasCarcass())
        {
            this.executedSuccessfuly = false;
            yield break;
        }
        else
        {
            var animalType = butchersTable.GetCarcass();
            // The time in minutes is the animal's ratio times the extra minutes per ALU, plus the
            // base minutes. A ratio of 2 with 10 extra and 30 base gives 50 minutes, which is 3000
            // seconds before CalculateTargetTime.
            float time = AnimalManager.instance.GetStandardAnimalUnitRatio(animalType) * AnimalManager.instance.standardAnimalUnit.extraProcessingTimePerALUMinutes + AnimalManager.instance.standardAnimalUnit.baseProcessingTimeMinutes;
            time = CalculateTargetTime(time * 60);
            yield return ExecuteForTime(time);

            if (!executionInterrupted)
            {
                // Kind and age are read after the wait, from whatever carcass the table holds now.
                var name = butchersTable.GetCarcass();
                var age = butchersTable.GetCarcassAge();
                var production = AnimalManager.instance.GetResourceProductionFromButchery(name);
                List<ResourceCostTuple> finalProduction = new List<ResourceCostTuple>();
                float percentage = 1f;
                if (age == AnimalAgeGroup.Kid)
                {
                    percentage = AnimalManager.instance.animalData.childButcheryProductionPercentage;
                }
                foreach (var product in production)
                {
                    // Each amount is rounded up, so 5 at a percentage of 0.5 gives 2.5, which
                    // becomes 3; entries that come to zero are dropped.
                    int amount = Mathf.CeilToInt(product.second * percentage);
                    if (amount > 0)
                    {
                        finalProduction.Add(new ResourceCostTuple(product.first, amount));
                    }
                }
                // Success follows ProcessProduction, but the carcass is removed either way.
                this.executedSuccessfuly = AIAgent.ProcessProduction(finalProduction, activityExecutionTarget);
                butchersTable.RemoveCarcass();
                // The zone comes from the agent's current goal, and only a zone with butchery
                // behavior is told.
                var zone = this.AIAgent.currentGoal.GetZone();
                if (zone != null)
                {
                    ZoneBehaviors.ButcheryBehavior butcheryZone = zone.GetZoneBehaviour() as ZoneBehaviors.ButcheryBehavior;
                    if (butcheryZone != null)
                    {
                        butcheryZone.OnAnimalCutUp(name);
                    }
                }
            }
        }

    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }


}
