/*
 * Drives a structure's light, which also serves as a heat source, through a LightAnimator that it
 * creates and saves through. Each game minute OnMinuteTick compares the global temperature and the
 * hour against the weather thresholds, then starts or stops the animator. The animator's start and
 * stop events raise the heat-source-changed event, and the stop event also stops the structure's
 * sound. Save data wraps only the animator's own state. Loading runs through LoadSaveData,
 * BindSaveData and AfterLoadingFinished, and the last of these also applies the current weather
 * rule once.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering.Universal;

namespace StructureBehavior
{
    [System.Serializable]
    public class LightsourceBehaviorSaveData : ISerializableItem
    {
        /// <summary>
        /// Holds the animator's own save state, which is the only thing this behavior persists.
        /// </summary>
        public LightAnimatorSaveData animatorSaveData;
    }
    public class LightsourceBehavior : IStructureBehavior, IHeatSource
    {
        private Structure parent;
        private Light2D light;

        private LightAnimator lightAnimator;

        private HeatSourceChangedEvent heatSourceChanged;

        public LightsourceBehavior(Structure parent)
        {
            lightAnimator = new LightAnimator();
            lightAnimator.Init(parent.GetLightSource(), parent);

            this.parent = parent;
            light = parent.GetLightSource();
            GameManager.instance.onMinuteTick.AddListener(OnMinuteTick);

            lightAnimator.OnLightStart.AddListener(OnLightStart);
            lightAnimator.OnLightStop.AddListener(OnLightStop);

            heatSourceChanged = new HeatSourceChangedEvent();
            // A second listener on the same events, so every start or stop is reported through
            // heatSourceChanged; listeners can then query IsHeatSourceActive.
            lightAnimator.OnLightStart.AddListener(OnLightChanged);
            lightAnimator.OnLightStop.AddListener(OnLightChanged);

        }

        private void OnLightChanged()
        {
            heatSourceChanged.Invoke(this);
        }

        private void OnLightStart()
        {
        }

        private void OnLightStop()
        {
            parent.StopSFX();
        }


        public ISerializableItem Serialize()
        {
            StructureBehaviorSaveData structureBehaviorSaveData = new StructureBehaviorSaveData();

            LightsourceBehaviorSaveData behaviorSaveData = new LightsourceBehaviorSaveData();
            behaviorSaveData.animatorSaveData = (LightAnimatorSaveData)lightAnimator.Serialize();

            structureBehaviorSaveData.behaviorSaveDataAsJSON = JsonUtility.ToJson(behaviorSaveData);

            return structureBehaviorSaveData;
        }

        public IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            LightsourceBehaviorSaveData behaviorSaveData = JsonUtility.FromJson<LightsourceBehaviorSaveData>(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON);

            // MoveNext runs the animator's routine synchronously up to its first yield instead of
            // handing it to a coroutine runner.
            lightAnimator.LoadSaveData(behaviorSaveData.animatorSaveData).MoveNext();

            yield break;
        }

        public IEnumerator BindSaveData(ISerializableItem saveData)
        {
            LightsourceBehaviorSaveData behaviorSaveData = JsonUtility.FromJson<LightsourceBehaviorSaveData>(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON);

            lightAnimator.BindSaveData(behaviorSaveData.animatorSaveData).MoveNext();

            yield break;
        }

        public void InitData()
        {

        }

        public IEnumerator AfterLoadingFinished()
        {
            lightAnimator.AfterLoadingFinished().MoveNext();
            // Zero elapsed minutes makes the hour-6 and hour-16 chances (59/60)^0 = 1, so those
            // hours leave the light unchanged unless Random.value is exactly 1; the other branches
            // apply at once.
            OnMinuteTick(0, 0);
            yield break;
        }

        public string GetUIBehaviorDetailText()
        {
            return LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName);
        }



        private void OnMinuteTick(uint minute, uint deltaMinutes)
        {
            uint hour = WorldTime.GetHourOfDay(GameManager.instance.GetWorldTime());
            var tresholds = WeatherManager.instance.weatherData.heatSourceTurnOnOffThreshold;
            // Below x the light always runs and above y it follows the hour; between x and y
            // inclusive nothing is changed, so the light keeps its current state.
            float currentTemp = WeatherManager.instance.globalTemperature;

            // Weather is too cold. Light should be NEVER off. 
            if (currentTemp < tresholds.x)
            {
                lightAnimator.StartLight();
                return;
            }
            else if (currentTemp > tresholds.y)
            {
                // Above y the light is turned off from hour 7 up to 16, may go off by chance
                // during hour 6 or come on by chance during hour 16, and is turned on at any other
                // hour.
                if (hour >= 7 && hour < 16)
                {
                    lightAnimator.StopLight();
                    return;
                }
                else if (hour == 6)
                {
                    // A per-minute chance of 1/60, compounded over the elapsed minutes: for
                    // deltaMinutes 1 the stop chance is 1/60, and for 30 it is 1 - (59/60)^30,
                    // about 0.40.
                    float chanceToDeactivate = 1f / 60f;
                    float chanceLightNotStopped = Mathf.Pow(1 - chanceToDeactivate, deltaMinutes);
                    if (UnityEngine.Random.value >= chanceLightNotStopped)
                    {
                        lightAnimator.StopLight();
                        return;
                    }
                }
                else if (hour == 16)
                {
                    float chanceToActivate = 1 / 60f;
                    // Same compounding as at hour 6, so the light starts with probability 1 -
                    // (59/60)^deltaMinutes; the computed value is the chance the light does not
                    // start yet.
                    float chanceLightStarted = Mathf.Pow(1 - chanceToActivate, deltaMinutes);
                    if (UnityEngine.Random.value >= chanceLightStarted)
                    {
                        lightAnimator.StartLight();
                        return;
                    }
                }
                else
                {
                    lightAnimator.StartLight();
                }
            }
        }

        public void RefreshSprite()
        {

        }


        public void OnDestroy()
        {
            GameManager.instance.onMinuteTick.RemoveListener(OnMinuteTick);
            lightAnimator.OnLightStart.RemoveListener(OnLightChanged);
            lightAnimator.OnLightStop.RemoveListener(OnLightChanged);
            lightAnimator.OnLightStart.RemoveListener(OnLightStart);
            lightAnimator.OnLightStop.RemoveListener(OnLightStop);
            lightAnimator.OnDestroy();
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

        public bool IsHeatSourceActive()
        {
            // Heat output follows the light: the source counts as active exactly while the
            // animator reports itself alive.
            return lightAnimator.IsAlive();
        }

        public float GetHeatSourceTemperature()
        {
            return parent.GetStructureAsset().heatSourceTemperature;
        }

        public Vector3Int GetPosInGrid()
        {
            return parent.GetPosInGrid();
        }

        public HeatSourceChangedEvent GetOnHeatSourceChangedEvent()
        {
            return heatSourceChanged;
        }

        public bool RequiresRefill()
        {
            return false;
        }

        public void Refill()
        {
        }

        public void TurnOn()
        {
        }

        public void TurnOff()
        {
        }
    }
}
