/*
 * Runs a feeder that serves up to five animals of one animal type from its owning zone and tracks
 * the food in the structure's inventory. Joining an organization or changing auto-assign runs
 * OnFeederChanged, which may pick the animal type by unserved demand and then binds animals that
 * have no feeder; switching type or leaving the organization first hands the current animals to
 * other suitable feeders in the zone, or releases them. Animals eat through ConsumeFood, which
 * spends whole inventory units and keeps the leftover fraction of a unit in eatenWeightPart. Every
 * inventory change redraws the fill-level sprite, and cleaning removes any resource that is not
 * feed for the assigned type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ZoneBehaviors;
/// <summary>
/// Handles the logic and visual for feeders that feed animals
/// </summary>
namespace StructureBehavior
{

    /// <summary>
    /// The animal type is stored as an int and converted through VersionPatchUtilities on load;
    /// animalIDs keep the list order.
    /// </summary>
    [Serializable]
    public class FeederBehaviorSaveData : ISerializableItem
    {
        public int eatenWeightPart;
        public bool autoAssigning;
        public int animalName;
        public int[] animalIDs;

    }
    public class FeederBehavior : IStructureBehavior
    {
        /// <summary>
        /// Starts true. While true, OnFeederChanged picks the animal type, and AddAnimal on an
        /// empty feeder adopts the type of the added animal.
        /// </summary>
        public bool autoAssigning { get; private set; }
        private Structure parent;
        /// <summary>
        /// Every animal added through AddAnimal or OnFeederChanged has its feeder set to this, and
        /// RemoveAnimal clears it.
        /// </summary>
        private List<ActiveAnimal> animals;
        private int maxAnimals;
        /// <summary>
        /// While set, RequiresCleaning returns false.
        /// </summary>
        private bool beingCleaned;
        /// <summary>
        /// Weight already eaten that does not yet add up to a whole unit; ConsumeFood carries it
        /// between calls, GetFoodWeightAmount subtracts it and CleanFeeder resets it.
        /// </summary>
        private int eatenWeightPart;

        public AnimalName assignedAnimalName { get; private set; }

        public FeederBehavior(Structure parent)
        {
            this.parent = parent;
            this.maxAnimals = 5;

            this.animals = new List<ActiveAnimal>();
            autoAssigning = true;
            ((Inventory)parent.GetInventory()).OnInventoryContentChange.AddListener(OnInventoryChange);
        }

        /// <summary>
        /// building save data
        /// </summary>
        public ISerializableItem Serialize()
        {
            var buildingSaveData = new StructureBehaviorSaveData();
            var feederSaveData = new FeederBehaviorSaveData();
            feederSaveData.autoAssigning = autoAssigning;
            feederSaveData.animalName = (int)assignedAnimalName;
            feederSaveData.animalIDs = new int[animals.Count];
            for (int i = 0; i < animals.Count; i++)
            {
                feederSaveData.animalIDs[i] = animals[i].GetNumID();
            }
            feederSaveData.eatenWeightPart = eatenWeightPart;
            buildingSaveData.behaviorSaveDataAsJSON = JsonUtility.ToJson(feederSaveData);
            return buildingSaveData;
        }

        public IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            var feederSaveData = (FeederBehaviorSaveData)JsonUtility.FromJson(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON, typeof(FeederBehaviorSaveData));
            autoAssigning = feederSaveData.autoAssigning;
            eatenWeightPart = feederSaveData.eatenWeightPart;
            assignedAnimalName = VersionPatchUtilities.LoadAnimalNameValue(feederSaveData.animalName);
            yield break;
        }

        public IEnumerator BindSaveData(ISerializableItem saveData)
        {
            var feederSaveData = (FeederBehaviorSaveData)JsonUtility.FromJson(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON, typeof(FeederBehaviorSaveData));
            // Only fills the list from the animal database; it does not call SetFeeder on the
            // animals.
            for (int i = 0; i < feederSaveData.animalIDs.Length; i++)
            {
                animals.Add(AnimalManager.instance.activeAnimalDB.GetItemByID(feederSaveData.animalIDs[i]));
            }
            yield break;
        }

        public void InitData()
        {

        }

        public IEnumerator AfterLoadingFinished()
        {
            RefreshSprite();
            yield break;
        }
        public Structure GetStructure()
        {
            return parent;
        }

        public string GetUIBehaviorDetailText()
        {
            string infoText = LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName);
            if (animals.Count > 0)
            {
                // With 2 animals of the assigned type, the text shows 2 assigned and 5 - 2 = 3
                // more of that type that can be assigned; an empty feeder shows the free slots for
                // animals in general.
                infoText += "\r\n" + LocalizationManager.GetUIText("UI_AssignedAnimals") + " " + animals.Count + " " + LocalizationManager.GetDisplayName(assignedAnimalName);
                infoText += "\r\n" + (maxAnimals - animals.Count) + " " + LocalizationManager.GetUIText("UI_More") + " " + LocalizationManager.GetDisplayName(assignedAnimalName) + " " + LocalizationManager.GetUIText("UI_CanBeAssigned");
            }
            else
            {
                infoText += "\r\n" + (maxAnimals - animals.Count) + " " + LocalizationManager.GetUIText("UI_More") + " " + LocalizationManager.GetUIText("UI_Animals") + " " + LocalizationManager.GetUIText("UI_CanBeAssigned");
            }
            return infoText;
        }

        /// <summary>
        /// Maps the fill level to a sprite set: 0 when empty, the last set when full, and otherwise
        /// 1 + floor(fraction × (numAnimations - 2)), which keeps partial fills between 1 and
        /// numAnimations - 2. For example, weight 50 of capacity 100 with 6 sets gives 1 +
        /// (int)(0.5 × 4) = 3.
        /// </summary>
        public void RefreshSprite()
        {
            IInventoryView inventory = parent.GetInventory();
            int currentWeight = inventory.GetTotalWeight();
            int capacity = inventory.GetCapacity();
            int numAnimations = parent.GetNumAnimations();
            if (currentWeight == 0)
            {
                parent.SetSetID(0);
            }
            else if (currentWeight == capacity)
            {
                parent.SetSetID(numAnimations - 1);
            }
            else
            {
                float per = (float)currentWeight / capacity;
                parent.SetSetID(1 + (int)(per * (numAnimations - 2)));
            }
        }

        public void OnDestroy()
        {
            ((Inventory)parent.GetInventory()).OnInventoryContentChange.RemoveListener(OnInventoryChange);
        }

        public void Occupy(AIAgent AIAgent)
        {

        }

        public void Leave(AIAgent AIAgent)
        {

        }

        public void OnAddedToFamily(ActiveOrganization activeOrganization)
        {
            OnFeederChanged();
        }

        /// <summary>
        /// Does nothing unless the owning zone exists and its behaviour implements IAnimalZone.
        /// </summary>
        private void OnFeederChanged()
        {
            Zone zone = parent.GetOwningZone();
            if (zone == null)
            {
                return;
            }

            IAnimalZone animalZoneInterface = zone.GetZoneBehaviour() as IAnimalZone;
            if (animalZoneInterface == null)
            {
                return;
            }

            AnimalZone animalZone = animalZoneInterface.GetAnimalZone();
            if (autoAssigning)
            {
                // Other feeders in the zone are collected so that their free slots can be
                // subtracted from the demand for each type.
                List<FeederBehavior> allOtherFeeders = new List<FeederBehavior>();
                foreach (var item in zone.GetTargetables())
                {
                    if (item is Structure structure)
                    {
                        if (structure.GetStructureBehavior() is FeederBehavior feederBehavior)
                        {
                            if (feederBehavior != this)
                            {
                                allOtherFeeders.Add(feederBehavior);
                            }
                        }
                    }
                }
                //we auto assign
                //we assign the animal thats got the max
                int max = int.MinValue;
                // Scores each type as the animals of that type in the zone minus the free slots
                // that other feeders of that type still offer, and keeps the highest score. The
                // strict comparison keeps the earliest enum value on a tie, and the first value
                // always replaces the Pig default because max starts at int.MinValue. For example,
                // 7 of one type against a same-type feeder holding 2 of 5 scores 7 - 3 = 4, which
                // beats another type at 3 with no feeder.
                AnimalName maxAnimal = AnimalName.Pig;
                foreach (AnimalName animalName in Enum.GetValues(typeof(AnimalName)))
                {
                    int val = 0;
                    if (animalZone.zoneAnimalData.TryGetValue(animalName, out var animalData))
                    {
                        val = animalData.animals.Count;
                    }
                    int feederSlotLeft = 0;
                    foreach (var feederThatCanBeAssigned in allOtherFeeders)
                    {
                        if (feederThatCanBeAssigned.assignedAnimalName == animalName)
                        {
                            feederSlotLeft += feederThatCanBeAssigned.maxAnimals - feederThatCanBeAssigned.animals.Count;
                        }
                    }
                    int totalRemaining = val - feederSlotLeft;
                    if (totalRemaining > max)
                    {
                        max = totalRemaining;
                        maxAnimal = animalName;
                    }
                }
                // If the chosen type differs from the current one, SetAssignedAnimal first hands
                // the current animals on.
                SetAssignedAnimal(maxAnimal);
            }

            if (animalZone.zoneAnimalData.TryGetValue(assignedAnimalName, out var animalZoneItemData))
            {
                // Binds only animals of the assigned type that have no feeder yet, and stops as
                // soon as the feeder holds maxAnimals.
                if (this.animals.Count < maxAnimals)
                {
                    foreach (var animal in animalZoneItemData.animals)
                    {
                        if (animal.assignedFeeder == null)
                        {
                            animal.SetFeeder(this);
                            animals.Add(animal);
                            if (animals.Count == maxAnimals)
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs while assignedAnimalName still holds the old type, so receivers are feeders that
        /// are not full and either use that type or are auto-assigning and empty. The loops always
        /// take index 0 and undo the increment with i -= 1, so they run until this list is empty or
        /// the receiver is full. Animals that no receiver takes are released with no feeder.
        /// </summary>
        private void OnAnimalNameChanged(Zone oldZone)
        {
            if (this.animals.Count == 0)
            {
                return;
            }
            Zone zone = oldZone;
            if (zone != null)
            {
                List<FeederBehavior> allValidOtherFeeders = new List<FeederBehavior>();
                foreach (var item in zone.GetTargetables())
                {
                    if (item is Structure structure)
                    {
                        if (structure.GetStructureBehavior() is FeederBehavior feederBehavior)
                        {
                            if (feederBehavior.IsAtMaxAnimalCapacity() == false)
                            {
                                if (feederBehavior != this)
                                {
                                    if (feederBehavior.assignedAnimalName == this.assignedAnimalName || (feederBehavior.autoAssigning && feederBehavior.animals.Count == 0))
                                    {
                                        allValidOtherFeeders.Add(feederBehavior);
                                    }
                                }
                            }
                        }
                    }
                }
                // Sorted by descending animal count, so fuller feeders are filled first.
                allValidOtherFeeders.Sort((behavior, feederBehavior) =>
                {
                    //desc order
                    return feederBehavior.animals.Count - behavior.animals.Count;
                });

                foreach (var item in allValidOtherFeeders)
                {
                    if (this.animals.Count == 0)
                    {
                        break;
                    }
                    for (int i = 0; i < this.animals.Count; i++)
                    {
                        var animal = this.animals[0];
                        this.RemoveAnimal(animal);
                        // An empty auto-assigning receiver adopts the type of the animal in
                        // AddAnimal.
                        item.AddAnimal(animal);
                        i -= 1;

                        if (item.IsAtMaxAnimalCapacity())
                        {
                            break;
                        }
                    }
                }

            }
            for (int i = 0; i < this.animals.Count; i++)
            {
                this.RemoveAnimal(this.animals[0]);
                i -= 1;
            }

        }
        public void OnRemovedFromFamily(ActiveOrganization activeOrganization, Zone oldZone)
        {
            // Uses the zone passed in, not the structure's current owning zone.
            OnAnimalNameChanged(oldZone);
        }

        public int GetNumAssignedAnimals()
        {
            return animals.Count;
        }

        /// <summary>
        /// Does not check capacity itself; OnAnimalNameChanged checks IsAtMaxAnimalCapacity before
        /// and after each hand-over.
        /// </summary>
        public void AddAnimal(ActiveAnimal activeAnimal)
        {
            if (autoAssigning)
            {
                if (IsAtZeroCapacity())
                {
                    SetAssignedAnimal(activeAnimal.animalName);
                }
            }
            animals.Add(activeAnimal);
            activeAnimal.SetFeeder(this);
        }

        public void RemoveAnimal(ActiveAnimal activeAnimal)
        {
            animals.Remove(activeAnimal);
            activeAnimal.SetFeeder(null);
        }

        public bool IsAtMaxAnimalCapacity()
        {
            return animals.Count >= maxAnimals;
        }

        public bool IsAtZeroCapacity()
        {
            return animals.Count == 0;
        }

        public void SetAssignedAnimal(AnimalName animalName)
        {
            // Redistribution happens only on an actual change and before the new type is stored;
            // setting the same type keeps the current animals.
            if (animalName != this.assignedAnimalName)
            {
                OnAnimalNameChanged(parent.GetOwningZone());
            }


            this.assignedAnimalName = animalName;
        }

        public void SetAutoAssigning(bool value)
        {
            // OnFeederChanged runs even when the value did not change, so calling this also
            // retries binding free animals.
            if (value != this.autoAssigning)
            {
                this.autoAssigning = value;
            }
            this.OnFeederChanged();
        }

        public void StartCleaning()
        {
            this.beingCleaned = true;
        }

        public void StopCleaning()
        {
            this.beingCleaned = false;
        }

        /// <summary>
        /// True only when animals are assigned, no cleaning is running, and the inventory holds a
        /// positive amount of a resource outside the assigned type's feeder-fill list.
        /// </summary>
        public bool RequiresCleaning()
        {
            if (animals.Count > 0)
            {
                if (beingCleaned == false)
                {
                    var inventoryContent = parent.GetInventory().GetAllowedResourceContent();
                    AnimalAsset animalAsset = AnimalManager.instance.animalFactory.GetAnimalAsset(assignedAnimalName);
                    foreach (var item in inventoryContent)
                    {
                        if (item.Value.GetAmount() > 0)
                        {
                            if (animalAsset.feederFillConsumption.Contains(item.Key) == false)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        public void CleanFeeder(AIAgent agent)
        {

            Inventory inventory = (Inventory)parent.GetInventory();
            var inventoryContent = inventory.GetAllowedResourceContent();
            AnimalAsset animalAsset = AnimalManager.instance.animalFactory.GetAnimalAsset(assignedAnimalName);
            foreach (var item in inventoryContent)
            {
                if (item.Value.GetAmount() > 0)
                {
                    if (animalAsset.feederFillConsumption.Contains(item.Key) == false)
                    {
                        // Reserves the whole free amount of each non-feed resource and spends it,
                        // so reserved units stay in the inventory.
                        var resourceTicket = inventory.ReserveResource(item.Key, inventory.GetFreeResourceAmount(item.Key), agent.AIAgentType);
                        inventory.SpendResources(resourceTicket);
                    }
                }
            }

            eatenWeightPart = 0;
            RefreshSprite();
        }
        /// <summary>
        /// Sums only the assigned type's feed resources and reports the room left as refillWeight;
        /// unlike GetFoodWeightAmount it does not subtract eatenWeightPart. For example, 20 feed in
        /// capacity 100 gives 0.2 &lt; 0.25, so it returns true with 80; with no animals it returns
        /// false and 0.
        /// </summary>
        public bool RequiresRefill(out float refillWeight)
        {
            if (animals.Count > 0)
            {
                IInventoryView IInventoryView = parent.GetInventory();
                int foodWeight = 0;
                var inventoryContent = IInventoryView.GetAllowedResourceContent();
                AnimalAsset animalAsset = AnimalManager.instance.animalFactory.GetAnimalAsset(assignedAnimalName);
                foreach (var item in animalAsset.feederFillConsumption)
                {
                    if (inventoryContent.TryGetValue(item, out Resource res))
                    {
                        foodWeight += res.GetTotalWeight();
                    }
                }
                refillWeight = IInventoryView.GetCapacity() - foodWeight;
                return foodWeight / (float)IInventoryView.GetCapacity() < 0.25f;
            }
            refillWeight = 0;
            return false;
        }

        public int GetFoodWeightAmount()
        {
            IInventoryView IInventoryView = parent.GetInventory();
            int foodWeight = 0;
            var inventoryContent = IInventoryView.GetAllowedResourceContent();
            AnimalAsset animalAsset = AnimalManager.instance.animalFactory.GetAnimalAsset(assignedAnimalName);
            foreach (var item in animalAsset.feederFillConsumption)
            {
                if (inventoryContent.TryGetValue(item, out Resource res))
                {
                    foodWeight += res.GetTotalWeight();
                }
            }
            // Subtracts the partial unit already eaten, so the result can be below the stored
            // weight.
            foodWeight -= this.eatenWeightPart;
            return foodWeight;
        }

        public bool HaveFood()
        {
            return GetFoodWeightAmount() > 0;
        }

        public List<ResourceName> GetResourcesForFilling()
        {
            return AnimalManager.instance.animalFactory.GetAnimalAsset(assignedAnimalName).feederFillConsumption;
        }
        /// <summary>
        /// Every offered resource must be feed for the assigned type, and the offered weight
        /// (amount × weight per unit) must fit in the remaining capacity; an empty offer passes if
        /// the inventory is not over capacity.
        /// </summary>
        public bool WantResources(Dictionary<ResourceName, int> resources)
        {
            var resourcesForFilling = GetResourcesForFilling();
            foreach (var item in resources)
            {
                if (resourcesForFilling.Contains(item.Key) == false)
                {
                    return false;
                }
            }
            int weight = 0;
            var inventory = (Inventory)parent.GetInventory();
            foreach (var item in resources)
            {
                weight += item.Value * EconomyManager.instance.GetResourceWeight(item.Key);
            }
            if (inventory.GetTotalWeight() + weight > inventory.GetCapacity())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// consumeWeight goes in as the requested weight and comes out as the weight actually
        /// eaten. Feed is chosen by the eating animal's type, not the assigned type. For example,
        /// with 10 per unit, 3 free units, a carry of 4 and 25 requested, it eats min(30 - 4, 25) =
        /// 25; the carry becomes 29, 2 units are spent and 9 is carried over.
        /// </summary>
        public void ConsumeFood(ref int consumeWeight, ActiveAnimal activeAnimal)
        {
            Inventory IInventoryView = (Inventory)parent.GetInventory();
            var inventoryContent = IInventoryView.GetAllowedResourceContent();
            AnimalAsset animalAsset = AnimalManager.instance.animalFactory.GetAnimalAsset(activeAnimal.animalName);
            int tempAmount = consumeWeight;
            foreach (var item in animalAsset.feederFillConsumption)
            {
                if (inventoryContent.TryGetValue(item, out Resource res))
                {
                    int weightPerKg = res.GetWeightPerUnit();
                    int freeAmount = res.GetFreeAmount();
                    if (freeAmount != 0)
                    {
                        // Spends whole units that the carry already covers, capped at the free
                        // amount, before new eating is counted.
                        if (eatenWeightPart > weightPerKg)
                        {
                            int extraEaten = eatenWeightPart / weightPerKg;
                            extraEaten = Mathf.Min(extraEaten, freeAmount);
                            var ticket = IInventoryView.ReserveResource(res.GetResourceName(), extraEaten, activeAnimal);
                            IInventoryView.SpendResources(ticket);
                            freeAmount -= extraEaten;
                            eatenWeightPart -= extraEaten * weightPerKg;
                        }

                        int freeWeight = freeAmount * weightPerKg;
                        if (freeWeight > 0)
                        {
                            freeWeight -= eatenWeightPart;
                            int amountToEatAtMost = Mathf.Min(freeWeight, tempAmount);
                            tempAmount -= amountToEatAtMost;
                            eatenWeightPart += amountToEatAtMost;
                            int amountEaten = eatenWeightPart / weightPerKg;
                            // Only whole units are spent from the inventory; the remainder stays
                            // in the carry for the next call or resource.
                            eatenWeightPart %= weightPerKg;
                            if (amountEaten > 0)
                            {
                                var ticket = IInventoryView.ReserveResource(res.GetResourceName(), amountEaten, activeAnimal);
                                IInventoryView.SpendResources(ticket);
                            }


                            if (tempAmount == 0)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            // When the feed runs out, tempAmount is left over and the reported amount is lower
            // than the request.
            consumeWeight = consumeWeight - tempAmount;
        }

        private void OnInventoryChange()
        {
            // Keeps the fill-level sprite in step with every inventory change.
            RefreshSprite();
        }

        /// <summary>
        /// True for any resource with a positive amount other than Straw, whether or not it is feed
        /// for the assigned type.
        /// </summary>
        public bool HasNonStrawFood()
        {
            foreach (var item in ((Inventory)parent.GetInventory()).GetAllowedResourceContent())
            {
                if (item.Value.GetAmount() > 0)
                {
                    if (item.Key != ResourceName.Straw)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
