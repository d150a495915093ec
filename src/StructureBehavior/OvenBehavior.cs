/*
 * Runs an oven or furnace as a three-state machine. StartWorking moves it from Empty to Baking, a
 * minute tick moves it from Baking to Done once the counter reaches maxTime, and FinishWorking
 * moves it from Done back to Empty. It works as a heat source only while Baking, and it fires its
 * heat event when baking starts and when it ends. The minute-tick listener is attached in
 * AfterLoadingFinished and removed in OnDestroy. Opening and closing the door switch the parent's
 * sprite set, and the save data holds the enums as ints.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace StructureBehavior {
    [System.Serializable]
    public class OvenBehaviorSaveData : ISerializableItem {
        //Oven
        public int ovenState;
        public float maxTime;
        public float timeCounter;
        public bool open;
        public int product;
        public int ovenContext;
    }
    public class OvenBehavior : IStructureBehavior, ISerializable, IHeatSource {
        private Structure parent;
        private OvenBehaviorState ovenState;
        private OvenContext ovenContext;
        private float maxTime;
        private float timeCounter;
        private SpriteEffect smokeFX;
        private bool open;
        private ResourceName product;
        private HeatSourceChangedEvent heatSourceChanged;
        /// <summary>
        /// Chooses between the per-rotation furnace smoke positions and the single oven position in
        /// StartSmokeFX.
        /// </summary>
        private bool isFurnace;

        public OvenBehavior(Structure parent, bool isFurnace) {
            this.parent = parent;
            this.heatSourceChanged = new HeatSourceChangedEvent();
            this.isFurnace = isFurnace;
        }
        #region Save and Load
        public ISerializableItem Serialize() {
            StructureBehaviorSaveData saveData = new StructureBehaviorSaveData();
            OvenBehaviorSaveData behaviorSaveData = new OvenBehaviorSaveData();
            behaviorSaveData.ovenState = (int)this.ovenState;
            behaviorSaveData.maxTime = this.maxTime;
            behaviorSaveData.timeCounter = this.timeCounter;
            behaviorSaveData.open = this.open;
            behaviorSaveData.product = (int)this.product;
            behaviorSaveData.ovenContext = (int)this.ovenContext;
            saveData.behaviorSaveDataAsJSON = JsonUtility.ToJson(behaviorSaveData);
            return saveData;
        }

        public IEnumerator LoadSaveData(ISerializableItem saveData) {
            OvenBehaviorSaveData behaviorSaveData = (OvenBehaviorSaveData)JsonUtility.FromJson(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON, typeof(OvenBehaviorSaveData));
            this.ovenState = (OvenBehaviorState)behaviorSaveData.ovenState;
            this.maxTime = behaviorSaveData.maxTime;
            this.timeCounter = behaviorSaveData.timeCounter;
            this.open = behaviorSaveData.open;
            this.product = (ResourceName)behaviorSaveData.product;
            this.ovenContext = (OvenContext)behaviorSaveData.ovenContext;

            // The smoke effect object is not saved, so a Baking oven spawns a new one on load.
            if (this.ovenState == OvenBehaviorState.Baking) {
                StartSmokeFX();
            }   

            yield break;
        }
        public IEnumerator BindSaveData(ISerializableItem saveData) {
            yield break;
        }
        #endregion

        /// <summary>
        /// A new oven starts Empty, closed, with a zero counter; product and context keep their
        /// default enum values.
        /// </summary>
        public void InitData() {
            this.ovenState = OvenBehaviorState.Empty;
            this.timeCounter = 0;
            this.open = false;
        }
        public IEnumerator AfterLoadingFinished() {
            // Ticks start only after loading finishes, so the counter restored by LoadSaveData is
            // the one that advances.
            GameManager.instance.onMinuteTick.AddListener(new UnityAction<uint, uint>(OnMinuteTickAction));
            // Re-running Open restores the open sprite set (1 when Empty, otherwise 2), and it
            // also plays the door sound.
            if (open) {
                Open();
            }
            yield break;
        }

        public string GetUIBehaviorDetailText() {
            string text = LocalizationManager.GetDisplayName(this.parent.GetStructureAsset().structureName) + "\r\n";
            // Baking and Done show the product name; Empty shows only the state text.
            if (this.ovenState == OvenBehaviorState.Baking) {
                text += LocalizationManager.GetUIText("OvenStateCooking");
                text += " " + LocalizationManager.GetDisplayName(this.product);
            } else if (this.ovenState == OvenBehaviorState.Done) {
                text += LocalizationManager.GetUIText("OvenStateDone");
                text += " " + LocalizationManager.GetDisplayName(this.product);
            } else if (this.ovenState == OvenBehaviorState.Empty) {
                text += LocalizationManager.GetUIText("OvenStateEmpty");
            }
            return text;
        }

        public bool IsEmpty() {
            return this.ovenState == OvenBehaviorState.Empty;
        }
        public bool IsDoneBakingProduct(ResourceName product) {
            return this.ovenState == OvenBehaviorState.Done && this.product == product;
        }
        public bool IsBakingProduct(ResourceName product) {
            return this.ovenState == OvenBehaviorState.Baking && this.product == product;

        }
        public bool IsOpen() {
            return this.open;
        }
        /// <summary>
        /// Set ID 1 shows an open, empty oven; 2 shows it with contents. Close always returns to 0.
        /// </summary>
        public void Open() {
            this.open = true;
            this.parent.PlaySFX(new SFXData(SFXName.DoorOpen_Steel));

            if (this.IsEmpty()) {
                this.parent.SetSetID(1);
            } else {
                this.parent.SetSetID(2);
            }
        }

        public void Close() {
            this.open = false;
            this.parent.PlaySFX(new SFXData(SFXName.DoorClose_Steel));
            this.parent.SetSetID(0);
        }
        /// <summary>
        /// Called by NPCs. Used to make the oven work
        /// </summary>
        /// <param name="product">What product should the oven work on?</param>
        public bool StartWorking(float timeToCookInMinutes, ResourceName product, OvenContext context) {
            // No state check is made: the counter is reset to 0 and heat listeners are told the
            // source became active. The return value is always true.
            this.ovenContext = context;
            this.product = product;
            this.parent.PlaySFX(new SFXData(SFXName.OvenBaking, 0, 0, true));
            // maxTime is in the same minute units that OnMinuteTickAction adds to timeCounter.
            this.maxTime = timeToCookInMinutes;
            this.timeCounter = 0;
            SetOvenState(OvenBehaviorState.Baking);
            StartSmokeFX();
            this.parent.SetSetID(2);
            this.heatSourceChanged.Invoke(this);
            return true;
        }
        public ResourceName GetProduct() {
            return this.product;
        }
        /// <summary>
        /// FinishWorking does not clear product, so the Empty test keeps the leftover value from
        /// matching.
        /// </summary>
        public bool HasProduct(ResourceName product) {
            if (this.ovenState == OvenBehaviorState.Empty) {
                return false;
            }
            return this.product == product;

        }
        public OvenContext GetContext() {
            return this.ovenContext;
        }
        public bool HasContext(OvenContext context) {
            return this.ovenContext == context;
        }

        public void StartSmokeFX() {
            GameObject go = GameObject.Instantiate(BuildManager.instance.smokeFX);
            go.transform.parent = this.parent.transform;
            // Furnace smoke sits at a local offset chosen per rotation; an oven always uses (0,
            // 0.58, 0).
            if (isFurnace) {
                if (this.parent.GetRotation() == 0) {
                    go.transform.localPosition = new Vector3(-0.25f, 0.58f, 0f);
                } else if (this.parent.GetRotation() == 90) {
                    go.transform.localPosition = new Vector3(0.14f, 0.52f, 0f);
                } else if (this.parent.GetRotation() == 180) {
                    go.transform.localPosition = new Vector3(0.25f, 0.64f, 0f);
                } else if (this.parent.GetRotation() == 270) {
                    go.transform.localPosition = new Vector3(-0.08f, 0.88f, 0f);
                }
            } else {
                go.transform.localPosition = new Vector3(0f, 0.58f, 0f);
            }
            // The prefab must carry a SpriteEffect component; the reference is kept so the effect
            // can later be ended.
            this.smokeFX = go.GetComponent<SpriteEffect>();
            this.smokeFX.StartEffect(0);
        }

        /// <summary>
        /// Takes the oven from any state back to Empty, showing set 1, stopping sound and smoke,
        /// and zeroing the counter.
        /// </summary>
        public void FinishWorking() {
            this.parent.SetSetID(1);
            this.parent.StopSFX();
            if (this.smokeFX != null) {
                this.smokeFX.EndEffect();
                this.smokeFX = null;
            }
            SetOvenState(OvenBehaviorState.Empty);
            this.timeCounter = 0;
        }

        public void OnMinuteTickAction(uint minutes, uint minutesPassed) {
            if (this.ovenState == OvenBehaviorState.Baking) {
                // The counter grows by the minutes passed since the last tick and is not clamped.
                // With maxTime 30 and ticks of 10, 15 and 10, it reads 10, 25, then 35, and turns
                // Done on the third tick.
                timeCounter += minutesPassed;
                if (timeCounter >= maxTime) {
                    SetOvenState(OvenBehaviorState.Done);
                    // Sound is stopped only when a smoke effect exists. The heat event fires
                    // either way, since the source is no longer Baking.
                    if (this.smokeFX != null) {
                        this.parent.StopSFX();
                        this.smokeFX.EndEffect();
                        this.smokeFX = null;
                    }
                    this.heatSourceChanged.Invoke(this);
                }
            }
        }
        /// <summary>
        /// Same-state calls do nothing; a real change refreshes the detail panel only while this
        /// structure is highlighted.
        /// </summary>
        private void SetOvenState(OvenBehaviorState toState) {
            if (this.ovenState != toState) {
                this.ovenState = toState;
                if (this.parent.IsHighlighted()) {
                    UIManager.instance.RefreshSelectedItemDetailText();
                }
            }
        }
        public void RefreshSprite() { }

        public void OnDestroy() {
            // Skips removal when GameManager is already gone.
            if (GameManager.instance != null) {
            GameManager.instance.onMinuteTick.RemoveListener(new UnityAction<uint, uint>(OnMinuteTickAction));
            }
        }

        public void Occupy(AIAgent AIAgent) { }
        public void Leave(AIAgent AIAgent) { }

        public void OnAddedToFamily(ActiveOrganization activeOrganization) { }

        public void OnRemovedFromFamily(ActiveOrganization activeOrganization, Zone oldZone) { }

        /// <summary>
        /// Only Baking counts as heating; Done and Empty give no heat.
        /// </summary>
        public bool IsHeatSourceActive() {
            return this.ovenState == OvenBehaviorState.Baking;
        }

        public float GetHeatSourceTemperature() {
            return this.parent.GetStructureAsset().heatSourceTemperature;
        }

        public Vector3Int GetPosInGrid() {
            return this.parent.GetPosInGrid();
        }

        public HeatSourceChangedEvent GetOnHeatSourceChangedEvent() {
            return this.heatSourceChanged;
        }

        /// <summary>
        /// Ovens never ask for a refill; the refill and on/off calls below do nothing.
        /// </summary>
        public bool RequiresRefill() {
            return false;
        }

        public void Refill() { }

        public void TurnOn() { }

        public void TurnOff() { }
    }
}
