/*
 * Builds the NPC's AI activity and goal sets and prunes its professions.
 * CreateNewGoalsAndActivities fills AIAgent in two passes: activities first, then goals. Each
 * group of additions is gated by isPrisoner, by whether activeOrganization and WorkGroup are set,
 * and by the NPC's class or important-person status. ClearActivities and ClearGoals empty the
 * agent's sets. IsOppositeMealQualityEater is checked while building and picks which meal-priority
 * order and meal list the eating and carrying activities get.
 */
using System.Collections.Generic;
using System.Linq;
using OdinSerializer;
using UnityEngine;

public partial class ActiveNPC : IAIAgentType, IAITargetable, IGridObject, IAIResourceFlowTarget, INotificationTarget, IDBItem, ISerializable, IResourceReserver, IAIDraggable {

    #region General

    /// <summary>
    /// Activities are added before goals, and UpdateEquipmentPriority runs only once both sets are
    /// complete. Prisoners still get the base, important-person and owner-or-type sets, but every
    /// IfNotPrisoner, profession, skill and work-group set is skipped for them.
    /// </summary>
    private void CreateNewGoalsAndActivities() {
        // Copies the prisoner flag into excludeFamilyGoalsByPrisoner before any activity or goal
        // is added, so the flag reflects this build.
        excludeFamilyGoalsByPrisoner = isPrisoner;
        AddBaseActivities();
        if (!isPrisoner) {
            AddBaseActivitiesIfNotPrisoner();
        }
        // Organization-based activities need only activeOrganization, while organization-based
        // goals further down also need a WorkGroup.
        if (activeOrganization != null) {
            AddActivitiesByOwnerOrType();

            if (!isPrisoner) {
                AddActivitiesByOwnerOrTypeIfNotPrisoner();
            }
        }
        if (WorkGroup != null && !isPrisoner) {
            AddActivitiesByWorkGroupName();
        }
        // Important-person activities, like the important-person goals added later, are not gated
        // by the prisoner flag.
        AddActivitiesByImportantPersonType();
        if (!isPrisoner) {
            AddActivitiesByProfessions();
            AddActivitiesBySkills();
        }

        AddBaseGoals();
        if (!isPrisoner) {
            AddBaseGoalsIfNotPrisoner();
        }

        // An NPC with an organization but no WorkGroup gets no owner-or-type goals, though it
        // still got the owner-or-type activities above.
        if (activeOrganization != null && WorkGroup != null) {
            AddGoalsByOwnerOrType();
            if (!isPrisoner) {
                AddGoalsByOwnerOrTypeIfNotPrisoner();
            }
        }
        if (WorkGroup != null && !isPrisoner) {
            AddGoalsByWorkgroupName();
        }
        AddGoalsByImportantPerson();
        UpdateEquipmentPriority();
    }

    /// <summary>
    /// Removal happens in two passes: keys are gathered while enumerating worldNPC.professions, and
    /// entries are removed afterwards. Removing from a Dictionary during its own foreach throws
    /// InvalidOperationException.
    /// </summary>
    private void CheckForProfessionRemoval() {
        List<NPCProfessionName> toRemove = new List<NPCProfessionName>();
        foreach (KeyValuePair<NPCProfessionName, NPCProfession> profession in worldNPC.professions) {
            if(profession.Value.ShouldRemove()) {
                toRemove.Add(profession.Key);
            }
        }
        for (int i = 0; i < toRemove.Count; i++) {
            // OnRemove runs while the profession is still in the dictionary, just before its entry
            // is removed.
            worldNPC.professions[toRemove[i]].OnRemove();
            worldNPC.professions.Remove(toRemove[i]);
        }
    }

    private void ClearActivities() {
        // Values are copied to an array first, so the loop still works if RemoveActivity changes
        // availableActivities while it runs.
        foreach (AIActivity activity in AIAgent.availableActivities.Values.ToArray()) {
            AIAgent.RemoveActivity(activity);
        }
    }
    private void ClearGoals() {
        // Takes the same array snapshot as ClearActivities, here over availableGoals.
        foreach (AIGoal goal in AIAgent.availableGoals.Values.ToArray()) {
            AIAgent.RemoveGoal(goal);
        }
    }

