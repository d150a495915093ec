/*
 * Runs a feeding trough for herds. It holds straw in the parent structure's inventory, reports how
 * much food is left and whether a refill is due, and lets animals eat it by weight while the
 * inventory holds it in whole units. Weight that has been eaten but doesn't yet add up to a whole
 * unit carries over in eatenWeightPart; it is saved with the game and subtracted from the food
 * count. A herd can reserve the feeder, and the link is kept on both sides. The constructor and
 * OnDestroy add and remove the inventory listener and the world list entry as a pair.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace StructureBehavior
{
	public class ForestFeederBehavior : IStructureBehavior, ISerializable
	{
		private Structure parent;

		private int eatenWeightPart; // Weight that has already been eaten but not yet removed from the inventory

		private Herd reservingHerd;

		/// <summary>
		/// Resource names this feeder accepts and counts as food. The constructor adds only straw,
		/// and ConsumeFood reads straw directly.
		/// </summary>
		private List<ResourceName> consumedResources;

		public ForestFeederBehavior(Structure parent)
		{
			this.parent = parent;
			((Inventory) parent.GetInventory()).OnInventoryContentChange.AddListener(OnInventoryChange);
			consumedResources = new List<ResourceName> { ResourceName.Straw };

			WorldManager.instance.forestFeeders.Add(parent);
		}

		public ISerializableItem Serialize()
		{
			StructureBehaviorSaveData saveData = new StructureBehaviorSaveData();
			ForestFeederBehaviorSaveData behaviorSaveData = new ForestFeederBehaviorSaveData();

			behaviorSaveData.eatenWeightPart = eatenWeightPart;

			// No herdID is written when no herd holds the feeder, and BindSaveData only looks up
			// IDs above zero.
			if (reservingHerd != null) {
				behaviorSaveData.herdID = reservingHerd.GetNumID();
			}

			saveData.behaviorSaveDataAsJSON = JsonUtility.ToJson(behaviorSaveData);
			return saveData;
		}

		public IEnumerator LoadSaveData(ISerializableItem saveData)
		{
			ForestFeederBehaviorSaveData data = JsonUtility.FromJson<ForestFeederBehaviorSaveData>(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON);
			eatenWeightPart = data.eatenWeightPart;
			yield break;
		}
		public IEnumerator BindSaveData(ISerializableItem saveData)
		{
			ForestFeederBehaviorSaveData data = JsonUtility.FromJson<ForestFeederBehaviorSaveData>(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON);
			// The herd is resolved here from the herd database, while LoadSaveData restores only
			// the plain eaten weight.
			if (data.herdID > 0) {
				reservingHerd = AnimalManager.instance.herdDB.GetItemByID(data.herdID);
			}
			yield break;
		}

		public void InitData() {}
		public IEnumerator AfterLoadingFinished()
		{
			yield break;
		}

		public Structure GetStructure()
		{
			return parent;
		}

		public string GetUIBehaviorDetailText()
		{
			return LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName);
		}

		public void RefreshSprite()
		{
			IInventoryView inventory = parent.GetInventory();
			int totalWeight = inventory.GetTotalWeight();
			int capacity = inventory.GetCapacity();
			int totalSets = parent.GetNumAnimations();
			// Picks an animation set by fill level: set 0 when empty, the last set when exactly
			// full, and the sets in between spread evenly over partial fills.
			if (totalWeight == 0)
			{
				parent.SetSetID(0); // Empty
				return;
			}
			if (totalWeight == capacity)
			{
				parent.SetSetID(totalSets-1); // Full
				return;
			}
			// in between
			float contentCapacityRatio = (float) totalWeight / capacity;
			// Example: 5 sets, capacity 100 and weight 50 give 1 + (int)(0.5 × 3) = 2, so partial
			// fills map to sets 1 through totalSets − 2.
			parent.SetSetID(1 + (int) (contentCapacityRatio * (totalSets-2)));
		}
		public void OnUpdate() {}

		public void OnDestroy()
		{
			((Inventory) parent.GetInventory()).OnInventoryContentChange.RemoveListener(OnInventoryChange);
			WorldManager.instance.forestFeeders.Remove(parent);
		}
		public void Occupy(AIAgent AIAgent) {}
		public void Leave(AIAgent AIAgent) {}

		public void OnAddedToFamily(ActiveOrganization activeOrganization)
		{
			activeOrganization.forestFeedersCount++;
		}
		public void OnRemovedFromFamily(ActiveOrganization activeOrganization, Zone oldZone)
		{
			activeOrganization.forestFeedersCount--;
		}

		/// <summary>
		/// Sums the weight of every consumed resource present, reports the room left as
		/// refillWeight, and asks for a refill below a quarter full. Example: capacity 100 with 20
		/// straw gives refillWeight 80 and returns true, since 0.2 &lt; 0.25.
		/// </summary>
		public bool RequiresRefill(out float refillWeight)
		{
			IInventoryView inv = parent.GetInventory();
			int currentFoodWeight = 0;
			Dictionary<ResourceName, Resource> resDictionary = inv.GetAllowedResourceContent();
			foreach (ResourceName resourceName in consumedResources)
			{
				if (resDictionary.TryGetValue(resourceName, out Resource res))
				{
					currentFoodWeight += res.GetTotalWeight();
				}
			}
			refillWeight = inv.GetCapacity() - currentFoodWeight;
			
			return (float)currentFoodWeight / inv.GetCapacity() < 0.25f;
		}

		/// <summary>
		/// Counts the same food weight as RequiresRefill minus the partly eaten weight, so a unit
		/// that has been partly eaten counts only for its uneaten weight.
		/// </summary>
		public int GetFoodWeightAmount()
		{
			IInventoryView inv = parent.GetInventory();
			int currentFoodWeight = 0;
			Dictionary<ResourceName, Resource> resDictionary = inv.GetAllowedResourceContent();
			foreach (ResourceName resourceName in consumedResources)
			{
				if (resDictionary.TryGetValue(resourceName, out Resource res))
				{
					currentFoodWeight += res.GetTotalWeight();
				}
			}
			currentFoodWeight -= eatenWeightPart; // if straw has already been eaten but not removed from the inv, we don't want to count it
			return currentFoodWeight;
		}

		public bool HaveFood()
		{
			return GetFoodWeightAmount() > 0;
		}
		
		public List<ResourceName> GetResourcesForFilling()
		{
			return consumedResources;
		}
		/// <summary>
		/// Accepts a delivery only if every resource in it is one this feeder consumes and the
		/// combined weight still fits; that weight is the number of units times each resource's
		/// unit weight. Example: 90 of 100 used plus 3 straw at weight 5 gives 105, so the result
		/// is false. An empty delivery passes whenever the inventory isn't over capacity.
		/// </summary>
		public bool WantResources(Dictionary<ResourceName, int> resources)
		{
			List<ResourceName> fillList = GetResourcesForFilling();
			foreach (KeyValuePair<ResourceName, int> entry in resources)
			{
				if (!fillList.Contains(entry.Key)) // only accept what I used to have to consume. Otherwise I could theoretically refill with money.
				{
					return false;
				}
			}

			int weightToAdd = 0;
			Inventory inv = (Inventory) parent.GetInventory();
			foreach (KeyValuePair<ResourceName, int> entry in resources)
			{
				weightToAdd += entry.Value * EconomyManager.instance.GetResourceWeight(entry.Key);
			}

			if (inv.GetTotalWeight() + weightToAdd > inv.GetCapacity())
			{
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Lets an animal eat up to consumeWeight by weight. On return, consumeWeight holds the
		/// weight actually eaten, not what is left. Whole units are reserved and spent from the
		/// inventory as soon as the eaten weight adds up to them, and the remainder carries over in
		/// eatenWeightPart.
		/// </summary>
		public void ConsumeFood(ref int consumeWeight, ActiveAnimal activeAnimal)
		{
			Inventory inv = (Inventory) parent.GetInventory();
			Dictionary<ResourceName, Resource> resources = inv.GetAllowedResourceContent();
			int start = consumeWeight;
			
			// Only straw exists still, everything below will break if another resource is added. Optimally, food source would be a resource instead of a weight.
			Resource resource = resources[ResourceName.Straw];
			int weightPerUnit = resource.GetWeightPerUnit();
			int freeAmount = resource.GetFreeAmount(); // the building inventory doesn't care about max size because the feeder would never refill
			// Nothing to eat: start − consumeWeight is 0, so the caller sees no weight eaten.
			if (freeAmount == 0)
			{
				consumeWeight = start - consumeWeight;
				return;
			}
			
			if (eatenWeightPart > weightPerUnit) // we have leftover weight from something we already ate
			{
				int toRemove = eatenWeightPart % weightPerUnit;
				toRemove = Mathf.Min(toRemove, freeAmount);
				ResourceTicket ticket = inv.ReserveResource(resource.GetResourceName(), toRemove, activeAnimal);
				inv.SpendResources(ticket);
				freeAmount -= toRemove;
				eatenWeightPart -= toRemove * weightPerUnit;
			}

			int freeWeight = freeAmount * weightPerUnit;
			if (freeWeight > 0) // can we eat anything at all?
			{
				// Example: 3 free units of weight 10, eatenWeightPart 4 and a request of 15 give
				// freeWeight 30 − 4 = 26 and 15 eaten. eatenWeightPart becomes 19, so 1 unit is
				// spent, 9 carries over, and the caller gets 15 back.
				freeWeight -= eatenWeightPart;
				int eatenWeight = Mathf.Min(freeWeight, consumeWeight);
				consumeWeight -= eatenWeight;
				eatenWeightPart += eatenWeight;
				
				int eatenAmount = eatenWeightPart / weightPerUnit;
				eatenWeightPart = eatenWeightPart % weightPerUnit;
				
				if (eatenAmount > 0)
				{
					ResourceTicket ticket = inv.ReserveResource(resource.GetResourceName(), eatenAmount, activeAnimal);
					inv.SpendResources(ticket);
				}
			}
			consumeWeight = start - consumeWeight; // how much could have been removed
		}
		
		private void OnInventoryChange()
		{
			RefreshSprite();
		}

		public bool ReservedByHerd()
		{
			return reservingHerd != null;
		}
		/// <summary>
		/// Links both ways, so the herd is told about this feeder as well. LeaveFeeder undoes both
		/// sides and needs a reserving herd, since it calls into it without a null check.
		/// </summary>
		public void ReserveFeeder(Herd herd)
		{
			reservingHerd = herd;
			reservingHerd.SetForestFeeder(this);
		}
		public void LeaveFeeder()
		{
			reservingHerd.SetForestFeeder(null);
			reservingHerd = null;
		}
	}
}
