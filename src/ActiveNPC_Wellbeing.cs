/*
 * Handles an active NPC's wellbeing and daily life: combat voice cues, stat and HP accessors,
 * minute, morning and day tick handlers, self-expression checks for art and theatre, bed choice
 * for healing, mood and happiness, and the money the NPC may carry. Mood and happiness have two
 * parts: a cached base that CalculateBaseMoodAndHappiness computes from needs, and live debuff
 * changes that GetMood and GetHappiness add on top. The owned bed, rented inn bed and theatre
 * chair are held here, and removing a bed or chair can interrupt the current plan. The daily meal
 * and money flags set by the Mark methods are cleared by OnDayTick, and the world, base and visual
 * NPC setters keep back-links to this object in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Debuffs;
using Needs;
using UnityEngine;
using UnityEngine.Tilemaps;
using OdinSerializer;
using StructureBehavior;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine.Assertions;
using Random = UnityEngine.Random;


public partial class ActiveNPC : IAIAgentType, IAITargetable, IGridObject, IAIResourceFlowTarget, INotificationTarget, IDBItem, ISerializable, IResourceReserver, IAIDraggable
{
    /// <summary>
    /// Plays a gendered attack voice line on about one swing in ten. The integer Random.Range(0,
    /// 10) returns 0 through 9, and only 0 triggers the sound.
    /// </summary>
    public void OnMeleeUsed()
    {
        if (Random.Range(0, 10) == 0)
        {
            AIAgent.audioPlayer.PlaySFX(new SFXData(baseNPC.gender == Gender.Female ? SFXName.FemaleAgent_OnAttack : SFXName.MaleAgent_OnAttack));
        }
    }

    /// <summary>
    /// Uses the same one-in-ten roll as OnMeleeUsed, but plays the gendered deflected-attack voice
    /// line.
    /// </summary>
    public void OnDeflectedMelee()
    {
        if (Random.Range(0, 10) == 0)
        {
            AIAgent.audioPlayer.PlaySFX(new SFXData(baseNPC.gender == Gender.Female ? SFXName.FemaleAgent_OnAttackDeflected : SFXName.MaleAgent_OnAttackDeflected));
        }
    }

    /// <summary>
    /// Unlike the hit and deflect cues, the miss sound has no roll and no gender choice, so it
    /// plays on every miss.
    /// </summary>
    public void OnMeleeMissed()
    {
        AIAgent.audioPlayer.PlaySFX(new SFXData(SFXName.AgentAttack_Missed));
    }

    public void UpdateMaxHP()
    {
        AIAgent.SetMaxHP(CalculateMaxHP());
    }

    public float GetCurrentHP()
    {
        return AIAgent.HP;
    }

    public DebuffModule<AgentHealthConditionDebuffType> GetHealthConditionDebuffModule()
    {
        return worldNPC.healthConditionDebuffModule;
    }

    public DebuffModule<AgentDebuffType> GetAgentDebuffModule()
    {
        return worldNPC.debuffModule;
    }

    public int GetStrength()
    {
        return baseNPC.STR;
    }

    public int GetDexterity()
    {
        return baseNPC.DEX;
    }

    /// <summary>
    /// Returns 0 for a profession this NPC has no entry for, so callers can compare levels without
    /// checking membership first.
    /// </summary>
    public int GetProfessionLvl(NPCProfessionName profession)
    {
        if (professions.ContainsKey(profession))
        {
            return professions[profession].GetProfessionLvl();
        }
        return 0;
    }

    /// <summary>
    /// The world NPC owns the health-condition debuffs, and the same object backs
    /// GetHealthConditionDebuffModule.
    /// </summary>
    public IDebuffModuleOwner<AgentHealthConditionDebuffType> GetDebuffOwner()
    {
        return worldNPC;
    }

    /// <summary>
    /// Fainting forces a dismount through Unmount, which only acts if the world NPC is currently
    /// mounting.
    /// </summary>
    public void OnFainted()
    {
        Unmount();
    }
    
    /// <summary>
    /// Keeps this NPC registered in two spatial buckets: the relationship interaction grid and the
    /// world-wide NPC grid. Each bucket index is the tile cell divided by that grid's cell size, so
    /// with a size of 10 a tile at (25, 7, 0) falls in bucket (2, 0, 0). Membership moves only when
    /// the bucket changes: the NPC is removed from the old cell, added to the new one, and then the
    /// new index is stored.
    /// </summary>
    private void OnMinuteTickInteractionGrid()
    {
        Vector3Int v = WorldManager.instance.worldGrid.WorldToCell(transform.position);
        Vector3Int inderectInteractionCellID = v / NPCManager.instance.relationshipData.npcRandomInderectInteractionDistance;
        if ( inderectInteractionCellID != interactionCellID )
        {
            NPCManager.instance.RemoveNPCFromInteractionGrid(interactionCellID, this);
            NPCManager.instance.AddNPCToInteractionGrid(inderectInteractionCellID, this);
            interactionCellID = inderectInteractionCellID;
        }
        
        // The world grid reports its own scale, which need not equal the interaction distance, so
        // this bucket is computed separately from the same tile cell v.
        Vector3Int worldCellID = v / WorldManager.instance.allNPCGrid.GetScale();
        if ( worldCellID != this.worldCellID )
        {
            WorldManager.instance.allNPCGrid.RemoveFromCell(this, this.worldCellID);
            WorldManager.instance.allNPCGrid.AddToCell(this, worldCellID);
            this.worldCellID = worldCellID;
        }
    }

    /// <summary>
    /// Maps the four facing directions to 0, 90, 180 and 270 degrees; any other value falls back to
    /// 0, the same as facing down.
    /// </summary>
    public int GetRotation()
    {
        switch (facingDirection)
        {
            case Utils.FacingDirection.R0_Down:
                return 0;
            case Utils.FacingDirection.R90_Right:
                return 90;
            case Utils.FacingDirection.R180_Up:
                return 180;
            case Utils.FacingDirection.R270_Left:
                return 270;
            default:
                return 0;
        }
    }
    
    public void MarkAttendedSundayService()
    {
        attendedSundayService = true;
    }

    /// <summary>
    /// Read-and-reset: reports whether MarkAttendedSundayService was called since the last read,
    /// then clears the flag, so a second call returns false until the next mark.
    /// </summary>
    public bool GetAndClearAttendedSundayService()
    {
        bool attendedSundayService = this.attendedSundayService;
        this.attendedSundayService = false;
        return attendedSundayService;
    }
    
    /// <summary>
    /// Morning handler. It may move an aged villager of a player-controlled, non-clergy
    /// organization into the clergy, and on Sunday service days it re-rolls which dead relations to
    /// visit. It runs the demesne step only for NPCs using private money, runs the criminal step
    /// for everyone, and draws a fresh sleep delay.
    /// </summary>
    private void OnMorningStartTick(uint day, uint deltaDays)
    {
        // if player npc
        if (activeOrganization.IsControlledByPlayer() && !worldOrganization.IsClergyOrganization())
        {
            uint age = WorldTime.GetAgeInDays(GameManager.instance.GetWorldTime(), baseNPC.birthTime);
            // The age limit is NPCMaxAge times daysInSeason times 4, truncated to int, then scaled
            // by joinClergyMaxAgeThreshold and rounded. For example, a max age of 50, 10 days per
            // season and a threshold of 0.8 give 2000 days, scaled to 1600.
            int threshold = Mathf.RoundToInt((int)(NPCManager.instance.NPCMaxAge * WorldTime.daysInSeason * 4) * ClergyManager.instance.clergyData.joinClergyMaxAgeThreshold);
            // Joining needs both the age limit and the ability to pay the clergy tax; only then is
            // the daily chance rolled. A success sends a notification with this NPC as its single
            // target.
            if ((int)age >= threshold && ClergyManager.instance.CanPayClergyTax())
            {
                if (MathUtils.RollChance(ClergyManager.instance.clergyData.GetJoinClergyChancePerDay()))
                {
                    ClergyManager.instance.JoinClergy(this);
                    NotificationManager.instance.TriggerNotification(NotificationName.VillagerJoinedClergy, NotificationContextTypeName.Default, null, new List<INotificationTarget>() { this });
                }
            }
        }
        
        if (ClergyManager.instance.IsSundayServiceDay())
        {
            RollDeceasedToVisit();
        }
        
        if (UsesPrivateMoney())
        {
            DemesneOnMorningStartTick(day, deltaDays);
        }
        CriminalOnMorningStartTick(day, deltaDays);
        
        // Integer Random.Range excludes its upper bound, so the delay is 0 to 3599 seconds,
        // spreading sleep starts across up to an hour.
        secondsDelayedSleepStart = (uint)Random.Range(0, 3600);
    }
    
    /// <summary>
    /// Clears the once-per-day meal and money pickup flags so the matching Mark methods can be used
    /// again the next day. The demesne daily step runs only for NPCs using private money.
    /// </summary>
    private void OnDayTick(uint day, uint deltaDays)
    {
        pickedUpMealsToday = false;
        pickedUpMoneyToday = false;
        
        if (UsesPrivateMoney())
        {
            DemesneOnDayTick(day, deltaDays);
        }
    }
    
    /// <summary>
    /// A target stays uninteresting for as long as the entry MarkObservedArt added for it remains
    /// in recentlyObservedArt.
    /// </summary>
    public bool IsArtInteresting(IAITargetable artTarget)
    {
        return !recentlyObservedArt.ContainsKey(artTarget);
    }

    /// <summary>
    /// Records the observation time for this target and also as the latest overall observation
    /// time, which WantToObserveArt measures its cooldown from.
    /// </summary>
    public void MarkObservedArt(IAITargetable artTarget)
    {
        recentlyObservedArt.Add(artTarget, GameManager.instance.GetWorldTime());
        lastObservedArtTimestamp = GameManager.instance.GetWorldTime();
    }
    
    public void SetTheatreOwnedChair(ChairBehavior chairBehavior)
    {
        theatreOwnedChair = chairBehavior;
    }
    
    /// <summary>
    /// Clears the chair only if it is the one passed in, so releasing a chair that has since been
    /// replaced keeps the current one. Once it is cleared, the plan is interrupted if the running
    /// step or any step in the current plan is a theatre visit.
    /// </summary>
    public void RemoveTheatreOwnedChair(ChairBehavior chairBehavior)
    {
        if (theatreOwnedChair == chairBehavior)
        {
            theatreOwnedChair = null;

            if (AIAgent.CAPlanStep != null)
            {
                if (AIAgent.CAPlanStep.activity is ACSeeTheatrePlay)
                {
                    AIAgent.InterruptCurrentPlan();
                }
                if (AIAgent.CAPlan != null)
                {
                    foreach (ActivityPlanStep planStep in AIAgent.CAPlan)
                    {
                        if (planStep.activity is ACSeeTheatrePlay)
                        {
                            AIAgent.InterruptCurrentPlan();
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// True only when the observe-art cooldown has passed since lastObservedArtTimestamp and the
    /// self-expression need is at or above its action threshold. Both the cooldown and the
    /// threshold come from the need's definition.
    /// </summary>
    public bool WantToObserveArt()
    {
        SelfExpressionNeedNPCDefinition need = AIAgent.needs[AgentNeedName.SelfExpression].GetNeedDefinition() as SelfExpressionNeedNPCDefinition;
        return WorldTime.TimestampIsDeltaTimeAgo(GameManager.instance.GetWorldTime(), lastObservedArtTimestamp, need.observeArtCooldown.durationSeconds) &&
               AIAgent.needs[AgentNeedName.SelfExpression].GetValue() >= need.performActionThreshold.percentage;
    }

    /// <summary>
    /// Same test as WantToObserveArt, but uses the theatre cooldown measured from
    /// lastSeenTheatreTimestamp, which MarkSawTheatre updates.
    /// </summary>
    public bool WantToSeeTheatre()
    {
        SelfExpressionNeedNPCDefinition need = AIAgent.needs[AgentNeedName.SelfExpression].GetNeedDefinition() as SelfExpressionNeedNPCDefinition;
        return WorldTime.TimestampIsDeltaTimeAgo(GameManager.instance.GetWorldTime(), lastSeenTheatreTimestamp, need.seeTheatreCooldown.durationSeconds) &&
               AIAgent.needs[AgentNeedName.SelfExpression].GetValue() >= need.performActionThreshold.percentage;
    }

    public void MarkSawTheatre()
    {
        lastSeenTheatreTimestamp = GameManager.instance.GetWorldTime();
    }
    
    public void MarkAsAnimating()
    {
        isAnimating = true;
    }
    
    public void MarkAsNoLongerAnimating()
    {
        isAnimating = false;
    }

    /// <summary>
    /// Rule of thumb:
    /// - 1 sickness debuff => 1 time resting is not enough
    /// - 2 fracture debuffs => 1 time resting is not enough
    /// - 3 injury debuffs => 1 time resting is not enough
    /// </summary>
    public bool ShouldRestToHeal()
    {
        uint time = GameManager.instance.GetWorldTime();
        // Counts are reset on the shared healthConditionToCheck dictionary rather than a new one.
        // The keys are copied to a list first so the dictionary is not written while its key
        // collection is being enumerated. The dictionary must already hold every condition type
        // that gets counted, including the three read below, or the indexer throws.
        foreach (HealthConditionType type in healthConditionToCheck.Keys.ToList())
        {
            healthConditionToCheck[type] = 0;
        }
        foreach (var list in worldNPC.healthConditionDebuffModule.GetDebuffDict())
        {
            foreach (var debuff in list.Value)
            {
                DebuffWithHealthCondition<AgentHealthConditionDebuffType> debuffWithHealthCondition = debuff as DebuffWithHealthCondition<AgentHealthConditionDebuffType>;
                // Only debuffs past incubation count, and those flagged DoNotRestInBed are
                // skipped. For example, one fracture plus two injuries gives false, while a second
                // fracture makes it true.
                if (debuffWithHealthCondition.HasIncubated(time) && !debuffWithHealthCondition.DoNotRestInBed())
                {
                    healthConditionToCheck[debuffWithHealthCondition.healthConditionDebuffDefinition.healthConditionType]++;
                }
            }
        }

        return healthConditionToCheck[HealthConditionType.Sickness] >= 1 ||
               healthConditionToCheck[HealthConditionType.Fracture] >= 2 ||
               healthConditionToCheck[HealthConditionType.Injury] >= 3;
    }
    
    /// <summary>
    /// NPCs with higher standards must be in their own bed and everyone else in a hospital bed;
    /// being in the other kind of bed returns false.
    /// </summary>
    public bool IsInCorrectBedForRestingAndTending()
    {
        return (ShouldRestToHealAndBeTendedAtHome() && IsInOwnBed()) || (!ShouldRestToHealAndBeTendedAtHome() && IsInHospitalBed());
    }
    
    public bool ShouldRestToHealAndBeTendedAtHome()
    {
        return baseNPC.AppliesHigherStandards();
    }

    public bool IsInHospitalBed()
    {
        // The occupied target must be a structure with bed behaviour whose owning zone runs
        // hospital behaviour. The null checks come first, so a bed with no owning zone returns
        // false.
        Structure structure = AIAgent.occupiedTargetable as Structure;
        return structure != null && 
               structure.GetStructureBehavior() is BedBehavior &&
               structure.GetOwningZone() != null &&
               structure.GetOwningZone().GetZoneBehaviour() is ZoneBehaviors.HospitalBehavior;
    }
    
    public bool IsInOwnBed()
    {
        // Compares the owned bed's structure with what the agent occupies; with no owned bed the
        // result is false.
        BedBehavior bed = (AIAgent.AIAgentType as ActiveNPC).GetBed();
        return bed != null &&
               bed.GetStructure() == AIAgent.occupiedTargetable;
    }

    /// <summary>
    /// Stops at the first health-condition debuff that reports it can be tended at the current
    /// world time.
    /// </summary>
    public bool RequiresTending()
    {
        var debuffDict = worldNPC.healthConditionDebuffModule.GetDebuffDict();
        uint time = GameManager.instance.GetWorldTime();
        foreach (var list in debuffDict)
        {
            foreach (var debuff in list.Value)
            {
                if ((debuff as DebuffWithHealthCondition<AgentHealthConditionDebuffType>).CanBeTended(time))
                {
                    return true;
                }
            }
        }

        return false;
    }
    
    /// <summary>
    /// Non-bed targets are rejected outright. If no rest is needed, or the NPC heals at home, only
    /// the NPC's own bed qualifies; otherwise the own bed or any bed in a hospital zone is allowed.
    /// </summary>
    public bool IsAllowedBedForHealing(IAITargetable aiTargetable)
    {
        Structure structure = aiTargetable as Structure;
        if (structure == null || !(structure.GetStructureBehavior() is StructureBehavior.BedBehavior))
        {
            return false;
        }

        BedBehavior bed = GetBed();
        if (!ShouldRestToHeal() || ShouldRestToHealAndBeTendedAtHome())
        {
            return bed != null && bed.GetStructure() == aiTargetable;
        }
        else // heal in own bed or the bed in a hospital
        {
            Zone zone = structure.GetOwningZone();
            return (bed != null && bed.GetStructure() == aiTargetable) || (zone != null && zone.GetZoneBehaviour() is ZoneBehaviors.HospitalBehavior);
        }
    }

    /// <summary>
    /// Skips the animation refresh when the state is unchanged, so repeated calls with the same
    /// state do nothing.
    /// </summary>
    public void SetNPCVisualState(NPCVisualState npcVisualState)
    {
        if (this.npcVisualState != npcVisualState)
        {
            this.npcVisualState = npcVisualState;
            SetAnimationsByVisualState();
        }
    }
    
    public ActiveOrganization GetActiveOrganization()
    {
        return worldNPC.GetActiveOrganization();
    }
    
    public WorldOrganization GetWorldOrganization()
    {
        return worldNPC.GetWorldOrganization();
    }
    
    public BaseOrganization GetBaseOrganization()
    {
        return worldNPC.GetBaseOrganization();
    }
    
    /// <summary>
    /// Rebuilt from scratch on each Sunday service morning. Each dead relation who is not a
    /// non-ruling noble gets an independent roll and is kept when its visit chance is at least a
    /// uniform draw between 0 and 1; a chance of 0.3 succeeds on draws up to 0.3. The Contains
    /// check keeps each person in the list at most once.
    /// </summary>
    private void RollDeceasedToVisit()
    {
        deceasedToVisit.Clear();
        foreach (KeyValuePair<BaseNPC, PersonalRelationship> kvp in baseNPC.personalRelationships.GetDictionary())
        {
            BaseNPC personalEntity = kvp.Key;
            if (personalEntity != null && personalEntity.IsAlive() == false && personalEntity.IsNonRulingNoble() == false)
            {
                // Roll chance
                if (ACVisitBuriedPerson.GetChanceToVisitBuriedPerson(this, kvp.Value) >= Random.Range(0f, 1f))
                {
                    if (!deceasedToVisit.Contains(personalEntity))
                    {
                        deceasedToVisit.Add(personalEntity);
                    }
                }
            }
        }
    }
    
    public List<BaseNPC> GetDeceasedToVisit()
    {
        return deceasedToVisit;
    }

    /// <summary>
    /// Null is ignored, and removing someone not in the list leaves it unchanged.
    /// </summary>
    public void MarkDeceasedVisited(BaseNPC npc)
    {
        if (npc == null)
            return;
        deceasedToVisit.Remove(npc);
    }
    
    /// <summary>
    /// Consumption is credited to the goal's zone when it has one, otherwise to the NPC's active
    /// organization; OnResourcesTransacted uses the same routing.
    /// </summary>
    public void OnResourcesConsumed(Dictionary<ResourceName, int> consumedAmount, AIGoal currentGoal)
    {
        if (currentGoal.GetZone() != null)
        {
            currentGoal.GetZone().OnResourcesConsumed(consumedAmount);
        }
        else
        {
            GetActiveOrganization().OnNonZoneGoalResourcesConsumed(consumedAmount);
        }
    }
    
    public void OnResourcesTransacted(Dictionary<ResourceName, int> transactionAmount, AIGoal currentGoal)
    {
        if (currentGoal.GetZone() != null)
        {
            currentGoal.GetZone().OnResourcesTransacted(transactionAmount);
        }
        else
        {
            GetActiveOrganization().OnNonZoneGoalResourcesTransacted(transactionAmount);
        }
    }
    
    public IInventoryView GetInventory()
    {
        return worldNPC.GetInventory();
    }
    
    public bool HasTheatreChair()
    {
        return theatreOwnedChair != null;
    }
    
    public ChairBehavior GetTheatreChair()
    {
        return theatreOwnedChair;
    }

    /// <summary>
    /// Assigning a non-null bed over an existing one logs an error but still overwrites it; passing
    /// null clears the bed without logging.
    /// </summary>
    public void SetBed(BedBehavior bedBehavior)
    {
        if (bedBehavior != null)
        {
            if (ownedBed != null)
            {
                Logger.LogAllError("Setting bed when bed is not null");
            }
        }
        ownedBed = bedBehavior;
    }
    
    public bool HasBed()
    {
        return ownedBed != null;
    }

    /// <summary>
    /// A double bed counts only when it is not also the rented inn bed.
    /// </summary>
    public bool HasDoubleBed()
    {
        return ownedBed != null && ownedBed.IsDoubleBed() && ownedBed != innOwnedBed;
    }

    public BedBehavior GetBed()
    {
        return ownedBed;
    }

    public bool HasInnBed()
    {
        return innOwnedBed != null;
    }

    public BedBehavior GetInnBed()
    {
        return innOwnedBed;
    }
    
    public void SetInnOwnedBed(BedBehavior bedBehavior)
    {
        innOwnedBed = bedBehavior;
    }
    
    /// <summary>
    /// Works like RemoveTheatreOwnedChair: it clears only a matching inn bed, then interrupts the
    /// plan if the current step or any planned step is sleeping in a rented bed.
    /// </summary>
    public void RemoveInnOwnedBed(BedBehavior bedBehavior)
    {
        if (innOwnedBed == bedBehavior)
        {
            innOwnedBed = null;
            if (AIAgent.CAPlanStep != null)
            {
                if (AIAgent.CAPlanStep.activity is ACNPCSleepInRentedBed)
                {
                    AIAgent.InterruptCurrentPlan();
                }
                if (AIAgent.CAPlan != null)
                {
                    foreach (ActivityPlanStep planStep in AIAgent.CAPlan)
                    {
                        if (planStep.activity is ACNPCSleepInRentedBed)
                        {
                            AIAgent.InterruptCurrentPlan();
                            break;
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Base mood is the lowest need mood impact minus the sum of all the needs' additive penalties,
    /// clamped to 0..1. The minimum starts at 1, so impacts above 1 never raise it. For example,
    /// impacts 0.8, 0.6 and 1.0 with additives 0.1 and 0.05 give 0.6 - 0.15 = 0.45.
    /// </summary>
    public void CalculateBaseMoodAndHappiness()
    {
        // Needs
        float minMoodImpact = 1f;
        float moodImpactAdditive = 0f;
        foreach (KeyValuePair<AgentNeedName, AgentNeed> kvp in AIAgent.needs)
        {
            minMoodImpact = Mathf.Min(minMoodImpact, kvp.Value.GetMoodImpact());
            moodImpactAdditive += kvp.Value.GetMoodImpactAdditive();
        }
        baseMood = Mathf.Clamp01(minMoodImpact - moodImpactAdditive);
        
        float minHappinessImpact = 1f;
        float happinessImpactAdditive = 0f;
        foreach (KeyValuePair<AgentNeedName, AgentNeed> kvp in AIAgent.needs)
        {
            minHappinessImpact = Mathf.Min(minHappinessImpact, kvp.Value.GetHappinessImpact());
            happinessImpactAdditive += kvp.Value.GetHappinessImpactAdditive();
        }
        // Happiness is not clamped here. GetHappiness clamps only after adding debuff changes, so
        // a negative base can be offset by positive debuffs.
        baseHappiness = minHappinessImpact - happinessImpactAdditive;
    }
    
    /// <summary>
    /// Sums mood changes from four sources: the NPC's own debuffs; its organization's grant and
    /// seizure debuffs, skipped for clergy or when there is no world organization; health debuffs
    /// past incubation; and settlement-wide debuffs that apply to every NPC.
    /// </summary>
    private float GetMoodChangeByDebuffs()
    {
        float moodChange = 0f;
        uint worldTime = GameManager.instance.GetWorldTime();
        
        // NPC debuffs
        foreach (var list in worldNPC.debuffModule.GetDebuffDict())
        {
            foreach (var debuff in list.Value)
            {
                moodChange += debuff.GetMoodChange();
            }
        }
        
        // Faction debuffs
        if (worldOrganization != null && !worldOrganization.IsClergyOrganization())
        {
            Dictionary<FamilyDebuffType, List<Debuff<FamilyDebuffType>>> debuffDict = activeOrganization.debuffModule.GetDebuffDict();
            // Each mask groups a granted/seized pair. Because of the else-if chain, a key that
            // matches the resource mask is never tested against the animal masks.
            FamilyDebuffType resourceDebuffTypes = FamilyDebuffType.GrantedResources | FamilyDebuffType.SeizedResources;
            FamilyDebuffType normalAnimalDebuffTypes = FamilyDebuffType.GrantedNormalAnimal | FamilyDebuffType.SeizedNormalAnimal;
            FamilyDebuffType butcherableAnimalDebuffTypes = FamilyDebuffType.GrantedButcherableOrCorpseAnimal | FamilyDebuffType.SeizedButcherableOrCorpseAnimal;

            foreach (var kvp in debuffDict)
            {
                if ((kvp.Key & resourceDebuffTypes) != 0)
                {
                    // Granted is decided by exact equality, so any other key matching the mask is
                    // treated as a seizure and gets the negative sign.
                    bool granted = kvp.Key == FamilyDebuffType.GrantedResources;
                    foreach (Debuff<FamilyDebuffType> debuff in kvp.Value)
                    {
                        DebuffWithResourceList<FamilyDebuffType> debuffWithResourceList = debuff as DebuffWithResourceList<FamilyDebuffType>;
                        if (debuffWithResourceList != null)
                        {
                            int totalValue = 0;
                            // Money counts at face value and other resources at market price times
                            // amount; for example, 3 units priced at 5 plus 10 money total 25.
                            foreach (ResourceCostTuple tuple in debuffWithResourceList.resourceList)
                            {
                                int individualAmount = tuple.second;
                                if (tuple.first != ResourceName.Money)
                                {
                                    individualAmount = MarketManager.instance.GetMarketPrice(tuple.first) * tuple.second;
                                }
                                totalValue += individualAmount;
                            }

                            // The value is counted in units of baseAmountForRelationshipChange and
                            // multiplied by the donation bonus or the negated seizure bonus. A
                            // grant worth 200 with a base amount of 100 and a bonus of 0.01 adds
                            // 0.02.
                            float moodMod = totalValue / NPCManager.instance.relationshipData.baseAmountForRelationshipChange *
                                            (granted ? NPCManager.instance.relationshipData.relationshipDonationBonusPerBaseAmountGold : -NPCManager.instance.relationshipData.relationshipSeizureBonusPerBaseAmountGold);
                            // The seizure multiplier applies only to seizures from artisan-class
                            // NPCs outside the clergy; grants always use a factor of 1.
                            moodChange += moodMod * (baseNPC.IsArtisanClassOutsideClergy() && !granted ? NPCManager.instance.relationshipData.relationshipSeizureNobleMultiplier : 1);
                        }
                    }
                }
                else if ((kvp.Key & normalAnimalDebuffTypes) != 0)
                {
                    bool granted = kvp.Key == FamilyDebuffType.GrantedNormalAnimal;
                    foreach (Debuff<FamilyDebuffType> debuff in kvp.Value)
                    {
                        DebuffWithInt<FamilyDebuffType> debuffWithInt = debuff as DebuffWithInt<FamilyDebuffType>;
                        if (debuffWithInt != null)
                        {
                            // Animal debuffs store the animal as an int value, priced here as
                            // offspring. The butcherable branch below prices it as butcherable
                            // instead and uses the same scaling and multiplier rules.
                            float moodMod = MarketManager.instance.GetOffspringMarketPrice((AnimalName) debuffWithInt.value) / NPCManager.instance.relationshipData.baseAmountForRelationshipChange *
                                            (granted ? NPCManager.instance.relationshipData.relationshipDonationBonusPerBaseAmountGold : -NPCManager.instance.relationshipData.relationshipSeizureBonusPerBaseAmountGold);
                            moodChange += moodMod * (baseNPC.IsArtisanClassOutsideClergy() && !granted ? NPCManager.instance.relationshipData.relationshipSeizureNobleMultiplier : 1);
                        }
                    }
                }
                else if ((kvp.Key & butcherableAnimalDebuffTypes) != 0)
                {
                    bool granted = kvp.Key == FamilyDebuffType.GrantedButcherableOrCorpseAnimal;
                    foreach (Debuff<FamilyDebuffType> debuff in kvp.Value)
                    {
                        DebuffWithInt<FamilyDebuffType> debuffWithInt = debuff as DebuffWithInt<FamilyDebuffType>;
                        if (debuffWithInt != null)
                        {
                            float moodMod = MarketManager.instance.GetButcherableMarketPrice((AnimalName) debuffWithInt.value) / NPCManager.instance.relationshipData.baseAmountForRelationshipChange *
                                            (granted ? NPCManager.instance.relationshipData.relationshipDonationBonusPerBaseAmountGold : -NPCManager.instance.relationshipData.relationshipSeizureBonusPerBaseAmountGold);
                            moodChange += moodMod * (baseNPC.IsArtisanClassOutsideClergy() && !granted ? NPCManager.instance.relationshipData.relationshipSeizureNobleMultiplier : 1);
                        }
                    }
                }
            }
        }
        
        // Health debuffs
        foreach (var list in worldNPC.healthConditionDebuffModule.GetDebuffDict())
        {
            foreach (var debuff in list.Value)
            {
                // Health debuffs that are still incubating do not affect mood yet, which matches
                // the incubation rule in ShouldRestToHeal.
                if ((debuff as DebuffWithHealthCondition<AgentHealthConditionDebuffType>).HasIncubated(worldTime))
                {
                    moodChange += debuff.GetMoodChange();
                }
            }
        }
        
        // Settlement debuffs
        foreach (var list in PlayerManager.instance.settlementDebuffModule.GetDebuffDict())
        {
            foreach (var debuff in list.Value)
            {
                moodChange += debuff.GetMoodChange();
            }
        }
        
        return moodChange;
    }
    
    /// <summary>
    /// Adds live debuff changes to the cached base mood from CalculateBaseMoodAndHappiness, so
    /// needs are reflected only as of the last base calculation.
    /// </summary>
    public float GetMood()
    {
        return Mathf.Clamp01(baseMood + GetMoodChangeByDebuffs());
    }
    
    /// <summary>
    /// Unlike the mood version, this ignores organization and settlement debuffs and uses only the
    /// NPC's own debuffs and incubated health debuffs.
    /// </summary>
    private float GetHappinessChangeByDebuffs()
    {
        float happinessChange = 0;
        uint worldTime = GameManager.instance.GetWorldTime();
        
        // NPC debuffs
        foreach (var list in worldNPC.debuffModule.GetDebuffDict())
        {
            foreach (var debuff in list.Value)
            {
                happinessChange += debuff.GetHappinessChange();
            }
        }
        
        // Health debuffs
        foreach (var list in worldNPC.healthConditionDebuffModule.GetDebuffDict())
        {
            foreach (var debuff in list.Value)
            {
                if ((debuff as DebuffWithHealthCondition<AgentHealthConditionDebuffType>).HasIncubated(worldTime))
                {
                    happinessChange += debuff.GetHappinessChange();
                }
            }
        }
        
        return happinessChange;
    }
    
    public float GetHappiness()
    {
        return Mathf.Clamp01(baseHappiness + GetHappinessChangeByDebuffs());
    }
    
    /// <summary>
    /// Returns the lowest need happiness impact, capped at 1, and reports which need set it.
    /// minNeed stays Undefined when no need is below 1, and on ties the first need to reach the
    /// minimum wins because the comparison is strict.
    /// </summary>
    private float GetMinHappinessImpact(out AgentNeedName minNeed)
    {
        minNeed = AgentNeedName.Undefined;
        
        float minHappinessImpact = 1f;
        foreach (KeyValuePair<AgentNeedName, AgentNeed> kvp in AIAgent.needs)
        {
            if (minHappinessImpact > kvp.Value.GetHappinessImpact())
            {
                minNeed = kvp.Key;
            }
            minHappinessImpact = Mathf.Min(minHappinessImpact, kvp.Value.GetHappinessImpact());
        }
        
        return minHappinessImpact;
    }
    
    private float GetHappinessImpactAdditive()
    {
        float happinessImpactAdditive = 0f;
        foreach (KeyValuePair<AgentNeedName, AgentNeed> kvp in AIAgent.needs)
        {
            happinessImpactAdditive += kvp.Value.GetHappinessImpactAdditive();
        }
        return happinessImpactAdditive;
    }
    
    /// <summary>
    /// Mood counterpart of GetMinHappinessImpact, with the same start value of 1, strict comparison
    /// and tie rule.
    /// </summary>
    private float GetMinMoodImpact(out AgentNeedName minNeed)
    {
        minNeed = AgentNeedName.Undefined;
        
        float minMoodImpact = 1f;
        foreach (KeyValuePair<AgentNeedName, AgentNeed> kvp in AIAgent.needs)
        {
            if (minMoodImpact > kvp.Value.GetMoodImpact())
            {
                minNeed = kvp.Key;
            }
            minMoodImpact = Mathf.Min(minMoodImpact, kvp.Value.GetMoodImpact());
        }
        return minMoodImpact;
    }
    
    private float GetMoodImpactAdditive()
    {
        float moodImpactAdditive = 0f;
        foreach (KeyValuePair<AgentNeedName, AgentNeed> kvp in AIAgent.needs)
        {
            moodImpactAdditive += kvp.Value.GetMoodImpactAdditive();
        }
        return moodImpactAdditive;
    }
    
    public Vector3 GetPosition()
    {
        return transform.position;
    }
    
    public bool IsArtisanClassOutsideClergy()
    {
        return baseNPC.IsArtisanClassOutsideClergy();
    }
    
    public WorldNPC GetPartner()
    {
        return worldNPC.GetPartner();
    }
    
    public WorldNPC GetRomance()
    {
        return worldNPC.GetRomance();
    }

    ///  can return null
    public WorkGroup GetAssignedWorkGroup()
    {
        return worldNPC.GetAssignedWorkGroup();
    }

    public WorkGroupName GetAssignedWorkGroupName()
    {
        return worldNPC.GetAssignedWorkGroupName();
    }

    public bool IsRulingMember()
    {
        return worldNPC.IsRulingMember();
    }
    
    public Vector3Int GetNotificationPosition()
    {
        return GetPosInGrid();
    }
    
    /// <summary>
    /// Returns the visual NPC only once a world NPC is attached; otherwise it returns null.
    /// </summary>
    public ISelectable GetSelectableFromTarget()
    {
        if (Exists())
        {
            return visualNPC;
        }

        return null;
    }
    
    public void Unmount()
    {
        if (worldNPC.IsMounting())
        {
            worldNPC.GetMount().Unmount();
        }
    }

    public bool IsMounting()
    {
        return worldNPC.IsMounting();
    }

    /// <summary>
    /// This agent type is never a mount, so the answer is always false.
    /// </summary>
    public bool IsBeingMounted()
    {
        return false;
    }

    public bool IsMountingWithExperience()
    {
        return worldNPC.IsMountingWithExperience();
    }
    
    /// <summary>
    /// Villagers and child villagers sleep at night
    /// This means that if prompted, a villager will return home, put on sleepwear and go to sleep
    /// This means that a plan that requires us to be fully dressed will be interrupted
    /// </summary>
    public bool SleepsAtNight()
    {
        // Only the night guard and night jailor work groups stay awake at night; every other
        // assigned group sleeps.
        return worldNPC.GetAssignedWorkGroupName() != WorkGroupName.NightGuard && worldNPC.GetAssignedWorkGroupName() != WorkGroupName.NightJailors;
    }

    public void OnAllTargetsExhausted(ActivityPlanStep planStep)
    {
    }

    public bool ShouldOpenDoorOnWalking(StructureBehavior.DoorBehavior door)
    {
        return true;
    }
    
    public bool HasOrchestrator()
    {
        return activeOrganization != null;
    }
    
    /// <summary>
    /// Precondition: HasOrchestrator must return true, because activeOrganization is used here
    /// directly.
    /// </summary>
    public OrganizationAIOrchestrator GetOrchestrator()
    {
        return activeOrganization.OrganizationAIOrchestrator;
    }
    
    /// <summary>
    /// Keeps the two-way link consistent. A non-null world NPC is pointed back at this object
    /// before it is stored, while null clears the back-link on the previously stored one, so
    /// passing null needs a world NPC to be set already. SetBaseNPC and SetVisualNPC follow the
    /// same pattern.
    /// </summary>
    public void SetWorldNPC(WorldNPC worldNPC)
    {
        if (worldNPC == null)
        {
            this.worldNPC.activeNPC = null;
        }
        else
        {
            worldNPC.activeNPC = this;
        }
        
        this.worldNPC = worldNPC;
    }

    public void SetBaseNPC(BaseNPC baseNPC)
    {
        if (baseNPC == null)
        {
            this.baseNPC.activeNPC = null;
        }
        else
        {
            baseNPC.activeNPC = this;
        }
        
        this.baseNPC = baseNPC;
    }

    public void SetVisualNPC(VisualNPC visualNPC)
    {
        if (visualNPC == null)
        {
            this.visualNPC.activeNPC = null;
        }
        else
        {
            visualNPC.activeNPC = this;
        }
        
        this.visualNPC = visualNPC;
    }
    
    /// <summary>
    /// Whether the npc exists yet
    /// </summary>
    /// <returns></returns>
    public bool Exists()
    {
        return worldNPC != null;
    }

    /// <summary>
    /// Only the master of law counts as the demesne execution representative.
    /// </summary>
    public bool IsDemesneExecutionReprasentative()
    {
        return baseNPC.GetImportantPersonType() == ImportantPersonType.MasterOfLaw;
    }
    
    public void MarkPickedUpMealsToday()
    {
        pickedUpMealsToday = true;
    }

    public bool PickedUpMealsToday()
    {
        return pickedUpMealsToday;
    }

    public void MarkPickedUpMoneyToday()
    {
        pickedUpMoneyToday = true;
    }

    public bool PickedUpMoneyToday()
    {
        return pickedUpMoneyToday;
    }
    
    /// <summary>
    /// The amount of money that the agent is allowed to carry
    /// </summary>
    public int GetAllowedMoneyCarryAmount()
    {
        // Members of a ruling organization who are not ruling members get 0. Everyone else gets a
        // budget for one drink plus three meals, capped by the organization's maximum.
        int amount = 0;
        if (!activeOrganization.IsRulingOrganization() || worldNPC.IsRulingMember())
        {
            int maxAllowedMoneyCarryAmount = activeOrganization.maxAllowedMoneyCarryAmount;
            bool isArtisanClass = baseNPC.IsArtisanClassOutsideClergy() || baseNPC.IsImportantPersonWithPrivileges();

            int normalMealPrice = MarketManager.instance.GetApproximatedNormalMealPrice();
            int excellentMealPrice = MarketManager.instance.GetApproximatedExcellentMealPrice();
            int beerAlcoholPrice = MarketManager.instance.GetAlcoholGlassPrice(ResourceName.BeerPint);
            int meadAlcoholPrice = MarketManager.instance.GetAlcoholGlassPrice(ResourceName.MeadGlass);
            int wineAlcoholPrice = MarketManager.instance.GetAlcoholGlassPrice(ResourceName.WineCup);
            if (isArtisanClass)
            {
                // Artisan-class or privileged NPCs budget for the dearer of wine and mead plus
                // three excellent meals; others budget for the dearer of beer and mead plus three
                // normal meals. For example, mead 4, beer 3 and a normal meal 5 give 4 + 15 = 19,
                // and a cap of 50 leaves 19.
                int valueToSubtract = (Mathf.Max(wineAlcoholPrice, meadAlcoholPrice) + (excellentMealPrice * 3));
                amount = Mathf.Min(maxAllowedMoneyCarryAmount, valueToSubtract);
            }
            else
            {
                int valueToSubtract = (Mathf.Max(beerAlcoholPrice, meadAlcoholPrice) + (normalMealPrice * 3));
                amount = Mathf.Min(maxAllowedMoneyCarryAmount, valueToSubtract);
            }

            // Celebration days add a class-specific extra that is still capped, so 19 plus 10
            // becomes 29 under a cap of 50.
            if (PublicCelebrationManager.instance.IsPublicCelebrationDay())
            {
                if (isArtisanClass)
                {
                    amount = Mathf.Min(maxAllowedMoneyCarryAmount, amount + NPCManager.instance.npcData.maxMoneyForCarryingPerArtisanOrPrivilegedForPublicCelebration);
                }
                else
                {
                    amount = Mathf.Min(maxAllowedMoneyCarryAmount, amount + NPCManager.instance.npcData.maxMoneyForCarryingPerPeasantForPublicCelebration);
                }
            }

            // The organization's shopper, during valid purchase hours, also carries the total
            // value of the buy lists. This addition is not capped, and a negative total adds
            // nothing.
            if (activeOrganization.OrganizationAIOrchestrator.IsOrchestratorRole(this, FamilyAIOrchestratorRoles.Shopper) && MarketManager.instance.IsValidVillagerCarryMoneyForPurchaseHour())
            {
                amount += Mathf.Max(0, activeOrganization.GetTotalBuyListsValue());
            }
        }

        return amount;
    }

    /// <summary>
    /// Runs the profession removal check first, then clears activities, then goals.
    /// </summary>
    private void ClearOldGoalsAndActivities()
    {
        CheckForProfessionRemoval();
        ClearActivities();
        ClearGoals();
    }
}
