/*
 * Static lookup tables of goal-name strings mapped to long priority values. basePriorities gives
 * each goal's base rank, partnerBonuses gives extra weight for goals done with a partner, and
 * dynamicRanges gives the spread that production goals may move around their base. Keys are plain
 * strings, so a table entry applies only to a goal whose name matches it exactly. Some keys are
 * built from enum member names, so renaming such a member changes the key.
 */
using System.Collections.Generic;
using ZoneBehaviors;

/// <summary>
/// All three dictionaries are filled by collection initializers, which call Add. Any repeated key
/// therefore throws when the class is first used, and the type initializer fails. Every key must
/// stay unique within its own table.
/// </summary>
public static class AIGoalPriorities
{
    /// <summary>
    /// Values range from 1 to 218. A goal can appear both here and in basePriorities with different
    /// numbers: GRelocateCriminalToExecution has a bonus of 110 but a base of 10, and
    /// GRelocateFaintedFamilyMember has a bonus of 16 against a base of 102000.
    /// GCommitCrimeCooperative and GCommitAssassination use 218 in both tables.
    /// </summary>
    public static Dictionary<string, long> partnerBonuses = new() {
        { "GCommitCrimeCooperative", 218L },
        { "GCommitAssassination", 218L },
        { "GRelocateFaintedFamilyMember", 16L },
        { "GNPCProcreate", 2L },
        { "GAnimalProcreate", 1L },
        { "GPerformClergyInitiation", 1L },
        { "GRelocateAnimalLeaving", 1L },
        { "GRelocateCriminalToBench", 10L },
        { "GArrest", 1L },
        { "GRelocateCriminalToExecution", 110L },
        { "GButcherAnimal", 4L },
        { "GMilkCow", 4L },
        { "GShearSheep", 4L },
        { "GWaitOnReturnalWithHorse", 4L },
        { "GDate", 3L },
        { "GArgue", 3L },
        { "AITamingGoal", 3L },
        { "GLeaveMapForWarWithHorse", 3L },
        { "GPrepareForDepartureWithHorse", 2L },
        { "GRelocateAnimalPrioritized", 2L },
        { "GRelocateWildAnimal", 2L },
        { "GTendByDoctorInBed", 2L },
        { "GTendByDoctor", 1L },
        { "GRelocateAnimal", 1L },
        { "GTransferSkill", 1L },
        { "GEquipAnimal", 1L },
        { "GTrainHorseRidingSkill", 1L },
        { "GPerformBlessing", 1L },
        { "GGroom", 1L },
        { "GFeedNPCInNeed", 1L },
        { "GFeedPrisoner", 1L },
        { "GFreeCriminal", 1L },
    };

