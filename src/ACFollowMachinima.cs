/*
 * Keeps an NPC at a machinima object for as long as that object's MachinimaBehavior accepts the
 * NPC. Planning yields an edge when at least one MachinimaObject structure reports IsValidForAgent
 * for this NPC, and that same list is used as the valid targets. Execution leaves any current
 * targetable and occupies the chosen structure. It then waits frame by frame until it is
 * interrupted or the behaviour stops accepting the NPC, and finally leaves and reports success.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using StructureBehavior;

public class ACFollowMachinima : AIActivity
{
    public override bool ActivityIsPenalisable { get { return false; } }

    public ACFollowMachinima(AIAgent aiAgent, ActivitySFXData sfxData) : base(aiAgent, sfxData, null, "", Debuffs.ActivityLaborCategory.None) {
        AddStateEffect("NPC_followMachinima", true, true);
        this.weight = 0;
    }

    protected override bool ValidateTargetable(IAITargetable targetable) {
        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node) {
        var validTargets = GetValidMachinimaTargets();
        if (validTargets != null) {
            return new GOAPPlanner.GOAPEdge(this, this.AIAgent, null, null, this.stateEffects, this.statePreconditions, node, this.weight);
        }
        return null;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target) {
        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction) {
        return GetValidMachinimaTargets();
    }

    private List<IAITargetable> GetValidMachinimaTargets() {
        // This returns null, never an empty list, both when no machinima objects exist and when
        // none accepts the agent. TryCalculateContext relies on that null check.
        var machinimaObjects = BuildManager.instance.structureDB.GetStructuresByType(StructureName.MachinimaObject);
        if (machinimaObjects.Count == 0) {
            return null;
        }
        List<IAITargetable> result = new List<IAITargetable>();
        foreach (var machinimaObject in machinimaObjects) {
            var behavior = machinimaObject.GetStructureBehavior() as MachinimaBehavior;
            if (behavior.IsValidForAgent(this.AIAgent.AIAgentType as ActiveNPC)) {
                result.Add(machinimaObject);
            }
        }
        if (result.Count == 0) {
            return null;
        }
        return result;
    }

    protected override IEnumerator ExecuteActivitySteps() {
        // The agent leaves whatever it currently occupies before occupying the machinima
        // structure.
        this.AIAgent.LeaveTargetable();
        MachinimaBehavior behavior = (this.activityExecutionTarget as Structure).GetStructureBehavior() as MachinimaBehavior;
        ActiveNPC agent = this.AIAgent.AIAgentType as ActiveNPC;
        if (this.activityExecutionTarget is Structure) {
            this.AIAgent.OccupyTargetable(this.activityExecutionTarget, noShadows: false);
        }

        // The behaviour is re-checked every frame, so the activity ends as soon as it is
        // interrupted or the object stops accepting this NPC.
        while (!this.executionInterrupted && behavior.IsValidForAgent(agent)) {
            yield return null;
        }

        // Success is set even when the loop ended by interruption.
        this.executedSuccessfuly = true;
        this.AIAgent.LeaveTargetable();
    }

    public override bool IsReservingAccessPoints(IAITargetable target) {
        return true;
    }
}
