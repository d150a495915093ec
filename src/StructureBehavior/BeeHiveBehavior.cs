/*
 * Runs a beehive on a structure: a listener on the game's minute tick decides whether an animated
 * bee sprite is shown and, while the bees are out, fills the hive toward 1 at a rate that depends
 * on the season. The constructor builds the bee sprite child and sets the starting timers.
 * LoadSaveData restores the four saved fields, and AfterLoadingFinished must run after it to
 * subscribe to the tick and draw the first state; OnDestroy removes that subscription.
 * RefreshSprite turns the shared fields into the bee animation state and the structure's set ID.
 * TryDozeHive and Harvest change those fields from outside, and the UI text reads them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using System.Globalization;

namespace StructureBehavior
{
    public class BeeHiveBehavior : IStructureBehavior, ISerializable
    {
        private Structure parent;
        private SpriteRenderer beeSpriteRenderer;
        private SpritesheetAnimator beeAnimator;

        private bool beesVisible = false;
        /// <summary>
        /// Countdown in game minutes before hidden bees may start rolling to appear; it only counts
        /// down while conditions allow bees and the bees are hidden.
        /// </summary>
        private int minutesUntilBees;
        /// <summary>
        /// Share of a full hive added for each minute the bees are visible, before the season
        /// multiplier is applied.
        /// </summary>
        private float increaseRatePerMinute;
        /// <summary>
        /// Kept between 0 and 1 by the clamp in OnMinuteTick; the hive is harvestable only at
        /// exactly 1.
        /// </summary>
        private float filledAmount;
        /// <summary>
        /// Minutes of dozing left; while above 0, RefreshSprite picks the dozed bee animation
        /// state.
        /// </summary>
        private float minutesDozedLeft;

        private SpriteEffect dustFX;

        #region StructureBehavior API
        public BeeHiveBehavior(Structure parent)
        {
            this.parent = parent;

            // The bee object is parented under the structure's graphics transform at zero offset,
            // so it moves with the structure's graphics.
            GameObject beeObject = new GameObject("Bees");
            beeObject.transform.parent = parent.GetGraphicsTransform();
            beeObject.transform.localPosition = Vector3.zero;

            beeSpriteRenderer = beeObject.AddComponent<SpriteRenderer>();
            beeAnimator = beeObject.AddComponent<SpritesheetAnimator>();

            beeSpriteRenderer.sortingLayerName = "Content";
            beeSpriteRenderer.sortingOrder = 13;
            beeSpriteRenderer.material = BuildManager.instance.GetStructureMaterial();

            // Reuses the parent structure's animation clips, so the bee states are looked up by
            // the same "R<rotation>S<state>" names.
            beeAnimator.SetAnimationClips(parent.GetSpritesheetAnimator().GetAnimationClips(), 15);

            // 48 * 60 = 2880 minutes, so a new hive waits 48 game hours before its bees can first
            // appear.
            minutesUntilBees = 48 * 60;
            // 1 / 4320 per minute: in spring with bees out the whole time, the hive fills from 0
            // to 1 in 4320 minutes (72 hours); at the summer factor of 0.5 it takes 144 hours.
            increaseRatePerMinute = 1f / (72 * 60);
        }

        public ISerializableItem Serialize()
        {
            StructureBehaviorSaveData behaviorSaveData = new StructureBehaviorSaveData();

            BeeHiveSaveData beeHiveSaveData = new BeeHiveSaveData();
            beeHiveSaveData.beesVisible = this.beesVisible;
            beeHiveSaveData.filledAmount = this.filledAmount;
            beeHiveSaveData.minutesDozedLeft = this.minutesDozedLeft;
            beeHiveSaveData.minutesUntilBees = this.minutesUntilBees;

            // The hive fields are stored as JSON inside the generic behaviour save container, so
            // LoadSaveData must parse the same BeeHiveSaveData type.
            behaviorSaveData.behaviorSaveDataAsJSON = JsonUtility.ToJson(beeHiveSaveData);

            return behaviorSaveData;
        }

        public IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            StructureBehaviorSaveData behaviorSaveData = (StructureBehaviorSaveData)saveData;
            BeeHiveSaveData beeHiveSaveData = (BeeHiveSaveData)JsonUtility.FromJson(behaviorSaveData.behaviorSaveDataAsJSON, typeof(BeeHiveSaveData));

            this.beesVisible = beeHiveSaveData.beesVisible;
            this.minutesUntilBees = beeHiveSaveData.minutesUntilBees;
            this.filledAmount = beeHiveSaveData.filledAmount;
            this.minutesDozedLeft = beeHiveSaveData.minutesDozedLeft;

            yield break;
        }

        public IEnumerator BindSaveData(ISerializableItem saveData)
        {
            yield break;
        }

        public IEnumerator AfterLoadingFinished()
        {
            // Ticks begin only after loading has finished; OnDestroy removes this same listener.
            GameManager.instance.onMinuteTick.AddListener(this.OnMinuteTick);
            this.RefreshSprite();
            yield break;
        }

        public void InitData()
        {
        }

        public string GetUIBehaviorDetailText()
        {
            string infoText = LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName);

            float percentageFilled = this.filledAmount * 100f;
            // The en-US culture fixes the decimal separator, so a fill of 0.4567 shows as "45.67%"
            // whatever the player's locale.
            infoText += "\r\n" + LocalizationManager.GetUIText("Beehive_Filled") + ": " + percentageFilled.ToString("F2", CultureInfo.CreateSpecificCulture("en-US")) + "%";

            return infoText;
        }

        public void OnDestroy()
        {
            // Guards teardown, where the GameManager instance may already be gone.
            if (GameManager.instance != null)
            {
                GameManager.instance.onMinuteTick.RemoveListener(this.OnMinuteTick);
            }
        }

        public void RefreshSprite()
        {
            this.beeSpriteRenderer.gameObject.SetActive(this.beesVisible);

            if (this.beesVisible)
            {
                // State 2 is the normal bee animation and state 3 the dozed one, matching the clip
                // names built below.
                int stateID = 2;

                if (this.minutesDozedLeft > 0)
                {
                    stateID = 3;
                }

                int rotation = this.parent.GetRotation();

                // For example, rotation 90 while dozed selects "R90S3".
                this.beeAnimator.SetState("R" + rotation.ToString() + "S" + stateID.ToString());
            }

            // Set 1 is used only when the hive is exactly full. The clamp in OnMinuteTick makes
            // reaching exactly 1 possible.
            if (this.filledAmount == 1)
            {
                parent.SetSetID(1);
            }
            else
            {
                parent.SetSetID(0);
            }
        }

        public void Occupy(AIAgent AIAGent)
        {
        }

        public void Leave(AIAgent AIAgent)
        {
        }

        public void OnAddedToFamily(ActiveOrganization activeOrganization)
        {
        }

        public void OnRemovedFromFamily(ActiveOrganization activeOrganization, Zone zone)
        {
        }

        private void OnMinuteTick(uint minute, uint deltaMinutes)
        {
            SeasonName sesonName = GameManager.instance.GetCurrentSeasonName();

            bool animalsHideFromWeather = WeatherManager.instance.GetAnimalsHideFromWeatherEffect();

            uint hourOfDay = WorldTime.GetHourOfDay(GameManager.instance.GetWorldTime());

            // Bees may be out only for hours 6 through 21 inclusive.
            bool isTooDarkForBees = hourOfDay < 6 || hourOfDay > 21;
            bool isWinter = sesonName == SeasonName.Winter;

            bool beesShouldBeVisible = !animalsHideFromWeather && !isTooDarkForBees && !isWinter;

            // Hiding is not instant: every tick rolls a chance. When the roll succeeds, the bees
            // hide and the countdown restarts at a random 30 to 119 minutes, because the integer
            // Random.Range excludes its upper bound.
            if (this.beesVisible && beesShouldBeVisible == false)
            {
                this.beesVisible = this.RollForFlipVisibility(deltaMinutes) == false;

                if (this.beesVisible == false)
                {
                    this.minutesUntilBees = UnityEngine.Random.Range(30, 120);
                    this.RefreshSprite();
                }
            }
            else if (this.beesVisible == false && beesShouldBeVisible)
            {
                // The countdown is clamped at 0, so every later good-weather tick rolls to reveal
                // the bees.
                this.minutesUntilBees -= (int)deltaMinutes;
                if (this.minutesUntilBees <= 0)
                {
                    this.minutesUntilBees = 0;
                    this.beesVisible = this.RollForFlipVisibility(deltaMinutes);

                    if (this.beesVisible)
                    {
                        this.RefreshSprite();
                    }
                }
            }

            // Dozing counts down whether or not the bees are visible. The hive is redrawn once it
            // runs out, to go back to state 2.
            if (this.minutesDozedLeft > 0f)
            {
                this.minutesDozedLeft -= (int)deltaMinutes;

                if (this.minutesDozedLeft <= 0)
                {
                    this.RefreshSprite();
                }
            }

            // The hive fills only while bees are visible. Bees can stay visible into winter until
            // their hiding roll succeeds, so the winter factor of 0 still matters.
            if (this.beesVisible && this.filledAmount < 1f)
            {
                float fillAmount = this.increaseRatePerMinute * deltaMinutes;

                switch (sesonName)
                {
                    case SeasonName.Spring:
                    fillAmount *= 1f;
                    break;

                    case SeasonName.Summer:
                    fillAmount *= 0.5f;
                    break;

                    case SeasonName.Autumn:
                    fillAmount *= 0.25f;
                    break;

                    case SeasonName.Winter:
                    fillAmount *= 0f;
                    break;

                    default:
                    break;
                }

                // Clamped so the value lands exactly on 1, which CanBeHavervested and
                // RefreshSprite compare against.
                this.filledAmount = Mathf.Min(this.filledAmount + fillAmount, 1f);

                // This block only runs while the hive is below 1, so the switch to the full sprite
                // happens once, on the tick the hive fills.
                if (this.CanBeHavervested())
                {
                    this.RefreshSprite();
                }

                if (parent.IsHighlighted())
                {
                    UIManager.instance.RefreshSelectedItemDetailText();
                }
            }
        }

        private bool RollForFlipVisibility(uint deltaMinutes)
        {
            float chancePerHour = 0.1f;

            // The chance is 1 - (1 - 0.1)^deltaMinutes. A 1-minute tick gives 0.1 and a 5-minute
            // tick gives 1 - 0.9^5 ≈ 0.41, so one long tick matches several 1-minute rolls.
            return MathUtils.RollChance(1f - Mathf.Pow(1f - chancePerHour, deltaMinutes));
        }
        #endregion

        public bool CanBeHavervested()
        {
            // The exact float comparison works because filling is clamped to 1f and Harvest resets
            // to 0.
            return this.filledAmount == 1;
        }

        public void TryDozeHive()
        {
            // Only visible bees can be dozed. Doing so sets 2 * 60 = 120 minutes of dozing and
            // redraws in state 3.
            if(this.beesVisible)
            {
                this.StartSmokeSFX();
                this.minutesDozedLeft = 2 * 60;
                this.RefreshSprite();
            }
        }

        public void StartSmokeSFX()
        {
            // The effect is created only while the field is unset. The field stays set afterwards,
            // so later dozes skip creating another effect.
            if (this.dustFX == null)
            {
                GameObject effectObject = GameObject.Instantiate(BuildManager.instance.dustFX);
                effectObject.transform.parent = this.parent.transform;
                effectObject.transform.localPosition = new Vector3(0, 0, 0);
                this.dustFX = effectObject.GetComponent<SpriteEffect>();
                this.dustFX.StartEffect(this.parent.GetRotation());
            }
        }

        public void Harvest()
        {
            // Empties the hive whatever its level. The redraw returns the structure to set 0.
            this.filledAmount = 0;
            this.RefreshSprite();

            if (this.parent.IsHighlighted())
            {
                UIManager.instance.RefreshSelectedItemDetailText();
            }
        }
    }
}
