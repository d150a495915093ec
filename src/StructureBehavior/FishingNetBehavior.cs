/*
 * Simulates a fishing net with two minute-driven clocks: one fills the net with fish after a
 * random 12 to 24 hours, the other wears it out and breaks it after a random 12 to 16 days.
 * Collect empties a full net and draws a new fill time. Repair resets wear and draws a new
 * lifetime. Each change picks sprite set 0 for empty, 1 for full or 2 for broken, and refreshes
 * the detail panel if the net is highlighted. Ticks arrive only after AfterLoadingFinished
 * subscribes, and all six timer and flag fields are saved and loaded.
 */
using System.Collections;
using UnityEngine;

namespace StructureBehavior
{
    [System.Serializable]
    public class FishingNetSaveData : ISerializableItem
    {
        public int timer;
        public bool full;
        public int maxTimer;
        public bool broken;
        public int ruinedMaxTimer;
        public int ruinedTimer;
    }

    public class FishingNetBehavior : IStructureBehavior, ISerializable
    {
        private Structure parent;

        /// <summary>
        /// Minutes spent filling since the net was last emptied; not advanced while the net is full
        /// or broken.
        /// </summary>
        private int timer;
        /// <summary>
        /// Minutes of wear since the last repair, compared against ruinedMaxTimer.
        /// </summary>
        private int ruinedTimer;

        private bool full;
        private int maxTimer;
        private int ruinedMaxTimer;
        private bool broken;

        /// <summary>
        /// Fill time range in minutes, 720 to 1440; Unity's integer Random.Range excludes the upper
        /// value.
        /// </summary>
        private Vector2Int produceMinMaxTimer = new Vector2Int(12 * 60, 24 * 60);
        /// <summary>
        /// Lifetime range in minutes, 17280 (12 days) to 23040 (16 days), upper value excluded.
        /// </summary>
        private Vector2Int brakeMinMaxTimer = new Vector2Int(24 * 60 * 12, 24 * 60 * 16);

        public FishingNetBehavior(Structure parent)
        {
            this.parent = parent;

            // Construction starts with a fresh lifetime and the empty sprite; the first fill time
            // comes from InitData or from loaded data.
            Repair();
        }

        // Serializing
        public ISerializableItem Serialize()
        {
            StructureBehaviorSaveData saveData = new StructureBehaviorSaveData();
            FishingNetSaveData fishingNetSaveData = new FishingNetSaveData();

            fishingNetSaveData.full = this.full;

            fishingNetSaveData.timer = this.timer;
            fishingNetSaveData.maxTimer = this.maxTimer;

            fishingNetSaveData.ruinedMaxTimer = this.ruinedMaxTimer;
            fishingNetSaveData.ruinedTimer = this.ruinedTimer;
            fishingNetSaveData.broken = this.broken;

            saveData.behaviorSaveDataAsJSON = JsonUtility.ToJson(fishingNetSaveData);

            return saveData;
        }

        // Loading
        public IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            FishingNetSaveData fishingNetSaveData = (FishingNetSaveData)JsonUtility.FromJson(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON, typeof(FishingNetSaveData));

            this.full = fishingNetSaveData.full;
            this.timer = fishingNetSaveData.timer;
            this.maxTimer = fishingNetSaveData.maxTimer;

            this.broken = fishingNetSaveData.broken;
            this.ruinedTimer = fishingNetSaveData.ruinedTimer;
            this.ruinedMaxTimer = fishingNetSaveData.ruinedMaxTimer;
            yield return null;
        }

        // Binding
        public IEnumerator BindSaveData(ISerializableItem saveData)
        {
            yield return null;
        }

        public void InitData()
        {
            // Draws the first fill duration; timer is already zero for a new instance.
            this.maxTimer = Random.Range(produceMinMaxTimer.x, produceMinMaxTimer.y);
        }

