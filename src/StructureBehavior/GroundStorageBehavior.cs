/*
 * Drives a floor storage spot that shows what it holds. It draws a pile sprite scaled to the fill
 * level and, when empty, a sign icon for auto mode or for the one resource it is restricted to.
 * The constructor builds both sprite objects as children of the structure's graphics and listens
 * for inventory changes; OnInventoryChange finds the held resource and RefreshSprite draws it.
 * After loading, it also plays drop and pickup sounds chosen by the type of resources added or
 * removed. Mode and restriction are saved, while the held resource is recomputed from the
 * inventory.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace StructureBehavior
{
	[System.Serializable]
	public class GroundStorageBehaviorSaveData : ISerializableItem
	{
		public bool isAuto;
		public int allowedResourceID;
	}
	
	public class GroundStorageBehavior : IStructureBehavior, ISerializable
	{
		private Structure parent;
		
		private bool isAuto = true;
		/// <summary>
		/// The first resource with a positive amount, or null when empty. It is rebuilt on each
		/// inventory change and not saved.
		/// </summary>
		private Resource contentResource;
		/// <summary>
		/// The resource the spot is limited to. In auto mode it follows whatever is held, so the
		/// last held resource stays set after the spot empties.
		/// </summary>
		private ResourceName restrictedResource;

		private SpriteRenderer groundResourceSpriteRenderer;
		private SpriteRenderer iconSpriteRenderer;
		
		private Inventory parentInv;
		
		public GroundStorageBehavior(Structure parent)
		{
			this.parent = parent;
			
			// Set ground resource indication sprite component
			GameObject groundContents = new GameObject("Ground Resource");
			groundContents.transform.parent = parent.GetGraphicsTransform();

			// Both child sprites get a small negative z offset, use the Content sorting layer at
			// order 13, and are drawn with the structure material.
			groundContents.transform.localPosition = new Vector3(0f, 0f, -0.0001f);
			
			groundResourceSpriteRenderer = groundContents.AddComponent<SpriteRenderer>();
			groundResourceSpriteRenderer.sortingLayerName = "Content";
			groundResourceSpriteRenderer.sortingOrder = 13;
			groundResourceSpriteRenderer.material = BuildManager.instance.GetStructureMaterial();

			// Set sign icon sprite component
			GameObject iconController = new GameObject("Sign Icon");
			iconController.transform.parent = parent.GetGraphicsTransform();
			// The icon sits slightly off centre at three-quarter scale.
			iconController.transform.localPosition = new Vector3(0.075f, -0.02f, -0.0001f);
			iconController.transform.localScale = new Vector3(0.75f, 0.75f, 1f);
			
			iconSpriteRenderer = iconController.AddComponent<SpriteRenderer>();
			iconSpriteRenderer.sortingLayerName = "Content";
			iconSpriteRenderer.sortingOrder = 13;
			iconSpriteRenderer.material = BuildManager.instance.GetStructureMaterial();

			parentInv = parent.GetInventory() as Inventory;
			
			// Structures without a concrete Inventory get no listeners, so their sprite changes
			// only through the mode setters.
			if (parentInv != null)
			{
				parentInv.OnInventoryContentChange.AddListener(OnInventoryChange);
			}
		}

		public ISerializableItem Serialize()
		{
			GroundStorageBehaviorSaveData data = new GroundStorageBehaviorSaveData();
			data.isAuto = isAuto;
			// The enum is stored as its int value and cast back in LoadSaveData.
			data.allowedResourceID = (int) restrictedResource;

			StructureBehaviorSaveData saveData = new StructureBehaviorSaveData();
			saveData.behaviorSaveDataAsJSON = JsonUtility.ToJson(data);

			return saveData;
		}

		public IEnumerator LoadSaveData(ISerializableItem saveData)
		{
			GroundStorageBehaviorSaveData data = JsonUtility.FromJson<GroundStorageBehaviorSaveData>(((StructureBehaviorSaveData) saveData).behaviorSaveDataAsJSON);

			isAuto = data.isAuto;
			restrictedResource = (ResourceName) data.allowedResourceID;
			
			yield break;
		}
		
		public IEnumerator BindSaveData(ISerializableItem saveData)
		{
			yield break;
		}
		
		public void InitData() {}
		public IEnumerator AfterLoadingFinished()
		{
			if (parentInv != null)
			{
				// Sound listeners are attached here rather than in the constructor; OnDestroy
				// removes them together with the content listener.
				parentInv.GetOnResourcesAddedEvent().AddListener(PlaySFXOnResourceAdded);
				parentInv.GetOnResourcesSpentEvent().AddListener(PlaySFXOnResourceRemoved);
			}
			OnInventoryChange(); // not necessary but makes it more consistent in case of unexpected inventory changes
			yield break;
		}
		
		/// <summary>
		/// Chooses one drop sound per batch. A lone money entry plays the coin sound, a batch of
		/// one resource type plays that type's sound, and mixed or unlisted types play the general
		/// sound. Commodity shares the material sound and potions share the drink sound. An empty
		/// list leaves the type Undefined and plays the general sound.
		/// </summary>
		public void PlaySFXOnResourceAdded(List<ResourceCostTuple> added)
		{
			ResourceType curType = ResourceType.Undefined;
			bool sameType = true;
			if (added.Count == 1 && added[0].first == ResourceName.Money)
			{
				parent.PlaySFX(new SFXData(SFXName.Drop_Coin, 0, 0));
			}
			else
			{
				foreach (ResourceCostTuple tuple in added)
				{
					ResourceType thisType = EconomyManager.instance.GetResourceType(tuple.first);

					// The first entry fixes the type, and the loop stops at the first entry of
					// another type.
					if (curType == ResourceType.Undefined)
					{
						curType = thisType;
					}
					else if (curType != thisType)
					{
						sameType = false;
						break;
					}
				}
				
				if (sameType)
				{
					if (curType == ResourceType.Drink)
					{
						parent.PlaySFX(new SFXData(SFXName.Drop_Drink, 0, 0));
					}
					else if (curType == ResourceType.Equipment)
					{
						parent.PlaySFX(new SFXData(SFXName.Drop_Equipment, 0, 0));
					}
					else if (curType == ResourceType.Commodity)
					{
						parent.PlaySFX(new SFXData(SFXName.Drop_Material, 0, 0));
					}
					else if (curType == ResourceType.Material)
					{
						parent.PlaySFX(new SFXData(SFXName.Drop_Material, 0, 0));
					}
					else if (curType == ResourceType.Food)
					{
						parent.PlaySFX(new SFXData(SFXName.Drop_Food, 0, 0));
					}
					else if (curType == ResourceType.Potions)
					{
						parent.PlaySFX(new SFXData(SFXName.Drop_Drink, 0, 0));
					}
					else
					{
						parent.PlaySFX(new SFXData(SFXName.Drop_General, 0, 0));
					}
				}
				else // multiple types
				{
					parent.PlaySFX(new SFXData(SFXName.Drop_General, 0, 0));
				}
			}
		}
		/// <summary>
		/// Mirrors PlaySFXOnResourceAdded for pickups, keyed by the removed dictionary. A
		/// dictionary holding only money plays the coin pickup, a single type plays its pickup
		/// sound, and anything else plays the general pickup.
		/// </summary>
		public void PlaySFXOnResourceRemoved(Dictionary<ResourceName, int> removed)
		{
			ResourceType curType = ResourceType.Undefined;
			bool sameType = true;

			if (removed.Count == 1 && removed.ContainsKey(ResourceName.Money))
			{
				parent.PlaySFX(new SFXData(SFXName.Pickup_Coin, 0, 0));
			}
			else
			{
				foreach (var kvp in removed)
				{
					ResourceType thisType = EconomyManager.instance.GetResourceType(kvp.Key);

					if (curType == ResourceType.Undefined)
					{
						curType = thisType;
					}
					else if (curType != thisType)
					{
						sameType = false;
						break;
					}
				}
				
				if (sameType)
				{
					if (curType == ResourceType.Drink)
					{
						parent.PlaySFX(new SFXData(SFXName.Pickup_Drink, 0, 0));
					}
					else if (curType == ResourceType.Equipment)
					{
						parent.PlaySFX(new SFXData(SFXName.Pickup_Equipment, 0, 0));
					}
					else if (curType == ResourceType.Commodity)
					{
						parent.PlaySFX(new SFXData(SFXName.Pickup_Material, 0, 0));
					}
					else if (curType == ResourceType.Material)
					{
						parent.PlaySFX(new SFXData(SFXName.Pickup_Material, 0, 0));
					}
					else if (curType == ResourceType.Food)
					{
						parent.PlaySFX(new SFXData(SFXName.Pickup_Food, 0, 0));
					}
					else if (curType == ResourceType.Potions)
					{
						parent.PlaySFX(new SFXData(SFXName.Pickup_Drink, 0, 0));
					}
					else
					{
						parent.PlaySFX(new SFXData(SFXName.Pickup_General, 0, 0));
					}
				}
				else // multiple types
				{
					parent.PlaySFX(new SFXData(SFXName.Pickup_General, 0, 0));
				}
			}
		}

		public Resource GetContentResource()
		{
			return contentResource;
		}

		/// <summary>
		/// Lists the resources the inventory allows, which are the choices for restricted mode.
		/// </summary>
		public List<ResourceName> GetViableResources()
		{
			return parent.GetInventory().GetAllowedResources();
		}
		public ResourceName GetRestrictedResource()
		{
			return restrictedResource;
		}

		public bool IsAuto()
		{
			return isAuto;
		}
		
		/// <summary>
		/// Switching to restricted mode neither moves nor rejects current contents;
		/// HasWrongResources reports when they differ.
		/// </summary>
		public void SetRestrictedMode(ResourceName restrictedResource)
		{
			this.restrictedResource = restrictedResource;
			isAuto = false;
			RefreshSprite();
		}
		public void SetAutoMode()
		{
			isAuto = true;
			RefreshSprite();
		}

		public string GetUIBehaviorDetailText()
		{
			return LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName);
		}
		
		public void OnInventoryChange()
		{
			// Find settings resource from inventory contents
			contentResource = null;
			// Takes the first entry with a positive amount, so when several resources are present
			// the choice follows the dictionary's enumeration order.
			foreach (KeyValuePair<ResourceName, Resource> entry in (parent.GetInventory() as Inventory).GetExistingResourceContent())
			{
				if (entry.Value.GetAmount() > 0)
				{
					contentResource = entry.Value;
					break;
				}
			}
			
			if (contentResource != null && isAuto) // In case we want to display this icon later.
			{
				restrictedResource = contentResource.GetResourceName();
			}

			RefreshSprite();
		}

		public void RefreshSprite()
		{
			// Empty: hide the pile and show the sign, either the auto-storage icon or the
			// restricted resource's icon.
			if (contentResource == null)
			{
				parent.SetSetID(0);
				groundResourceSpriteRenderer.sprite = null;

				if (isAuto)
				{
					iconSpriteRenderer.sprite = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.AutoStorage);
				}
				else
				{
					iconSpriteRenderer.sprite = EconomyManager.instance.GetResourceIcon(restrictedResource);
				}
			}
			else
			{
				parent.SetSetID(1);
				iconSpriteRenderer.sprite = null;
				
				// Resources without ground sprites leave the pile sprite as it was.
				if (contentResource.GetGroundSprites() == null || contentResource.GetGroundSprites().Length == 0)
				{
					return;
				}

				float fillRatio = (parent.GetInventory() as Inventory).GetContentToCapacityRatio();
				if (fillRatio < 0f)
				{
					fillRatio = 0f;
				}
				if (fillRatio == 0f)
				{
					groundResourceSpriteRenderer.sprite = contentResource.GetGroundSprites()[0];
				}
					
				if (fillRatio >= 1f)
				{
					groundResourceSpriteRenderer.sprite = contentResource.GetGroundSprites()[contentResource.GetGroundSprites().Length-1];
				}
				else
				{
					// Example: 5 ground sprites at fill 0.6 give index (int)(0.6 × 4) = 2.
					// Negative ratios were clamped to 0, and a ratio of 1 or more shows the last
					// sprite.
					groundResourceSpriteRenderer.sprite = contentResource.GetGroundSprites()[(int)(fillRatio*(contentResource.GetGroundSprites().Length - 1))];
				}
			}
		}

		public void OnDestroy()
		{
			((Inventory) parent.GetInventory()).OnInventoryContentChange.RemoveListener(OnInventoryChange);
			((Inventory) parent.GetInventory()).GetOnResourcesAddedEvent().RemoveListener(PlaySFXOnResourceAdded);
			((Inventory) parent.GetInventory()).GetOnResourcesSpentEvent().RemoveListener(PlaySFXOnResourceRemoved);
		}

		public void Occupy(AIAgent AIAgent) {}
		public void Leave(AIAgent AIAgent) {}

		public void OnAddedToFamily(ActiveOrganization activeOrganization)
		{
			
		}
		public void OnRemovedFromFamily(ActiveOrganization activeOrganization, Zone oldZone)
		{
			
		}

		public Structure GetStructure()
		{
			return parent;
		}

		/// <summary>
		/// True only in restricted mode when something is held that is not the chosen resource;
		/// auto mode never reports wrong contents.
		/// </summary>
		public bool HasWrongResources()
		{
			return !isAuto && GetContentResource() != null && !(GetRestrictedResource() == GetContentResource().GetResourceName());
		}

	}
}
