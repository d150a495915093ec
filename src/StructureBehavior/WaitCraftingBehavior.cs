/*
 * Holds one batch for a structure and counts its recipe time down in minutes. Insert fills it and
 * sets the timer, the minute tick lowers the timer (only while Start has set it running, if so
 * configured), and Take empties it once the timer reaches zero. AfterLoadingFinished subscribes to
 * the game's minute tick and OnDestroy unsubscribes. State changes call RefreshSprite, which shows
 * empty, full or running on the parent; only the timer and the two flags are saved.
 */
using System.Collections;
using UnityEngine;
using System;

namespace StructureBehavior
{
    /// <summary>
    /// Save record written and read with JsonUtility, which needs the Serializable attribute and
    /// public fields.
    /// </summary>
    [Serializable]
    public class WaitCraftingBehaviorSaveData : ISerializableItem
    {
        public int timer;
        public bool isFull;
        public bool isRunning;
    }

    public class WaitCraftingBehavior : IStructureBehavior, ISerializable
    {
        private Structure parent;

        /// <summary>
        /// Minutes left for the current batch; 0 while full means finished.
        /// </summary>
        private int timer;
        private bool isFull;
        private bool isRunning;
        /// <summary>
        /// Recipe seconds divided by 60 and truncated: 150 seconds gives 2 minutes, and under 60
        /// seconds gives 0, so an inserted batch is finished at once.
        /// </summary>
        private int minutesForSingleCraft;
        /// <summary>
        /// When true the timer only runs while isRunning is set; otherwise it runs whenever the
        /// structure is full.
        /// </summary>
        private bool requiresRunningForProgress;
        private bool hasSeparateRunningVisual;
        private SFXData onRunningSFX;

        // setId 0: inactive (empty)
        // setId 1: full
        // setID 2: active (full and running) (optional)
        public WaitCraftingBehavior(Structure parent, ProductionRecipe recipe, bool hasSeparateRunningVisual, bool requiresRunningForProgress, 
            SFXData onRunningSFX = null)
        {
            // isRunning keeps its default false until Start or loaded data sets it.
            this.parent = parent;
            timer = 0;
            isFull = false;
            minutesForSingleCraft = (int)(recipe.recipeTimeTotalInSeconds / 60f);
            this.requiresRunningForProgress = requiresRunningForProgress;
            this.hasSeparateRunningVisual = hasSeparateRunningVisual;
            this.onRunningSFX = onRunningSFX;
        }

        public ISerializableItem Serialize()
        {
            StructureBehaviorSaveData saveData = new StructureBehaviorSaveData();

            WaitCraftingBehaviorSaveData behaviorSaveData = new WaitCraftingBehaviorSaveData();
            behaviorSaveData.timer = timer;
            behaviorSaveData.isFull = isFull;
            behaviorSaveData.isRunning = isRunning;
          
            saveData.behaviorSaveDataAsJSON = JsonUtility.ToJson(behaviorSaveData);
            return saveData;
        }

        /// <summary>
        /// Replaces the runtime state with saved values; the recipe-derived settings come from the
        /// constructor.
        /// </summary>
        public IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            WaitCraftingBehaviorSaveData behaviorSaveData =
                (WaitCraftingBehaviorSaveData)(
                JsonUtility.FromJson(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON, 
                typeof(WaitCraftingBehaviorSaveData)));

            timer = behaviorSaveData.timer;
            isFull = behaviorSaveData.isFull;
            isRunning = behaviorSaveData.isRunning;

            yield break;
        }

        public IEnumerator BindSaveData(ISerializableItem saveData)
        {
            // NOP
            yield break;
        }

        public void InitData()
        {
            // empty
        }

        public IEnumerator AfterLoadingFinished()
        {
            // The tick subscription is made only here, after loading, so countdowns do not run
            // against half-loaded state.
            GameManager.instance.onMinuteTick.AddListener(OnMinuteTickAction);
            yield break;
        }