        public IEnumerator AfterLoadingFinished()
        {
            GameManager.instance.onMinuteTick.AddListener(OnMinuteTickAction);

            yield return null;
        }

        public string GetUIBehaviorDetailText()
        {
            string s = LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName);

            if (broken)
                s += "\r\n" + LocalizationManager.GetUIText("FishingNetStateEmptyBroken");
            else if (full)
                s += "\r\n" + LocalizationManager.GetUIText("FishingNetStateEmptyWithFish");
            else
                s += "\r\n" + LocalizationManager.GetUIText("FishingNetStateEmpty");

            return s;
        }

        public bool Collect()
        {
            // Only a full net can be emptied; a broken net is never full, because breaking clears
            // the flag.
            if (!this.full)
                return false;

            this.parent.SetSetID(0);
            // Filling restarts from zero with a newly drawn duration, so successive catches take
            // different times.
            this.timer = 0;
            this.maxTimer = UnityEngine.Random.Range(this.produceMinMaxTimer.x, this.produceMinMaxTimer.y);
            this.full = false;

            if (parent.IsHighlighted())
                UIManager.instance.RefreshSelectedItemDetailText();

            return true;
        }

        public bool IsFull()
        {
            return this.full;
        }

        public void OnMinuteTickAction(uint minutes, uint minutesPassed)
        {
            if (!broken)
            {
                // Wear is checked before filling, so on the tick a net breaks it cannot also fill.
                this.ruinedTimer += (int)minutesPassed;

                if (ruinedTimer >= ruinedMaxTimer)
                {
                    // The clamp and the break clear any catch: with a 20000 minute lifetime, 19990
                    // worn plus 15 passed gives 20005, stored as 20000, and the net breaks with
                    // its timer reset.
                    ruinedTimer = ruinedMaxTimer;
                    full = false;
                    timer = 0;

                    broken = true;
                    parent.SetSetID(2);

                    if (parent.IsHighlighted())
                        UIManager.instance.RefreshSelectedItemDetailText();
                }
            }

            if (!broken && !full)
            {
                // The whole elapsed span is added; once timer reaches maxTimer it stops growing,
                // because full blocks the next ticks.
                this.timer += (int)minutesPassed;

                if (this.timer >= this.maxTimer)
                {
                    this.parent.SetSetID(1);
                    this.full = true;

                    if (parent.IsHighlighted())
                        UIManager.instance.RefreshSelectedItemDetailText();
                }
            }
        }

        public bool IsBroken()
        {
            return broken;
        }

        public void Repair()
        {
            broken = false;
            ruinedTimer = 0;

            // A new lifetime is drawn on every repair; the fill timer and catch flag are left as
            // they are.
            this.ruinedMaxTimer = ruinedMaxTimer = UnityEngine.Random.Range(this.brakeMinMaxTimer.x, this.brakeMinMaxTimer.y);
            this.parent.SetSetID(0);

            if (parent.IsHighlighted())
                UIManager.instance.RefreshSelectedItemDetailText();
        }

        public void RefreshSprite()
        {
            // Broken takes priority over full, in the same order as the tick.
            if (broken)
                parent.SetSetID(2);
            else if (full)
                parent.SetSetID(1);
            else
                parent.SetSetID(0);

            if (parent.IsHighlighted())
                UIManager.instance.RefreshSelectedItemDetailText();
        }

        public void OnDestroy()
        {
            if (GameManager.instance != null)
                GameManager.instance.onMinuteTick.RemoveListener(OnMinuteTickAction);
        }

        public void Occupy(AIAgent AIAgent)
        {

        }

        public void Leave(AIAgent AIAgent)
        {

        }

        #region NotImplemented
        public void OnAddedToFamily(ActiveOrganization activeOrganization)
        {
            // Nothing to do yet
        }

        public void OnRemovedFromFamily(ActiveOrganization activeOrganization, Zone oldZone)
        {
            // Nothing to do yet
        }
        #endregion
    }
}
