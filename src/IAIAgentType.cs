/*
 * Contract that an AI agent's type object fulfils. It is itself targetable and a resource
 * reserver, receives callbacks for plans, activities, targets, resources, movement, combat and
 * mounting, and answers queries on equipment, health, debuffs and orchestration.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Extends IAITargetable and IResourceReserver, so every agent type also provides the targeting,
/// reservation and inventory members declared there.
/// </summary>
public interface IAIAgentType : IAITargetable, IResourceReserver
{
    List<AIGoal> GetExternallyOwnedGoals();
    void OnAgentShutDown();

    void OnPlanSelected();

    void RotateToPositionIdle(Vector3Int fromPos, List<Vector3Int> toPosList);
    void RotateToPositionWalking(Vector3 targetPos);
    void OnNoWalkingUpdate();

    void OnLeaveTargetable();
    void OnOccupyTargetable(IAITargetable target, bool noShadows);

    void OnActivityAdded(AIActivity activity);
    void OnActivityRemoved(AIActivity activity);

    Dictionary<string, SpritesheetAnimation> GetAnimations();

    AIAgent GetAgent();

    string GetAgentName();

    void OnAgentResetGoalAndActivities();

    /// <summary>
    /// The pathfinding pattern is passed by ref, so an implementation may read and replace it; the
    /// organization and guard awareness out parameters must be assigned before returning.
    /// </summary>
    void GetPathfinderMapType(ref PathfindingPattern selectedPathfindingPattern, out ActiveOrganization selectedActiveOrganization, out GuardAwarenessIntensity guardAwarenessIntensity);

    void AddTargetable(IAITargetable target, Zone zone);
    void RemoveTargetable(IAITargetable targetable, Zone zone);

    /// <summary>
    /// Both callbacks receive amounts keyed by resource name, together with the goal passed as
    /// current.
    /// </summary>
    void OnResourcesConsumed(Dictionary<ResourceName, int> reservedResources, AIGoal currentGoal);
    void OnResourcesTransacted(Dictionary<ResourceName, int> transactionAmount, AIGoal currentGoal);   
    void OnNoPathFoundToTarget(IAITargetable target);

    bool HasEquipment(EquipmentName equipmentName);
    /// <summary>
    /// The durability loss is given as a percentage, as in OnWeaponUsed below.
    /// </summary>
    void TryUseEquipment(EquipmentName equipmentName, float durabilityLossPercentage);
    int GetEquipmentTotalWeight();
    void OnHit(AIAgent dealer, float damage);
    float GetEquipmentMeleeDamageBonus();
    float GetEquipmentDefenceArmorBonus();
    float GetEquipmentRangedDamageBonus();

    void OnWalkToNewCell(Vector3Int posInGrid);

    void OnWeaponUsed(bool playOnUseSound, float durabilityLossPercentage);
    float GetFlatMeleeDamage();
    float GetFlatDefence();
    void OnMeleeUsed();
    void OnDeflectedMelee();
    void OnMeleeMissed();
    bool HasRangedWeaponEquipped();
    bool HasMeleeWeaponEquipped();
    bool HasAnyWeaponEquipped();

    void UpdateMaxHP();
    float GetCurrentHP();

    /// <summary>
    /// Debuff access is typed by debuff kind: one module for health conditions and one for general
    /// agent debuffs.
    /// </summary>
    Debuffs.DebuffModule<Debuffs.AgentHealthConditionDebuffType> GetHealthConditionDebuffModule();
    Debuffs.DebuffModule<Debuffs.AgentDebuffType> GetAgentDebuffModule();
    int GetStrength();
    int GetDexterity();
    Debuffs.IDebuffModuleOwner<Debuffs.AgentHealthConditionDebuffType> GetDebuffOwner();

    void OnSuccessfulMelee();
    void OnSuccessfulRanged();
    void OnFainted();
    void Unmount();

    bool IsMounting();
    bool IsBeingMounted();
    bool IsMountingWithExperience();
    void OnExecutionPlanStart();
    /// <summary>
    /// Reports at the end of an execution plan whether the plan succeeded.
    /// </summary>
    void OnExecutionPlanEnd(bool planSucceeded);
    void OnAllTargetsExhausted(ActivityPlanStep planStep);

    bool IsFightWorthyToAgent(AIAgent agent);
    bool IsFleeWorthyToAgent(AIAgent agent);

    float GetInitialFightBackOnCombatTriggerChance();
    float GetFightBackOnDamageTakenChance();
    void FighterFocusUsWasRemoved(AIAgent agent);
    bool ShouldOpenDoorOnWalking(StructureBehavior.DoorBehavior door);

    bool HasOrchestrator();
    OrganizationAIOrchestrator GetOrchestrator();
}
