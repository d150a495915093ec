/*
 * Shows and edits one resource's consumption priority for a zone, plus its daily production,
 * stocking multiplier, production-stop limit and taxed-use setting. Init must run first: it fixes
 * the resource, wires every control and disables the priority buttons once the game is over.
 * SetZoneResourceProductionTracker then binds the zone's tracker and fills the row. It hides the
 * row for a null tracker or for a resource the player does not manage. Each control writes
 * straight back to the tracker, and priority changes also ask the priorities tab to refresh all
 * active rows, because each row's percentage depends on the sum across them.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Rendering;

//In UI Terms, This represents the scripts that decides the priority of which resources (in inventory) are to be consumed.
public class UIAccountingReportResourcePriorityItem : MonoBehaviour
{
        public Image icon;
        public TMP_Text label;
        public TMP_Text currentValue;
        public TMP_Text productionRatio;
        public TMP_Text dailyProduce;
        public TMP_Text stockMultiple;
        public Slider stockSlider;
        public TMP_InputField productionStopInput;
        public Button increaseButton;
        public Button decreaseButton;
        public UIButtonSwitch allowedUseTaxed;

        /// <summary>
        /// Last priority shown; cached so Increase, Decrease and Refresh work without rereading the
        /// tracker.
        /// </summary>
        private int currVal;

        private UIAccountingReportPrioritiesTab prioritiesTab;

        /// <summary>
        /// The slider, input and toggle handlers call this directly, so a tracker must be bound
        /// before they fire.
        /// </summary>
        private ZoneBehaviors.ZoneResourceProductionTracker resourceTracker;
        
        /// <summary>
        /// Reads resourceName, so Init has to have set it first; otherwise it is still Undefined.
        /// </summary>
        public void SetZoneResourceProductionTracker(ZoneBehaviors.ZoneResourceProductionTracker resourceTracker)
        {
                this.resourceTracker = resourceTracker;

                if (resourceTracker != null)
                {
                        var resourcePriorities = resourceTracker.GetResourcePriorities();
                        if (resourceTracker.IsManagedByPlayer(resourceName))
                        {
                                //Proceed to calculate probability for the consumed ingredient.
                                int currentPrioritySum = 0;
                                // Sum for actively managed resource only
                                foreach (var keyPair in resourcePriorities)
                                {
                                        // Only player-managed resources count towards the sum, so
                                        // unmanaged ones do not lower this row's percentage.
                                        if (resourceTracker.IsManagedByPlayer(keyPair.Key))
                                        {
                                                currentPrioritySum += keyPair.Value;
                                        }
                                }
                                
                                currVal = resourcePriorities[resourceName];
                                currentValue.text = currVal.ToString();
                                int probabilityPercentage = 0; // In an event where currentPrioritySum = 0, to avoid dividing by zero.

                                if (currentPrioritySum > 0)
                                {
                                        // Example: managed priorities 3, 1 and 2 sum to 6. A value
                                        // of 2 gives 33.3, which is rounded up to 34%, so the
                                        // shown percentages can total more than 100.
                                        probabilityPercentage = Mathf.CeilToInt((currVal / (float)currentPrioritySum) * 100);
                                }

                                productionRatio.text = probabilityPercentage + "%";
                                
                                // A negative priority hides the row.
                                gameObject.SetActive(currVal >= 0);
                                
                                //Daily produced
                                dailyProduce.text = resourceTracker.GetDailyProducedResources()[resourceName].ToString();
                                
                                //Stock multiple
                                float val = resourceTracker.GetStockingAmountMultiplier(resourceName);
                                // Set without notify so filling the row does not write the same
                                // value back through OnStockSliderChanged.
                                stockSlider.SetValueWithoutNotify(val);
                                stockMultiple.text = val.ToString("F1");
                                
                                //Production Stop
                                productionStopInput.SetTextWithoutNotify(resourceTracker.GetStockingAmountLimit(resourceName).ToString());
                                
                                //Stage settings
                                allowedUseTaxed.SetIsOnWithoutNotify(resourceTracker.GetAllowConsumeTaxedForProduction(resourceName), false);
                        }
                        else  //Hide for non-player managed
                        {
                                gameObject.SetActive(false);
                        }
                }
                else //Hide for nulls
                {
                        gameObject.SetActive(false);
                }
                
                //Glow tutorial
                var activeSeq = TutorialSequenceManager.instance.IsTutorialSequenceActive(GlowSequenceID.AdjustPriority) && TutorialSequenceManager.instance.IsCurrentSequenceLinkedWithResource(resourceName);
                // Evaluated whether or not the row was hidden, so the glow follows the current
                // tutorial step.
                increaseButton.GetComponent<UITutorialElementGlow>().ToggleActivated(activeSeq);
        }

        #region Initialization, callback

        public void Init(UIAccountingReportPrioritiesTab tab, ResourceName resourceName)
        {
                this.resourceName = resourceName;
                
                prioritiesTab = tab;
                
                icon.sprite = EconomyManager.instance.GetResourceIcon(resourceName);

                label.text = LocalizationManager.GetDisplayName(resourceName);
                
                increaseButton.onClick.AddListener(Increase);
                decreaseButton.onClick.AddListener(Decrease);
                
                stockSlider.onValueChanged.AddListener(OnStockSliderChanged);
                
                productionStopInput.onValueChanged.AddListener(OnProductionStopInputChanged);
                
                allowedUseTaxed.onValueChanged.AddListener(OnAllowUseTaxedChanged);
                
                
                // Disable the increase/decrease buttons when the game is over
                if (GameManager.instance.IsGameOver())
                {
                        OnGameOver();
                }
                
                // Registered after the check above so that a game ending later also disables the
                // buttons; it is removed in OnDestroy.
                GameManager.instance.OnGameOverTriggered.AddListener(OnGameOver);
        }

        public void OnStockSliderChanged(float value)
        {
                resourceTracker.SetStockingAmountMultiplier(resourceName, value);
                // F1 keeps one decimal, so 2 shows as "2.0".
                stockMultiple.text = value.ToString("F1");
        }
        
        public void OnProductionStopInputChanged(string s)
        {
                // Text that is not an integer, including an empty field, is ignored, and the
                // tracker keeps its previous limit.
                if (int.TryParse(s, out int val))
                {
                        resourceTracker.SetStockingAmountLimit(resourceName, val);
                }
        }

        public void OnAllowUseTaxedChanged(bool val)
        {
                resourceTracker.SetAllowConsumeTaxedForProduction(resourceName, val);
        }
        
        private void OnGameOver()
        {
                increaseButton.interactable = false;
                decreaseButton.interactable = false;
        }
        
        private void OnDestroy()
        {
                // Removing the listener stops the global event from calling into a destroyed row.
                GameManager.instance.OnGameOverTriggered.RemoveListener(OnGameOver);
        }
        #endregion

        //Refreshes the percentage scores.
        public void Refresh()
        {
                // Uses the cached currVal, so the result matches what Increase or Decrease last
                // set; the formula is the same as in SetZoneResourceProductionTracker.
                var resourcePriorities =  resourceTracker.GetResourcePriorities();
                
                int currentPrioritySum = 0;
                foreach (var keyPair in resourcePriorities)
                {
                        if (resourceTracker.IsManagedByPlayer(keyPair.Key))
                        {
                                currentPrioritySum += keyPair.Value;
                        }
                }

                int probabilityPercentage = 0; //handle divide by 0 edge case;
                
                if (currentPrioritySum > 0)
                {
                        probabilityPercentage = Mathf.CeilToInt((currVal / (float)currentPrioritySum) * 100);
                }

                productionRatio.text = probabilityPercentage + "%";
        }

        public void Increase()
        {
                // The priority is capped at 10 here and floored at 0 in Decrease.
                currVal = Mathf.Min(currVal + 1, 10);
                currentValue.text = currVal.ToString();
                if (resourceTracker != null)
                {
                        resourceTracker.SetProductionPriority(resourceName, currVal);
                        // The other rows' percentages change with the sum, so the tab refreshes
                        // all active items.
                        prioritiesTab.RefreshActivePriorityItems();
                }
        }

        public void Decrease()
        {
                currVal = Mathf.Max(currVal - 1, 0);
                currentValue.text = currVal.ToString();
                if (resourceTracker != null)
                {
                        resourceTracker.SetProductionPriority(resourceName, currVal);
                        prioritiesTab.RefreshActivePriorityItems();
                }
        }

        /// <summary>
        /// Undefined until Init assigns the resource.
        /// </summary>
        private ResourceName resourceName = ResourceName.Undefined;
        public ResourceName GetResourceName() {	
	
                return resourceName;
        }
}
