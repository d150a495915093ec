/*
 * Manages what an organization owns and who belongs to it: zones, loose targetables such as
 * corpses, trash piles and storage structures, NPC members and animal members. Adding or removing
 * a zone or member also updates the pooled inventory collections, the AI targetable registry,
 * family wealth, animal assignment and which blueprint tiers are buildable. Removing the last NPC
 * member of an ordinary organization dissolves it: its zones, animals, corpses, trash and
 * contracts are handed off or dropped, its tick listeners are detached and it is queued for
 * destruction. Each add or remove method returns early, or returns false, when the item is already
 * in, or not in, its collection, so a repeated call has no effect.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using OdinSerializer;

public partial class ActiveOrganization : ISerializable, IHasInventory, IResourceReserver, IDBItem, INotificationTarget, Debuffs.IDebuffModuleOwner<Debuffs.FamilyDebuffType> {
    //Fucntion.
    public bool AddZone(Zone zone) {
        // A zone that is already owned is ignored and false is returned, so its listeners,
        // collections and wealth are never counted twice.
        if (!allOwnedZones.Contains(zone)) {
            zone.OnTrackerChangedEvent.AddListener(OnTrackerChanged);

            // The zone's storage and bar inventories are merged into the organization-wide
            // collections, so searches for resources across the family see them.
            storageInventoryCollection.AddCollection(zone.storageCollection);
            barInventoryCollection.AddCollection(zone.barCollection);

            allOwnedZones.Add(zone);

            // Zones are also grouped by their asset's zone name, so several zones built from the
            // same asset share one list under one key.
            if (!allOwnedZonesAsDict.ContainsKey(zone.GetZoneAsset().zoneName)) {
                allOwnedZonesAsDict.Add(zone.GetZoneAsset().zoneName, new List<Zone>());
            }
            allOwnedZonesAsDict[zone.GetZoneAsset().zoneName].Add(zone);

            // Each targetable in the zone is registered with the zone as its source, which lets
            // RemoveZone unregister the same pairs later.
            List<IAITargetable> zoneTargetables = zone.GetTargetables();
            for (int i = 0; i < zoneTargetables.Count; i++) {
                AddAITargetableToFamily(zoneTargetables[i], zone);
            }

            // Animal zones also subscribe to capacity changes and trigger a reassignment of all
            // animals, through OnAnimalZoneAdded.
            if (zone.GetZoneBehaviour() is ZoneBehaviors.IAnimalZone) {
                OnAnimalZoneAdded(zone.GetZoneBehaviour() as ZoneBehaviors.IAnimalZone);
            }

            // The zone's current wealth is added to the world organization's running total before
            // the wealth status is recalculated.
            worldOrganization.totalLastDayFamilyWealth += zone.GetWealth();
            worldOrganization.UpdateFamilyWealthStatus();
            // Whatever resources already sit in the zone's storage count as a donation to the
            // family.
            AddDonationBuff(zone.storageCollection.GetInventory().GetExistingResourceContentAsList());

            // Members recompute their equipment priority, since the set of owned zones and storage
            // has changed.
            foreach (ActiveNPC member in activeFamilyMembers) {
                member.UpdateEquipmentPriority();
            }

            // A new zone can unlock a buildable tier. For each tier that CanBuildBuildableTier now
            // allows, blueprints parked as unrequested, both started ones and those in the
            // priority list, move into the buildable set and raise the buildable-added hook.
            foreach (BuildableTierName tier in System.Enum.GetValues(typeof(BuildableTierName))) {
                if (tier == BuildableTierName.Undefined)
                {
                    continue;
                }

                if (CanBuildBuildableTier(tier))
                {
                    // The loop runs over a copy because RemoveBlueprintFromFamilyUnrequested may
                    // change the list being walked, and changing a List during foreach throws.
                    foreach (Blueprint blueprint in new List<Blueprint>(nonBuildableUnrequestedBlueprints[tier].startedBlueprints))
                    {
                        RemoveBlueprintFromFamilyUnrequested(blueprint);
                        AddBlueprintToFamilyBuildables(blueprint);
                        OnBuildableBlueprintAdded(blueprint);
                    }

                    // Both the outer priority list and each item's blueprint list are copied, for
                    // the same reason as the started list above.
                    foreach (AvailableBlueprintsModule.BlueprintListItem blueprintListItem in new List<AvailableBlueprintsModule.BlueprintListItem>(nonBuildableUnrequestedBlueprints[tier].blueprintPriorityList))
                    {
                        foreach (Blueprint blueprint in new List<Blueprint>(blueprintListItem.blueprints))
                        {
                            RemoveBlueprintFromFamilyUnrequested(blueprint);
                            AddBlueprintToFamilyBuildables(blueprint);
                            OnBuildableBlueprintAdded(blueprint);
                        }
                    }
                }
            }

            return true;
        }

        return false;
    }

    public bool RemoveZone(Zone zone) {
        // This mirrors AddZone step by step. Only a zone that is currently owned is processed,
        // otherwise false is returned.
        if (allOwnedZones.Contains(zone)) {
            zone.OnTrackerChangedEvent.RemoveListener(OnTrackerChanged);

            storageInventoryCollection.RemoveCollection(zone.storageCollection);
            barInventoryCollection.RemoveCollection(zone.barCollection);

            allOwnedZones.Remove(zone);
            // The key is removed once its list is empty, so a zone name found in
            // allOwnedZonesAsDict always has at least one zone.
            allOwnedZonesAsDict[zone.GetZoneAsset().zoneName].Remove(zone);

            if (allOwnedZonesAsDict[zone.GetZoneAsset().zoneName].Count == 0) {
                allOwnedZonesAsDict.Remove(zone.GetZoneAsset().zoneName);
            }

            List<IAITargetable> zoneTargetables = zone.GetTargetables();
            for (int i = 0; i < zoneTargetables.Count; i++) {
                RemoveAITargetableFromFamily(zoneTargetables[i], zone);
            }

            if (zone.GetZoneBehaviour() is ZoneBehaviors.IAnimalZone) {
                OnAnimalZoneRemoved(zone.GetZoneBehaviour() as ZoneBehaviors.IAnimalZone);
            }

            // The zone's wealth as reported now is subtracted from the running family total.
            worldOrganization.totalLastDayFamilyWealth -= zone.GetWealth();
            worldOrganization.UpdateFamilyWealthStatus();
            // Resources left in the zone's storage count as seized from the family, the
            // counterpart of the donation buff in AddZone.
            AddSeizureBuff(zone.storageCollection.GetInventory().GetExistingResourceContentAsList());

            foreach (ActiveNPC member in activeFamilyMembers) {
                member.UpdateEquipmentPriority();
                // Each member is also told which zone left, so anything tied to that zone can be
                // let go.
                member.OnZoneRemovedFromFamilyAction(zone);
            }

            // Losing a zone can make a tier unbuildable. Its blueprints are then split by owner:
            // those whose owning zone belongs to this organization go back to the unrequested set,
            // and the rest are handed back through PurchaseBuildService.
            foreach (BuildableTierName tier in System.Enum.GetValues(typeof(BuildableTierName)))
            {
                if(tier == BuildableTierName.Undefined)
                {
                    continue;
                }
                if (!CanBuildBuildableTier(tier))
                {
                    foreach (Blueprint blueprint in new List<Blueprint>(buildableBlueprints[tier].startedBlueprints))
                    {
                        // With the null-conditional, a blueprint without an owning zone compares
                        // as not owned by this organization, so it takes the ReturnBuildService
                        // branch.
                        if(blueprint.GetOwningZone()?.GetZoneOwner() == this)
                        {
                            RemoveBlueprintFromFamilyBuildables(blueprint);
                            AddBlueprintToFamilyUnrequested(blueprint);
                            OnBuildableBlueprintRemoved(blueprint);
                        }
                        else
                        {
                            PurchaseBuildService.ReturnBuildService(blueprint);
                        }
                    }

                    foreach (AvailableBlueprintsModule.BlueprintListItem blueprintListItem in new List<AvailableBlueprintsModule.BlueprintListItem>(buildableBlueprints[tier].blueprintPriorityList))
                    {
                        foreach (Blueprint blueprint in new List<Blueprint>(blueprintListItem.blueprints))
                        {
                            if (blueprint.GetOwningZone()?.GetZoneOwner() == this)
                            {
                                RemoveBlueprintFromFamilyBuildables(blueprint);
                                AddBlueprintToFamilyUnrequested(blueprint);
                                OnBuildableBlueprintRemoved(blueprint);
                            }
                            else
                            {
                                PurchaseBuildService.ReturnBuildService(blueprint);
                            }
                        }
                    }
                }
            }

            return true;
        }

        return false;
    }

    public bool AddNonZoneTargetable(IAITargetable targetable) {
        // A targetable is added at most once. After the type-specific handling, every accepted
        // targetable is stored in nonZoneTargetables and registered with no zone.
        if (!nonZoneTargetables.Contains(targetable)) {
            // Only NPC agents feed the NPC inventory collection and have their agent's execution
            // ticket events forwarded to this organization.
            if (targetable is IAIAgentType && targetable is ActiveNPC) {
                npcInventoryCollection.AddTargetable(targetable);

                ((IAIAgentType)targetable).GetAgent().executionTicketAddedEvent.AddListener(OnAgentTicketAdded);
                ((IAIAgentType)targetable).GetAgent().executionTicketRemovedEvent.AddListener(OnAgentTicketRemoved);
            } else if (targetable is Trashpile) {
                trashInventoryCollection.AddTargetable(targetable);
            } else if (targetable is Corpse corpse) {
                if (corpse.agentType == AgentType.Animal) {
                    BaseAnimal animal = (BaseAnimal)corpse.mortalBase;
                    // The indexer expects animalCorpsesDict to already hold a list for this animal
                    // name, because no list is created here.
                    animalCorpsesDict[animal.animalName].Add(corpse);

                    onAnimalCorpseAddedToOrganization.Invoke(corpse);
                }
                else if (corpse.agentType == AgentType.NPC)
                {
                    npcCorpses.Add(corpse);
                }

                // Every corpse, animal or NPC, records this organization as its owner.
                corpse.SetOwningActiveOrganization(this);
            } else if(targetable is Structure structure) {
                // Caravan storage structures always join the storage pool. Bar storage joins it
                // only when it is a celebration bar, and then the bar's owner is set to this
                // organization.
                if(structure.GetStructureBehavior() is StructureBehavior.CaravanStorageBehavior ) {
                    storageInventoryCollection.AddTargetable(targetable);
                } else {
                    if(structure.GetStructureBehavior() is BarStorageStructureBehavior barStructure && barStructure.IsCelebrationBar()) {
                        storageInventoryCollection.AddTargetable(structure);
                        barStructure.SetBarOwner(this);
                    }
                }
            }

            nonZoneTargetables.Add(targetable);
            AddAITargetableToFamily(targetable, null);

            return true;
        }

        return false;
    }

    public bool RemoveNonZoneTargetable(IAITargetable targetable) {
        // Targetables not in nonZoneTargetables are ignored and false is returned.
        if (nonZoneTargetables.Contains(targetable)) {
            if (targetable is IAIAgentType) {
                if (targetable is ActiveNPC) {
                    npcInventoryCollection.RemoveTargetable(targetable);

                    ((IAIAgentType)targetable).GetAgent().executionTicketAddedEvent.RemoveListener(OnAgentTicketAdded);
                    ((IAIAgentType)targetable).GetAgent().executionTicketRemovedEvent.RemoveListener(OnAgentTicketRemoved);
                }
                else if(targetable is ActiveAnimal activeAnimal) {
                    if (IsRulingOrganization())
                    {
                        MarketManager.instance.RemoveWarehouseAllSold(activeAnimal.baseAnimal);
                    }
                }
            } else {
                if (targetable is Trashpile) {
                    trashInventoryCollection.RemoveTargetable(targetable);
                } else if (targetable is Corpse corpse) {
                    // An animal corpse is dropped from both the corpse list and the corpse sell
                    // list, its market entries are cleared, and sell-list listeners are notified
                    // before the removal event.
                    if (corpse.agentType == AgentType.Animal) {
                        BaseAnimal animal = corpse.mortalBase as BaseAnimal;
                        AnimalName animalName = animal.animalName;
                        animalCorpsesDict[animalName].Remove(corpse);
                        corpseAnimalSellDict[animalName].Remove(corpse);
                        MarketManager.instance.RemoveWarehouseAllSold(animal);
                        OnAnimalCorpseSellDictChanged.Invoke();
                        onAnimalCorpseRemovedFromOrganization.Invoke(corpse);
                    }
                    else if (corpse.agentType == AgentType.NPC)
                    {
                        npcCorpses.Remove(corpse);
                    }

                    // Ownership is cleared for both animal and NPC corpses.
                    corpse.SetOwningActiveOrganization(null);
                } 
                else if (targetable is Structure structure) {
                    if (structure.GetStructureBehavior() is StructureBehavior.CaravanStorageBehavior) {
                        storageInventoryCollection.RemoveTargetable(targetable);
                    } else {
                        // This mirrors AddNonZoneTargetable: only celebration bars were pooled, so
                        // only they are removed here and lose their owner.
                        if (structure.GetStructureBehavior() is BarStorageStructureBehavior barStructure && barStructure.IsCelebrationBar()) {
                            storageInventoryCollection.RemoveTargetable(structure);
                            barStructure.SetBarOwner(null);
                        }
                    }
                }
            }

            // The targetable leaves the set and the AI registry last, after its type-specific
            // cleanup.
            nonZoneTargetables.Remove(targetable);
            RemoveAITargetableFromFamily(targetable, null);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Unlike RemoveActiveMember, this has no duplicate guard of its own. AddNonZoneTargetable
    /// ignores a repeat, but activeFamilyMembers.Add runs regardless.
    /// </summary>
    public void AddActiveMember(ActiveNPC member) {
        AddAITargetablesToAgentType(member);
        AddNonZoneTargetable(member);
        activeFamilyMembers.Add(member);

        // Bed ownership is recomputed once the member is on the list, and again after the member's
        // goals and activities are reset.
        StructureBehavior.BedBehavior.RearrangeBedOwnership(this);
        member.AIAgent.ResetGoalAndActivities();
        StructureBehavior.BedBehavior.RearrangeBedOwnership(this);

        onActiveMemberAdded.Invoke(member);
        NPCManager.instance.OnActiveOrganizationMemberAdded.Invoke(this, member);
    }

    public void RemoveActiveMember(ActiveNPC member) {
        // Removal only goes ahead when the member is listed here and also reports this
        // organization as its own.
        if (!activeFamilyMembers.Contains(member) || member.GetActiveOrganization() != this) {
            return;
        }
        
        RemoveAITargetablesFromAgentType(member);
        RemoveNonZoneTargetable(member);
        activeFamilyMembers.Remove(member);

        member.AIAgent.ResetGoalAndActivities();
        // The member is taken out of its assigned work group, if it has one.
        member.GetAssignedWorkGroup()?.RemoveActiveMember(member);

        onActiveMemberRemoved.Invoke(member);
        NPCManager.instance.OnActiveOrganizationMemberRemoved.Invoke(this, member);
        StructureBehavior.BedBehavior.RearrangeBedOwnership(this);

        // The organization dissolves only when it has no NPC members left, is neither the clergy
        // nor the ruling organization, and NPCManager reports no members still to spawn for it.
        if (activeFamilyMembers.Count == 0 && !IsClergyOrganization() && !IsRulingOrganization() && !NPCManager.instance.HasSpawningMembersLeft(this)) {
            deliveryContracts.Clear();
            collectionContracts.Clear();

            // The zones are copied first because SetTenure(null) may remove each zone from this
            // organization while the loop runs.
            foreach (Zone zone in new List<Zone>(GetOwnedZones(false))) {
                zone.SetTenure(null);
            }

            // Only externally purchased builds are expected to remain in the buildable modules at
            // this point.
            ReturnExternalBuildingBlueprints();

            // The family animal dictionary and each list are copied because RemoveAnimalMember
            // changes them. Only animals that have an active animal are released and collected.
            foreach (KeyValuePair<AnimalName, List<WorldAnimal>> animalList in new Dictionary<AnimalName, List<WorldAnimal>>(worldOrganization.GetFamilyAnimalsDict())) {
                List<ActiveAnimal> aliveAnimalsList = new List<ActiveAnimal>();

                foreach (WorldAnimal worldAnimal in new List<WorldAnimal>(animalList.Value)) {
                    if (worldAnimal.HasActiveAnimal()) {
                        worldOrganization.RemoveAnimalMember(worldAnimal);
                        aliveAnimalsList.Add(worldAnimal.activeAnimal);
                    }
                }

                if (aliveAnimalsList.Count > 0) {
                    // When the family is leaving the village, its surviving animals form a new
                    // herd at the entry position. Otherwise each one joins the ruling
                    // organization's world organization.
                    if (decidedToLeaveVillage) {
                        AnimalManager.instance.CreateNewHerd(aliveAnimalsList, decidedToLeaveVillage ? entryPosition : aliveAnimalsList[0].GetPosInGrid(), decidedToLeaveVillage);
                    } else {
                        foreach  (ActiveAnimal activeAnimal in aliveAnimalsList) {
                            PlayerManager.instance.GetWorldRulingOrganization().AddAnimalMember(activeAnimal.worldAnimal);
                        }
                    }
                }
            }

            // RemoveNonZoneTargetable removes the corpse from npcCorpses, and i-- cancels the
            // loop's i++. Index 0 is processed each time until the list is empty; with two
            // corpses, i goes 0, -1, 0, -1 and then stops.
            for (int i = 0; i < npcCorpses.Count; i++) {
                Corpse corpse = npcCorpses[i];

                RemoveNonZoneTargetable(corpse);
                CorpseManager.instance.AddUnownedCorpse(corpse);

                i--;
            }

            // The same index-0 pattern empties each animal corpse list. Only the inner lists
            // shrink, while the dictionary being enumerated keeps its keys.
            foreach(KeyValuePair<AnimalName, List<Corpse>> corpsesList in animalCorpsesDict) {
                for (int i = 0; i < corpsesList.Value.Count; i++) {
                    Corpse corpse = corpsesList.Value[i];

                    RemoveNonZoneTargetable(corpse);
                    CorpseManager.instance.AddUnownedCorpse(corpse);

                    i--;
                }
            }

            // When a ruling organization exists, it inherits the trash piles and every ground
            // resource contract, and each contract is removed here before being added there.
            if(PlayerManager.instance.rulingActiveOrganization != null) {
                foreach(IAITargetable target in trashInventoryCollection.GetTargets()) {
                    ((Trashpile)target).SetOwningFamily(PlayerManager.instance.rulingActiveOrganization);
                }

                foreach(KeyValuePair<IAITargetable, GroundResourceContract> contractKVP in new Dictionary<IAITargetable, GroundResourceContract>(availableContracts)) {
                    RemoveContract(contractKVP.Key);
                    PlayerManager.instance.rulingActiveOrganization.AddContract(contractKVP.Value);
                }
            } else {
                // With no ruling organization, trash piles are removed. For each contract, the
                // reserved amounts are pulled out as a ticket and spent from the target's
                // inventory, which consumes those resources.
                foreach (IAITargetable target in trashInventoryCollection.GetTargets()) {
                    ((Trashpile)target).Remove();
                }

                foreach(KeyValuePair<IAITargetable, GroundResourceContract> contractTicket in new Dictionary<IAITargetable, GroundResourceContract>(availableContracts)) {
                    // The reserved-resource dictionary is copied before it is passed to
                    // ExtractSubTicketFromContract.
                    ResourceTicket ticket = ExtractSubTicketFromContract(contractTicket.Key, new Dictionary<ResourceName, int>(contractTicket.Value.ticket.reservedResources));
                    ((Inventory)contractTicket.Value.target.GetInventory()).SpendResources(ticket);
                }
            }

            // Caravan organizations get an extra hook once their last member is gone.
            if(organizationType == OrganizationType.Caravan) {
                OnCaravanFamilyLastMemberRemoved();
            }

            // All day, minute, hour and morning tick listeners and the NPCManager listeners are
            // detached, so the dissolved organization receives no further callbacks.
            GameManager.instance.onDayTick.RemoveListener(SocialOnDayTick);
            GameManager.instance.onDayTick.RemoveListener(OnDayTickTaxes);
            GameManager.instance.onDayTick.RemoveListener(OnDayTickMarket);
            GameManager.instance.onLateDayTick.RemoveListener(OnLateDayTick);
            GameManager.instance.onMinuteTick.RemoveListener(OnMinuteTick);
            GameManager.instance.onHourTick.RemoveListener(OnHourTick);
            GameManager.instance.onMorningStartTick.RemoveListener(OnMorningTick);

            NPCManager.instance.OnActiveOrganizationRemoved.RemoveListener(OnNPCFamilyDiedOrLeftMap);
            NPCManager.instance.OnWorldNPCDeathWithFamily.RemoveListener(OnWorldNPCDeathWithFamily);

            // The organization is not destroyed here. It is only marked in the organization
            // database to be destroyed.
            NPCManager.instance.activeOrganizationDB.MarkItemToBeDestroyed(this);
        }
    }

    /// <summary>
    /// Walks every tier's started and prioritized blueprints and returns each one this organization
    /// was hired to build externally. Any other blueprint still present is logged as an error and
    /// left in place.
    /// </summary>
    private void ReturnExternalBuildingBlueprints() {
        foreach (KeyValuePair<BuildableTierName, AvailableBlueprintsModule> kvp in buildableBlueprints) {
            AvailableBlueprintsModule buildableModule = kvp.Value;

            // The lists are copied because ReturnBuildService may remove the blueprint from the
            // module.
            foreach (Blueprint blueprint in new List<Blueprint>(buildableModule.startedBlueprints)) {
                if(blueprint.GetExternalBuilderOrganization() == this) {
                    PurchaseBuildService.ReturnBuildService(blueprint);
                }
                else {
                    Logger.LogAllError("Blueprint remaining was not external builder");
                }
            }

            foreach (AvailableBlueprintsModule.BlueprintListItem blueprintListItem in new List<AvailableBlueprintsModule.BlueprintListItem>(buildableModule.blueprintPriorityList)) {
                foreach (Blueprint blueprint in new List<Blueprint>(blueprintListItem.blueprints)) {
                    if (blueprint.GetExternalBuilderOrganization() == this) {
                        PurchaseBuildService.ReturnBuildService(blueprint);
                    }
                    else {
                        Logger.LogAllError("Blueprint remaining was not external builder");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clears the current goal and activities of every NPC member so the AI chooses again.
    /// </summary>
    public void ResetGoalAndActivitiesForNPCs() {
        foreach (ActiveNPC member in activeFamilyMembers) {
            member.AIAgent.ResetGoalAndActivities();
        }
    }

    private void AddAnimalToActiveDict(ActiveAnimal activeAnimal) {
        // Lists are created lazily, so the first animal of a species creates its key.
        if (!activeAnimalMemberDict.TryGetValue(activeAnimal.animalName, out List<ActiveAnimal> activeAnimalList)) {
            activeAnimalList = new List<ActiveAnimal>();
            activeAnimalMemberDict.Add(activeAnimal.animalName, activeAnimalList);
        }

        activeAnimalList.Add(activeAnimal);
    }

    /// <summary>
    /// Registers the animal's AI targetables, tracks it as a non-zone targetable and files it by
    /// species. It then resets its AI and tries to place animals of that species before raising the
    /// added event.
    /// </summary>
    public void AddActiveAnimalMember(ActiveAnimal activeAnimal) {
        AddAITargetablesToAgentType(activeAnimal);
        AddNonZoneTargetable(activeAnimal);
        AddAnimalToActiveDict(activeAnimal);

        activeAnimal.AIAgent.ResetGoalAndActivities();

        OnAnimalAdded(activeAnimal.animalName);

        onActiveAnimalAddedToOrganization.Invoke(activeAnimal);
    }

    public void RemoveActiveAnimalMember(ActiveAnimal activeAnimal) {
        // Only an animal listed under its own species is removed. Its egg bed is released and it
        // is dropped from both sell lists before it is unregistered.
        if (activeAnimalMemberDict.TryGetValue(activeAnimal.animalName, out List<ActiveAnimal> activeAnimalList) && activeAnimalList.Contains(activeAnimal)) {
            activeAnimal.eggBedBehavior?.FreeAsOwner(activeAnimal);
            normalAnimalSellDict[activeAnimal.animalName].Remove(activeAnimal);
            butcherAnimalSellDict[activeAnimal.animalName].Remove(activeAnimal);
            RemoveAITargetablesFromAgentType(activeAnimal);
            RemoveNonZoneTargetable(activeAnimal);
            OnAnimalSellDictChanged.Invoke();

            // The key is removed when its list becomes empty, matching the lazy creation in
            // AddAnimalToActiveDict.
            activeAnimalMemberDict[activeAnimal.animalName].Remove(activeAnimal);
            if (activeAnimalMemberDict[activeAnimal.animalName].Count == 0) {
                activeAnimalMemberDict.Remove(activeAnimal.animalName);
            }

            // An animal that sits in a zone is also taken out of that zone's animal list, and only
            // then are animals of its species reassigned.
            Zone zone = activeAnimal.GetZone();
            if (zone != null) {
                ((ZoneBehaviors.IAnimalZone)zone.GetZoneBehaviour()).RemoveAnimal(activeAnimal);
                OnAnimalRemoved(activeAnimal.animalName);
            }

            activeAnimal.AIAgent.ResetGoalAndActivities();
            onActiveAnimalRemovedFromOrganization.Invoke(activeAnimal);
        }
    }

    /// <summary>
    /// Adding an animal, removing one, or a zone's capacity change for a species all lead to the
    /// same reassignment of that species.
    /// </summary>
    private void OnAnimalAdded(AnimalName animalName) {
        TryAssignAnimals(animalName);
    }

    private void OnAnimalRemoved(AnimalName animalName) {
        TryAssignAnimals(animalName);
    }

    private void OnAnimalMaxValueChanged(AnimalName animalName) {
        TryAssignAnimals(animalName);
    }

    /// <summary>
    /// Pass assignAnimals as false to subscribe to capacity changes without reassigning animals
    /// right away.
    /// </summary>
    private void OnAnimalZoneAdded(ZoneBehaviors.IAnimalZone animalZone, bool assignAnimals = true) {
        animalZone.GetOnMaxChangedEvent().AddListener(OnAnimalMaxValueChanged);
        if (assignAnimals) {
            TryAssignAllAnimals();
        }
    }

    /// <summary>
    /// Every animal in the zone is released before all animals are reassigned to the zones that
    /// remain.
    /// </summary>
    private void OnAnimalZoneRemoved(ZoneBehaviors.IAnimalZone animalZone) {
        animalZone.GetOnMaxChangedEvent().RemoveListener(OnAnimalMaxValueChanged);
        List<ActiveAnimal> animalsInZone = animalZone.GetAnimalsInZone();
        for (int i = 0; i < animalsInZone.Count; i++)
        {
            animalZone.RemoveAnimal(animalsInZone[i]);
        }
        TryAssignAllAnimals();
    }

    /// <summary>
    /// Returns true when there is at least one living animal or one corpse of that species. The
    /// Count checks cover keys whose list has become empty.
    /// </summary>
    public bool FamilyOwnsActiveOrButcherableAnimal(AnimalName ofType) {
        if (activeAnimalMemberDict.ContainsKey(ofType) && activeAnimalMemberDict[ofType].Count > 0) {
            return true;
        }

        if (animalCorpsesDict.ContainsKey(ofType) && animalCorpsesDict[ofType].Count > 0) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// For a single species, this returns the internal list itself, so changes made by the caller
    /// affect the organization. For Undefined, it returns a new combined list of every species.
    /// </summary>
    public List<ActiveAnimal> GetActiveFamilyAnimals(AnimalName ofType = AnimalName.Undefined) {
        if (ofType != AnimalName.Undefined) {
            if (activeAnimalMemberDict.ContainsKey(ofType)) {
                return activeAnimalMemberDict[ofType];
            }
            else {
                return new List<ActiveAnimal>();
            }
        }
        else {
            List<ActiveAnimal> animalList = new List<ActiveAnimal>();

            foreach (List<ActiveAnimal> activeAnimals in activeAnimalMemberDict.Values) {
                animalList.AddRange(activeAnimals);
            }
            return animalList;
        }
    }

    /// <summary>
    /// Keeps animals that are not in the butcher-only age range, for one species or for all when
    /// ofType is Undefined. The result is always a new list.
    /// </summary>
    public List<ActiveAnimal> GetActiveFamilyAnimalOffsprings(AnimalName ofType = AnimalName.Undefined) {
        List<ActiveAnimal> animalList = new List<ActiveAnimal>();

        if (ofType == AnimalName.Undefined) {

            foreach (List<ActiveAnimal> activeAnimals in activeAnimalMemberDict.Values) {
                foreach (ActiveAnimal activeAnimal in activeAnimals) {
                    if (!activeAnimal.WithinAgeOnlyForButchering()) {
                        animalList.Add(activeAnimal);
                    }
                }
            }
        }
        else {
            if (activeAnimalMemberDict.ContainsKey(ofType)) {
                foreach (ActiveAnimal activeAnimal in activeAnimalMemberDict[ofType]) {
                    if (!activeAnimal.WithinAgeOnlyForButchering()) {
                        animalList.Add(activeAnimal);
                    }
                }
            }
        }

        return animalList;
    }

    /// <summary>
    /// Keeps animals that AvailableForButchering reports as ready, for one species or for all.
    /// </summary>
    public List<ActiveAnimal> GetActiveButcherableFamilyAnimals(AnimalName ofType = AnimalName.Undefined) {
        List<ActiveAnimal> animalList = new List<ActiveAnimal>();

        if (ofType == AnimalName.Undefined) {

            foreach (List<ActiveAnimal> activeAnimals in activeAnimalMemberDict.Values) {
                foreach (ActiveAnimal activeAnimal in activeAnimals) {
                    if (activeAnimal.AvailableForButchering()) {
                        animalList.Add(activeAnimal);
                    }
                }
            }
        }
        else {
            if (activeAnimalMemberDict.ContainsKey(ofType)) {
                foreach (ActiveAnimal activeAnimal in activeAnimalMemberDict[ofType]) {
                    if (activeAnimal.AvailableForButchering()) {
                        animalList.Add(activeAnimal);
                    }
                }
            }
        }

        return animalList;
    }

    /// <summary>
    /// Returns the live corpse dictionary, not a copy.
    /// </summary>
    public Dictionary<AnimalName, List<Corpse>> GetOrganizationCorpsesDict() {
        return animalCorpsesDict;
    }

    /// <summary>
    /// A corpse counts only if its decay percentage is strictly below the configured sell limit, so
    /// a corpse exactly at the limit is left out. For a specific species, that species must have a
    /// list in animalCorpsesDict.
    /// </summary>
    public List<Corpse> GetFamilyButcherableAnimalCorpses(AnimalName ofType = AnimalName.Undefined) {
        List<Corpse> corpses = new List<Corpse>();

        if (ofType == AnimalName.Undefined) {
            foreach (List<Corpse> corpseList in animalCorpsesDict.Values) {
                foreach (Corpse corpse in corpseList) {
                    if (corpse.GetDecayPercentage() < AnimalManager.instance.animalData.animalCorpseSellDecayAllowedPercentage) {
                        corpses.Add(corpse);
                    }
                }
            }
        }
        else {
            foreach (Corpse corpse in animalCorpsesDict[ofType]) {
                if (corpse.GetDecayPercentage() < AnimalManager.instance.animalData.animalCorpseSellDecayAllowedPercentage) {
                    corpses.Add(corpse);
                }
            }
        }

        return corpses;
    }

    /// <summary>
    /// The dictionary is new, but its lists are the same objects as the internal ones.
    /// </summary>
    public Dictionary<AnimalName, List<ActiveAnimal>> GetFamilyActiveAnimalsDict() {
        return new Dictionary<AnimalName, List<ActiveAnimal>>(activeAnimalMemberDict);
    }

    /// <summary>
    /// Goes through species whose asset is mountable and keeps animals that can be mounted. Animals
    /// already being ridden are skipped unless overrideMounted is true.
    /// </summary>
    public List<ActiveAnimal> GetAvailableMountableHorses(bool overrideMounted) {
        List<ActiveAnimal> mountableHorses = new List<ActiveAnimal>();
        foreach (KeyValuePair<AnimalName, List<ActiveAnimal>> animalList in GetFamilyActiveAnimalsDict()) {
            if (AnimalManager.instance.GetAnimalAsset(animalList.Key).isMountable) {
                foreach (ActiveAnimal activeAnimal in animalList.Value) {
                    if (activeAnimal.worldAnimal.CanBeMounted()) {
                        if (overrideMounted || !activeAnimal.worldAnimal.IsBeingMounted()) {
                            mountableHorses.Add(activeAnimal);
                        }
                    }
                }
            }
        }
        return mountableHorses;
    }

    public OrganizationOwner GetOrganizationOwner() {
        return organizationOwner;
    }

    /// <summary>
    /// Both player checks are answered by the world organization.
    /// </summary>
    public bool IsControlledOrOwnedByPlayer() {
        return worldOrganization.IsControlledOrOwnedByPlayer();
    }

    public bool IsControlledByPlayer() {
        return worldOrganization.IsControlledByPlayer();
    }

    public void RemoveTenuresAndConvertOwnershipToContracts()
    {
        // Only resources on the game settings' kept list are turned into contracts.
        List<ResourceName> keptResources = GameManager.instance.gameSettings.GetKeptResourcesAsKeyList();

        //Remove tenures
        List<Zone> zones = new List<Zone>();
        // allOwnedZones is copied first because SetTenure(null) below may remove the zone from it.
        foreach(Zone zone in allOwnedZones)
        {
            zones.Add(zone);
        }              
        foreach (Zone zone in zones)
        {
            foreach(IAITargetable target in zone.storageCollection.GetTargets())
            {
                Inventory inventory = (Inventory)target.GetInventory();

                Dictionary<ResourceName, Resource> allowedResources = inventory.GetAllowedResourceContent();
                List<ResourceCostTuple> subTicket = new List<ResourceCostTuple>();
                // For each kept resource with a free amount above zero, that whole free amount is
                // reserved. For example, 30 free kept wood and 0 free kept stone give a ticket for
                // wood 30 only.
                foreach (KeyValuePair<ResourceName, Resource> resourceKVP in allowedResources) {
                    int freeAmount = resourceKVP.Value.GetFreeAmount();
                    if(keptResources.Contains(resourceKVP.Key) && freeAmount > 0)
                    {
                        subTicket.Add(new ResourceCostTuple(resourceKVP.Key, freeAmount));
                    }
                }

                if(subTicket.Count > 0)
                {
                    // The reservation is made in this organization's name and kept as a ground
                    // resource contract on the storage target, so the resources stay claimed after
                    // the zone is released.
                    ResourceTicket ticket = inventory.ReserveResources(subTicket, this);
                    GroundResourceContract newContract = new GroundResourceContract
                    {
                        target = target,
                        ticket = ticket
                    };
                    AddContract(newContract);
                }                
            }

            // The tenure is dropped only after every storage target in the zone has been turned
            // into contracts.
            zone.SetTenure(null);
        }

        // Trash piles go through the same reserve-and-contract step as zone storage.
        foreach(IAITargetable target in trashInventoryCollection.GetTargets())
        {
            Inventory inventory = (Inventory)target.GetInventory();

            Dictionary<ResourceName, Resource> allowedResources = inventory.GetAllowedResourceContent();
            List<ResourceCostTuple> subTicket = new List<ResourceCostTuple>();
            foreach (KeyValuePair<ResourceName, Resource> resourceKVP in allowedResources) {
                int freeAmount = resourceKVP.Value.GetFreeAmount();
                if (keptResources.Contains(resourceKVP.Key) && freeAmount > 0) {
                    subTicket.Add(new ResourceCostTuple(resourceKVP.Key, freeAmount));
                }
            }

            if (subTicket.Count > 0) {
                ResourceTicket ticket = inventory.ReserveResources(subTicket, this);

                    GroundResourceContract newContract = new GroundResourceContract
                    {
                    target = target,
                    ticket = ticket
                    };
                    AddContract(newContract);            
            }
        }

        // Trash piles pass to the ruling organization only if one exists. Otherwise they keep
        // their current owner.
        if(PlayerManager.instance.rulingActiveOrganization != null)
        {
            foreach(IAITargetable target in trashInventoryCollection.GetTargets())
            {
                ((Trashpile)target).SetOwningFamily(PlayerManager.instance.rulingActiveOrganization);
            }
        }
    }
}
