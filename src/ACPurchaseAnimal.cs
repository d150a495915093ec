/*
 * Shared base for the activities in which an NPC buys a live animal or an animal corpse from a
 * store. A subclass's planning step puts the chosen animal or corpse in the plan step's execution
 * target. TryGetValidTargets turns that target into the stores owned by the seller, and
 * ExecuteActivitySteps runs at the chosen store. Execution checks the seller and the subclass's
 * for-sale rule before and after a timed wait, then pays with the agent's reserved resources.
 * After payment it moves ownership to the buyer and updates the market's sale records.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class ACPurchaseAnimal : AIActivity
{
    /// <summary>
    /// One candidate source for one animal type during planning. fromWarehouse and fromCaravan are
    /// 0/1 flags, and both 0 means a village store. price is the base that each animal's price
    /// percentage is multiplied by, and pricePercentageDiff is the ratio the subclasses sort
    /// options by, cheapest first.
    /// </summary>
    public struct PurchaseOption{
        public AnimalName animalName;
        public int fromWarehouse;
        public int fromCaravan;
        public int price;
        public float pricePercentageDiff;
        public int pricePerWeight;
        public int allowedBuyAmount;
        public bool wantsMale;
        /// <summary>
        /// Sex filters read only by WantsAnimalBySpecifiedSex; options built without them leave
        /// both false, so that method would reject every animal.
        /// </summary>
        public bool wantsFemale;

        public bool WantsAnimalBySpecifiedSex(Gender baseAnimalGender){
            // Every gender value other than Female is checked against wantsMale.
            if(baseAnimalGender == Gender.Female){
                return wantsFemale;
            }
            else{
                return wantsMale;
            }
        }
    }

    /// <summary>
    /// Subclass rule that the target is still listed for sale; ExecuteActivitySteps calls it twice,
    /// before and after the timed wait.
    /// </summary>
    protected abstract bool ValidateAnimalOrCorpseIsForSale(IAITargetable targetable, ActiveOrganization buyingOrganization);
    public override bool ActivityIsNotDifficultyScalable { get { return true; } }
    public override ResourceFlowTargetType ProductionResourceFlowTargetType { get { return ResourceFlowTargetType.Other; } }
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType { get { return ResourceFlowTargetType.Agent; } }
	public override ResourceConsumeOption ActivityResourceConsumeOption { get { return ResourceConsumeOption.Condition; } }
    public override bool ActivityIsPenalisable { get { return false; } }
    public ACPurchaseAnimal(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "", Debuffs.ActivityLaborCategory.None)
	{
		// Any NPC can run this without a profession, and the base duration from the game settings
		// is passed to CalculateTargetTime at execution.
		requiresProfession = false;
		baseExecutionTime = GameManager.instance.gameSettings.resourceTransactionBaseTime;
	}

    public override string GetActivityGerund() {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Purchasing) + " " + LocalizationManager.GetDisplayName(ResourceType.Animal);
    }

    protected override bool ValidateTargetable(IAITargetable targetable){
        // Rejects every targetable; this activity's targets are built in TryGetValidTargets from
        // the plan step's target instead.
        return false;
    }

	/// <summary>
	/// Turns the animal or corpse picked during planning into the stores where it can be bought.
	/// Returns null when the target is missing, is neither a Corpse nor an ActiveAnimal, has no
	/// owning organization, or no candidate store belongs to that organization. Otherwise returns
	/// the matching store structures sorted by distance from the agent.
	/// </summary>
	protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
	{
        IAITargetable animalOrCorpse = AIAgent.CAPlanStep.executionTarget;
        // The Equals(null) test also catches an object whose equality override reports it as null,
        // which the reference check alone misses.
        if(animalOrCorpse == null || animalOrCorpse.Equals(null)){
            return null;
        }

        ActiveOrganization corpseOrAnimalOrg = null;
        Corpse corpse = animalOrCorpse as Corpse;
        if(corpse != null){
            corpseOrAnimalOrg = corpse.GetOwningActiveOrganization();
        }
        else{
            ActiveAnimal activeAnimal = animalOrCorpse as ActiveAnimal;
            if(activeAnimal != null){
              corpseOrAnimalOrg = activeAnimal.GetActiveOrganization(); 
            }
            else{
                return null;
            }
        }
        
        if(corpseOrAnimalOrg == null){
            return null;
        }

        HashSet<StructureBehavior.StoreBehavior> candidateStores = null;

        // The seller's kind picks the store pool: the ruling organization sells through warehouse
        // stores, caravan-family organizations through caravan stores, and every other
        // organization through village stores.
        if (corpseOrAnimalOrg.IsRulingOrganization()) {
            candidateStores = MarketManager.instance.warehouseOpenStores;
        }
        else if (corpseOrAnimalOrg.baseOrganization.IsCaravanFamily()) {
            candidateStores = MarketManager.instance.caravanOpenStores;
        } 
        else {
            candidateStores = MarketManager.instance.villageOpenStores;
        }
        
        List<IAITargetable> validStores = new List<IAITargetable>(candidateStores.Count);

        // 确保目标动物与商店是同一组织（有时候市场商店是其他组织的）
        foreach (StructureBehavior.StoreBehavior store in candidateStores) {
            if (store.GetOwningOrganization() == corpseOrAnimalOrg) {
                validStores.Add(store.GetStructure());
            }
        }

        if (validStores.Count == 0) {
            return null;
        }

        // 排序
        return SortTargetsByDistance(validStores, AIAgent.GetPosInGrid());
    }

    /// <summary>
    /// Checks that the target's current owner is still the store's owner, so an animal or corpse
    /// that changed owners since planning is rejected. A target that is neither a Corpse nor an
    /// ActiveAnimal passes.
    /// </summary>
    bool IsValidAnimalOrCorpseForSeller(IAITargetable targetToPurchase, StructureBehavior.StoreBehavior store){
        if(targetToPurchase == null || store == null){
            return false;
        }

        Corpse corpse = targetToPurchase as Corpse;
        if(corpse != null){
            ActiveOrganization corpseOrg = corpse.GetOwningActiveOrganization();
            if(corpseOrg == null || corpseOrg != store.GetOwningOrganization()){
                return false;
            }
        }
        else{
            ActiveAnimal activeAnimal = targetToPurchase as ActiveAnimal;
            if(activeAnimal != null){
                ActiveOrganization animalOrg = activeAnimal.GetActiveOrganization();
                if(animalOrg == null || animalOrg != store.GetOwningOrganization()){
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// The order of steps matters. It validates, waits out the transaction time, and validates
    /// again, because the target may have been sold or moved during the wait. It then pays, and
    /// only after a successful payment does it transfer ownership and update market records.
    /// </summary>
    protected override IEnumerator ExecuteActivitySteps()
	{
        StructureBehavior.StoreBehavior store = ((Structure)activityExecutionTarget).GetStructureBehavior() as StructureBehavior.StoreBehavior;
        IAITargetable targetToPurchase = AIAgent.CAPlanStep.executionTarget;
        // A store with no owner or a lost target fails the activity before any time is spent.
        if(store.HasOwner() == false || targetToPurchase == null || targetToPurchase.Equals(null)){
            executedSuccessfuly = false;
            yield break;
        }

        ActiveOrganization buyingOrganization = (AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization();
        if(IsValidAnimalOrCorpseForSeller(targetToPurchase, store) == false || ValidateAnimalOrCorpseIsForSale(targetToPurchase, buyingOrganization) == false){
            executedSuccessfuly = false;
            yield break;
        }


		float activityTime = CalculateTargetTime(baseExecutionTime);
		yield return ExecuteForTime(activityTime);

        // 确认动物在交易时依然被卖着
        if(IsValidAnimalOrCorpseForSeller(targetToPurchase, store) == false || ValidateAnimalOrCorpseIsForSale(targetToPurchase, buyingOrganization) == false){
            executedSuccessfuly = false;
            yield break;
        }

		// An interrupted wait skips payment; otherwise ProcessTransaction with the agent's
		// reserved resources decides success.
		if (!executionInterrupted)
        {
            Dictionary<ResourceName, int> preTransferProduction = AIAgent.GetReservedResources();
            executedSuccessfuly = AIAgent.ProcessTransaction(preTransferProduction);
        }

        if(executedSuccessfuly){
            ActiveOrganization storeOrg = store.GetOwningOrganization();
            Corpse corpse = targetToPurchase as Corpse;
            if(corpse != null){
                // 售卖尸体
                ActiveOrganization corpseOrg = corpse.GetOwningActiveOrganization();
                // The seller's ruling status is read before the corpse changes owner, because
                // afterwards its organization is the buyer.
                bool sellFromRuling = corpseOrg.IsRulingOrganization();
                corpseOrg.RemoveNonZoneTargetable(corpse);
                buyingOrganization.AddNonZoneTargetable(corpse);                

                // Warehouse sales clear the warehouse listing, and sales by other non-caravan
                // organizations go to MarketManager's sale hooks. Caravan-family sellers get no
                // market call here.
                if(sellFromRuling){                
                  MarketManager.instance.RemoveWarehouseAllSold(corpse.mortalBase as BaseAnimal);
                }
                else if(corpseOrg.baseOrganization.IsCaravanFamily() == false){
                    MarketManager.instance.OnCorpseAnimalSold(corpse, storeOrg);
                }
            }
            else{
                ActiveAnimal activeAnimal = targetToPurchase as ActiveAnimal;
                if(activeAnimal != null){
                    ActiveOrganization animalOrg = activeAnimal.GetActiveOrganization();
                    bool sellFromRuling = animalOrg.IsRulingOrganization();
                    // Live animals change membership on the world organizations, not the non-zone
                    // targetable lists used for corpses.
                    animalOrg.worldOrganization.RemoveAnimalMember(activeAnimal.worldAnimal);
                    buyingOrganization.worldOrganization.AddAnimalMember(activeAnimal.worldAnimal);

                    // 买了之后动物会跟着购买者走
                    activeAnimal.SetLeashPriorityAgent(AIAgent);

                    // 统计
                    Achievements.AchievementTrackerManager.TryRegisterAnimalObtained(buyingOrganization, activeAnimal);

                    if(sellFromRuling){                
                      MarketManager.instance.RemoveWarehouseAllSold(activeAnimal.baseAnimal);
                    }
                    else if(animalOrg.baseOrganization.IsCaravanFamily() == false){
                        // An animal from a village seller is recorded as a butcher sale or a
                        // normal sale depending on whether it is currently available for
                        // butchering.
                        if(activeAnimal.AvailableForButchering()){
                            MarketManager.instance.OnButcherAnimalSold(activeAnimal, storeOrg);
                        }
                        else{
                            MarketManager.instance.OnNormalAnimalSold(activeAnimal, storeOrg);
                        }
                    }
                }
            }
        }
	}

    public override bool IsReservingAccessPoints(IAITargetable target) {
        return false;
    }	

	public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
	{
		// The execution cost is whatever production the agent still has outstanding, not a price
		// computed here.
		return AIAgent.GetRemainingProduction();
	}
}
