/*
 * Runs a stables zone by combining an animal zone for five animal kinds with a resource production
 * tracker built from the zone asset. Fourteen goals cover taming, relocating, feeding, grooming,
 * milking, shearing and egg collection, plus butter and cheese production with the Stablehands
 * work group. The IAnimalZone methods forward to the animal zone, and the IResourceProductionZone
 * methods forward to the tracker. Saving wraps both parts' data into one JSON object, and loading
 * and binding restore the animal zone before the tracker.
 */
using System.Collections.Generic;
using UnityEngine;


namespace ZoneBehaviors {
    [System.Serializable]
    public class StablesBehaviorSaveData : ISerializableItem {
        /// <summary>
        /// Both parts share one JSON object, so each part's data sits under its own field name.
        /// </summary>
        public AnimalZoneSaveData animalZoneSaveData;
        public ZoneResourceProductionTrackerSaveData resourceSaveData;
    }
    public class StablesBehavior : ZoneBehavior, IAnimalZone, IResourceProductionZone {
        /// <summary>
        /// These fields are public, so other code can reach them directly as well as through
        /// GetAnimalZone and GetProductionTracker.
        /// </summary>
        public AnimalZone animalZone;
        public ZoneResourceProductionTracker resourceProductionZone;

        public StablesBehavior(Zone parent) {
            this.parent = parent;
            this.resourceProductionZone = new ZoneResourceProductionTracker(parent.GetZoneAsset().resourceProduction, parent);

            // The animal names handed to the animal zone: Horse, Cow, Pig, Sheep and Chicken.
            this.animalZone = new AnimalZone(new List<AnimalName>() { AnimalName.Horse, AnimalName.Cow, AnimalName.Pig, AnimalName.Sheep, AnimalName.Chicken }, parent);
            this.goals = new List<AIGoal>() {
                new GProducePrioritisedResourceWithWorkGroup(parent, ResourceName.Butter, WorkGroupName.Stablehands, false),
                new GProducePrioritisedResourceWithWorkGroup(parent, ResourceName.Cheese, WorkGroupName.Stablehands, false),
                new GTameHorse(parent),
                new GRelocateAnimal(parent),
                new GRelocateAnimalPrioritized(parent),
                new GFillFeederWithWorkGroup(parent, WorkGroupName.Stablehands),
                new GProduceEggsWithWorkGroup(parent, WorkGroupName.Stablehands),
                new GGroom(parent),
                new GTameChicken(parent),
                new GTameCow(parent),
                new GTameSheep(parent),
                new GTamePig(parent),
                new GMilkCow(parent),
                new GShearSheep(parent),
            };
        }

        public override void TargetableAddedToZone(IAITargetable targetable) {
        }

        public override void TargetableRemovedFromZone(IAITargetable targetable) {
        }

        protected override string SerializeSpecific() {
            StablesBehaviorSaveData stableSaveData = new StablesBehaviorSaveData();
            // Each cast expects Serialize to return exactly that save-data type; a different type
            // throws InvalidCastException.
            stableSaveData.animalZoneSaveData = (AnimalZoneSaveData)animalZone.Serialize();

            stableSaveData.resourceSaveData = (ZoneResourceProductionTrackerSaveData)resourceProductionZone.Serialize();

            return JsonUtility.ToJson(stableSaveData);
        }
        protected override void LoadSaveDataSpecific(string jsonData) {
            StablesBehaviorSaveData saveData = JsonUtility.FromJson<StablesBehaviorSaveData>(jsonData);
            // Each part's enumerator is advanced once, with the animal zone before the tracker.
            animalZone.LoadSaveData(saveData.animalZoneSaveData).MoveNext();
            resourceProductionZone.LoadSaveData(saveData.resourceSaveData).MoveNext();
        }

        protected override void BindSaveDataSpecific(string jsonData) {
            StablesBehaviorSaveData saveData = JsonUtility.FromJson<StablesBehaviorSaveData>(jsonData);
            // Binding follows the same order as loading.
            animalZone.BindSaveData(saveData.animalZoneSaveData).MoveNext();
            resourceProductionZone.BindSaveData(saveData.resourceSaveData).MoveNext();
        }

        //ANIMAL ZONE
        public AnimalZone GetAnimalZone() {
            return animalZone;
        }
        public void AddAnimal(ActiveAnimal activeAnimal) {
            // Passes the parent zone along; RemoveAnimal passes only the animal.
            animalZone.AddAnimal(activeAnimal, parent);
        }
        public void RemoveAnimal(ActiveAnimal activeAnimal) {
            animalZone.RemoveAnimal(activeAnimal);
        }
        public OnAnimalChangedEvent GetOnMaxChangedEvent() {
            // Returns the event object itself, so listeners that callers add attach to the animal
            // zone's own event.
            return animalZone.OnMaxValueChanged;
        }
        public OnCurrentOrMaxChangedEvent OnCurrentOrMaxChangedEvent() {
            // Also returns the animal zone's event instance rather than a copy of its listeners.
            return animalZone.OnCurrentOrMaxChangedEvent;
        }
        public List<ActiveAnimal> GetAnimalsInZone() {
            return animalZone.GetAnimalsInZone();
        }
        public List<ActiveAnimal> GetAnimalsInZone(AnimalName animalName) {
            return animalZone.GetAnimalsInZone(animalName);
        }
        public int GetNumAnimalsInZone(AnimalName animalName) {
            // Counts by building the list for that name, so it always equals
            // GetAnimalsInZone(animalName).Count.
            return animalZone.GetAnimalsInZone(animalName).Count;
        }
        public int GetNumAnimalsInZone() {
            // The total across all names comes from the animal zone's own count, not from summing
            // the lists.
            return animalZone.GetNumAnimalsInZone();
        }
        public int GetMaxInZone(AnimalName animalName) {
            return animalZone.GetMaxInZone(animalName);
        }

        //ZONE RESOURCE PRODUCTION
        public float GetTargetRatio(ResourceName resourceName) {
            return resourceProductionZone.GetTargetRatio(resourceName);
        }

        public float GetAmountToTotalRatio(ResourceName resourceName, int executionCounter = 0) {
            return resourceProductionZone.GetAmountToTotalRatio(resourceName, executionCounter);
        }

        public int GetAmount(ResourceName resourceName) {
            return resourceProductionZone.GetAmount(resourceName);
        }

        public bool AddAmount(ResourceName resourceName, int amount) {
            // The bool result comes directly from the tracker; this class adds no checks.
            return resourceProductionZone.AddAmount(resourceName, amount);
        }
        public bool RemoveAmount(ResourceName resourceName, int amount) {
            return resourceProductionZone.RemoveAmount(resourceName, amount);
        }

        public ZoneResourceProductionTracker GetProductionTracker() {
            return resourceProductionZone;
        }
    }
}
