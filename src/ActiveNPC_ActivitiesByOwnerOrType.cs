/*
 * Builds the activity set an NPC's AI can choose from, based on who owns its active organization,
 * the organization's type, and the NPC's age group, work group and money source. The owner and
 * type are read once, then a series of independent conditions each register their own activities
 * on AIAgent through AddActivity. An NPC can meet several conditions at once, so its set is the
 * union of every block it passes. The order of the blocks is the order of registration. Recipe
 * lookups and the library-hours query run during registration, so EconomyManager and ClergyManager
 * must be ready before this method is called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class ActiveNPC : IAIAgentType, IAITargetable, IGridObject, IAIResourceFlowTarget, INotificationTarget, IDBItem, ISerializable, IResourceReserver, IAIDraggable {

	#region Systems

    /// <summary>
    /// Does not clear any earlier activities; it only calls AddActivity. The if blocks below do not
    /// exclude each other. A Settlement-owned NPC passes the blocks at 14, 38, 164 and 185, and
    /// whichever of the inner type and age checks apply to it. The only early exit is the Young
    /// branch of the Adoption block at the end, and it skips only ACHandOverChild.
    /// </summary>
    private void AddActivitiesByOwnerOrTypeIfNotPrisoner() {
        // Both values are read once into locals and reused by every check below, so a change to
        // the organization during this call does not change which blocks run.
        OrganizationOwner organizationOwner = activeOrganization.GetOrganizationOwner();
        OrganizationType organizationType = activeOrganization.GetOrganizationType();
        // Every owner except Settlement gets a way to leave. This covers Self-owned NPCs and any
        // other owner value.
        if (organizationOwner != OrganizationOwner.Settlement) AIAgent.AddActivity(new ACLeaveVillage(AIAgent, null, null));
        // Shared by settlers and by NobleHouse organizations under any owner. The four celebration
        // meal tiers pass an integer that falls from 4 for SimpleMeal to 1 for ExcellentMeal. The
        // extra trailing true is given only to GoodMeal and ExcellentMeal.
        if (organizationOwner == OrganizationOwner.Settlement || organizationType == OrganizationType.NobleHouse) {
            AIAgent.AddActivity(new ACEatPurchasedMealAtCelebration(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Eating)), null, ResourceName.SimpleMeal, 4, true));
            AIAgent.AddActivity(new ACEatPurchasedMealAtCelebration(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Eating)), null, ResourceName.NormalMeal, 3, true));
            AIAgent.AddActivity(new ACEatPurchasedMealAtCelebration(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Eating)), null, ResourceName.GoodMeal, 2, true, true));
            AIAgent.AddActivity(new ACEatPurchasedMealAtCelebration(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Eating)), null, ResourceName.ExcellentMeal, 1, true, true));
            AIAgent.AddActivity(new ACWalkToBed(AIAgent, null, null));
            AIAgent.AddActivity(new ACAttendSundayService(AIAgent, null, null));
            // Each health condition is paired with one treatment resource, costing one unit:
            // Fracture uses Bandage, Injury uses Salve, and Sickness uses Cure. The same three
            // pairs are repeated for the in-bed variant below, so a change to one pairing should
            // be made in both places.
            AIAgent.AddActivity(new ACTendByDoctorWithStructure(AIAgent, null, null, Debuffs.HealthConditionType.Fracture, new ResourceCostTuple(ResourceName.Bandage, 1)));
            AIAgent.AddActivity(new ACTendByDoctorWithStructure(AIAgent, null, null, Debuffs.HealthConditionType.Injury, new ResourceCostTuple(ResourceName.Salve, 1)));
            AIAgent.AddActivity(new ACTendByDoctorWithStructure(AIAgent, null, null, Debuffs.HealthConditionType.Sickness, new ResourceCostTuple(ResourceName.Cure, 1)));
            AIAgent.AddActivity(new ACTendByDoctorInBed(AIAgent, null, null, Debuffs.HealthConditionType.Fracture, new ResourceCostTuple(ResourceName.Bandage, 1)));
            AIAgent.AddActivity(new ACTendByDoctorInBed(AIAgent, null, null, Debuffs.HealthConditionType.Injury, new ResourceCostTuple(ResourceName.Salve, 1)));
            AIAgent.AddActivity(new ACTendByDoctorInBed(AIAgent, null, null, Debuffs.HealthConditionType.Sickness, new ResourceCostTuple(ResourceName.Cure, 1)));
            AIAgent.AddActivity(new ACRestToHeal(AIAgent, null, null));
            // One generic collector is registered for each of four ResourceType values. Food,
            // animal food and equipment use their own dedicated classes below instead.
            AIAgent.AddActivity(new ACCollectContractedResourcesFromPurchaseGoal(AIAgent, null, null, ResourceType.Potions));
            AIAgent.AddActivity(new ACCollectContractedResourcesFromPurchaseGoal(AIAgent, null, null, ResourceType.Commodity));
            AIAgent.AddActivity(new ACCollectContractedResourcesFromPurchaseGoal(AIAgent, null, null, ResourceType.Material));
            AIAgent.AddActivity(new ACCollectContractedResourcesFromPurchaseGoal(AIAgent, null, null, ResourceType.Drink));
            AIAgent.AddActivity(new ACCollectContractedResourcesFromPurchaseGoalFood(AIAgent, null, null));
            AIAgent.AddActivity(new ACCollectContractedResourcesFromPurchaseGoalAnimalFood(AIAgent, null, null));
            AIAgent.AddActivity(new ACCollectContractedResourcesFromPurchaseGoalEquipment(AIAgent, null, null));
            // The recipe is fetched by string key when the activity is built, not when it runs.
            // The key must therefore already exist in productionRecipesLibrary. The trailing 3 and
            // "Firewood" are passed through unchanged.
            AIAgent.AddActivity(new ACTurnHeatSourceOn(AIAgent, null, null, EconomyManager.instance.productionRecipesLibrary["TurnOnHeatSourceFirewood"], 3, "Firewood"));
            AIAgent.AddActivity(new ACTurnHeatSourceOff(AIAgent, null, null));
        }
        // Settlement-only block. It covers crime, public hearings, coups, stores, bars, animals,
        // taxes, harvesting, building services and skill transfer. The nested checks below narrow
        // some of these by organization type, age group, money source and work group.
        if (organizationOwner == OrganizationOwner.Settlement) {
            AIAgent.AddActivity(new ACDropResources(AIAgent));
            AIAgent.AddActivity(new ACCommitVandalization(AIAgent, null, null));
            AIAgent.AddActivity(new ACTemperDown(AIAgent, null, null));
            AIAgent.AddActivity(new ACCommitMurderByCrime(AIAgent, null, null));
            AIAgent.AddActivity(new ACCommitCoupMurderByCrime(AIAgent, null, null));
            AIAgent.AddActivity(new ACCommitMurderByAssassination(AIAgent, null, null));
            AIAgent.AddActivity(new ACCommitTheft(AIAgent, null, null));
            AIAgent.AddActivity(new ACComposeYourself(AIAgent, null, null));
            AIAgent.AddActivity(new ACAttendExecution(AIAgent, null, null));
            AIAgent.AddActivity(new ACAttendPublicHearingPresenter(AIAgent, null, null));
            AIAgent.AddActivity(new ACAttendPublicHearingAsCounciler(AIAgent, null, null));
            AIAgent.AddActivity(new ACPresentPublicHearingAttenderIssue(AIAgent, null, null));
            AIAgent.AddActivity(new ACPresentExecution(AIAgent, null, null));
            AIAgent.AddActivity(new ACCollectCollectionContract(AIAgent, null, null));
            AIAgent.AddActivity(new ACGatherForUprisingDemesne(AIAgent, null, null));
            AIAgent.AddActivity(new ACGatherForUprisingOpposition(AIAgent, null, null));
            AIAgent.AddActivity(new ACPrepareForCoup(AIAgent, null, null));
            AIAgent.AddActivity(new ACPresentPublicHearingCoupIssue(AIAgent, null, null));
            AIAgent.AddActivity(new ACMoveToRuler(AIAgent, null, null));
            AIAgent.AddActivity(new ACProtectRuler(AIAgent, null, null));
            AIAgent.AddActivity(new ACOccupyPrivateStore(AIAgent, null, null));
            AIAgent.AddActivity(new ACOccupyMarketStore(AIAgent, null, null));
            AIAgent.AddActivity(new ACPerformBlessing(AIAgent, null, null, EconomyManager.instance.productionRecipesLibrary["PerformBlessing"]));
            // The three drink recipes are registered once for normal bar refills here, and again
            // for celebration refills at 66–68. Adding a drink means adding it to both groups and
            // to the ACCollectContractedAlcoholFromBar entries at 193–195.
            AIAgent.AddActivity(new ACRefillBarWithAlcoholNormal(AIAgent, new ActivitySFXData(null, SFXDefinitions.CookingSFX), null, EconomyManager.instance.productionRecipesLibrary["LoadBarWithBeerPint"]));
            AIAgent.AddActivity(new ACRefillBarWithAlcoholNormal(AIAgent, new ActivitySFXData(null, SFXDefinitions.CookingSFX), null, EconomyManager.instance.productionRecipesLibrary["LoadBarWithWineCup"]));
            AIAgent.AddActivity(new ACRefillBarWithAlcoholNormal(AIAgent, new ActivitySFXData(null, SFXDefinitions.CookingSFX), null, EconomyManager.instance.productionRecipesLibrary["LoadBarWithMeadGlass"]));
            AIAgent.AddActivity(new ACRefillBarWithMealsNormal(AIAgent, null, null));
            AIAgent.AddActivity(new ACRefillBarWithAlcoholCelebration(AIAgent, new ActivitySFXData(null, SFXDefinitions.CookingSFX), null, EconomyManager.instance.productionRecipesLibrary["LoadBarWithBeerPint"]));
            AIAgent.AddActivity(new ACRefillBarWithAlcoholCelebration(AIAgent, new ActivitySFXData(null, SFXDefinitions.CookingSFX), null, EconomyManager.instance.productionRecipesLibrary["LoadBarWithWineCup"]));
            AIAgent.AddActivity(new ACRefillBarWithAlcoholCelebration(AIAgent, new ActivitySFXData(null, SFXDefinitions.CookingSFX), null, EconomyManager.instance.productionRecipesLibrary["LoadBarWithMeadGlass"]));
            AIAgent.AddActivity(new ACRefillBarWithMealsCelebration(AIAgent, null, null));
            AIAgent.AddActivity(new ACOccupyBar(AIAgent, null, null));
            AIAgent.AddActivity(new ACOccupyCelebrationBar(AIAgent, null, null));
            AIAgent.AddActivity(new ACLeashAnimalInVillage(AIAgent, null, null));
            AIAgent.AddActivity(new ACRelocateAnimalInVillage(AIAgent, null, null));
            AIAgent.AddActivity(new ACLeashMarkedWildAnimalInVillage(AIAgent, null, null));
            AIAgent.AddActivity(new ACRelocateMarkedWildAnimalInVillage(AIAgent, null, null));
            AIAgent.AddActivity(new ACCleanFeeder(AIAgent, null, null));
            AIAgent.AddActivity(new ACScareAwayHerd(AIAgent, null, null));
            AIAgent.AddActivity(new ACMilkCow(AIAgent, new ActivitySFXData(null, SFXDefinitions.MilkingSFX), null));
            AIAgent.AddActivity(new ACShearSheep(AIAgent, new ActivitySFXData(null, SFXDefinitions.SheepSheeringSFX), new List<EquipmentName> { EquipmentName.Tool }));
            // One ACTame instance is registered for each of the five listed animals. It is
            // selected with the named animalName argument, so taming another species needs its own
            // line.
            AIAgent.AddActivity(new ACTame(AIAgent, null, null, animalName: AnimalName.Chicken));
            AIAgent.AddActivity(new ACTame(AIAgent, null, null, animalName: AnimalName.Cow));
            AIAgent.AddActivity(new ACTame(AIAgent, null, null, animalName: AnimalName.Sheep));
            AIAgent.AddActivity(new ACTame(AIAgent, null, null, animalName: AnimalName.Pig));
            AIAgent.AddActivity(new ACTame(AIAgent, null, null, animalName: AnimalName.Horse));
            AIAgent.AddActivity(new ACPayTaxes(AIAgent, null, null));
            AIAgent.AddActivity(new ACPayClergyTaxes(AIAgent, null, null));
            AIAgent.AddActivity(new ACCollectTaxReturns(AIAgent, null, null));
            AIAgent.AddActivity(new ACPayServiceFees(AIAgent, null, null));
            AIAgent.AddActivity(new ACFillDomesticatedFeeder(AIAgent, new ActivitySFXData(new SFXData(SFXName.FeederRefill)), null));
            AIAgent.AddActivity(new ACCollectEggs(AIAgent, null, null));
            AIAgent.AddActivity(new ACPurchaseNormalAnimal(AIAgent, null, null));
            AIAgent.AddActivity(new ACPurchaseButcherableOrCorpseAnimal(AIAgent, null, null));
            // SmallRock harvesting is open to all settlers. ClayRock and BigRock are registered
            // only for Adult and Old NPCs at 122–123.
            AIAgent.AddActivity(new ACHarvestRocks(AIAgent, new ActivitySFXData(null, SFXDefinitions.MiningSFX, new SFXData(SFXName.MountainCollapse)), new List<EquipmentName> { EquipmentName.Tool }, StructureName.SmallRock));
            // This overload takes a group label and a list of crops; the next line uses the
            // single-crop overload for Mushroom. Mushroom therefore appears both in the "Flowers"
            // list and on its own.
            AIAgent.AddActivity(new ACHarvestCrops(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Crop_Harvest)), new List<EquipmentName> { EquipmentName.Tool }, "Flowers", new List<CropName> { CropName.Lavender, CropName.Dandellion, CropName.Echinacea, CropName.Mushroom }, true, false));
            AIAgent.AddActivity(new ACHarvestCrops(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Crop_Harvest)), new List<EquipmentName> { EquipmentName.Tool }, CropName.Mushroom, true, false));
            AIAgent.AddActivity(new ACHarvestFruitsFromTree(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Pickup_Food)), null, ResourceName.Blueberries));
            AIAgent.AddActivity(new ACHarvestFruitsFromTree(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Pickup_Food)), null, ResourceName.Apples));
            AIAgent.AddActivity(new ACHarvestFruitsFromTree(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Pickup_Food)), null, ResourceName.Acorns));
            AIAgent.AddActivity(new ACHarvestFruitsFromTree(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Pickup_Food)), null, ResourceName.Pears));
            AIAgent.AddActivity(new ACFillCasketWithWater(AIAgent, null, null));
            AIAgent.AddActivity(new ACGetWater(AIAgent, null, null));
            AIAgent.AddActivity(new ACPlantDecorativePlant(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Crop_Plant)), null));
            AIAgent.AddActivity(new ACRemoveSickDecorativePlant(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Crop_Harvest)), null));
            AIAgent.AddActivity(new ACEquip(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.EquipEquipment)), null));
            AIAgent.AddActivity(new ACPickupAnimalCorpse(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Pickup_General)), null));
            AIAgent.AddActivity(new ACStoreAnimalCorpseInKnackery(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Drop_General)), null));
            AIAgent.AddActivity(new ACStoreAnimalCorpseInZone(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Drop_General)), null));
            AIAgent.AddActivity(new ACRepairStructure(AIAgent, new ActivitySFXData(null, SFXDefinitions.BuildingSFX), new List<EquipmentName> { EquipmentName.Tool }));
            // Enum.GetValues walks every BuildableTierName value and adds an owned and an unowned
            // build-service purchase for each. The number added is twice the number of enum
            // values, so a new tier gets both activities with no change here.
            foreach (BuildableTierName buildableTierName in Enum.GetValues(typeof(BuildableTierName))) {
                AIAgent.AddActivity(new ACPurchaseBuildService(AIAgent, null, null, buildableTierName: buildableTierName));
                AIAgent.AddActivity(new ACPurchaseBuildServiceUnowned(AIAgent, null, null, buildableTierName: buildableTierName));
            }
            // Read once and reused by the four skill activities below. The duration argument is
            // int arithmetic: the factor times the hours times 3600. With 8 hours, the transfer
            // activities get 7 × 8 × 3600 = 201600. If the query returns 0, every one of these
            // durations is 0.
            int libraryOpenedHours = ClergyManager.instance.GetLibraryOpenedHours();
            // The Reading transfer costs one Manuscript and passes an extra true. The Writing
            // transfer on the next line costs four PaperStack and omits that flag.
            AIAgent.AddActivity(new ACTransferSkillOnNPC(AIAgent, null, null, Skills.SkillName.Reading, 7 * libraryOpenedHours * 60 * 60, 5, new ActivityTransaction(new List<ResourceCostTuple> { new ResourceCostTuple(ResourceName.Manuscript, 1) }), true));
            AIAgent.AddActivity(new ACTransferSkillOnStructure(AIAgent, null, null, Skills.SkillName.Writing, 7 * libraryOpenedHours * 60 * 60, 5, new ActivityTransaction(new List<ResourceCostTuple> { new ResourceCostTuple(ResourceName.PaperStack, 4) })));
            // Clergy also get the learning side of the same two skills. Each uses factor 10
            // instead of 7, so with 8 hours the duration is 10 × 8 × 3600 = 288000. The costs are
            // the same as the matching transfer: one Manuscript for Reading and four PaperStack
            // for Writing.
            if (organizationType == OrganizationType.Clergy) {
                AIAgent.AddActivity(new ACLearnSkillWithChair(AIAgent, null, null, Skills.SkillName.Reading, 10 * libraryOpenedHours * 60 * 60, 5, new ActivityTransaction(new List<ResourceCostTuple> { new ResourceCostTuple(ResourceName.Manuscript, 1) }), true, true));
                AIAgent.AddActivity(new ACLearnSkillWithStructure(AIAgent, null, null, Skills.SkillName.Writing, 10 * libraryOpenedHours * 60 * 60, 5, StructureName.Bookcase, new ActivityTransaction(new List<ResourceCostTuple> { new ResourceCostTuple(ResourceName.PaperStack, 4) })));
            }
            // Young settlers are excluded from this block. That leaves them without warehouse
            // stores, heavy rock mining, ovens, brewing, love potions, grooming and arguing.
            if (ageGroup == NPCAgeGroup.Adult || ageGroup == NPCAgeGroup.Old) {
                AIAgent.AddActivity(new ACOccupyWarehouseStore(AIAgent, null, null));
                AIAgent.AddActivity(new ACHarvestRocks(AIAgent, new ActivitySFXData(null, SFXDefinitions.MiningSFX, new SFXData(SFXName.MountainCollapse)), new List<EquipmentName> { EquipmentName.Tool }, StructureName.ClayRock));
                AIAgent.AddActivity(new ACHarvestRocks(AIAgent, new ActivitySFXData(null, SFXDefinitions.MiningSFX, new SFXData(SFXName.MountainCollapse)), new List<EquipmentName> { EquipmentName.Tool }, StructureName.BigRock));
                // The oven is set up with the BurnFirewood and BlastFurnaceBurningCoal recipes,
                // ResourceName.Coal and the Household context, on a BlastFurnace. The next line's
                // CollectCoal uses the same Household context and BlastFurnace structure. The two
                // lines have to stay in step so that whatever the oven produces can be taken out.
                AIAgent.AddActivity(new ACUseOven(AIAgent, null, null, EconomyManager.instance.productionRecipesLibrary["BurnFirewood"], EconomyManager.instance.productionRecipesLibrary["BlastFurnaceBurningCoal"], ResourceName.Coal, OvenContext.Household, GenericActivityGerund.Burning, structureToUse: StructureName.BlastFurnace));
                AIAgent.AddActivity(new ACTakeFinishedProductFromOven(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Pickup_Material)), null, EconomyManager.instance.productionRecipesLibrary["CollectCoal"], OvenContext.Household, StructureName.BlastFurnace));
                // Brick comes from an Oven in the Furnace context, and every pie and bread entry
                // uses an Oven in the Bakery context. Each product needs its own line with its own
                // Collect recipe key.
                AIAgent.AddActivity(new ACTakeFinishedProductFromOven(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Pickup_Material)), null, EconomyManager.instance.productionRecipesLibrary["CollectBrick"], OvenContext.Furnace, StructureName.Oven));
                AIAgent.AddActivity(new ACTakeFinishedProductFromOven(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Pickup_Material)), null, EconomyManager.instance.productionRecipesLibrary["CollectBread"], OvenContext.Bakery, StructureName.Oven));
                AIAgent.AddActivity(new ACTakeFinishedProductFromOven(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Pickup_Material)), null, EconomyManager.instance.productionRecipesLibrary["CollectApplePie"], OvenContext.Bakery, StructureName.Oven));
                AIAgent.AddActivity(new ACTakeFinishedProductFromOven(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Pickup_Material)), null, EconomyManager.instance.productionRecipesLibrary["CollectPearPie"], OvenContext.Bakery, StructureName.Oven));
                AIAgent.AddActivity(new ACTakeFinishedProductFromOven(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Pickup_Material)), null, EconomyManager.instance.productionRecipesLibrary["CollectCarrotPie"], OvenContext.Bakery, StructureName.Oven));
                AIAgent.AddActivity(new ACTakeFinishedProductFromOven(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Pickup_Material)), null, EconomyManager.instance.productionRecipesLibrary["CollectMeatPie"], OvenContext.Bakery, StructureName.Oven));
                AIAgent.AddActivity(new ACTakeFinishedProductFromOven(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Pickup_Material)), null, EconomyManager.instance.productionRecipesLibrary["CollectPumpkinPie"], OvenContext.Bakery, StructureName.Oven));
                AIAgent.AddActivity(new ACTakeFinishedProductFromOven(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Pickup_Material)), null, EconomyManager.instance.productionRecipesLibrary["CollectBlueberryPie"], OvenContext.Bakery, StructureName.Oven));
                // No particular profession is required, shown by NPCProfessionName.Undefined. The
                // barrel is prepared at a BrewingStation, and ACClearBrewingBarrel at 137 targets
                // the same station.
                AIAgent.AddActivity(new ACPrepareBrewingBarrel(AIAgent, null, new List<EquipmentName> { EquipmentName.Tool }, EconomyManager.instance.productionRecipesLibrary["PrepareBrewingBarrel"], NPCProfessionName.Undefined, StructureName.BrewingStation, 5));
                AIAgent.AddActivity(new ACConsumeLovePotion(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Drinking)), null));
                AIAgent.AddActivity(new ACGroom(AIAgent, null, null));
                AIAgent.AddActivity(new ACClearBrewingBarrel(AIAgent, null, null, 1800f, StructureName.BrewingStation, 4));
                AIAgent.AddActivity(new ACGoToArgue(AIAgent, null, null));
            }
            // Non-clergy plant trees with ACPlantTree, while clergy get ACPlantTreeClergy at 148.
            // Exactly one tree-planting variant is registered for each settler. TreeName.Undefined
            // is passed to both.
            if (organizationType != OrganizationType.Clergy) {
                AIAgent.AddActivity(new ACPlantTree(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Crop_Plant)), null, TreeName.Undefined));
                // Dating is open to every non-clergy settler who is not Young, including age
                // groups other than Adult and Old.
                if (ageGroup != NPCAgeGroup.Young) AIAgent.AddActivity(new ACGoOnDate(AIAgent, null, null));
            }
            // This check repeats the Clergy test from 116 but runs after the age and non-clergy
            // blocks. Moving these lines changes only the registration order, not which activities
            // are added.
            if (organizationType == OrganizationType.Clergy) {
                AIAgent.AddActivity(new ACHoldSundayService(AIAgent, null, null));
                // ACPerformClergyInitiation is built with the same 1800f and 5 arguments here for
                // Clergy and at 151 for Demesne. Both organization types can therefore perform it.
                AIAgent.AddActivity(new ACPerformClergyInitiation(AIAgent, null, null, 1800f, 5));
                AIAgent.AddActivity(new ACCraftHolyWater(AIAgent, null, null, EconomyManager.instance.productionRecipesLibrary["MakeHolyWater"]));
                AIAgent.AddActivity(new ACPlantTreeClergy(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Crop_Plant)), null, TreeName.Undefined));
            }
            // Demesne settlers can carry out executions and have their own exit through
            // ACLeaveVillageByCoup. Other settlers get only ACPresentExecution and
            // ACAttendExecution from the general block.
            if (organizationType == OrganizationType.Demesne) {
                AIAgent.AddActivity(new ACPerformClergyInitiation(AIAgent, null, null, 1800f, 5));
                AIAgent.AddActivity(new ACPerformExecution(AIAgent, null, null));
                AIAgent.AddActivity(new ACLeaveVillageByCoup(AIAgent, null, null));
            }
            // Only NPCs paying from private money can donate to their origin family or collect
            // demesne payments. The same UsesPrivateMoney result is passed into the meal and
            // alcohol purchases at 190 and 192.
            if (UsesPrivateMoney()) {
                AIAgent.AddActivity(new ACDonateToOriginFamily(AIAgent));
                AIAgent.AddActivity(new ACCollectDemesnePayment(AIAgent, null, null));
            }
            // global:: makes WorkGroupCategory resolve to the top-level type rather than any
            // member of the same name in this class. Military and Ruler work groups are the only
            // ones given mounting and horse-riding training.
            if (baseNPC.GetWorkGroupCategory() == global::WorkGroupCategory.Military || baseNPC.GetWorkGroupCategory() == global::WorkGroupCategory.Ruler) {
                AIAgent.AddActivity(new ACMount(AIAgent, null, null));
                AIAgent.AddActivity(new ACTrainHorseRidingSkill(AIAgent, null, null));
            }
        }
        // Delivery organizations under any owner share cart and storage delivery with settlers.
        if (organizationOwner == OrganizationOwner.Settlement || organizationType == OrganizationType.Delivery) {
            AIAgent.AddActivity(new ACDeliverContractedResourcesAsCart(AIAgent));
            AIAgent.AddActivity(new ACDeliverContractedResourcesIntoStorage(AIAgent));
        }
        // Self-owned NPCs eat through ACEatPurchasedMeal instead of the celebration version. The
        // tiers and trailing flags match 15–18. They also get their own animal handling and a way
        // to flee.
        if (organizationOwner == OrganizationOwner.Self) {
            AIAgent.AddActivity(new ACEatPurchasedMeal(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Eating)), null, ResourceName.SimpleMeal, 4, true));
            AIAgent.AddActivity(new ACEatPurchasedMeal(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Eating)), null, ResourceName.NormalMeal, 3, true));
            AIAgent.AddActivity(new ACEatPurchasedMeal(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Eating)), null, ResourceName.GoodMeal, 2, true, true));
            AIAgent.AddActivity(new ACEatPurchasedMeal(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Eating)), null, ResourceName.ExcellentMeal, 1, true, true));
            AIAgent.AddActivity(new ACRelocateLeavingAnimal(AIAgent, null, null));
            AIAgent.AddActivity(new ACLeashLeavingAnimal(AIAgent, null, null));
            AIAgent.AddActivity(new ACFleeFromVillage(AIAgent, null, null));
        }
        // This check uses only the organization type, so a Caravan of any owner gets store,
        // storage and below-market buying. The owner-based checks above still apply as well.
        if (organizationType == OrganizationType.Caravan) {
            AIAgent.AddActivity(new ACOccupyCaravanStore(AIAgent, null, null));
            AIAgent.AddActivity(new ACFillCaravanStorage(AIAgent, null, null));
            AIAgent.AddActivity(new ACCollectContractedResourcesBelowMarketValue(AIAgent, null, null));
            AIAgent.AddActivity(new ACPurchaseNormalAnimalBelowMarketPrice(AIAgent, null, null));
            AIAgent.AddActivity(new ACLeashAnimalInVillage(AIAgent, null, null));
            AIAgent.AddActivity(new ACRelocateAnimalInVillage(AIAgent, null, null));
        }
        // Meals are collected from a bar for each of the four tiers, each with the same count of
        // 2. ACPurchaseMealFromBar receives UsesPrivateMoney() and 4.
        if (organizationOwner == OrganizationOwner.Self || organizationOwner == OrganizationOwner.Settlement) {
            AIAgent.AddActivity(new ACCollectContractedMealFromBar(AIAgent, null, null, ResourceName.SimpleMeal, 2));
            AIAgent.AddActivity(new ACCollectContractedMealFromBar(AIAgent, null, null, ResourceName.NormalMeal, 2));
            AIAgent.AddActivity(new ACCollectContractedMealFromBar(AIAgent, null, null, ResourceName.GoodMeal, 2));
            AIAgent.AddActivity(new ACCollectContractedMealFromBar(AIAgent, null, null, ResourceName.ExcellentMeal, 2));
            AIAgent.AddActivity(new ACPurchaseMealFromBar(AIAgent, null, null, UsesPrivateMoney(), 4));
            if (ageGroup == NPCAgeGroup.Adult || ageGroup == NPCAgeGroup.Old) {
                AIAgent.AddActivity(new ACPurchaseAlcohol(AIAgent, null, null, UsesPrivateMoney()));
                AIAgent.AddActivity(new ACCollectContractedAlcoholFromBar(AIAgent, null, null, ResourceName.BeerPint));
                AIAgent.AddActivity(new ACCollectContractedAlcoholFromBar(AIAgent, null, null, ResourceName.WineCup));
                AIAgent.AddActivity(new ACCollectContractedAlcoholFromBar(AIAgent, null, null, ResourceName.MeadGlass));
                // Within the Adult and Old settlers and Self-owned NPCs of this block, Caravan
                // members are excluded from the relationship and child activities.
                if (organizationType != OrganizationType.Caravan) {
                    AIAgent.AddActivity(new ACNPCHaveSex(AIAgent, null, null));
                    AIAgent.AddActivity(new ACNPCGiveBirth(AIAgent, null, null));
                    AIAgent.AddActivity(new ACHandOverChild(AIAgent, null, null));
                }
            }
            // Military NPCs, as judged by baseNPC.IsMilitary, are left out of general resource
            // collection, purchasing and store emptying. They keep the meal and alcohol activities
            // above.
            if (!baseNPC.IsMilitary()) {
                AIAgent.AddActivity(new ACCollectContractedResourcesByGoal(AIAgent, null, null));
                AIAgent.AddActivity(new ACCollectContractedResourcesExistingAdHoc(AIAgent, null, null));
                AIAgent.AddActivity(new ACPurchaseResources(AIAgent, null, null));
                AIAgent.AddActivity(new ACEmptyAfterOccupyStore(AIAgent, null, null));
                AIAgent.AddActivity(new ACEmptyStore(AIAgent, null, null));
            }
        }
        // Adoption is checked last. A Young member gets only ACStayCloseToNPC and then returns.
        // Because nothing follows this block, the return skips only the ACHandOverChild
        // registration for them, while older members get ACHandOverChild.
        if (organizationType == OrganizationType.Adoption) {
            if (ageGroup == NPCAgeGroup.Young) {
                AIAgent.AddActivity(new ACStayCloseToNPC(AIAgent, null, null));
                return;
            }
            AIAgent.AddActivity(new ACHandOverChild(AIAgent, null, null));
        }
    }
    #endregion
}
