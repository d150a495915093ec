/*
 * Names the stats that achievements track, from harvest and building counts to royal relationship
 * changes, council positions and executions. Members take integer values from their declaration
 * order, starting at zero.
 */
namespace Achievements
{
    /// <summary>
    /// The name of each achievement stat
    /// </summary>
    public enum StatAPIName
    {
        /// <summary>
        /// Undefined holds zero, so a field that is never assigned reads as Undefined.
        /// </summary>
        Undefined,
        ApplesHarvested,
        PearsHarvested,
        AnimalsObtained,
        FishFished,
        FeafsAssigned,
        WallsBuilt,
        FamiliesAccepted,
        ServantsEnlisted,
        NovicesEnlisted,
        PositiveResponses,
        NegativeResponses,
        HorsesEquipped,
        CaravansVisited,
        BearsKilled,
        RegimentsInWar,
        WeaponMastery,
        SoldiersEnchanted,
        SundayServiceHosted,
        MonksInitiated,
        EachFruitPlanted,
        HasAllPeasantsProfessions,
        NobleStayedForPeriod,
        HasAllNobleProfessions,
        HadNobleFamilyLeaveByChoice,
        RoyalRelationshipLost,
        RoyalRelationshipGained,
        BigBeerBarrelStock,
        TutorialCompleted,
        RoyalRelationshipMaxed,
        HasExiledFamily,
        BigMoneyDonationMade,
        SeizureMade,
        OppositionGroupDiscovered,
        OppositionGroupDismantled,
        SentVillagerToPrison,
        AllHighCouncilPositions,
        ExecutedAPrisoner,
        HaveLongLastingSettlement,
        MarriageDealMade,
        MarriageRefusalMade,
        GuardAssigned,
        HostBigSundayService,
        SuccessfulPropaganda,
        FailedPropaganda,
        CheckMated,
        CustomMainMenu,
        DoubleArrest,
        BigPopulation,
        IntelligenceReportGathered,
        TeenagersExecuted,
        DecorationsBuilt,
        /// <summary>
        /// Adding a member before this point renumbers it and every later member, while appending
        /// after VersionPatch keeps all existing values.
        /// </summary>
        VersionMajor,
        VersionMinor,
        VersionPatch
    }

}
