/*
 * Manages an active NPC's life on the map: spawning, removal, animation state, texture and
 * animation sets, pathfinding choices and plan hooks. Spawn joins the NPC to its organization and
 * work group, subscribes it to game tick events, and sets up health, night-time sleep need, goals,
 * mood and any health lost on a returning trip. Removal happens in two phases that both read
 * worldNPC. OnPrepareDestroyDBItem undoes Spawn's registrations and, unless isLeavingMap is set,
 * handles death. OnDestroyDBItem then releases drag and target state, raises the left-map or death
 * effects, destroys visuals, and clears worldNPC and baseNPC, so it must run second.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public partial class ActiveNPC : IAIAgentType, IAITargetable, IGridObject, IAIResourceFlowTarget, INotificationTarget, IDBItem, ISerializable, IResourceReserver, IAIDraggable {

    /// <summary>
    /// Removes the same five tick listeners and the organization-removal listener that Spawn adds,
    /// so the removed NPC gets no more callbacks.
    /// </summary>
    public void OnPrepareDestroyDBItem()
    {
        GameManager.instance.onLateMinuteTick.RemoveListener(OnLateMinuteTick);
        GameManager.instance.onMinuteTick.RemoveListener(OnMinuteTick);
        GameManager.instance.onHourTick.RemoveListener(OnHourTick);
        GameManager.instance.onMorningStartTick.RemoveListener(OnMorningStartTick);
        GameManager.instance.onDayTick.RemoveListener(OnDayTick);
        NPCManager.instance.OnActiveOrganizationMemberRemoved.RemoveListener(OnActiveOrganizationMemberRemoved);
        if (WorkGroup != null)
        {
            WorkGroup.RemoveActiveMember(this);
        }
        // A removal without MarkIsLeavingMap is treated as a death, with inventory drop, a corpse
        // and death bookkeeping.
        if (!isLeavingMap)
        {
            if (activeOrganization != null)
            {
                // Inventory is dropped at the NPC's cell before the corpse exists, and only when
                // the NPC belongs to an organization.
                inventory.DropFullInventory(activeOrganization, GetPosInGrid(), false);
            }
            Corpse corpse = CorpseManager.instance.CreateNPCCorpse(this, AIAgent.posInGrid, activeOrganization);
            bool isInCriminalPosition = false;
            StructureBehavior.ExecutionDisplayBehavior executionDisplayBehavior = null;
            // An execution display is found only when the occupied targetable is a Structure whose
            // behavior is ExecutionDisplayBehavior; otherwise both locals keep their defaults.
            if (AIAgent.occupiedTargetable is Structure executionStructure &&
                executionStructure.GetStructureBehavior() is StructureBehavior.ExecutionDisplayBehavior displayBehavior)
            {
                executionDisplayBehavior = displayBehavior;
                isInCriminalPosition = executionDisplayBehavior.IsInCriminalPosition(this);
            }

            AIAgentDamageType damageType = AIAgent.GetLastDamageType();
            // Any execution adds the ExecutedCriminal settlement debuff. The corpse goes onto the
            // display only if the NPC was in that structure's criminal position.
            if (damageType == AIAgentDamageType.Execution)
            {
                PlayerManager.instance.settlementDebuffModule.AddDebuff(Debuffs.DebuffManager.instance.CreateDebuff(Debuffs.SettlementDebuffType.ExecutedCriminal));
                
                if (executionDisplayBehavior != null && isInCriminalPosition)
                {
                    executionDisplayBehavior.AddCorpse(corpse);
                }

            }
            else if (damageType != AIAgentDamageType.Invalid && damageType != AIAgentDamageType.War && damageType != AIAgentDamageType.Butcher)
            {
                // Invalid, War and Butcher deaths raise no VillagerDied notification; the other
                // non-execution types notify with the corpse as target and the damage type as
                // context.
                DeathNotificationContextData deathNotificationContextData = new DeathNotificationContextData();
                deathNotificationContextData.lastDamageType = damageType;
                NotificationManager.instance.TriggerNotification(NotificationName.VillagerDied, NotificationContextTypeName.DeathType, deathNotificationContextData, new List<INotificationTarget> { corpse });
            }

            if (activeOrganization != null)
            {
                // The family death event fires for any organization member, but death debuffs are
                // only added when the organization is controlled or owned by the player.
                NPCManager.instance.OnActiveNPCDeathWithFamily.Invoke(this, damageType);
                if (activeOrganization.IsControlledOrOwnedByPlayer())
                {
                    activeOrganization.AddDeathDebuffs(this,damageType);
                }
            }
            // Stores the death and its cause on the world record, which outlives this active
            // object.
            worldNPC.wasRemovedByDeath = true;
            worldNPC.deathDamageType = damageType;
        }

        if (activeOrganization != null)
        {
            // Organization membership is removed on both the death path and the leaving-map path.
            activeOrganization.RemoveActiveMember(this);
        }

        NPCManager.instance.activeNPC.Remove(this);
        // Grid removal uses the stored interactionCellID and worldCellID, so these must still
        // match the cells the NPC was added to.
        NPCManager.instance.RemoveNPCFromInteractionGrid(interactionCellID, this);
        WorldManager.instance.allNPCGrid.RemoveFromCell(this, worldCellID);
        if (!isLeavingMap)
        {
            // The world record is only scheduled for destruction on death; an NPC leaving the map
            // keeps its worldNPC entry.
            NPCManager.instance.worldNPCDB.MarkItemToBeDestroyed(worldNPC);
        }
        if (isPrisoner)
        {
            CriminalityManager.instance.FreeFromJail(this);
        }
        // Jail release only applies to prisoners, while any pending mark-to-jail is cleared for
        // every removed NPC.
        CriminalityManager.instance.FreeFromMarkToJail(this);
        AIAgent.OnDestroy();
    }

    public void OnDestroyDBItem()
    {
        // Detaches the cart listeners from worldNPC's inventory before SetWorldNPC(null) below
        // drops the reference.
        worldNPC.inventory.OnInventoryContentChange.RemoveListener(TestCartOnInventoryChange);
        AIAgent.OnDraggableChanged.RemoveListener(TestCartOnInventoryChange);
        // If another agent is dragging this NPC, that agent is told to let go so it does not keep
        // a destroyed object.
        if (dragged && draggingAgent != null)
        {
            draggingAgent.StopDraggingObject(this);
        }
        AIAgent.LeaveTargetable();
        AIAgent.StopDraggingObject();
        AIAgent.StopDraggingSecondaryVisualObject();
        // Leaving the map raises both the active and the world left-map events. A death instead
        // stamps the world time, unmounts and tries to set a fixed name on the base NPC.
        if (isLeavingMap)
        {
            NPCManager.instance.OnActiveNPCLeftMap.Invoke(this);

            NPCManager.instance.OnWorldNPCLeftMap.Invoke(worldNPC);
        }
        else
        {
            baseNPC.deathTimestamp = GameManager.instance.GetWorldTime();
            Unmount();
            baseNPC.TrySetFixedName();
        }
       
        // Removal listeners are told while this object and its references are still usable, before
        // the visuals and world and base records are cleared.
        WorldManager.instance.targetHasBeenRemoved.Invoke(this);
        Object.Destroy(visualNPC.gameObject);
        
        SetWorldNPC(null);
        SetBaseNPC(null);
        
        // Textures are destroyed last, after the visual GameObject that used them.
        DestroyTextures();
    }

    public string GetID()
    {
        // Prefixes the numeric id, so id 42 gives "NPCActive_42".
        return "NPCActive_" + id.ToString();
    }

    public float GetTimePassed()
    {
        return timePassed;
    }
    public void SetTimePassed(float timePassed)
    {
        this.timePassed = timePassed;
    }

    private float CalculateMaxHP()
    {
        return worldNPC.CalculateMaxHP();
    }

    public Vector3Int GetPosInGrid()
    {
        return this.AIAgent.GetPosInGrid();
    }

    public void ToggleShadows(bool val)
    {
        visualNPC.ToggleShadows(val);
    }

    public void OnZoneRemovedFromFamilyAction(Zone removedZone)
    {
        // For each goal of the removed zone, any running plan for it is interrupted and any
        // planning for it is reset. The goal queue is then reset even when no goal matched.
        foreach (AIGoal zoneGoal in removedZone.GetZoneGoals())
        {
            if (this.AIAgent.currentGoal == zoneGoal)
            {
                AIAgent.InterruptCurrentPlan();
            }

            if (this.AIAgent.planningGoal != null && this.AIAgent.planningGoal.goal == zoneGoal)
            {
                AIAgent.ResetPlanningGoal();
            }
        }
        AIAgent.ResetGoalQueue();
    }
    public Sprite GetPreviewSprite()
    {
        return baseNPC.GetPreviewSprite();
    }
    public void AddTargetable(IAITargetable targetable, Zone zone)
    {
        this.AIAgent.AddTargetable(targetable, zone);
    }
    public void RemoveTargetable(IAITargetable targetable, Zone zone)
    {
        this.AIAgent.RemoveTargetable(targetable, zone);
    }

    /// <summary>
    /// Organization and work group membership come first; the NPC joins NPCManager.activeNPC only
    /// after its goals and activities exist.
    /// </summary>
    public void Spawn(Vector3Int spawnPos)
    {
        if (activeOrganization != null)
        {
            activeOrganization.AddActiveMember(this);
        }

        if (WorkGroup != null)
        {
            WorkGroup.AddActiveMember(this);
        }
        AIAgent.SetPositionByGrid(spawnPos);
        GameManager.instance.onLateMinuteTick.AddListener(OnLateMinuteTick);
        GameManager.instance.onMinuteTick.AddListener(OnMinuteTick);
        GameManager.instance.onHourTick.AddListener(OnHourTick);
        GameManager.instance.onMorningStartTick.AddListener(OnMorningStartTick);
        GameManager.instance.onDayTick.AddListener(OnDayTick);
        NPCManager.instance.OnActiveOrganizationMemberRemoved.AddListener(OnActiveOrganizationMemberRemoved);
        // A negative maximum HP is clamped to 0, which also makes the returning-from-travels
        // damage below skip.
        AIAgent.InitializeHealth(Mathf.Max(0f, CalculateMaxHP()));
        uint currentHour = WorldTime.GetHourOfDay(GameManager.instance.GetWorldTime());
        // Hours before 3 or from 19 on count as night, and the sleep need is raised to match. With
        // sleepEndHour 6: hour 1 gives 24-6+1=19, and hour 21 gives 21-6=15. That value times 60
        // is passed on, so 19 becomes 1140.
        if (currentHour < 3 || currentHour >= 19)
        {
            uint sleepMinutes = 0;
            if (currentHour < 3)
            {
                sleepMinutes = (uint)(24 - GameManager.instance.gameSettings.sleepEndHour + currentHour);
            }
            else
            {
                sleepMinutes = (uint)(currentHour - GameManager.instance.gameSettings.sleepEndHour);
            }
            AIAgent.needs[Needs.AgentNeedName.Sleep].IncreaseNeedByMinutes(sleepMinutes * 60);
        }
        InitializeStateValues();
        CreateNewGoalsAndActivities();
        NPCManager.instance.activeNPC.Add(this);
        SetFacingDirection(Utils.FacingDirection.R0_Down);
        timePassed = 0;
        NPCManager.instance.OnActiveNPCSpawn.Invoke(this);
        // Only the head of a caravan triggers CaravanArrived, so a caravan notifies once and not
        // once per member.
        if (activeOrganization != null && activeOrganization.GetOrganizationType() == OrganizationType.Caravan && activeOrganization.GetHeadOfOrganization() == worldNPC)
        {
            NotificationManager.instance.TriggerNotification(NotificationName.CaravanArrived, NotificationContextTypeName.Default, null, new List<INotificationTarget> {this});
        }
        CalculateBaseMoodAndHappiness();
        if (worldNPC.IsReturningFromTravels())
        {
            if (AIAgent.GetMaxHealth() > 0)
            {
                // Health is cut to the larger of a random 5–20% and 1.01 times the faint
                // threshold, times max health. With max 100, random 0.1 and threshold 0.15, the
                // floor is 15.15, so an NPC at 100 takes 84.85 Fight damage.
                float minAllowedHealth = AIAgent.GetMaxHealth() * Mathf.Max(Random.Range(0.05f, 0.2f), AIManager.instance.fightingData.faintPercentageThreshold * 1.01f);
                float damageTaken = AIAgent.GetCurrentHealth() - minAllowedHealth;
                // An NPC already at or below the floor takes no damage.
                if (damageTaken > 0)
                {
                    AIAgent.ReceiveDamage(damageTaken, AIAgentDamageType.Fight);
                }
            }
            
        }
        // The returning flag is cleared on every spawn, so the travel damage is applied at most
        // once per return.
        worldNPC.ClearIsReturningFromTravels();
    }

    public void MarkIsLeavingMap()
    {
        isLeavingMap = true;
    }
    public bool IsLeavingMap()
    {
        return isLeavingMap;
    }

    public void OnAgentShutDown()
    {
        // Shutdown only schedules the active record for destruction in activeNPCDB rather than
        // tearing the NPC down at once.
        NPCManager.instance.activeNPCDB.MarkItemToBeDestroyed(this);
    }
    public void UpdateAnimationState(NPCAnimStates newState)
    {
        // Reapplies only on a change, so repeated calls with the same state do not restart the
        // animator state.
        if (newState != currentAnimationState)
        {
            SetAnimationState(newState);
        }
        
    }

    /// <summary>
    /// The humanoid state uses the normal position offset. The animal state below uses the mounted
    /// offset for the facing direction and turns shadows off.
    /// </summary>
    void SetAnimationState(NPCAnimStates newState)
    {
        currentAnimationState = newState;
        visualNPC.npcAnimator.SetState(newState.ToString());
        visualNPC.npcShadow.SetShadow(ageGroup, GetRotation());
        visualNPC.SetNormalPositionOffset();
    }

    public void UpdateAnimationState(AnimalAnimStates newState)
    {
        if (newState != currentAnimalAnimationState)
        {
            SetAnimationState(newState);
        }
    }
   
    /// <summary>
    /// Rebuilds animations from the visual state, then reapplies the stored state directly,
    /// skipping the equality check in UpdateAnimationState. The animal state is used while
    /// mounting.
    /// </summary>
    public void ResetAnimationStateAndAnimations()
    {
        SetAnimationsByVisualState();
        if (IsMounting())
        {
            SetAnimationState(currentAnimalAnimationState);
        }
        else
        {
            SetAnimationState(currentAnimationState);
        }
    }
    void SetAnimationState(AnimalAnimStates newState)
    {
        currentAnimalAnimationState = newState;
        visualNPC.npcAnimator.SetState(newState.ToString());
        visualNPC.npcShadow.SetShadow(ageGroup, GetRotation());
        visualNPC.SetMountedPositionOffset(facingDirection);
        ToggleShadows(false);
    }
    public void RotateVisuals(Quaternion quaternion)
    {
        visualNPC.RotateVisuals(quaternion);
    }
     
    private void TryDestroyTexture(Texture2D texture)
    {
        if (texture != null)
        {
            Object.Destroy(texture);
        }
    }
    /// <summary>
    /// Destroys all seven held textures; empty slots are skipped by TryDestroyTexture.
    /// </summary>
    public void DestroyTextures()
    {
        TryDestroyTexture(fullVisualTexture);
        TryDestroyTexture(noHelmetTexture);
        TryDestroyTexture(nakedTexture);
        TryDestroyTexture(fullVisualTextureFAnimal);
        TryDestroyTexture(noHelmetTextureFAnimal);
        TryDestroyTexture(fullVisualTextureMAnimal);
        TryDestroyTexture(noHelmetTextureMAnimal);
    }
    /// <summary>
    /// True when any of the four horse-riding textures, female or male, full or no-helmet, is
    /// present.
    /// </summary>
    public bool HasHorseAnimationTextures()
    {
        return fullVisualTextureFAnimal != null || noHelmetTextureFAnimal != null || fullVisualTextureMAnimal != null || noHelmetTextureMAnimal != null;
    }
    public void UpdateTexturesForNPC(Texture2D fullVisualTexture, Texture2D noHelmetTexture, Texture2D nakedTexture, Texture2D fullVisualTextureFAnimal, Texture2D noHelmetTextureFAnimal, Texture2D fullVisualTextureMAnimal, Texture2D noHelmetTextureMAnimal )
    {
        // The old textures are destroyed before the new ones are stored, so passing a texture this
        // NPC already holds would destroy it.
        DestroyTextures();
        this.fullVisualTexture = fullVisualTexture;
        this.noHelmetTexture = noHelmetTexture;
        this.nakedTexture = nakedTexture;
        this.fullVisualTextureFAnimal = fullVisualTextureFAnimal;
        this.noHelmetTextureFAnimal = noHelmetTextureFAnimal;
        this.fullVisualTextureMAnimal = fullVisualTextureMAnimal;
        this.noHelmetTextureMAnimal = noHelmetTextureMAnimal;
    }
    public void UpdateVisuals(Dictionary<string, SpritesheetAnimation> fullVisualsAnimations, 
    Dictionary<string, SpritesheetAnimation> noHelmetAnimations, 
    Dictionary<string, SpritesheetAnimation>  nakedAnimations, 
    Dictionary<string, SpritesheetAnimation>  fullVisualsHorseFemaleAnimations, 
    Dictionary<string, SpritesheetAnimation>  noHelmetHorseFemaleAnimations,
    Dictionary<string, SpritesheetAnimation>  fullVisualsHorseMaleAnimations,
    Dictionary<string, SpritesheetAnimation>  noHelmetHorseMaleAnimations)
    {
        // Unlike UpdateTexturesForNPC, only the references are replaced; the previous animation
        // dictionaries are not released here.
        this.fullVisualsAnimations = fullVisualsAnimations;
        this.noHelmetAnimations = noHelmetAnimations;
        this.nakedAnimations = nakedAnimations;
        this.fullVisualsHorseFemaleAnimations = fullVisualsHorseFemaleAnimations;
        this.noHelmetHorseFemaleAnimations = noHelmetHorseFemaleAnimations;
        this.fullVisualsHorseMaleAnimations = fullVisualsHorseMaleAnimations;
        this.noHelmetHorseMaleAnimations = noHelmetHorseMaleAnimations;

    }

    public void OnAgentResetGoalAndActivities()
    {
        // Old goals are cleared before new ones are created.
        ClearOldGoalsAndActivities();
        CreateNewGoalsAndActivities();
    }

    public void GetPathfinderMapType(ref PathfindingPattern selectedPathfindingPattern, out ActiveOrganization selectedActiveOrganization, out GuardAwarenessIntensity guardAwarenessIntensity)
    {
        // Family-door patterns become visitor patterns for NPCs whose organization is not
        // settlement-owned and not a noble family. The try-then-all variant keeps its fallback to
        // all doors.
        if ((selectedPathfindingPattern == PathfindingPattern.PassFamilyDoorsNPC || selectedPathfindingPattern == PathfindingPattern.TryPassFamilyThenPassAllDoorsNPC || selectedPathfindingPattern == PathfindingPattern.CriminalPassFamilyDoors )
    && activeOrganization.GetOrganizationOwner() != OrganizationOwner.Settlement
    && !worldOrganization.IsNobleFamily())
        {
            if (selectedPathfindingPattern == PathfindingPattern.TryPassFamilyThenPassAllDoorsNPC)
            {
                selectedPathfindingPattern = PathfindingPattern.TryPassVisitorThenPassAllDoorsNPC;
            }
            else
            {
                selectedPathfindingPattern = PathfindingPattern.VisitorFamily;
            }

            selectedActiveOrganization = activeOrganization;
            guardAwarenessIntensity = GuardAwarenessIntensity.None;
        }
        else
        {
            // Noble families path as the player's ruling organization; others use their own
            // organization.
            if (worldOrganization.IsNobleFamily())
            {
                selectedActiveOrganization = PlayerManager.instance.GetActiveRulingOrganization();
            }
            else
            {
                selectedActiveOrganization = activeOrganization;
            }

            // While committing or fleeing a crime, all doors are lockpicked or only family doors are used,
            // depending on the act. The caller's pattern is otherwise kept, except for prisoners.
            if (IsCurrentGoalCommitOrFleeCrime() && currentCriminalAct != null)
            {
                selectedPathfindingPattern = currentCriminalAct.lockpickingAllowed ? PathfindingPattern.CriminalPassAllDoors : PathfindingPattern.CriminalPassFamilyDoors;
                guardAwarenessIntensity = currentCriminalAct.guardAwarenessIntensity;
            }
            else if (isPrisoner)
            {
                // Prisoners are forced to family doors whatever pattern was requested. Every
                // branch sets guardAwarenessIntensity, and only the crime branch makes it
                // non-None.
                selectedPathfindingPattern = PathfindingPattern.PassFamilyDoorsNPC;
                guardAwarenessIntensity = GuardAwarenessIntensity.None;
            }
            else
            {
                guardAwarenessIntensity = GuardAwarenessIntensity.None;
            }
        }

        
    }

    #region Criminal Characteristic
    public void OnExecutionPlanStart()
    {
        // The criminal handling runs before NPCManager is told that the plan started.
        CriminalOnExecutionPlanStart();
        NPCManager.instance.OnNPCExecutePlanStart(this, AIAgent.currentGoal);
    }

    public void OnExecutionPlanEnd(bool planSucceeded)
    {
        // NPCManager is told about the plan end before the success check, so failed plans are
        // reported too.
        NPCManager.instance.OnNPCExecutePlanEnd(this, AIAgent.currentGoal);
        if (planSucceeded)
        {
            if (AIAgent.currentGoal is GLoseBoredomAtPublicCelebration || AIAgent.currentGoal is GReduceDiscomfortAtPublicCelebration || AIAgent.currentGoal is GRemoveHungerAtPublicCelebration
                   || AIAgent.currentGoal is GOccupyBar || AIAgent.currentGoal is GRemoveLoneliness)
            {
                // The RecentCelebration debuff applies only to the listed goals, only on success,
                // and only on a public celebration day.
                if (!PublicCelebrationManager.instance.IsPublicCelebrationDay())
                    return; 
                
                var debuff = Debuffs.DebuffManager.instance.CreateDebuff(Debuffs.AgentDebuffType.RecentCelebration);
                if (AIAgent.currentGoal is GRemoveLoneliness)
                {
                    // Goals of type GRemoveLoneliness get the same debuff marked as a multiplied
                    // effect.
                    debuff.MarkAsMultipliedEffect();
                }

                worldNPC.debuffModule.AddDebuff(debuff);
            }
        }
    }
    #endregion Criminal Characteristic
    void SetSpeechBubble(Sprite icon)
    {
        visualNPC.SetSpeechBubble(icon);
    }
}
