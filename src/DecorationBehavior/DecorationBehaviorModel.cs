/*
 * Attaches per-decoration logic to a Decoration through an abstract base that holds the decoration
 * and a default localized detail text, while each subclass supplies its own save and load
 * coroutines. LightSourceBehavior runs a LightAnimator from the world clock and the global
 * temperature, and reports the outcome as a heat source whose grid cell is the decoration's cell
 * plus a rotated offset. StandardBehavior keeps no state and only resets the sprite set after
 * loading. Both subclasses serialize into DecorationBehaviorSaveData, and the light behavior nests
 * its own data there as JSON.
 */
using System.Collections;
using UnityEngine;

namespace DecorationBehavior {
    public abstract class BaseDecorationBehavior : ISerializable {
        /// <summary>
        /// Set once by the constructor; subclasses read rotation, light source and asset data from
        /// it.
        /// </summary>
        protected Decoration decoration;

        public abstract ISerializableItem Serialize();
        public abstract IEnumerator LoadSaveData(ISerializableItem saveData);
        public abstract IEnumerator BindSaveData(ISerializableItem saveData);
        public abstract IEnumerator AfterLoadingFinished();
        public abstract void OnDestroy();

        public BaseDecorationBehavior(Decoration decoration) {
            this.decoration = decoration;
        }

        /// <summary>
        /// The default detail text is the localized display name of the decoration asset's
        /// decorationName; subclasses may override it.
        /// </summary>
        public virtual string GetUIBehaviorDetailText()
        {
            return LocalizationManager.GetDisplayName(decoration.GetDecorationAsset().decorationName);
        }

        public virtual void RefreshSprite(){ }

        public Decoration GetDecoration() {
            return decoration;
        }
    }

  

    [System.Serializable]
    public class LightSourceBehaviorSaveData : ISerializableItem {

        /// <summary>
        /// Filled from lightAnimator.Serialize() and stored inside DecorationBehaviorSaveData as a
        /// JSON string, not as a nested object.
        /// </summary>
        public LightAnimatorSaveData animatorSaveData;
    }

 

    public class LightSourceBehavior : BaseDecorationBehavior, IHeatSource
    {
        private UnityEngine.Rendering.Universal.Light2D light;
        private LightAnimator lightAnimator;

        private HeatSourceChangedEvent heatSourceChanged;
        /// <summary>
        /// Rotated by the decoration's rotation once, in the constructor, so GetPosInGrid only has
        /// to add it.
        /// </summary>
        private Vector3Int heatOffset;

        public LightSourceBehavior(Decoration decoration, Vector3Int heatOffset) : base(decoration)
        {
            var rotation = decoration.GetRotation();
            this.heatOffset = MathUtils.RotateVectorWithRotation(heatOffset, rotation);
            lightAnimator = new LightAnimator();
            lightAnimator.Init(decoration.GetLightSource(), decoration);
            light = decoration.GetLightSource();
            // Subscribed here and removed in OnDestroy; each minute tick decides again whether the
            // light should run.
            GameManager.instance.onMinuteTick.AddListener(OnMinuteTick);

            lightAnimator.OnLightStart.AddListener(OnLightStart);
            lightAnimator.OnLightStop.AddListener(OnLightStop);
            // Runs the tick logic once with zero elapsed minutes, which makes inverse 1 at hours 6
            // and 16, so the random switch there almost never fires. This happens before
            // heatSourceChanged exists and before OnLightChanged is subscribed, so a start or stop
            // raised here reaches no heat listeners.
            OnMinuteTick(0, 0);

            heatSourceChanged = new HeatSourceChangedEvent();

            // OnLightChanged forwards every start and stop to heatSourceChanged, so heat consumers
            // learn when IsHeatSourceActive may have changed.
            lightAnimator.OnLightStart.AddListener(OnLightChanged);
            lightAnimator.OnLightStop.AddListener(OnLightChanged);

            // The hour alone then sets the initial state: hours 7 to 15 stop the light and all
            // other hours start it, which overrides what the temperature check in OnMinuteTick(0,
            // 0) chose.
            uint hour = WorldTime.GetHourOfDay(GameManager.instance.GetWorldTime());

            if (hour >= 7 && hour < 16)
            {
                lightAnimator.StopLight();
            }
            else
            {
               lightAnimator.StartLight();
            }
        }

        /// <summary>
        /// The animator data is nested as JSON inside a DecorationBehaviorSaveData, so LoadSaveData
        /// and BindSaveData must parse behaviorSaveDataAsJSON back into
        /// LightSourceBehaviorSaveData.
        /// </summary>
        public override ISerializableItem Serialize()
        {
            DecorationBehaviorSaveData data = new DecorationBehaviorSaveData();
            LightSourceBehaviorSaveData bData = new LightSourceBehaviorSaveData();
            bData.animatorSaveData = (LightAnimatorSaveData)lightAnimator.Serialize();
            data.behaviorSaveDataAsJSON = JsonUtility.ToJson(bData);
            return data;
        }

