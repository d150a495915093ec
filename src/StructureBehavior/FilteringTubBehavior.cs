/*
 * Runs a filtering tub through the states Empty, Prepared, Filled and Sealed. Prepare and
 * FillWithWort act only from the state before theirs and return false otherwise. While Filled, a
 * minute-tick countdown gates each of four portion transfers, and when it reaches zero a marker
 * sprite appears on the structure. Every state change ends in UpdateSetID, which maps the state
 * and the remaining amount to the parent's sprite set. Save data keeps state, timer and amount,
 * while the recipe duration is recomputed at construction, and ticking starts only once
 * AfterLoadingFinished subscribes.
 */
using System.Collections;
using UnityEngine;

namespace StructureBehavior
{
    public class FilteringTubBehavior : IStructureBehavior, ISerializable
    {
        private Structure parent;
        FilteringTubState state;
        /// <summary>
        /// Minutes left before the next portion may be transferred; counted down only while Filled
        /// and clamped at zero.
        /// </summary>
        int filteringTimer;
        /// <summary>
        /// Portions still to transfer; set to 4 on filling and lowered by one per transfer.
        /// </summary>
        int amount;
        /// <summary>
        /// Child sprite built in the constructor; UpdateSetID leaves it empty except while Filled
        /// with the timer at zero.
        /// </summary>
        SpriteRenderer filteringIndicator;
        /// <summary>
        /// Full filtering time in whole minutes, taken from the FilterWort recipe; it is not saved.
        /// </summary>
        int totalFilteringTime;

        public FilteringTubBehavior(Structure parent)
        {
            this.parent = parent;

            // The indicator child sits at the origin of the graphics transform, on the Content
            // layer with sorting order 13, and starts with no sprite until UpdateSetID assigns
            // one.
            GameObject go = new GameObject("FilteringIndicator");
            go.transform.parent = parent.GetGraphicsTransform();
            go.transform.localPosition = Vector3.zero;
            filteringIndicator = go.AddComponent<SpriteRenderer>();
            filteringIndicator.sortingLayerName = "Content";
            filteringIndicator.sortingOrder = 13;
            filteringIndicator.material = BuildManager.instance.GetStructureMaterial();
            filteringIndicator.sprite = null;

            // Seconds become minutes and the int cast truncates: a 14430 second recipe gives
            // 240.5, stored as 240.
            totalFilteringTime = (int)(EconomyManager.instance.productionRecipesLibrary["FilterWort"].recipeTimeTotalInSeconds / 60f);
        }

        // Serializing
        public ISerializableItem Serialize()
        {
            StructureBehaviorSaveData saveData = new StructureBehaviorSaveData();
            FilteringTubBehaviorSaveData behaviorSaveData = new FilteringTubBehaviorSaveData();

            // The state is stored as its integer value and cast back on load, so reordering the
            // enum would change what existing saves mean.
            behaviorSaveData.state = (int)this.state;
            behaviorSaveData.filteringTimer = this.filteringTimer;
            behaviorSaveData.amount = this.amount;

            saveData.behaviorSaveDataAsJSON = JsonUtility.ToJson(behaviorSaveData);

            return saveData;
        }

        // Loading
        public IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            FilteringTubBehaviorSaveData behaviorSaveData = (FilteringTubBehaviorSaveData)JsonUtility.FromJson(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON, typeof(FilteringTubBehaviorSaveData));

            // Only the fields are restored here; the sprite is brought in line later, when
            // AfterLoadingFinished calls UpdateSetID.
            this.state = (FilteringTubState)behaviorSaveData.state;
            this.filteringTimer = behaviorSaveData.filteringTimer;
            this.amount = behaviorSaveData.amount;

            yield return null;
        }

        // Binding
        public IEnumerator BindSaveData(ISerializableItem saveData)
        {
            yield return null;
        }

        public void InitData()
        {
            state = FilteringTubState.Empty;
        }

        public IEnumerator AfterLoadingFinished()
        {
            // Subscribing here, not in the constructor, means the countdown runs only after
            // loading completes; OnDestroy removes the listener.
            GameManager.instance.onMinuteTick.AddListener(OnMinuteTickAction);

            UpdateSetID();
            yield return null;
        }

        public string GetUIBehaviorDetailText()
        {
            // A name line, then one localized tooltip for the current state; a state not listed
            // adds nothing after the line break.
            string s = LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName) + "\r\n";

            if (state == FilteringTubState.Empty)
                s += LocalizationManager.GetUIText("UI_Tooltip_FilteringTub_Empty");
            else if (state == FilteringTubState.Prepared)
                s += LocalizationManager.GetUIText("UI_Tooltip_FilteringTub_Prepared");
            else if (state == FilteringTubState.Filled)
                s += LocalizationManager.GetUIText("UI_Tooltip_FilteringTub_Filled");
            else if (state == FilteringTubState.Sealed)
                s += LocalizationManager.GetUIText("UI_Tooltip_FilteringTub_Sealed");

