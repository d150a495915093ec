/*
 * Lets an agent with a ranged weapon and near-full health roam its goal zone looking for something
 * to hunt. Target selection picks fifteen random tiles of the current goal's zone. Execution
 * stands at the chosen tile and calls TryFindAnimalToHunt every frame until it finds prey or the
 * stand time runs out. TryFindAnimalToHunt scans the low-resolution corpse and animal grids around
 * the agent: the nearest unowned, unreserved corpse in range is claimed for the agent's
 * organization, and otherwise the nearest huntable herbivore or carnivore becomes the fighting
 * target.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class ACHuntWildAnimal : AIActivity
{
    public override bool ActivityIsNotDifficultyScalable => true;

    public ACHuntWildAnimal(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments)
    {
        AddStateEffect("NPC_huntAnimal", true);
        weight = 12;
        baseExecutionTime = 1800;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Hunting);
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        if (!AIAgent.AIAgentType.HasRangedWeaponEquipped() || AIAgent.GetCurrentHealthPercentage() < 0.99f) 
        {
            return null;
        }

        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight);
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if (!AIAgent.AIAgentType.HasRangedWeaponEquipped() || AIAgent.GetCurrentHealthPercentage() < 0.99f)
        {
            return null;
        }

        List<Vector3Int> zoneTiles = AIAgent.currentGoal.GetZone().GetZoneTiles();
        List<IAITargetable> targets = new List<IAITargetable>();
        
        // Tiles are drawn with replacement, so the fifteen targets may repeat; Random.Range with
        // int arguments excludes its upper bound, which keeps the index inside the list.
        for (int i = 0; i < 15; i++) 
        {
            Vector3Int randPos = zoneTiles[Random.Range(0, zoneTiles.Count)];
            targets.Add(WorldManager.instance.mapData[randPos.x, randPos.y].locationTargetable);
        }

        return targets;
    }

    public static bool TryFindAnimalToHunt(AIAgent aiAgent, bool isInHideout) 
    {
        Vector3 position = aiAgent.transform.position;
        LowResGridWithTargets<Corpse> corpseGrid = CorpseManager.instance.corpseGrid;
        LowResGridWithTargets<ActiveAnimal> herbivoreGrid = WorldManager.instance.herbivoreGrid;
        LowResGridWithTargets<ActiveAnimal> carnivoreGrid = WorldManager.instance.carnivoreGrid;
        
        int animalLowResGridScaleFactor = AnimalManager.instance.animalData.animalLowResGridScaleFactor;
        Vector2 minMaxFindTargetRange = AIManager.instance.fightingData.minMaxAttemptShootingRange;
        // minMaxFindTargetRange is a Vector2 copy, so the hideout bonus widens only this search;
        // only its y component, the maximum range, is read below.
        if (isInHideout) 
        {
            minMaxFindTargetRange.y += AIManager.instance.fightingData.hideoutExtraShootingRange;
        }

        // Squared distances avoid square roots; nothing at or beyond the maximum range is ever
        // picked.
        float closestSqrDist = minMaxFindTargetRange.y * minMaxFindTargetRange.y;

        // Area size expressed in lowResGrid indexes
        int width = herbivoreGrid.grid.GetLength(0);
        int height = herbivoreGrid.grid.GetLength(1);
        // World coordinates are divided by the grid scale and clamped to the grid: with range 20,
        // scale 4 and x = 50, the span is 30/4 to 70/4, truncated to indexes 7 through 17.
        int minIndexX = (int)Mathf.Clamp((position.x - minMaxFindTargetRange.y) / animalLowResGridScaleFactor, 0, width - 1);
        int maxIndexX = (int)Mathf.Clamp((position.x + minMaxFindTargetRange.y) / animalLowResGridScaleFactor, 0, width - 1);
        int minIndexY = (int)Mathf.Clamp((position.y - minMaxFindTargetRange.y) / animalLowResGridScaleFactor, 0, height - 1);
        int maxIndexY = (int)Mathf.Clamp((position.y + minMaxFindTargetRange.y) / animalLowResGridScaleFactor, 0, height - 1);

        Corpse closestUnownedCorpse = null;
        for (int y = minIndexX; y <= maxIndexX; y++) 
        {
            for (int x = minIndexY; x <= maxIndexY; x++)
            {
                Vector3Int indexPos = new Vector3Int(y, x, 0);

                List<Corpse> corpses = corpseGrid.GetTargets(indexPos);
                foreach (Corpse corpse in corpses)
                {
                    float currSqrDistance = (corpse.transform.position - position).sqrMagnitude;
                    // A corpse qualifies when no organization owns it, IsOrHasPlannedReservers
                    // reports false for this agent, and it is closer than the best found so far.
                    if (corpse.GetOwningActiveOrganization() == null && !corpse.IsOrHasPlannedReservers(aiAgent) && currSqrDistance < closestSqrDist) 
                    {
                        closestUnownedCorpse = corpse;
                        closestSqrDist = currSqrDistance;
                    }
                }
            }
        }

        if (closestUnownedCorpse != null) 
        {
            ActiveOrganization activeOrg = ((ActiveNPC)aiAgent.AIAgentType).GetActiveOrganization();
            // Claims the corpse for the agent's organization: it is removed from the unowned
            // corpses and added to the organization's non-zone targetables, and no animal is
            // targeted.
            CorpseManager.instance.RemoveUnownedCorpse(closestUnownedCorpse);
            activeOrg.AddNonZoneTargetable(closestUnownedCorpse);
            return true;
        }

        // closestSqrDist changes only when a corpse is found, which returns above, so the animal
        // search starts from the full maximum range.
        ActiveAnimal animalToHunt = null;
        for (int y = minIndexX; y <= maxIndexX; y++)
        {
            for (int x = minIndexY; x <= maxIndexY; x++)
            {
                Vector3Int indexPos = new Vector3Int(y, x, 0);
                List<ActiveAnimal> herbiv = herbivoreGrid.GetTargets(indexPos);
                foreach (ActiveAnimal animal in herbiv)
                {
                    float currSqrDistance = (animal.AIAgent.transform.position - position).sqrMagnitude;
                    if (currSqrDistance < closestSqrDist && animal.animalAsset.isHuntedByHunters)
                    {
                        animalToHunt = animal;
                        closestSqrDist = currSqrDistance;
                    }
                }

                // Carnivores compete with herbivores under the same distance bound, so the closest
                // huntable animal of either kind wins.
                List<ActiveAnimal> carniv = carnivoreGrid.GetTargets(indexPos);
                foreach (ActiveAnimal animal in carniv)
                {
                    float currSqrDistance = (animal.AIAgent.transform.position - position).sqrMagnitude;
                    if (currSqrDistance < closestSqrDist && animal.animalAsset.isHuntedByHunters)
                    {
                        animalToHunt = animal;
                        closestSqrDist = currSqrDistance;
                    }
                }
            }
        }

        if (animalToHunt == null) 
        {
            return false;
        }

        aiAgent.SetFightingTarget(animalToHunt.AIAgent, true);
        return true;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        IAITargetable target = activityExecutionTarget;
        // Only a structure target is occupied; plain location tiles are just stood on.
        if (target is Structure structure) 
        {
            AIAgent.OccupyTargetable(target);
        }

        float toStand = CalculateTargetTime(baseExecutionTime);
        // Waits up to the scaled stand time, searching once per frame; a successful search ends
        // the wait early.
        while (!executionInterrupted && timePassed <= toStand) 
        {
            float gameTimeDelta = GameManager.instance.GetGameTimeSecondsDelta();
            timePassed += gameTimeDelta;

            if (TryFindAnimalToHunt(AIAgent, false)) 
            {
                break;
            }

            yield return null;
        }

        ResetTimePassed();
        // Success is reported whether or not prey was found.
        executedSuccessfuly = true;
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
