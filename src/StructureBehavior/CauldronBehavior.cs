/*
 * Runs a cauldron structure. Fill sets the FilledCauldron state, Cook sets Cooking, and Clear sets
 * Empty, and each of them redraws the sprite from the state and content type. The cauldron counts
 * as an active heat source only while cooking, and Cook and Clear raise the heat-source-changed
 * event. Meal ingredients are held apart from the state: AddMealIngredients stores one resource
 * and amount, and FinishCookingMealIngredients hands them to an NPC. Every field is saved as JSON
 * inside the generic wrapper and restored in LoadSaveData.
 */
namespace StructureBehavior
{
    using System.Collections.Generic;
    using UnityEngine;
    using Random = UnityEngine.Random;

    /// <summary>
    /// Enums are stored as ints so that JsonUtility can serialize them.
    /// </summary>
    [System.Serializable]
    public class CauldronBehaviorSaveData : ISerializableItem
    {
        public int state;
        public int contentType;
        public bool hasMealIngredients;
        public int storedIngredientMealResource;
        public int storedIngredientMealResourceAmount;
    }

    public class CauldronBehavior : IStructureBehavior, ISerializable, IHeatSource
    {
        private Structure parent;

        private ResourceName contentType;

        /// <summary>
        /// Drives both the sprite choice and whether the cauldron counts as a heat source.
        /// </summary>
        private CauldronState state;

        /// <summary>
        /// Created by the constructor and invoked by Cook and Clear.
        /// </summary>
        private HeatSourceChangedEvent heatSourceChanged;

        /// <summary>
        /// Meal ingredient data is independent of the cooking state. The flag also keeps the
        /// non-empty sprite while the state is Empty.
        /// </summary>
        private bool hasMealIngredients;
        private ResourceName storedIngredientMealResource;
        private int storedIngredientMealResourceAmount;

        public CauldronBehavior(Structure parent)
        {
            this.parent = parent;
            (parent.GetInventory() as Inventory).OnInventoryContentChange.AddListener(this.RefreshSprite);
            heatSourceChanged = new HeatSourceChangedEvent();
        }

        public ISerializableItem Serialize()
        {
            StructureBehaviorSaveData data = new StructureBehaviorSaveData();
            CauldronBehaviorSaveData innerData = new CauldronBehaviorSaveData();
            innerData.contentType = (int)this.contentType;
            innerData.state = (int)this.state;
            innerData.hasMealIngredients = this.hasMealIngredients;
            innerData.storedIngredientMealResource = (int)this.storedIngredientMealResource;
            innerData.storedIngredientMealResourceAmount = this.storedIngredientMealResourceAmount;
            data.behaviorSaveDataAsJSON = JsonUtility.ToJson(innerData);

            return data;
        }

        public System.Collections.IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            // Unwraps the JSON string produced by Serialize.
            CauldronBehaviorSaveData data = (CauldronBehaviorSaveData) JsonUtility.FromJson((saveData as StructureBehaviorSaveData).behaviorSaveDataAsJSON, typeof(CauldronBehaviorSaveData));

            // The content type goes through a conversion helper instead of the direct cast used
            // for the other enum fields.
            contentType = VersionPatchUtilities.ConvertCauldronContentType(data.contentType);

            state = (CauldronState)data.state;
            hasMealIngredients = data.hasMealIngredients;
            storedIngredientMealResource = (ResourceName)data.storedIngredientMealResource;
            storedIngredientMealResourceAmount = data.storedIngredientMealResourceAmount;
            yield break;
        }

        public System.Collections.IEnumerator BindSaveData(ISerializableItem saveData)
        {
            yield break;
        }

        public void InitData()
        {
            // A new cauldron starts Empty. The other fields keep their defaults.
            this.state = CauldronState.Empty;
        }

        public System.Collections.IEnumerator AfterLoadingFinished()
        {
            this.RefreshSprite();
            yield break;
        }

        public string GetUIBehaviorDetailText()
        {
            return LocalizationManager.GetDisplayName(this.parent.GetStructureAsset().structureName);
        }

        /// <summary>
        /// Overwrites the state and content whatever the prior state was, and always returns true.
        /// RefreshSprite has sets only for WaterCasket, Milk, Hops and Honey, so any other content
        /// keeps the previous sprite.
        /// </summary>
        public bool Fill(ResourceName type)
        {
            state = CauldronState.FilledCauldron;
            contentType = type;
            parent.PlaySFX(new SFXData(SFXName.Water_SplashIn));
            RefreshSprite();
            return true;
        }

