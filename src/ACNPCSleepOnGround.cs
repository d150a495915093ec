/*
 * The ground-sleep fallback, always plannable with weight 30. Targets come from one zone, chosen
 * by organization type with fallbacks. Inn zones are added when the organization owns none, and
 * the caravan storage zone is appended. The closest household or manor zone wins, else the closest
 * zone of any kind. Its unreserved targets are returned plus the agent's current cell. Since these
 * are not Structures, the shared execution takes its ground path.
 */
using System.Collections.Generic;
using UnityEngine;

public class ACNPCSleepOnGround : ACNPCSleep
{
    public ACNPCSleepOnGround(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(
        aiAgent, sfxData, bonusEquipment, "")
    {
        weight = 30;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, effects: this.stateEffects,
            parentNode: node, preconditions: this.statePreconditions, weight: weight);
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        Vector3Int pos = AIAgent.GetPosInGrid();
        ActiveNPC npc = AIAgent.AIAgentType as ActiveNPC;
        ActiveOrganization organization = npc.GetActiveOrganization();
        List<Zone> zones = new List<Zone>();
        // In a ruling organization, military NPCs use barracks, servants use cottages and the rest
        // use manors. Any owned zone is used if none of that kind exists.
        if (organization.IsRulingOrganization()) {
            if (npc.baseNPC.IsMilitary()) {
                zones = organization.GetOwnedZones(ZoneName.Barracks);
            }
            else if (npc.baseNPC.IsServant()) {
                zones = organization.GetOwnedZones(ZoneName.Cottage);
            }
            else {
                zones = organization.GetOwnedZones(ZoneName.Manor);
            }

            if (zones.Count == 0) {
                zones = organization.GetOwnedZones();
            }
        }
        else if (organization.IsClergyOrganization()) {
            zones = organization.GetOwnedZones(ZoneName.Quarters);
            if (zones.Count == 0) {
                zones = organization.GetOwnedZones();
            }
        }
        else {
            zones = organization.GetOwnedZones();
        }

        // Inn zones are used only when the organization owns no zones at all.
        if (zones.Count == 0) {
            zones.AddRange(VisitorManager.instance.GetInnZones()); 
        }

        // The caravan storage's zone is added whatever was found above.
        var caravanStorage = organization.GetCaravanStorage();
        if (caravanStorage != null) {
            var zone = caravanStorage.GetStructure().GetOwningZone();
            if (zone != null) {
                zones.Add(zone);
            }
        }

        Zone closestResidence = null;
        int minDist = int.MaxValue;
        foreach (var zone in zones) {
            if (zone.GetZoneBehaviour() is ZoneBehaviors.HouseholdBehavior or ZoneBehaviors.ManorBehavior) {
                // Squared distance to the zone pivot; an offset of (3,4) gives 25.
                int dist = (pos-zone.zonePivot).sqrMagnitude;
                if (dist < minDist) {
                    minDist = dist;
                    closestResidence = zone;
                }
            }
        }

        // This second pass runs only when no residence was found, so minDist is still
        // int.MaxValue.
        if (closestResidence == null) {
            foreach (var zone in zones) {
                int dist = (pos-zone.zonePivot).sqrMagnitude;
                if (dist < minDist) {
                    minDist = dist;
                    closestResidence = zone;
                }
            }
        }
        
        List<IAITargetable> result = new List<IAITargetable>();

        if (closestResidence != null) {
            result = TargetableUtils.GetValidNonReservedTargetInZone(closestResidence);
        }

        // The agent's own cell is always appended last, so the list is never empty.
        result.Add(WorldManager.instance.mapData[AIAgent.posInGrid.x, AIAgent.posInGrid.y].locationTargetable);
        return result;
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }
}
