/*
 * Runs a brewing barrel on a structure as a state machine: NoBarrel, EmptyBarrel, FilledBarrel,
 * CoveredBarrel and SealedBarrel. CreateBarrel, Fill, Cover and Seal move it forward; ClearBarrel
 * and the two remove methods move it back. Each of these returns false or does nothing when the
 * current state does not allow the step. Fill records the content resource, which selects a
 * brewing option giving the fermentation hours and the filled sprite family, and Cover starts a
 * minute timer that the game-clock listener counts down to zero. State, timer, amount and content
 * are saved as JSON. AfterLoadingFinished must run to subscribe to ticks and draw the sprite.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using System.Globalization;

namespace StructureBehavior
{
    [System.Serializable]
    public class BrewingStationBehaviorSaveData : ISerializableItem
    {
        public int state;
        /// <summary>
        /// Minutes of fermentation left once the barrel is covered; 0 means done.
        /// </summary>
        public int fermentingTimer;
        public int amount;
        /// <summary>
        /// The ResourceName stored as its int value.
        /// </summary>
        public int contentResourceID;
    }

    public class BrewingStationBehavior : IStructureBehavior, ISerializable
    {
        /// <summary>
        /// Per-resource brewing data: which filled sprite family to show and how many hours
        /// covering takes.
        /// </summary>
        private struct BrewingOptionDefinition
        {
            public FilledVisualState filledVisualState;
            public int fermentHours;
        }

        private Structure parent;
        private BrewingStationState state;
        private int fermentingTimer;
        private int amount;
        /// <summary>
        /// Capacity of a barrel; Fill clamps to it and Cover requires exactly this amount.
        /// </summary>
        private int fullAmount;
        private ResourceName contentResource;
        /// <summary>
        /// Keys are the only resources a barrel may hold; the tooltip and UpdateSetID index it by
        /// contentResource.
        /// </summary>
        private Dictionary<ResourceName, BrewingOptionDefinition> brewingOptions;

        #region StructureBehavior API
        /// <summary>
        /// Each option's hours come from its recipe time, divided from seconds to hours and
        /// truncated by the int cast. For example, 86400 s gives 24 hours and 5400 s gives 1 hour.
        /// The recipes must exist in the library when the behaviour is built.
        /// </summary>
        public BrewingStationBehavior(Structure parent)
        {
            this.parent = parent;

            // Populate BrewingOption data
            this.brewingOptions = new Dictionary<ResourceName, BrewingOptionDefinition>()
            {
                {
                    ResourceName.FermentedWort,
                    new BrewingOptionDefinition()
                    {
                        filledVisualState = FilledVisualState.Wort,
                        fermentHours = (int)(EconomyManager.instance.productionRecipesLibrary["FermentWort"].recipeTimeTotalInSeconds / 60 / 60),
                    }
                },
                {
                    ResourceName.MeadBarrel,
                    new BrewingOptionDefinition()
                    {
                        filledVisualState = FilledVisualState.Honey,
                        fermentHours = (int)(EconomyManager.instance.productionRecipesLibrary["FermentHoney"].recipeTimeTotalInSeconds / 60 / 60),
                    }
                },
                {
                    ResourceName.WineBarrel,
                    new BrewingOptionDefinition()
                    {
                        filledVisualState = FilledVisualState.Wine,
                        fermentHours = (int)(EconomyManager.instance.productionRecipesLibrary["FermentGrapeJuice"].recipeTimeTotalInSeconds / 60 / 60),
                    }
                },
            };

            this.fullAmount = 4;
        }

        public ISerializableItem Serialize()
        {
            StructureBehaviorSaveData behaviorSaveData = new StructureBehaviorSaveData();

            BrewingStationBehaviorSaveData brewingStationBehaviorSaveData = new BrewingStationBehaviorSaveData();
            brewingStationBehaviorSaveData.state = (int)this.state;
            brewingStationBehaviorSaveData.fermentingTimer = this.fermentingTimer;
            brewingStationBehaviorSaveData.amount = this.amount;
            brewingStationBehaviorSaveData.contentResourceID = (int)this.contentResource;

            // Barrel fields are stored as JSON inside the generic behaviour save container.
            behaviorSaveData.behaviorSaveDataAsJSON = JsonUtility.ToJson(brewingStationBehaviorSaveData);

            return behaviorSaveData;
        }

        public IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            StructureBehaviorSaveData behaviorSaveData = (StructureBehaviorSaveData)saveData;
            BrewingStationBehaviorSaveData brewingStationBehaviorSaveData = (BrewingStationBehaviorSaveData)JsonUtility.FromJson(behaviorSaveData.behaviorSaveDataAsJSON, typeof(BrewingStationBehaviorSaveData));

            this.state = (BrewingStationState)brewingStationBehaviorSaveData.state;
            this.fermentingTimer = brewingStationBehaviorSaveData.fermentingTimer;
            this.amount = brewingStationBehaviorSaveData.amount;
            this.contentResource = (ResourceName)brewingStationBehaviorSaveData.contentResourceID;

            // A saved resource that is not a brewing option would make the dictionary lookups
            // throw. The barrel is reset to empty, but a station without a barrel keeps that
            // state.
            if(brewingOptions.ContainsKey(this.contentResource) == false)
            {
                if (this.state != BrewingStationState.NoBarrel)
                {
                    this.state = BrewingStationState.EmptyBarrel;
                }

                this.contentResource = ResourceName.Undefined;            
            } 

            yield break;
        }

        public IEnumerator BindSaveData(ISerializableItem saveData)
        {
            yield break;
        }

        public void InitData()
        {
            // Starting state for a newly placed station; loaded stations take their state from
            // LoadSaveData instead.
            this.state = BrewingStationState.NoBarrel;
        }

        public IEnumerator AfterLoadingFinished()
        {
            GameManager.instance.onMinuteTick.AddListener(this.OnMinuteTickAction);
            this.RefreshSprite();

            yield break;
        }

        public string GetUIBehaviorDetailText()
        {
            string infoText = LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName);

            switch (state)
            {
                case BrewingStationState.EmptyBarrel:
                    infoText += "\r\n" + LocalizationManager.GetUIText("UI_Tooltip_BrewingStation_Empty");
                break;

                case BrewingStationState.FilledBarrel:
                    // The indexer throws KeyNotFoundException unless contentResource is a key of
                    // brewingOptions.
                    switch (this.brewingOptions[this.contentResource].filledVisualState)
                    {
                        case FilledVisualState.Wort:
                            infoText += "\r\n" + LocalizationManager.GetUIText("UI_Tooltip_BrewingStation_FiledWithWort");
                        break;
                            
                        case FilledVisualState.Honey:
                            infoText += "\r\n" + LocalizationManager.GetUIText("UI_Tooltip_BrewingStation_HasMead");
                        break;
                            
                        case FilledVisualState.Wine:
                            infoText += "\r\n" + LocalizationManager.GetUIText("UI_Tooltip_BrewingStation_HasWine");
                        break;
                    }
                break;

                case BrewingStationState.CoveredBarrel:
                    infoText += "\r\n" + LocalizationManager.GetUIText("UI_Tooltip_BrewingStation_Fermenting");

                    // A timer of 0 means fermenting is finished; OnMinuteTickAction never drives
                    // it below that.
                    if(fermentingTimer == 0)
                    {
                        infoText += "\r\n" + LocalizationManager.GetUIText("UI_Tooltip_BrewingStation_FermentingDone");
                    }
                    else
                    {
                        // Minutes are shown as hours with one decimal, so 90 minutes reads "1.5".
                        float timeInHours = Mathf.Max(this.fermentingTimer, 0) / 60f;
                        infoText += "\r\n" + timeInHours.ToString("F1", CultureInfo.CreateSpecificCulture("en-US")) + " " + LocalizationManager.GetUIText("UI_Tooltip_BrewingStation_TimeRemaining");
                    }
                break;

                case BrewingStationState.SealedBarrel:
                    infoText += "\r\n" + LocalizationManager.GetUIText("UI_Tooltip_BrewingStation_Sealed");
                break;
            }

            return infoText;
        }
        #endregion

        public bool HasBarrel()
        {
            return this.state != BrewingStationState.NoBarrel;
        }

        public bool CreateBarrel()
        {
            // Refuses when any barrel is present, so an existing barrel's contents are never
            // replaced.
            if(this.HasBarrel())
            {
                return false;
            }

            this.state = BrewingStationState.EmptyBarrel;
            this.RefreshSprite();

            return true;
        }

        public void ClearBarrel()
        {
            if (this.HasBarrel() == false)
            {
                return;
            }

            // The content resource is kept, but an empty barrel accepts any resource on the next
            // Fill.
            this.state = BrewingStationState.EmptyBarrel;
            this.amount = 0;
            this.RefreshSprite();
        }

        public bool IsEmpty()
        {
            return this.state == BrewingStationState.EmptyBarrel;
        }

        public bool CanBeFilled()
        {
            // True for an empty barrel, or an open filled barrel that is below capacity.
            return this.IsEmpty() || (this.state == BrewingStationState.FilledBarrel && this.amount < this.fullAmount);
        }

        /// <summary>
        /// An empty barrel accepts any resource. In every other state the fill is refused if the
        /// barrel is at fullAmount or holds a different resource, and it is always refused when
        /// there is no barrel. On success the state becomes FilledBarrel.
        /// </summary>
        public bool Fill(ResourceName fillingContentResource, int addedAmount)
        {
            // Trying to fill non existent barrel (no barrel) or already covered barrel
            if (this.state == BrewingStationState.NoBarrel ||
                (this.state != BrewingStationState.EmptyBarrel && (this.amount >= this.fullAmount || fillingContentResource != this.contentResource)))
            {
                return false;
            }

            this.state = BrewingStationState.FilledBarrel;
            this.contentResource = fillingContentResource;
            this.amount += addedAmount;

            // Overfill is dropped: an amount of 3 plus an added 2 gives 5, which is clamped to 4.
            if(this.amount >= this.fullAmount)
            {
                this.amount = this.fullAmount;
            }

            this.RefreshSprite();

            return true;
        }

        public bool IsFilledWithContent(ResourceName checkContentResource)
        {
            if(this.state == BrewingStationState.NoBarrel || this.state == BrewingStationState.EmptyBarrel)
            {
                return false;
            }

            // True only for a barrel that holds something and whose content matches.
            return checkContentResource == this.contentResource;
        }

        public bool IsFull()
        {
            if (this.state == BrewingStationState.NoBarrel || this.state == BrewingStationState.EmptyBarrel)
            {
                return false;
            }

            // False for no barrel or an empty barrel, even though their amount may be 0 or less
            // than full.
            return this.amount >= this.fullAmount;
        }

        public bool IsOpenBarrel()
        {
            return this.state == BrewingStationState.FilledBarrel;
        }

        public bool Cover()
        {
            // Only an open barrel filled to exactly fullAmount can be covered.
            if (this.state != BrewingStationState.FilledBarrel || this.amount != this.fullAmount)
            {
                return false;
            }

            this.state = BrewingStationState.CoveredBarrel;

            // Hours become timer minutes, so a 24-hour option starts at 1440.
            this.fermentingTimer = this.brewingOptions[this.contentResource].fermentHours * 60;

            this.RefreshSprite();

            return true;
        }

        public bool IsDoneFermenting()
        {
             if (this.state == BrewingStationState.CoveredBarrel && this.fermentingTimer == 0)
             {
                 return true;
             }
             return false;
        }

        public bool RemoveUnsealedBarrel()
        {
             // The removal is refused only when the barrel is not covered and the timer is at
             // zero; every other combination removes the barrel.
             if (this.state != BrewingStationState.CoveredBarrel && this.fermentingTimer == 0)
             {
             	return false;
             }

             // Only the state and amount are reset; the content and timer stay as they were.
             this.state = BrewingStationState.NoBarrel;
             this.amount = 0;

             this.RefreshSprite();

             return true;
        }

        public bool CanBeSealed()
        {
            // Sealing needs a covered barrel whose timer has run out.
            return this.fermentingTimer == 0 && this.state == BrewingStationState.CoveredBarrel;
        }

        public bool IsSealed()
        {
            return this.state == BrewingStationState.SealedBarrel;
        }

        public bool Seal()
        {
            if (this.CanBeSealed() == false)
            {
                return false;
            }

            this.state = BrewingStationState.SealedBarrel;

            this.RefreshSprite();

            return true;
        }

        public bool RemoveSealedBarrel()
        {
            if (this.IsSealed() == false)
            {
                return false;
            }

            // Clears the amount so a later CreateBarrel starts from an empty barrel.
            this.state = BrewingStationState.NoBarrel;
            this.amount = 0;

            this.RefreshSprite();

            return true;
        }

        /// <summary>
        /// Maps each state to a set ID: 0 no barrel, 1 empty, 2 to 7 filled, 8 covered, 9 sealed.
        /// </summary>
        private void UpdateSetID()
        {
            switch (this.state)
            {
                case BrewingStationState.NoBarrel:
                    this.parent.SetSetID(0);
                    break;

                case BrewingStationState.EmptyBarrel:
                    this.parent.SetSetID(1);
                    break;

                case BrewingStationState.FilledBarrel:
                    switch (this.brewingOptions[this.contentResource].filledVisualState)
                    {
                        case FilledVisualState.Wort:
                            this.parent.SetSetID(2);
                            break;

                        case FilledVisualState.Honey:
                            // Honey shows its fill level: amounts 1 to 4 select sets 3 to 6. For
                            // example, an amount of 2 gives set 4. Wort always shows set 2 and
                            // wine set 7.
                            this.parent.SetSetID(2 + this.amount);
                            break;

                        case FilledVisualState.Wine:
                            this.parent.SetSetID(7);
                            break;
                    }
                break;

                case BrewingStationState.CoveredBarrel:
                    this.parent.SetSetID(8);
                    break;

                case BrewingStationState.SealedBarrel:
                    this.parent.SetSetID(9);
                    break;
            }
        }

        public BrewingStationState GetState()
        {
            return state;
        }

        public void RefreshSprite()
        {
            this.UpdateSetID();
        }

        public void OnMinuteTickAction(uint minutes, uint minutesPassed)
        {
            // Counts only while the barrel is covered and not finished, so the timer stays at 0
            // once it gets there.
            if(this.state == BrewingStationState.CoveredBarrel && this.fermentingTimer != 0)
            {
                // A timer of 3 with a 5-minute tick drops to -2, which the next check clamps to 0.
                fermentingTimer -= (int)minutesPassed;

                if (this.fermentingTimer < 0)
                {
                    this.fermentingTimer = 0;
                }

                if(this.parent.IsHighlighted())
                {
                    UIManager.instance.RefreshSelectedItemDetailText();
                }
            }
        }

        public void OnDestroy()
        {
            // Guards teardown, where the GameManager instance may already be gone.
            if (GameManager.instance != null)
            {
                GameManager.instance.onMinuteTick.RemoveListener(this.OnMinuteTickAction);
            }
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
