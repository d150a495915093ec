/*
 * An NPC walks to the filled grave of someone on its list of deceased to visit, stays for a scaled
 * time, and then records that person as visited. Planning offers an edge only when at least one
 * listed deceased has an entry in the clergy manager's filled-grave map. Target lookup rebuilds
 * the same grave list and orders it by distance from the agent. A static helper turns a
 * relationship into a chance of visiting: it takes the largest base chance that applies, then
 * lowers it for a poor relationship.
 */
using System.Collections;
using System.Collections.Generic;
using Debuffs;
using UnityEngine;

public class ACVisitBuriedPerson : AIActivity
{
    public override bool ActivityIsNotDifficultyScalable => true;
    
    public ACVisitBuriedPerson(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments
        , "", ActivityLaborCategory.None) {

        AddStateEffect("NPC_visitBuriedPerson", true, true);
        weight = 3;
        requiresProfession = false;
        // This value goes through CalculateTargetTime at the start of ExecuteActivitySteps, so the
        // actual stay can differ from 7200.
        baseExecutionTime = 7200f;
    }

    protected override bool ValidateTargetable(IAITargetable targetable) {
        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node) {
        // The as-cast gives null for an agent that is not an ActiveNPC, and the call on it would
        // then throw, so this activity expects NPC agents only.
        List<BaseNPC> deceasedNPCs = (AIAgent.AIAgentType as ActiveNPC).GetDeceasedToVisit();
        List<IAITargetable> validTargets = new List<IAITargetable>();
        Dictionary<BaseNPC, Structure> graves = ClergyManager.instance.GetFilledGravesDict();
        foreach (BaseNPC deceasedNPC in deceasedNPCs) {
            // A deceased person with no entry in the filled-grave map is skipped, so an unburied
            // death never produces a target.
            if (graves.TryGetValue(deceasedNPC, out Structure grave)) {
                validTargets.Add(grave);
            }
        }
        // With no grave to visit, no edge is returned and the planner cannot use this activity for
        // its effect.
        if (validTargets.Count == 0) { return null; }
        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, effects: stateEffects
            , preconditions: statePreconditions, parentNode: node, weight: weight);
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction) {
        List<BaseNPC> deceasedNPCs = (AIAgent.AIAgentType as ActiveNPC).GetDeceasedToVisit();
        List<IAITargetable> validTargets = new List<IAITargetable>();
        Dictionary<BaseNPC, Structure> graves = ClergyManager.instance.GetFilledGravesDict();
        foreach (BaseNPC deceasedNPC in deceasedNPCs) {
            if (graves.TryGetValue(deceasedNPC, out Structure grave)) {
                validTargets.Add(grave);
            }
        }
        if (validTargets.Count == 0) { return null; }
        return SortTargetsByDistance(validTargets, AIAgent.GetPosInGrid());
    }
    
    public static float GetChanceToVisitBuriedPerson(ActiveNPC person, PersonalRelationship relationship) {
        RelationshipData data = NPCManager.instance.relationshipData;
        float relationshipValue = relationship.GetRelationshipValue();
        float chanceToVisit = 0;
        // Each category below replaces the chance only through Mathf.Max, so matching categories
        // do not add up; a former partner who is also a good friend gets the larger of the two
        // base chances.
        if (relationship.WasPartners()) {
            chanceToVisit = data.visitPartnerBaseChance;
        }
        if (relationship.WasRomance()) {
            chanceToVisit = Mathf.Max(chanceToVisit, data.visitRomanceBaseChance);
        }
        if (relationshipValue > data.goodFriendRelationshipThreshold) {
            chanceToVisit = Mathf.Max(chanceToVisit, data.visitGoodFriendBaseChance);
        }
        (int parentOrChildValue, int siblingValue) = relationship.GetAncestryValue();
        int ancestryValue = parentOrChildValue + siblingValue;
        // A summed ancestry value under 4 adds nothing. At 4, Lerp uses t = 0.5, the midpoint
        // between the cousin and parent-or-child chances; at 6, t = 0.75. Mathf.Lerp clamps t, so
        // any value of 8 or more gives the full parent-or-child chance.
        if (ancestryValue >= 4) {
            chanceToVisit = Mathf.Max(chanceToVisit, Mathf.Lerp(data.lowEndAncestryCousinBaseChance, data.highEndAncestryParentOrChildBaseChance, ancestryValue/8f));
        }
        // The normalized relationship value scales a penalty: at 0 the whole
        // badRelationshipChanceReduction is subtracted, at 0.5 half of it, and at 1 nothing. No
        // clamp is applied here.
        chanceToVisit += Mathf.Lerp(-data.badRelationshipChanceReduction, 0, relationship.GetRelationshipValueNormalized());
        return chanceToVisit;
    }
    
    protected override IEnumerator ExecuteActivitySteps() { 
        targetTime = CalculateTargetTime(baseExecutionTime);
        
        yield return ExecuteForTime(targetTime);
        
        // The visit is recorded and success is set only when the timed stay finished without
        // interruption.
        if (!executionInterrupted) {
            // The execution target is expected to be one of the grave structures returned by
            // TryGetValidTargets, whose grave behavior names the buried NPC.
            Structure grave = (activityExecutionTarget as Structure);
            StructureBehavior.GraveBehavior graveBehavior = grave.GetStructureBehavior() as StructureBehavior.GraveBehavior;
            (AIAgent.AIAgentType as ActiveNPC).MarkDeceasedVisited(graveBehavior.buriedNPC);
            executedSuccessfuly = true;
        }
    }

    public override bool IsReservingAccessPoints(IAITargetable target) { return false; }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target) { return null; }
    
}