    /// <summary>
    /// A higher number means a higher rank. The order of entries and the category comments in the
    /// source do not sort anything; only the numbers do. For example, GTrainHorseRidingSkill at 107
    /// sits after GVisitBuriedPerson at 1. The External Force entries at 102000 and above are about
    /// three orders of magnitude beyond everything else, apart from GRemainFainted at 1. Keys such
    /// as "GPurchaseResources" + ResourceType.Food.ToString() are concatenated with the enum member
    /// name. Entries tie freely, for example many goals at 28.
    /// </summary>
    public static Dictionary<string, long> basePriorities = new() {
        //  By Category

        // External Force
        { "GArrestTarget", 103000L },
        { "GFeedNPCInNeedVictim", 102000L },
        { "GRelocateCriminalToBench", 102000L },
        { "GRelocateFaintedFamilyMember", 102000L },
        { "GRemainFainted", 1L },

        // Combat
        { "GFollowMachinima", 422L },
        { "GFleeFromCombat", 321L },
        { "GFight", 320L },

        { "GMoveToFight", 319L },
        { "GCoolDownFromFleeing", 318L },
        { "GCommitCrimeCooperative", 218L },
        { "GCommitAssassination", 218L },
        { "GCommitCrime", 218L },
        { "GFleeCrimeScene", 218L },

        { "GParticipateInUprising", 218L },
        { "GLeaveMapByCoup", 210L },

        { "GRegulateBodyTemperature", 117L },
        { "GManageHeatSourceAtNight", 116L },

        { "GPresentPublicHearingIssue", 110L },
        { "GPresentPublicHearingCoupIssue", 110L },

        { "GBecomeExecuted", 16L },
        { "GRemoveHungerDesperate", 16L },

        { "GArrest", 15L },
        { "GHandOverChild", 15L },

        { "GNPCProcreate", 14L },
        { "GGainEnergy", 13L },

        { "GGainEnergyUrgent", 13L },
        { "GGainEnergyAnimal", 13L },
        { "GGiveBirth", 12L },
        { "GFreeCriminal", 12L },

        { "GPerformExecution", 11L },
        { "GFeedNPCInNeed", 10L },
        { "GFeedPrisoner", 10L },
        { "GRelocateCriminalToExecution", 10L },

        { "GHoldPublicHearing", 9L },
        { "GHoldSundayService", 9L },
        { "GPresentExecution", 9L },
        { "GGuardExecution", 9L },

        { "GLayEgg", 8L },
        { "GCarryMoney", 7L },
        { "GCarryMeals", 7L },

        { "GGainEnergyPatient", 5L },

        { "GSitOnEgg", 4L },

        { "GAnimalProcreate", 2L },
        { "GTendByDoctorInBed", 2L },

        { "GWaitOnReturnalWithHorsePrioritized", 2L },
        { "GPrepareForDepartureWithHorsePrioritized", 2L },
        { "GWaitOnReturnalWithHorse", 1L },
        { "GPrepareForDepartureWithHorse", 2L },
        { "GTendByDoctor", 1L },
        { "GRelocateAnimalLeaving", 1L },
        { "GLeaveMapForWarWithHorsePrioritized", 2L },
        { "GLeaveMapForWarWithHorse", 1L },
        { "GLeaveMapForWar", 1L },
        { "GWaitOnReturnal", 1L },
        { "GPrepareForDeparture", 1L },
        { "GLeaveMapForDelivery", 1L },
        { "GPerformClergyInitiation", 1L },
        { "GPrepareForUprising", 1L },
        { "GPrepareForCoup", 1L },



        // Being invited
        { "GAttendPublicHearing", 13L },
        { "GAttendSundayService", 13L },
        { "GAttendExecution", 13L },


        { "GDate", 12L },

        { "GArgue", 11L },

        // Taxes
        { "GPayTaxes", 10L },
        { "GPayServiceFees", 10L },
        { "GPayClergyTaxes", 9L },
        { "GCollectTaxReturns", 8L },

        // Celebrating
        { "GRefillBarCelebration", 7L },
        { "GOccupyBarCelebration", 6L },
        { "GRemoveHungerAtPublicCelebration", 5L },

        { "GRemoveLoneliness", 4L },

        { "GReduceDiscomfortAtPublicCelebration", 3L },
        { "GLoseBoredomAtPublicCelebration", 2L },
        // Mix
        { "GVisitBuriedPerson", 1L },



        { "GTrainHorseRidingSkill", 107L },
        { "GDonateToOriginFamily", 107L },
        { "GRemainMounted", 107L },


        // Caravans
        { "GRelocateAnimalCaravan", 106L },
        { "GLoadLoadingSite", 105L },
        { "GFillCaravanStorage", 105L },
        { "GFillCaravanStore", 105L },
        { "GCarryAllInventory", 104L },

        // Theatre
        { "GSeeTheatrePlay", 104L },
        { "GPlayAtTheatre", 104L },
        { "GEmptyTheatre", 104L },


        // Animals
        { "GRelocateAnimalPrioritized", 103L },
        { "GRelocateWildAnimal", 103L },
        { "GScareAwayHerd", 103L },
        { "GEmptyStore", 103L },
        { "GDropResources", 102L },

        // Being Cared
        { "GRemoveHungerPatient", 102L },
        { "GConsumeLovePotion", 101L },

        { "GEquip", 101L },
        { "GEquipAnimal", 101L },
        { "GRestToHeal", 101L },


        { "GOccupyStore", 100L },
        { "GLeaveMap", 100L },
        { "GStayCloseToNPC", 100L },
        { "GCollectDemesnePayment", 100L },
        { "GPerformBlessing", 100L },
        { "GPurchaseBuildService", 100L },
        { "GPurchaseBuildServiceUnowned", 100L },

        { "GCollectIntelligence", 99L },

        { "GPurchaseResources", 98L },
        { "GPurchaseAnimalBelowMarketValue", 98L },
        { "GPurchaseResourcesBelowMarketValue", 97L },
        { "GPurchaseResources" + ResourceType.Food.ToString(), 96L },
        { "GPurchaseResources" + ResourceType.Potions.ToString(), 95L },
        { "GPurchaseResources" + ResourceType.Commodity.ToString(), 94L },
        { "GPurchaseResourcesAnimalFood", 93L },
        { "GPurchaseResources" + ResourceType.Material.ToString(), 93L },
        { "GPurchaseAnimal", 93L },
        { "GCollectCollectionContracts", 93L },
        { "GDeliverDeliveryContracts", 92L },

        { "GPurchaseResources" + ResourceType.Equipment.ToString(), 91L },
        { "GPurchaseResources" + ResourceType.Drink.ToString(), 91L },

        { "GFinishCookMeal", 90L },

        { "GRemoveStructureNormal", 89L },
        { "GRemoveUnownedStructure", 89L },

        { "GBuildBlueprintNormal", 88L },
        { "GBuildUnownedBlueprint", 88L },

        { "GEmptyLoadingSite", 87L },

        { "GCollectTrash", 86L },
        { "GCollectContractedResources", 86L },
        { "GCollectWrongStoredResources", 85L },
        { "GTransferSkill", 85L },



        // Friends
        { "GRepairStructure", 84L },
        { "GHoldGuard", 84L },
        { "GLearnSkill" + Skills.SkillName.Reading.ToString(), 83L },
        { "GLearnSkill" + Skills.SkillName.Writing.ToString(), 83L },
        { "GLearnSkill" + Skills.SkillName.Consecration.ToString(), 83L },
        { "GTrainFightingSkill", 83L },
        { "GRepairStructureAfterLearning", 82L },
        { "GBuildBlueprintNormalAfterLearning", 82L },
        { "GObserveArt", 81L },



        // Harvests
        { "GRefillBarNormal", 79L },
        { "GOccupyBarNormal", 78L },
        { "GFillFeeder", 77L },


        { "GRelocateAnimal", 76L },
        { "GHarvestCrops", 75L },

        { "GPlantCrops", 64L },

        { "GPlantTree", 43L },
        { "GPlantRandomTree", 42L },

        // Burying
        { "GBuryNPC", 31L },
        { "GBuryUnownedNPC", 31L },
        { "GStoreAnimalCorpse", 31L },

        { "GBossAround", 30L },
        { "AITamingGoal", 29L },
        { "GCutUpMeat", 29L },

        { "GCleanGraveClergy", 29L },
        { "GCleanGravePersonal", 28L },

        // Gathering
        { "GRepairFishingNet", 28L },
        { "GProduceEggs", 28L },
        { "GMilkCow", 28L },
        { "GShearSheep", 28L },

        // Farming
        { "GTreatCrops", 28L },

        // Hunting
        { "GHuntAnimal", 28L },
        { "GHuntMarkedAnimal", 28L },
        { "GPrepareAnimalCarcass", 28L },

        // Occupation
        { "GReloadTrap", 28L },

        { "GSupplyMineshaft", 28L },

        // Producing
        { "GMineFromMineshaftPrioritized", 27L },
        { "GSievePaperMash", 26L },
        { "GDryWetPaper", 26L },
        { "GDryHides", 26L },
        { "GStretchHides", 26L },
        { "GFillBarrelWithWater", 26L },
        { "GFinishFromJewelryTable", 26L },
        { "GFinishFlailing", 26L },
        { "GFinishBrewing", 26L },
        { "GClearBrewingBarrel", 26L },
        { "GProduceHolyWater", 26L },
        { "GProduceHolyWaterMinister", 26L },
        { "GEmptyMineshaftPrioritized", 26L },
        { "GProducePrioritisedResource", 15L },
        { "GCutTrees", 15L },
        { "GSoakHides", 15L },
        { "GStartBrewingBeer", 15L },
        { "GFillBrewingBarrelWithHoney", 15L },
        { "GFillMashingTubWithGrapes", 15L },
        { "GMineSpecificMountain", 15L },
        { "GMashRags", 15L },
        { "GMineFromMineshaft", 4L },
        { "GRelocatePrioritizedResources", 4L },

        // Other Resource Gathering
        { "GPlanOpposition", 4L },

        // Mix
        { "GManageHeatSourceNormal", 4L },

        // Secondary Structures (to restore construction site)
        { "GRemoveStructureSecondaryClergy", 4L },
        { "GPrepareMeals", 4L },

        { "GStockOnFirewood", 3L },
        { "GHarvestFruits", 3L },
        { "GBuildBlueprintSecondaryClergy", 3L },

        { "GEmptyMineshaft", 2L },

        { "GPrepareBrewingStation", 2L },
        { "GEmptyFinishedOven", 2L },
        { "GRemoveSickDecorativePlants", 2L },

        { "GPlantDecorativePlants", 1L },

        { "GGroom", 3L },

        { "GReduceDiscomfort", 2L },
        { "GLoseBoredom", 1L },
    };
    
    /// <summary>
    /// Each listed goal also appears in basePriorities. When a goal's base and range are passed to
    /// CalculateResourceProductionPriority, the result lies within base ± range for ratios from 0
    /// to 1. For example, GPlantCrops at 64 ± 10 spans 54 to 74, just under GHarvestCrops at 75.
    /// GPlantTree at 43 ± 10 spans 33 to 53 and overlaps GPlantRandomTree at 42. GCutTrees at 15 ±
    /// 10 spans 5 to 25, below GMineFromMineshaftPrioritized at 27.
    /// </summary>
    public static Dictionary<string, long> dynamicRanges = new() {
        { "GPlantCrops", 10L },
        { "GProducePrioritisedResource", 10L },
        { "GPlantTree", 10L },
        { "GMineSpecificMountain", 10L },
        { "GCutTrees", 10L },
        { "GSoakHides", 10L },
        { "GMashRags", 10L },
        { "GStartBrewingBeer", 10L },
        { "GFillBrewingBarrelWithHoney", 10L },
        { "GFillMashingTubWithGrapes", 10L },
    };
}
