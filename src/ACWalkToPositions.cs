/*
 * Wandering activities built on ACWalkToRandomPosition, which differ in where they look for
 * candidate tiles. Sources are a herd position, a pet's organization members, an animal's assigned
 * zone, the zones an NPC may wander in, a public celebration zone with inn zones, or the agent's
 * own surroundings after fleeing. Most of them gather tiles through GetValidTargetsAroundArea,
 * passing the shared lastPos field by reference. The zone-wandering activity also draws random
 * tiles from a chosen zone through GetRandomTargetsFromZoneTiles. Each returns null when it finds
 * nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Debuffs;
using UnityEngine;

public class ACWalkToRandomNearbyHerdPosition : ACWalkToRandomPosition
{
    public override bool ActivityIsPenalisable => true;
    
    public ACWalkToRandomNearbyHerdPosition(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) 
        : base(aiAgent, sfxData, bonusEquipment, "") {
        AddStateEffect("NPC_isBored", false, true);
        // Uses the same NPC_isBored effect as the other wander activities, at weight 3 instead of
        // the base 4.
        weight = 3; 
    }

    protected override bool ValidateTargetable(IAITargetable targetable) {
        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node) {
        ActiveAnimal activeAnimal = AIAgent.AIAgentType as ActiveAnimal;
        // The edge is refused only when the animal has no herd and is also outside the herd
        // position area. An animal without a herd but inside the area still gets an edge, and
        // TryGetValidTargets then returns null for it.
        if (activeAnimal.GetHerd() == null && !activeAnimal.IsWithinHerdPositionArea()) {
            return null;
        }
        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, effects: stateEffects
            , preconditions: statePreconditions, parentNode: node, weight: weight);
    }
    
    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction) {
        ActiveAnimal activeAnimal = AIAgent.AIAgentType as ActiveAnimal;
        Herd herd = activeAnimal.GetHerd();
        List<IAITargetable> targets = new List<IAITargetable>();

        if (herd != null) {
            // The agent's own tile is excluded here. The empty zone set does not matter, because
            // ValidateLocationAsTarget applies zone filtering to NPCs only.
            targets.AddRange(GetValidTargetsAroundArea(herd.herdPosition, AIAgent, ref lastPos, new HashSet<Zone>(), false, false, true));
        } else {
            return null;
        }

        if (targets.Count == 0) {
            return null;
        }
        
        
        return targets;
    }
}


public class ACWalkToRandomNearbyPosition : ACWalkToRandomPosition
{
    public override bool ActivityIsPenalisable => false;
    
    public ACWalkToRandomNearbyPosition(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) 
        : base(aiAgent, sfxData, bonusEquipment, "") {
        AddStateEffect("NPC_isBored", false, true);
        // Same boredom effect as the herd walk, keeping the base weight of 4 but not penalisable.
        weight = 4;
    }

    protected override bool ValidateTargetable(IAITargetable targetable) {
        return false;
    }
    
    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction) {
        ActiveAnimal activeAnimal = AIAgent.AIAgentType as ActiveAnimal;
        Herd herd = activeAnimal.GetHerd();
        List<IAITargetable> targets = new List<IAITargetable>();
        HashSet<Zone> zones = new HashSet<Zone>();
        // Only one area source is used, in priority order: the herd position, else each active
        // member of a pet's organization, else the assigned zone position.
        if (herd != null) {
            targets.AddRange(GetValidTargetsAroundArea(herd.herdPosition, AIAgent, ref lastPos, zones, false, false, true));
        } else if (activeAnimal.GetActiveOrganization() != null && activeAnimal.animalAsset.isPet) {
            foreach (ActiveNPC member in activeAnimal.GetActiveOrganization().GetActiveMembers()) {
                // Each member adds up to 10 tiles around their position. Each call also moves the
                // world's shared circle index forward.
                targets.AddRange(GetValidTargetsAroundArea(member.GetPosInGrid(), AIAgent, ref lastPos, zones, false, false, true));
            }
        } else if (activeAnimal.zoneAssignState != ActiveAnimal.ZoneAssignState.None) {
            targets.AddRange(GetValidTargetsAroundArea(activeAnimal.zonePosition, AIAgent, ref lastPos, zones, false, false, true));
        }

        // Tiles around the agent's own position, including its current tile, are always added on
        // top of any area source.
        targets.AddRange(GetValidTargetsAroundArea(AIAgent.GetPosInGrid(), AIAgent, ref lastPos, zones, true, false, true));
        
        if (targets.Count == 0) {
            return null;
        }
        
        
        return targets;
    }
}


public class ACWalkToRandomZonePosition : ACWalkToRandomPosition {
    public ACWalkToRandomZonePosition(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) 
        : base(aiAgent, sfxData, bonusEquipment, "") {
        // Keeps the base weight of 4, set in ACWalkToRandomPosition.
        AddStateEffect("NPC_isBored", false, true);
    }

    protected override bool ValidateTargetable(IAITargetable targetable) {
        return false;
    }

    /// <summary>
    /// A jailed NPC may wander only in jail zones. Otherwise a ruling organization allows its owned
    /// zones whose walk mask matches the NPC's work group category, plus jail zones for a jailor;
    /// any other organization allows all its owned zones. Public structure zones are added next.
    /// For a non-clergy organization, nobles then lose chapel zones and everyone else loses church
    /// zones, which can also remove public zones. The caravan storage zone is added last, so it
    /// survives that removal.
    /// </summary>
    public static HashSet<Zone> GetAllowedZonesForWandering(AIAgent AIAgent) {
        ActiveNPC activeNPC = AIAgent.AIAgentType as ActiveNPC;
        HashSet<Zone> allowedZonesSet = new HashSet<Zone>();
        if (activeNPC.IsInJail()) {
            allowedZonesSet.UnionWith(CriminalityManager.instance.GetJailZones());
        } else {
            ActiveOrganization organization = activeNPC.GetActiveOrganization();
            if (organization.IsRulingOrganization()) {
                WorkGroupCategory walkMask = activeNPC.baseNPC.GetWorkGroupCategory();
                foreach (Zone zone in organization.GetOwnedZones()) {
                    // The check passes when any bit is shared. For example, a mask of 0b0101 and a
                    // category of 0b0100 share a bit, so the zone is allowed.
                    if ((zone.GetZoneAsset().demesneWorkGroupCategoryWalkMask & walkMask) != 0) {
                        allowedZonesSet.Add(zone);
                    }
                }
                if (activeNPC.worldNPC.IsJailorOfDemesne()) {
                    allowedZonesSet.UnionWith(CriminalityManager.instance.GetJailZones());
                }
            } else {
                allowedZonesSet.UnionWith(organization.GetOwnedZones());
            }

            allowedZonesSet.UnionWith(WorldManager.instance.zonesWithPublicStructures);

            if (!organization.IsClergyOrganization()) {
                if (activeNPC.worldNPC.IsNobleClass()) {
                    allowedZonesSet.ExceptWith(ClergyManager.instance.GetChapelZones());
                } else {
                    allowedZonesSet.ExceptWith(ClergyManager.instance.GetChurchZones());
                }
            }

            StructureBehavior.CaravanStorageBehavior caravanStorage = organization.GetCaravanStorage();
            if (caravanStorage != null) {
                Zone caravanStorageZone = caravanStorage.GetStructure().GetOwningZone();
                if (caravanStorageZone != null) {
                    allowedZonesSet.Add(caravanStorageZone);
                }
            }
        }
        return allowedZonesSet;
    }
    
    /// <summary>
    /// Returns up to 5 tiles from at most 20 random draws. Tiles are drawn with replacement, so the
    /// same tile can appear twice. A tile is kept only if it is in bounds, has nonzero NPC
    /// friction, can be reserved and has no agent on it. A zone with no tiles returns an empty
    /// list.
    /// </summary>
    public static List<IAITargetable> GetRandomTargetsFromZoneTiles(Zone closestZone) {
        List<IAITargetable> targets = new List<IAITargetable>();
        List<UnityEngine.Vector3Int> zoneTiles = new List<Vector3Int>(closestZone.GetZoneTiles());
        int failSafe = 0;
        while (zoneTiles.Count != 0 && targets.Count < 5 && failSafe < 20) {
            failSafe++;
            int randomIdx = Random.Range(0, zoneTiles.Count);
            UnityEngine.Vector3Int chosenTile = zoneTiles[randomIdx];
            if (WorldManager.IsWithinMapBoundaries(chosenTile) && WorldManager.instance.mapData[chosenTile.x, chosenTile.y].GetNPCFriction() != 0 
                && WorldManager.instance.mapData[chosenTile.x, chosenTile.y].locationTargetable.CanReserve() && !WorldManager.instance.IsAgentAtGridPos(chosenTile)) {
                targets.Add(WorldManager.instance.mapData[chosenTile.x, chosenTile.y].locationTargetable);
            }
        }
        return targets;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction) {
        Vector3Int agentPos = AIAgent.GetPosInGrid();
        HashSet<Zone> allowedZonesSet = GetAllowedZonesForWandering(AIAgent);
        List<IAITargetable> targets = new List<IAITargetable>();
        bool wealthyOrg;
        ActiveNPC activeNPC = AIAgent.AIAgentType as ActiveNPC;

        // Set only for a non-noble NPC whose organization's owner is Self. It makes the search
        // below prefer the nearest inn over the nearest private zone.
        wealthyOrg = activeNPC != null && activeNPC.GetWorldOrganization().GetOrganizationOwner() == OrganizationOwner.Self && !activeNPC.worldNPC.IsNobleClass();
        
        Zone agentCombinedZones = WorldManager.instance.mapData[agentPos.x, agentPos.y].zone;
        // The zone under the agent is tried first, but only if it is allowed.
        if (agentCombinedZones != null && allowedZonesSet.Contains(agentCombinedZones)) {
            targets = GetRandomTargetsFromZoneTiles(agentCombinedZones);
        }
        
        // Fallback tiles around the agent, including its own tile, are computed once before any
        // zone is removed from the set below.
        List<IAITargetable> fallbackTargets = GetValidTargetsAroundArea(agentPos, AIAgent, ref lastPos, allowedZonesSet, true, false, true);
        // Each pass removes at least one zone while the set is not empty, so the loop ends once
        // targets are found or the set runs out.
        while (allowedZonesSet.Count > 0 && targets.Count == 0) {
            Zone closestZone = null, closestPrivateZone = null, fallbackClosestZone = null;
            int lowestMagnitude = int.MaxValue, lowestInnMagnitude = int.MaxValue, lowestPrivateMagnitude = int.MaxValue;
            foreach (Zone zone in allowedZonesSet) {
                // Distance is squared to the zone pivot. For example, an agent at (10,10) and a
                // pivot at (13,14) give 9 + 16 = 25.
                int magnitude = (agentPos - zone.zonePivot).sqrMagnitude;
                if (magnitude < lowestMagnitude) {
                    lowestMagnitude = magnitude;
                    fallbackClosestZone = zone;
                }

                if (zone.GetZoneAsset().zoneName == ZoneName.Inn) {
                    if (magnitude < lowestInnMagnitude) {
                        lowestInnMagnitude = magnitude;
                        closestZone = zone;
                    }
                }
                if (!zone.GetZoneAsset().CanEnterFreely()) {
                    if (magnitude < lowestPrivateMagnitude) {
                        lowestPrivateMagnitude = magnitude;
                        closestPrivateZone = zone;
                    }
                }
            }

            // Wealthy agents try the nearest inn, and others the nearest zone that cannot be
            // entered freely. The zone tried is removed so a later pass does not pick it again.
            if (wealthyOrg) {
                if (closestZone != null) {
                    targets = GetRandomTargetsFromZoneTiles(closestZone);
                    allowedZonesSet.Remove(closestZone);
                }
            } else {
                if (closestPrivateZone != null) {
                    targets = GetRandomTargetsFromZoneTiles(closestPrivateZone);
                    allowedZonesSet.Remove(closestPrivateZone);
                }    
            }

            // If the preferred zone gave no tiles, the nearest allowed zone of any kind is tried
            // and removed next.
            if (targets.Count > 0 || fallbackClosestZone == null) {
                break;
            }
            targets = GetRandomTargetsFromZoneTiles(fallbackClosestZone);
            allowedZonesSet.Remove(fallbackClosestZone);

            if (targets.Count > 0) {
                break;
            }
        }

        // Zone tiles come first, followed by the fallback tiles around the agent.
        List<IAITargetable> allTargets = new List<IAITargetable>();
        allTargets.AddRange(targets);
        allTargets.AddRange(fallbackTargets);
        
        if (allTargets.Count == 0) {
            return null;
        }
        
        return allTargets;
    }
}

public class ACWalkToRandomPublicCelebrationZonePosition : ACWalkToRandomPosition {
    public ACWalkToRandomPublicCelebrationZonePosition(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) 
        : base(aiAgent, sfxData, bonusEquipment, "") {
        AddStateEffect("NPC_isBoredPublicCelebration", false, true);
    }
    
    protected override bool ValidateTargetable(IAITargetable targetable) {
        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node) {
        
        Zone celebrationZone = PublicCelebrationManager.instance.GetSelectedCelebrationZone();
        // No edge is offered while no celebration zone is selected.
        if (celebrationZone == null) { return null; }
        return base.TryCalculateContext(node);
    }

    /// <summary>
    /// Weighted pick in which the celebration zone counts as twice its tile count and each inn zone
    /// as its tile count. For example, a 10-tile celebration zone and inns of 5 and 15 tiles give
    /// weights 20, 5 and 15, a total of 40. A roll of 0–19 picks the celebration zone, 20–24 the
    /// first inn and 25–39 the second. The final return covers any roll not matched.
    /// </summary>
    private Zone RandomizeZoneToCelebrateAt(Zone celebrationZone, List<Zone> visitorZones) {
        int totalWeight = celebrationZone.GetZoneTilesCount() * 2;
        foreach (Zone zone in visitorZones) {
            totalWeight += zone.GetZoneTilesCount();
        }

        int pickedIdx = UnityEngine.Random.Range(0, totalWeight);
        totalWeight = celebrationZone.GetZoneTilesCount() * 2;
        if (pickedIdx < totalWeight) {
            return celebrationZone;
        }

        foreach (Zone zone in visitorZones) {
            totalWeight += zone.GetZoneTilesCount();
            if (pickedIdx < totalWeight) {
                return zone;
            }
        }

        return celebrationZone;
    }

    
    
    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction) {
        Zone celebrationZone = PublicCelebrationManager.instance.GetSelectedCelebrationZone();
        if (celebrationZone == null) { return null; }
        List<Zone> visitorZones = VisitorManager.instance.GetInnZones();
        
        
        HashSet<Zone> allowedZonesSet = new HashSet<Zone>();
        allowedZonesSet.Add(celebrationZone);
        allowedZonesSet.UnionWith(visitorZones);

        // Only tiles inside the celebration or inn zones are accepted for NPCs, and the agent's
        // own tile is not added.
        List<IAITargetable> targets = GetValidTargetsAroundArea(AIAgent.GetPosInGrid(), AIAgent, ref lastPos, allowedZonesSet, false, false, false);
        if (targets.Count == 0) {
            // When nothing nearby qualifies, a weighted zone is picked and its unreserved targets
            // are used instead.
            targets = TargetableUtils.GetValidNonReservedTargetInZone(RandomizeZoneToCelebrateAt(celebrationZone, visitorZones));
            if (targets.Count == 0) {
                return null;
            }
        }

        return targets;
    }

}


public class ACCoolDownFromFleeingAtNearbyPosition : ACWalkToRandomPosition {
    public override bool ActivityIsPenalisable => false;
    public ACCoolDownFromFleeingAtNearbyPosition(AIAgent aiAgent, ActivitySFXData sfxData,
        List<EquipmentName> bonusEquipment) 
        : base(aiAgent, sfxData, bonusEquipment, "") {
        AddStateEffect("Agent_cooldownFromFleeing", true, true);
        weight = 4;
    }

    protected override bool ValidateTargetable(IAITargetable targetable) {
        return false;
    }
    
    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction) {
        List<IAITargetable> targets = new List<IAITargetable>();
        // allowAllZones is true, so any zone is accepted. The agent's current tile is included,
        // letting the agent cool down where it stands.
        targets.AddRange(GetValidTargetsAroundArea(AIAgent.GetPosInGrid(), AIAgent, ref lastPos, new HashSet<Zone>(), true, true, true));
        
        if (targets.Count == 0) {
            return null;
        }
        
        
        return targets;
    }
}