        /// <summary>
        /// The state changes before the event fires, so listeners that query IsHeatSourceActive see
        /// true. The method always returns true.
        /// </summary>
        public bool Cook()
        {
            parent.PlaySFX(new SFXData(SFXName.Cooking_Cauldron, 0, 0, true));
            state = CauldronState.Cooking;
            RefreshSprite();
            heatSourceChanged.Invoke(this);
            return true;
        }

        /// <summary>
        /// Stops the structure's sound and fires the heat event with the state already Empty. The
        /// content type is left unchanged.
        /// </summary>
        public void Clear()
        {
            parent.StopSFX();
            state = CauldronState.Empty;
            RefreshSprite();
            heatSourceChanged.Invoke(this);
        }

        public CauldronState GetState()
        {
            return state;
        }

        public ResourceName GetContentType()
        {
            return contentType;
        }

        public int GetStoredIngredientMealResourceAmount()
        {
            return storedIngredientMealResourceAmount;
        }

        /// <summary>
        /// Maps state and content to a sprite set. Set 0 is empty with no inventory or meal
        /// ingredients, and set 1 is empty with either. Filled and cooking pairs are 2/3 for
        /// WaterCasket, 4/5 for Milk, 6/7 for Hops and 8/9 for Honey. Any other content leaves the
        /// set unchanged.
        /// </summary>
        public void RefreshSprite()
        {
            if (state == CauldronState.Empty)
            {
                if (parent.GetInventory().IsEmpty() == true && hasMealIngredients == false)
                {
                    parent.SetSetID(0);
                }
                else
                {
                    parent.SetSetID(1);
                }
            }
            else if (state == CauldronState.FilledCauldron)
            {
                if (contentType == ResourceName.WaterCasket)
                {
                    parent.SetSetID(2);
                }
                else if (contentType == ResourceName.Milk)
                {
                    parent.SetSetID(4);
                }
                else if (contentType == ResourceName.Hops)
                {
                    parent.SetSetID(6);
                }
                else if (contentType == ResourceName.Honey)
                {
                    parent.SetSetID(8);
                }
            }
            else if (state == CauldronState.Cooking)
            {
                if (contentType == ResourceName.WaterCasket)
                {
                    parent.SetSetID(3);
                }
                else if (contentType == ResourceName.Milk)
                {
                    parent.SetSetID(5);
                }
                else if (contentType == ResourceName.Hops)
                {
                    parent.SetSetID(7);
                }
                else if (contentType == ResourceName.Honey)
                {
                    parent.SetSetID(9);
                }
            }
        }

        public void OnDestroy()
        {
            (parent.GetInventory() as Inventory).OnInventoryContentChange.RemoveListener(this.RefreshSprite);
        }

        public void Occupy(AIAgent AIAgent)
        {

        }

        public void Leave(AIAgent AIAgent)
        {

        }

        public void OnAddedToFamily(ActiveOrganization activeOrganization)
        {

        }

        public void OnRemovedFromFamily(ActiveOrganization activeOrganization, Zone oldZone)
        {

        }

        public bool IsHeatSourceActive()
        {
            // Only the Cooking state counts as an active heat source.
            return state == CauldronState.Cooking;
        }

        public float GetHeatSourceTemperature()
        {
            // Temperature comes from the structure asset, not from the cauldron's state.
            return this.parent.GetStructureAsset().heatSourceTemperature;
        }

        public Vector3Int GetPosInGrid()
        {
            return this.parent.GetPosInGrid();
        }

        public HeatSourceChangedEvent GetOnHeatSourceChangedEvent()
        {
            return heatSourceChanged;
        }

        public bool RequiresRefill()
        {
            // The cauldron never asks for a refill, and Refill, TurnOn and TurnOff do nothing.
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

        public bool HasMealIngredients()
        {
            return hasMealIngredients;
        }

        public void FinishCookingMealIngredients(ActiveNPC npc)
        {
            // Copies the stored resource and amount to the NPC. Only the flag is cleared, so
            // GetStoredIngredientMealResourceAmount still returns the old amount afterwards.
            npc.carriedCookedResource = storedIngredientMealResource;
            npc.carriedCookedResourceAmount = storedIngredientMealResourceAmount;
            hasMealIngredients = false;
            RefreshSprite();
        }

        /// <summary>
        /// Overwrites any ingredients already stored instead of adding to them.
        /// </summary>
        public void AddMealIngredients(ResourceName storedMealResoruces, int amount)
        {
            storedIngredientMealResource = storedMealResoruces;
            storedIngredientMealResourceAmount = amount;
            hasMealIngredients = true;
            RefreshSprite();
        }
    }
}
