/*
 * Defines the base class for agent activities used by a GOAP planner. Each activity holds state
 * preconditions and effects, built from a recipe or transaction, and a set of validated targets
 * indexed by zone and optionally by grid chunk. During planning, CalculateContext narrows the
 * targets to the goal's zone, asks the subclass for an edge, and rejects it if the affected
 * inventories cannot hold the resulting resources. During execution, ExecuteActivity runs the
 * subclass steps, usually timed through ExecuteForTime, and on success plays sounds, wears bonus
 * equipment and grants profession experience. Saving keeps only the penalty stamp, timer progress
 * and subclass JSON.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Debuffs;
using static Logger;
using Needs;
using UnityEngine;

/// <summary>
/// Subclasses supply target validation, the planning edge, valid-target lookup, execution cost,
/// access-point reservation and the execution coroutine. This base class owns the shared
/// bookkeeping and the capacity checks.
/// </summary>
public abstract class AIActivity : ISerializable
{
    #region PROPERTIES

    /// <summary>
    /// Subclasses override this to choose when resources are consumed. No member of this base class
    /// reads it.
    /// </summary>
    public virtual ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Start;
    public enum ResourceConsumeOption
    {
        Start,
        End,
        Condition
    }
    /// <summary>
    /// Selects whose inventory CheckForProduction measures: Agent uses the agent, Other uses the
    /// node's resource flow target, and MultipleOthers skips the check entirely.
    /// CheckForConsumption also reads it to pick its consumptionTarget.
    /// </summary>
    public virtual ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    /// <summary>
    /// Read only by CheckForConsumption: Agent measures the agent's inventory, while any other
    /// value measures the new edge's consumptionTarget.
    /// </summary>
    public virtual ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public virtual PathfindingPattern PathfindingPattern => PathfindingPattern.TryPassFamilyThenPassAllDoorsNPC;
    /// <summary>
    /// When false, Penalise does nothing, so the penalty stamp stays at its current value.
    /// </summary>
    public virtual bool ActivityIsPenalisable => true;
    /// <summary>
    /// Switches AddTarget, RemoveTarget and SetActivityTargets between the flat lists and the chunk
    /// dictionaries. An activity must not change this value after targets are added, or removal
    /// looks in the wrong index.
    /// </summary>
    public virtual bool UseChunkedActivities => false;
    /// <summary>
    /// When true, CalculateTargetTime skips the TimeToExecuteTasks difficulty multiplier.
    /// </summary>
    public virtual bool ActivityIsNotDifficultyScalable => false;

    #endregion

    protected int id;
    /// <summary>
    /// stateEffects holds every effect, including decoys. stateEffectsWithoutDecoys holds only the
    /// effects not flagged as decoys, so the "NPC_produce" effects from AddProduceStateEffect
    /// appear only in the first list.
    /// </summary>
    protected List<Tuple<string, bool>> stateEffects, stateEffectsWithoutDecoys, statePreconditions;
    protected List<ResourceName> resourcesProduced, resourcesConsumed;
    protected AIAgent AIAgent;
    protected int weight;
    protected string activityFullName;
    protected string baseActivityName;
    protected string nameSufffix;
    protected bool executedSuccessfuly;
    protected bool executionInterrupted;
    /// <summary>
    /// A value of 0 means not penalised. Any other value is the world time at which OnPenalize ran.
    /// </summary>
    protected uint penalisedTimestamp;
    /// <summary>
    /// Seconds accumulated by ExecuteForTime. It resets to 0 when the timer completes and keeps its
    /// partial value when execution is interrupted, so a later call resumes from it. The value is
    /// also saved.
    /// </summary>
    protected float timePassed = 0;
    /// <summary>
    /// This base class only saves and restores this value.
    /// </summary>
    protected float targetTime = -1;
    protected float weightToTimerInfluence = 0.1f;
    /// <summary>
    /// Overwritten by ProcessRecipe with the recipe's total time. After a successful run it is
    /// passed to TryGainExperience, so experience follows this base time rather than the time
    /// actually spent.
    /// </summary>
    protected float baseExecutionTime = 1000;
    /// <summary>
    /// Copied from the recipe in ProcessRecipe. This base class does not read it.
    /// </summary>
    protected int randomResultFactor = 1;

    /// <summary>
    /// When true, CalculateTargetTime shortens the time by the NPC's level in requiredProfession,
    /// and TryGainExperience credits that profession after success.
    /// </summary>
    protected bool requiresProfession;
    protected NPCProfessionName requiredProfession;
    protected float professionTimerInfluence;

    protected ActivitySFXData sfxData;

    /// <summary>
    /// The target view for the current goal, assigned by SetActivityTargets. It refers to
    /// allTargets or to a zone's list rather than holding a copy, so changes to those lists show
    /// through it.
    /// </summary>
    protected List<IAITargetable> activityTargets;
    /// <summary>
    /// The hash set is the single duplicate check for every index. allTargets is filled only when
    /// chunking is off.
    /// </summary>
    protected HashSet<IAITargetable> allTargetsHashSet;
    protected List<IAITargetable> allTargets;

    /// <summary>
    /// Each accepted target sits in exactly one of these two: the list for its zone, or
    /// nonZoneTargets when added without a zone.
    /// </summary>
    protected List<IAITargetable> nonZoneTargets;
    protected Dictionary<Zone, List<IAITargetable>> zoneTargetsDict;

    /// <summary>
    /// The chunked counterpart of activityTargets. SetActivityTargets points it at
    /// allChunkedTargets or at one zone's chunk dictionary.
    /// </summary>
    protected Dictionary<(int, int), List<IAITargetable>> activityChunkTargets;
    protected Dictionary<(int, int), List<IAITargetable>> chunkNonZoneTargets;
    protected Dictionary<(int, int), List<IAITargetable>> allChunkedTargets;
    protected Dictionary<Zone, Dictionary<(int, int), List<IAITargetable>>> chunkZoneTargetsDict;

    protected ActivityTransaction transaction;
    /// <summary>
    /// A grid cell maps to chunk (x / chunkSize, y / chunkSize). For example, (12, 7) falls in
    /// chunk (2, 1). Integer division truncates toward zero, so x = -3 also lands in chunk 0.
    /// </summary>
    protected int chunkSize = 5;

    /// <summary>
    /// Filled by ProcessRecipe with only the countable side products and their amounts.
    /// sideProductionProbability holds the recipe's chance.
    /// </summary>
    protected List<ResourceCostTuple> sideProduction;
    protected float sideProductionProbability;

    /// <summary>
    /// Set for the duration of ExecuteActivity and null otherwise. ExecuteForTime, when storing
    /// time in the target, and the storage helpers read it, so they work only inside a running
    /// execution.
    /// </summary>
    protected IAITargetable activityExecutionTarget;
    /// <summary>
    /// Each entry pairs a fraction of the target time with an action. ExecuteForTime fires each
    /// action once when timePassed exceeds fraction × target time, stepping through the list by
    /// index, so the entries must be in ascending fraction order.
    /// </summary>
    protected List<Tuple<float, CheckpointAction>> checkpoints;

    protected List<EquipmentName> bonusEquipments;

    protected Debuffs.ActivityLaborCategory activityLaborCategory;
    public delegate void CheckpointAction();

    /// <summary>
    /// The full name is the concrete type name plus the suffix: a subclass named Foo with suffix
    /// "Wood" is called "FooWood". A null bonusEquipments is replaced by an empty list, so later
    /// loops need no null check.
    /// </summary>
    public AIActivity(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments,
        string nameSuffix = "", ActivityLaborCategory activityLaborCategory = ActivityLaborCategory.None)
    {
        stateEffects = new List<Tuple<string, bool>>();
        statePreconditions = new List<Tuple<string, bool>>();
        stateEffectsWithoutDecoys = new List<Tuple<string, bool>>();
        resourcesConsumed = new List<ResourceName>();
        resourcesProduced = new List<ResourceName>();
        activityTargets = new List<IAITargetable>();
        allTargets = new List<IAITargetable>();
        allTargetsHashSet = new HashSet<IAITargetable>();

        activityChunkTargets = new Dictionary<(int, int), List<IAITargetable>>();
        zoneTargetsDict = new Dictionary<Zone, List<IAITargetable>>();
        nonZoneTargets = new List<IAITargetable>();
        chunkNonZoneTargets = new Dictionary<(int, int), List<IAITargetable>>();
        chunkZoneTargetsDict = new Dictionary<Zone, Dictionary<(int, int), List<IAITargetable>>>();
        allChunkedTargets = new Dictionary<(int, int), List<IAITargetable>>();

        penalisedTimestamp = 0;
        // GetType returns the runtime subclass, not AIActivity, so each subclass gets its own base
        // name for localisation lookups.
        baseActivityName = GetType().Name;
        this.nameSufffix = nameSuffix;
        activityFullName = baseActivityName + nameSuffix;
        AIAgent = aiAgent;
        this.sfxData = sfxData;

        this.bonusEquipments = bonusEquipments;
        if (bonusEquipments == null)
        {
            this.bonusEquipments = new List<EquipmentName>();
        }

        this.activityLaborCategory = activityLaborCategory;
    }

    #region Init and Serialisation

    /// <summary>
    /// Only the penalty stamp, the two timer values and the subclass's JSON are written. Targets,
    /// state lists and resource lists are rebuilt by construction and are not part of the save.
    /// </summary>
    public ISerializableItem Serialize()
    {
        return new AIActivitySaveData()
        {
            penalisedTimestamp = penalisedTimestamp,
            timePassed = timePassed,
            targetTime = targetTime,
            specificJsonSaveData = OnSerialize()
        };
    }

    protected virtual string OnSerialize()
    {
        return null;
    }

    /// <summary>
    /// Casting to AIActivitySaveData throws if another item type is passed. The coroutine yields
    /// nothing and finishes on its first step, after the subclass hook has run.
    /// </summary>
    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        var dt = ((AIActivitySaveData)saveData);
        penalisedTimestamp = dt.penalisedTimestamp;
        timePassed = dt.timePassed;
        targetTime = dt.targetTime;
        OnLoadSaveData(dt.specificJsonSaveData);
        yield break;
    }

    protected virtual void OnLoadSaveData(string jsonData)
    {
    }

    /// <summary>
    /// Gives subclasses a second pass over the same JSON string. The base class restores nothing
    /// here.
    /// </summary>
    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        var dt = ((AIActivitySaveData)saveData);
        OnBindSaveData(dt.specificJsonSaveData);
        yield break;
    }

    protected virtual void OnBindSaveData(string jsonData)
    {
    }

    public IEnumerator AfterLoadingFinished()
    {
        OnAfterLoadingFinished();
        yield break;
    }

    protected virtual void OnAfterLoadingFinished()
    {
    }

    /// <summary>
    /// Builds planner state from a recipe. An uncountable cost becomes a precondition
    /// "NPC_has&lt;res&gt;" = true and an effect setting it to false. An uncountable product
    /// becomes an effect setting "NPC_has&lt;res&gt;" to true. Countable costs and products are
    /// recorded only for chain production, and each such product also adds a decoy produce effect.
    /// Processing recipes skip all of this and set only the execution time.
    /// </summary>
    protected void ProcessRecipe(ProductionRecipe recipe)
    {
        // Is processing means the recipe can only produce and the consumption will be fixed by other logic (by a building that was added steps before this)
        if (!recipe.isProcessing)
        {
            // The transaction built here is what DeepCopyConsumption and DeepCopyProduction later
            // read.
            transaction = new ActivityTransaction(recipe);

            foreach (ResourceCostTupleSO cost in recipe.cost)
            {
                if (cost.first.uncountable)
                {
                    AddStatePrecondition(cost.first.resourceName, true);
                    AddUncountableResourceStateEffect(cost.first.resourceName, false);
                }
                else if (recipe.chainProduction)
                {
                    resourcesConsumed.Add(cost.first.resourceName);
                }
            }

            foreach (ResourceCostTupleSO production in recipe.production)
            {
                if (production.first.uncountable)
                {
                    AddUncountableResourceStateEffect(production.first.resourceName, true);
                }
                else if (recipe.chainProduction)
                {
                    resourcesProduced.Add(production.first.resourceName);
                    AddProduceStateEffect(production.first.resourceName);
                }
            }

            randomResultFactor = recipe.randomResultFactor;

            // Recreated on each call, so side products from an earlier recipe do not carry over.
            sideProduction = new List<ResourceCostTuple>();
            if (recipe.sideProduct != null)
            {
                foreach (ResourceCostTupleSO sideProductSO in recipe.sideProduct)
                {
                    if (!sideProductSO.first.uncountable)
                    {
                        sideProduction.Add(new ResourceCostTuple(sideProductSO.first.resourceName, sideProductSO.second));
                    }
                }
            }

            sideProductionProbability = recipe.sideProductChance;
        }

        // This runs even for processing recipes, which take only the duration from the recipe.
        baseExecutionTime = recipe.recipeTimeTotalInSeconds;
    }

    /// <summary>
    /// Unlike ProcessRecipe, this adds no state effects or preconditions. It only appends resource
    /// names. Calling it after ProcessRecipe, or twice, appends duplicate names to both lists.
    /// </summary>
    protected void ProcessTransaction(ActivityTransaction transaction)
    {
        this.transaction = transaction;

        if (transaction.consumption != null)
        {
            for (int i = 0; i < transaction.consumption.Count; i++)
            {
                resourcesConsumed.Add(transaction.consumption[i].first);
            }
        }

        if (transaction.production != null)
        {
            for (int i = 0; i < transaction.production.Count; i++)
            {
                resourcesProduced.Add(transaction.production[i].first);
            }
        }
    }

    /// <summary>
    /// Worked example: a base of 100 with one owned piece of equipment worth a 0.2 bonus gives 80,
    /// and a difficulty multiplier of 1.5 gives 120. With a profession, a maximum impact of 0.4
    /// gives a floor of 48 and a reducible part of 72. A level ratio of 0.5 makes
    /// professionLvlRatio 0.5, so with a ProfessionLevelImpact multiplier of 1 the result is 48 +
    /// 72 × 0.5 = 84.
    /// </summary>
    public float CalculateTargetTime(float targetTimeBase)
    {
        float baseEquipmentBonus = 0;
        foreach (var equipmentName in bonusEquipments)
        {
            if (AIAgent.AIAgentType.HasEquipment(equipmentName))
                baseEquipmentBonus += EconomyManager.instance.GetEquipmentBonus(equipmentName);
        }
        // Capping the summed bonus at 1 keeps the time from going negative. A total bonus of 1 or
        // more gives a base of 0.
        baseEquipmentBonus = Mathf.Min(1, baseEquipmentBonus);
        targetTimeBase = targetTimeBase * (1 - baseEquipmentBonus);

        targetTimeBase = targetTimeBase * (ActivityIsNotDifficultyScalable ? 1 : GameManager.instance.GetDifficultyOptionMultiplier(DifficultyOption.TimeToExecuteTasks));

        if (requiresProfession)
        {
            var npc = AIAgent.AIAgentType as ActiveNPC;
            // An NPC lacking the profession gets the equipment- and difficulty-scaled time with no
            // level reduction.
            if (!npc.professions.ContainsKey(requiredProfession))
            {
                return targetTimeBase;
            }

            // This value is 0 when the level ratio is 1, leaving only the targetTimeRatio floor,
            // and 1 when the ratio is 0, leaving the whole reducible part.
            float professionLvlRatio = 1 - npc.professions[requiredProfession].GetLvlToMaxLvlRatio();

            float targetTimeRatio = targetTimeBase * ((NPCManager.instance.npcData.maximumProfessionLevelImpact));

            float reductionRatio = targetTimeBase - targetTimeRatio;

            return targetTimeRatio + reductionRatio * professionLvlRatio * GameManager.instance.GetDifficultyOptionMultiplier(DifficultyOption.ProfessionLevelImpact);
        }
        else
        {
            return targetTimeBase;
        }

    }

    /// <summary>
    /// Does nothing unless the activity requires a profession, the agent is an ActiveNPC, and that
    /// NPC already has the profession.
    /// </summary>
    protected void TryGainExperience(float totalTime)
    {
        if (requiresProfession)
        {
            var npc = AIAgent.AIAgentType as ActiveNPC;
            if (npc != null && npc.professions.ContainsKey(requiredProfession))
                npc.professions[requiredProfession].GainExperience(totalTime, AIAgent.AIAgentType as ActiveNPC);
        }
    }

    /// <summary>
    /// When isDecoy is true, the effect goes into stateEffects only.
    /// </summary>
    protected void AddStateEffect(string state, bool value = true, bool isDecoy = false)
    {
        stateEffects.Add(new Tuple<string, bool>(state, value));
        if (!isDecoy)
            stateEffectsWithoutDecoys.Add(new Tuple<string, bool>(state, value));
    }

    /// <summary>
    /// Marks this effect as real, so it appears in both effect lists.
    /// </summary>
    protected void AddUncountableResourceStateEffect(ResourceName resourceName, bool value)
    {
        AddStateEffect("NPC_has" + resourceName, value, false);
    }

    /// <summary>
    /// Marks this effect as a decoy: visible through GetStateEffects, hidden from
    /// GetStateEffectsWithoutDecoys.
    /// </summary>
    protected void AddProduceStateEffect(ResourceName resourceName)
    {
        AddStateEffect("NPC_produce" + resourceName, true, true);
    }

    protected void AddStatePrecondition(string state, bool value = true)
    {
        statePreconditions.Add(new Tuple<string, bool>(state, value));
    }

    /// <summary>
    /// Uses the same "NPC_has" + resource key format as the uncountable effects, so preconditions
    /// and effects of different activities can match.
    /// </summary>
    protected void AddStatePrecondition(ResourceName resourceName, bool value = true)
    {
        AddStatePrecondition("NPC_has" + resourceName, value);
    }

    /// <summary>
    /// Returns the live list, not a copy, so callers that change it change the activity.
    /// DeepCopyPreconditions gives an independent list.
    /// </summary>
    public List<Tuple<string, bool>> GetStatePreconditions()
    {
        return statePreconditions;
    }

    public string GetActivityFullName()
    {
        return activityFullName;
    }

    public virtual string GetActivityGerund()
    {
        return LocalizationManager.GetActivityGerund(baseActivityName);
    }

    /// <summary>
    /// Like GetStatePreconditions, this returns the live list.
    /// </summary>
    public List<Tuple<string, bool>> GetStateEffects()
    {
        return stateEffects;
    }

    public IEnumerable<Tuple<string, bool>> GetStateEffectsWithoutDecoys() =>
        stateEffectsWithoutDecoys;

    public List<ResourceName> GetResourcesProduced()
    {
        return resourcesProduced;
    }

    public AIAgent GetAIAgent()
    {
        return AIAgent;
    }

    public int GetWeight()
    {
        return weight;
    }

    public float GetTimePassed()
    {
        return timePassed;
    }

    public bool HasBeenExecutedSuccesfuly()
    {
        return executedSuccessfuly;
    }

    public void MarkExecutedSuccesfuly()
    {
        executedSuccessfuly = true;
    }

    public List<IAITargetable> GetActivityTargets()
    {
        return activityTargets;
    }

    public bool IsExecutionInterrupted()
    {
        return executionInterrupted;
    }

    /// <summary>
    /// OnPenalize runs only when ActivityIsPenalisable is true. Otherwise the call is ignored.
    /// </summary>
    public void Penalise(ActivityPlanStep activityPlanStep)
    {
        if (ActivityIsPenalisable)
        {
            OnPenalize(activityPlanStep);
        }
    }

    /// <summary>
    /// The default behaviour stamps the current world time. Subclasses may override it and use the
    /// plan step.
    /// </summary>
    protected virtual void OnPenalize(ActivityPlanStep activityPlanStep)
    {
        penalisedTimestamp = GameManager.instance.GetWorldTime();
    }

    public bool IsPenalised()
    {
        return penalisedTimestamp != 0;
    }

    /// <summary>
    /// Resets the stamp to 0, which is the value IsPenalised reads as not penalised.
    /// </summary>
    public void RemovePenalisation()
    {
        penalisedTimestamp = 0;
    }

    /// <summary>
    /// Sets only the flag. The ExecuteForTime loop checks it each frame and exits, and
    /// ExecuteActivity then skips the fail sound.
    /// </summary>
    public void InterruptExecution()
    {
        executionInterrupted = true;
    }

    /// <summary>
    /// Creates new tuple objects, so editing the copy's entries leaves the activity's own
    /// preconditions untouched.
    /// </summary>
    protected List<Tuple<string, bool>> DeepCopyPreconditions()
    {
        List<Tuple<string, bool>> preconditionsCopy = new List<Tuple<string, bool>>();
        foreach (var precondition in statePreconditions)
        {
            preconditionsCopy.Add(new Tuple<string, bool>(precondition.first, precondition.second));
        }

        return preconditionsCopy;
    }

    protected List<Tuple<string, bool>> DeepCopyEffects()
    {
        List<Tuple<string, bool>> effectsCopy = new List<Tuple<string, bool>>();
        foreach (var effect in stateEffects)
        {
            effectsCopy.Add(new Tuple<string, bool>(effect.first, effect.second));
        }

        return effectsCopy;
    }

    /// <summary>
    /// Reads transaction.consumption, so it requires an earlier ProcessRecipe or ProcessTransaction
    /// to have set a transaction.
    /// </summary>
    protected List<ResourceCostTuple> DeepCopyConsumption()
    {
        List<ResourceCostTuple> consumptionCopy = new List<ResourceCostTuple>();
        foreach (var consumed in transaction.consumption)
        {
            consumptionCopy.Add(new ResourceCostTuple(consumed.first, consumed.second));
        }

        return consumptionCopy;
    }

    protected List<ResourceCostTuple> DeepCopyProduction()
    {
        List<ResourceCostTuple> productionCopy = new List<ResourceCostTuple>();
        foreach (var produced in transaction.production)
        {
            productionCopy.Add(new ResourceCostTuple(produced.first, produced.second));
        }

        return productionCopy;
    }
    #endregion
    #region Target Validation

    /// <summary>
    /// Rejects a target already in the hash set or refused by ValidateTargetable, returning false
    /// in both cases. An accepted target goes into the "all" index (flat or chunked) and into
    /// exactly one of the zone or non-zone indexes. It returns true only when the target was
    /// actually added.
    /// </summary>
    public bool AddTarget(IAITargetable target, Zone zone)
    {
        if (!allTargetsHashSet.Contains(target))
        {
            if (ValidateTargetable(target))
            {
                if (!UseChunkedActivities)
                {
                    allTargets.Add(target);
                }
                else
                {
                    // Chunk keys come from the grid position at insertion time. RemoveTarget
                    // recomputes them the same way.
                    Vector3Int gridPos = target.GetPosInGrid();
                    (int, int) targetChunk = (gridPos.x / chunkSize, gridPos.y / chunkSize);
                    if (!allChunkedTargets.ContainsKey(targetChunk))
                    {
                        allChunkedTargets.Add(targetChunk, new List<IAITargetable>());
                    }

                    allChunkedTargets[targetChunk].Add(target);
                }


                // The hash set is updated only after validation passes, so a rejected target can
                // be offered again later.
                allTargetsHashSet.Add(target);
                // A null zone files the target as non-zone. Lists and chunk dictionaries are
                // created on first use.
                if (zone != null)
                {
                    if (UseChunkedActivities)
                    {
                        if (!chunkZoneTargetsDict.ContainsKey(zone))
                        {
                            chunkZoneTargetsDict.Add(zone, new Dictionary<(int, int), List<IAITargetable>>());
                        }

                        var zoneDict = chunkZoneTargetsDict[zone];
                        Vector3Int targetPos = target.GetPosInGrid();
                        (int, int) targetChunk = (targetPos.x / chunkSize, targetPos.y / chunkSize);
                        if (!zoneDict.ContainsKey(targetChunk))
                        {
                            zoneDict.Add(targetChunk, new List<IAITargetable>());
                        }

                        zoneDict[targetChunk].Add(target);
                    }
                    else
                    {
                        if (!zoneTargetsDict.ContainsKey(zone))
                        {
                            zoneTargetsDict.Add(zone, new List<IAITargetable>());
                        }
                        zoneTargetsDict[zone].Add(target);
                    }
                }
                else
                {
                    if (UseChunkedActivities)
                    {
                        Vector3Int targetPos = target.GetPosInGrid();
                        (int, int) targetChunk = (targetPos.x / chunkSize, targetPos.y / chunkSize);
                        if (!chunkNonZoneTargets.ContainsKey(targetChunk))
                        {
                            chunkNonZoneTargets.Add(targetChunk, new List<IAITargetable>());
                        }

                        chunkNonZoneTargets[targetChunk].Add(target);
                    }
                    else
                    {
                        nonZoneTargets.Add(target);
                    }
                }

                return true;
            }
            else
            {
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// The chunk key is recomputed from the target's current grid position, so a target removed
    /// from a different cell range than it was added in stays in its old chunk lists. Emptied lists
    /// and chunks are left in the dictionaries. It returns false when the target was never added.
    /// </summary>
    public bool RemoveTarget(IAITargetable target, Zone zone)
    {
        if (allTargetsHashSet.Contains(target))
        {
            if (!UseChunkedActivities)
            {
                allTargets.Remove(target);
            }
            else
            {
                Vector3Int gridPos = target.GetPosInGrid();
                (int, int) targetChunk = (gridPos.x / chunkSize, gridPos.y / chunkSize);
                if (allChunkedTargets.TryGetValue(targetChunk, out List<IAITargetable> currentChunkAllTargetables))
                {
                    currentChunkAllTargetables.Remove(target);
                }
            }



            allTargetsHashSet.Remove(target);

            // Zone removal needs the same zone the target was added with. Passing null skips the
            // zone indexes.
            if (UseChunkedActivities)
            {
                if (zone != null && chunkZoneTargetsDict.TryGetValue(zone, out var zoneTargetsDict))
                {
                    Vector3Int targetPos = target.GetPosInGrid();
                    (int, int) targetChunk = (targetPos.x / chunkSize, targetPos.y / chunkSize);
                    if (zoneTargetsDict.TryGetValue(targetChunk, out var currentChunkTargets))
                    {
                        currentChunkTargets.Remove(target);
                    }
                }
            }
            else
            {
                if (zone != null && zoneTargetsDict.TryGetValue(zone, out var targets))
                {
                    targets.Remove(target);
                }
            }

            // This runs whether or not a zone was given. Removing a target absent from the
            // non-zone index does nothing.
            if (UseChunkedActivities)
            {
                Vector3Int targetPos = target.GetPosInGrid();
                (int, int) targetChunk = (targetPos.x / chunkSize, targetPos.y / chunkSize);
                if (chunkNonZoneTargets.TryGetValue(targetChunk, out var currentChunkTargets))
                {
                    currentChunkTargets.Remove(target);
                }
            }
            else
            {
                nonZoneTargets.Remove(target);
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Clears only the local counter. A time stored in the target is left unchanged.
    /// </summary>
    public void ResetTimePassed()
    {
        timePassed = 0;
    }

    /// <summary>
    /// The single gate for AddTarget. Subclasses decide which targetables this activity accepts.
    /// </summary>
    protected abstract bool ValidateTargetable(IAITargetable targetable);

    #endregion

    /// <summary>
    /// Finds first target that is not reserved
    /// If one is not found it returns the first in list
    /// </summary>
    protected IAITargetable TryGetBestTarget(List<IAITargetable> validTargets, GOAPPlanner.GOAPNode node, bool requireNonReserved = false)
    {
        if (validTargets.Count == 0)
        {
            return null;
        }

        foreach (var target in validTargets)
        {
            if ((requireNonReserved == false && target.IsReserved() == false)
                || (requireNonReserved && target.IsOrHasPlannedReservers(AIAgent) == false))
            {
                return target;
            }
        }

        if (requireNonReserved)
        {
            return null;
        }
        return validTargets[0];
    }

    /// <summary>
    /// Two passes: first a free target whose inventory already has the free resources in
    /// resourceCost, then any free target. The reservation test and fallback rules match
    /// TryGetBestTarget.
    /// </summary>
    protected IAITargetable TryGetBestTargetByInventory(List<IAITargetable> validTargets, ref List<ResourceCostTuple> resourceCost, GOAPPlanner.GOAPNode node, bool requireNonReserved = false)
    {
        if (validTargets.Count == 0)
        {
            return null;
        }

        //verify if we can find a target into an inventory that already has the needed resources
        foreach (var target in validTargets)
        {
            if (target.GetInventory().HasFreeAmountOfResources(resourceCost))
            {
                if ((requireNonReserved == false && target.IsReserved() == false)
                || (requireNonReserved && target.IsOrHasPlannedReservers(AIAgent) == false))
                {
                    return target;
                }
            }
        }

        foreach (var target in validTargets)
        {
            if ((requireNonReserved == false && target.IsReserved() == false)
                || (requireNonReserved && target.IsOrHasPlannedReservers(AIAgent) == false))
            {
                return target;
            }
        }
        if (requireNonReserved)
        {
            return null;
        }
        node.GetAllResourceFlows();
        return validTargets[0];
    }

    /// <summary>
    /// Keeps only the targets whose interactive behaviour can produce the requested context
    /// resource. Each target is cast to Structure, so the list must contain structures. It returns
    /// null when none qualifies, and otherwise applies the same reservation rules as
    /// TryGetBestTarget.
    /// </summary>
    protected IAITargetable TryGetBestTargetByContext(ResourceName produceContextResource, List<IAITargetable> validTargets, GOAPPlanner.GOAPNode node, bool requireNonReserved)
    {
        if (validTargets.Count == 0)
        {
            return null;
        }

        List<IAITargetable> validTargetsByContext = new List<IAITargetable>();
        foreach (var target in validTargets)
        {
            var structureBehaviour = ((Structure)target).GetStructureBehavior() as StructureBehavior.InteractiveStructureBehavior;
            if (structureBehaviour.CanProduceContext(produceContextResource))
            {
                validTargetsByContext.Add(target);
            }
        }


        if (validTargetsByContext.Count == 0)
        {
            return null;
        }

        foreach (var target in validTargetsByContext)
        {
            if ((requireNonReserved == false && target.IsReserved() == false)
                || (requireNonReserved && target.IsOrHasPlannedReservers(AIAgent) == false))
            {
                return target;
            }
        }

        if (requireNonReserved)
        {
            return null;
        }
        return validTargetsByContext[0];
    }

    /// <summary>
    /// Combines the context filter with the two-pass inventory preference. The first choice is a
    /// free target that both produces the context and already holds resourceCost.
    /// </summary>
    protected IAITargetable TryGetBestTargetByContextAndInventory(ResourceName produceContextResource, List<IAITargetable> validTargets, ref List<ResourceCostTuple> resourceCost, GOAPPlanner.GOAPNode node, bool requireNonReserved)
    {
        if (validTargets.Count == 0)
        {
            return null;
        }
        List<IAITargetable> validTargetsByContext = new List<IAITargetable>();
        foreach (var target in validTargets)
        {
            var structureBehaviour = ((Structure)target).GetStructureBehavior() as StructureBehavior.InteractiveStructureBehavior;
            if (structureBehaviour.CanProduceContext(produceContextResource))
            {
                validTargetsByContext.Add(target);
            }
        }

        if (validTargetsByContext.Count == 0)
        {
            return null;
        }

        foreach (var target in validTargetsByContext)
        {
            if (target.GetInventory().HasFreeAmountOfResources(resourceCost))
            {
                if ((requireNonReserved == false && target.IsReserved() == false)
                || (requireNonReserved && target.IsOrHasPlannedReservers(AIAgent) == false))
                {
                    return target;
                }
            }
        }

        foreach (var target in validTargetsByContext)
        {
            if ((requireNonReserved == false && target.IsReserved() == false)
                || (requireNonReserved && target.IsOrHasPlannedReservers(AIAgent) == false))
            {
                return target;
            }
        }

        if (requireNonReserved)
        {
            return null;
        }
        return validTargetsByContext[0];
    }

    /// <summary>
    /// Like TryGetBestTargetByContextAndInventory, but it reads the sculpting station behaviour and
    /// always applies the strict reservation test, so it never falls back to a reserved target.
    /// </summary>
    protected IAITargetable TryGetBestTargetByContextAndInventoryStatueCrafting(ResourceName produceContextResource, List<IAITargetable> validTargets, ref List<ResourceCostTuple> resourceCost, GOAPPlanner.GOAPNode node)
    {
        if (validTargets.Count == 0)
        {
            return null;
        }
        //verify if we can find a target into an inventory that already has the needed resources and the context
        List<IAITargetable> validTargetsByContext = new List<IAITargetable>();
        foreach (var target in validTargets)
        {
            var structureBehaviour = ((Structure)target).GetStructureBehavior() as StructureBehavior.ScluptingStationBehavior;
            if (structureBehaviour.CanProduceContext(produceContextResource))
            {
                validTargetsByContext.Add(target);
            }
        }

        if (validTargetsByContext.Count == 0)
        {
            return null;
        }

        foreach (var target in validTargetsByContext)
        {
            if (target.GetInventory().HasFreeAmountOfResources(resourceCost) && target.IsOrHasPlannedReservers(AIAgent) == false)
            {
                return target;
            }
        }

        foreach (var target in validTargetsByContext)
        {
            if (target.IsOrHasPlannedReservers(AIAgent) == false)
            {
                return target;
            }
        }

        return null;
    }

    /// <summary>
    /// Always strict: a target is picked only when neither this agent's plans nor others reserve
    /// it, preferring one whose inventory already holds resourceCost.
    /// </summary>
    protected IAITargetable TryGetBestTargetByInventoryWithoutReservers(
        List<IAITargetable> validTargets,
        ref List<ResourceCostTuple> resourceCost,
        GOAPPlanner.GOAPNode node)
    {
        if (validTargets.Count == 0)
        {
            return null;
        }

        //verify if we can find a target into an inventory that already has the needed resources
        foreach (var target in validTargets)
        {
            if (target.IsOrHasPlannedReservers(AIAgent) == false && target.GetInventory().HasFreeAmountOfResources(resourceCost))
            {
                return target;
            }
        }


        foreach (var target in validTargets)
        {
            if (target.IsOrHasPlannedReservers(AIAgent) == false)
            {
                return target;
            }
        }

        // If we cannot find one that fits resource list nor one without reservers, return null and we will stock resources
        return null;
    }

    public abstract bool IsReservingAccessPoints(IAITargetable target);

    /// <summary>
    /// Passes the targets through GridObjectUtils to drop invalid grid objects and sort by distance
    /// to targetPos, honouring distanceCutoff, then casts the results back. Every entry of
    /// targetsToSort must therefore also be an IGridObject.
    /// </summary>
    public static List<IAITargetable> SortTargetsByDistance(List<IAITargetable> targetsToSort, Vector3Int targetPos, float distanceCutoff = 0)
    {
        List<IGridObject> gridObjects = GridObjectUtils.FilterValidGridObjects(new List<IGridObject>(targetsToSort), false);
        gridObjects = GridObjectUtils.SortGridObjectsByDistanceToTarget(gridObjects, targetPos, distanceCutoff);
        List<IAITargetable> gridObjectsAsTargetables = new List<IAITargetable>();

        for (int i = 0; i < gridObjects.Count; i++)
            gridObjectsAsTargetables.Add((IAITargetable)gridObjects[i]);

        return gridObjectsAsTargetables;
    }

    /// <summary>
    /// The execution resource cost of an activity is potentially useful for resourceflow calculation
    /// </summary>
    public abstract List<ResourceCostTuple> GetExecutionCost(IAITargetable target);

    #region Step Execution
    /// <summary>
    /// Runs one execution against a target. It resets the flags, plays the start sound, runs the
    /// subclass steps to completion, then handles success or failure and clears the target.
    /// </summary>
    public IEnumerator ExecuteActivity(IAITargetable target)
    {
        // The flags are reset here because the same activity instance is reused across executions.
        executedSuccessfuly = false;
        executionInterrupted = false;
        activityExecutionTarget = target;

        if (sfxData != null && sfxData.onStart != null)
        {
            AIAgent.audioPlayer.PlaySFX(sfxData.onStart);
        }

        // note: kinda cutting corners here, not only allows for a coroutine to be left pending, but also ommits the closing of the inventory
        yield return ExecuteActivitySteps();

        // On success, each bonus equipment is used with an amount of 1 whether or not the agent
        // owns it. Experience is based on baseExecutionTime.
        if (executedSuccessfuly)
        {
            if (sfxData != null && sfxData.onSuccess != null)
            {
                AIAgent.audioPlayer.PlaySFX(sfxData.onSuccess);
            }

            foreach (var equipmentName in bonusEquipments)
            {
                AIAgent.AIAgentType.TryUseEquipment(equipmentName, 1f);
            }

            TryGainExperience(baseExecutionTime);
        }
        else if (!executionInterrupted && sfxData != null && sfxData.onFail != null)
        {
            AIAgent.audioPlayer.PlaySFX(sfxData.onFail);
        }

        activityExecutionTarget = null;
    }

    /// <summary>
    /// Advances timePassed by game-time deltas each frame until it reaches targetTimeInSeconds or
    /// the run is interrupted. Along the way it fires checkpoints, mirrors progress into the target
    /// when asked, and drives the progress bar. Afterwards it applies labour debuffs for the time
    /// worked and stops the agent's generated audio.
    /// </summary>
    public IEnumerator ExecuteForTime(float targetTimeInSeconds, bool storeTimeInTarget = false, SFXData executingSFXOverride = null, bool showBar = true)
    {
        if (executingSFXOverride != null)
        {
            AIAgent.audioPlayer.PlaySFX(executingSFXOverride);
        }
        else if (sfxData != null && sfxData.executing != null)
        {
            AIAgent.audioPlayer.PlaySFX(sfxData.executing);
        }

        // Resuming from the target's stored time lets a run continue progress saved on the target
        // rather than on this activity.
        if (storeTimeInTarget)
        {
            timePassed = activityExecutionTarget.GetTimePassed();
        }

        // The single & evaluates both operands, so showBar cannot skip reading progressBar. The
        // result matches && here.
        if (AIAgent.progressBar != null & showBar)
        {
            AIAgent.progressBar.Begin(targetTimeInSeconds, timePassed);
        }

        float startTime = timePassed;
        float executionTime = startTime;
        int nextEventIndex = 0;
        // Skips checkpoints already passed when resuming. With a 10 s target, checkpoints at 0.25
        // and 0.5, and 4 s already elapsed, 4 <= 2.5 is false so the index moves on, then 4 <= 5
        // stops it, leaving the 0.5 checkpoint next.
        if (checkpoints != null && checkpoints.Count > 0)
        {
            foreach (var checkpoint in checkpoints)
            {
                if (timePassed <= checkpoint.first * targetTimeInSeconds)
                {
                    break;
                }
                nextEventIndex++;
            }
        }

        // Waits one frame before counting, so the first delta is added on the frame after the
        // call.
        yield return 0;

        while (!executionInterrupted)
        {
            timePassed += GameManager.instance.GetGameTimeSecondsDelta();
            executionTime = timePassed;

            // At most one checkpoint fires per frame. If one large delta crosses two thresholds,
            // the second fires on the following frame, or is lost if the timer completes first.
            if (checkpoints != null && nextEventIndex < checkpoints.Count && timePassed > checkpoints[nextEventIndex].first * targetTimeInSeconds)
            {
                checkpoints[nextEventIndex].second();
                nextEventIndex++;
            }

            if (storeTimeInTarget)
            {
                activityExecutionTarget.SetTimePassed(timePassed);
            }

            // On completion timePassed returns to 0, so the write-back after the loop also resets
            // the target's stored time. An interrupted run leaves the partial value in both
            // places.
            if (timePassed >= targetTimeInSeconds)
            {
                timePassed = 0;
                break;
            }

            yield return 0;
        }

        if (storeTimeInTarget)
        {
            activityExecutionTarget.SetTimePassed(timePassed);
        }

        // executionTime holds the last elapsed value, as timePassed is already 0 on completion,
        // so the labour duration passed on is the time worked in this run.
        DebuffManager.instance.TryApplyLaborDebuffs(AIAgent, executionTime - startTime, activityLaborCategory);

        if (AIAgent.progressBar != null & showBar)
        {
            AIAgent.progressBar.End();
        }

        AIAgent.audioPlayer.StopGenerating();
    }
    #endregion

    #region Calculation Protocol
    /// <summary>
    /// With a null zone the view refers to the full index. Otherwise it refers to that zone's
    /// entry, or to a fresh empty collection when the zone has none.
    /// </summary>
    private void SetActivityTargets(Zone zone)
    {
        if (UseChunkedActivities)
        {
            if (zone == null)
            {
                activityChunkTargets = allChunkedTargets;
            }
            else
            {
                // On a miss, TryGetValue writes null into the out field, which is why a new empty
                // dictionary is assigned right after.
                if (!chunkZoneTargetsDict.TryGetValue(zone, out activityChunkTargets))
                {
                    activityChunkTargets = new Dictionary<(int, int), List<IAITargetable>>();
                }
            }
        }
        else
        {
            if (zone == null)
            {
                activityTargets = allTargets;
            }
            else
            {
                if (!zoneTargetsDict.TryGetValue(zone, out activityTargets))
                {
                    activityTargets = new List<IAITargetable>();
                }
            }
        }
    }

    /// <summary>
    /// For blueprint-building and repair goals, only the listed activity types may contribute an
    /// edge. Otherwise the targets are scoped to the goal's zone, the subclass builds the edge, and
    /// it is kept only if the production and consumption capacity checks both pass.
    /// </summary>
    public GOAPPlanner.GOAPEdge CalculateContext(GOAPPlanner.GOAPNode node)
    {
        if ((node.GetGoal() is GBuildBlueprint || node.GetGoal() is GRepairStructure) &&
            this is not BuildBlueprint && this is not ACRepairStructure && this is not ACTakeFromTarget
            && this is not ACCollectContractedResourcesExistingAdHoc && this is not ACStoreInTargetAll && this is not ACStoreAwayUnusedInventory)
        {
            return null;
        }

        SetActivityTargets(node.GetGoal().GetZone());
        // Targets must be scoped before this call, because subclasses read activityTargets or
        // activityChunkTargets during it.
        GOAPPlanner.GOAPEdge potentialEdge = TryCalculateContext(node);

        // Check for free inventory space if production/consumption were generated
        if (potentialEdge != null
            && CheckForProduction(node, potentialEdge)
            && CheckForConsumption(node, potentialEdge))
        {
            return potentialEdge;
        }

        return null;
    }

    /// <summary>
    /// Scopes the targets to the agent's current goal zone, so it requires AIAgent.currentGoal to
    /// be set.
    /// </summary>
    public List<IAITargetable> GetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        SetActivityTargets(AIAgent.currentGoal.GetZone());
        return TryGetValidTargets(targetProduction);
    }

    protected abstract GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node);
    protected abstract List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction);
    /// <summary>
    /// Looks first at the agent's current step, then at the first step of the plan that uses this
    /// activity, and returns a one-element list with that step's target. It returns null when no
    /// step matches or the target is gone. The Equals(null) test also catches a destroyed Unity
    /// object whose overridden equality reports it equal to null.
    /// </summary>
    protected List<IAITargetable> GetValidTargetByPlannedTarget()
    {
        ActivityPlanStep activityWithTarget = null;

        if (AIAgent.CAPlanStep.activity == this)
        {
            activityWithTarget = AIAgent.CAPlanStep;
        }
        else
        {
            foreach (ActivityPlanStep planStep in AIAgent.CAPlan)
            {
                if (planStep.activity == this)
                {
                    activityWithTarget = planStep;
                    break;
                }
            }
        }

        if (activityWithTarget != null)
        {
            IAITargetable target = activityWithTarget.executionTarget;
            if (target != null && !target.Equals(null))
            {
                List<IAITargetable> validTargets = new List<IAITargetable>();
                validTargets.Add(target);
                return validTargets;
            }
        }

        return null;
    }

    protected abstract IEnumerator ExecuteActivitySteps();
    #endregion

    #region Resource  Check
    /// <summary>
    /// True means every taxed resource may be used, with taxedCollection left null. False fills
    /// taxedCollection with a season collection: the total minus deductible resources for zone
    /// goals, the sellable-deducted collection for store occupation, and the total otherwise. The
    /// checks run in order, so ruling or non-settlement organisations and the listed goal types
    /// return before any collection is read.
    /// </summary>
    public static bool AllowedToUseAllTaxedResources(AIGoal goal, AIAgent AIAgent, out Dictionary<ResourceName, int> taxedCollection)
    {
        var org = (AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization();
        taxedCollection = null;
        if (org.IsRulingOrganization())
        {
            return true;
        }

        if (org.GetOrganizationOwner() != OrganizationOwner.Settlement)
        {
            return true;
        }

        if (goal is GPayTaxes || goal is GPayClergyTaxes || goal is GPayServiceFees || goal is GStockOnFirewood || goal is GDeliverDeliveryContracts || goal is GRelocatePrioritizedResources)
        {
            return true;
        }

        if (goal.IsZoneGoal())
        {
            taxedCollection = org.GetCurrentSeasonTotalTaxedCollection();
            var deductibleResourceList = org.GetResourcesThatAreDeductible();
            foreach (var resn in deductibleResourceList)
            {
                if (taxedCollection.ContainsKey(resn))
                {
                    taxedCollection.Remove(resn);
                }
            }
            return false;
        }

        if (goal is GRemoveHungerDesperate || goal is GPrepareMeals || (goal is GPurchaseResources purchaseResourcesGoal && purchaseResourcesGoal.resourceType == ResourceType.Food))
        {
            // Food goals pass only when the Eat need's value is above the definition's cooking
            // threshold percentage. Otherwise evaluation continues to the remaining checks.
            if (AIAgent.needs[Needs.AgentNeedName.Eat].GetValue() > (AIAgent.needs[Needs.AgentNeedName.Eat].GetNeedDefinition() as Needs.EatNeedNPCDefinition).useTaxedResourcesForCookingThreshold.percentage)
            {
                // Not strictly necessary, but likely improves success probability, and slims down plan search
                return true;
            }
        }

        if (goal is GFeedNPCInNeed)
        {
            return true;
        }
        if (goal is GBuildBlueprintNormal)
        {
            return true;
        }
        if (AIAgent.GetAIStateValue("NPC_malicious") == true)
        {
            return true;
        }

        if (goal is GOccupyStore)
        {
            taxedCollection = org.GetCurrentSeasonTaxedCollectionDeductedAllowedSellable();
        }
        else
        {
            taxedCollection = org.GetCurrentSeasonTotalTaxedCollection();
        }

        return false;
    }

    /// <summary>
    /// Estimates the mass the chosen target must store. Each held resource counts max(min(wanted,
    /// held), blocked) × weight when it has a flow or blocked amount, and each flow adds its unmet
    /// goal × weight. For example, 10 wood held at weight 2, with goal 6 and 8 blocked, counts
    /// max(6, 8) × 2 = 16. It then walks up the parent edges, adding their production into this
    /// target and subtracting their consumption from it.
    /// </summary>
    private bool CheckForProduction(GOAPPlanner.GOAPNode node, GOAPPlanner.GOAPEdge newEdge)
    {
        Dictionary<ResourceName, GOAPPlanner.ResourceFlowItem> resourceFlow = node.GetResourceFlow();
        IAIResourceFlowTarget consideredTarget = null;
        if (ProductionResourceFlowTargetType == ResourceFlowTargetType.Agent)
        {
            consideredTarget = AIAgent;
        }
        else if (ProductionResourceFlowTargetType == ResourceFlowTargetType.Other)
        {
            consideredTarget = node.GetResourceFlowTarget();
        }
        else if (ProductionResourceFlowTargetType == ResourceFlowTargetType.MultipleOthers)
        {
            // MultipleOthers cannot be measured against one inventory, so the check passes.
            return true;
        }

        IInventoryView inventory = consideredTarget.GetInventory();
        int consideredTargetMassToStore = 0;
        int massOfOverfullResources = 0;
        foreach (KeyValuePair<ResourceName, Resource> resourceEntry in inventory.GetExistingResourceContent())
        {
            int currentOnTarget = resourceEntry.Value.GetAmount();
            int currentBlockedOnTarget = resourceEntry.Value.GetBlockedAmount();
            if (currentOnTarget > 0)
            {
                if (resourceFlow.TryGetValue(resourceEntry.Key, out GOAPPlanner.ResourceFlowItem flow) || currentBlockedOnTarget > 0)
                {
                    int currentlyWanted = flow != null ? flow.goalProduction : 0;
                    consideredTargetMassToStore += Mathf.Max(Mathf.Min(currentlyWanted, currentOnTarget), currentBlockedOnTarget) * EconomyManager.instance.GetResourceWeight(resourceEntry.Key);
                }
            }
        }
        foreach (var resourceFlowEntry in resourceFlow)
        {
            consideredTargetMassToStore += Mathf.Max(resourceFlowEntry.Value.goalProduction - resourceFlowEntry.Value.currentValue, 0) * EconomyManager.instance.GetResourceWeight(resourceFlowEntry.Key);
        }
        if (consideredTargetMassToStore > inventory.GetCapacity() || massOfOverfullResources > 1)
        {
            return false;
        }
        // The new edge's production, limited to what the flows still need. The upward walk stops
        // early once parent consumption has used all of it.
        Dictionary<ResourceName, ResourceCostTuple> remainingProduction = new Dictionary<ResourceName, ResourceCostTuple>();
        foreach (ResourceCostTuple producedResource in newEdge.production)
        {
            if (resourceFlow.TryGetValue(producedResource.first, out GOAPPlanner.ResourceFlowItem targetValue))
            {
                int outstandingRequiredProduction = Mathf.Max(targetValue.goalProduction - targetValue.currentValue, 0);
                if (outstandingRequiredProduction > 0)
                {
                    remainingProduction.Add(producedResource.first, new ResourceCostTuple(producedResource.first, Mathf.Min(producedResource.second, outstandingRequiredProduction)));
                }
            }
        }
        GOAPPlanner.GOAPEdge recursionEdge = node.parentEdge;
        while (recursionEdge != null && remainingProduction.Count > 0)
        {
            // Only edges whose parent node flows into this same target affect its stored mass. The
            // capacity test is repeated after each edge.
            if (consideredTarget == recursionEdge.parentNode.GetResourceFlowTarget())
            {
                foreach (ResourceCostTuple production in recursionEdge.production)
                {
                    consideredTargetMassToStore += production.second * EconomyManager.instance.GetResourceWeight(production.first);
                }
            }
            if (consideredTarget == recursionEdge.consumptionTarget)
            {
                foreach (ResourceCostTuple consumption in recursionEdge.consumption)
                {
                    consideredTargetMassToStore -= consumption.second * EconomyManager.instance.GetResourceWeight(consumption.first);
                    if (remainingProduction.TryGetValue(consumption.first, out ResourceCostTuple remainingProductionOfResource))
                    {
                        remainingProductionOfResource.second -= consumption.second;
                        if (remainingProductionOfResource.second <= 0)
                        {
                            remainingProduction.Remove(consumption.first);
                        }
                    }
                }
            }
            if (consideredTargetMassToStore > inventory.GetCapacity())
            {
                return false;
            }
            recursionEdge = recursionEdge.parentNode.parentEdge;
        }
        return true;
    }

    /// <summary>
    /// Measures the inventory of productionTarget, chosen by ConsumptionResourceFlowTargetType: its
    /// equipment weight, the held and outstanding flow mass counted as in CheckForProduction, and
    /// the new edge's consumption mass. When both chosen targets coincide, the new edge's
    /// production that meets outstanding flow is subtracted first. The edge passes if the total
    /// fits the capacity.
    /// </summary>
    private bool CheckForConsumption(GOAPPlanner.GOAPNode node, GOAPPlanner.GOAPEdge newEdge)
    {
        IAIResourceFlowTarget productionTarget, consumptionTarget;
        if (ProductionResourceFlowTargetType == ResourceFlowTargetType.Agent)
        {
            consumptionTarget = AIAgent;
        }
        else
        {
            consumptionTarget = node.GetResourceFlowTarget();
        }

        if (ConsumptionResourceFlowTargetType == ResourceFlowTargetType.Agent)
        {
            productionTarget = AIAgent;
        }
        else
        {
            productionTarget = newEdge.consumptionTarget;
        }

        if (!node.GetAllResourceFlows().TryGetValue(productionTarget, out var productionFlow))
        {
            productionFlow = new Dictionary<ResourceName, GOAPPlanner.ResourceFlowItem>();
        }


        IInventoryView inventory = productionTarget.GetInventory();
        // A target without an inventory passes only when the edge consumes nothing and no flow is
        // planned into it.
        if (inventory == null)
        {
            return newEdge.consumption.Count == 0 && productionFlow.Count == 0;
        }
        int massInvolved = inventory.GetEquipmentWeight();// Inventory containers increase available capacity
        int massOfOverfullResources = 0;
        foreach (KeyValuePair<ResourceName, Resource> resourceEntry in inventory.GetExistingResourceContent())
        {
            int currentOnTarget = resourceEntry.Value.GetAmount();
            int currentBlockedOnTarget = resourceEntry.Value.GetBlockedAmount();
            if (currentOnTarget > 0)
            {
                if (productionFlow.TryGetValue(resourceEntry.Key, out var flow) || currentBlockedOnTarget > 0)
                {
                    int currentlyWanted = flow != null ? flow.goalProduction : 0;
                    massInvolved += Mathf.Max(Mathf.Min(currentlyWanted, currentOnTarget), currentBlockedOnTarget) * EconomyManager.instance.GetResourceWeight(resourceEntry.Key);
                }
            }
        }
        foreach (var resourceFlowEntry in productionFlow)
        {
            massInvolved += Mathf.Max(resourceFlowEntry.Value.goalProduction - resourceFlowEntry.Value.currentValue, 0) * EconomyManager.instance.GetResourceWeight(resourceFlowEntry.Key);
        }

        if (productionTarget == consumptionTarget)
        {
            foreach (ResourceCostTuple production in newEdge.production)
            {
                if (productionFlow.TryGetValue(production.first, out var resFlow))
                {
                    // Production is subtracted only up to each flow's unmet amount. Producing 5
                    // when 3 are still needed removes 3 × weight.
                    massInvolved -= Mathf.Min(production.second, Mathf.Max(resFlow.goalProduction - resFlow.currentValue, 0)) * EconomyManager.instance.GetResourceWeight(production.first);
                }
            }
        }
        foreach (ResourceCostTuple consumption in newEdge.consumption)
        {
            massInvolved += consumption.second * EconomyManager.instance.GetResourceWeight(consumption.first);
        }
        return massInvolved <= inventory.GetCapacity() && (massOfOverfullResources == 1 || massOfOverfullResources == 0);
    }
    #endregion

    #region Storing

    /// <summary>
    /// Keeps targets whose zone accepts every stored resource and whose inventory can hold this
    /// activity's execution cost. Planned incoming amounts in storedResources count toward the free
    /// space. It returns an empty list when the subclass gives null.
    /// </summary>
    public List<IAITargetable> GetValidTargetsForStoring(Dictionary<ResourceName, int> storedResources)
    {
        List<IAITargetable> validTargets = GetValidTargets(storedResources);
        List<IAITargetable> validTargetsForCurrentResources = new List<IAITargetable>();
        if (validTargets != null)
        {
            foreach (var targetable in validTargets)
            {
                if (SatisfiesZoneStorage(targetable, storedResources) && SatisfiesConsumption(targetable.GetInventory(), storedResources, GetExecutionCost(targetable)))
                {
                    validTargetsForCurrentResources.Add(targetable);
                }
            }
        }
        return validTargetsForCurrentResources;
    }

    /// <summary>
    /// A structure in a zone that restricts production storing accepts only prioritised resources.
    /// Targets that are not structures, or have no zone, always pass.
    /// </summary>
    protected static bool SatisfiesZoneStorage(IAITargetable target, ResourceName resource)
    {
        Structure structure = target as Structure;
        if (structure != null && structure.GetOwningZone() != null)
        {
            var targetZone = structure.GetOwningZone();
            return !targetZone.restrictProductionStoring || targetZone.storagePrioritizedResources[resource];
        }
        return true;
    }

    /// <summary>
    /// Fails as soon as any stored resource is not prioritised by a restricting zone.
    /// </summary>
    protected static bool SatisfiesZoneStorage(IAITargetable target, Dictionary<ResourceName, int> storedResources)
    {
        Structure structure = target as Structure;
        if (structure != null && structure.GetOwningZone() != null)
        {
            var targetZone = structure.GetOwningZone();
            if (!targetZone.restrictProductionStoring)
            {
                return true;
            }

            foreach (var store in storedResources)
            {
                if (!targetZone.storagePrioritizedResources[store.Key])
                {
                    return false;
                }
            }
            return true;
        }
        return true;
    }

    /// <summary>
    /// A null cost always passes, and a missing inventory always fails. For example, consuming 5
    /// stone with 2 free and 3 planned into the structure gives 5 &gt; 5, which is false, so it
    /// passes. A resource absent from targetProduction counts 0 planned.
    /// </summary>
    protected bool SatisfiesConsumption(IInventoryView inventory, Dictionary<ResourceName, int> targetProduction, List<ResourceCostTuple> consumption)
    {
        if (consumption == null)
        {
            return true;
        }
        if (inventory == null || inventory.Equals(null))
        {
            return false;
        }
        foreach (ResourceCostTuple toConsume in consumption)
        {
            int plannedIntoStructure = 0;
            targetProduction.TryGetValue(toConsume.first, out plannedIntoStructure);
            if (toConsume.second > inventory.GetFreeResourceAmount(toConsume.first) + plannedIntoStructure)
            {
                return false;
            }
        }

        return true;
    }
    #endregion

    #region Pathfinding
    public virtual void OnNoAccessPointPathFound(IAITargetable target)
    {
        // relevant for reservation test on target
    }

    /// <summary>
    /// The base version returns true. Subclasses override it to return false when a missing
    /// access-point path should be ignored.
    /// </summary>
    public virtual bool CareForNoAccessPointFound(IAITargetable target)
    {
        return true;
    }

    #endregion
    #region Storage

    /// <summary>
    /// Does nothing unless the current execution target is a Structure whose
    /// StandardStorageBehavior reports an open state.
    /// </summary>
    protected void TryCloseStorage()
    {
        Structure structureTarget = activityExecutionTarget as Structure;
        StructureBehavior.StandardStorageBehavior structureStorage = null;
        if (structureTarget != null)
        {
            structureStorage = structureTarget.GetStructureBehavior() as StructureBehavior.StandardStorageBehavior;
            if (structureStorage != null && structureStorage.HasOpenState())
            {
                structureStorage.Open();
            }
        }
    }

    /// <summary>
    /// Uses the same guards as the method above: a Structure target with a StandardStorageBehavior
    /// that has an open state.
    /// </summary>
    protected void TryOpenStorage()
    {
        Structure structureTarget = activityExecutionTarget as Structure;
        StructureBehavior.StandardStorageBehavior structureStorage = null;
        if (structureTarget != null)
        {
            structureStorage = structureTarget.GetStructureBehavior() as StructureBehavior.StandardStorageBehavior;
            if (structureStorage != null && structureStorage.HasOpenState())
            {
                structureStorage.Close();
            }
        }
    }
    #endregion
}