        /// <summary>
        /// Uses the same empty, working and finished split as IsFull and IsFinished.
        /// </summary>
        public string GetUIBehaviorDetailText()
        {
            string behaviorText = LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName) + "\r\n";
            if(isFull == false)
            {
                behaviorText += LocalizationManager.GetUIText("UI_Tooltip_WaitCraftingBehavior_Empty");
            }
            else if(timer != 0)
            {
                behaviorText += LocalizationManager.GetUIText("UI_Tooltip_WaitCraftingBehavior_Working");
            }
            else
            {
                behaviorText += LocalizationManager.GetUIText("UI_Tooltip_WaitCraftingBehavior_Finished");
            }
            return behaviorText;
        }

        public bool IsFinished()
        {
            return isFull && timer == 0;
        }

        public bool IsFull()
        {
            return isFull;
        }

        public bool IsRunning()
        {
            return isRunning;
        }

        /// <summary>
        /// Does not check isFull, so calling it on a full structure restarts the countdown.
        /// </summary>
        public void Insert()
        {
            isFull = true;
            timer = minutesForSingleCraft;
            RefreshSprite();

            if (this.parent.IsHighlighted())
                UIManager.instance.RefreshSelectedItemDetailText();
        }

        /// <summary>
        /// The running sound plays only when one was given; Stop stops it under the same condition.
        /// </summary>
        public void Start()
        {
            isRunning = true;
            if (onRunningSFX != null)
            {
                parent.PlaySFX(onRunningSFX);
            }
            RefreshSprite();

            if (this.parent.IsHighlighted())
                UIManager.instance.RefreshSelectedItemDetailText();
        }

        public void Stop()
        {
            isRunning = false;
            if (onRunningSFX != null)
            {
                parent.StopSFX();
            }
            RefreshSprite();

            if (this.parent.IsHighlighted())
                UIManager.instance.RefreshSelectedItemDetailText();
        }

        /// <summary>
        /// Returns false and changes nothing unless the batch is finished; callers hand out the
        /// product only on true.
        /// </summary>
        public bool Take()
        {
            if (IsFinished())
            {
                isFull = false;
                RefreshSprite();

                if (this.parent.IsHighlighted())
                    UIManager.instance.RefreshSelectedItemDetailText();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Subtracts the elapsed minutes and clamps at 0, e.g. timer 3 with 5 minutes passed
        /// becomes 0.
        /// </summary>
        public void OnMinuteTickAction(uint minutes, uint minutesPassed)
        {
            if (IsFull())
            {
                if (requiresRunningForProgress == false || isRunning)
                {
                    if (timer > 0)
                    {
                        this.timer -= (int)minutesPassed;
                        if (timer <= 0)
                        {
                            timer = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With a separate running visual, set ID 2 and the parent's animation mark a full, running
        /// structure; without one, only empty (0) and full (1) are shown.
        /// </summary>
        public void RefreshSprite()
        {
            if(hasSeparateRunningVisual)
            {
                if (IsFull() && isRunning)
                {
                    parent.SetSetID(2);
                    parent.ToggleAnimation(true);
                }
                else if(IsFull())
                {
                    parent.SetSetID(1);
                    parent.ToggleAnimation(false);
                }
                else
                {
                    parent.SetSetID(0);
                    parent.ToggleAnimation(false);
                }
            }
            else
            {
                parent.SetSetID(IsFull() ? 1 : 0);
            }
        }

        public void OnDestroy()
        {
            if (GameManager.instance != null)
            {
                GameManager.instance.onMinuteTick.RemoveListener(OnMinuteTickAction);
            }
        }

        public void Occupy(AIAgent AIAgent)
        {
            // NOP
        }

        public void Leave(AIAgent AIAgent)
        {
            // NOP
        }

        public void OnAddedToFamily(ActiveOrganization activeOrganization)
        {
            // NOP
        }

        public void OnRemovedFromFamily(ActiveOrganization activeOrganization, Zone oldZone)
        {
            // NOP
        }
    }
}
