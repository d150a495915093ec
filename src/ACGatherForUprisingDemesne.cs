/*
 * Sends an NPC to gather for an uprising on the ruling organization's land. The planner gets an
 * edge only when the opposition manager says this NPC should take part in defence. Targets come
 * from the largest owned manor, or else the largest owned warehouse. Failing both, the head of the
 * organization holds its own spot and anyone else gets random positions nearby. Execution faces
 * the ruler and then waits until interrupted, now and then turning toward the ruler again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACGatherForUprisingDemesne : ACGatherForUprising
{
    public ACGatherForUprisingDemesne(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments)
    {
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC activeNPC = AIAgent.AIAgentType as ActiveNPC;
        if (OppositionManager.instance.ShouldParticipateInUprisingInDefence(activeNPC))
            return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight);
        else
            return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        List<Zone> ownedZones = new List<Zone>(PlayerManager.instance.GetActiveRulingOrganization().GetOwnedZones(false));

        // Zones whose behaviour is neither a warehouse nor a manor are dropped by the loop below.
        List<Zone> ownedManorZones = new List<Zone>();
        List<Zone> ownedWarehouseZones = new List<Zone>();
        foreach (Zone zone in ownedZones) // As manors are usually the biggest buildings with also usually the most stuff in them, target belongings in manors first
        {
            if (zone.GetZoneBehaviour() is ZoneBehaviors.WarehouseBehavior)
                ownedWarehouseZones.Add(zone);

            if (zone.GetZoneBehaviour() is ZoneBehaviors.ManorBehavior)
                ownedManorZones.Add(zone);
        }

        ownedZones = new List<Zone>(ownedManorZones);
        // Sorts descending by tile count, so index 0 is the biggest zone. For example, manors of
        // 40 and 25 tiles end up ordered as 40, then 25.
        ownedZones.Sort(delegate (Zone zoneA, Zone zoneB)
        {
            return zoneB.GetZoneTilesCount() - zoneA.GetZoneTilesCount();
        });
        // Any owned manor wins over all warehouses, whatever their size. If the biggest manor
        // yields no random tiles, null is returned without trying warehouses or the fallback.
        if (ownedZones.Count > 0)
        {
            List<IAITargetable> targetables = ACWalkToRandomZonePosition.GetRandomTargetsFromZoneTiles(ownedZones[0]);
            if (targetables.Count > 0)
                return targetables;
            else
                return null;
        }

        ownedZones = new List<Zone>(ownedWarehouseZones);
        ownedZones.Sort(delegate (Zone zoneA, Zone zoneB)
        {
            return zoneB.GetZoneTilesCount() - zoneA.GetZoneTilesCount();
        });
        if (ownedZones.Count > 0)
        {
            List<IAITargetable> targetables = ACWalkToRandomZonePosition.GetRandomTargetsFromZoneTiles(ownedZones[0]);
            if (targetables.Count > 0)
                return targetables;
            else
                return null;
        }

        ActiveNPC activeNPC = AIAgent.AIAgentType as ActiveNPC;
        ActiveNPC headOfOrg = PlayerManager.instance.GetActiveRulingOrganization().GetActiveHeadOfOrganization();
        Vector3Int posInGrid = AIAgent.GetPosInGrid();
        // With no manor or warehouse, the head of the organization keeps its current tile, while
        // any other NPC gets random positions around its cell. lastPos is passed by ref so the
        // helper can update it between calls.
        if (activeNPC == headOfOrg) // If head of org, just stay at location
        {
            List<IAITargetable> targetables = new List<IAITargetable>();
            targetables.Add(WorldManager.instance.mapData[posInGrid.x, posInGrid.y].locationTargetable);
            return targetables;
        }
        else
        {
            List<IAITargetable> targetables = ACWalkToRandomPosition.GetValidTargetsAroundArea(posInGrid, AIAgent, ref lastPos, new HashSet<Zone>(), false);
            if (targetables.Count > 0)
                return targetables;
            else
                return null;
        }
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        ActiveNPC npc = AIAgent.AIAgentType as ActiveNPC;

        ActiveNPC ruler = ImportantPersonManager.instance.GetActiveImportantPerson(ImportantPersonType.Ruler); // Rotate to face Ruler
        if (ruler != null)
            npc.RotateToPositionIdle(npc.GetPosInGrid(), new List<Vector3Int> { ruler.GetPosInGrid() });

        // The loop ends only on interruption, so the success flag after it is set only once the
        // agent has been interrupted.
        while (!executionInterrupted)
        {
            float realTimeSecondsDelta = GameManager.instance.GetGameTimeSecondsDelta();
            var ruler2 = ImportantPersonManager.instance.GetActiveImportantPerson(ImportantPersonType.Ruler);
            // The chance compounds per game second, so splitting time across frames gives the same
            // total as one step: 1 - p^a·p^b = 1 - p^(a+b). A delta of 1 gives about 0.00028, and
            // a delta of 3600 gives about 0.63.
            float rollChance = 1f - Mathf.Pow(0.99972224f, realTimeSecondsDelta);
            if (ruler2 != null && MathUtils.RollChance(rollChance))
                npc.RotateToPositionIdle(npc.GetPosInGrid(), new List<Vector3Int> { ruler2.GetPosInGrid() }); // Rarely rotate towards ruler
            yield return null;
        }
        executedSuccessfuly = true;
    }
}
