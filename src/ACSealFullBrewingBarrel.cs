/*
 * Seals a brewing barrel that is full of one configured content. Each instance is bound to one
 * content and one structure type. ValidateTargetable admits structures of that type with
 * brewing-station behavior. Planning and target lookup both keep only stations that can be sealed,
 * hold that content and pass the reservation check. Execution waits out the sealing time before
 * calling Seal.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//Activity for sealing a brewing barrel
public class ACSealFullBrewingBarrel : AIActivity
{
    /// <summary>
    /// The content this instance handles. It also names the state effect, so each content gets its
    /// own NPC_finishBrewing effect.
    /// </summary>
    private ResourceName brewingBarrelContent;
    private StructureName structureName;

    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    public ACSealFullBrewingBarrel(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, ResourceName brewingBarrelContent, StructureName structureName, NPCProfessionName requiredProfession, int weight) : base(aiAgent, sfxData, bonusEquipment, brewingBarrelContent.ToString(), Debuffs.ActivityLaborCategory.None)
    {
        AddStateEffect("NPC_finishBrewing" + brewingBarrelContent.ToString(), true);
        this.weight = weight;
        this.requiredProfession = requiredProfession;
        // A profession is required only when a value other than Undefined is passed.
        this.requiresProfession = requiredProfession != NPCProfessionName.Undefined;
        baseExecutionTime = 1800f;

        this.brewingBarrelContent = brewingBarrelContent;

        this.structureName = structureName;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        bool isValid = false;
        if (targetable is Structure structure && structure.GetStructureAsset().structureName == structureName)
        {
            if (structure.GetStructureBehavior() is StructureBehavior.BrewingStationBehavior)
            {
                isValid = true;
            }
        }
        return isValid;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        if (activityTargets.Count == 0)
        {
            return null;
        }

        List<IAITargetable> validTargets = new List<IAITargetable>();

        for (int i = 0; i < activityTargets.Count; i++)
        {
            // The cast assumes that every activity target is a Structure with brewing-station
            // behavior, as ValidateTargetable admits.
            StructureBehavior.BrewingStationBehavior brewingStation = (activityTargets[i] as Structure).GetStructureBehavior() as StructureBehavior.BrewingStationBehavior;
            if (brewingStation.CanBeSealed() && brewingStation.IsFilledWithContent(brewingBarrelContent))
            {
                if (!activityTargets[i].IsOrHasPlannedReservers(AIAgent))
                {
                    validTargets.Add(activityTargets[i]);
                }
            }
        }

        if (validTargets.Count == 0)
        {
            return null;
        }

        // Only the closest candidate goes on the edge.
        List<IAITargetable> finalTargets = SortTargetsByDistance(validTargets, AIAgent.GetPosInGrid());

        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight, finalTargets[0], null, null);
    }

    /// <summary>
    /// Applies the same filter as TryCalculateContext but returns every candidate sorted by
    /// distance, not just the first.
    /// </summary>
    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if (activityTargets.Count == 0)
        {
            return null;
        }

        List<IAITargetable> validTargets = new List<IAITargetable>();


        for (int i = 0; i < activityTargets.Count; i++)
        {
            StructureBehavior.BrewingStationBehavior brewingStation = (activityTargets[i] as Structure).GetStructureBehavior() as StructureBehavior.BrewingStationBehavior;
            if (brewingStation.CanBeSealed() && brewingStation.IsFilledWithContent(brewingBarrelContent))
            {
                if (!activityTargets[i].IsOrHasPlannedReservers(AIAgent))
                {
                    validTargets.Add(activityTargets[i]);
                }
            }

        }

        if (validTargets.Count == 0)
        {
            return null;
        }

        //Sort by position
        return SortTargetsByDistance(validTargets, AIAgent.posInGrid);
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        Structure targetStructure = activityExecutionTarget as Structure;
        StructureBehavior.BrewingStationBehavior brewingStation = targetStructure.GetStructureBehavior() as StructureBehavior.BrewingStationBehavior;
        // The barrel is checked before the wait so that no time is spent on one that is already
        // sealed or holds other content.
        if (!brewingStation.CanBeSealed() || !brewingStation.IsFilledWithContent(brewingBarrelContent))
        {
            executedSuccessfuly = false;
            yield break;
        }
        float targetTime = CalculateTargetTime(baseExecutionTime);

        yield return ExecuteForTime(targetTime, false);

        // Checked again after the wait, because the barrel's content or sealable state may have
        // changed while the NPC worked.
        if (!brewingStation.CanBeSealed() || !brewingStation.IsFilledWithContent(brewingBarrelContent))
        {
            executedSuccessfuly = false;
            yield break;
        }


        if (executionInterrupted == false)
        {
            // Success follows Seal's own result instead of being assumed.
            executedSuccessfuly = brewingStation.Seal();
        }
    }

    /// <summary>
    /// Unlike the repair, rest and scare activities, this one reserves access points at its target.
    /// </summary>
    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }
}
