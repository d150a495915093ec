/*
 * Has an NPC set up a barrel on a brewing station of one structure type, satisfying that station's
 * prepared goal. Stations qualify when they hold no barrel and IsOrHasPlannedReservers does not
 * flag them for this agent. Planning attaches the nearest qualifying station to its edge, and
 * target selection returns all of them sorted by distance. Execution waits out the scaled base
 * time and confirms the station still lacks a barrel. It then processes the transaction's
 * production and creates the barrel only when that succeeds.
 */
using System.Collections;
using System.Collections.Generic;

using StructureBehavior;
using static GOAPPlanner;

public class ACPrepareBrewingBarrel : AIActivity
{
    private StructureName structureName;

    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    public ACPrepareBrewingBarrel(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, ProductionRecipe recipe, NPCProfessionName professionName, StructureName structureName, int weight, ResourceName uncountableResourceCost = ResourceName.Undefined) : base(aiAgent, sfxData, bonusEquipments, structureName.ToString())
    {
        this.structureName = structureName;
        ProcessRecipe(recipe);
        AddStateEffect("NPC_preparedBrewingStation" + this.structureName.ToString(), true, true);
        this.weight = weight;
        this.requiredProfession = professionName;
        // An Undefined profession means the activity requires none.
        requiresProfession = requiredProfession != NPCProfessionName.Undefined;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        // Both the asset's structure name and a BrewingStationBehavior are required; other
        // stations are never targeted.
        if (targetable is Structure s && s.GetStructureAsset().structureName == structureName && s.GetStructureBehavior() is BrewingStationBehavior)
        {
            return true;
        }

        return false;
    }
    protected override GOAPEdge TryCalculateContext(GOAPNode node)
    {
        List<IAITargetable> targets = this.activityTargets;

        if (targets.Count == 0)
        {
            return null;
        }

        List<IAITargetable> candidates = new List<IAITargetable>();

        foreach (var target in targets)
        {
            // A station that already holds a barrel cannot be prepared again.
            if (!((target as Structure).GetStructureBehavior() as BrewingStationBehavior).HasBarrel() && !target.IsOrHasPlannedReservers(AIAgent))
            {
                candidates.Add(target);
            }
        }

        if (candidates.Count == 0)
        {
            return null;
        }

        var sortedCandidates = AIActivity.SortTargetsByDistance(candidates, AIAgent.GetPosInGrid());
        // The nearest free station goes into the edge together with the transaction's consumption
        // and production.
        return new GOAPPlanner.GOAPEdge(this, sortedCandidates[0], transaction.consumption, transaction.production, stateEffects, statePreconditions, node, weight, null, null, null);

    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        List<IAITargetable> targets = this.activityTargets;

        if (targets.Count == 0)
        {
            return null;
        }

        List<IAITargetable> candidates = new List<IAITargetable>();

        foreach (var target in targets)
        {
            if (!((target as Structure).GetStructureBehavior() as BrewingStationBehavior).HasBarrel() && !target.IsOrHasPlannedReservers(AIAgent))
            {
                candidates.Add(target);
            }
        }

        if (candidates.Count == 0)
        {
            return null;
        }

        return AIActivity.SortTargetsByDistance(candidates, AIAgent.posInGrid);
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        Structure target = activityExecutionTarget as Structure;
        StructureBehavior.BrewingStationBehavior brewingStation = target.GetStructureBehavior() as StructureBehavior.BrewingStationBehavior;
        ActiveNPC actor = (ActiveNPC)AIAgent.AIAgentType;
        // This brewing structure may have been different from calculated
        if (brewingStation.HasBarrel())
        {
            executedSuccessfuly = false;
            yield break;
        }
        // Apply time 
        float targetTime = CalculateTargetTime(baseExecutionTime);
        yield return ExecuteForTime(targetTime);
        // Refresh the check to see if the descendant options have been met
        if (brewingStation.HasBarrel())
        {
            executedSuccessfuly = false;
            yield break;
        }

        // Production is processed only for an uninterrupted run; an interruption marks failure.
        if (!IsExecutionInterrupted())
        {
            if (transaction != null)
            {
                // Success depends on the agent producing the transaction's output at this station,
                // and CreateBarrel runs only when that succeeds.
                executedSuccessfuly = AIAgent.ProcessProduction(transaction.production, activityExecutionTarget as Structure);
            }
            else
            {
                // Without a transaction there is nothing to produce, so the run counts as
                // successful and the barrel is still created.
                executedSuccessfuly = true;
            }
            if (executedSuccessfuly)
                brewingStation.CreateBarrel();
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
        // A null transaction means no execution cost is reported.
        if (transaction == null)
            return null;
        return transaction.consumption;
    }
}
