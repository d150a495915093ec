/*
 * Holds up to six hides, each stored as its remaining drying minutes, counts these down on minute
 * ticks and adds to hidesDried as each one reaches zero. TakeHide removes dried hides, and the
 * sprite set follows how many hides are on the log. Saves store the countdowns and the dried
 * count; after loading, the countdowns are clamped to the current drying time and the minute-tick
 * subscription starts.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using StructureBehavior;

namespace StructureBehavior
{
    [System.Serializable]
    public class TanningLogBehaviorSaveData : ISerializableItem
    {
        public uint[] content;
        public int dried;
    }

    public class TanningLogBehavior : IStructureBehavior, ISerializable
    {
        

        private Structure parent;
        /// <summary>
        /// Remaining minutes per hide, in insertion order; dried hides stay at 0 until taken.
        /// </summary>
        private List<uint> content;
        /// <summary>
        /// Number of entries in content that have reached 0.
        /// </summary>
        private int hidesDried;
        private uint timeToDry;


        public TanningLogBehavior(Structure parent)
        {
            this.parent = parent;

            content = new List<uint>();

            // Converts the DryHide recipe time from seconds to whole minutes, truncating; 3600 s
            // gives 60 and 90 s gives 1.
            timeToDry = (uint)((float)EconomyManager.instance.productionRecipesLibrary["DryHide"].recipeTimeTotalInSeconds / 60);
        }

        public ISerializableItem Serialize()
        {
            StructureBehaviorSaveData saveData = new StructureBehaviorSaveData();
            TanningLogBehaviorSaveData logSaveData = new TanningLogBehaviorSaveData();
            logSaveData.content = new uint[content.Count];
            for (int i = 0; i < content.Count; i++)
            {
                logSaveData.content[i] = content[i];
            }
            logSaveData.dried = hidesDried;
            saveData.behaviorSaveDataAsJSON = JsonUtility.ToJson(logSaveData);

            return saveData;
        }

        public IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            TanningLogBehaviorSaveData logSaveData = (TanningLogBehaviorSaveData)JsonUtility.FromJson(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON, typeof(TanningLogBehaviorSaveData));
            for (int i = 0; i < logSaveData.content.Length; i++)
            {
                content.Add(logSaveData.content[i]);
            }
            hidesDried = logSaveData.dried;

            yield break;
        }

        public IEnumerator BindSaveData(ISerializableItem saveData)
        {
            yield break;
        }

        public void InitData()
        {

        }

        /// <summary>
        /// Caps loaded countdowns at the current drying time, then starts ticking.
        /// </summary>
        public IEnumerator AfterLoadingFinished()
        {
            for (int i = 0; i < content.Count; i++)
            {
                content[i] = (uint)Mathf.Min(content[i], timeToDry);
            }

            GameManager.instance.onMinuteTick.AddListener(OnMinuteTickAction);

            yield break;
        }

        public string GetUIBehaviorDetailText()
        {
            // Lists the name, then content.Count (which includes dried hides still on the log),
            // then hidesDried, on separate lines.
            string extraDetails = LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName) + "\r\n";
            extraDetails += content.Count.ToString() + " " + LocalizationManager.GetUIText("UI_Tooltip_TanningLog_HidesDrying") + "\r\n";
            extraDetails += hidesDried.ToString() + " " + LocalizationManager.GetUIText("UI_Tooltip_TanningLog_HidesDry");
            return extraDetails;
        }





        public bool IsEmpty()
        {
            return content.Count == 0;
        }

        public bool HasHideDry()
        {
            return hidesDried > 0;
        }

        public bool IsFull()
        {
            // Capacity is six hides.
            return content.Count == 6;
        }

        public bool InsertHide()
        {
            // A new hide starts at the full drying time and goes at the end of the list.
            if (IsFull() == false)
            {
                content.Add(timeToDry);
                RefreshSprite();                

                if (parent.IsHighlighted())
                {
                    UIManager.instance.RefreshSelectedItemDetailText();
                }
                return true;
            }

            return false;
        }

        public bool TakeHide()
        {
            // Removes entry 0, the earliest inserted. Every hide starts at timeToDry and counts
            // down at the same rate, so the earliest one is dry whenever any hide is.
            if (HasHideDry())
            {
                content.RemoveAt(0);
                hidesDried--;
                RefreshSprite();

                if (parent.IsHighlighted())
                {
                    UIManager.instance.RefreshSelectedItemDetailText();
                    
                }
                return true;
            }

            return false;
        }

        public void OnMinuteTickAction(uint minutes, uint minutesPassed)
        {
            for (int i = 0; i < content.Count; i++)
            {
                if (content[i] > 0)
                {
                    // Subtracting at most the remaining value keeps the uint from wrapping. With 3
                    // left and 5 passed, 3 is subtracted and the hide becomes dry. Entries already
                    // at 0 are skipped, so each hide is counted once.
                    content[i] -= (uint)Mathf.Min(content[i], minutesPassed);
                    if (content[i] == 0)
                    {
                        content[i] = 0;
                        ++hidesDried;

                        if (parent.IsHighlighted())
                        {
                            UIManager.instance.RefreshSelectedItemDetailText();
                        }
                    }
                }
            }

        }
        
        public void RefreshSprite()
        {

            // Four or more hides show set 2, one to three show set 1, and none shows set 0.
            if (content.Count >= 4)
            {
                parent.SetSetID(2);
            }
            else if (content.Count >= 1)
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
            if(GameManager.instance != null) {GameManager.instance.onMinuteTick.RemoveListener(OnMinuteTickAction);}
            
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
    }
}
