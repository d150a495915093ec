/*
 * Represents one step of an AI agent's plan, built from a planner edge. The constructor copies the
 * edge's production, consumption and effects. It records string IDs for the produce and consume
 * targets and reserves the execution target and cooperative partner. Then, depending on the
 * activity kind, it reserves resources from the agent's organization: contract tickets, purchase
 * lists, tax lists, tax returns, or delivery, collection and animal purchases. FreeReservation
 * undoes all of these and removes the step from activityPlanStepDB, while OnFinishedProduction
 * releases only the target and partner. Loading runs LoadSaveData, then BindSaveData on the same
 * instance, then AfterLoadingFinished.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Runtime.Serialization;

[System.Serializable]
public class ActivityPlanStepSaveData : IDBItemSaveData, ISerializableItem
{
    /// <summary>
    /// Key of the step in activityPlanStepDB, also returned by GetNumID.
    /// </summary>
    public int id;
    public string activityNameID;

    /// <summary>
    /// The Resources and Values arrays are parallel: entry i of one pairs with entry i of the
    /// other. ResourceName keys are stored as their int values.
    /// </summary>
    public int[] productionResources;
    public int[] productionValues;
    public int[] consumptionResources;
    public int[] consumptionValues;
    public string[] effectsNames;
    public bool[] effectsValues;

    /// <summary>
    /// Consume IDs can also be "FCollection_" plus an organization number, "WCollection" or
    /// "Collection", and BindSaveData decodes each of these forms.
    /// </summary>
    public string produceTargetID;
    public string consumeTargetID;
    public string executionTargetID;
    public string cooperativeTargetID;

    /// <summary>
    /// Always written by Serialize, even when empty, because LoadSaveData and BindSaveData read its
    /// Length without a null check.
    /// </summary>
    public GroundResourceContractSaveData[] contractSaveDatas;

    /// <summary>
    /// The buy list and each reservation array stay null when the step holds no such reservation,
    /// and LoadSaveData treats null as "none".
    /// </summary>
    public BuyListReservationSaveData buyListSaveData;

    public int[] taxListReservationIDs;
    public int[] taxListReservationAmounts;

    public int taxReturns;

    public int[] clergyTaxListReservationIDs;
    public int[] clergyTaxListReservationAmounts;

    /// <summary>
    /// Num ID of activeOrganizationTarget. 0 means none, and BindSaveData resolves it only when
    /// above 0.
    /// </summary>
    public int familyTargetID;
    public int herdTargetID;
    public int zoneTargetID;

    public int[] deliveryContractReservationIDs;
    public int[] deliveryContractReservationAmounts;

    public int[] collectionContractReservationIDs;
    public int[] collectionContractReservationAmounts;


    /// <summary>
    /// Num ID of the organization with the registered planned purchase, or 0 when there is none.
    /// </summary>
    public int purchaseTargetOrganization;

    public int GetNumID()
    {
        return id;
    }
}
public class ActivityPlanStep : IDBItem, ISerializable
{
    public int id;

    public AIActivity activity;
    public AIAgent AIAgent;
    public string activityNameID;

    public string produceTargetID;

    public string consumeTargetID;

    public IAITargetable executionTarget;

    public IAIResourceFlowTarget consumeTarget; //Family, NPC, Warehouse. Special save for family/warehouse

    public ActiveOrganization activeOrganizationTarget;

    public Herd herdTarget; //animals

    public Zone zoneTarget;

    /// <summary>
    /// Sub-tickets taken from the organization's contracts, keyed by the contracted target.
    /// FreeReservation hands each one back to the organization.
    /// </summary>
    public Dictionary<IAITargetable, GroundResourceContract> contracts;

    public AIAgent cooperativePartner;

    public ActiveOrganization purchaseTargetOrganization;

    public Dictionary<ResourceName, int> production;

    public Dictionary<ResourceName, int> consumption;

    public Dictionary<string, bool> effects;

    public BuyListReservation buyListReservation;

    /// <summary>
    /// Each reservation dictionary is non-null only while its reservation is held. FreeReservation
    /// frees it and sets it back to null.
    /// </summary>
    public Dictionary<ResourceName,int> taxListReservation;
    public Dictionary<ResourceName,int> clergyTaxListReservation;

    public Dictionary<ResourceName,int> deliveryContractReservation;

    public Dictionary<ResourceName,int> collectionContractReservation;
    
    /// <summary>
    /// Amount of money reserved from tax returns. 0 means nothing is reserved.
    /// </summary>
    public int taxReturns;

    /// <summary>
    /// Ensures the body of AfterLoadingFinished runs at most once.
    /// </summary>
    private bool hasExecutedAfterLoadingFinished = false;
    /// <summary>
    /// Holds contracts between LoadSaveData and BindSaveData, because their target keys only exist
    /// once binding has run.
    /// </summary>
    List<GroundResourceContract> tempContracts = new List<GroundResourceContract>();
    /// <summary>
    /// Used when loading. It allocates the collections that LoadSaveData adds to and leaves every
    /// reservation null.
    /// </summary>
    public ActivityPlanStep()
    {
        activity = null;
        production = new Dictionary<ResourceName, int>();
        consumption = new Dictionary<ResourceName, int>();
        effects = new Dictionary<string, bool>();
        contracts = new Dictionary<IAITargetable, GroundResourceContract>();
    }
    /// <summary>
    /// Builds a live step from a planner edge and immediately makes every reservation the activity
    /// needs. These reservations belong to this step until FreeReservation runs.
    /// </summary>
    public ActivityPlanStep(GOAPPlanner.GOAPEdge fromEdge, int id, AIAgent aiAgent)
     {
        this.AIAgent = aiAgent;
        this.id = id;

        activity = fromEdge.activity;
        activityNameID = activity.GetActivityFullName();

        production = new Dictionary<ResourceName, int>();
        // Dictionary.Add throws if an edge list names the same resource twice.
        for (int i = 0; i < fromEdge.production.Count; i++)
        {
            production.Add(fromEdge.production[i].first, fromEdge.production[i].second);
        }
        consumption = new Dictionary<ResourceName, int>();
        for (int i = 0; i < fromEdge.consumption.Count; i++)
        {
            consumption.Add(fromEdge.consumption[i].first, fromEdge.consumption[i].second);
        }
        effects = new Dictionary<string, bool>();
        for (int i = 0; i < fromEdge.effects.Count; i++)
        {
            effects.Add(fromEdge.effects[i].first, fromEdge.effects[i].second);
        }

        // An agent is recorded by its agent type's ID, which BindSaveData maps back through
        // GetAgent. Targets that are neither agents nor targetable are recorded as "Collection".
        if (fromEdge.parentNode.GetResourceFlowTarget() is AIAgent produceAgent)
        {
            produceTargetID = produceAgent.AIAgentType.GetID();
        }
        else if (fromEdge.parentNode.GetResourceFlowTarget() is IAITargetable targetableProdTarget)
        {
            produceTargetID = targetableProdTarget.GetID();
        }
        else
        {
            produceTargetID = "Collection";
        }


        // The AIAgent test must come before the IAITargetable test so that agents are saved
        // through their type ID. In the final "Collection" case consumeTarget stays null.
        if (fromEdge.consumptionTarget is AIAgent consumeAgent)
        {
            consumeTargetID = consumeAgent.AIAgentType.GetID();
            consumeTarget = fromEdge.consumptionTarget;
        }
        else if(fromEdge.consumptionTarget is IAITargetable targetableCTarget)
        {
            consumeTargetID = targetableCTarget.GetID();
            consumeTarget = fromEdge.consumptionTarget;
        }
        else if(fromEdge.consumptionTarget is FamilyInventoryCollection familyTarget)
        {
            // The organization's num ID goes after the underscore. For example, organization 12
            // gives "FCollection_12", which BindSaveData splits to find the organization again.
            consumeTargetID = "FCollection_" + familyTarget.ActiveOrganization.GetNumID().ToString();
            consumeTarget = fromEdge.consumptionTarget;
        }
        else if(fromEdge.consumptionTarget is WarehouseInventoryCollection warehouseTarget)
        {
            consumeTargetID = "WCollection";
            consumeTarget = fromEdge.consumptionTarget;
        }
        else
        {
            consumeTargetID = "Collection";
        }

        // Released again in FreeReservation, in OnFinishedProduction, or when
        // ChangePlanReservedTarget swaps the target.
        executionTarget = fromEdge.executionTarget;
        if(executionTarget != null)
        {
            executionTarget.ReserveAsPlanTarget(AIAgent, this);
        }

        cooperativePartner = fromEdge.cooperativePartner;
        if (cooperativePartner != null)
        {
            cooperativePartner.ReserveAsPlanPartner(AIAgent, this);
        }

        activeOrganizationTarget = fromEdge.ActiveOrganizationTarget;
        herdTarget = fromEdge.HerdTarget;
        zoneTarget = fromEdge.zoneTarget;

        ActiveOrganization organization;
        contracts = new Dictionary<IAITargetable, GroundResourceContract>();

        // At most one of these branches runs, chosen by activity type. Each branch stores what
        // FreeReservation needs to undo its reservation.
        if (activity is ACCollectContractedResourcesWithoutPurchase)
        {
            // The agent's type must be an ActiveNPC here; otherwise the as-cast gives null.
            organization = (AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization();

            // The consume target must be IAITargetable for this activity; otherwise the cast
            // throws InvalidCastException.
            IAITargetable target = (IAITargetable)consumeTarget;
            // The sub-ticket for exactly this step's production is split off the organization's
            // contract with the target.
            ResourceTicket ticket = organization.ExtractSubTicketFromContract(target, production);
            contracts.Add(target, new GroundResourceContract { target = target, ticket = ticket });
        }
        else if (activity is ACPurchaseResources)
        {
            organization = (AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization();

            // The purchase takes its resource list and consume target from the collecting activity
            // on the parent node's parent edge. If that activity is not a purchase-collecting one,
            // nothing is reserved.
            ACCollectContractedResourcesWithPurchase c = fromEdge.parentNode.parentEdge.activity as ACCollectContractedResourcesWithPurchase;
            if (c != null)
            {
                List<ResourceCostTuple> resourcesToBuy = fromEdge.parentNode.parentEdge.production;

                IAIResourceFlowTarget target = fromEdge.parentNode.parentEdge.consumptionTarget;
                // Warehouse deliveries register the planned purchase with the ruling organization,
                // and family deliveries register it with the family's organization. Any other
                // target leaves purchaseTargetOrganization null and registers nothing.
                if (target is WarehouseInventoryCollection)
                {
                    purchaseTargetOrganization = PlayerManager.instance.GetActiveRulingOrganization();
                }
                else if (target is FamilyInventoryCollection family)
                {
                    purchaseTargetOrganization = family.ActiveOrganization;
                }

                if (purchaseTargetOrganization != null)
                {
                    purchaseTargetOrganization.RegisterPlannedPurchase(resourcesToBuy);
                }


                // Two separate lists are built from resourcesToBuy: one is passed to the
                // reservation call, and the other is kept in buyListReservation so FreeReservation
                // can free the same amounts.
                List<ResourceCostTuple> resources = Utils.DeepCopyResourceList(resourcesToBuy);
                List<ResourceCostTuple> resourcesReserver = Utils.DeepCopyResourceList(resourcesToBuy);

                // The general goal type is tested first, then the equipment, food and animal-food
                // variants. Animal food uses the Undefined resource type together with the
                // animalFood flag, which FreeReservation checks.
                ACCollectContractedResourcesFromPurchaseGoal goal = c as ACCollectContractedResourcesFromPurchaseGoal;
                if (goal != null)
                {
                    organization.ReserveFromPurchaseList(goal.resourceType, resourcesReserver);
                    buyListReservation = new BuyListReservation()
                    {
                        resourceType = goal.resourceType,
                        resources = resources
                    };
                }
                else if (c is ACCollectContractedResourcesFromPurchaseGoalEquipment)
                {
                    organization.ReserveFromPurchaseList(ResourceType.Equipment, resourcesReserver);
                    buyListReservation = new BuyListReservation()
                    {
                        resourceType = ResourceType.Equipment,
                        resources = resources
                    };
                }
                else if (c is ACCollectContractedResourcesFromPurchaseGoalFood fgoal)
                {
                    organization.ReserveFromPurchaseList(ResourceType.Food, resourcesReserver);
                    buyListReservation = new BuyListReservation()
                    {
                        resourceType = ResourceType.Food,
                        resources = resources
                    };
                }
                else if (c is ACCollectContractedResourcesFromPurchaseGoalAnimalFood afgoal)
                {
                    organization.ReserveFromPurchaseListAnimalFood(resourcesReserver);
                    buyListReservation = new BuyListReservation()
                    {
                        resourceType = ResourceType.Undefined,
                        animalFood = true,
                        resources = resources
                    };
                }
            }
        }   
        else if(activity is ACPurchaseAnimal purchaseActivity)
        {
            organization = (AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization();
            // The reservation is keyed by the execution target. ChangePlanReservedTarget therefore
            // never swaps the target for this activity, and FreeReservation frees the animal
            // purchase with the same target.
            organization.ReserveFromAnimalPurchaseList(executionTarget);
        }
        else if (activity is ACPayTaxes)
        {
            // An empty consumption list reserves nothing and leaves taxListReservation null.
            List<ResourceCostTuple> taxResources = fromEdge.consumption;
            if (taxResources.Count > 0)
            {
                Dictionary<ResourceName, int> reservation = new Dictionary<ResourceName, int>();
                // The tuple list is turned into a dictionary, which is the form both the
                // reservation call and the later FreeToTaxList take.
                Utils.AccumulateResourcesToDict(reservation, taxResources);
                (AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization().ReserveFromTaxList(reservation);
                taxListReservation = reservation;
            }
        }
        else if (activity is ACPayClergyTaxes)
        {
            List<ResourceCostTuple> taxResources = fromEdge.consumption;
            if (taxResources.Count > 0)
            {
                Dictionary<ResourceName, int> reservation = new Dictionary<ResourceName, int>();
                Utils.AccumulateResourcesToDict(reservation, taxResources);
                (AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization().ReserveFromClergyTaxList(reservation);
                clergyTaxListReservation = reservation;
            }
        }
        else if (activity is ACCollectTaxReturns)
        {
            List<ResourceCostTuple> taxResources = fromEdge.consumption;
            if (taxResources.Count > 0)
            {
                // A single Money entry is expected. Any other shape is logged, but the first
                // entry's amount is still reserved.
                if (taxResources.Count != 1 || taxResources[0].first != ResourceName.Money)
                {
                    Logger.LogAllError("Collect tax return used for something else than coins");
                }
                (AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization().ReserveFromTaxReturns(taxResources[0].second);
                // Stored as a plain amount; a non-zero value is what tells FreeReservation to free
                // it.
                taxReturns = taxResources[0].second;
            }
        }
        else if (activity is ACDeliverContractedResources deliverActivity)
        {
            // Unlike the tax branches there is no empty check, so deliveryContractReservation is
            // non-null even when the production list is empty.
            List<ResourceCostTuple> resourcesToProduce = fromEdge.production;

            organization = (AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization();
            organization.ReserveFromDeliveryContract(activeOrganizationTarget, resourcesToProduce);
            deliveryContractReservation = new Dictionary<ResourceName, int>();
            Utils.AccumulateResourcesToDict(deliveryContractReservation, resourcesToProduce);
        }
        else if (activity is ACCollectCollectionContract collectionActivity)
        {
            List<ResourceCostTuple> resourcesToCollect = fromEdge.consumption;
            if (resourcesToCollect.Count > 0)
            {
                organization = (AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization();
                // The collection organization is the family behind consumeTarget. It is null when
                // consumeTarget is not a FamilyInventoryCollection.
                ActiveOrganization collectionTarget = (consumeTarget as FamilyInventoryCollection)?.ActiveOrganization;
                organization.ReserveFromCollectionContract(collectionTarget, resourcesToCollect);
                collectionContractReservation = new Dictionary<ResourceName, int>();
                Utils.AccumulateResourcesToDict(collectionContractReservation, resourcesToCollect);
            }
        }
    }
    
    /// <summary>
    /// Undoes every reservation the constructor made, clears or nulls each holder so later saves
    /// record nothing, releases the execution target and partner, and finally removes the step from
    /// activityPlanStepDB.
    /// </summary>
    public void FreeReservation()
    {
        foreach (KeyValuePair<IAITargetable, GroundResourceContract> kv in contracts)
        {
            ActiveOrganization organization = (AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization();
            // A contract is handed back only if its ticket still exists in resourceTicketDB.
            // Tickets already used up or removed are dropped.
            if (kv.Value.ticket != null && EconomyManager.instance.resourceTicketDB.ContainsKey(kv.Value.ticket.GetNumID()))
            {
                organization.AddContract(kv.Value);
            }
        }
        contracts.Clear();

        if (buyListReservation != null)
        {
            if (purchaseTargetOrganization != null)
            {
                // The planned purchase is unregistered with the buy list's resources, which are
                // the same amounts that were registered in the constructor.
                Dictionary<ResourceName, int> planReservation = new Dictionary<ResourceName, int>();
                Utils.AccumulateResourcesToDict(planReservation, buyListReservation.resources);
                purchaseTargetOrganization.UnregisterPlannedPurchase(planReservation);
            }

            ActiveOrganization organization = (AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization();
            // The animalFood flag picks the animal-food list; otherwise the list of the stored
            // resource type is used.
            if (buyListReservation.animalFood)
            {
                organization.FreeToPurchaseListAnimalFood(buyListReservation.resources);
            }
            else
            {
                organization.FreeToPurchaseList(buyListReservation.resourceType, buyListReservation.resources);
            }
            buyListReservation = null;
        }

        if (taxListReservation != null)
        {
            (AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization().FreeToTaxList(taxListReservation);
            taxListReservation = null;
        }

        if (clergyTaxListReservation != null)
        {
            (AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization().FreeToClergyTaxList(clergyTaxListReservation);
            clergyTaxListReservation = null;
        }

        if(taxReturns != 0)
        {
            (AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization().FreeToTaxCollection(taxReturns);
            taxReturns = 0;
        }

        if (deliveryContractReservation != null)
        {
            (AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization().FreeFromDeliveryContract(activeOrganizationTarget, deliveryContractReservation, activity is ACDeliverContractedResourcesIntoStorage);
            deliveryContractReservation = null;
        }

        if (collectionContractReservation != null)
        {
            (AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization().FreeFromCollectionContract(activeOrganizationTarget, collectionContractReservation);
            collectionContractReservation = null;
        }

        if (executionTarget != null)
        {
            executionTarget.FreeAsPlanTarget(AIAgent, this);
        }
        if(cooperativePartner != null)
        {
            cooperativePartner.FreeAsPlanPartner(AIAgent, this);
        }

        // executionTarget is not cleared above, so it still identifies the reserved animal here.
        if(activity is ACPurchaseAnimal)
        {
            (AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization().FreeFromAnimalPurchaseList(executionTarget);
        }

        // Removal comes last, after all the frees that use this step's data.
        AIManager.instance.activityPlanStepDB.RemoveFromDB(id);
    }

    /// <summary>
    /// Releases only the execution target and cooperative partner, then removes the step. Resource
    /// reservations are neither freed nor returned here.
    /// </summary>
    public void OnFinishedProduction()
    {
        IAITargetable executionTarget = this.executionTarget;
        if (executionTarget != null)
        {
            executionTarget.FreeAsPlanTarget(AIAgent, this);
        }
        if(cooperativePartner != null)
        {
            cooperativePartner.FreeAsPlanPartner(AIAgent, this);
        }

        AIManager.instance.activityPlanStepDB.RemoveFromDB(id);
    }

    /// <summary>
    /// Writes the step into a save record. Dictionaries become parallel arrays in enumeration
    /// order, and references become string or numeric IDs. A missing reservation leaves its arrays
    /// null, and a missing numeric target stays 0.
    /// </summary>
    public ISerializableItem Serialize()
    {
        ActivityPlanStepSaveData saveData = new ActivityPlanStepSaveData();
        saveData.id = id;
        saveData.activityNameID = activityNameID;

        saveData.productionResources = new int[production.Count];
        saveData.productionValues = new int[production.Count];
        int i = 0;
        foreach (KeyValuePair<ResourceName, int> p in production)
        {
            saveData.productionResources[i] = (int)p.Key;
            saveData.productionValues[i] = p.Value;
            i++;
        }

        saveData.consumptionResources = new int[consumption.Count];
        saveData.consumptionValues = new int[consumption.Count];
        i = 0;
        foreach (KeyValuePair<ResourceName, int> p in consumption)
        {
            saveData.consumptionResources[i] = (int)p.Key;
            saveData.consumptionValues[i] = p.Value;
            i++;
        }

        saveData.effectsNames = new string[effects.Count];
        saveData.effectsValues = new bool[effects.Count];
        i = 0;
        foreach (KeyValuePair<string, bool> p in effects)
        {
            saveData.effectsNames[i] = p.Key;
            saveData.effectsValues[i] = p.Value;
            i++;
        }

        saveData.produceTargetID = produceTargetID;
        saveData.consumeTargetID = consumeTargetID;
        // Left null when there is no target, which is what BindSaveData checks for.
        if(executionTarget != null)
        {
            saveData.executionTargetID = executionTarget.GetID();
        }
        if (cooperativePartner != null)
        {
            // Saved through the agent type's ID; BindSaveData resolves it back to the agent with
            // GetAgent.
            saveData.cooperativeTargetID = cooperativePartner.AIAgentType.GetID();
        }

        saveData.contractSaveDatas=new GroundResourceContractSaveData[contracts.Count];
        i = 0;
        foreach (KeyValuePair<IAITargetable,GroundResourceContract> k in contracts)
        {
            // Only the contract values are saved; the dictionary keys are rebuilt from each
            // contract's target when binding.
            saveData.contractSaveDatas[i] = k.Value.Serialize() as GroundResourceContractSaveData;
            i++;
        }

        if(buyListReservation != null)
        {
            saveData.buyListSaveData = buyListReservation.Serialize() as BuyListReservationSaveData;
        }

        if (taxListReservation != null)
        {
            saveData.taxListReservationIDs = new int[taxListReservation.Count];
            saveData.taxListReservationAmounts = new int[taxListReservation.Count];
            i = 0;
            foreach (KeyValuePair<ResourceName, int> d in taxListReservation)
            {
                saveData.taxListReservationIDs[i] = (int)d.Key;
                saveData.taxListReservationAmounts[i] = d.Value;
                i++;
            }
        }

        if (clergyTaxListReservation != null)
        {
            saveData.clergyTaxListReservationIDs = new int[clergyTaxListReservation.Count];
            saveData.clergyTaxListReservationAmounts = new int[clergyTaxListReservation.Count];
            i = 0;
            foreach (KeyValuePair<ResourceName, int> d in clergyTaxListReservation)
            {
                saveData.clergyTaxListReservationIDs[i] = (int)d.Key;
                saveData.clergyTaxListReservationAmounts[i] = d.Value;
                i++;
            }
        }
        saveData.taxReturns = taxReturns;

        if(activeOrganizationTarget != null)
        {
            saveData.familyTargetID = activeOrganizationTarget.GetNumID();
        }

        if(herdTarget != null)
        {
            saveData.herdTargetID = herdTarget.GetNumID();
        }

        if(zoneTarget != null)
        {
            saveData.zoneTargetID = zoneTarget.GetNumID();
        }

        if(deliveryContractReservation != null)
        {
            saveData.deliveryContractReservationIDs = new int[deliveryContractReservation.Count];
            saveData.deliveryContractReservationAmounts = new int[deliveryContractReservation.Count];
            i = 0;
            foreach (KeyValuePair<ResourceName, int> d in deliveryContractReservation)
            {
                saveData.deliveryContractReservationIDs[i] = (int)d.Key;
                saveData.deliveryContractReservationAmounts[i] = d.Value;
                i++;
            }
        }

        if (collectionContractReservation != null)
        {
            saveData.collectionContractReservationIDs = new int[collectionContractReservation.Count];
            saveData.collectionContractReservationAmounts = new int[collectionContractReservation.Count];
            i = 0;
            foreach (KeyValuePair<ResourceName, int> d in collectionContractReservation)
            {
                saveData.collectionContractReservationIDs[i] = (int)d.Key;
                saveData.collectionContractReservationAmounts[i] = d.Value;
                i++;
            }
        }

        saveData.purchaseTargetOrganization = purchaseTargetOrganization == null ? 0 : purchaseTargetOrganization.GetNumID();

        return saveData;
    }
    /// <summary>
    /// Restores the plain values into an instance made by the parameterless constructor, whose
    /// collections must already exist. References are left for BindSaveData. Contracts go into
    /// tempContracts because their target keys cannot be built yet.
    /// </summary>
    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        ActivityPlanStepSaveData s = (ActivityPlanStepSaveData)saveData;

        id = s.id;
        activityNameID = s.activityNameID;

        for (int i = 0; i < s.productionResources.Length; i++)
        {
            production.Add((ResourceName)s.productionResources[i], s.productionValues[i]);
        }
        for (int i = 0; i < s.consumptionResources.Length; i++)
        {
            consumption.Add((ResourceName)s.consumptionResources[i], s.consumptionValues[i]);
        }
        for (int i = 0; i < s.effectsNames.Length; i++)
        {
            effects.Add(s.effectsNames[i], s.effectsValues[i]);
        }

        produceTargetID = s.produceTargetID;
        consumeTargetID = s.consumeTargetID;

        for (int i = 0; i < s.contractSaveDatas.Length; i++)
        {
            GroundResourceContract gc = new GroundResourceContract();
            // A single MoveNext runs the nested load up to its first yield.
            gc.LoadSaveData(s.contractSaveDatas[i]).MoveNext();
            tempContracts.Add(gc);
        }

        if(s.buyListSaveData != null)
        {
            buyListReservation = new BuyListReservation();
            // A single MoveNext is enough because BuyListReservation.LoadSaveData does all its
            // work before its yield break.
            buyListReservation.LoadSaveData(s.buyListSaveData).MoveNext();
        }

        // A null ID array means no reservation was saved, and the dictionary stays null.
        if (s.taxListReservationIDs != null)
        {
            taxListReservation = new Dictionary<ResourceName, int>();
            for (int i = 0; i < s.taxListReservationIDs.Length; i++)
            {
                taxListReservation.Add((ResourceName)s.taxListReservationIDs[i], s.taxListReservationAmounts[i]);
            }
        }

        if (s.clergyTaxListReservationIDs != null)
        {
            clergyTaxListReservation = new Dictionary<ResourceName, int>();
            for (int i = 0; i < s.clergyTaxListReservationIDs.Length; i++)
            {
                clergyTaxListReservation.Add((ResourceName)s.clergyTaxListReservationIDs[i], s.clergyTaxListReservationAmounts[i]);
            }
        }

        if (s.deliveryContractReservationIDs != null)
        {
            deliveryContractReservation = new Dictionary<ResourceName, int>();
            for (int i = 0; i < s.deliveryContractReservationIDs.Length; i++)
            {
                deliveryContractReservation.Add((ResourceName)s.deliveryContractReservationIDs[i], s.deliveryContractReservationAmounts[i]);
            }
        }

        if (s.collectionContractReservationIDs != null)
        {
            collectionContractReservation = new Dictionary<ResourceName, int>();
            for (int i = 0; i < s.collectionContractReservationIDs.Length; i++)
            {
                collectionContractReservation.Add((ResourceName)s.collectionContractReservationIDs[i], s.collectionContractReservationAmounts[i]);
            }
        }

        taxReturns = s.taxReturns;
        // All work is done before this yield, so one MoveNext by the caller completes the load.
        yield return 0;
    }
    /// <summary>
    /// Resolves the saved IDs to live objects, so it needs the other databases loaded first. It
    /// must run after LoadSaveData on the same instance, because it reads tempContracts by index.
    /// </summary>
    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        ActivityPlanStepSaveData s = (ActivityPlanStepSaveData)saveData;

        if (s.consumeTargetID.Contains("FCollection_"))
        {
            // Takes the text after the first underscore; for example, "FCollection_12" gives "12".
            // An unknown organization leaves consumeTarget null.
            string nid = s.consumeTargetID.Split('_')[1];
            ActiveOrganization ao = NPCManager.instance.activeOrganizationDB.GetItemByID(nid);
            if(ao != null)
            {
                consumeTarget = ao.inanimateInventoryCollection;
            }
        }
        else if (s.consumeTargetID.Equals("WCollection"))
        {
            // The warehouse collection is bound to the player's inventory.
            consumeTarget = PlayerManager.instance.playerInventory;
        }
        else if(s.consumeTargetID.Equals("Collection"))
        {
            //unused
        }
        else
        {
            // Agent types resolve to their agent, mirroring the constructor, which saved agents
            // through AIAgentType.GetID(). An ID that resolves to nothing leaves consumeTarget
            // null.
            IAITargetable consumeT = Utils.GetTargetableByID(s.consumeTargetID);
            if(consumeT is IAIAgentType aiResourceFlow)
            {
                consumeTarget = aiResourceFlow.GetAgent();
            }
            else if(consumeT != null)
            {
                consumeTarget = consumeT;
            }
        }

        if(s.executionTargetID != null)
        {
            executionTarget = Utils.GetTargetableByID(s.executionTargetID);
        }

        if(s.cooperativeTargetID != null)
        {
            // The saved ID must resolve to an IAIAgentType; otherwise the as-cast gives null.
            cooperativePartner = (Utils.GetTargetableByID(s.cooperativeTargetID) as IAIAgentType).GetAgent();
        }

        for (int i = 0; i < s.contractSaveDatas.Length; i++)
        {
            // Both loops walk contractSaveDatas in the same order, so index i of tempContracts
            // belongs to save entry i. Contracts are only inserted after binding, once their
            // target key exists.
            tempContracts[i].BindSaveData(s.contractSaveDatas[i]).MoveNext();
            contracts.Add(tempContracts[i].target, tempContracts[i]);
        }
        // Emptied so the loaded contracts live only in the contracts dictionary.
        tempContracts.Clear();

        if(s.buyListSaveData != null)
        {
            buyListReservation.BindSaveData(s.buyListSaveData).MoveNext();
        }

        // 0 means no family target was saved.
        if(s.familyTargetID > 0)
        {
            activeOrganizationTarget = NPCManager.instance.activeOrganizationDB.GetItemByID(s.familyTargetID);
        }

        if(s.herdTargetID > 0)
        {
            herdTarget = AnimalManager.instance.herdDB.GetItemByID(s.herdTargetID);
        }

        // Zone and purchase organization are looked up without a >0 check; what a lookup of 0
        // returns is up to the database.
        zoneTarget = BuildManager.instance.zoneDB.GetItemByID(s.zoneTargetID);

        purchaseTargetOrganization = NPCManager.instance.activeOrganizationDB.GetItemByID(s.purchaseTargetOrganization);

        yield return 0;
    }

    /// <summary>
    /// Runs the post-load step of each contract and of the buy list. The flag stops a second call
    /// from repeating it.
    /// </summary>
    public IEnumerator AfterLoadingFinished()
    {
        if (hasExecutedAfterLoadingFinished)
        {
            yield break;
        }
        hasExecutedAfterLoadingFinished = true;


        foreach(KeyValuePair<IAITargetable,GroundResourceContract> kv in contracts)
        {
            kv.Value.AfterLoadingFinished().MoveNext();
        }

        if(buyListReservation != null)
        {
            buyListReservation.AfterLoadingFinished().MoveNext();
        }

        yield break;
    }

    /// <summary>
    /// For example, id 7 gives "ActivityPlanStep_7".
    /// </summary>
    public string GetID()
    {
        return "ActivityPlanStep_" + id;
    }

    public int GetNumID()
    {
        return id;
    }

    public void OnPrepareDestroyDBItem()
    {
    }

    public void OnDestroyDBItem()
    {
    }

    /// <summary>
    /// Moves the reservation to a new target only when a current target exists, the new one
    /// differs, and the activity is not an animal purchase. If there is no current target, the new
    /// one is neither stored nor reserved.
    /// </summary>
    public void ChangePlanReservedTarget(IAITargetable target)
    {
        if (executionTarget != null && executionTarget != target && !(activity is ACPurchaseAnimal))
        {
            executionTarget.FreeAsPlanTarget(AIAgent, this);
            executionTarget = target;
            executionTarget.ReserveAsPlanTarget(AIAgent, this);
        }
    }
}
