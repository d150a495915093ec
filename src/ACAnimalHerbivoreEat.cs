/*
 * Lets a herbivore eat from one of several sources: forest feeders, an assigned feeder, worm tiles
 * next to it, fallen fruit, or edible crops. TryCalculateContext only checks, in a fixed priority,
 * that some source exists and returns an edge at the first hit. TryGetValidTargets then gathers
 * all concrete targets, sorts the structures by distance and appends worm tiles after them.
 * ExecuteActivitySteps picks duration and sound from the target's type, waits, then converts food
 * into hunger reduction according to the structure behavior. Each GetContext helper mirrors a
 * target-list helper but stops at the first match.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACAnimalHerbivoreEat : AIActivity
{

    public override bool ActivityIsNotDifficultyScalable { get { return true; } }

    /// <summary>
    /// Consumption flows from another target and production to the agent itself.
    /// </summary>
    public override ResourceConsumeOption ActivityResourceConsumeOption { get { return ResourceConsumeOption.Condition; } }

    public override ResourceFlowTargetType ProductionResourceFlowTargetType { get { return ResourceFlowTargetType.Agent; } }
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType { get { return ResourceFlowTargetType.Other; } }

    /// <summary>
    /// The default is replaced in the constructor by the herbivore search distance from animal
    /// data; the fruit and crop searches use it.
    /// </summary>
    int searchRadius = 15;

    public ACAnimalHerbivoreEat(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment)
    {
        AddStateEffect("Agent_isHungry", false);
        AddStateEffect("Agent_isHungryPatient", false);
        weight = 5;
        requiresProfession = false;
        baseExecutionTime = 2000f;
        searchRadius = AnimalManager.instance.animalData.herbivoreFoodSearchDistance;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Eating);
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    /// <summary>
    /// Walks feeders in distance order within the seek radius and returns the first one holding
    /// food.
    /// </summary>
    private bool GetContextForEatingFromForestFeeder(AnimalAsset animalAsset, Vector3Int pos, out IAITargetable feederTarget)
    {
        List<Structure> forestFeeders = WorldManager.instance.forestFeeders;
        float maxDistanceToSearchFeeder = AnimalManager.instance.animalData.forestFeederSeekRadius;

        foreach (IAITargetable target in AIActivity.SortTargetsByDistance(new List<IAITargetable>(forestFeeders), pos, maxDistanceToSearchFeeder))
        {
            StructureBehavior.ForestFeederBehavior behavior = (StructureBehavior.ForestFeederBehavior)(target as Structure).GetStructureBehavior();
            if(behavior.HaveFood())
            {
                feederTarget = target;
                return true;
            }
        }

        feederTarget = null;
        return false;
    }

    /// <summary>
    /// Ground is peckable when it has no floor and its terrain flags include any of clay, grass or
    /// forest.
    /// </summary>
    bool IsValidGroundForPecking(Vector3Int pos)
    {
        WorldManager.MapData data = WorldManager.instance.mapData[pos.x, pos.y];
        if (data.floor == null && (data.terrainType & (TerrainTypeName.Clay | TerrainTypeName.Grass | TerrainTypeName.Forest)) != 0)
            return true;
        return false;
    }

    /// <summary>
    /// Tests the four neighbours and then the agent's own tile. The bounds check comes first so
    /// mapData is never indexed off the map.
    /// </summary>
    private bool GetContextForEatingWorm()
    {
        Vector3Int pos = new Vector3Int(AIAgent.posInGrid.x + 1, AIAgent.posInGrid.y, 0);
        if (WorldManager.IsWithinMapBoundaries(pos) && IsValidGroundForPecking(pos))
            return true;

        pos = new Vector3Int(AIAgent.posInGrid.x - 1, AIAgent.posInGrid.y, 0);
        if (WorldManager.IsWithinMapBoundaries(pos) && IsValidGroundForPecking(pos))
            return true;

        pos = new Vector3Int(AIAgent.posInGrid.x, AIAgent.posInGrid.y + 1, 0);
        if (WorldManager.IsWithinMapBoundaries(pos) && IsValidGroundForPecking(pos))
            return true;

        pos = new Vector3Int(AIAgent.posInGrid.x, AIAgent.posInGrid.y - 1, 0);
        if (WorldManager.IsWithinMapBoundaries(pos) && IsValidGroundForPecking(pos))
            return true;

        pos = new Vector3Int(AIAgent.posInGrid.x, AIAgent.posInGrid.y, 0);
        if (WorldManager.IsWithinMapBoundaries(pos) && IsValidGroundForPecking(pos))
            return true;

        return false;
    }

    /// <summary>
    /// True if any tree spot within searchRadius has fruit on the ground and its tree name overlaps
    /// the animal's fruit flags.
    /// </summary>
    private bool GetContextForEatingFromFruits(TreeName animalAssetEatingfruitsFromTrees, Vector3Int pos)
    {
        WorldManager worldManager = WorldManager.instance;
        Vector3Int posInGrid = pos;
        int searchRadius = this.searchRadius;
        List<StructureName> structureNames = new List<StructureName>();
        structureNames.Add(StructureName.TreeSpot);
        List<IAITargetable> spotTargetables = worldManager.GetStructureTargetablesInArea(posInGrid, searchRadius, structureNames);

        foreach (IAITargetable target in spotTargetables)
        {
            StructureBehavior.TreeBehavior structureBehavior = (StructureBehavior.TreeBehavior)(target as Structure).GetStructureBehavior();
            TreeAsset treeAsset = structureBehavior.GetTreeAsset();

            if (structureBehavior.HasFruitsOnGround() && (animalAssetEatingfruitsFromTrees & treeAsset.treeName) != 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Wild plants, farming spots and trellises are all searched; a match needs an animal-edible
    /// plant whose crop name overlaps the animal's crop flags.
    /// </summary>
    private bool GetContextForEatingCrops(CropName animalAssetEatingCrops, Vector3Int pos)
    {
        WorldManager worldManager = WorldManager.instance;
        Vector3Int posInGrid = pos;
        int searchRadius = this.searchRadius;
        List<StructureName> structureNames = new List<StructureName>();
        structureNames.Add(StructureName.WildPlant);
        List<IAITargetable> targetables = worldManager.GetStructureTargetablesInArea(posInGrid, searchRadius, structureNames);
        targetables.AddRange(worldManager.GetStructureTargetablesInArea(pos, searchRadius, new List<StructureName>() { StructureName.FarmingSpot })); // cultivated plants are collected in same way as wild plants
        targetables.AddRange(worldManager.GetStructureTargetablesInArea(pos, searchRadius, new List<StructureName>() { StructureName.Trellis })); // cultivated plants are collected in same way as wild plants

        foreach (IAITargetable target in targetables)
        {
            StructureBehavior.PlantBehavior structureBehavior = (StructureBehavior.PlantBehavior)(target as Structure).GetStructureBehavior();
            CropAsset cropAsset = structureBehavior.GetCropAsset();

            if (structureBehavior.CanBeEatenByAnimals() && (animalAssetEatingCrops & cropAsset.cropName) != 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Priority: forest feeder, assigned feeder, worms, fruit, crops. The first source found
    /// decides the edge and the rest are not checked.
    /// </summary>
    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        Vector3Int pos = AIAgent.GetPosInGrid();
        ActiveAnimal animal = AIAgent.AIAgentType as ActiveAnimal;
        AnimalAsset animalAsset = animal.GetAnimalAsset();

        // Forest feeders are considered only for wild animals that hunters hunt.
        if (animal.IsWild() && animalAsset.isHuntedByHunters)
        {
            IAITargetable targetable;
            if (GetContextForEatingFromForestFeeder(animalAsset, pos, out targetable))
            {
                // Feeder edges target the feeder structure. Worm, fruit and crop edges target the
                // agent, and TryGetValidTargets finds the concrete tile, tree or plant.
                return new GOAPPlanner.GOAPEdge(this, targetable, null, null, effects: stateEffects, preconditions: statePreconditions, parentNode: node, weight: weight);
            }
        }

        // An assigned feeder is used whether or not the animal is wild, provided it holds food.
        if (animal.assignedFeeder != null && animal.assignedFeeder.HaveFood())
        {
            return new GOAPPlanner.GOAPEdge(this, animal.assignedFeeder.GetStructure(), null, null, effects: stateEffects, preconditions: statePreconditions, parentNode: node, weight: weight);
        }

        if (animalAsset.eatWorms)
        {
            if (GetContextForEatingWorm())
                return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, effects: stateEffects, preconditions: statePreconditions, parentNode: node, weight: weight);
        }

        if (animalAsset.eatingFruitsFromTrees != 0)
        {
            if (GetContextForEatingFromFruits(animalAsset.eatingFruitsFromTrees, pos))
                return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, effects: stateEffects, preconditions: statePreconditions, parentNode: node, weight: weight);
        }

        if (animalAsset.eatingCrops != 0)
        {
            if (GetContextForEatingCrops(animalAsset.eatingCrops, pos))
                return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, effects: stateEffects, preconditions: statePreconditions, parentNode: node, weight: weight);
        }

        return null;
    }

    /// <summary>
    /// Same search as the context version, but it also refuses carnivores, leaving the target null.
    /// </summary>
    private bool GetTargetForEatingFromForestFeeder(AnimalAsset animalAsset, Vector3Int pos, out IAITargetable feederTarget)
    {
        feederTarget = null;

        if (animalAsset.carnivore)
            return false;

        List<Structure> forestFeeders = WorldManager.instance.forestFeeders;
        float maxDistanceToSearchFeeder = AnimalManager.instance.animalData.forestFeederSeekRadius;

        foreach (IAITargetable target in AIActivity.SortTargetsByDistance(new List<IAITargetable>(forestFeeders), pos, maxDistanceToSearchFeeder))
        {
            StructureBehavior.ForestFeederBehavior behavior = (StructureBehavior.ForestFeederBehavior)(target as Structure).GetStructureBehavior();
            if (behavior.HaveFood())
            {
                feederTarget = target;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Each peckable tile is inserted at a random index from 0 to the current count, which shuffles
    /// the list. Example: the first tile goes to 0, the second to 0 or 1, the third to 0, 1 or 2.
    /// </summary>
    private List<IAITargetable> GetTargetablesForEatingWorm()
    {
        List<IAITargetable> validTargets = new List<IAITargetable>();

        Vector3Int pos = new Vector3Int(AIAgent.posInGrid.x + 1, AIAgent.posInGrid.y, 0);
        if (WorldManager.IsWithinMapBoundaries(pos) && IsValidGroundForPecking(pos))
        {
            validTargets.Insert(UnityEngine.Random.Range(0, validTargets.Count + 1), WorldManager.instance.mapData[pos.x, pos.y].locationTargetable);
        }

        pos = new Vector3Int(AIAgent.posInGrid.x - 1, AIAgent.posInGrid.y, 0);
        if (WorldManager.IsWithinMapBoundaries(pos) && IsValidGroundForPecking(pos))
        {
            validTargets.Insert(UnityEngine.Random.Range(0, validTargets.Count + 1), WorldManager.instance.mapData[pos.x, pos.y].locationTargetable);
        }

        pos = new Vector3Int(AIAgent.posInGrid.x, AIAgent.posInGrid.y + 1, 0);
        if (WorldManager.IsWithinMapBoundaries(pos) && IsValidGroundForPecking(pos))
        {
            validTargets.Insert(UnityEngine.Random.Range(0, validTargets.Count + 1), WorldManager.instance.mapData[pos.x, pos.y].locationTargetable);
        }

        pos = new Vector3Int(AIAgent.posInGrid.x, AIAgent.posInGrid.y - 1, 0);
        if (WorldManager.IsWithinMapBoundaries(pos) && IsValidGroundForPecking(pos))
        {
            validTargets.Insert(UnityEngine.Random.Range(0, validTargets.Count + 1), WorldManager.instance.mapData[pos.x, pos.y].locationTargetable);
        }

        pos = new Vector3Int(AIAgent.posInGrid.x, AIAgent.posInGrid.y, 0);
        if (WorldManager.IsWithinMapBoundaries(pos) && IsValidGroundForPecking(pos))
        {
            validTargets.Insert(UnityEngine.Random.Range(0, validTargets.Count + 1), WorldManager.instance.mapData[pos.x, pos.y].locationTargetable);
        }

        return validTargets;
    }

    /// <summary>
    /// Returns every matching tree spot rather than stopping at the first as the context check
    /// does.
    /// </summary>
    private List<IAITargetable> GetTreesForEating(TreeName animalAssetEatingfruitsFromTrees, Vector3Int pos)
    {
        List<IAITargetable> validTargets = new List<IAITargetable>();

        WorldManager worldManager = WorldManager.instance;
        Vector3Int posInGrid = pos;
        int searchRadius = this.searchRadius;
        List<StructureName> structureNames = new List<StructureName>();
        structureNames.Add(StructureName.TreeSpot);
        List<IAITargetable> spotTargetables = worldManager.GetStructureTargetablesInArea(posInGrid, searchRadius, structureNames);

        foreach (IAITargetable target in spotTargetables) {
            StructureBehavior.TreeBehavior structureBehavior = (StructureBehavior.TreeBehavior)(target as Structure).GetStructureBehavior();
            TreeAsset treeAsset = structureBehavior.GetTreeAsset();

            if (structureBehavior.HasFruitsOnGround() && (animalAssetEatingfruitsFromTrees & treeAsset.treeName) != 0)
            {
                validTargets.Add(target);
            }
        }

        return validTargets;
    }

    /// <summary>
    /// Collects every matching plant across wild plants, farming spots and trellises.
    /// </summary>
    private IEnumerable<IAITargetable> GetCropsForEating(CropName animalAssetEatingCrops, Vector3Int pos)
    {
        List<IAITargetable> validTargets = new List<IAITargetable>();
        WorldManager worldManager = WorldManager.instance;
        Vector3Int posInGrid = pos;
        int searchRadius = this.searchRadius;
        List<StructureName> structureNames = new List<StructureName>();
        structureNames.Add(StructureName.WildPlant);
        List<IAITargetable> targetables = worldManager.GetStructureTargetablesInArea(posInGrid, searchRadius, structureNames);
        targetables.AddRange(worldManager.GetStructureTargetablesInArea(pos, searchRadius, new List<StructureName>() { StructureName.FarmingSpot })); // cultivated plants are collected in same way as wild plants
        targetables.AddRange(worldManager.GetStructureTargetablesInArea(pos, searchRadius, new List<StructureName>() { StructureName.Trellis })); // cultivated plants are collected in same way as wild plants

        foreach (IAITargetable target in targetables) {
            StructureBehavior.PlantBehavior structureBehavior = (StructureBehavior.PlantBehavior)(target as Structure).GetStructureBehavior();
            CropAsset cropAsset = structureBehavior.GetCropAsset();

            if (structureBehavior.CanBeEatenByAnimals() && (animalAssetEatingCrops & cropAsset.cropName) != 0)
            {
                validTargets.Add(target);
            }
        }

        return validTargets;
    }

    /// <summary>
    /// Builds the full candidate list; an animal whose sources all fail gets an empty list, not
    /// null.
    /// </summary>
    protected override List<IAITargetable> TryGetValidTargets(System.Collections.Generic.Dictionary<ResourceName, int> targetProduction)
    {
        List<IAITargetable> validTargets = new List<IAITargetable>();

        Vector3Int pos = AIAgent.GetPosInGrid();
        ActiveAnimal animal = AIAgent.AIAgentType as ActiveAnimal;
        AnimalAsset animalAsset = animal.GetAnimalAsset();

        if (animal.IsWild()) {
            if (animalAsset.isHuntedByHunters)
            {
                IAITargetable targetable;
                if (GetTargetForEatingFromForestFeeder(animalAsset, pos, out targetable))
                {
                    validTargets.Add(targetable);
                }
            }
        }
        if(animalAsset.eatingFruitsFromTrees != 0)
            validTargets.AddRange(GetTreesForEating(animalAsset.eatingFruitsFromTrees, pos));
        if (animalAsset.eatingCrops != 0)
            validTargets.AddRange(GetCropsForEating(animalAsset.eatingCrops, pos));

        if (animal.assignedFeeder != null)
        {
            if (animal.assignedFeeder.HaveFood())
                validTargets.Add(animal.assignedFeeder.GetStructure());
        }

        // Sorting covers only structure targets; worm tiles are appended afterwards, so they
        // always come last and keep their random order.
        validTargets = AIActivity.SortTargetsByDistance(validTargets, pos, 0f);

        if (animalAsset.eatWorms)
            validTargets.AddRange(GetTargetablesForEatingWorm());

        return validTargets;
    }
    protected override IEnumerator ExecuteActivitySteps()
    {
        ActiveAnimal animal = (ActiveAnimal)AIAgent.AIAgentType;
        animal.ChangeToEating();

        Structure structure = activityExecutionTarget as Structure;
        IStructureBehavior behavior = null;
        float time = 0f;
        if (structure != null)
        {
            behavior = structure.GetStructureBehavior();
        }

        // Empty feeders abort before the wait; the animal goes idle without resetting elapsed
        // time.
        if (behavior is StructureBehavior.FeederBehavior)
        {
            time = CalculateTargetTime(baseExecutionTime);

            if (!(behavior as StructureBehavior.FeederBehavior).HaveFood())
            {
                executedSuccessfuly = false;
                animal.ChangeToIdle();
                yield break;
            }
        }
        else if (behavior is StructureBehavior.ForestFeederBehavior)
        {
            time = CalculateTargetTime(baseExecutionTime);

            if (!(behavior as StructureBehavior.ForestFeederBehavior).HaveFood())
            {
                executedSuccessfuly = false;
                animal.ChangeToIdle();
                yield break;
            }
        }
        else if (activityExecutionTarget is LocationTargetable)
        {
            // Pecking a tile takes a quarter of the normal time; if CalculateTargetTime returns
            // 2000, the wait is 500.
            time = CalculateTargetTime(baseExecutionTime) * 0.25f;
        }
        else
        {
            time = CalculateTargetTime(baseExecutionTime);
        }
        // Feeders with non-straw food play the squishy sound, and every other structure target
        // plays straw. Worm tiles play nothing.
        if (behavior is StructureBehavior.FeederBehavior && (behavior as StructureBehavior.FeederBehavior).HasNonStrawFood())
        {
            AIAgent.audioPlayer.PlaySFX(SFXDefinitions.AnimalEat_Squishy);
        }
        else if(!(activityExecutionTarget is LocationTargetable))
        {
            AIAgent.audioPlayer.PlaySFX(SFXDefinitions.AnimalEat_Straw);
        }
        yield return ExecuteForTime(time);

        if (!executionInterrupted)
        {
            executedSuccessfuly = true;

            if (structure != null)
            {
                if (behavior is StructureBehavior.PlantBehavior)
                {
                    StructureBehavior.PlantBehavior plantBehavior = behavior as StructureBehavior.PlantBehavior;

                    // A plant that lost its crop during the wait ends the activity as failed, with
                    // sound stopped and the animal idle.
                    if (plantBehavior.GetCropAsset() == null)
                    {
                        executedSuccessfuly = false;
                        AIAgent.audioPlayer.StopGenerating();
                        ResetTimePassed();
                        animal.ChangeToIdle();
                        yield break;
                    }

                    // Weight is rounded up from quantity times growth times unit weight. Example:
                    // 3 units at 50% growth and 1 per unit gives 1.5, so 2.
                    int weight = Mathf.CeilToInt(plantBehavior.GetCropAsset().harvestedQuantity * plantBehavior.GetPercentageGrowthLevel() * plantBehavior.GetCropAsset().resourceFromHarvest.weightPerUnit);
                    float hungerReduction = animal.GetHungerReductionByWeight(weight);
                    AIAgent.DecreaseNeed(Needs.AgentNeedName.Eat, hungerReduction);

                    // Wild plants are reset to regrow, cultivated ones are removed. A wild plant
                    // re-leashes an owned animal only when the plant's zone owner differs from the
                    // animal's organization, including when it has no zone.
                    if (plantBehavior.GetCropAsset().isWild)
                    {
                        plantBehavior.ResetPlantToZeroLevel();
                        if (animal.GetActiveOrganization() != null && (plantBehavior.GetParent().GetOwningZone()?.GetZoneOwner()) != animal.GetActiveOrganization())
                            animal.SetLeashToZoneOrFeeder();
                    }
                    else
                    {
                        plantBehavior.RemovePlant();
                        if (animal.GetActiveOrganization() != null)
                            animal.SetLeashToZoneOrFeeder();
                    }
                }
                else if (behavior is StructureBehavior.TreeBehavior)
                {
                    StructureBehavior.TreeBehavior treeBehavior = behavior as StructureBehavior.TreeBehavior;

                    // A null tuple means no fruit was left, so hunger is unchanged; otherwise
                    // amount times resource weight sets the reduction.
                    ResourceCostTuple foodInTuple = treeBehavior.HarvestFruitsFromGround();
                    if (foodInTuple != null)
                    {
                        float hungerReduction = animal.GetHungerReductionByWeight(foodInTuple.second * EconomyManager.instance.GetResourceWeight(foodInTuple.first));
                        AIAgent.DecreaseNeed(Needs.AgentNeedName.Eat, hungerReduction);
                    }
                }
                else if (behavior is StructureBehavior.FeederBehavior)
                {
                    StructureBehavior.FeederBehavior feederBehavior = behavior as StructureBehavior.FeederBehavior;

                    // The weight wanted to clear hunger is passed by reference, and hunger is
                    // reduced by whatever value it holds after ConsumeFood returns.
                    int weight = animal.GetWeightByHungerReduction(AIAgent.needs[Needs.AgentNeedName.Eat].GetValue());
                    feederBehavior.ConsumeFood(ref weight, animal);
                    float hungerReduction = animal.GetHungerReductionByWeight(weight);
                    AIAgent.DecreaseNeed(Needs.AgentNeedName.Eat, hungerReduction);
                }
                else if (behavior is StructureBehavior.ForestFeederBehavior)
                {
                    StructureBehavior.ForestFeederBehavior forestFeederBehavior = behavior as StructureBehavior.ForestFeederBehavior;

                    int weight = animal.GetWeightByHungerReduction(AIAgent.needs[Needs.AgentNeedName.Eat].GetValue());
                    forestFeederBehavior.ConsumeFood(ref weight, animal);
                    float hungerReduction = animal.GetHungerReductionByWeight(weight);
                    AIAgent.DecreaseNeed(Needs.AgentNeedName.Eat, hungerReduction);
                }
            }
            else if (activityExecutionTarget is LocationTargetable)
            {
                // Pecking always counts as success, but only a 1 in 4 roll (Range over 0 to 3)
                // yields food.
                executedSuccessfuly = true;

                if (UnityEngine.Random.Range(0, 4) == 0)
                {
                    float hungerReduction = animal.GetHungerReductionByWeight(AnimalManager.instance.animalFactory.GetAnimalAsset(animal.animalName).eatWeightPerWorm);
                    AIAgent.DecreaseNeed(Needs.AgentNeedName.Eat, hungerReduction);
                }
            }
        }

        // Cleanup for every path that reaches the end, interrupted or not.
        AIAgent.audioPlayer.StopGenerating();
        ResetTimePassed();
        animal.ChangeToIdle();
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }
    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }

    /// <summary>
    /// Only feeder targets react: an unreachable feeder makes the animal re-leash to its zone or
    /// feeder.
    /// </summary>
    public override void OnNoAccessPointPathFound(IAITargetable target)
    {
        Structure structure = target as Structure;
        if (structure != null)
        {
            StructureBehavior.FeederBehavior feederBehavior = structure.GetStructureBehavior() as StructureBehavior.FeederBehavior;
            if (feederBehavior != null)
            {
                (AIAgent.AIAgentType as ActiveAnimal).SetLeashToZoneOrFeeder();
            }
        }
    }
}
