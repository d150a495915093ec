/*
 * Lets an animal plan and start a hunt. The planner edge is offered only when HasTargetToHunt
 * finds any prey inside the search radius. When targets are requested, GetBestTargetToHunt picks
 * the nearest suitable prey and stores it as the agent's fighting target, and the activity itself
 * finishes at once. Both searches share the same health floor, hunger test, radius and block of
 * low-resolution grid cells around the agent. An Eat need of 1 or more also lets the animal take
 * carnivores outside its own herd.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACAnimalHunt : AIActivity
{
    public ACAnimalHunt(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments)
    {
        AddStateEffect("Agent_isHungry", value: false, isDecoy: true);
		AddStateEffect("Agent_isHungryPatient", value: false, isDecoy: true);
        // This weight is passed to the planner edge that TryCalculateContext builds.
        weight = 20;
        requiresProfession = false;
        baseExecutionTime = 2000f;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Hunting);
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        // Always false, because the prey is not a validated targetable: it comes from
        // GetBestTargetToHunt and is attached as a fighting target instead.
        return false;
    }

    private bool IsDamagedByHunger()
    {
        // Desperation test used by both searches: an Eat need value of 1 or more lifts the health
        // floor and allows carnivores as prey.
        return AIAgent.needs[Needs.AgentNeedName.Eat].GetValue() >= 1f;
    }

    /// <summary>
    /// Quick yes/no version of GetBestTargetToHunt used during planning. It returns on the first
    /// candidate inside the radius, not the nearest one, and applies neither the wildness test nor
    /// the random NPC roll of that method.
    /// </summary>
    private bool HasTargetToHunt()
    {
        bool desperate = IsDamagedByHunger();
        // A non-desperate animal at or below the configured health percentage never hunts; a
        // desperate one hunts at any health.
        if (!desperate && AIAgent.GetCurrentHealthPercentage() <= AnimalManager.instance.animalData.minimumHealthForHuntingIfNotDesperate)
        {
            return false;
        }

        Vector3 agentPos = AIAgent.transform.position;

        LowResGridWithTargets<ActiveAnimal> herbivoreTargets = WorldManager.instance.herbivoreGrid;
        LowResGridWithTargets<ActiveAnimal> carnivoreTargets = WorldManager.instance.carnivoreGrid;
        LowResGridWithTargets<ActiveNPC> npcTargets = WorldManager.instance.allNPCGrid;
        int scaleFactor = AnimalManager.instance.animalData.animalLowResGridScaleFactor;
        int distance = AnimalManager.instance.animalData.carnivoreFoodSearchDistance;
        // Distances are compared squared, and the test is a strict less-than, so prey exactly on
        // the radius is outside.
        int sqrDistance = distance * distance;

        // The cell bounds come from the herbivore grid's dimensions and are reused to index the
        // carnivore and NPC grids.
        int gridXCount = herbivoreTargets.grid.GetLength(0);
        int gridYCount = herbivoreTargets.grid.GetLength(1);
        // Turns the world-space square around the agent into grid cells, clamping to the grid
        // before truncating. Example: x 100, distance 30 and scale factor 10 give cells 7 to 13.
        int x1 = (int)Mathf.Clamp((agentPos.x - distance) / scaleFactor, 0, gridXCount - 1);
        int x2 = (int)Mathf.Clamp((agentPos.x + distance) / scaleFactor, 0, gridXCount - 1);
        int y1 = (int)Mathf.Clamp((agentPos.y - distance) / scaleFactor, 0, gridYCount - 1);
        int y2 = (int)Mathf.Clamp((agentPos.y + distance) / scaleFactor, 0, gridYCount - 1);
        bool checkNPCs = GameManager.instance.IsGameModuleActive(GameModuleName.AggressiveAnimals);
        // The herd is fetched only when desperate, because it is used only to skip herd mates in
        // the carnivore check.
        Herd herd = desperate ? (this.AIAgent.AIAgentType as ActiveAnimal).GetHerd() : null;

        for (int x = x1; x <= x2; ++x)
        {
            for (int y = y1; y <= y2; ++y)
            {
                Vector3Int key = new Vector3Int(x, y, 0);

                List<ActiveAnimal> herbivores = herbivoreTargets.GetTargets(key);
                foreach (ActiveAnimal herbivore in herbivores)
                {
                    if ((herbivore.AIAgent.transform.position - agentPos).sqrMagnitude < sqrDistance)
                    {
                        return true;
                    }
                }

                if (desperate)
                {
                    List<ActiveAnimal> carnivores = carnivoreTargets.GetTargets(key);
                    foreach (ActiveAnimal carnivore in carnivores)
                    {
                        if (carnivore.GetHerd() != herd && (carnivore.AIAgent.transform.position - agentPos).sqrMagnitude < sqrDistance)
                        {
                            return true;
                        }
                    }
                }

                if (checkNPCs)
                {
                    List<ActiveNPC> npcs = npcTargets.GetTargets(key);
                    foreach (ActiveNPC npc in npcs)
                    {
                        if ((npc.AIAgent.transform.position - agentPos).sqrMagnitude < sqrDistance)
                        {
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        // The edge carries no execution target; the prey is chosen later, in TryGetValidTargets.
        if (HasTargetToHunt())
        {
            return new GOAPPlanner.GOAPEdge(this, this.AIAgent, null, null, stateEffects, statePreconditions, node, weight, null, null);
        }
        return null;
    }

    /// <summary>
    /// Runs up to three passes and returns after the first one that finds a target. The passes are
    /// NPCs (only with AggressiveAnimals active and a passing RollChance(0.25f)), then wild
    /// herbivores, then, if desperate, carnivores outside the herd. Within a pass, sqrDistance
    /// shrinks to each accepted candidate's distance, so the nearest candidate wins.
    /// </summary>
    private AIAgent GetBestTargetToHunt()
    {
        bool desperate = IsDamagedByHunger();
        if (!desperate && AIAgent.GetCurrentHealthPercentage() <= AnimalManager.instance.animalData.minimumHealthForHuntingIfNotDesperate)
        {
            return null;
        }

        Vector3 agentPos = AIAgent.transform.position;

        LowResGridWithTargets<ActiveAnimal> herbivoreTargets = WorldManager.instance.herbivoreGrid;
        LowResGridWithTargets<ActiveAnimal> carnivoreTargets = WorldManager.instance.carnivoreGrid;
        LowResGridWithTargets<ActiveNPC> npcTargets = WorldManager.instance.allNPCGrid;
        int scaleFactor = AnimalManager.instance.animalData.animalLowResGridScaleFactor;
        float distance = AnimalManager.instance.animalData.carnivoreFoodSearchDistance;
        float sqrDistance = distance * distance;

        int gridXCount = herbivoreTargets.grid.GetLength(0);
        int gridYCount = herbivoreTargets.grid.GetLength(1);
        int x1 = (int)Mathf.Clamp((agentPos.x - distance) / scaleFactor, 0, gridXCount - 1);
        int x2 = (int)Mathf.Clamp((agentPos.x + distance) / scaleFactor, 0, gridXCount - 1);
        int y1 = (int)Mathf.Clamp((agentPos.y - distance) / scaleFactor, 0, gridYCount - 1);
        int y2 = (int)Mathf.Clamp((agentPos.y + distance) / scaleFactor, 0, gridYCount - 1);

        AIAgent bestTarget = null;

        if (GameManager.instance.IsGameModuleActive(GameModuleName.AggressiveAnimals) && MathUtils.RollChance(0.25f))
        {
            for (int x = x1; x <= x2; ++x)
            {
                for (int y = y1; y <= y2; ++y)
                {
                    Vector3Int key = new Vector3Int(x, y, 0);

                    List<ActiveNPC> npcs = npcTargets.GetTargets(key);
                    foreach (ActiveNPC npc in npcs)
                    {
                        Vector3 diff = (npc.AIAgent.transform.position - agentPos);
                        float sqrMagnitude = diff.sqrMagnitude;
                        if (sqrMagnitude < sqrDistance)
                        {
                            bestTarget = npc.AIAgent;
                            // A later candidate must now be closer than this one. If a pass finds
                            // nothing, sqrDistance keeps the full radius for the next pass.
                            sqrDistance = sqrMagnitude;
                        }
                    }
                }
            }
            if (bestTarget != null)
                return bestTarget;
        }

        for (int x = x1; x <= x2; ++x)
        {
            for (int y = y1; y <= y2; ++y)
            {
                Vector3Int key = new Vector3Int(x, y, 0);

                List<ActiveAnimal> herbivores = herbivoreTargets.GetTargets(key);
                foreach (ActiveAnimal herbivore in herbivores)
                {
                    Vector3 diff = (herbivore.AIAgent.transform.position - agentPos);
                    float sqrMagnitude = diff.sqrMagnitude;
                    if (sqrMagnitude < sqrDistance && herbivore.IsWild())
                    {
                        bestTarget = herbivore.AIAgent;
                        sqrDistance = sqrMagnitude;
                    }
                }
            }
        }
        if (bestTarget != null)
            return bestTarget;

        // Carnivores are searched only when desperate and no NPC or herbivore was chosen.
        if (desperate)
        {
            ActiveAnimal activeAnimal = this.AIAgent.AIAgentType as ActiveAnimal;
            AnimalName animalName = activeAnimal.animalAsset.animalName;
            Herd herd = activeAnimal.GetHerd();
            bool prioritizeSameSpecies = false;

            for (int x = x1; x <= x2; ++x)
            {
                for (int y = y1; y <= y2; ++y)
                {
                    Vector3Int key = new Vector3Int(x, y, 0);

                    List<ActiveAnimal> carnivores = carnivoreTargets.GetTargets(key);
                    foreach (ActiveAnimal carnivore in carnivores)
                    {
                        Vector3 diff = (carnivore.AIAgent.transform.position - agentPos);
                        float sqrMagnitude = diff.sqrMagnitude;
                        if (carnivore.GetHerd() != herd && sqrMagnitude < sqrDistance)
                        {
                            // A carnivore is accepted when the flag is set or its species differs
                            // from the agent's. The flag then records whether the accepted
                            // carnivore shares the agent's species.
                            bool weight = (prioritizeSameSpecies || carnivore.animalAsset.animalName != animalName);
                            if (weight)
                            {
                                prioritizeSameSpecies = (carnivore.animalAsset.animalName == animalName);
                                bestTarget = carnivore.AIAgent;
                                sqrDistance = sqrMagnitude;
                            }
                        }
                    }
                }
            }
        }

        return bestTarget;
    }

    /// <summary>
    /// When prey exists, stamps penalisedTimestamp with the current world time and makes the prey
    /// the fighting target with wantsTargetDead set. The single returned target is the location of
    /// the agent's own cell, not the prey's. Null means there is nothing to hunt.
    /// </summary>
    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        AIAgent target = GetBestTargetToHunt();
        if (target != null)
        {
            penalisedTimestamp = GameManager.instance.GetWorldTime();
            this.AIAgent.SetFightingTarget(target, wantsTargetDead: true);
            Vector3Int targetCell = this.AIAgent.GetPosInGrid();
            List<IAITargetable> tgs = new List<IAITargetable>();
            tgs.Add(WorldManager.instance.mapData[targetCell.x, targetCell.y].locationTargetable);
            return tgs;
        }
        else
        {
            return null;
        }
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        // Reports success immediately; no timed work happens in this activity.
        executedSuccessfuly = true;
        yield break;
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
