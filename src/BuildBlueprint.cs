/*
 * Plans and performs the construction of blueprints by an NPC agent. Three concrete activities
 * differ only in where their blueprints come from and whether the NPC's work group limits them.
 * During planning, a subclass's TryCalculateContext calls CalculateContextBuildBlueprint, which
 * picks the next blueprint from three sources in turn: started blueprints whose inventory already
 * covers their cost, then started ones without it, then a priority queue checked against
 * organization resources. Consecutive build edges in one plan are linked through "Blueprint:N"
 * state keys, so up to ten blueprints can be chained. At run time TryGetValidTargets recovers the
 * planned blueprint, and ExecuteActivitySteps waits until it is buildable, works for its construct
 * time and plays a material-based sound.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class BuildBlueprint : AIActivity
{
    /// <summary>
    /// Game seconds already spent waiting for the blueprint to become buildable. It is saved and
    /// loaded, so a wait cut off by a save resumes its count, and it is reset to 0 whenever the
    /// wait ends.
    /// </summary>
    private float waitTimePassed;
    /// <summary>
    /// Grid distance within which candidates must lie from the first accepted blueprint. It is
    /// compared as a squared magnitude, so 8 becomes 64.
    /// </summary>
    public const int maxBuildRadius = 8;
    /// <summary>
    /// Upper bound on the chained build edges in one plan and on the size of the priority-queue
    /// candidate list.
    /// </summary>
    public const int maxReserveBlueprints = 10;

    public override AIActivity.ResourceConsumeOption ActivityResourceConsumeOption { get { return AIActivity.ResourceConsumeOption.Condition; } }
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Other;

    public BuildBlueprint(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, string nameSuffix) : base(aiAgent, sfxData, bonusEquipment, nameSuffix, Debuffs.ActivityLaborCategory.None)
    {
        this.weight = 4;
        requiresProfession = false;
    }

    /// <summary>
    /// Only waitTimePassed is persisted, and OnBindSaveData and OnAfterLoadingFinished have nothing
    /// further to restore.
    /// </summary>
    protected override string OnSerialize()
    {
        return JsonUtility.ToJson(new BuildBlueprintSaveData()
        {
            waitTimePassed = this.waitTimePassed,
        });
    }
    protected override void OnLoadSaveData(string jsonData)
    {
        BuildBlueprintSaveData data = JsonUtility.FromJson<BuildBlueprintSaveData>(jsonData);
        waitTimePassed = data.waitTimePassed;
    }
    protected override void OnBindSaveData(string jsonData)
    {

    }
    protected override void OnAfterLoadingFinished()
    {

    }

    /// <summary>
    /// Generic validation accepts no target. Targets come from CalculateContextBuildBlueprint
    /// during planning and from TryGetValidTargets at run time.
    /// </summary>
    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }
    /// <summary>
    /// True only when the blueprint sits in a zone that requires professions and at least one of
    /// them belongs to the given work group. A blueprint outside any zone, or in a zone with no
    /// required professions, never passes.
    /// </summary>
    private bool IsValidBlueprintForWorkGroup(Blueprint blueprint, WorkGroupName workGroupPurpose)
    {
        Zone blueprintZone = blueprint.GetOwningZone();
        if (blueprintZone == null) { return false; }
        if (blueprintZone.GetZoneAsset().requiredProfessions.Count == 0) { return false; }

        List<NPCProfessionName> validProfessions = NPCManager.instance.workGroupFactory.GetProfessionsForWorkGroup(workGroupPurpose);

        foreach (NPCProfessionName profession in validProfessions)
        {
            if (blueprintZone.requiredProfessionsSet.Contains(profession))
            {
                return true;
            }
        }

        return false;
    }
    /// <summary>
    /// Checks every cost entry against a pooled stock: the free amount in familyInventory, plus the
    /// free amount in npcInventory, plus the contracted amount. From that it subtracts what earlier
    /// candidates already claimed (deductedResources) and any tax the other NPCs cannot cover.
    /// Missing dictionary keys count as 0, and an empty cost passes.
    /// </summary>
    protected bool HasResourcesForBlueprint(IInventoryView familyInventory, IInventoryView npcInventory, IInventoryView allNPCInventory, Dictionary<ResourceName, int> contractedAvailableResources, Dictionary<ResourceName, int> deductedResources, List<ResourceCostTupleSO> blueprintCost, Dictionary<ResourceName, int> taxedResourceDict)
    {
        foreach (ResourceCostTupleSO costTuple in blueprintCost)
        {
            ResourceName resourceName = costTuple.first.resourceName;
            int deducted;
            deductedResources.TryGetValue(resourceName, out deducted);

            int taxedAmount;
            taxedResourceDict.TryGetValue(resourceName, out taxedAmount);

            int contractedAmount;
            contractedAvailableResources.TryGetValue(resourceName, out contractedAmount);

            int npcOwedResources = npcInventory.GetFreeResourceAmount(resourceName);
            // Free amount held in allNPCInventory beyond what npcInventory itself holds.
            int npcResources = allNPCInventory.GetFreeResourceAmount(resourceName) - npcOwedResources;

            //NOTE: if the per person tax resource amount is larger than the individual persons amount, the individual persons are in debt because we cant take their tax money, so we remove it from the tax
            int taxToAdjustAmount = Mathf.Max(0, taxedAmount - npcResources);

            // For example, a taxed amount of 10 with other NPCs holding 4 gives an adjustment of
            // 6. With 20 free, 3 owed, 0 contracted and 5 deducted, 20 + 3 + 0 - 5 - 6 = 12 is
            // available, so a cost of 15 fails.
            if (familyInventory.GetFreeResourceAmount(resourceName) + npcOwedResources + contractedAmount - deducted - taxToAdjustAmount < costTuple.second) { return false; }
        }

        return true;
    }
    protected GOAPPlanner.GOAPEdge CalculateContextBuildBlueprint(ActiveNPC npc, ActiveOrganization activeOrganization, AvailableBlueprintsModule availableBlueprintsModule, bool limitedByWorkGroup, GOAPPlanner.GOAPNode node)
    {
        // Building is planned only once every resource flow in the node toward targets other than
        // this agent is satisfied. Flows toward the agent itself are ignored here.
        foreach (KeyValuePair<IAIResourceFlowTarget, Dictionary<ResourceName, GOAPPlanner.ResourceFlowItem>> resourceFlowItemsKeyPair in node.GetAllResourceFlows())
        {
            if (resourceFlowItemsKeyPair.Key == this.AIAgent) { continue; }

            foreach (KeyValuePair<ResourceName, GOAPPlanner.ResourceFlowItem> resourceFlowItem in resourceFlowItemsKeyPair.Value)
            {
                if (!resourceFlowItem.Value.IsSatisfied()) { return null; }
            }
        }

        // Walks parent edges back to the root and collects the targets of earlier build edges.
        // Their count N is the index of the candidate this edge takes, so chained builds pick
        // different blueprints from the same sorted list.
        HashSet<IAITargetable> builtBlueprintsInPath = new HashSet<IAITargetable>();

        GOAPPlanner.GOAPEdge currentEdge = node.parentEdge;
        while (currentEdge != null)
        {
            if (currentEdge.activity is BuildBlueprint) { builtBlueprintsInPath.Add(currentEdge.executionTarget); }

            currentEdge = currentEdge.parentNode.parentEdge;
        }

        IInventoryView familyInventory = npc.GetInventory();
        WorkGroupName npcWorkGroupName = npc.GetAssignedWorkGroupName();
        uint worldTime = GameManager.instance.GetWorldTime();

        List<IAITargetable> startedBlueprints_WithResources;
        List<IAITargetable> startedBlueprints_WithoutResources;
        GetBuildableStartedBlueprints(availableBlueprintsModule, worldTime, BuildBlueprint.maxBuildRadius, limitedByWorkGroup, npcWorkGroupName, out startedBlueprints_WithResources, out startedBlueprints_WithoutResources);

        //NOTE: Priority - 1 is to complete already in progress blueprints that can be completed,
        //NOTE: - NOTE: This have to de duped, so if an NPC is planning on pickup + deliver + build to have multiple of these blueprints, we wont count the resources towards it twice
        if (startedBlueprints_WithResources.Count > 0)
        {
            // The list is sorted by distance from its own first blueprint, not from the agent.
            startedBlueprints_WithResources = AIActivity.SortTargetsByDistance(startedBlueprints_WithResources, startedBlueprints_WithResources[0].GetPosInGrid());

            // When the path already accounts for every stocked started blueprint, this returns
            // null rather than falling back to the other sources.
            if (startedBlueprints_WithResources.Count <= builtBlueprintsInPath.Count) { return null; }

            Blueprint targetBlueprint = startedBlueprints_WithResources[builtBlueprintsInPath.Count] as Blueprint;
            List<ResourceCostTuple> executionCost = Utils.DeepCopyResourceList(targetBlueprint.GetResourceCost());

            // Reserve when another candidate follows this one and the chain has not reached
            // maxReserveBlueprints. With 3 candidates, N=0 and N=1 reserve and N=2 does not. With
            // many candidates, reservation stops at N=9 because N+1 equals 10.
            bool shouldReserveBlueprint = startedBlueprints_WithResources.Count > (builtBlueprintsInPath.Count + 1) && maxReserveBlueprints != (builtBlueprintsInPath.Count + 1);

            List<Tuple<string, bool>> modifiedStateEffects = new List<Tuple<string, bool>>();

            List<Tuple<string, bool>> modifiedStatePreconditions = new List<Tuple<string, bool>>(this.statePreconditions);
            // A reserving edge requires "Blueprint:N+1" and offers none of the activity's own
            // effects, so only the last edge of a chain carries them. Every edge offers
            // "Blueprint:N", which is the key that the edge with index N-1 requires.
            if (shouldReserveBlueprint)
            {
                modifiedStatePreconditions.Add(new Tuple<string, bool>("Blueprint:" + (builtBlueprintsInPath.Count + 1).ToString(), true));
                modifiedStateEffects = new List<Tuple<string, bool>>();
            }
            else
            {
                modifiedStateEffects = new List<Tuple<string, bool>>(this.stateEffects);
            }

            modifiedStateEffects.Add(new Tuple<string, bool>("Blueprint:" + builtBlueprintsInPath.Count.ToString(), true));

            return new GOAPPlanner.GOAPEdge(this, targetBlueprint, executionCost, null, modifiedStateEffects, modifiedStatePreconditions, node, this.weight);
        }

        List<IAITargetable> availableBlueprints = null;

        //NOTE: if we found an unfinished unreserved blueprint, we use that
        if (startedBlueprints_WithoutResources.Count > 0)
        {
            availableBlueprints = startedBlueprints_WithoutResources;
        }
        else
        {
            // The queue is checked against organization resources and returns at most
            // maxReserveBlueprints candidates.
            availableBlueprints = GetBlueprintToBuildFromPriorityQue(availableBlueprintsModule, activeOrganization, familyInventory, BuildBlueprint.maxBuildRadius, limitedByWorkGroup, npcWorkGroupName, BuildBlueprint.maxReserveBlueprints);
        }

        // Applies the same selection, reservation and state-key rules as the stocked branch above
        // to whichever list was chosen. If N already covers the list, no edge is made.
        if (availableBlueprints.Count > builtBlueprintsInPath.Count)
        {
            availableBlueprints = AIActivity.SortTargetsByDistance(availableBlueprints, availableBlueprints[0].GetPosInGrid());

            Blueprint targetBlueprint = availableBlueprints[builtBlueprintsInPath.Count] as Blueprint;
            List<ResourceCostTuple> executionCost = Utils.DeepCopyResourceList(targetBlueprint.GetResourceCost());

            bool shouldReserveBlueprint = availableBlueprints.Count > (builtBlueprintsInPath.Count + 1) && maxReserveBlueprints != (builtBlueprintsInPath.Count + 1);

            List<Tuple<string, bool>> modifiedStateEffects = null;

            List<Tuple<string, bool>> modifiedStatePreconditions = new List<Tuple<string, bool>>(this.statePreconditions);
            if (shouldReserveBlueprint)
            {
                modifiedStatePreconditions.Add(new Tuple<string, bool>("Blueprint:" + (builtBlueprintsInPath.Count + 1).ToString(), true));
                modifiedStateEffects = new List<Tuple<string, bool>>();
            }
            else
            {
                modifiedStateEffects = new List<Tuple<string, bool>>(this.stateEffects);
            }

            modifiedStateEffects.Add(new Tuple<string, bool>("Blueprint:" + builtBlueprintsInPath.Count.ToString(), true));

            return new GOAPPlanner.GOAPEdge(this, targetBlueprint, executionCost, null, modifiedStateEffects, modifiedStatePreconditions, node, this.weight);
        }

        return null;
    }

    /// <summary>
    /// A blueprint counts as stocked when its own inventory already holds free amounts covering its
    /// full cost.
    /// </summary>
    private bool BlueprintHasResourcesToBeBuilt(Blueprint blueprint)
    {
        List<ResourceCostTuple> blueprintCost = blueprint.GetResourceCost();
        
        IInventoryView blueprintInventory = blueprint.GetInventory();

        return blueprintInventory.HasFreeAmountOfResources(blueprintCost);
    }
    /// <summary>
    /// Filters the module's started blueprints and splits the survivors into stocked and unstocked
    /// lists. The first survivor becomes the anchor, and later survivors farther than
    /// maxBuildRadius from it are dropped. With the anchor at (0,0,0), a blueprint at (5,5,0) has
    /// squared distance 50 and stays, while one at (6,6,0) has 72 and is skipped. The anchor itself
    /// always passes the distance test.
    /// </summary>
    private void GetBuildableStartedBlueprints(AvailableBlueprintsModule availableBlueprintsModule, uint worldTime, int maxBuildRadius, bool limitedByWorkGroup, WorkGroupName workGroupName, out List<IAITargetable> withResource, out List<IAITargetable> withoutResource)
    {
        List<Blueprint> startedBlueprints = availableBlueprintsModule.startedBlueprints;

        withResource = new List<IAITargetable>();
        withoutResource = new List<IAITargetable>();
        
        IAITargetable closestBlueprint = null;
        Vector3Int closestBlueprintPos = Vector3Int.zero;
        int maxBuildRadiusSQRMagn = maxBuildRadius * maxBuildRadius;

        foreach (Blueprint startedBlueprint in startedBlueprints)
        {
            if (limitedByWorkGroup && !IsValidBlueprintForWorkGroup(startedBlueprint, workGroupName)) { continue; }

            if (startedBlueprint.IsMarkedInaccessible(worldTime)) { continue; }
            if (startedBlueprint.IsOrHasPlannedReservers(this.AIAgent)) { continue; }
            if (!startedBlueprint.CanBeBuiltByAgent(this.AIAgent)) { continue; }
            // CheckAndNotifyAccessPoints is reached only by blueprints that pass every earlier
            // filter.
            if(!startedBlueprint.CheckAndNotifyAccessPoints()) { continue; }

            if (closestBlueprint == null)
            {
                closestBlueprint = startedBlueprint;
                closestBlueprintPos = startedBlueprint.GetPosInGrid();
            }

            //this is done to make sure blueprints build sequentially locally
            if ((startedBlueprint.GetPosInGrid() - closestBlueprintPos).sqrMagnitude > maxBuildRadiusSQRMagn) { continue; }

            if (BlueprintHasResourcesToBeBuilt(startedBlueprint))
            {
                withResource.Add(startedBlueprint);
            }
            else
            {
                withoutResource.Add(startedBlueprint);
            }
        }
    }

    /// <summary>
    /// Walks the priority list in order and collects up to maxAmount blueprints the organization
    /// can afford, anchored on the first accepted blueprint in the same way as
    /// GetBuildableStartedBlueprints. deductedResourceDict accumulates the cost of every allowed
    /// blueprint visited, accepted or not, so later candidates compete for what remains.
    /// </summary>
    protected List<IAITargetable> GetBlueprintToBuildFromPriorityQue(AvailableBlueprintsModule availableBlueprintsModule, ActiveOrganization activeOrganization, IInventoryView npcInventory, int maxBuildRadius, bool limitedByWorkGroup, WorkGroupName workGroupName, int maxAmount)
    {
        List<IAITargetable> availableBlueprints = new List<IAITargetable>();

        IInventoryView organizationInventory = activeOrganization.GetOrganizationInanimateCollection(false).GetInventory();
        Dictionary<ResourceName, int> contractedAvailableResourcesDict = activeOrganization.GetContractedAvailableResources();
        
        IAITargetable closestBlueprint = null;
        Vector3Int closestBlueprintPos = Vector3Int.zero;
        int maxBuildRadiusSQRMagn = maxBuildRadius * maxBuildRadius;
        Dictionary<ResourceName, int> taxedResourceDict = activeOrganization.GetCurrentSeasonTotalTaxedCollection();

        IInventoryView organizationNPCInventory = activeOrganization.npcInventoryCollection.GetInventory();

        uint worldTime = GameManager.instance.GetWorldTime();

        Dictionary<ResourceName, int> deductedResourceDict = new Dictionary<ResourceName, int>();

        float currentPriority = 0f;
        for (int i = 0; i < availableBlueprintsModule.blueprintPriorityList.Count; i++)
        {
            // Before anything is accepted the threshold is 0. Afterwards the walk ends at the
            // first entry whose priority is below that of the latest accepted blueprint.
            if (availableBlueprintsModule.blueprintPriorityList[i].priority < currentPriority) { return availableBlueprints; }

            bool hasReservedInThePriority = false;
            List<ResourceCostTupleSO> blueprintCost = availableBlueprintsModule.blueprintPriorityList[i].buildableObjectAsset.GetResourceCost();

            foreach (Blueprint blueprint in availableBlueprintsModule.blueprintPriorityList[i].blueprints)
            {
                // Disallowed blueprints are skipped before the deduction at the bottom of the
                // loop, so their cost is not counted.
                if (!blueprint.ConstructionIsAllowed()) { continue; }

                if (!hasReservedInThePriority)
                {
                    //NOTE: if the blueprint is inaccessible, check if the accessibility timeout have passed, if it have, we wont mark it as hasReservedAtPriority
                    if ((!limitedByWorkGroup || IsValidBlueprintForWorkGroup(blueprint, workGroupName))
                        && !blueprint.IsMarkedInaccessible(worldTime)
                        && !blueprint.IsOrHasPlannedReservers(this.AIAgent)
                        && blueprint.ConstructionIsAccessibleByAgent(this.AIAgent)
                        && blueprint.CheckAndNotifyAccessPoints())
                    {
                        //NOTE: this is done to make sure that blueprints are built locally
                        if ((closestBlueprint == null) || ((blueprint.GetPosInGrid() - closestBlueprintPos).sqrMagnitude <= maxBuildRadiusSQRMagn))
                        {
                            // Example with 10 free wood and each blueprint costing 4: the first is
                            // accepted with 0 deducted, and the second is accepted with 4
                            // deducted, leaving 6. The third has 8 deducted, leaving 2, and fails.
                            if (HasResourcesForBlueprint(organizationInventory, npcInventory, organizationNPCInventory, contractedAvailableResourcesDict, deductedResourceDict, blueprintCost, taxedResourceDict))
                            {
                                if (closestBlueprint == null)
                                {
                                    closestBlueprint = blueprint;
                                    closestBlueprintPos = blueprint.GetPosInGrid();
                                }

                                currentPriority = availableBlueprintsModule.blueprintPriorityList[i].priority;
                                availableBlueprints.Add(blueprint);

                                if (availableBlueprints.Count >= maxAmount) { return availableBlueprints; }
                            }
                            else
                            {
                                // After the first unaffordable candidate, no further blueprint in
                                // this entry is considered, though each one still adds its cost to
                                // the deduction.
                                hasReservedInThePriority = true;
                            }
                        }
                    }
                }

                //NOTE: this is for the scenario that you can double back to get all resources close by, but further away than the firstBlueprint.
                //NOTE: this is done after reserving, so that we check on behalf of reserving on the same level as the next priority
                Utils.AccumulateResourcesToDict(deductedResourceDict, blueprintCost);
            }
        }

        return availableBlueprints;
    }

    public override bool IsReservingAccessPoints(IAITargetable target) { return true; }

    /// <summary>
    /// Recovers the blueprint chosen during planning. That is the current plan step's target when
    /// that step is this activity, otherwise the target of the first plan step that uses this
    /// activity.
    /// </summary>
    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        IAITargetable targetBlueprintTarget = null;

        if (AIAgent.CAPlanStep.activity == this)
        {
            // The Equals(null) test also catches a target that compares equal to null, as a
            // destroyed Unity object does.
            if (AIAgent.CAPlanStep.executionTarget != null && !AIAgent.CAPlanStep.executionTarget.Equals(null)) { targetBlueprintTarget = AIAgent.CAPlanStep.executionTarget; }
        }
        else
        {
            if (AIAgent.CAPlan == null) { return null; }

            for (int i = 0; i < AIAgent.CAPlan.Count; i++)
            {
                if (AIAgent.CAPlan[i].activity == this)
                {
                    if (AIAgent.CAPlan[i].executionTarget == null || AIAgent.CAPlan[i].executionTarget.Equals(null)) { return null; }

                    targetBlueprintTarget = AIAgent.CAPlan[i].executionTarget;
                    break;
                }
            }
        }

        if(targetBlueprintTarget == null){ return null; }

        Blueprint blueprint = (Blueprint)targetBlueprintTarget;
        // Returns null if IsOrHasPlannedReservers reports the blueprint for this agent or the
        // agent can no longer build it, and otherwise a one-item list. A target that is not a
        // Blueprint makes the cast above throw.
        if(blueprint.IsOrHasPlannedReservers(this.AIAgent) || !blueprint.CanBeBuiltByAgent(this.AIAgent)) { return null; }

        List<IAITargetable> blueprintTargetable = new List<IAITargetable>();
        blueprintTargetable.Add(blueprint);
        return blueprintTargetable;
    }
    /// <summary>
    /// Returns null for an empty cost. Otherwise it returns a new list holding a new tuple built
    /// from each entry, so adding or removing items in the result leaves the blueprint's list
    /// unchanged.
    /// </summary>
    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        List<ResourceCostTuple> cost = ((Blueprint)target).GetResourceCost();
        if(cost.Count == 0) { return null; }

        List<ResourceCostTuple> costCopy = new List<ResourceCostTuple>();
        foreach (ResourceCostTuple tuple in cost)
        {
            costCopy.Add(new ResourceCostTuple(tuple.first, tuple.second));
        }

        return costCopy;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        Blueprint blueprint = activityExecutionTarget as Blueprint;
        IBuildableObjectAsset asset = blueprint.GetBuildableObjectAsset();

        float preWaitTime = GameManager.instance.gameSettings.blueprintBadLocationWaittime;

        // Waits while the blueprint is neither in progress nor buildable by this agent. The
        // interruption and timeout checks run after the frame yield and the time increment, so at
        // least one frame passes before giving up. Either exit resets waitTimePassed, so the next
        // attempt starts from 0.
        while (!(blueprint.IsInProgress() || blueprint.CanBeBuiltByAgent(this.AIAgent)))
        {
            yield return 0;
            waitTimePassed += GameManager.instance.GetGameTimeSecondsDelta();

            if (executionInterrupted || waitTimePassed > preWaitTime) 
            { 
                waitTimePassed = 0;
                executedSuccessfuly = false;
                yield break; 
            }
        }
        waitTimePassed = 0;
            
        // Progress starts only after the wait succeeds, and the work time comes from the asset's
        // construct time through CalculateTargetTime.
        blueprint.StartProgress();
        targetTime = CalculateTargetTime(asset.GetConstructTime());

        // Tree spots, farming spots, dirt paths and grass fields use the digging sound while work
        // runs. PlaySoundByMaterial skips these same four kinds at completion.
        if (asset as StructureAsset != null && (((StructureAsset)asset).structureName == StructureName.TreeSpot || ((StructureAsset)asset).structureName == StructureName.FarmingSpot))
        {
            yield return ExecuteForTime(targetTime, true, new SFXData(SFXName.BuildingBlueprint_Digging));
        }
        else if (asset as FloorAsset != null && (((FloorAsset)asset).floorName == FloorName.DirtPath || ((FloorAsset)asset).floorName == FloorName.GrassField))
        {
            yield return ExecuteForTime(targetTime, true, new SFXData(SFXName.BuildingBlueprint_Digging));
        }
        else
        {
            yield return ExecuteForTime(targetTime);
        }

        // FinishedBuildProgress runs only when the timed work was not interrupted.
        if (!executionInterrupted)
        {
            executedSuccessfuly = true;
            blueprint.FinishedBuildProgress();

            PlaySoundByMaterial(SFXName.StructureBuilt_Stone, SFXName.StructureBuilt_Wood, SFXName.StructureBuilt_Straw, blueprint.GetResourceCostSO(), AIAgent, asset);
        }
    }

    /// <summary>
    /// Returns false and plays nothing for the four dug kinds; otherwise it plays one sound and
    /// returns true. The cost is scanned in order, and the first stone-family or straw entry
    /// decides, so [Straw, Stone] gives the straw sound; no match gives wood. With an agent the
    /// sound plays through its audio player, and without one through the shared SFX group.
    /// </summary>
    public static bool PlaySoundByMaterial(SFXName stone, SFXName wood, SFXName straw, List<ResourceCostTupleSO> cost, AIAgent AIAgent, IBuildableObjectAsset asset)
    {
        if (asset as StructureAsset != null && (((StructureAsset)asset).structureName == StructureName.TreeSpot || ((StructureAsset)asset).structureName == StructureName.FarmingSpot))
        {
            return false;
        }
        else if (asset as FloorAsset != null && (((FloorAsset)asset).floorName == FloorName.DirtPath || ((FloorAsset)asset).floorName == FloorName.GrassField))
        {
            return false;
        }

        bool requiresStone = false;
        bool requiresStraw = false;
        foreach (ResourceCostTupleSO illRequiredResource in cost)
        {
            if (illRequiredResource.first.resourceName == ResourceName.Stone || illRequiredResource.first.resourceName == ResourceName.StoneBlock || illRequiredResource.first.resourceName == ResourceName.StoneTile ||
                illRequiredResource.first.resourceName == ResourceName.Limestone || illRequiredResource.first.resourceName == ResourceName.LimestoneBlock || illRequiredResource.first.resourceName == ResourceName.LimestoneTile ||
                illRequiredResource.first.resourceName == ResourceName.Brick)
            {
                requiresStone = true;
                break;
            }
            else if (illRequiredResource.first.resourceName == ResourceName.Straw)
            {
                requiresStraw = true;
                break;
            }
        }

        if (AIAgent != null)
        {
            if (requiresStone) { AIAgent.audioPlayer.PlaySFX(new SFXData(stone)); }
            else if (requiresStraw) { AIAgent.audioPlayer.PlaySFX(new SFXData(straw)); }
            else { AIAgent.audioPlayer.PlaySFX(new SFXData(wood)); }
        }
        else
        {
            if (requiresStone) { SoundManager.instance.sfxSoundGroup.PlayClip(stone, null, 0.0001f, -1, true, true, false, 0f, false, 1f); }
            else if (requiresStraw) { SoundManager.instance.sfxSoundGroup.PlayClip(straw, null, 0.0001f, -1, true, true, false, 0f, false, 1f); }
            else { SoundManager.instance.sfxSoundGroup.PlayClip(wood, null, 0.0001f, -1, true, true, false, 0f, false, 1f); }
        }
        
        return true;
    }
}

public class ACBuildBlueprint : BuildBlueprint
{
    private BuildableTierName buildableTierName;
    public ACBuildBlueprint(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, BuildableTierName buildableTierName) : base(aiAgent, sfxData, bonusEquipment, buildableTierName.ToString())
    {
        AddStateEffect("NPC_buildBlueprint" + buildableTierName.ToString());

        this.buildableTierName = buildableTierName;
    }
    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Building);
    }
    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC npc = (ActiveNPC)this.AIAgent.AIAgentType;
        ActiveOrganization activeOrganization = npc.GetActiveOrganization();

        // Uses the organization's blueprints for this tier without any work group limit. The tier
        // must be a key of buildableBlueprints.
        return CalculateContextBuildBlueprint(npc, activeOrganization, activeOrganization.buildableBlueprints[buildableTierName], false, node);
    }
}

public class ACBuildUnownedBlueprint : BuildBlueprint
{
    private BuildableTierName buildableTierName;
    public ACBuildUnownedBlueprint(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, BuildableTierName buildableTierName) : base(aiAgent, sfxData, bonusEquipment, buildableTierName.ToString())
    {
        this.buildableTierName = buildableTierName;

        AddStateEffect("NPC_buildUnownedBlueprint" + buildableTierName.ToString());
        this.weight = 4;
        requiresProfession = false;
    }
    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Building);
    }
    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC npc = (ActiveNPC)this.AIAgent.AIAgentType;
        ActiveOrganization activeOrganization = npc.GetActiveOrganization();

        // Takes candidates from the world's unowned blueprints, yet the priority-queue check still
        // draws on this NPC's organization stock, contracts and taxes.
        return CalculateContextBuildBlueprint(npc, activeOrganization, WorldManager.instance.unownedBuildableBlueprints, false, node);
    }
}
/// <summary>
/// Uses the organization's list for its tier, like ACBuildBlueprint, but may restrict candidates to
/// blueprints whose zone needs a profession from the NPC's work group.
/// </summary>
public class ACBuildBlueprintClergy : BuildBlueprint
{
    private BuildableTierName buildableTierName;
    public ACBuildBlueprintClergy(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, BuildableTierName buildableTierName) : base(aiAgent, sfxData, bonusEquipment, buildableTierName.ToString())
    {
        this.buildableTierName = buildableTierName;

        AddStateEffect("NPC_buildBlueprint" + buildableTierName.ToString());

        this.buildableTierName = buildableTierName;
    }
    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Building);
    }
    private bool IsValidBlueprintForWorkGroup(Blueprint blueprint, WorkGroupName workGroupPurpose)
    {
        Zone blueprintZone = blueprint.GetOwningZone();
        if (blueprintZone == null) { return false; }
        if (blueprintZone.GetZoneAsset().requiredProfessions.Count == 0) { return false; }

        List<NPCProfessionName> validProfessions = NPCManager.instance.workGroupFactory.GetProfessionsForWorkGroup(workGroupPurpose);

        foreach (NPCProfessionName profession in validProfessions)
        {
            if (blueprintZone.requiredProfessionsSet.Contains(profession))
            {
                return true;
            }
        }

        return false;
    }
    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC npc = (ActiveNPC)this.AIAgent.AIAgentType;
        ActiveOrganization activeOrganization = npc.GetActiveOrganization();

        // The organization's active bishop and the active minister never get a build edge from
        // this activity.
        if(activeOrganization.GetActiveBishop() == npc || ImportantPersonManager.instance.GetActiveImportantPerson(ImportantPersonType.Minister) == npc) { return null; }

        WorkGroupName assignedWorkGroup = npc.GetAssignedWorkGroupName();
        // Monks and novitiates are never limited, and neither is any NPC planning for
        // GBuildBlueprintSecondaryClergy. Every other work group only gets blueprints in zones
        // that require one of its professions.
        bool limitToWorkGroup = assignedWorkGroup != WorkGroupName.Monks && assignedWorkGroup != WorkGroupName.Novitiate && !(node.GetGoal() is GBuildBlueprintSecondaryClergy);
	
        return CalculateContextBuildBlueprint(npc, activeOrganization, activeOrganization.buildableBlueprints[buildableTierName], limitToWorkGroup, node);
    }
}
