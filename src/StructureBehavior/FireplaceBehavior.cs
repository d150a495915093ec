/*
 * Drives a fuel-burning fire that is both a light and a heat source. A LightAnimator owns the
 * light; its start and stop events loop or stop a campfire sound and notify heat-source listeners.
 * IsHeatSourceActive asks the animator rather than the isActive flag. Fuel is counted in minutes
 * and burned on each minute tick while the fire is active, and TurnOff runs when it is used up.
 * Save data nests the animator's own record next to the flag and fuel count, and load, bind and
 * after-load calls are passed on to the animator.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace StructureBehavior
{
    /// <summary>
    /// The animator's nested record plus the fire's flag and fuel, written with JsonUtility into
    /// the generic behavior save record.
    /// </summary>
    [System.Serializable]
    public class FireplaceBehaviorSaveData : ISerializableItem
    {
        public LightAnimatorSaveData animatorSaveData;
        public bool isActive;
        public int fuelMinutes;
    }

    public class FireplaceBehavior : IStructureBehavior, ISerializable, IHeatSource
    {
        private Structure parent;
        private Light2D light;
        private LightAnimator lightAnimator;
        private HeatSourceChangedEvent onHeatSourceChanged;

        /// <summary>
        /// Fuel added per refill: 24 * 60 * 2 = 2880 minutes, which is two in-game days, since each
        /// game minute burns one fuel minute.
        /// </summary>
        private int refillMinutes = 24 * 60 * 2;
        private int fuelMinutes;
        private bool isActive;

        public FireplaceBehavior(Structure parent)
        {
            this.parent = parent;
            lightAnimator = new LightAnimator();
            lightAnimator.Init(parent.GetLightSource(), parent);
            light = parent.GetLightSource();

            // Subscribed at construction; OnDestroy removes it together with the four animator
            // listeners.
            GameManager.instance.onMinuteTick.AddListener(OnMinuteTick);

            // Sound follows the animator: a looping campfire SFX on start and StopSFX on stop.
            lightAnimator.OnLightStart.AddListener(OnLightStart);
            lightAnimator.OnLightStop.AddListener(OnLightStop);

            onHeatSourceChanged = new HeatSourceChangedEvent();

            // A second pair of listeners on the same events, so every light start or stop also
            // raises onHeatSourceChanged with this fireplace.
            lightAnimator.OnLightStart.AddListener(OnLightChanged);
            lightAnimator.OnLightStop.AddListener(OnLightChanged);
        }

        private void OnLightChanged()
        {
            onHeatSourceChanged.Invoke(this);
        }

        private void OnLightStart()
        {
            parent.PlaySFX(new SFXData(SFXName.CampfireLoop, 0, 0, true));
        }

        private void OnLightStop()
        {
            parent.StopSFX();
        }

        public ISerializableItem Serialize()
        {
            StructureBehaviorSaveData saveData = new StructureBehaviorSaveData();

            FireplaceBehaviorSaveData behaviorSaveData = new FireplaceBehaviorSaveData();
            behaviorSaveData.animatorSaveData = (LightAnimatorSaveData)lightAnimator.Serialize();
            behaviorSaveData.isActive = this.isActive;
            behaviorSaveData.fuelMinutes = this.fuelMinutes;

            saveData.behaviorSaveDataAsJSON = JsonUtility.ToJson(behaviorSaveData);

            return saveData;
        }

        public IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            FireplaceBehaviorSaveData behaviorSaveData = JsonUtility.FromJson<FireplaceBehaviorSaveData>(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON);

            // A failed parse ends the coroutine early and leaves all fields at their current
            // values.
            if (behaviorSaveData == null)
                yield break;

            // Load animator save data
            if (behaviorSaveData.animatorSaveData != null)
                lightAnimator.LoadSaveData(behaviorSaveData.animatorSaveData).MoveNext();

            // The flag and fuel are restored without calling TurnOn, so this method starts no
            // light.
            this.isActive = behaviorSaveData.isActive;
            this.fuelMinutes = behaviorSaveData.fuelMinutes;
            yield return null;
        }

        public IEnumerator BindSaveData(ISerializableItem saveData)
        {
            FireplaceBehaviorSaveData behaviorSaveData = JsonUtility.FromJson<FireplaceBehaviorSaveData>(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON);

            if (behaviorSaveData == null)
                yield break;

            // Load animator save data
            if (behaviorSaveData.animatorSaveData != null)
                lightAnimator.BindSaveData(behaviorSaveData.animatorSaveData).MoveNext();

            yield return null;
        }

        public void InitData()
        {        
        }

        public IEnumerator AfterLoadingFinished()
        {
            // Uses the same single MoveNext step as loading.
            lightAnimator.AfterLoadingFinished().MoveNext();

            yield return null;
        }

        public string GetUIBehaviorDetailText()
        {
            return LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName);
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

        public bool IsHeatSourceActive()
        {
            // Heat follows whether the animator's light is alive, not isActive or fuel.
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
            return onHeatSourceChanged;
        }

        public void Refill()
        {
            // Refills stack with no cap: 500 minutes left plus one refill gives 3380.
            fuelMinutes += refillMinutes;
        }

        public bool RequiresRefill()
        {
            // The threshold is a quarter of one refill, 2880 / 4 = 720: 719 minutes left asks for
            // a refill, 720 does not.
            return fuelMinutes < refillMinutes / 4;
        }

        public void TurnOn()
        {
            // An empty fireplace cannot be lit, and the call then does nothing.
            if (fuelMinutes > 0)
            {
                isActive = true;
                lightAnimator.StartLight();
            }
        }

        public void TurnOff()
        {
            // Clearing the flag stops the minute tick from burning fuel.
            isActive = false;
            lightAnimator.StopLight();
        }

        private void OnMinuteTick(uint minute, uint deltaMinutes)
        {
            if (isActive && fuelMinutes > 0)
            {
                // Burns the elapsed minutes and clamps at zero: 10 left with 15 passed gives 0,
                // which calls TurnOff.
                fuelMinutes = Mathf.Max(0, fuelMinutes - (int)deltaMinutes);
                if (fuelMinutes == 0)
                {
                    TurnOff();
                }
            }
        }
    }
}
