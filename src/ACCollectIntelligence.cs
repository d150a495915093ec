/*
 * Lets an NPC gather intelligence on a villager from the organization the demesne is targeting. No
 * targetable passes ValidateTargetable; locations come from TargetableUtils around the villager
 * currently being watched. TryCalculateContext offers an edge only while that organization has
 * active members. TryGetValidTargets picks or advances the target villager and returns shuffled
 * spots near it. ExecuteActivitySteps then accrues intelligence each frame until it is finished,
 * the villager leaves range or the activity is interrupted.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACCollectIntelligence : AIActivity
{
    public override bool ActivityIsNotDifficultyScalable { get { return true; } }
    public ACCollectIntelligence(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) 
        : base(aiAgent, sfxData, bonusEquipments, "",Debuffs.ActivityLaborCategory.None)
    {
        AddStateEffect("NPC_collectedIntelligence", true);

        weight = 5;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        // Always false, so targets never come from the ordinary target list; TryGetValidTargets
        // builds location targets itself.
        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        ActiveOrganization organization = DemesneManager.instance.GetTargetIntelligenceOrganization();
        // A missing organization or one with no active members leaves nobody to watch, so no edge
        // is offered.
        if (organization == null || organization.GetActiveMembers().Count == 0)
            return null;

        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight);
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        ActiveOrganization organization = DemesneManager.instance.GetTargetIntelligenceOrganization();
        if (organization == null)
            return null;

        ActiveNPC targetNPC = DemesneManager.instance.GetTargetIntelligenceNPC();
        // A stale target, one gone or now in another organization, is replaced with the next
        // villager from the demesne.
        if (targetNPC == null || targetNPC.GetActiveOrganization() != organization)
            targetNPC = DemesneManager.instance.GetAndSetNextTargetIntelligenceNPC();

        if (targetNPC == null)
            return null;

        List<IAITargetable> availableTargets = TargetableUtils.GetValidLocationTargetsAroundAreaIntelligence(AIAgent.GetPosInGrid(), targetNPC.GetPosInGrid());
        // Shuffled so that repeated runs do not always choose the same observation spot.
        Utils.RandomizeList(availableTargets);

        if (availableTargets.Count == 0)
        {
            // No reachable spot near this villager ends the work on them before returning nothing.
            DemesneManager.instance.FinishedCollectingIntelligenceOnVillager();
            return null;
        }

        return availableTargets;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        Vector3Int pos = AIAgent.GetPosInGrid();
        int maxDist = DemesneManager.instance.demesneData.collectIntelligenceMinMaxRadius.y;
        // Squared so it can be compared with sqrMagnitude without a square root; a radius of 8
        // becomes 64.
        maxDist *= maxDist;

        // The agent is cast to ActiveNPC, so this activity assumes an NPC agent.
        ActiveNPC activeNPC = AIAgent.AIAgentType as ActiveNPC;

        ActiveNPC targetNPC = DemesneManager.instance.GetTargetIntelligenceNPC();
        if (targetNPC == null) 
        {
            executedSuccessfuly = false;
            yield break;
        }

        activeNPC.RotateToPositionIdle(pos, new List<Vector3Int>() { targetNPC.GetPosInGrid() });

        float timer = 0.0f;

        while (!executionInterrupted) 
        {
            // Yields one frame before each step, so the first intelligence gain comes on the next
            // frame.
            yield return 0;

            float delta = GameManager.instance.GetGameTimeSecondsDelta();

            // Intelligence grows by game-time seconds, so game speed changes the rate per real
            // second.
            DemesneManager.instance.IncreaseCollectIntelligence(delta);

            targetNPC = DemesneManager.instance.GetTargetIntelligenceNPC();
            // Measured from the spot captured at the start; the villager leaving the radius fails
            // the activity.
            if (targetNPC == null || (targetNPC.GetPosInGrid() - pos).sqrMagnitude > maxDist) 
            {
                executedSuccessfuly = false;
                break;
            }

            if (DemesneManager.instance.IsFinishedCollectingIntelligenceOnVillager())
            {
                DemesneManager.instance.FinishedCollectingIntelligenceOnVillager();
                executedSuccessfuly = true;
                break;
            }

            timer += delta;
            // Every 300 game seconds the NPC turns again to face the villager's current cell.
            if (timer > 300.0f)
            {
                timer = 0.0f;
                activeNPC.RotateToPositionIdle(pos, new List<Vector3Int>() { targetNPC.GetPosInGrid() });
            }
        }

        // An interruption always ends as a failure, whatever the loop had set.
        if (executionInterrupted)
            executedSuccessfuly = false;
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }
    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }

    public override void OnNoAccessPointPathFound(IAITargetable target)
    {
        // No path to a spot near this villager also ends the work on them before the base handling
        // runs.
        DemesneManager.instance.FinishedCollectingIntelligenceOnVillager();

        base.OnNoAccessPointPathFound(target);
    }

}
