/*
 * Keeps an integer fill level between 0 and a capacity set in the constructor, and shows it by
 * switching the structure's sprite set to the level divided by animationRate, rounded up. Only the
 * level is saved and restored; capacity and rate are not part of the save data, and all other
 * structure hooks are empty.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace StructureBehavior
{
    /// <summary>
    /// JSON payload holding only the fill level, stored inside the generic structure save wrapper.
    /// </summary>
    [System.Serializable]
    public class BarrelBehaviorSaveData : ISerializableItem
    {
        public int filledLvl;
    }

    public class CoolingCasketBehavior : IStructureBehavior {
        private Structure parent;
        private int filledLvl;
        private int max;

        private int animationRate;

        public CoolingCasketBehavior(Structure parent, int animationRate, int maxCapacity)
        {
            this.parent = parent;
            filledLvl = 0;
            max = maxCapacity;
            this.animationRate = animationRate;
        }

        public ISerializableItem Serialize()
        {
            StructureBehaviorSaveData structureBehaviorSaveData = new StructureBehaviorSaveData();
            BarrelBehaviorSaveData barrelBehaviorSaveData = new BarrelBehaviorSaveData();
            
            barrelBehaviorSaveData.filledLvl = filledLvl;
            

            structureBehaviorSaveData.behaviorSaveDataAsJSON = JsonUtility.ToJson(barrelBehaviorSaveData);



            return structureBehaviorSaveData;
        }


        public IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            BarrelBehaviorSaveData barrelBehaviorSaveData = (BarrelBehaviorSaveData)JsonUtility.FromJson(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON, typeof(BarrelBehaviorSaveData));
            filledLvl = barrelBehaviorSaveData.filledLvl;

            yield break;
        }

        public IEnumerator BindSaveData(ISerializableItem saveData)
        {
            yield break;
        }

        public void InitData()
        {

        }
        public IEnumerator AfterLoadingFinished()
        {
            yield break;
        }
        public string GetUIBehaviorDetailText()
        {
            return LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName);
        }

        public int GetFillLevel()
        {
            return filledLvl;
        }

        /// <summary>
        /// Rejects the whole amount when it would exceed max, leaving the level unchanged. Example:
        /// animationRate 4 and a new level of 5 give sprite set ceil(1.25) = 2; level 0 gives set
        /// 0.
        /// </summary>
        public bool AddLevel(int amount)
        {
            if(filledLvl + amount > max)
            {
                return false;
            }
            filledLvl += amount;
            parent.SetSetID(Mathf.CeilToInt((filledLvl / (float)animationRate)));
            return true;
        }

        /// <summary>
        /// Rejects a removal that would go below zero, leaving the level unchanged; by default one
        /// unit is removed.
        /// </summary>
        public bool RemoveLevel(int amount = 1)
        {
            if (filledLvl - amount < 0)
            {
                return false;
            }
            filledLvl -= amount;
            parent.SetSetID(Mathf.CeilToInt((filledLvl / (float)animationRate)));
            return true;
        }

        public void RefreshSprite()
        {

        }
        public void OnDestroy()
        {            
            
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

        public void OnRemovedFromFamily(ActiveOrganization activeOrganization,Zone oldZone)
        {
            
        }
    }
}
