/*
 * Plans and runs a cooperative argument between two NPCs on bad terms. CalculateContextAsInitiator
 * filters the initiator's relationships through CanTriggerArgument, shuffles the survivors and
 * takes the first whose agent accepts; the cooperator edge is built without partner or target. At
 * execution the initiator moves to a spot around the partner while the partner keeps its own tile.
 * After an uninterrupted run the argument timestamps are recorded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACGoToArgue : AICooperativeActivity
{
    public override PathfindingPattern PathfindingPattern => PathfindingPattern.PassAllDoorsNPC;

    public ACGoToArgue(AIAgent agent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(agent, sfxData, bonusEquipment, "")
    {
        AddStateEffect("NPC_goToArgue", true, true);
        weight = 4;
        requiresProfession = false;
        baseExecutionTime = 3600;
    }
    public override string GetActivityGerund()
    {
        return LocalizationManager.GetActivityGerund("ACGoToArgue");
    }

    /// <summary>
    /// Rejects every targetable; spots come from GetValidTargetsInCooperation instead.
    /// </summary>
    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    /// <summary>
    /// Every condition must hold, and the &amp;&amp; chain stops at the first failure, so the
    /// chance roll is only made for otherwise eligible pairs. The chance falls linearly with the
    /// relationship value: Mathf.Lerp clamps its factor to 0..1, so a value of -1 or lower gives
    /// maxArgumentChancePerHour, -0.5 gives half of it, and values near 0 give almost none.
    /// </summary>
    private bool CanTriggerArgument(uint worldTime, ActiveNPC otherNPC, PersonalRelationship relationship)
    {
        float relationshipValue = relationship.GetRelationshipValue();
        return relationshipValue < 0 &&
                otherNPC.GetMood() < NPCManager.instance.relationshipData.moodArgumentThreshold &&
                WorldTime.TimestampIsDeltaTimeAgo(worldTime, otherNPC.worldNPC.lastArgumentTimestamp, NPCManager.instance.relationshipData.anyPersonArgumentCooldownMinutes * WorldTime.ticksPerMinute) &&
                relationship.CanPerformArgument(worldTime, NPCManager.instance.relationshipData.specificPersonArgumentCooldownMinutes) &&
                MathUtils.RollChance(UnityEngine.Mathf.Lerp(NPCManager.instance.relationshipData.maxArgumentChancePerHour, 0, relationshipValue + 1));
    }

    public override GOAPPlanner.GOAPEdge CalculateContextAsInitiator(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC npc = (ActiveNPC)AIAgent.AIAgentType;
        uint worldTime = GameManager.instance.GetWorldTime();
        // The try time is stamped before any check, so it is recorded even when no edge results.
        npc.worldNPC.lastArgumentGoalTryTimestamp = worldTime;

        // test in initiator as well as in other actor to account for temporary mood changes after starting plan
        if (npc.GetMood() >= NPCManager.instance.relationshipData.moodArgumentThreshold)
        {
            return null;
        }

        List<ActiveNPC> argumentPartners = new List<ActiveNPC>();
        // will only go through personal relationships of actual realized active NPCs
        WeakReferenceCollection personalRelationshipsCollection = npc.baseNPC.personalRelationships;
        foreach (KeyValuePair<BaseNPC, PersonalRelationship> entry in personalRelationshipsCollection.GetDictionary())
        {
            BaseNPC otherNPC = entry.Key;
            // Young NPCs and NPCs without an active instance are never chosen.
            if (otherNPC != null && otherNPC.HasActiveNPC() && otherNPC.ageGroup != NPCAgeGroup.Young && CanTriggerArgument(worldTime, otherNPC.activeNPC, entry.Value))
            {
                argumentPartners.Add(otherNPC.activeNPC);
            }
        }

        // Shuffling spreads the choice across eligible partners instead of following dictionary
        // order.
        Utils.RandomizeList(argumentPartners);
        foreach (ActiveNPC partner in argumentPartners)
        {
            float priority;
            if (partner.AIAgent.TestCooperativePriority(node.GetGoal(), this, out priority, AIAgent))
            {
                // The edge has no target; the spot is worked out later in
                // GetValidTargetsInCooperation.
                return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight, null, partner.AIAgent, null);
            }
        }

        return null;
    }

    public override GOAPPlanner.GOAPEdge CalculateContextAsCooperator(GOAPPlanner.GOAPNode node)
    {
        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight, null, null, null);
    }

    public override void FindPartnerAsInitiator(out AIAgent finalAgent, out float finalPriority)
    {
        // Delegates partner lookup to FindPartnerAsInitiatorByPlanReservation.
        FindPartnerAsInitiatorByPlanReservation(out finalAgent, out finalPriority);
    }

    public override List<IAITargetable> GetValidTargetsInCooperation(Dictionary<ResourceName, int> targetProduction)
    {
        // An agent whose plan step names a partner gets spots around that partner, nearest first;
        // the other agent gets only its own tile, so it waits in place.
        if (AIAgent.CAPlanStep.cooperativePartner != null)
        {
            Vector3Int coordinates = AIAgent.reservedPartner.GetPosInGrid();
            return SortTargetsByDistance(WorldManager.instance.GetLocationTargetablesAsEmpltyPlus(coordinates), AIAgent.GetPosInGrid());
        }
        else
        {
            Vector3Int coordinates = AIAgent.GetPosInGrid();
            List<IAITargetable> list = new List<IAITargetable>();
            list.Add(WorldManager.instance.mapData[coordinates.x, coordinates.y].locationTargetable);
            return list;
        }
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        targetTime = CalculateTargetTime(baseExecutionTime);
        yield return WaitForPartner();

        if (!partnerArrived || AIAgent.reservedPartner == null)
        {
            executedSuccessfuly = false;
            yield break;
        }

        ActiveNPC npc = (ActiveNPC)AIAgent.AIAgentType;
        ActiveNPC partner = (ActiveNPC)AIAgent.reservedPartner.AIAgentType;

        // only having one actor initiate the rotation
        npc.RotateToPositionIdle(npc.GetPosInGrid(), new List<Vector3Int>() { AIAgent.reservedPartner.GetPosInGrid() });
        uint worldTime = GameManager.instance.GetWorldTime();
        npc.worldNPC.lastInteractionTimestamp = worldTime;
        // The relationship is read through the indexer, so the partner must be in this NPC's
        // relationships.
        npc.PersonalRelationships.GetDictionary()[partner.baseNPC].SetPerformedInteraction(worldTime);

        npc.SetNPCVisualState(NPCVisualState.NoHeadGear);

        yield return ExecuteForTimeWithPartner(true);

        if (!executionInterrupted) {
            executedSuccessfuly = true;            
        }

        // Argument timestamps are set only on success and use the time after the run; only the
        // agent with a cooperativePartner applies InteractArgument.
        if (executedSuccessfuly) {
            worldTime = GameManager.instance.GetWorldTime();
            npc.worldNPC.lastArgumentTimestamp = worldTime;
            npc.PersonalRelationships.GetDictionary()[partner.baseNPC].SetPerformedArgument(worldTime);
            if (AIAgent.CAPlanStep.cooperativePartner != null)
            {
                npc.InteractArgument(partner);
            }
        }

        npc.SetNPCVisualState(NPCVisualState.Full);
        ResetTimePassed();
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
