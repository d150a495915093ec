/*
 * Keeps an NPC standing on a tile near its assigned work group's interact position until something
 * interrupts the activity. Several NPCs doing this at once gather in one place. When the planner's
 * goal is a horse departure or return, the edge also requires the agent to be mounted. Candidate
 * tiles are the in-bounds offsets of the world's shared random walk circle around that position,
 * in shuffled order.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// For simulating a group of NPCs being together on a specific spot for a moment.
/// </summary>
public class ACWaitOnSpecificSpot : AIActivity {

    /// <summary>
    /// Precondition added to the edge only for the two horse-related goals checked in
    /// TryCalculateContext.
    /// </summary>
    private Tuple<string, bool> mountUpPrecondition = new Tuple<string, bool>("Agent_isMounted", true);
    public ACWaitOnSpecificSpot(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments
        , "", Debuffs.ActivityLaborCategory.None) {

        AddStateEffect("NPC_waitOnSpecificSpot", true, true);
        weight = 5;
    }

    protected override bool ValidateTargetable(IAITargetable targetable) {
        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node) {
        // The shared statePreconditions list is copied so that adding the mount precondition for
        // one goal does not change it for every later edge.
        List<Tuple<string, bool>> preconditions = new List<Tuple<string, bool>>(statePreconditions);
        if (node.GetGoal() is GPrepareForDepartureWithHorse or GWaitOnReturnalWithHorse) { // if the NPC has to wait on departure or returnal and needs to wait on specific spot
            preconditions.Add(mountUpPrecondition);
        }
        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, effects: stateEffects
            , preconditions: preconditions, parentNode: node, weight: weight);
    }
    
    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction) {
        UnityEngine.Vector3Int agentWorkGroupPos = (AIAgent.AIAgentType as ActiveNPC).GetAssignedWorkGroup().GetWorldInteractPosition();
        List<IAITargetable> targets = new List<IAITargetable>();
        
        // Each circle offset is added to the work group position. Only the map bounds are checked,
        // not walkability or reservation.
        foreach (UnityEngine.Vector3Int listPos in WorldManager.instance.randomWalkListOfCircle) {
            UnityEngine.Vector3Int checkPos = agentWorkGroupPos + listPos;
            if (WorldManager.IsWithinMapBoundaries(checkPos)) {
                targets.Add(WorldManager.instance.mapData[checkPos.x, checkPos.y].locationTargetable);
            }
        }

        
        if (targets.Count == 0) { return null; }
        Utils.RandomizeList(targets);
        return targets;
    }

    /// <summary>
    /// No time limit applies. The loop runs until executionInterrupted is set, and the activity
    /// then still counts as successful.
    /// </summary>
    protected override IEnumerator ExecuteActivitySteps() {
        while (!executionInterrupted) {
            yield return null;
        }
        executedSuccessfuly = true;
    }

    public override bool IsReservingAccessPoints(IAITargetable target) { return false; }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target) { return null; }
}
