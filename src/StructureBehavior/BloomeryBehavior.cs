/*
 * Drives a bloomery structure through three states, Empty, Blooming and Open, held in one enum
 * that is saved as its int value. StartBlooming, Open and Clear set the state. RefreshSprite then
 * maps it to the structure's set ID and starts or stops the smoke effect and looping sound, and
 * each of the three fires the heat-source changed event. As an IHeatSource it reports heat only
 * while Blooming, using the temperature from the structure asset and the structure's grid
 * position; the refill and on/off members do nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace StructureBehavior
{
    [System.Serializable]
    public class BloomeryBehaviorSaveData : ISerializableItem
    {
        /// <summary>
        /// The int value of BloomeryState; LoadSaveData casts it back to the enum.
        /// </summary>
        public int state;
    }

    public class BloomeryBehavior : IStructureBehavior, ISerializable, IHeatSource
    {
        private Structure parent;
        private BloomeryState state;
        private HeatSourceChangedEvent heatSourceChanged;

        #region smoke fx
        private SpriteEffect smokeFX;
        #endregion

        #region StructureBehavior interface
        public BloomeryBehavior(Structure parent)
        {
            this.parent = parent;
            // Created once, so listeners stay attached across state changes;
            // GetOnHeatSourceChangedEvent hands out this same instance.
            heatSourceChanged = new HeatSourceChangedEvent();
        }

        public ISerializableItem Serialize()
        {
            StructureBehaviorSaveData behaviorSaveData = new StructureBehaviorSaveData();

            BloomeryBehaviorSaveData bloomeryBehaviorSaveData = new BloomeryBehaviorSaveData();
            bloomeryBehaviorSaveData.state = (int)this.state;

            // The bloomery state is stored as JSON inside the generic behaviour save container.
            behaviorSaveData.behaviorSaveDataAsJSON = JsonUtility.ToJson(bloomeryBehaviorSaveData);

            return behaviorSaveData;
        }

        public IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            StructureBehaviorSaveData behaviorSaveData = (StructureBehaviorSaveData)saveData;
            BloomeryBehaviorSaveData bloomeryBehaviorSaveData = (BloomeryBehaviorSaveData)JsonUtility.FromJson(behaviorSaveData.behaviorSaveDataAsJSON, typeof(BloomeryBehaviorSaveData));

            this.state = (BloomeryState)bloomeryBehaviorSaveData.state;

            yield break;
        }

        public IEnumerator BindSaveData(ISerializableItem saveData)
        {
            yield break;
        }

        public void InitData()
        {
        }

        public IEnumerator AfterLoadingFinished()
        {
            // The smoke effect object is not saved, so this redraw recreates smoke and sound for a
            // bloomery that was saved mid-bloom.
            this.RefreshSprite();
            yield break;
        }

        public string GetUIBehaviorDetailText()
        {
            string infoText = LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName);

            return infoText;
        }
        #endregion

        #region Bloomery Behavior Specific Methods

        public void StartBlooming()
        {
            this.state = BloomeryState.Blooming;
            // The start sound plays before RefreshSprite, which then begins the loop sound through
            // StartSmokeSFX.
            this.parent.PlaySFX(new SFXData(SFXName.Bloomery_Start, 0, 0, false));
            this.RefreshSprite();

            // Listeners must be told because IsHeatSourceActive changes with the state; Open and
            // Clear invoke it as well.
            this.heatSourceChanged.Invoke(this);
        }

        public void Open()
        {
            this.state = BloomeryState.Open;
            this.RefreshSprite();

            this.heatSourceChanged.Invoke(this);
        }

        public void Clear()
        {
            this.state = BloomeryState.Empty;
            this.RefreshSprite();

            this.heatSourceChanged.Invoke(this);
        }

        public BloomeryState GetState()
        {
            return this.state;
        }

        public void StartSmokeSFX()
        {
            // The null check keeps repeated RefreshSprite calls in the Blooming state from
            // stacking effects and loop sounds.
            if (this.smokeFX == null)
            {
                GameObject effectObject = GameObject.Instantiate(BuildManager.instance.smokeFX);
                effectObject.transform.parent = this.parent.transform;
                // Smoke appears 0.75 units above the structure's origin.
                effectObject.transform.localPosition = new Vector3(0, 0.75f, 0);
                this.smokeFX = effectObject.GetComponent<SpriteEffect>();
                this.smokeFX.StartEffect(0);

                this.parent.PlaySFX(new SFXData(SFXName.Bloomery_Loop, 0, 0, true));
            }
        }

        public void EndSMokeSFX()
        {
            // Does nothing when no smoke is running, so the Empty and Open redraws can call it
            // every time.
            if (this.smokeFX != null)
            {
                this.parent.StopSFX();
                this.smokeFX.EndEffect();
                // Clearing the field lets a later StartSmokeSFX create a fresh effect.
                this.smokeFX = null;
            }
        }

        public bool IsEmpty()
        {
            return this.state == BloomeryState.Empty;
        }
        #endregion

        #region StructureBehavior interface
        public void RefreshSprite()
        {
            // Empty maps to set 0, Blooming to set 1 with smoke, and Open to set 2. Only Blooming
            // keeps the smoke running.
            if (this.state == BloomeryState.Empty)
            {
                this.parent.SetSetID(0);
                this.EndSMokeSFX();
            }
            else if (this.state == BloomeryState.Blooming)
            {
                this.parent.SetSetID(1);
                this.StartSmokeSFX();
            }
            else if (this.state == BloomeryState.Open)
            {
                this.parent.SetSetID(2);
                this.EndSMokeSFX();
            }
        }

        public void OnDestroy()
        {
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
        #endregion

        #region IHeatSource interface implementation
        public bool IsHeatSourceActive()
        {
            // Only the Blooming state counts as a live heat source; the state setters fire
            // heatSourceChanged so listeners can re-read this.
            return this.state == BloomeryState.Blooming;
        }

        public float GetHeatSourceTemperature()
        {
            return this.parent.GetStructureAsset().heatSourceTemperature;
        }

        public Vector3Int GetPosInGrid()
        {
            return parent.GetPosInGrid();
        }

        public HeatSourceChangedEvent GetOnHeatSourceChangedEvent()
        {
            return this.heatSourceChanged;
        }
        #endregion

        #region IHeatSource - not used interface implementation
        /// <summary>
        /// The bloomery has no fuel to refill, so this always reports false and the fuel and switch
        /// members below are empty.
        /// </summary>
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
        #endregion
    }
}