            return s;
        }

        public bool Prepare()
        {
            // Only an Empty tub can be prepared; any other state returns false and changes
            // nothing.
            if (state != FilteringTubState.Empty)
                return false;

            state = FilteringTubState.Prepared;

            UpdateSetID();

            return true;
        }

        public bool FillWithWort()
        {
            // Filling works only from Prepared; calling it again while Filled returns false and
            // leaves amount and timer untouched.
            if (state != FilteringTubState.Prepared)
                return false;

            state = FilteringTubState.Filled;
            // Four portions per fill: with a 240 minute recipe the first wait is 240 / 4 = 60
            // minutes, and integer division drops any remainder.
            amount = 4;

            filteringTimer = totalFilteringTime / amount;

            UpdateSetID();
            return true;
        }

        public bool IsEmpty()
        {
            return state == FilteringTubState.Empty;
        }

        public bool IsPrepared()
        {
            return state == FilteringTubState.Prepared;
        }

        public bool IsFilteringStepDone()
        {
            // A portion is ready when the tub is Filled, the countdown has finished and at least
            // one portion is left.
            return state == FilteringTubState.Filled && filteringTimer == 0 && amount > 0;
        }

        public void TransferBeer()
        {
            amount--;
            // Every later portion waits a fixed 60 minutes; after the last one amount is 0, which
            // makes CanBeSealed true.
            filteringTimer = 60;

            UpdateSetID();
        }

        public void Clear()
        {
            // Returns to Empty from any state and zeroes amount; filteringTimer keeps its value
            // until the next FillWithWort overwrites it.
            state = FilteringTubState.Empty;
            amount = 0;

            UpdateSetID();
        }

        public bool CanBeSealed()
        {
            // Sealing is allowed once every portion has been transferred and the tub is still
            // Filled.
            return state == FilteringTubState.Filled && amount == 0;
        }

        public void Seal()
        {
            // Sets Sealed without checking; the condition is in CanBeSealed.
            state = FilteringTubState.Sealed;

            UpdateSetID();
        }

        public bool IsSealed()
        {
            return state == FilteringTubState.Sealed;
        }

        public void CollectBear()
        {
            // Empties a sealed tub; amount is already zero if sealing went through CanBeSealed.
            state = FilteringTubState.Empty;

            UpdateSetID();
        }

        private void UpdateSetID()
        {
            int variationID = parent.GetVisualVariationID();
            // The indicator is cleared first, so every case except Filled with a zero timer ends
            // with it hidden.
            filteringIndicator.sprite = null;

            if (state == FilteringTubState.Empty)
                parent.SetSetID(0);
            else if (state == FilteringTubState.Prepared)
                parent.SetSetID(1);
            else if (state == FilteringTubState.Filled)
            {
                // The set ID rises as portions are drawn off: amount 4 gives 2, 3 gives 3, and so
                // on down to 0, which gives 6; Sealed then uses 7.
                parent.SetSetID(6 - amount);

                if (filteringTimer == 0)
                {
                    // Animation entry 8 of the structure asset supplies the marker, using the
                    // first key frame for the current variation and rotation; any rotation other
                    // than 0, 90 or 180 takes the 270 frame.
                    int rotation = parent.GetRotation();

                    if (rotation == 0)
                        filteringIndicator.sprite = parent.GetStructureAsset().animations[8].spriteAnimationByVariationRotations[variationID].animationR0.keyFrames[0];
                    else if (rotation == 90)
                        filteringIndicator.sprite = parent.GetStructureAsset().animations[8].spriteAnimationByVariationRotations[variationID].animationR90.keyFrames[0];
                    else if (rotation == 180)
                        filteringIndicator.sprite = parent.GetStructureAsset().animations[8].spriteAnimationByVariationRotations[variationID].animationR180.keyFrames[0];
                    else
                        filteringIndicator.sprite = parent.GetStructureAsset().animations[8].spriteAnimationByVariationRotations[variationID].animationR270.keyFrames[0];
                }
                else
                    filteringIndicator.sprite = null;
            }
            else if (state == FilteringTubState.Sealed)
                parent.SetSetID(7);
        }

        public FilteringTubState GetState()
        {
            return state;
        }

        public void RefreshSprite()
        {
            UpdateSetID();
        }

        public void OnMinuteTickAction(uint minutes, uint minutesPassed)
        {
            if (state == FilteringTubState.Filled)
                if (filteringTimer != 0)
                {
                    // The whole elapsed span is subtracted and may overshoot: 15 minutes left with
                    // 45 passed gives -30, clamped to 0 below.
                    filteringTimer -= (int)minutesPassed;

                    if (filteringTimer <= 0)
                    {
                        filteringTimer = 0;
                        // The sprite is refreshed only when the countdown reaches zero, to show
                        // the marker.
                        UpdateSetID();
                    }
                }
        }

        public void OnDestroy()
        {
            // Skipped when the game manager instance no longer exists.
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
