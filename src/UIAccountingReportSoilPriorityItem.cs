/*
 * Shows and edits one crop's planting priority for a zone and flags when the crop cannot be
 * planted in the current season. Init fixes the crop and wires the buttons and the game-over and
 * season-tick listeners. It then runs a first season check and hides the row.
 * SetZoneSoilPlantingTracker binds the zone's tracker and shows the row only if the tracker holds
 * a non-negative priority for this crop. Increase and Decrease clamp the value to the range 0 to
 * 10 and write it to the tracker.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

public class UIAccountingReportSoilPriorityItem : MonoBehaviour
{
        public Image icon;
        public TMP_Text label;
        public TMP_Text currentValue;
        public UITutorialElementGlow increaseButtonGlow;
        public Button increaseButton;
        public Button decreaseButton;
        public GameObject outOfSeasonLabel;

        private int currVal;

        private ZoneBehaviors.ZoneSoilPlantingTracker soilTracker;

        private CropName cropName;

        /// <summary>
        /// Kept in a field so that OnDestroy can pass the same delegate instance to RemoveListener;
        /// a newly written lambda would not match.
        /// </summary>
        private UnityAction<uint, uint> onSeasonTickAction;

        public void SetZoneSoilPlantingTracker(ZoneBehaviors.ZoneSoilPlantingTracker soilTracker)
        {
                this.soilTracker = soilTracker;
                if (soilTracker != null)
                {
                        var resourcePriorities =  soilTracker.GetResourcePriorities();
                        // Crops missing from the tracker's priorities stay hidden.
                        if (resourcePriorities.ContainsKey(cropName))
                        {
                                currVal = resourcePriorities[cropName];
                                currentValue.text = currVal.ToString();
                        
                                gameObject.SetActive(currVal >= 0);
                        }
                        else
                        {
                                gameObject.SetActive(false);
                        }
                }
                else
                {
                        gameObject.SetActive(false);
                }
                
                
                //Glow tutorial
                bool activeSeq = TutorialSequenceManager.instance.IsTutorialSequenceActive(GlowSequenceID.AdjustPlanting) && BuildManager.instance.GetCropAsset(cropName).resourceFromHarvest.cookingIngredient == CookingIngredient.Vegetable;   //Only glow for vegetable crops
                increaseButtonGlow.ToggleActivated( activeSeq);
        }

        public void Init(CropName cropName)
        {
                this.cropName = cropName;
                
                icon.sprite = BuildManager.instance.GetCropAsset(cropName).menuSprite;

                label.text = LocalizationManager.GetDisplayName(cropName);
			
                increaseButton.onClick.AddListener(Increase);
                decreaseButton.onClick.AddListener(Decrease);
                
                if (GameManager.instance.IsGameOver())
                {
                        OnGameOver();
                }
                GameManager.instance.OnGameOverTriggered.AddListener(OnGameOver);

                // The lambda is removed in OnDestroy, like the game-over listener.
                onSeasonTickAction = (_, _) =>
                {
                        TestSeason();
                };
                GameManager.instance.onSeasonTick.AddListener(onSeasonTickAction);
                // Runs once immediately so the label is correct before the first season tick
                // arrives.
                TestSeason();

                // Hidden until a tracker is bound through SetZoneSoilPlantingTracker.
                gameObject.SetActive(false);
        }
        
        private void OnGameOver()
        {
                increaseButton.interactable = false;
                decreaseButton.interactable = false;
        }
        
        private void OnDestroy()
        {
                GameManager.instance.OnGameOverTriggered.RemoveListener(OnGameOver);
                GameManager.instance.onSeasonTick.RemoveListener(onSeasonTickAction);
        }

        public void Increase()
        {
                // Capped at 10; no other rows are refreshed, because this item shows no shared
                // percentage.
                currVal = Mathf.Min(currVal + 1, 10);
                currentValue.text = currVal.ToString();
                if (soilTracker != null)
                {
                        soilTracker.SetProductionPriority(cropName, currVal);
                }
        }

        public void Decrease()
        {
                currVal = Mathf.Max(currVal - 1, 0);
                currentValue.text = currVal.ToString();
                if (soilTracker != null)
                {
                        soilTracker.SetProductionPriority(cropName, currVal);
                }
        }

        private void TestSeason()
        {
                // Skipped while no crop has been set by Init.
                if (cropName != CropName.Undefined)
                {
                        // The plantable seasons form a bit set. A non-zero AND with the current
                        // season means the crop is in season and the label is hidden; zero means
                        // it is out of season.
                        if ((BuildManager.instance.GetCropAsset(cropName).GetPlantableSeasons() & GameManager.instance.GetCurrentSeasonName()) != 0)
                        {
                                outOfSeasonLabel.SetActive(false);
                        }
                        else
                        {
                                outOfSeasonLabel.SetActive(true);
                        }
                }
        }

		
        public CropName GetCropName() {	
		
                return cropName;
        }
}
