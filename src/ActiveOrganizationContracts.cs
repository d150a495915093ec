/*
 * Keeps an organization's view of the world in step with what it owns. Targetables entering or
 * leaving the family are registered publicly when their zone shares them, sorted into one of three
 * blueprint queues, and passed to the member agents. Blueprints the family cannot build itself go
 * to a requested or unrequested queue, and requested ones carry an allocated fee. That fee later
 * moves into per-organization debt through AddBlueprintRegisteredForServicePayment and
 * MarkServiceFeesPaid. Ground, delivery and collection contracts are keyed dictionaries that merge
 * on create and shrink on reserve, each change raising an event, while a minute tick drives the
 * settle-or-leave decision whose timer RollLeaveTimer seeds.
 */
using Debuffs;
using OdinSerializer;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public partial class ActiveOrganization : ISerializable, IHasInventory, IResourceReserver, IDBItem, INotificationTarget, Debuffs.IDebuffModuleOwner<FamilyDebuffType>
{
    #region Engagement Contracts and Place Orders

    /// <summary>
    /// Sends a new targetable through its side registrations and then to member agents. Both
    /// shared-set checks need a non-null zone; with a null zone only the removal-mark and blueprint
    /// steps run before every member gets the target. A structure named in the zone's shared set is
    /// registered with WorldManager and not given to members, because AddAITargetablesToAgentType
    /// gives WorldManager's shared structures to agents. A shared decoration is registered but
    /// still given to members.
    /// </summary>
    public void AddAITargetableToFamily(IAITargetable target, Zone zone)
    {
        // True means the member loop at the end is skipped; only a shared structure sets it.
        bool propagateToAgent = false;
        if (zone != null)
        {
            Structure structure = target as Structure;
            if (structure != null)
            {
                // Called for every structure that has a zone, shared or not.
                structure.GetStructureBehavior().OnAddedToFamily(this);
                if (zone.GetSharedStructuresSet().Contains(structure.GetStructureAsset().structureName))
                {
                    WorldManager.instance.RegisterPublicStructure(structure);
                    propagateToAgent = true;
                }
            }
            else
            {
                Decoration decoration = target as Decoration;
                if (decoration != null)
                {
                    if (zone.GetSharedDecorationSet().Contains(decoration.GetDecorationAsset().decorationName))
                    {
                        WorldManager.instance.RegisterPublicDecoration(decoration);
                    }
                }
            }
        }
        // Objects that are already flagged for removal when they arrive join
        // objectsMarkedToBeRemoved, which ignores duplicates.
        IBuildableObject buildableObject = target as IBuildableObject;
        if (buildableObject != null && buildableObject.IsMarkedForRemoval())
        {
            AddObjectMarkedToBeRemoved(buildableObject);
        }

        Blueprint blueprint = target as Blueprint;
        if (blueprint != null)
        {
            // A link in which this organization is the external builder of a blueprint it now owns
            // is cleared first, so the checks below see only another organization as the builder.
            if (blueprint.ExternalBuildingActiveOrganization == this)
            {
                blueprint.SetBuilder(null);
            }
            BuildableTierName buildableTier = blueprint.GetBuildableTier();
            // Three-way split. A tier this family can build goes to buildableBlueprints. Otherwise
            // a blueprint with an external builder counts as requested for service and gets a fee,
            // and one without a builder is unrequested.
            if (CanBuildBuildableTier(buildableTier))
            {
                // When the family can build the blueprint itself, a builder from another
                // organization is dropped and the price deduction reset to zero before it is
                // queued.
                if (blueprint.ExternalBuildingActiveOrganization != null)
                {
                    blueprint.SetPriceDeductionForResources(0);
                    blueprint.SetBuilder(null);
                }
                AddBlueprintToFamilyBuildables(blueprint);
                OnBuildableBlueprintAdded(blueprint);
            }
            else if (blueprint.ExternalBuildingActiveOrganization != null)
            {
                AddBlueprintToFamilyRequested(blueprint);
            }
            else
            {
                AddBlueprintToFamilyUnrequested(blueprint);
            }
        }

        // Every NPC member and every animal in each animal list receive the target, unless it is a
        // shared structure.
        if (!propagateToAgent)
        {
            foreach (ActiveNPC activeMember in activeFamilyMembers)
            {
                activeMember.AddTargetable(target, zone);
            }
            foreach (var activeAnimalMemberList in activeAnimalMemberDict.Values)
            {
                foreach (var animalMember in activeAnimalMemberList)
                {
                    animalMember.AddTargetable(target, zone);
                }
            }
        }
    }

    /// <summary>
    /// Inverse of AddAITargetableToFamily. The blueprint queue is chosen again from the blueprint's
    /// current tier and ExternalBuildingActiveOrganization, so these must still match their values
    /// at add time for the right queue to be emptied. Unlike the add path, the builder link is left
    /// alone.
    /// </summary>
    public void RemoveAITargetableFromFamily(IAITargetable target, Zone zone)
    {
        bool propagateToAgent = false;
        if (zone != null)
        {
            Structure structure = target as Structure;
            if (structure != null)
            {
                structure.GetStructureBehavior().OnRemovedFromFamily(this, zone);
                if (zone.GetSharedStructuresSet().Contains(structure.GetStructureAsset().structureName))
                {
                    WorldManager.instance.DeregisterPublicStructure(structure);
                    propagateToAgent = true;
                }
            }
            else
            {
                Decoration decoration = target as Decoration;
                if (decoration != null)
                {
                    if (zone.GetSharedDecorationSet().Contains(decoration.GetDecorationAsset().decorationName))
                    {
                        WorldManager.instance.DeregisterPublicDecoration(decoration);
                    }
                }
            }
        }
        // Every buildable object is passed on whatever its mark; RemoveObjectMarkedToBeRemoved
        // does nothing when the object isn't listed.
        IBuildableObject buildableObject = target as IBuildableObject;
        if (buildableObject != null)
        {
            RemoveObjectMarkedToBeRemoved(buildableObject);
        }

        Blueprint blueprint = target as Blueprint;
        if (blueprint != null)
        {
            BuildableTierName buildableTier = blueprint.GetBuildableTier();
            if (CanBuildBuildableTier(buildableTier))
            {
                RemoveBlueprintFromFamilyBuildables(blueprint);
                OnBuildableBlueprintRemoved(blueprint);
            }
            else if (blueprint.ExternalBuildingActiveOrganization != null)
            {
                RemoveBlueprintFromFamilyRequested(blueprint);
            }
            else
            {
                RemoveBlueprintFromFamilyUnrequested(blueprint);
            }
        }

        if (!propagateToAgent)
        {
            foreach (ActiveNPC activeMember in activeFamilyMembers)
            {
                activeMember.RemoveTargetable(target, zone);
            }
            foreach (var activeAnimalMemberList in activeAnimalMemberDict.Values)
            {
                foreach (var animalMember in activeAnimalMemberList)
                {
                    animalMember.RemoveTargetable(target, zone);
                }
            }
        }
    }

    /// <summary>
    /// Gives an agent type everything the family knows: each owned zone's targetables tagged with
    /// that zone, then non-zone targetables and the world's shared structures with a null zone.
    /// Shared structures reach agents by this path, which matches the skip in
    /// AddAITargetableToFamily.
    /// </summary>
    public void AddAITargetablesToAgentType(IAIAgentType agentType)
    {
        foreach (Zone zone in allOwnedZones)
        {
            List<IAITargetable> targetables = zone.GetTargetables();
            foreach (IAITargetable target in targetables)
            {
                agentType.AddTargetable(target, zone);
            }
        }
        foreach (IAITargetable nonZoneTargetable in nonZoneTargetables)
        {
            agentType.AddTargetable(nonZoneTargetable, null);
        }
        foreach (Structure sharedStructure in WorldManager.instance.GetSharedStructures())
        {
            agentType.AddTargetable(sharedStructure, null);
        }
    }

    /// <summary>
    /// Exact inverse of AddAITargetablesToAgentType, walking the same three sources.
    /// </summary>
    public void RemoveAITargetablesFromAgentType(IAIAgentType agentType)
    {
        foreach (Zone zone in allOwnedZones)
        {
            List<IAITargetable> targetables = zone.GetTargetables();
            foreach (IAITargetable target in targetables)
            {
                agentType.RemoveTargetable(target, zone);
            }
        }
        foreach (IAITargetable nonZoneTargetable in nonZoneTargetables)
        {
            agentType.RemoveTargetable(nonZoneTargetable, null);
        }
        foreach (Structure sharedStructure in WorldManager.instance.GetSharedStructures())
        {
            agentType.RemoveTargetable(sharedStructure, null);
        }
    }

    /// <summary>
    /// Returns the live list, so callers that add to it directly bypass the duplicate check in
    /// AddObjectMarkedToBeRemoved.
    /// </summary>
    public List<IBuildableObject> GetObjetsMarkedToBeRemoved()
    {
        return objectsMarkedToBeRemoved;
    }

    public void AddObjectMarkedToBeRemoved(IBuildableObject buildableObject)
    {
        if (!objectsMarkedToBeRemoved.Contains(buildableObject))
        {
            objectsMarkedToBeRemoved.Add(buildableObject);
        }
    }

    /// <summary>
    /// Unmarking also interrupts each reserving agent whose current plan step runs an
    /// ACRemoveStructure activity, so no agent keeps removing an object that is no longer marked.
    /// Objects that are not listed are ignored and no agent is touched.
    /// </summary>
    public void RemoveObjectMarkedToBeRemoved(IBuildableObject buildableObject)
    {
        if (objectsMarkedToBeRemoved.Contains(buildableObject))
        {
            objectsMarkedToBeRemoved.Remove(buildableObject);
            foreach (AIAgent reserver in buildableObject.GetReservers())
            {
                if (reserver.CAPlanStep != null && reserver.CAPlanStep.activity is ACRemoveStructure)
                {
                    reserver.InterruptCurrentPlan();
                }
            }
        }
    }

    #endregion

    #region Familiy Inventory
    public List<IAITargetable> GetNonZoneTargetables() {
        return nonZoneTargetables;
    }

    public IInventoryView GetInventory() {
        return allInventoryCollection.GetInventory();
    }

    /// <summary>
    /// Clergy organizations use the shared clergy icon; otherwise the head's preview sprite is
    /// used, or null when there is no head.
    /// </summary>
    public Sprite GetInventoryIcon() {
        if (worldOrganization.IsClergyOrganization()) {
            return ClergyManager.instance.GetClergyIcon();
        }
        return headOfOrganization?.baseNPC.GetPreviewSprite();
    }

    public string GetInventoryOwnerName() {
        return organizationName;
    }
    #endregion

    #region Others
    /// <summary>
    /// The numeric id gets a fixed prefix, e.g. id 42 yields "NPCF_42".
    /// </summary>
    public string GetID() {
        return "NPCF_" + id.ToString();
    }

    public int GetNumID() {
        return id;
    }

    /// <summary>
    /// Noble families keep their world organization in the database; for every other type it is
    /// queued for destruction.
    /// </summary>
    public void OnPrepareDestroyDBItem() {
        if (!worldOrganization.IsNobleFamily()) {
            NPCManager.instance.worldOrganizationDB.MarkItemToBeDestroyed(worldOrganization);
        }
    }
    /// <summary>
    /// Tears the organization down. The loop removes the first owned zone until the list is empty,
    /// so it relies on RemoveZone taking that zone out of allOwnedZones; otherwise it would never
    /// end.
    /// </summary>
    public void OnDestroyDBItem() {
        while (allOwnedZones.Count != 0) {
            RemoveZone(allOwnedZones[0]);
        }
        List<ActiveAnimal> animals = GetActiveFamilyAnimals(AnimalName.Undefined);
        foreach (var animal in animals) {
            animal.AIAgent.Shutdown();
        }
        // Members are iterated over a copy, which keeps the loop valid if Shutdown changes
        // activeFamilyMembers.
        List<ActiveNPC> activeMembers = new List<ActiveNPC>(activeFamilyMembers);
        foreach (var activeMember in activeMembers) {
            activeMember.AIAgent.Shutdown();
        }
        foreach (var item in trashInventoryCollection.GetTargets()) {
            ((Trashpile)item).Remove();
        }
        if (MarketManager.instance.sellingVillageOrganizations.Contains(this)) {
            MarketManager.instance.sellingVillageOrganizations.Remove(this);
        }
        // All tick listeners and event subscriptions are detached before the removal events fire.
        // The world and base organizations are cleared last, so listeners still see a linked
        // organization.
        OrganizationAIOrchestrator.OnRemoved();
        GameManager.instance.onDayTick.RemoveListener(SocialOnDayTick);
        GameManager.instance.onDayTick.RemoveListener(OnDayTickTaxes);
        GameManager.instance.onDayTick.RemoveListener(OnDayTickMarket);
        GameManager.instance.onLateDayTick.RemoveListener(OnLateDayTick);
        GameManager.instance.onMinuteTick.RemoveListener(OnMinuteTick);
        GameManager.instance.onMorningStartTick.RemoveListener(OnMorningTick);
        GameManager.instance.onHourTick.RemoveListener(OnHourTick);
        allInventoryCollection.GetInventory().GetOnResourcesSpentEvent().RemoveListener(OnFamilyResourceSpent);
        // This object's own handler is detached before the event is raised, so
        // OnNPCFamilyDiedOrLeftMap does not run for its own removal.
        NPCManager.instance.OnActiveOrganizationRemoved.RemoveListener(OnNPCFamilyDiedOrLeftMap);
        NPCManager.instance.OnActiveOrganizationRemoved.Invoke(this);
        OnAllFamilyMembersRemoved.Invoke(this);
        SetWorldOrganization(null);
        SetBaseOrganization(null);
    }
	#endregion

	#region Resource Reserver
	/// <summary>
	/// Always reports sub-reservers. GetSubReservers returns a new list of the active members, so
	/// callers can change it without touching activeFamilyMembers.
	/// </summary>
	public bool HasSubReservers()
    {
        return true;
    }

    public List<IResourceReserver> GetSubReservers() {
        return new List<IResourceReserver>(activeFamilyMembers);
    }

    public ActiveOrganization GetActiveOrganization()
    {
        return this;
    }
	#endregion
	#region Buildable Tier Assignment
	/// <summary>
	/// A tier tied to a zone asset is buildable only when at least one owned zone uses that exact
	/// asset.
	/// </summary>
	public bool CanBuildBuildableTier(BuildableTierName buildableTier)
    {
        BuildableTierDefinition buildableTierDefinition = BuildManager.instance.GetBuildableTierDefinitions()[buildableTier];
        if (buildableTierDefinition.builtByZone == null)
        {
            // if not built by a specific zone, then anyone can build it.
            return true;
        }
        foreach (Zone ownedZone in allOwnedZones)
        {
            if (ownedZone.GetZoneAsset() == buildableTierDefinition.builtByZone)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Among owned zones with the tier's builder asset, picks the one whose pivot is nearest the
    /// position by squared distance, which orders the same as true distance. E.g. offsets (3,4,0)
    /// and (1,1,0) give 25 and 2, so the second wins; on a tie the earlier zone stays. Returns null
    /// both for tiers without a builder zone and when no owned zone matches.
    /// </summary>
    public Zone GetClosestZoneForBuildBuildableTier(BuildableTierName buildableTier, Vector3Int vector3Int)
    {
        BuildableTierDefinition buildableTierDefinition = BuildManager.instance.GetBuildableTierDefinitions()[buildableTier];
        if (buildableTierDefinition.builtByZone == null)
        {
            // if not built by a specific zone, then no zone is relevant to be selected.
            return null;
        }
        Zone closest = null;
        int closestDist = int.MaxValue;
        foreach (Zone ownedZone in allOwnedZones)
        {
            if (ownedZone.GetZoneAsset() != buildableTierDefinition.builtByZone)
            {
                continue;
            }
            int dist = (ownedZone.zonePivot - vector3Int).sqrMagnitude;

            if (closest == null || dist < closestDist)
            {
                closest = ownedZone;
                closestDist = dist;
            }
        }
        return closest;
    }

    /// <summary>
    /// Buildable blueprints refresh their tilemap visuals on add and remove; the two non-buildable
    /// queues do not.
    /// </summary>
    public void AddBlueprintToFamilyBuildables(Blueprint blueprint)
    {
        buildableBlueprints[blueprint.GetBuildableTier()].AddBlueprint(blueprint);
        blueprint.UpdateTilemapVisuals();
    }

    public void RemoveBlueprintFromFamilyBuildables(Blueprint blueprint)
    {
        buildableBlueprints[blueprint.GetBuildableTier()].RemoveBlueprint(blueprint);
        blueprint.UpdateTilemapVisuals();
    }

    public void AddBlueprintToFamilyUnrequested(Blueprint blueprint)
    {
        nonBuildableUnrequestedBlueprints[blueprint.GetBuildableTier()].AddBlueprint(blueprint);
    }

    public void RemoveBlueprintFromFamilyUnrequested(Blueprint blueprint)
    {
        nonBuildableUnrequestedBlueprints[blueprint.GetBuildableTier()].RemoveBlueprint(blueprint);
    }

    /// <summary>
    /// Queues the blueprint as requested and records the fee owed to its builder. If the
    /// blueprint's inventory already holds any resource, GetPriceForBuildingBlueprint sets the
    /// price; otherwise GetPriceForBuildingBlueprintWithResources does. The blueprint's deduction
    /// is then subtracted and the result floored at zero, e.g. price 100 with deduction 30 gives
    /// 70, and deduction 120 gives 0.
    /// </summary>
    public void AddBlueprintToFamilyRequested(Blueprint blueprint)
    {
        nonBuildableRequestedBlueprints[blueprint.GetBuildableTier()].AddBlueprint(blueprint);
        int feeOwed = 0;
        // if we have resources invested, we act as if we need to refund the full amount
        if (blueprint.GetInventory().GetExistingResourceContent().Count > 0)
        {
            feeOwed = Mathf.Max(0, PurchaseBuildService.GetPriceForBuildingBlueprint(blueprint.GetBuildableTier(), blueprint.GetBuildableObjectAsset()) - blueprint.GetPriceDeductionForResources());
        }
        else
        {
            feeOwed = Mathf.Max(0, PurchaseBuildService.GetPriceForBuildingBlueprintWithResources(blueprint.GetBuildableTier(), blueprint.GetBuildableObjectAsset()) - blueprint.GetPriceDeductionForResources());
        }
        allocatedServiceFees.Add(blueprint, feeOwed);
        OnServiceFeeUpdated.Invoke(this);
    }

    public void RemoveBlueprintFromFamilyRequested(Blueprint blueprint)
    {
        nonBuildableRequestedBlueprints[blueprint.GetBuildableTier()].RemoveBlueprint(blueprint);
        allocatedServiceFees.Remove(blueprint);
        OnServiceFeeUpdated.Invoke(this);
    }

    /// <summary>
    /// Moves a blueprint between the two non-buildable queues; the requested side also allocates or
    /// drops its fee and raises OnServiceFeeUpdated.
    /// </summary>
    public void MarkBlueprintRegisteredForService(Blueprint blueprint)
    {
        RemoveBlueprintFromFamilyUnrequested(blueprint);
        AddBlueprintToFamilyRequested(blueprint);
    }

    public void MarkBlueprintUnregisteredForService(Blueprint blueprint)
    {
        RemoveBlueprintFromFamilyRequested(blueprint);
        AddBlueprintToFamilyUnrequested(blueprint);
    }

    /// <summary>
    /// Records a payment toward a blueprint built by serviceActiveOrganization. The blueprint's
    /// allocated fee drops by the amount, floored at zero, while the full amount is added to that
    /// builder's entry in tomorrowAccumulatedServiceFees. E.g. allocated 70 and amount 50 leave 20
    /// allocated and 50 accumulated; amount 90 leaves 0 and 90. A zero amount returns before any
    /// event fires.
    /// </summary>
    public void AddBlueprintRegisteredForServicePayment(ActiveOrganization serviceActiveOrganization, int amount, Blueprint blueprint)
    {
        if (amount == 0) {
            return;
        }
        if (allocatedServiceFees.ContainsKey(blueprint))
        {
            allocatedServiceFees[blueprint] = Mathf.Max(allocatedServiceFees[blueprint] - amount, 0);
        }
        if (!tomorrowAccumulatedServiceFees.ContainsKey(serviceActiveOrganization))
        {
            tomorrowAccumulatedServiceFees.Add(serviceActiveOrganization, amount);
        }
        else
        {
            tomorrowAccumulatedServiceFees[serviceActiveOrganization] += amount;
        }
        OnServiceFeeUpdated.Invoke(this);
        serviceActiveOrganization.OnServiceDebtUpdated.Invoke(serviceActiveOrganization);
    }

    public Dictionary<ActiveOrganization, int> GetCurrentServiceFees()
    {
        return currentServiceFees;
    }

    /// <summary>
    /// Sums what this organization owes: current debts, tomorrow's accumulation and fees still
    /// allocated to requested blueprints. A ruling organization also adds the construction fees of
    /// unowned requested Woodworking and Architect blueprints, counting only those whose external
    /// builder is this organization.
    /// </summary>
    public int GetTotalServiceFeeDebt()
    {
        int total = 0;
        foreach (var kvp in currentServiceFees)
        {
            total += kvp.Value;
        }
        foreach (var kvp in tomorrowAccumulatedServiceFees)
        {
            total += kvp.Value;
        }
        foreach (var kvp in allocatedServiceFees)
        {
            total += kvp.Value;
        }
        if (IsRulingOrganization())
        {
            foreach (var kvp in WorldManager.instance.unownedNonBuildableRequestedBlueprints)
            {
                if (kvp.Key == BuildableTierName.Woodworking || kvp.Key == BuildableTierName.Architect)
                {
                    total = AddFeeFromBlueprintList(total, kvp.Value.prioritizedBlueprintDict);
                    total = AddFeeFromBlueprintList(total, kvp.Value.blueprintDict);
                }
            }
        }
        return total;
    }

    /// <summary>
    /// Sums what others owe this organization as a builder. It scans every settlement-owned
    /// organization for current and tomorrow fees keyed by this organization, and for allocated
    /// fees on blueprints it builds. It then adds unowned Woodworking and Architect blueprints
    /// built by this organization.
    /// </summary>
    public int GetTotalServiceFeeOwed()
    {
        int total = 0;
        foreach (ActiveOrganization team in NPCManager.instance.activeOrganizationDB.GetAllOrganizationsOfOwner(OrganizationOwner.Settlement))
        {
            foreach (var kvp in team.currentServiceFees)
            {
                if (kvp.Key == this)
                {
                    total += kvp.Value;
                }
            }
            foreach (var kvp in team.tomorrowAccumulatedServiceFees)
            {
                if (kvp.Key == this)
                {
                    total += kvp.Value;
                }
            }
            foreach (var kvp in team.allocatedServiceFees)
            {
                if (kvp.Key.ExternalBuildingActiveOrganization == this)
                {
                    total += kvp.Value;
                }
            }
        }
        foreach (var kvp in WorldManager.instance.unownedNonBuildableRequestedBlueprints)
        {
            if (kvp.Key == BuildableTierName.Woodworking || kvp.Key == BuildableTierName.Architect)
            {
                total = AddFeeFromBlueprintList(total, kvp.Value.prioritizedBlueprintDict);
                total = AddFeeFromBlueprintList(total, kvp.Value.blueprintDict);
            }
        }
        return total;
    }

    /// <summary>
    /// Adds GetConstructionFee for each blueprint in every list item whose external builder is this
    /// organization, and returns the new running total.
    /// </summary>
    private int AddFeeFromBlueprintList(int total, Dictionary<IBuildableObjectAsset, AvailableBlueprintsModule.BlueprintListItem> blueprintDict)
    {
        foreach (var kvp in blueprintDict)
        {
            foreach (var blueprint in kvp.Value.blueprints)
            {
                if (blueprint.ExternalBuildingActiveOrganization != this)
                {
                    continue;
                }
                total += blueprint.GetConstructionFee();
            }

        }
        return total;
    }

    /// <summary>
    /// Lowers the current debt to the given organization. Once the debt reaches zero or below the
    /// entry is removed, so an overpayment is dropped rather than kept, e.g. a debt of 40 paid with
    /// 50 removes the entry. Unknown creditors are ignored with no events, and tomorrow's
    /// accumulated fees are not touched.
    /// </summary>
    public void MarkServiceFeesPaid(ActiveOrganization activeOrganization, int amount)
    {
        if (currentServiceFees.ContainsKey(activeOrganization))
        {
            currentServiceFees[activeOrganization] -= amount;
            if (currentServiceFees[activeOrganization] <= 0)
            {
                currentServiceFees.Remove(activeOrganization);
            }
            OnServiceFeeUpdated.Invoke(this);
            activeOrganization.OnServiceDebtUpdated.Invoke(activeOrganization);
        }
    }

    public bool HasInn()
    {
        foreach (Zone ownedZone in GetOwnedZones(false))
        {
            if (ownedZone.GetZoneBehaviour() is ZoneBehaviors.InnBehavior)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True as soon as one owned zone uses an asset in BuildManager's builder-zone set.
    /// </summary>
    public bool HasBuilderZone()
    {
        HashSet<ZoneAsset> builderZones = BuildManager.instance.GetBuilderZoneAssets();
        foreach (Zone ownedZone in allOwnedZones)
        {
            if (builderZones.Contains(ownedZone.GetZoneAsset()))
            {
                return true;
            }
        }
        return false;
    }
    #endregion

    public bool IsSubjectivelyWealthy()
    {
        return worldOrganization.IsSubjectivelyWealthy();
    }

    public void UpdateEquipmentPriority()
    {
        // force update NPCs' priority
        foreach (ActiveNPC activeMember in activeFamilyMembers)
        {
            activeMember.UpdateEquipmentPriority();
        }
    }

    public WealthClass GetWealthClass() {
        return worldOrganization.GetWealthClass();
    }

    /// <summary>
    /// Reports the world organization's total from the previous day, not the current inventory.
    /// </summary>
    public int GetWealth()
    {
        return worldOrganization.totalLastDayFamilyWealth;
    }

    #region Ground Contracts

    /// <summary>
    /// Takes over a ground contract. The ticket's reserver owner becomes this organization, and
    /// contractAddedEvent is raised with the incoming reserved resources. A contract for a target
    /// already present has its ticket merged into the existing one through the inventory's
    /// CombineTickets. The incoming contract object itself is kept only when the target is new.
    /// </summary>
    public void AddContract(GroundResourceContract contract)
    {
        // Update reserver active owner when transfer reservation from one another.
        if (contract.ticket.reserverOwner != this)
        {
            contract.ticket.reserverOwner = this;
        }

        contractAddedEvent.Invoke(contract.ticket.reservedResources);
        if (availableContracts.TryGetValue(contract.target, out GroundResourceContract existingContract))
        {
            // Merge tickets if this is an existing contract
            existingContract.ticket = CombineTickets(existingContract.ticket, contract.ticket);
        }
        else
        {
            // Other wise create new contract
            availableContracts.Add(contract.target, contract);
        }
    }

    /// <summary>
    /// The event reads the stored contract before removal, so the key must be present; it carries
    /// the full reserved resources.
    /// </summary>
    public void RemoveContract(IAITargetable contractKey)
    {
        contractRemovedEvent.Invoke(availableContracts[contractKey].ticket.reservedResources);
        availableContracts.Remove(contractKey);
    }

    /// <summary>
    /// Splits toExtract out of the contract's ticket through the owning inventory's DivideTicket.
    /// When DivideTicket returns true the contract is dropped. The removed event always carries the
    /// requested toExtract.
    /// </summary>
    public ResourceTicket ExtractSubTicketFromContract(IAITargetable target, Dictionary<ResourceName, int> toExtract)
    {
        ResourceTicket subTicket;
        GroundResourceContract existingContract = availableContracts[target];
        if (((Inventory)existingContract.ticket.inventoryOwner.GetInventory()).DivideTicket(existingContract.ticket, toExtract, out subTicket))
        {
            availableContracts.Remove(target);
        }
        
        contractRemovedEvent.Invoke(toExtract);
        return subTicket;
    }

    public ResourceTicket CombineTickets(ResourceTicket ticketA, ResourceTicket ticketB)
    {
        return ((Inventory)ticketA.inventoryOwner.GetInventory()).CombineTickets(ticketA, ticketB);
    }

    #endregion

    #region Delivery Contracts

    /// <summary>
    /// Adds resources to the pending delivery for a destination, merging into an existing contract
    /// for it. A destination that is null or has no members is replaced by the ruling organization,
    /// unless it already is the ruling one or this is a Delivery organization, in which case
    /// nothing is recorded. A new contract stores the passed dictionary itself, so later merges and
    /// reservations change the caller's dictionary; toStorages applies only on creation.
    /// </summary>
    public void CreateDeliveryContract(ActiveOrganization activeOrganization, Dictionary<ResourceName, int> resources, bool toStorages)
    {
        // Never deliver to an active org with no one in it
        if (activeOrganization == null || activeOrganization.worldOrganization == null || activeOrganization.worldOrganization.GetMembers().Count == 0) {
            if (activeOrganization == PlayerManager.instance.rulingActiveOrganization || organizationType == OrganizationType.Delivery) {
                return;
            }
            activeOrganization = PlayerManager.instance.rulingActiveOrganization;
        }

        if (deliveryContracts.ContainsKey(activeOrganization))
        {
            Utils.AccumulateResourcesToDict(deliveryContracts[activeOrganization].deliveryResources, resources);
        }
        else
        {
            DeliveryContract newContract = new DeliveryContract();
            newContract.DeliverToActiveOrganization = activeOrganization;
            newContract.deliveryResources = resources;
            newContract.isDeliverdToStorages = toStorages;
            deliveryContracts.Add(activeOrganization, newContract);
        }
        organizationDeliveryContractsCreated.Invoke(activeOrganization, resources);
    }


    
    /// <summary>
    /// Subtracts each delivered amount, removes resources that reach exactly zero and then the
    /// whole contract once it is empty. E.g. 10 wood minus 4 leaves 6, and reserving 6 more removes
    /// wood. An amount pushed below zero stays in the dictionary. A missing contract only logs an
    /// error, with no event.
    /// </summary>
    public void ReserveFromDeliveryContract(ActiveOrganization activeOrganization, List<ResourceCostTuple> deliveredItems)
    {
        if (deliveryContracts.TryGetValue(activeOrganization, out DeliveryContract contract))
        {
            foreach (var item in deliveredItems)
            {
                contract.deliveryResources[item.first] -= item.second;
                if (contract.deliveryResources[item.first] == 0)
                {
                    contract.deliveryResources.Remove(item.first);
                }
            }
            if (contract.deliveryResources.Count == 0)
            {
                deliveryContracts.Remove(activeOrganization);
            }
            organizationDeliveryContractsRemoved.Invoke(activeOrganization, deliveredItems);
        }
        else
        {
            Logger.LogAllError("Error in reservation for delivery contract");
        }
    }

    /// <summary>
    /// Returning a reservation goes through CreateDeliveryContract, so it merges again and the
    /// redirect for a missing or empty destination applies again.
    /// </summary>
    public void FreeFromDeliveryContract(ActiveOrganization activeOrganization, Dictionary<ResourceName, int> deliveryContractReservation, bool deliverIntoStorages)
    {
        CreateDeliveryContract(activeOrganization, deliveryContractReservation, deliverIntoStorages);
    }
    #endregion

    #region Collection Contracts
    /// <summary>
    /// Same merge as delivery contracts, but a missing or memberless source is skipped with no
    /// redirect. It raises the delivery-created event too.
    /// </summary>
    public void CreateCollectionContract(ActiveOrganization activeOrganization, Dictionary<ResourceName, int> resources)
    {
        if (activeOrganization == null || activeOrganization.worldOrganization == null || activeOrganization.worldOrganization.GetMembers().Count == 0) {
            return;
        }

        if (collectionContracts.ContainsKey(activeOrganization))
        {
            Utils.AccumulateResourcesToDict(collectionContracts[activeOrganization].collectionResources, resources);
        }
        else
        {
            CollectionContract newContract = new CollectionContract();
            newContract.collectFromActiveOrganization = activeOrganization;
            newContract.collectionResources = resources;
            collectionContracts.Add(activeOrganization, newContract);
        }
        organizationDeliveryContractsCreated.Invoke(activeOrganization, resources);
    }

    /// <summary>
    /// Same decrement rules as ReserveFromDeliveryContract: exact zeros are removed, negatives
    /// stay, and an empty contract is dropped.
    /// </summary>
    public void ReserveFromCollectionContract(ActiveOrganization activeOrganization, List<ResourceCostTuple> deliveredItems)
    {
        if (collectionContracts.TryGetValue(activeOrganization, out CollectionContract contract))
        {
            foreach (var item in deliveredItems)
            {
                contract.collectionResources[item.first] -= item.second;
                if (contract.collectionResources[item.first] == 0)
                {
                    contract.collectionResources.Remove(item.first);
                }
            }
            if (contract.collectionResources.Count == 0)
            {
                collectionContracts.Remove(activeOrganization);
            }
            organizationDeliveryContractsRemoved.Invoke(activeOrganization, deliveredItems);
        }
        else
        {
            Logger.LogAllError("Error in reservation for collection contract");
        }
    }

    public void FreeFromCollectionContract(ActiveOrganization activeOrganization, Dictionary<ResourceName, int> collectionContractReservation)
    {
        CreateCollectionContract(activeOrganization, collectionContractReservation);
    }
    #endregion

    #region Agent Tickets
    private void OnAgentTicketAdded(Dictionary<ResourceName, int> resources)
    {
        agentTicketAddedEvent.Invoke(resources);
    }

    private void OnAgentTicketRemoved(Dictionary<ResourceName, int> resources)
    {
        agentTicketRemovedEvent.Invoke(resources);
    }
    #endregion

    #region Family Member

    /// <summary>
    /// True only when every required profession is known by at least one member, and different
    /// members may cover different professions; an empty set yields true.
    /// </summary>
    public bool HasProfessionInFamily(HashSet<NPCProfessionName> requiredProfessions)
    {
        foreach (var requiredProfession in requiredProfessions)
        {
            bool haveThisProfession = false;
            foreach (WorldNPC familyMember in familyMembers)
            {
                if (familyMember.GetKnownProfessions().Contains(requiredProfession))
                {
                    haveThisProfession = true;
                    break;
                }
            }
            if (!haveThisProfession)
            {
                return false;
            }
        }
        return true;
    }

    public bool IsUsingToolsFamily()
    {
        foreach (Zone ownedZone in allOwnedZones)
        {
            if (ownedZone.GetZoneAsset().zoneUsesTools)
            {
                return true;
            }
        }
        return false;
    }

    #endregion

    #region Map Decisions
    public bool HasMoneyToSpendInInn()
    {
        return hasMoneyToSpendInInn;
    }

    /// <summary>
    /// leaveVillageTimer counts down in minutes, from positive while visiting to the negative
    /// waiting threshold. Returns 0 after a decision to leave, past the threshold, or while the
    /// timer is still positive. Otherwise it returns the remaining days rounded to one decimal.
    /// E.g. with a 24-hour day, a 2880-minute wait and timer -720: (−720 + 2880) / 1440 = 1.5.
    /// </summary>
    public float GetDaysToEncounterExpiration()
    {
        float hourTimer = -1 * NPCManager.instance.npcData.waitingForSettlingDecisionInMinutes;
        if (decidedToLeaveVillage ||  leaveVillageTimer <= hourTimer || leaveVillageTimer > 0)
        {
            return 0f;
        }
        return Mathf.RoundToInt((leaveVillageTimer - hourTimer) / (WorldTime.hoursInDay * 60) * 10f) / 10f;
    }

    /// <summary>
    /// Returns 1 once leaving or expired and 0 while visiting; in between it is timer over
    /// threshold, e.g. -720 / -2880 = 0.25, rising toward 1.
    /// </summary>
    public float GetPercentageToEncounterExpiration()
    {
        float hourTimer = -1 * NPCManager.instance.npcData.waitingForSettlingDecisionInMinutes;
        if (decidedToLeaveVillage || leaveVillageTimer <= hourTimer)
        {
            return 1f;
        }
        if (leaveVillageTimer > 0)
        {
            return 0f;
        }
        return leaveVillageTimer / hourTimer;
    }

    /// <summary>
    /// Debuffs tick every minute. The settle decision runs only for self-owned family businesses
    /// that have not decided to leave and whose stay request is not under investigation; every
    /// other organization only checks its money.
    /// </summary>
    private void OnMinuteTick(uint minute, uint deltaMinutes)
    {
        debuffModule.OnMinuteTick();
        if (requestToStayInvestigated || decidedToLeaveVillage || organizationOwner != OrganizationOwner.Self || organizationType != OrganizationType.FamilyBusiness)
        {
            CheckAndNotifyLowOnMoney();
            return;
        }

        // Both flags are taken before the decrement, so each crossing fires only in the tick it
        // happens. If one large delta passes both zero and the threshold, the leaving branch wins
        // and no stay roll happens.
        int lowerTimerThresholdMinutes = -1 * NPCManager.instance.npcData.waitingForSettlingDecisionInMinutes;
        bool wasPositiveTimer = leaveVillageTimer > 0;
        bool wasAboveTimer = leaveVillageTimer > lowerTimerThresholdMinutes;
        leaveVillageTimer -= (int)deltaMinutes;
        if (wasAboveTimer && leaveVillageTimer <= lowerTimerThresholdMinutes)
        {
            decidedToLeaveVillage = true;
            GameManager.instance.RemoveFamilySuggestion(worldOrganization);
            UIManager.instance.RemoveDelayedEncounterItem(worldOrganization);
        } 
        else if (wasPositiveTimer && leaveVillageTimer <= 0)
        {
            // Crossing zero from above triggers a single stay roll.
            float reputation = PlayerManager.instance.GetRulerReputation();
            float rng = UnityEngine.Random.Range(0f, 1f);

            // The logic is Stay chance increases depending on how happy they are with
            // - reputation
            // - bad bed
            // - bad meal
            float chanceToStayRangeMin;
            float chanceToStayRangeMax;
            float totalHappinessFactor;
            if (worldOrganization.IsArtisanFamilyBusiness())
            {
                bool foundBadBed = false;
                bool foundBadMeal = false;
                foreach (WorldNPC familyMember in familyMembers)
                {
                    if (familyMember.debuffModule.HasDebuff(AgentDebuffType.BadBed))
                    {
                        foundBadBed = true;
                    }
                    if (familyMember.debuffModule.HasDebuff(AgentDebuffType.BadMeal))
                    {
                        foundBadMeal = true;
                    }
                    if (foundBadBed && foundBadMeal)
                    {
                        break;
                    }
                }
                Vector2 minMaxChanceToStay = NPCManager.instance.npcData.artisanMinMaxChanceToStay;
                float badBedHappinessFactor = NPCManager.instance.npcData.badBedDebuffImpact;
                float badMealHappinessFactor = NPCManager.instance.npcData.badMealDebuffImpact;
                // Reputation is weighted by what the two debuff factors leave, and each factor is
                // added back only when no member has that debuff. E.g. bed 0.2, meal 0.1,
                // reputation 0.5 and a bad bed give 0.7 × 0.5 + 0 + 0.1 = 0.45.
                totalHappinessFactor = (1 - badBedHappinessFactor - badMealHappinessFactor) * reputation + (foundBadBed ? 0 : badBedHappinessFactor) + (foundBadMeal ? 0: badMealHappinessFactor);
                chanceToStayRangeMin = minMaxChanceToStay.x;
                chanceToStayRangeMax = minMaxChanceToStay.y;
            }
            else
            {
                Vector2 minMaxChanceToStay = NPCManager.instance.npcData.peasantMinMaxChanceToStay;
                totalHappinessFactor = reputation;
                chanceToStayRangeMin = minMaxChanceToStay.x;
                chanceToStayRangeMax = minMaxChanceToStay.y;
            }
            // The spread is scaled by the difficulty multiplier and capped at the maximum; the
            // threshold then falls from the maximum by the spread times unhappiness. E.g. min 0.2,
            // max 0.8, multiplier 1 and happiness 0.45 give 0.8 − 0.6 × 0.55 = 0.47. Full
            // happiness always yields the maximum.
            float chanceToStayRange = (chanceToStayRangeMax - chanceToStayRangeMin) * GameManager.instance.GetDifficultyOptionMultiplier(DifficultyOption.LikelihoodToSettle);
            chanceToStayRange = Mathf.Min(chanceToStayRange, chanceToStayRangeMax);
            float chanceToStayThreshold = chanceToStayRangeMax - chanceToStayRange * (1 - totalHappinessFactor);
            
            // Game-over and main-menu states force the leave outcome even when the roll succeeds.
            // After a successful roll the timer keeps counting toward the threshold, and the
            // family is marked as leaving if it is reached before the request is investigated.
            if (!GameManager.instance.IsGameOver() && !LoadingManager.instance.IsInMainMenu() && rng <= chanceToStayThreshold)
            {
                SoundManager.instance.sfxSoundGroup.PlayClip(SFXName.Notify_Announcement);
                GameManager.instance.AddFamilySuggestion(worldOrganization);
                if (NPCManager.instance.settlementRequestsPopup)
                {
                    UIAcceptNewFamily uiAcceptNewFamily = UIManager.instance.InstantiateUIDialogue(UIDialogueName.AcceptNewFamily, false) as UIAcceptNewFamily;
                    uiAcceptNewFamily.Init(worldOrganization, false);
                    uiAcceptNewFamily.Open();
                }
                else
                {
                    // Without the popup setting the family appears as a delayed encounter item
                    // instead of a dialogue.
                    UIManager.instance.CreateDelayedEncounterItem(worldOrganization);
                }
            }
            else
            {
                // From the next tick the early return applies, so only the money check runs.
                decidedToLeaveVillage = true;
            }
        }
        CheckAndNotifyLowOnMoney();
    }

    /// <summary>
    /// Applies to player-controlled, non-clergy organizations. Money strictly above members ×
    /// lowOnMoneyPerNPCAmount clears the persistent LowOnMoney debuff; otherwise the debuff is
    /// added once. E.g. 4 members at 25 each need more than 100 money.
    /// </summary>
    private void CheckAndNotifyLowOnMoney()
    {
        if (IsControlledByPlayer() && !baseOrganization.IsClergyOrganization())
        {
            if (allInventoryCollection.GetInventory().GetResourceAmount(ResourceName.Money) > familyMembers.Count * NPCManager.instance.npcData.lowOnMoneyPerNPCAmount)
            {
                debuffModule.RemovePresistentDebuff(FamilyDebuffType.LowOnMoney);
            }
            else
            {
                if (!debuffModule.HasDebuff(FamilyDebuffType.LowOnMoney))
                {
                    debuffModule.AddDebuff(DebuffManager.instance.CreateDebuff(FamilyDebuffType.LowOnMoney));
                }
            }
        }
    }

    /// <summary>
    /// Sets the visit length in minutes from the artisan or peasant hour range, then moves the
    /// deadline off hours before 8 or from 21 onward. The deadline hour is the current hour plus
    /// whole hours in current minutes plus timer, wrapped by day length.
    /// </summary>
    public void RollLeaveTimer()
    {
        if (worldOrganization.IsArtisanFamilyBusiness())
        {
            leaveVillageTimer = UnityEngine.Random.Range(NPCManager.instance.npcData.artisanMinMaxVisitorsStayHours.x, NPCManager.instance.npcData.artisanMinMaxVisitorsStayHours.y) * 60;
        }
        else
        {
            leaveVillageTimer = UnityEngine.Random.Range(NPCManager.instance.npcData.peasantMinMaxVisitorsStayHours.x, NPCManager.instance.npcData.peasantMinMaxVisitorsStayHours.y) * 60;
        }
        
        uint currentMinutes = WorldTime.GetMinutesOfHour(GameManager.instance.GetWorldTime());
        uint currentHour = WorldTime.GetHourOfDay(GameManager.instance.GetWorldTime());
        long newMinutes = currentMinutes + leaveVillageTimer;
        // E.g. in a 24-hour day at 22:30 with a 300-minute timer: 330 minutes gives hour 22 + 5 =
        // 27 % 24 = 3, so 5 hours plus 0 to 599 jitter minutes are added. The deadline lands
        // between 8:30 and 18:29.
        long newHour = (currentHour + (newMinutes / 60)) % WorldTime.hoursInDay;
        // ensure they dont leave at night, instead move the timer to 8 a.m. and add additional random jitter
        if (newHour < 8)
        {
            long hourOff = 8 - newHour;
            long minuteOff = hourOff * 60 + UnityEngine.Random.Range(0, 600);
            leaveVillageTimer += (int)minuteOff;
        }
        // other situation, if they want to leave 21-23, we move them to 8. 
        else if (newHour >= 21)
        {
            // E.g. a deadline hour of 22 in a 24-hour day adds 24 − 22 + 8 = 10 hours, reaching 8
            // the next morning before jitter.
            long hourOff = WorldTime.hoursInDay - newHour + 8;
            long minuteOff = hourOff * 60 + UnityEngine.Random.Range(0, 600);
            leaveVillageTimer += (int)minuteOff;
        }
    }

    /// <summary>
    /// Adoption organizations leave once they have no target NPC, demesnes once they have decided,
    /// and noble houses once no villa hosts them. All others also need no open ground contracts and
    /// no inanimate inventory targets left.
    /// </summary>
    public bool ShouldLeaveMap()
    {
        if (organizationType == OrganizationType.Adoption)
        {
            return worldOrganization.adoptionTargetNPC == null;
        }
        if (organizationType == OrganizationType.Demesne)
        {
            return decidedToLeaveVillage;
        }
        if (organizationType == OrganizationType.NobleHouse)
        {
            return worldOrganization.hostedInVilla == null;
        }
        return decidedToLeaveVillage && availableContracts.Count == 0 && inanimateInventoryCollection.GetTargets().Count == 0;
    }

    /// <summary>
    /// Builds a new dictionary summing the potion, commodity, material and drink buy lists with
    /// each conditioned equipment's priority order, so repeated resources add up.
    /// </summary>
    public Dictionary<ResourceName, int> GetDemandedResources()
    {
        Dictionary<ResourceName, int> result = new Dictionary<ResourceName, int>();
        Utils.AccumulateResourcesToDict(result, buyPotionsList);
        Utils.AccumulateResourcesToDict(result, buyCommodityList);
        Utils.AccumulateResourcesToDict(result, buyMaterialsList);
        Utils.AccumulateResourcesToDict(result, buyDrinksList);
        foreach (ConditionedPurchaseEquipment conditioned in buyEquipmentList)
        {
            Utils.AccumulateResourcesToDict(result, conditioned.priorityOrder);
        }
        return result;
    }
    #endregion
}
