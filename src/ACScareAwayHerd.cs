/*
 * Lets an NPC drive off wild herds whose animals appear on the world's carnivore or herbivore
 * leash-marked lists. TryCalculateContext picks the first qualifying herd and passes it on the
 * edge. TryGetValidTargets turns the plan step's herd into cells around its animals, with the herd
 * cell placed first or last. ExecuteActivitySteps waits out the scare time, re-reads the herd from
 * the current plan step and either scares it away or, for carnivores, may provoke a fight.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//AI script for scaring away animals from the herders
public class ACScareAwayHerd : AIActivity
{
    public override bool ActivityIsNotDifficultyScalable => true;

    public ACScareAwayHerd(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments, "", Debuffs.ActivityLaborCategory.None)
    {
        weight = 4;
        requiresProfession = false;
        baseExecutionTime = 900f; //15 hours
        AddStateEffect("Agent_scareWildAnimal", true);
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    /// <summary>
    /// A qualifying animal has no organization, stands in a zone and belongs to a herd that
    /// CanScareAway. The first match in list order wins, not the nearest. Military NPCs take
    /// carnivores in any owned zone and never consider herbivores.
    /// </summary>
    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC activeNPC = AIAgent.AIAgentType as ActiveNPC;
        ActiveOrganization consumedOrganization = activeNPC.GetActiveOrganization();

        if (activeNPC.worldNPC.IsMilitaryOfDemesne())
        {
            foreach (ActiveAnimal animal in WorldManager.instance.carnivoreLeashMarkedAnimals)
            {
                Vector3Int animalPosInGrid = animal.GetPosInGrid();
                Zone animalZone = WorldManager.instance.mapData[animalPosInGrid.x, animalPosInGrid.y].zone;

                Herd animalHerd = animal.GetHerd();

                if (animal.GetActiveOrganization() == null && animalZone != null && animalZone.GetZoneOwner() != null && animalHerd != null && animalHerd.CanScareAway())
                {
                    //identified valid target Animal
                    return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight, null, null, null, animalHerd);
                }
            }

            return null;
        }
        else
        {

            // Civilians face carnivores only when the demesne has no military personnel, and then
            // only inside their own organization's zone. Herbivores in that zone are checked in
            // every case.
            if (!MilitaryManager.instance.DemesneHasAnyMilitaryPersonel())
            {
                foreach (ActiveAnimal animal in WorldManager.instance.carnivoreLeashMarkedAnimals)
                {
                    Vector3Int animalPosInGrid = animal.GetPosInGrid();
                    Zone animalZone = WorldManager.instance.mapData[animalPosInGrid.x, animalPosInGrid.y].zone;

                    Herd animalHerd = animal.GetHerd();

                    if (animal.GetActiveOrganization() == null && animalZone != null && animalZone.GetZoneOwner() == consumedOrganization && animalHerd != null && animalHerd.CanScareAway())
                    {
                        //identified valid target Animal
                        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight, null, null, null, animalHerd);
                    }
                }
            }

            foreach (ActiveAnimal animal in WorldManager.instance.herbivoreLeashMarkedAnimals)
            {
                Vector3Int animalPosInGrid = animal.GetPosInGrid();
                Zone animalZone = WorldManager.instance.mapData[animalPosInGrid.x, animalPosInGrid.y].zone;

                Herd animalHerd = animal.GetHerd();
                if (animal.GetActiveOrganization() == null && animalZone != null && animalZone.GetZoneOwner() == consumedOrganization && animalHerd != null && animalHerd.CanScareAway())
                {
                    //identified valid target Animal
                    return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight, null, null, null, animalHerd);
                }
            }
        }

        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        ActivityPlanStep currentPlanActivity = null;
        if (AIAgent.CAPlanStep.activity == this)
        {
            currentPlanActivity = AIAgent.CAPlanStep;
        }
        else
        {
            foreach (ActivityPlanStep activityStep in AIAgent.CAPlan)
            {
                if (activityStep.activity == this)
                {
                    currentPlanActivity = activityStep;
                    break;
                }
            }
        }

        if (currentPlanActivity != null)
        {
            // Squared distance under 100 means an animal lies within 10 cells of the recorded herd
            // position.
            int distanceThreshold = 100;

            Herd actualTarget = currentPlanActivity.herdTarget;
            if (actualTarget != null && !actualTarget.Equals(null) && actualTarget.CanScareAway())
            {
                List<IAITargetable> herdTargetables = new List<IAITargetable>();
                Vector3Int herdPos = actualTarget.herdPosition;
                bool addLocationTargetableAsFirstElement = false;
                List<IAITargetable> allTargetables = new List<IAITargetable>(actualTarget.GetActiveAnimals().Count * 4);
                foreach (ActiveAnimal currentAnimal in actualTarget.GetActiveAnimals())
                {
                    Vector3Int currentPos = currentAnimal.GetPosInGrid();
                    List<IAITargetable> currentLocationTargetables = WorldManager.instance.GetLocationTargetablesAsEmpltyPlus(currentPos);
                    allTargetables.AddRange(currentLocationTargetables);

                    if ((currentPos - herdPos).sqrMagnitude < distanceThreshold)
                    {
                        addLocationTargetableAsFirstElement = true;
                    }
                }

                Utils.RandomizeList(allTargetables);

                // When any animal is still near the herd position, the herd cell leads the list
                // ahead of the shuffled cells; otherwise it is appended last, after them.
                if (addLocationTargetableAsFirstElement)
                {
                    herdTargetables.Add(WorldManager.instance.mapData[herdPos.x, herdPos.y].locationTargetable);
                    herdTargetables.AddRange(allTargetables);
                }
                else
                {
                    herdTargetables.AddRange(allTargetables);
                    herdTargetables.Add(WorldManager.instance.mapData[herdPos.x, herdPos.y].locationTargetable);
                }

                if (herdTargetables.Count != 0)
                {
                    return herdTargetables;
                }
            }
        }

        return null;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        Herd herd = AIAgent.CAPlanStep.herdTarget;
        // The herd is confirmed before the wait so that no time is spent on a herd that is already
        // gone or can no longer be scared.
        if (herd == null || herd.Equals(null) || !herd.CanScareAway())
        {
            executedSuccessfuly = false;
            yield break;
        }

        float targetTime = CalculateTargetTime(baseExecutionTime);

        yield return ExecuteForTime(targetTime, false);

        //retrieve herd target for reconfirmation
        herd = AIAgent.CAPlanStep.herdTarget;
        // This is checked again after the wait, because the plan step's herd may have changed or
        // stopped being scarable meanwhile.
        if (herd == null || herd.Equals(null) || !herd.CanScareAway())
        {
            executedSuccessfuly = false;
            yield break;
        }

        if (executionInterrupted == false)
        {
            executedSuccessfuly = true;
            // In Standard mode a carnivore herd may turn on the NPC. A successful
            // leashingCarnivoreChance roll fails the step and sets the herd animal sorted first by
            // distance from the agent to fight this agent, and the herd is not scared away.
            if (GameManager.instance.gameMode == GameMode.Standard && AnimalManager.instance.GetAnimalAsset(herd.animalName).carnivore && MathUtils.RollChance(AnimalManager.instance.animalData.leashingCarnivoreChance))
            {
                executedSuccessfuly = false;
                //set closest animal as fighting target
                List<ActiveAnimal> animalsInHerd = herd.GetActiveAnimals();
                // With no animals left in the herd, the fight is skipped but the step still fails.
                if (animalsInHerd.Count > 0)
                {
                    List<IAITargetable> animals = SortTargetsByDistance(new List<IAITargetable>(animalsInHerd), AIAgent.GetPosInGrid());


                    ActiveAnimal actualAnimal = animals[0] as ActiveAnimal;
                    actualAnimal.AIAgent.SetFightingTarget(AIAgent, true);
                }

            }
            else
            {
                // Reached for herbivores, outside Standard mode, or when the roll misses, and only
                // after an uninterrupted wait.
                herd.ScareAway();
            }

        }
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }
}
