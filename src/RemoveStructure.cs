/*
 * Shares planning and execution for agents taking down buildable objects marked for removal; three
 * variants differ in where their candidates come from. GetContextForRemoval binds the nearest
 * eligible object as an edge target. TryGetValidTargets later confirms that bound target is still
 * eligible. ExecuteActivitySteps waits out the deconstruction, rechecks, pays salvaged resources
 * through a transaction and removes the object. Trees tie in with ACRemoveTree through
 * NPC_removedTreeForRemoval, and a tree passes the final checks only once it can neither be cut
 * nor removed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// NPC goes to a removing structure, removes it and gets resources spent on it
public abstract class RemoveStructure : AIActivity
{
    /// <summary>
    /// State the planner must reach before a tree structure is taken down; it matches an effect of
    /// ACRemoveTree, so a tree target pulls that activity into the plan first.
    /// </summary>
    public Tuple<string, bool> removeTreePrecondition;

    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;


	public RemoveStructure(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, string nameSuffix) : base(aiAgent, sfxData, bonusEquipment, nameSuffix, Debuffs.ActivityLaborCategory.None)
    {
        weight = 4;
        removeTreePrecondition = new Tuple<string, bool>("NPC_removedTreeForRemoval", true);
    }

    /// <summary>
    /// Rejects every targetable, so candidates come only from the lists each subclass passes to
    /// GetContextForRemoval.
    /// </summary>
    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    protected GOAPPlanner.GOAPEdge GetContextForRemoval(List<IBuildableObject> targets, GOAPPlanner.GOAPNode node)
    {
        // Candidates are filtered by FilterValidGridObjects, sorted by distance to the agent and
        // cast back to IBuildableObject in the loop. The first one that is marked, removable and
        // passes the reserver check becomes the edge's only target, and later candidates are not
        // considered.
        List<IGridObject> sortedGridObjects = GridObjectUtils.SortGridObjectsByDistanceToTarget(GridObjectUtils.FilterValidGridObjects(new List<IGridObject>(targets), false), this.AIAgent.GetPosInGrid());

        // Get the first valid target, they are sorted by distance
        foreach (IBuildableObject buildableObject in sortedGridObjects)
        {
            if (buildableObject.IsMarkedForRemoval() && buildableObject.CanBeRemoved() && !buildableObject.IsOrHasPlannedReservers(AIAgent))
            {
				List<Tuple<string, bool>> customPrecondtions = new List<Tuple<string, bool>>(statePreconditions);

				if(buildableObject is Structure structure)
				{
					if(structure.GetStructureBehavior() is StructureBehavior.TreeBehavior treeBehavior)
					{
						// A tree that can still be removed or cut gets the removal precondition,
						// so the planner schedules ACRemoveTree before this step.
						if(treeBehavior.CanBeRemoved() || treeBehavior.CanBeCut())
						{
							customPrecondtions.Add(removeTreePrecondition);
						}
					}
				}

				// The weight field is 4, as set by the base constructor and again by each
				// subclass.
				return new GOAPPlanner.GOAPEdge(this, this.AIAgent, null, null, this.stateEffects, customPrecondtions, node, weight, buildableObject, null);
            }
        }

        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        ActivityPlanStep activityPlanStep = null;
        // The bound step is found first as the agent's current step and then by scanning the plan;
        // the first match wins.
        if (this.AIAgent.CAPlanStep.activity == this)
            activityPlanStep = this.AIAgent.CAPlanStep;
        else
        {
            foreach (ActivityPlanStep step in this.AIAgent.CAPlan)
            {
                if (step.activity == this)
                {
                    activityPlanStep = step;
                    break;
                }
            }
        }
        if (activityPlanStep != null)
        {
            IAITargetable target = activityPlanStep.executionTarget;
            if (target != null && !target.Equals(null))
            {
                IBuildableObject buildableObject = target as IBuildableObject;

                // Rechecks the bound target, since between planning and now it may have been
                // unmarked, become unremovable or been reserved. The cast assumes the target is an
                // IBuildableObject.
                if (!buildableObject.IsMarkedForRemoval() || !buildableObject.CanBeRemoved() ||
                    buildableObject.IsOrHasPlannedReservers(AIAgent))
                {
                    return null;
                }

				if(buildableObject is Structure structure)
				{
					if(structure.GetStructureBehavior() is StructureBehavior.TreeBehavior treeBehavior)
					{
						// A tree that can still be removed or cut has not been cleared by the
						// preceding tree step yet, so it is refused.
						if(treeBehavior.CanBeRemoved() || treeBehavior.CanBeCut())
						{
							return null;
						}
					}
				}

				List<IAITargetable> targets = new List<IAITargetable>();
                targets.Add(target);
                return targets;
            }
        }
        return null;
    }

	protected override IEnumerator ExecuteActivitySteps()
	{
        IBuildableObject buildableObject = activityExecutionTarget as IBuildableObject;

        // The same checks as target selection, repeated because the object's state may have
        // changed on the way.
        if (!buildableObject.IsMarkedForRemoval() || !buildableObject.CanBeRemoved())
        {
            executedSuccessfuly = false;
            yield break;
        }

		Structure structure = buildableObject as Structure;

		if(structure != null)
		{
			if(structure.GetStructureBehavior() is StructureBehavior.TreeBehavior treeBehavior)
			{
				if(treeBehavior.CanBeRemoved() || treeBehavior.CanBeCut())
				{
					executedSuccessfuly = false;
					yield break;
				}
			}
		}

		AIAgent.LeaveTargetable();

		AIAgent.AIAgentType.RotateToPositionIdle(AIAgent.GetPosInGrid(), activityExecutionTarget.GetRotateToPosInGrid());

		IBuildableObjectAsset asset = buildableObject.GetBuildableObjectAsset();

        // A structure with a salvage recipe uses that recipe's total time and its production as
        // yield. Other objects, and structures without one, use the asset's deconstruct time and
        // resource cost.
        ProductionRecipe salvageRecipe = null;
        if (structure != null)
        {
            salvageRecipe = structure.GetStructureAsset().salvageRecipe;
        }
		if (salvageRecipe == null)
		{
			targetTime = asset.GetDeconstructTime();
		}
		else
		{
			targetTime = salvageRecipe.recipeTimeTotalInSeconds;
		}

		// targetTime is a field, not a local; success here depends only on executionInterrupted
		// after the wait.
		yield return ExecuteForTime(targetTime, false);

		if (!executionInterrupted)
		{
			executedSuccessfuly = true;
		}

		if (executedSuccessfuly)
		{
			// Only remove the object from the grid at the end, to avoid agents amilling near it
			if (!buildableObject.IsMarkedForRemoval() || !buildableObject.CanBeRemoved())
			{
				executedSuccessfuly = false;
				yield break;
			}

			// The tree check from before the wait is repeated, because the tree's state can change
			// while the agent works.
			if(structure != null)
			{
				if(structure.GetStructureBehavior() is StructureBehavior.TreeBehavior treeBehavior)
				{
					if(treeBehavior.CanBeRemoved() || treeBehavior.CanBeCut())
					{
						executedSuccessfuly = false;
						yield break;
					}
				}
			}

			List<ResourceCostTupleSO> resourceCosts;
			// Each amount is the cost times the salvage ratio, rounded by Mathf.RoundToInt, which
			// rounds halves to even. A cost of 10 at ratio 0.5 gives 5, a cost of 5 gives 2.5,
			// which rounds to 2, and a cost of 1 at 0.4 gives 0, which is dropped.
			float salvageRatio = asset.GetSalvageRatio();
			Dictionary<ResourceName, int> resourcesFromRemoval = new Dictionary<ResourceName, int>();
			if (salvageRecipe != null)
			{
				resourceCosts = salvageRecipe.production.ToList();
			}
			else
			{
				resourceCosts = asset.GetResourceCost();
			}
			// Dictionary.Add throws if a resource name appears twice, so each cost list must name
			// a resource at most once.
			foreach (ResourceCostTupleSO resourceCost in resourceCosts)
			{
				int amount = Mathf.RoundToInt(resourceCost.second * salvageRatio);

				if (amount > 0)
					resourcesFromRemoval.Add(resourceCost.first.resourceName, amount);
			}

			// With nothing to pay out no transaction runs and executedSuccessfuly stays true, so
			// the object is still removed.
			if (resourcesFromRemoval.Count > 0)
			{
				executedSuccessfuly = this.AIAgent.ProcessTransaction(resourcesFromRemoval);
			}

			if (executedSuccessfuly)
			{
				// The removal event receives null when the object is not a Structure. The sound is
				// chosen by material from the asset's resource cost even when a salvage recipe
				// supplied the yield.
				asset.RemoveObject(buildableObject);
				BuildManager.instance.structureRemovedByAgentEvent.Invoke(structure);

				BuildBlueprint.PlaySoundByMaterial(SFXName.RemoveStructureStone, SFXName.RemoveStructureWood, SFXName.RemoveStructureStraw, asset.GetResourceCost(), AIAgent, asset);
			}
			else
			{
				Logger.LogAllError("Failed removing structure by transaction, shouldn't happen");
			}
		}

		// Reached after a completed wait, an interrupted wait or a failed transaction, but not
		// through the earlier yield break exits.
		ResetTimePassed();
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
/// <summary>
/// Takes its candidates from the agent's own active organization; the cast assumes the agent type
/// is an ActiveNPC.
/// </summary>
public class ACRemoveStructure : RemoveStructure
{
    public ACRemoveStructure(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "")
    {
        AddStateEffect("NPC_removedStructure", true);
        weight = 4;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.RemovingConstruction);
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        List<IBuildableObject> objectsMarkedToBeRemoved = (AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization().GetObjetsMarkedToBeRemoved();

        return GetContextForRemoval(objectsMarkedToBeRemoved, node);
    }
}
/// <summary>
/// Takes its candidates from the world-wide marked list in WorldManager rather than from an
/// organization.
/// </summary>
public class ACRemoveUnownedStructure : RemoveStructure
{
    public ACRemoveUnownedStructure(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "")
    {
        AddStateEffect("NPC_removedUnownedStructure", true);
        weight = 4;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.RemovingConstruction);
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        List<IBuildableObject> objectsMarkedToBeRemoved = WorldManager.instance.GetObjetsMarkedToBeRemoved();

        return GetContextForRemoval(objectsMarkedToBeRemoved, node);
    }
}

/// <summary>
/// Clergy variant: the organization's bishop and the active minister get no edges. Monks,
/// novitiates and agents planning GRemoveStructureSecondaryClergy use the generic nearest-first
/// path. Other work groups may only remove objects in zones that require one of their professions.
/// </summary>
public class ACRemoveStructureClergy : RemoveStructure
{
    public ACRemoveStructureClergy(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "")
    {
        AddStateEffect("NPC_removedStructure", true);
        weight = 4;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.RemovingConstruction);
    }

    /// <summary>
    /// True only when the object has an owning zone whose asset lists required professions and
    /// whose profession set contains at least one profession of the work group. A zone with no
    /// required professions never qualifies.
    /// </summary>
    bool IsValidTargetForClergyOrder(IBuildableObject buildableObject, WorkGroupName workGroupPurpose)
    {
        Zone owningZone = buildableObject.GetOwningZone();

        if (owningZone == null)
        {
            return false;
        }

        if (owningZone.GetZoneAsset().requiredProfessions.Count == 0)
        {
            return false;
        }

        List<NPCProfessionName> workGroupProfessions = NPCManager.instance.workGroupFactory.GetProfessionsForWorkGroup(workGroupPurpose);

        foreach (NPCProfessionName profession in workGroupProfessions)
        {
            if (owningZone.requiredProfessionsSet.Contains(profession))
            {
                return true;
            }
        }

        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC npc = AIAgent.AIAgentType as ActiveNPC;
        ActiveOrganization activeOrganization = npc.GetActiveOrganization();

        if (activeOrganization.GetActiveBishop() == npc || ImportantPersonManager.instance.GetActiveImportantPerson(ImportantPersonType.Minister) == npc)
        {
            return null;
        }

        // The exemption reads the planning node's goal here, while TryGetValidTargets reads the
        // agent's currentGoal.
        bool doesntRequireSpecificWorkgroup = npc.GetAssignedWorkGroupName() == WorkGroupName.Monks || npc.GetAssignedWorkGroupName() == WorkGroupName.Novitiate;

        WorkGroupName currentWorkGroupName = npc.GetAssignedWorkGroupName();

        List<IBuildableObject> objectsMarkedToBeRemoved = activeOrganization.GetObjetsMarkedToBeRemoved();
        if (doesntRequireSpecificWorkgroup || node.GetGoal() is GRemoveStructureSecondaryClergy)
        {
            return GetContextForRemoval(objectsMarkedToBeRemoved, node);
        }

        // Unlike GetContextForRemoval, this path neither filters through FilterValidGridObjects
        // nor sorts by distance, so the first eligible object in list order is chosen.
        foreach (IBuildableObject buildableObject in objectsMarkedToBeRemoved)
        {
            if (IsValidTargetForClergyOrder(buildableObject, currentWorkGroupName) && buildableObject.IsMarkedForRemoval() && buildableObject.CanBeRemoved() &&
                !buildableObject.IsOrHasPlannedReservers(AIAgent))
            {
                List<Tuple<string, bool>> customPrecondtions = new List<Tuple<string, bool>>(statePreconditions);

                if (buildableObject is Structure structure)
                {
                    if (structure.GetStructureBehavior() is StructureBehavior.TreeBehavior treeBehavior)
                    {
                        if (treeBehavior.CanBeRemoved() || treeBehavior.CanBeCut())
                        {
                            customPrecondtions.Add(removeTreePrecondition);
                        }
                    }
                }

                return new GOAPPlanner.GOAPEdge(this, this.AIAgent, null, null, this.stateEffects, customPrecondtions, node, weight, buildableObject, null);
            }
        }

        return null;

    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        ActivityPlanStep activityPlanStep = null;
        if (this.AIAgent.CAPlanStep.activity == this)
            activityPlanStep = this.AIAgent.CAPlanStep;
        else
        {
            foreach (ActivityPlanStep step in this.AIAgent.CAPlan)
            {
                if (step.activity == this)
                {
                    activityPlanStep = step;
                    break;
                }
            }
        }
        if (activityPlanStep != null)
        {
            IAITargetable target = activityPlanStep.executionTarget;
            if (target != null && !target.Equals(null))
            {
                IBuildableObject buildableObject = target as IBuildableObject;

                ActiveNPC npc = AIAgent.AIAgentType as ActiveNPC;
                // The exemption is recomputed from the current work group, so a work group change
                // since planning can refuse the target.
                bool doesntRequireSpecificWorkgroup = npc.GetAssignedWorkGroupName() == WorkGroupName.Monks || npc.GetAssignedWorkGroupName() == WorkGroupName.Novitiate;
                WorkGroupName currentWorkGroupName = npc.GetAssignedWorkGroupName();

                // && binds tighter than ||, so the work-group check applies only to clergy outside
                // Monks and Novitiate outside the secondary-clergy goal, while the other
                // checks apply to everyone.
                if (!doesntRequireSpecificWorkgroup && !(AIAgent.currentGoal is GRemoveStructureSecondaryClergy) && !IsValidTargetForClergyOrder(buildableObject, currentWorkGroupName) || !buildableObject.IsMarkedForRemoval() ||
                    !buildableObject.CanBeRemoved() || buildableObject.IsOrHasPlannedReservers(AIAgent))
                {
                    return null;
                }

                if (buildableObject is Structure structure)
                {
                    if (structure.GetStructureBehavior() is StructureBehavior.TreeBehavior treeBehavior)
                    {
                        if (treeBehavior.CanBeRemoved() || treeBehavior.CanBeCut())
                        {
                            return null;
                        }
                    }
                }

                List<IAITargetable> targets = new List<IAITargetable>();
                targets.Add(target);
                return targets;
            }
        }
        return null;
    }
}