    /// <summary>
    /// True for anyone in jail. It is also true for clergy, military or servants who lack
    /// important-person privileges. For example, a military NPC with privileges returns false, and
    /// a plain servant returns true.
    /// </summary>
    public bool IsOppositeMealQualityEater() {
        if (IsInJail()) {
            return true;
        }
        // The privilege check comes first, so a privileged NPC is never an opposite eater through
        // its class. It can still be one through being in jail, which is checked above.
        if (!baseNPC.IsImportantPersonWithPrivileges() && (baseNPC.IsClergy() || baseNPC.IsMilitary() || baseNPC.IsServant())) {
            return true;
        }
        return false;
    }

    #endregion

    #region Base

    /// <summary>
    /// Registers activities every NPC gets, prisoner or not: reserving a partner, eating, sleeping
    /// on the ground or in a prison bed, temperature handling, fighting, fleeing, wandering, night
    /// purchases and feeding others.
    /// </summary>
    private void AddBaseActivities() {
        AIAgent.AddActivity(new ACReservePartner(AIAgent));
        // Meal priorities are this offset plus 3 to 6, giving 18 to 21. Only the order of meal
        // types within that range depends on IsOppositeMealQualityEater.
        int priorityIncrement = 15;
        if (IsOppositeMealQualityEater()) {
            // Inverted order: NormalMeal 18, SimpleMeal 19, GoodMeal 20, ExcellentMeal 21, with
            // the two better meals restricted by satisfiesNobles.
            AIAgent.AddActivity(new ACEat(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Eating), null), null, ResourceName.NormalMeal, 3 + priorityIncrement, isPatientResource: true, satisfiesNobles: false));
            AIAgent.AddActivity(new ACEat(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Eating), null), null, ResourceName.SimpleMeal, 4 + priorityIncrement, isPatientResource: true, satisfiesNobles: false));
            AIAgent.AddActivity(new ACEat(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Eating), null), null, ResourceName.GoodMeal, 5 + priorityIncrement, isPatientResource: true, satisfiesNobles: true));
            AIAgent.AddActivity(new ACEat(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Eating), null), null, ResourceName.ExcellentMeal, 6 + priorityIncrement, isPatientResource: true, satisfiesNobles: true));
        }
        else {
            // Normal order: ExcellentMeal 18, GoodMeal 19, NormalMeal 20, SimpleMeal 21; the same
            // two better meals keep satisfiesNobles whichever branch runs, only their
            // priority number moves.
            AIAgent.AddActivity(new ACEat(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Eating), null), null, ResourceName.ExcellentMeal, 3 + priorityIncrement, isPatientResource: true, satisfiesNobles: true));
            AIAgent.AddActivity(new ACEat(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Eating), null), null, ResourceName.GoodMeal, 4 + priorityIncrement, isPatientResource: true, satisfiesNobles: true));
            AIAgent.AddActivity(new ACEat(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Eating), null), null, ResourceName.NormalMeal, 5 + priorityIncrement, isPatientResource: true, satisfiesNobles: false));
            AIAgent.AddActivity(new ACEat(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Eating), null), null, ResourceName.SimpleMeal, 6 + priorityIncrement, isPatientResource: true, satisfiesNobles: false));
        }
        // The non-meal offset is 15 + 35 = 50, so raw foods run from Sausage at 57 to the group at
        // 61 (Parsnip through Egg). Every raw food therefore sits above every meal number.
        int priorityIncrementForNonMeals = priorityIncrement + 35;
        // Raw foods use isPatientResource false, unlike meals; ties such as Cheese, Melon, Pumpkin, Fish
        // and Meat all at 58 share one priority value.
        AIAgent.AddActivity(new ACEat(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Eating), null), null, ResourceName.Sausage, 7 + priorityIncrementForNonMeals, isPatientResource: false, satisfiesNobles: false));
        AIAgent.AddActivity(new ACEat(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Eating), null), null, ResourceName.Cheese, 8 + priorityIncrementForNonMeals, isPatientResource: false, satisfiesNobles: false));
        AIAgent.AddActivity(new ACEat(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Eating), null), null, ResourceName.Melon, 8 + priorityIncrementForNonMeals, isPatientResource: false, satisfiesNobles: false));
        AIAgent.AddActivity(new ACEat(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Eating), null), null, ResourceName.Pumpkin, 8 + priorityIncrementForNonMeals, isPatientResource: false, satisfiesNobles: false));
        AIAgent.AddActivity(new ACEat(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Eating), null), null, ResourceName.Fish, 8 + priorityIncrementForNonMeals, isPatientResource: false, satisfiesNobles: false));
        AIAgent.AddActivity(new ACEat(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Eating), null), null, ResourceName.Meat, 8 + priorityIncrementForNonMeals, isPatientResource: false, satisfiesNobles: false));
        AIAgent.AddActivity(new ACEat(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Eating), null), null, ResourceName.Potato, 9 + priorityIncrementForNonMeals, isPatientResource: false, satisfiesNobles: false));
        AIAgent.AddActivity(new ACEat(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Eating), null), null, ResourceName.RiceGrain, 9 + priorityIncrementForNonMeals, isPatientResource: false, satisfiesNobles: false));
        AIAgent.AddActivity(new ACEat(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Eating), null), null, ResourceName.Apples, 9 + priorityIncrementForNonMeals, isPatientResource: false, satisfiesNobles: false));
        AIAgent.AddActivity(new ACEat(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Eating), null), null, ResourceName.Pears, 9 + priorityIncrementForNonMeals, isPatientResource: false, satisfiesNobles: false));
        AIAgent.AddActivity(new ACEat(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Eating), null), null, ResourceName.Corn, 9 + priorityIncrementForNonMeals, isPatientResource: false, satisfiesNobles: false));
        AIAgent.AddActivity(new ACEat(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Eating), null), null, ResourceName.Bread, 9 + priorityIncrementForNonMeals, isPatientResource: false, satisfiesNobles: false));
        AIAgent.AddActivity(new ACEat(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Eating), null), null, ResourceName.Grapes, 10 + priorityIncrementForNonMeals, isPatientResource: false, satisfiesNobles: false));
        AIAgent.AddActivity(new ACEat(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Eating), null), null, ResourceName.Blueberries, 10 + priorityIncrementForNonMeals, isPatientResource: false, satisfiesNobles: false));
        AIAgent.AddActivity(new ACEat(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Eating), null), null, ResourceName.Parsnip, 11 + priorityIncrementForNonMeals, isPatientResource: false, satisfiesNobles: false));
        AIAgent.AddActivity(new ACEat(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Eating), null), null, ResourceName.Cabbage, 11 + priorityIncrementForNonMeals, isPatientResource: false, satisfiesNobles: false));
        AIAgent.AddActivity(new ACEat(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Eating), null), null, ResourceName.Carrot, 11 + priorityIncrementForNonMeals, isPatientResource: false, satisfiesNobles: false));
        AIAgent.AddActivity(new ACEat(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Eating), null), null, ResourceName.Mushrooms, 11 + priorityIncrementForNonMeals, isPatientResource: false, satisfiesNobles: false));
        AIAgent.AddActivity(new ACEat(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Eating), null), null, ResourceName.Honey, 11 + priorityIncrementForNonMeals, isPatientResource: false, satisfiesNobles: false));
        AIAgent.AddActivity(new ACEat(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Eating), null), null, ResourceName.Milk, 11 + priorityIncrementForNonMeals, isPatientResource: false, satisfiesNobles: false));
        AIAgent.AddActivity(new ACEat(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Eating), null), null, ResourceName.Butter, 11 + priorityIncrementForNonMeals, isPatientResource: false, satisfiesNobles: false));
        AIAgent.AddActivity(new ACEat(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Eating), null), null, ResourceName.Egg, 11 + priorityIncrementForNonMeals, isPatientResource: false, satisfiesNobles: false));

        // Only these two sleep options are open to prisoners. Sleeping in an own, hospital or
        // rented bed is added only in AddBaseActivitiesIfNotPrisoner.
        AIAgent.AddActivity(new ACNPCSleepOnGround(AIAgent, null, null));
        AIAgent.AddActivity(new ACNPCSleepInPrisonBed(AIAgent, null, null));
        AIAgent.AddActivity(new ACSitOnFurniture(AIAgent, null, null));
        AIAgent.AddActivity(new ACWarmUp(AIAgent, null, null));
        AIAgent.AddActivity(new ACCoolDown(AIAgent, null, null));
        AIAgent.AddActivity(new ACRemainFainted(AIAgent, null, null));
        AIAgent.AddActivity(new ACFight(AIAgent, null, null));
        AIAgent.AddActivity(new ACMoveToFight(AIAgent, null, null));
        AIAgent.AddActivity(new ACFleeToNearbyLocation(AIAgent, null, null));
        AIAgent.AddActivity(new ACCoolDownFromFleeingAtNearbyPosition(AIAgent, null, null));
        AIAgent.AddActivity(new ACWalkToRandomZonePosition(AIAgent, null, null));

        // Two feeding lists are built: oppositeMealQuality holds mealNormal, and mealQuality holds
        // mealOpposite. Each is followed by the same nonMealResourcesPrioritized entries, so both
        // lists end with the same raw foods in the same order.
        List<ResourceName> oppositeMealQuality = new List<ResourceName>();
        oppositeMealQuality.AddRange(mealNormal);
        oppositeMealQuality.AddRange(nonMealResourcesPrioritized);
        List<ResourceName> mealQuality = new List<ResourceName>();
        mealQuality.AddRange(mealOpposite);
        mealQuality.AddRange(nonMealResourcesPrioritized);
        // UsesPrivateMoney() is evaluated once here, when the activity is constructed, and its
        // result is passed in.
        AIAgent.AddActivity(new ACPurchaseNight(AIAgent, null, null, UsesPrivateMoney()));
        // Both food lists from above go to ACFeedNPCInNeed along with the value 3.
        AIAgent.AddActivity(new ACFeedNPCInNeed(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Eating), null), null, oppositeMealQuality, mealQuality, 3));
    }

    /// <summary>
    /// Adds hauling, storage, leisure, bed-sleeping, corpse and fainted-NPC handling, arrest,
    /// crafting and drinking activities, given only to NPCs who are not prisoners.
    /// </summary>
    private void AddBaseActivitiesIfNotPrisoner() {
        AIAgent.AddActivity(new ACCollectTrash(AIAgent, null, null));
        AIAgent.AddActivity(new ACLoadLoadingSite(AIAgent, null, null));
        AIAgent.AddActivity(new ACCollectDeliveryFromLoadingSite(AIAgent, null, null));
        AIAgent.AddActivity(new ACLeaveVillagerForDelivery(AIAgent, null, null));
        AIAgent.AddActivity(new ACEmptyLoadingSite(AIAgent, null, null));
        AIAgent.AddActivity(new ACCollectTrash(AIAgent, null, null));
        AIAgent.AddActivity(new ACRelocateResourceByPriority(AIAgent, null, null));
        AIAgent.AddActivity(new ACCollectWrongStoredResources(AIAgent, null, null));
        AIAgent.AddActivity(new ACStoreAwayUnusedInventory(AIAgent, null, null));
        AIAgent.AddActivity(new ACStoreInTargetAll(AIAgent, null, null));
        AIAgent.AddActivity(new ACTakeFromTarget(AIAgent, null, null));
        AIAgent.AddActivity(new ACCarryAllInventory(AIAgent, null, null));
        // The carried meal list follows the same test that ordered the eating priorities:
        // mealOpposite for opposite-quality eaters, mealNormal otherwise.
        AIAgent.AddActivity(new ACCarryMeals(AIAgent, null, null, IsOppositeMealQualityEater() ? mealOpposite : mealNormal));
        AIAgent.AddActivity(new ACCarryMoney(AIAgent, null, null));
        AIAgent.AddActivity(new ACWalkToRandomPublicCelebrationZonePosition(AIAgent, null, null));
        AIAgent.AddActivity(new ACSitOnFurnitureInPublicCelebration(AIAgent, null, null));
        AIAgent.AddActivity(new ACNPCSleepInOwnBed(AIAgent, null, null));
        AIAgent.AddActivity(new ACNPCSleepInHospitalBed(AIAgent, null, null));
        AIAgent.AddActivity(new ACNPCSleepInRentedBed(AIAgent, null, null));
        // Mead is added for every non-prisoner. The wine-or-beer choice below adds a second
        // drinking activity, so each such NPC ends up with two.
        AIAgent.AddActivity(new ACConsumeAlcohol(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Drinking), null), null, ResourceName.MeadGlass));
        AIAgent.AddActivity(new ACPickupFaintedNPC(AIAgent, null, null));
        AIAgent.AddActivity(new ACRelocateFaintedNPC(AIAgent, null, null));
        AIAgent.AddActivity(new ACGetRelocatedFaintedNPC(AIAgent, null, null));
        AIAgent.AddActivity(new ACArrest(AIAgent, null, null));
        AIAgent.AddActivity(new ACObserveArt(AIAgent, null, null));
        AIAgent.AddActivity(new ACSeeTheatrePlay(AIAgent, null, null));
        AIAgent.AddActivity(new ACPayForTheatre(AIAgent, null, null));
        AIAgent.AddActivity(new ACVisitBuriedPerson(AIAgent, null, null));
        // Firewood crafting needs a Tool. Its recipe is looked up by the key "MakeFirewood" in
        // EconomyManager's productionRecipesLibrary, and the activity is tied to
        // NPCProfessionName.Undefined.
        AIAgent.AddActivity(new ACCraftWithWoodBlock(AIAgent, new ActivitySFXData(null, SFXDefinitions.TreeCuttingSFX, null, null), new List<EquipmentName>() { EquipmentName.Tool }, EconomyManager.instance.productionRecipesLibrary["MakeFirewood"], NPCProfessionName.Undefined));
        // Burying needs a Tool and plays a drop sound plus the digging sound set.
        AIAgent.AddActivity(new ACBuryNPC(AIAgent, new ActivitySFXData(new SFXData(SFXName.Drop_General), SFXDefinitions.DiggingSFX, null, null), new List<EquipmentName>() { EquipmentName.Tool }));
        AIAgent.AddActivity(new ACPickupFamilyNPCCorpse(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Pickup_General), null), null));


        // Artisan-class NPCs outside the clergy drink wine; everyone else, including clergy,
        // drinks beer.
        if (baseNPC.IsArtisanClassOutsideClergy()) {
            AIAgent.AddActivity(new ACConsumeAlcohol(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Drinking), null), null, ResourceName.WineCup));
        }
        else {
            AIAgent.AddActivity(new ACConsumeAlcohol(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.Drinking), null), null, ResourceName.BeerPint));
        }

        // Adds one ACStoreInTarget per countable resource, so the number of activities grows with
        // the list EconomyManager returns.
        foreach (ResourceName countableResource in EconomyManager.instance.GetCountableResources()) {
            AIAgent.AddActivity(new ACStoreInTarget(AIAgent, null, null, countableResource));
        }

    }
    /// <summary>
    /// Only organizations owned by the Settlement add this set of criminal-handling activities; any
    /// other owner adds nothing here. The caller runs this only when activeOrganization is not
    /// null.
    /// </summary>
    private void AddActivitiesByOwnerOrType() {
        if (activeOrganization.GetOrganizationOwner() == OrganizationOwner.Settlement) {
            // Prisoners are fed from a fixed list of the four meal types, from SimpleMeal up to
            // ExcellentMeal. This list does not depend on IsOppositeMealQualityEater.
            AIAgent.AddActivity(new ACFeedPrisoner(AIAgent, null, null, new List<ResourceName>() { ResourceName.SimpleMeal, ResourceName.NormalMeal, ResourceName.GoodMeal, ResourceName.ExcellentMeal }));
            AIAgent.AddActivity(new ACPickupCriminalToFree(AIAgent, null, null));
            AIAgent.AddActivity(new ACPickupCriminalToExecution(AIAgent, null, null));
            AIAgent.AddActivity(new ACPickupCriminalToLockUp(AIAgent, null, null));
            // The relocation activities come in pairs: one for the NPC doing the relocating and a
            // Get-relocated counterpart for the criminal being moved, toward freedom, a bench or
            // execution.
            AIAgent.AddActivity(new ACRelocateAndFreeCriminal(AIAgent, null, null));
            AIAgent.AddActivity(new ACGetRelocatedAndFreeCriminal(AIAgent, null, null));
            AIAgent.AddActivity(new ACRelocateCriminalToBench(AIAgent, null, null));
            AIAgent.AddActivity(new ACGetRelocatedCriminalToBench(AIAgent, null, null));
            AIAgent.AddActivity(new ACRelocateCriminalToExecution(AIAgent, null, null));
            AIAgent.AddActivity(new ACGetRelocatedCriminalToExecution(AIAgent, null, null));
            AIAgent.AddActivity(new ACBecomeExecuted(AIAgent, null, null));
            // ACPlanOpposition is added for the same Settlement-owned NPCs as the prison duties
            // above, prisoners included.
            AIAgent.AddActivity(new ACPlanOpposition(AIAgent, null, null));
        }

    }

    #endregion
}