        public override IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            LightSourceBehaviorSaveData bData = JsonUtility.FromJson<LightSourceBehaviorSaveData>(((DecorationBehaviorSaveData)saveData).behaviorSaveDataAsJSON);
            // MoveNext advances the animator's coroutine only to its first yield, so only the work
            // before that yield runs here.
            lightAnimator.LoadSaveData(bData.animatorSaveData).MoveNext();
            yield return 0;
        }

        public override IEnumerator BindSaveData(ISerializableItem saveData)
        {
            LightSourceBehaviorSaveData bData = JsonUtility.FromJson<LightSourceBehaviorSaveData>(((DecorationBehaviorSaveData)saveData).behaviorSaveDataAsJSON);
            lightAnimator.BindSaveData(bData.animatorSaveData).MoveNext();
            yield return 0;
        }

        public override IEnumerator AfterLoadingFinished()
        {
            lightAnimator.AfterLoadingFinished().MoveNext();
            yield break;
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

        }

        /// <summary>
        /// Temperature is checked first: below the threshold's x component the light starts at any
        /// hour. Otherwise hours 7 to 15 stop it, hour 6 may stop it and hour 16 may start it by
        /// chance, and every other hour starts it.
        /// </summary>
        private void OnMinuteTick(uint minute, uint deltaMinutes)
        {
            uint hour = WorldTime.GetHourOfDay(GameManager.instance.GetWorldTime());
            var tempThreshold = WeatherManager.instance.weatherData.heatSourceTurnOnOffThreshold;

            if (WeatherManager.instance.globalTemperature < tempThreshold.x)
            {
                lightAnimator.StartLight();
                return;
            }

            //Hardcoded cutoff times
            if (hour >= 7 && hour < 16)
            {
                lightAnimator.StopLight();
            }
            else if (hour == 6)
            {
                //add a low chance the light is still running, fake a random activation this minute
                float chance = 1.0f / 60.0f;
                // inverse is the chance that none of the deltaMinutes minutes fired at 1/60 each,
                // so Random.value >= inverse means at least one did. Example: deltaMinutes 1 gives
                // inverse ≈ 0.9833, about a 1.7% chance; deltaMinutes 30 gives ≈ 0.604, about 40%.
                float inverse = Mathf.Pow(1.0f - chance, deltaMinutes);

                if (Random.value >= inverse)
                {
                    lightAnimator.StopLight();
                }
            }
            else if (hour == 16)
            {
                //add a low chance the light is still running, fake a random activation this minute
                float chance = 1.0f / 60.0f;
                float inverse = Mathf.Pow(1.0f - chance, deltaMinutes);

                // This is the same draw as at hour 6, but it starts the light, so switching on is
                // spread over hour 16 and becomes certain from hour 17.
                if (Random.value >= inverse)
                {
                    lightAnimator.StartLight();
                }
            }
            else
            {
                lightAnimator.StartLight();
            }
        }

        /// <summary>
        /// Removes every listener the constructor added, including both pairs on the animator, then
        /// lets the animator clean up; without this the minute tick would keep calling into this
        /// behavior.
        /// </summary>
        public override void OnDestroy()
        {
            GameManager.instance.onMinuteTick.RemoveListener(OnMinuteTick);
            lightAnimator.OnLightStart.RemoveListener(OnLightChanged);
            lightAnimator.OnLightStop.RemoveListener(OnLightChanged);

            lightAnimator.OnLightStart.RemoveListener(OnLightStart);
            lightAnimator.OnLightStop.RemoveListener(OnLightStop);
            lightAnimator.OnDestroy();
        }

        //Implementation of IHeatSource:
        public bool IsHeatSourceActive()
        {
            // Heat is active exactly when the animator reports IsAlive, so it follows the light's
            // state, not the temperature directly.
            return lightAnimator.IsAlive();
        }

        public float GetHeatSourceTemperature()
        {
            return decoration.GetDecorationAsset().heatSourceTemperature;
        }

        public Vector3Int GetPosInGrid()
        {
            // Example: a decoration at (4, 2, 0) with a rotated offset of (0, 1, 0) gives off heat
            // at (4, 3, 0).
            return decoration.GetPosInGrid() + heatOffset;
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

   

    [System.Serializable]
    public class StandardBehaviorSaveData : ISerializableItem {

        public StandardBehaviorSaveData() { }
    }

    

    public class StandardBehavior : BaseDecorationBehavior {
        public StandardBehavior(Decoration decoration):base(decoration) {
 
        }

        /// <summary>
        /// Returns an empty DecorationBehaviorSaveData with no behaviorSaveDataAsJSON; the load
        /// hooks below never read the data.
        /// </summary>
        public override ISerializableItem Serialize()
        {
            return new DecorationBehaviorSaveData();
        }

        public override IEnumerator LoadSaveData(ISerializableItem saveData) //No need to load anything, unless more data are added later.
        {
            
            yield break;
        }

        public override IEnumerator BindSaveData(ISerializableItem saveData)
        {
            yield break;
        }

        public override IEnumerator AfterLoadingFinished()
        {
            // After loading, the sprite set is reset to 0 through RefreshSprite.
            RefreshSprite();
            yield break;
        }

        public override void RefreshSprite()
        {
            decoration.SetSetID(0);
        }

        public override void OnDestroy() { }
    }
}
