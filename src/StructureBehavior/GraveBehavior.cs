/*
 * Tracks who lies in a grave and when it was last cleaned, and shows one of three sprites: empty,
 * occupied, or in need of cleaning. The occupant is learned from the first corpse buried; every
 * later burial or Clean call only resets the cleaning time. A minute-tick listener refreshes the
 * sprite so the dirty state appears on its own once enough time passes. The grave registers with
 * ClergyManager after loading and leaves it on destroy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace StructureBehavior
{
	public class GraveBehaviourSaveData : ISerializableItem
	{
		public int npcID; // -1 meaning empty
		public uint lastCleanedTimestamp;
	}
	
	public class GraveBehavior : IStructureBehavior, ISerializable
	{
		private Structure parent;
		private uint lastCleanedTimestamp;
		public BaseNPC buriedNPC;

		public GraveBehavior(Structure parent)
		{
			this.parent = parent;
			GameManager.instance.onMinuteTick.AddListener(OnMinuteTick);
		}
		
		public ISerializableItem Serialize()
		{
			StructureBehaviorSaveData saveData = new StructureBehaviorSaveData();
			GraveBehaviourSaveData behaviorSaveData = new GraveBehaviourSaveData();

			behaviorSaveData.npcID = buriedNPC != null ? buriedNPC.id : -1;
			behaviorSaveData.lastCleanedTimestamp = lastCleanedTimestamp;

			saveData.behaviorSaveDataAsJSON = JsonUtility.ToJson(behaviorSaveData);
			return saveData;
		}

		public IEnumerator LoadSaveData(ISerializableItem saveData)
		{
			GraveBehaviourSaveData data = (GraveBehaviourSaveData) JsonUtility.FromJson(((StructureBehaviorSaveData) saveData).behaviorSaveDataAsJSON, typeof(GraveBehaviourSaveData));
			lastCleanedTimestamp = data.lastCleanedTimestamp;
			yield break;
		}
		public IEnumerator BindSaveData(ISerializableItem saveData)
		{
			GraveBehaviourSaveData data = (GraveBehaviourSaveData) JsonUtility.FromJson(((StructureBehaviorSaveData) saveData).behaviorSaveDataAsJSON, typeof(GraveBehaviourSaveData));
			if (data.npcID != -1)
			{
				// The NPC is looked up by ID here, while LoadSaveData restores only the timestamp.
				buriedNPC = NPCManager.instance.baseNPCDB.GetItemByID(data.npcID);
			}
			yield break;
		}
		
		public void InitData() {}
		public IEnumerator AfterLoadingFinished()
		{
			ClergyManager.instance.OnGraveAdded(this);
			
			if (lastCleanedTimestamp == 0 && !IsGraveEmpty())
			{
				Clean(); // fixes older savestates without a cleaning timestamp
			}
			RefreshSprite();
			yield break;
		}
		
		public bool IsGraveEmpty()
		{
			return buriedNPC == null;
		}

		public void BuryCorpse(Corpse corpse)
		{
			// Only the first corpse sets the occupant, stamps the time and notifies ClergyManager;
			// Clean and RefreshSprite run on every call.
			if (buriedNPC == null)
			{
				buriedNPC = (BaseNPC) corpse.mortalBase; // current behavior is to only find out about the buried person when a corpse arrives in the grave, at that point the dead person can be identified.
				lastCleanedTimestamp = GameManager.instance.GetWorldTime();
				ClergyManager.instance.OnCorpseBuried(this);
			}

			Clean();
			RefreshSprite();
		}

		public string GetUIBehaviorDetailText()
		{
			// Occupied graves show the death year and the full name with title on two lines; empty
			// ones show the structure name.
			return buriedNPC != null ? WorldTime.GetWorldYearNumber(buriedNPC.deathTimestamp) + "\r\n" + buriedNPC.GetFullNameWithTitle() : LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName);
		}

		/// <summary>
		/// Dirty wins over occupied: set 2 when IsNotClean, else set 1 for an occupant, else set 0.
		/// Empty graves never show set 2 because IsNotClean requires an occupant.
		/// </summary>
		public void RefreshSprite()
		{
			if (IsNotClean())
			{
				parent.SetSetID(2);
			}
			else if(!IsGraveEmpty())
			{
				parent.SetSetID(1);
			}
			else
			{
				parent.SetSetID(0);
			}
		}

		public void OnDestroy()
		{
			ClergyManager.instance.OnGraveRemoved(this);
			GameManager.instance.onMinuteTick.RemoveListener(OnMinuteTick);
		}
		public void Occupy(AIAgent AIAgent) {}
		public void Leave(AIAgent AIAgent) {}

		public void OnAddedToFamily(ActiveOrganization activeOrganization)
		{
			
		}
		public void OnRemovedFromFamily(ActiveOrganization activeOrganization, Zone oldZone)
		{
			
		}

		public bool IsNotClean()
		{
			return !IsGraveEmpty() && WorldTime.TimestampIsDeltaTimeAgo(GameManager.instance.GetWorldTime(), lastCleanedTimestamp, 345600u); // check if grave needs attention (not cleaned for 4 days)
		}

		public void Clean()
		{
			lastCleanedTimestamp = GameManager.instance.GetWorldTime();
			RefreshSprite();
		}

		public Structure GetStructure()
		{
			return parent;
		}
		
		/// <summary>
		/// Runs on every minute tick, so the switch to set 2 appears without any other event.
		/// </summary>
		public void OnMinuteTick(uint hour, uint deltaHour)
		{
			RefreshSprite();
		}
	}
}
