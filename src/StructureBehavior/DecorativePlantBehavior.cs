/*
 * Simulates a plant pot that, once planted, grows through levels on the game's minute tick, can
 * fall sick at random and is emptied if it stays sick too long. growthLvl 0 means empty and 1 to
 * maxGrowthlvl are growth stages, while sickness shows sprite set maxGrowthlvl + 1; every change
 * is pushed to the structure with SetSetID. The tick listener is added in AfterLoadingFinished and
 * removed in OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace StructureBehavior
{
    [System.Serializable]
    public class DecorativePlantBehaviorSaveData : ISerializableItem
    {
        public uint minutesGrowing;
        public int growthLvl;
        public bool sick;
        public uint sickTimer;
    }

    public class DecorativePlantBehavior : IStructureBehavior
    {
        private Structure parent;
        private uint minutesGrowing;
        private int growthLvl;
        private bool sick;
        private uint sickTimer;

        private uint growingTimeInMinutes = 1500;
        /// <summary>
        /// Replaced in the constructor by the animation count minus two, leaving one set for empty
        /// and one for sick; e.g. five animations give stages 1 to 3 and sick set 4.
        /// </summary>
        private int maxGrowthlvl = 3;

        public DecorativePlantBehavior(Structure structureParent)
        {
            parent = structureParent;
            maxGrowthlvl = structureParent.GetNumAnimations() - 2;
        }

        public ISerializableItem Serialize()
        {
            StructureBehaviorSaveData structureBehaviorSaveData = new StructureBehaviorSaveData();
            DecorativePlantBehaviorSaveData decorativePlantBehaviorSaveData = new DecorativePlantBehaviorSaveData();
            
            decorativePlantBehaviorSaveData.growthLvl = growthLvl;
            decorativePlantBehaviorSaveData.minutesGrowing = minutesGrowing;
            decorativePlantBehaviorSaveData.sick = sick;
            decorativePlantBehaviorSaveData.sickTimer = sickTimer;


            structureBehaviorSaveData.behaviorSaveDataAsJSON = JsonUtility.ToJson(decorativePlantBehaviorSaveData);
            return structureBehaviorSaveData;
        }
        public IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            DecorativePlantBehaviorSaveData decorativePlantBehaviorSaveData = (DecorativePlantBehaviorSaveData)JsonUtility.FromJson(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON, typeof(DecorativePlantBehaviorSaveData));
            
            minutesGrowing = decorativePlantBehaviorSaveData.minutesGrowing;
            // MakeSick runs before the saved timer and level are assigned, so the saved values
            // overwrite the ones it resets.
            if(decorativePlantBehaviorSaveData.sick)
            {
                MakeSick();
            }
            sickTimer = decorativePlantBehaviorSaveData.sickTimer;
            growthLvl = decorativePlantBehaviorSaveData.growthLvl;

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
            // The plant starts ticking only from here, and its sprite set is set from the loaded
            // growth level.
            GameManager.instance.onMinuteTick.AddListener(OnMinuteTickAction);
            parent.SetSetID(growthLvl);
            yield break;
        }
        public string GetUIBehaviorDetailText()
        {
            return LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName);
        }

        public Structure GetParent()
        {
            return parent;
        }

        public void Plant()
        {
            // Only an empty pot can be planted; planting clears sickness and growth time and shows
            // stage 1.
            if(growthLvl == 0)
            {
                growthLvl = 1;
                sick = false;
                sickTimer = 0;
                minutesGrowing = 0;
                parent.SetSetID(1);
            }
        }

        public void RefreshSprite()
        {
           
        }

        public void OnMinuteTickAction(uint minutes, uint minutesPassed)
        {
            if (growthLvl == 0 && !sick)
            {
                return;
            }
            // A sick plant's timer adds up the elapsed minutes and the pot is emptied once it
            // passes 1500.
            if (sick)
            {
                sickTimer += minutesPassed;
                if(sickTimer > 1500)
                {
                    RemovePlant();
                }
            }
            else
            {
                // Random.Range with int bounds excludes the maximum, so a healthy plant has a 1 in
                // 15000 chance per tick to fall sick.
                if(UnityEngine.Random.Range(0,15000) == 0)
                {
                    MakeSick();
                    return;
                }

                if (growthLvl < maxGrowthlvl && !sick)
                {
                    // Season index 3 halves the growth minutes, truncated by the cast: 5 minutes
                    // passed count as 2.
                    if (WorldTime.GetSeasonOfYearIndex(GameManager.instance.GetWorldTime()) == 3)
                    {
                        minutesGrowing += (uint)(minutesPassed * 0.5f); //slows during winter
                    }
                    else
                    {
                        minutesGrowing += minutesPassed;
                    }

                    // At most one level is gained per tick and the surplus carries over: 1510
                    // minutes raise the level by one and keep 10.
                    if (minutesGrowing > growingTimeInMinutes)
                    {
                        growthLvl++;
                        minutesGrowing = minutesGrowing % growingTimeInMinutes;
                        parent.SetSetID(growthLvl);
                    }
                }
            }
            
        }

        /// <summary>
        /// Sickness sets the growth level to 0 while keeping the sick flag, and shows the set after
        /// the last growth stage.
        /// </summary>
        public void MakeSick()
        {
            if(!sick)
            {
                sick = true;
                sickTimer = 0;
                growthLvl = 0;
                parent.SetSetID(maxGrowthlvl + 1);
            }
        }
        public bool IsSick()
        {
            if(growthLvl == 0)
            {
                return false;
            }
            return sick;
        }

        public bool CanBePlanted()
        {
            return growthLvl == 0;
        }

        /// <summary>
        /// Does nothing on an empty healthy pot; otherwise clears all growth and sickness state and
        /// shows the empty set.
        /// </summary>
        public void RemovePlant()
        {
            if (growthLvl == 0 && !sick)
            {
                return;
            }
            sick = false;
            sickTimer = 0;
            growthLvl = 0;
            minutesGrowing = 0;
            parent.SetSetID(growthLvl);
        }

        public void OnDestroy()
        {
            // Unsubscribes only while the GameManager singleton still exists.
            if (GameManager.instance != null)
            {
                GameManager.instance.onMinuteTick.RemoveListener(OnMinuteTickAction);
            }
        }
        public void Occupy(AIAgent AIAgent) { }
        public void Leave(AIAgent AIAgent) { }

        public void OnAddedToFamily(ActiveOrganization activeOrganization)
        {
           
        }

        public void OnRemovedFromFamily(ActiveOrganization activeOrganization,Zone oldZone)
        {
            
        }
    }
}
