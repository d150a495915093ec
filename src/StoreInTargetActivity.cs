/*
 * Holds the behaviour shared by activities that carry resources from the agent into a target such
 * as a store, a storage structure or a blueprint. Planning hands target choice to the next plan
 * activity that consumes from this step's produce target. Execution checks store ownership, waits
 * for a blueprint to become buildable, opens storage when needed, spends the timed transaction,
 * hands over the reserved resources and closes the storage again. Penalising a step also penalises
 * later steps that draw those resources from the same target, and the blueprint wait time is saved
 * and loaded so it carries on after a reload.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class StoreInTargetActivity : AIActivity
{
    public override bool ActivityIsNotDifficultyScalable => true;

    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;

    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Other;

    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    public override PathfindingPattern PathfindingPattern => PathfindingPattern.PassAllDoorsNPC;

    public override bool ActivityIsPenalisable => true;

    float waitTimePassed = 0.0f;

    protected StoreInTargetActivity(AIAgent aiAgent, 
        ActivitySFXData sfxData,
        List<EquipmentName> bonusEquipment, 
        string nameSuffix) : base(aiAgent, sfxData, bonusEquipment, nameSuffix, Debuffs.ActivityLaborCategory.None)
    {
        // Every storing activity takes the game-wide resource transaction time as its base
        // duration and needs no profession.
        this.baseExecutionTime = GameManager.instance.gameSettings.resourceTransactionBaseTime;
        requiresProfession = false;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.StoringThings);
    }

    protected override void OnPenalize(ActivityPlanStep activityPlanStep)
    {
        int numberOfStepsToSkip = 0;

        // For a step other than the current one, the search below starts after that step's
        // position in the plan; if the step appears more than once, the last match wins.
        if (activityPlanStep != AIAgent.CAPlanStep)
        {
            for (int i = 0; i < AIAgent.CAPlan.Count; ++i)
            {
                if (AIAgent.CAPlan[i] == activityPlanStep)
                {
                    numberOfStepsToSkip = i + 1;
                }
            }
        }

        string targetId = activityPlanStep.produceTargetID;
        // A snapshot of what this step stores; a later step is penalised if it consumes any of
        // these resources from the same target.
        Dictionary<ResourceName, int> productionMade = new Dictionary<ResourceName, int>(activityPlanStep.production);

        for (int i = numberOfStepsToSkip; i < AIAgent.CAPlan.Count; ++i)
        {
            ActivityPlanStep otherStep = AIAgent.CAPlan[i];
            // Example: storing wood in target A penalises a later step consuming wood from A, but
            // not one consuming only stone from A or wood from B.
            if (otherStep.consumeTargetID.Equals(targetId))
            {
                bool shouldBePenalized = false;
                foreach (var kvp in productionMade)
                {
                    if (otherStep.consumption.ContainsKey(kvp.Key))
                    {
                        shouldBePenalized = true;
                        break;
                    }
                }

                if (shouldBePenalized)
                {
                    otherStep.activity.Penalise(otherStep);
                }
            }
        }
    }

    protected override string OnSerialize()
    {
        // The wait time is written through BuildBlueprintSaveData, and OnLoadSaveData reads it
        // back with the same type.
        return JsonUtility.ToJson(new BuildBlueprintSaveData()
        {
            waitTimePassed = this.waitTimePassed
        });
    }

    protected override void OnLoadSaveData(string jsonData)
    {
        var blueprintSaveData = JsonUtility.FromJson<BuildBlueprintSaveData>(jsonData);
        this.waitTimePassed = blueprintSaveData.waitTimePassed;
    }

    protected override void OnBindSaveData(string jsonData)
    {
    }

    protected override void OnAfterLoadingFinished()
    {
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        // Rejects anything offered directly; targets come from TryGetValidTargets by way of the
        // next activity.
        return false;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        // A copy is passed on, so the calls below can't change the caller's targetProduction.
        Dictionary<ResourceName, int> production = new Dictionary<ResourceName, int>(targetProduction);
        AIActivity nextActivity = AIAgent.FindNextActivityWithConsumptionTarget(AIAgent.CAPlanStep.produceTargetID, production);

        if (nextActivity == null)
        {
            // With no later activity consuming from the produce target there is nowhere to store;
            // the log lists the goal and the requested amounts.
            string log = "Failed to find next activity: " + AIAgent.currentGoal.GetGoalName();
            foreach (KeyValuePair<ResourceName, int> kvp in targetProduction)
            {
                log += "\n" + kvp.Key.ToString() + " " + kvp.Value.ToString();
            }

            Logger.LogAllError(log);
            return null;
        }
        else if (nextActivity is StoreInTargetActivity)
        {
            // A next step that is itself a storing activity is refused too, which leaves this step
            // without targets.
            Logger.LogAllError("Bad next target in StoreInTargetActivity");
            return null;
        }

        return nextActivity.GetValidTargetsForStoring(production);
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        ActiveNPC npc = (ActiveNPC)AIAgent.AIAgentType;
        ActiveOrganization family = npc.GetActiveOrganization();
        StructureBehavior.StoreBehavior store = null;

        Structure structure = activityExecutionTarget as Structure;
        if (structure != null)
        {
            store = structure.GetStructureBehavior() as StructureBehavior.StoreBehavior;

            // A store owned by another organization is refused; unowned stores and stores owned by
            // the agent's own organization are accepted.
            if (store != null && store.GetOwningOrganization() != null && store.GetOwningOrganization() != family)
            {
                executedSuccessfuly = false;
                yield break;
            }
        }

        Blueprint blueprint = activityExecutionTarget as Blueprint;
        if (blueprint != null)
        {
            float preWaitTime = GameManager.instance.gameSettings.blueprintBadLocationWaittime;

            // Waits frame by frame, counting game time, until the blueprint is in progress or the
            // agent can build it; on interruption or once blueprintBadLocationWaittime is passed,
            // the step fails and the counter resets.
            while (!blueprint.IsInProgress() && !blueprint.CanBeBuiltByAgent(AIAgent))
            {
                yield return 0;

                // Kept in a field and serialized, so a save made mid-wait resumes with the time
                // already spent.
                waitTimePassed += GameManager.instance.GetGameTimeSecondsDelta();
                if (executionInterrupted || waitTimePassed > preWaitTime)
                {
                    waitTimePassed = 0.0f;
                    executedSuccessfuly = false;
                    yield break;
                }
            }

            blueprint.StartProgress();
            // Resets the counter once the wait ends, so the next execution starts from zero.
            waitTimePassed = 0.0f;
        }

        StructureBehavior.StandardStorageBehavior stBehavior = null;
        if (structure != null)
        {
            stBehavior = structure.GetStructureBehavior() as StructureBehavior.StandardStorageBehavior;
            // Storages with an open state stay open for the transfer and are closed at the end.
            if (stBehavior != null && stBehavior.HasOpenState())
            {
                stBehavior.Open();
            }
        }

        float waitTime = CalculateTargetTime(baseExecutionTime);
        yield return ExecuteForTime(waitTime);

        if (!IsExecutionInterrupted())
        {
            Dictionary<ResourceName, int> pickedProduction = AIAgent.GetReservedResources();
            
            // Hands over the reserved resources; the store is notified and the drop sound played
            // only when this succeeds.
            executedSuccessfuly = AIAgent.ProcessTransaction(pickedProduction);
            if (executedSuccessfuly && store != null)
            {
                store.OnResourcesAdded(pickedProduction, family);
            }
            
            if (executedSuccessfuly && blueprint != null)
            {
                AIAgent.audioPlayer.PlaySFX(new SFXData(SFXName.Drop_Material));
            }
        }

        // This close runs whether or not the transaction ran, including after an interrupted wait,
        // but not after the early exits above, which come before opening.
        if (stBehavior != null && stBehavior.HasOpenState())
        {
            stBehavior.Close();
        }
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        List<ResourceCostTuple> tuples = new List<ResourceCostTuple>();
        // The cost is the current plan step's production, that is, the amounts being stored.
        foreach(KeyValuePair<ResourceName, int> kvp in AIAgent.CAPlanStep.production)
        {
            tuples.Add(new ResourceCostTuple(kvp.Key, kvp.Value));
        }
        return tuples;
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }
}
