/*
 * Gives a structure an on/off state and, when it has an inventory, a has-content state. These
 * states map to animation sets, an optional animation and an optional sound. Structures whose
 * asset has a positive heat temperature act as heat sources and raise an event each time the state
 * is toggled. Writing tables in a library zone register with ClergyManager as they join or leave
 * an organization. The structure can also be limited to producing one resource.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace StructureBehavior
{
	[System.Serializable]
	public class InteractiveStructureBehaviorSaveData  : ISerializableItem
	{
		public bool hasContent;
		public bool isActive;
		public int restrictedContentResource;
		public bool hasRestrictedContentResource;
	}

	public class InteractiveStructureBehavior : IStructureBehavior, ISerializable, IHeatSource
	{
		private Structure parent;
		private bool activeStateIsAnimated;
		private bool hasContent;
		private bool isActive;
		/// <summary>
		/// Fixed at construction; structures without an inventory use a two-set scheme in
		/// RefreshSprite.
		/// </summary>
		private bool hasInventory;
		private HeatSourceChangedEvent heatSourceChanged;

		// This is just needed for ritual chapters that should only produce certain products
		private ResourceName restrictedContentResource;
		/// <summary>
		/// Decides whether restrictedContentResource applies at all. RemoveProduceContext clears
		/// only this flag and leaves the old resource value in place.
		/// </summary>
		private bool hasRestrictedContentResource;
		private SFXData onActiveSFX;
		private bool isHeatSource;

		public InteractiveStructureBehavior(Structure parent, bool activeStateIsAnimated, SFXData onActiveSFX = null)
		{
			this.activeStateIsAnimated = activeStateIsAnimated;
			this.parent = parent;
			this.onActiveSFX = onActiveSFX;
			hasInventory = parent.GetInventory() != null;
			heatSourceChanged = new HeatSourceChangedEvent();
			// A positive temperature on the asset makes this a heat source for the object's
			// lifetime.
			isHeatSource = parent.GetStructureAsset().heatSourceTemperature > 0;

			if (hasInventory)
			{
				((Inventory) parent.GetInventory()).OnInventoryContentChange.AddListener(OnInventoryChange);
			}
		}
		public ISerializableItem Serialize()
		{
			StructureBehaviorSaveData saveData = new StructureBehaviorSaveData();
			InteractiveStructureBehaviorSaveData behaviorSaveData = new InteractiveStructureBehaviorSaveData();
			behaviorSaveData.hasContent = hasContent;
			behaviorSaveData.isActive = isActive;
			behaviorSaveData.restrictedContentResource = (int) restrictedContentResource;
			behaviorSaveData.hasRestrictedContentResource = hasRestrictedContentResource;
			saveData.behaviorSaveDataAsJSON = JsonUtility.ToJson(behaviorSaveData);
			return saveData;
		}
		
		public IEnumerator LoadSaveData(ISerializableItem saveData)
		{
			InteractiveStructureBehaviorSaveData data = (InteractiveStructureBehaviorSaveData) JsonUtility.FromJson(((StructureBehaviorSaveData) saveData).behaviorSaveDataAsJSON, typeof(InteractiveStructureBehaviorSaveData));
			hasContent = data.hasContent;
			isActive = data.isActive;
			restrictedContentResource = (ResourceName) data.restrictedContentResource;
			hasRestrictedContentResource = data.hasRestrictedContentResource;
			yield break;
		}
		
		public IEnumerator BindSaveData(ISerializableItem saveData)
		{
			yield break;
		}
		
		public void InitData()
		{
			hasContent = false;
		}
		/// <summary>
		/// Sets the sprite from the loaded flags; hasContent comes from the save and is not
		/// recomputed from the inventory here.
		/// </summary>
		public IEnumerator AfterLoadingFinished()
		{
			RefreshSprite();
			yield break;
		}

		public string GetUIBehaviorDetailText()
		{
			return LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName);
		}

		/// <summary>
		/// Sets the state, starts or stops the optional sound, notifies heat listeners and redraws.
		/// For heat sources the event fires on every call, even when the state did not change.
		/// </summary>
		public void ToggleActiveState(bool val)
		{
			isActive = val;

			if (val && onActiveSFX != null)
			{
				parent.PlaySFX(onActiveSFX);
			}
			if (!val && onActiveSFX != null)
			{
				parent.StopSFX();
			}

			if (isHeatSource)
			{
				heatSourceChanged.Invoke(this);
            }
			
			RefreshSprite();
		}
		
		public Vector3Int GetPosInGrid()
		{
			return parent.GetPosInGrid();
		}
		public bool IsHeatSourceActive()
		{
			return isHeatSource && isActive;
		}
		public float GetHeatSourceTemperature()
		{
			return parent.GetStructureAsset().heatSourceTemperature;
		}
		public HeatSourceChangedEvent GetOnHeatSourceChangedEvent()
		{
			return heatSourceChanged;
		}
		
		public bool RequiresRefill()
		{
			return false;
		}
		public void Refill()
		{
			
		}
		public void TurnOn()
		{
			
		}
		public void TurnOff()
		{
			
		}
		
		public bool IsActive()
		{
			return isActive;
		}
		public bool HasContent()
		{
			return hasContent;
		}

		/// <summary>
		/// With an inventory: set 2 when active, 1 with content, 0 when empty. Without one: set 1
		/// when active, 0 otherwise. The animation runs only in the active state and only for
		/// structures built with activeStateIsAnimated.
		/// </summary>
		public void RefreshSprite()
		{
			if (hasInventory)
			{
				if (isActive)
				{
					parent.SetSetID(2);
					if (activeStateIsAnimated)
					{
						parent.ToggleAnimation(true);
					}
				}
				else if(hasContent)
				{
					parent.SetSetID(1);
					if (activeStateIsAnimated)
					{
						parent.ToggleAnimation(false);
					}
				}
				else
				{
					parent.SetSetID(0);
					if (activeStateIsAnimated)
					{
						parent.ToggleAnimation(false);
					}
				}
			}
			else if (isActive)
			{
				parent.SetSetID(1);
				if (activeStateIsAnimated)
				{
					parent.ToggleAnimation(true);
				}
			}
			else
			{
				parent.SetSetID(0);
				if (activeStateIsAnimated)
				{
					parent.ToggleAnimation(false);
				}
			}
		}

		public void OnDestroy()
		{
			// Remove actions from local events
			if (hasInventory)
			{
				((Inventory) parent.GetInventory()).OnInventoryContentChange.RemoveListener(OnInventoryChange);
			}
		}
		
		/// <summary>
		/// Recomputes hasContent from scratch; it is true as soon as any allowed resource has a
		/// positive amount.
		/// </summary>
		private void OnInventoryChange()
		{
			hasContent = false;
			foreach (KeyValuePair<ResourceName, Resource> entry in (parent.GetInventory() as Inventory).GetAllowedResourceContent())
			{
				if (entry.Value.GetAmount() > 0)
				{
					hasContent = true;
					break;
				}
			}
			RefreshSprite();
		}

		public void Occupy(AIAgent AIAgent) {}
		public void Leave(AIAgent AIAgent) {}

		public void OnAddedToFamily(ActiveOrganization activeOrganization)
		{
			// Only writing tables whose owning zone has library behaviour are registered.
			if (parent.GetStructureAsset().structureName == StructureName.WritingTable && parent.GetOwningZone().GetZoneBehaviour() is ZoneBehaviors.LibraryBehavior)
			{
				ClergyManager.instance.AddLibraryWritingTables(parent);
			}
		}

		public void OnRemovedFromFamily(ActiveOrganization activeOrganization, Zone oldZone)
		{
			// Checks the zone passed in as oldZone rather than the current owning zone, so a table
			// leaving a library is removed.
			if (parent.GetStructureAsset().structureName == StructureName.WritingTable && oldZone.GetZoneBehaviour() is ZoneBehaviors.LibraryBehavior)
			{
				ClergyManager.instance.RemoveLibraryWritingTables(parent);
			}
		}
		
		
		/// <summary>
		/// Without a restriction any resource may be produced; with one, only the matching
		/// resource.
		/// </summary>
		public bool CanProduceContext(ResourceName produceContextResource)
		{
			if (hasRestrictedContentResource)
			{
				if (produceContextResource != restrictedContentResource)
				{
					return false;
				}
			}
			return true;
		}

		public void SetProduceContext(ResourceName produceContextResource)
		{
			hasRestrictedContentResource = true;
			restrictedContentResource = produceContextResource;
		}

		public void RemoveProduceContext()
		{
			hasRestrictedContentResource = false;
		}
	}
}
