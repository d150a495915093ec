/*
 * Runs an execution structure that holds up to three NPCs (an executioner, one criminal scheduled
 * for execution today, and a jailor) and draws chair and post sprites that show whether the post
 * is free, has a criminal waiting or ready, or has a corpse hanging. Occupy and Leave fill and
 * clear the slots by role; MarkCriminalReadyToBeExecuted, ExecuteCriminal, AddCorpse and
 * RemoveCorpse move the structure through an execution, and each step that changes a slot or the
 * corpse also calls RefreshSprite. The daily execution flag is cleared on every morning tick,
 * through a listener that AfterLoadingFinished adds and OnDestroy removes. Saving writes NPC and
 * corpse IDs; LoadSaveData restores the plain values first, and BindSaveData turns the IDs back
 * into objects afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// Handles the logic and visual for executions
/// </summary>
namespace StructureBehavior
{
    public class ExecutionDisplayBehavior : IStructureBehavior
    {
        /// <summary>
        /// Owning structure; its rotation, graphics transform and collision mask decide where the
        /// extra sprites and the NPCs are placed.
        /// </summary>
        private Structure parent;

        private ActiveNPC executioner;
        /// <summary>
        /// Occupy fills this slot only while it is empty, so at most one criminal is held at a
        /// time.
        /// </summary>
        private ActiveNPC criminal;
        /// <summary>
        /// False when a new criminal arrives and true after MarkCriminalReadyToBeExecuted;
        /// RefreshSprite uses it to choose between the ready and the scheduled post sprite.
        /// </summary>
        private bool criminalIsReady;
        private ActiveNPC jailor;
        private Corpse criminalCorpse;
        /// <summary>
        /// World time at which the corpse was hung; CorpseIsAllowedToBeRemoved measures the hanging
        /// time from it.
        /// </summary>
        private uint criminalCorpseStartHangingTimestmap;
        /// <summary>
        /// Set by ExecuteCriminal and cleared by OnMorningStartTick, so it only covers the current
        /// day.
        /// </summary>
        private bool executedCriminalToday;

        /// <summary>
        /// Created only for rotation 0 and null for the other rotations, which is why placement
        /// checks it for null first.
        /// </summary>
        private SpriteRenderer postBackRenderer;
        private SpritesheetAnimator postBackAnimator;

        private SpriteRenderer chairSpriteRenderer;
        private SpritesheetAnimator chairAnimator;

        private SpriteRenderer postSpriteRenderer;
        private SpritesheetAnimator postAnimator;

        public ExecutionDisplayBehavior(Structure parent)
        {
            this.parent = parent;

            {
                // Each extra piece is a child of the structure's graphics transform, so it moves
                // with the structure. It uses the structure material, sorting order 13 on the
                // Content layer and the parent's animation clips, so state names of the form
                // "R{rotation}S{id}" resolve in every animator.
                var chair = new GameObject("Chair");
                chair.transform.parent = parent.GetGraphicsTransform();
                this.chairSpriteRenderer = chair.AddComponent<SpriteRenderer>();
                this.chairAnimator = chair.AddComponent<SpritesheetAnimator>();
                this.chairSpriteRenderer.sortingLayerName = "Content";
                this.chairSpriteRenderer.sortingOrder = 13;
                this.chairSpriteRenderer.material = BuildManager.instance.GetStructureMaterial();
                chairAnimator.SetAnimationClips(parent.GetSpritesheetAnimator().GetAnimationClips(), 13);
            }

            {
                var post = new GameObject("Post");
                post.transform.parent = parent.GetGraphicsTransform();
                this.postSpriteRenderer = post.AddComponent<SpriteRenderer>();
                this.postAnimator = post.AddComponent<SpritesheetAnimator>();
                this.postSpriteRenderer.sortingLayerName = "Content";
                this.postSpriteRenderer.sortingOrder = 13;
                this.postSpriteRenderer.material = BuildManager.instance.GetStructureMaterial();
                postAnimator.SetAnimationClips(parent.GetSpritesheetAnimator().GetAnimationClips(), 13);
            }

            // The back post gets one fixed state here, and RefreshSprite never changes it.
            if (parent.GetRotation() == 0)
            {
                var backPost = new GameObject("BackPost");
                backPost.transform.parent = parent.GetGraphicsTransform();
                this.postBackRenderer = backPost.AddComponent<SpriteRenderer>();
                this.postBackAnimator = backPost.AddComponent<SpritesheetAnimator>();
                this.postBackRenderer.sortingLayerName = "Content";
                this.postBackRenderer.sortingOrder = 13;
                this.postBackRenderer.material = BuildManager.instance.GetStructureMaterial();
                postBackAnimator.SetAnimationClips(parent.GetSpritesheetAnimator().GetAnimationClips(), 13);
                postBackAnimator.SetState("R0S7");
            }

            // Shared offset for all three pieces, chosen per rotation; a rotation other than 0,
            // 90, 180 or 270 leaves it at zero.
            int rotation = parent.GetRotation();
            Vector3 preStructureOffset = Vector3.zero;
            if (rotation == 0)
            {
                preStructureOffset = new Vector3(0.0625f, -0.1875f, 0.0f);
            }
            else if (rotation == 90)
            {
                preStructureOffset = new Vector3(0.25f, -0.375f, 0.0f);
            }
            else if (rotation == 180)
            {
                preStructureOffset = new Vector3(-0.0625f, 0.09375f, 0.0f);
            }
            else if (rotation == 270)
            {
                preStructureOffset = new Vector3(-0.25f, -0.15625f, 0.0f);
            }

            // All pieces are placed relative to collision mask cell 1, so this needs a mask with
            // at least two cells. The chair sits 0.35 higher, the back post 0.3 higher and the
            // front post at no extra height.
            Utils.PlaceOnStructureWithZ(parent, this.chairSpriteRenderer.transform, parent.GetCollisionMask()[1], new Vector2(0, 0.35f), preStructureOffset);
            if (this.postBackRenderer != null)
            {
                Utils.PlaceOnStructureWithZ(parent, this.postBackRenderer.transform, parent.GetCollisionMask()[1], new Vector2(0, 0.3f), preStructureOffset);
            }
            Utils.PlaceOnStructureWithZ(parent, this.postSpriteRenderer.transform, parent.GetCollisionMask()[1], Vector2.zero, preStructureOffset);
        }

        /// <summary>
        /// building save data
        /// </summary>
        public ISerializableItem Serialize()
        {
            // An empty slot is written as -1; BindSaveData only resolves IDs above zero, so an
            // empty slot stays null after loading.
            var buildingSaveData = new StructureBehaviorSaveData();
            var seatSaveData = new ExecutionDisplayBehaviorSaveData();
            seatSaveData.executionerID = this.executioner?.GetNumID() ?? -1;
            seatSaveData.criminalID = this.criminal?.GetNumID() ?? -1;
            seatSaveData.jailorID = this.jailor?.GetNumID() ?? -1;
            seatSaveData.criminalCorpseID = this.criminalCorpse != null ? this.criminalCorpse.GetNumID() : -1;
            seatSaveData.criminalCorpseStartHangingTimestmap = this.criminalCorpseStartHangingTimestmap;
            seatSaveData.executedCriminalToday = this.executedCriminalToday;
            seatSaveData.criminalIsReady = this.criminalIsReady;
            buildingSaveData.behaviorSaveDataAsJSON = JsonUtility.ToJson(seatSaveData);
            return buildingSaveData;
        }

        public IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            // Restores only plain values; the NPC and corpse references are resolved separately in
            // BindSaveData.
            var feederSaveData = (ExecutionDisplayBehaviorSaveData)JsonUtility.FromJson(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON, typeof(ExecutionDisplayBehaviorSaveData));
            this.criminalCorpseStartHangingTimestmap = feederSaveData.criminalCorpseStartHangingTimestmap;
            this.executedCriminalToday = feederSaveData.executedCriminalToday;
            this.criminalIsReady = feederSaveData.criminalIsReady;
            yield break;
        }

        public IEnumerator BindSaveData(ISerializableItem saveData)
        {
            var feederSaveData = (ExecutionDisplayBehaviorSaveData)JsonUtility.FromJson(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON, typeof(ExecutionDisplayBehaviorSaveData));
            // Each ID is looked up in the active NPC or corpse database, and IDs of zero or below
            // are skipped, which leaves that slot null.
            if (feederSaveData.criminalID > 0)
            {
                this.criminal = NPCManager.instance.activeNPCDB.GetItemByID(feederSaveData.criminalID);
            }
            if (feederSaveData.executionerID > 0)
            {
                this.executioner = NPCManager.instance.activeNPCDB.GetItemByID(feederSaveData.executionerID);
            }
            if (feederSaveData.jailorID > 0)
            {
                this.jailor = NPCManager.instance.activeNPCDB.GetItemByID(feederSaveData.jailorID);
            }
            if (feederSaveData.criminalCorpseID > 0)
            {
                this.criminalCorpse = CorpseManager.instance.CorpseDB.GetItemByID(feederSaveData.criminalCorpseID);
            }
            yield break;
        }

        /// <summary>
        /// Runs after all objects are bound. It reapplies the sprite and every NPC and corpse
        /// position, then subscribes to the morning tick that OnDestroy unsubscribes from.
        /// </summary>
        public IEnumerator AfterLoadingFinished()
        {
            RefreshSprite();
            SetCorpseVisualPosition();
            SetCriminalVisualPosition();
            SetJailorOrExecutionerVisualPosition(jailor);
            SetJailorOrExecutionerVisualPosition(executioner);
            GameManager.instance.onMorningStartTick.AddListener(OnMorningStartTick);
            yield break;
        }

        public void InitData()
        {

        }

        public string GetUIBehaviorDetailText()
        {
            return LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName);
        }

        /// <summary>
        /// The structure set is fixed at 1, and state names are built as "R" + rotation + "S" +
        /// sprite id; for example, rotation 90 with a criminal who is not yet ready gives "R90S"
        /// followed by the PostScheduled value. A hanging corpse hides the chair and takes priority
        /// over any criminal; otherwise the chair shows Idle and the post shows ready, scheduled or
        /// free.
        /// </summary>
        public void RefreshSprite()
        {
            this.parent.SetSetID(1);

            int rotation = parent.GetRotation();

            if (this.criminalCorpse != null)
            {
                this.chairAnimator.gameObject.SetActive(false);
                this.postAnimator.SetState("R" + rotation + "S" + (int)ExecutionDisplaySpriteID.CorpseHang);
            }
            else
            {
                this.chairAnimator.gameObject.SetActive(true);
                this.chairAnimator.SetState("R" + rotation + "S" + (int)ExecutionDisplaySpriteID.Idle);

                if (this.criminal != null)
                {
                    if (this.criminalIsReady)
                    {
                        this.postAnimator.SetState("R" + rotation + "S" + (int)ExecutionDisplaySpriteID.PostReady);
                    }
                    else
                    {
                        this.postAnimator.SetState("R" + rotation + "S" + (int)ExecutionDisplaySpriteID.PostScheduled);
                    }
                }
                else
                {
                    this.postAnimator.SetState("R" + rotation + "S" + (int)ExecutionDisplaySpriteID.PostFree);
                }
            }
        }

        public void OnDestroy()
        {
            GameManager.instance.onMorningStartTick.RemoveListener(OnMorningStartTick);
        }

        /// <summary>
        /// Assigns the NPC by role. Executioners go to the executioner slot, NPCs scheduled for
        /// execution today go to the criminal slot, and everyone else goes to the jailor slot; a
        /// new executioner or jailor replaces the previous one.
        /// </summary>
        public void Occupy(AIAgent AIAgent)
        {
            ActiveNPC activeNPC = AIAgent.AIAgentType as ActiveNPC;
            if (activeNPC.baseNPC.GetImportantPersonType() == ImportantPersonType.Executioner)
            {
                this.executioner = activeNPC;
                SetJailorOrExecutionerVisualPosition(this.executioner);
            }
            else
            {
                //criminal
                if (activeNPC.IsScheduledForExecutionToday())
                {
                    // A second criminal is not stored or positioned while one already occupies the
                    // slot, but the sprite is still refreshed.
                    if (this.criminal == null)
                    {
                        this.criminal = activeNPC;
                        this.criminalIsReady = false;
                        SetCriminalVisualPosition();
                    }
                }
                else
                {
                    this.jailor = activeNPC;
                    SetJailorOrExecutionerVisualPosition(this.jailor);
                }
            }

            RefreshSprite();
        }

        /// <summary>
        /// Clears whichever slot the leaving NPC holds.
        /// </summary>
        public void Leave(AIAgent AIAgent)
        {
            // Each slot is compared separately; an NPC that holds no slot changes nothing except a
            // sprite refresh.
            ActiveNPC activeNPC = AIAgent.AIAgentType as ActiveNPC;
            if (this.executioner == activeNPC)
            {
                executioner = null;
            }

            if (this.criminal == activeNPC)
            {
                criminal = null;
            }

            if (this.jailor == activeNPC)
            {
                jailor = null;
            }
            RefreshSprite();
        }

        public void OnAddedToFamily(ActiveOrganization activeOrganization)
        {

            // Only a ruling organization registers the structure with CriminalityManager, and
            // OnRemovedFromFamily mirrors this by unregistering only for a ruling organization.
            if (activeOrganization.IsRulingOrganization() == true)
            {
                CriminalityManager.instance.RegisterExecutionDisplay(this.parent);
            }
        }

        public void OnRemovedFromFamily(ActiveOrganization activeOrganization, Zone oldZone)
        {
            if (activeOrganization.IsRulingOrganization() == true)
            {
                CriminalityManager.instance.UnregisterExecutionDisplay(this.parent);
            }
        }
        /// <summary>
        /// Clears the daily flag at each morning tick, so HasExecutedCriminalFromToday returns
        /// false until the next ExecuteCriminal.
        /// </summary>
        private void OnMorningStartTick(uint day, uint deltaDays)
        {
            this.executedCriminalToday = false;
        }

        public bool HasHangingNPCs()
        {
            return this.criminalCorpse != null;
        }

        public bool HasExecutedCriminalFromToday()
        {
            return this.executedCriminalToday;
        }

        /// <summary>
        /// Damages the criminal with the Execution damage type. The daily flag is set even when the
        /// slot is empty, and this method does not clear the criminal slot; only Leave does that.
        /// </summary>
        public void ExecuteCriminal()
        {
            if (this.criminal != null)
            {
                this.criminal.AIAgent.ReceiveDamage(666f, AIAgentDamageType.Execution);
                // Only criminals in the Young age group add to the teenagers-executed achievement
                // stat.
                if (this.criminal.ageGroup == NPCAgeGroup.Young)
                {
                    Achievements.AchievementConnectionManager.instance.ChangeIntStat(Achievements.StatAPIName.TeenagersExecuted, 1);
                }
            }
            this.executedCriminalToday = true;
        }

        public Structure GetStructure()
        {
            return this.parent;
        }

        public bool IsInCriminalPosition(ActiveNPC npc)
        {
            return this.criminal == npc;
        }

        /// <summary>
        /// Stores the corpse and the current world time, links the corpse back to this display,
        /// lifts and places it, and then refreshes, which hides the chair.
        /// </summary>
        public void AddCorpse(Corpse corpse)
        {
            this.criminalCorpse = corpse;
            this.criminalCorpseStartHangingTimestmap = GameManager.instance.GetWorldTime();
            this.criminalCorpse.SetExecutionDisplay(this);
            SetCorpseVisualPosition();
            RefreshSprite();
        }

        public void RemoveCorpse(Corpse corpse)
        {
            // Ignores any corpse other than the one hanging here. For the hanging corpse it
            // removes the back link, restores the corpse's base rotation and clears the slot, so
            // the chair and the free or criminal post sprite come back.
            if (this.criminalCorpse == corpse)
            {
                this.criminalCorpse.SetExecutionDisplay(null);
                this.criminalCorpse.SetBaseAnimatorRotation();
                this.criminalCorpse = null;
                RefreshSprite();
            }
        }

        /// <summary>
        /// Uses the same per-rotation offsets and facings as the criminal, lowered by 0.15625. For
        /// example, rotation 0 gives (0.125, 0.59375) + (0, -0.15625) = (0.125, 0.4375). Placement
        /// is skipped when the mask has fewer than two cells.
        /// </summary>
        private void SetCorpseVisualPosition()
        {
            if (this.criminalCorpse != null)
            {
                this.criminalCorpse.SetLiftedAnimatorRotation();
                Vector3 preStructureOffset = Vector3.zero;
                int rotation = parent.GetRotation();
                if (rotation == 0)
                {
                    preStructureOffset = new Vector3(0.125f, 0.59375f, 0.0f);
                    this.criminalCorpse.SetFacingDirection(Utils.FacingDirection.R0_Down);
                }
                else if (rotation == 90)
                {
                    preStructureOffset = new Vector3(0.25f, 0.375f, 0.0f);
                    this.criminalCorpse.SetFacingDirection(Utils.FacingDirection.R90_Right);
                }
                else if (rotation == 180)
                {
                    preStructureOffset = new Vector3(-0.0625f, 0.8125f, 0.0f);
                    this.criminalCorpse.SetFacingDirection(Utils.FacingDirection.R180_Up);
                }
                else if (rotation == 270)
                {
                    preStructureOffset = new Vector3(-0.21875f, 0.625f, 0.0f);
                    this.criminalCorpse.SetFacingDirection(Utils.FacingDirection.R270_Left);
                }

                preStructureOffset += new Vector3(0, -0.15625f, 0);

                var collisionMask = parent.GetCollisionMask();
                if (collisionMask.Count > 1)
                {
                    // The corpse is offset by -0.3125 in y, where the criminal is offset by -0.5 +
                    // -0.3125 = -0.8125.
                    Utils.PlaceOnStructureWithZ(parent, this.criminalCorpse.transform, collisionMask[1], Vector2.zero + new Vector2(0, -0.3125f), preStructureOffset);
                }
            }
        }

        private void SetCriminalVisualPosition()
        {
            if (this.criminal != null)
            {
                Vector3 preStructureOffset = Vector3.zero;
                int rotation = parent.GetRotation();
                if (rotation == 0)
                {
                    preStructureOffset = new Vector3(0.125f, 0.59375f, 0.0f);
                    this.criminal.SetFacingDirection(Utils.FacingDirection.R0_Down);
                }
                else if (rotation == 90)
                {
                    preStructureOffset = new Vector3(0.25f, 0.375f, 0.0f);
                    this.criminal.SetFacingDirection(Utils.FacingDirection.R90_Right);
                }
                else if (rotation == 180)
                {
                    preStructureOffset = new Vector3(-0.0625f, 0.8125f, 0.0f);
                    this.criminal.SetFacingDirection(Utils.FacingDirection.R180_Up);
                }
                else if (rotation == 270)
                {
                    preStructureOffset = new Vector3(-0.21875f, 0.625f, 0.0f);
                    this.criminal.SetFacingDirection(Utils.FacingDirection.R270_Left);
                }

                var collisionMask = parent.GetCollisionMask();
                if (collisionMask.Count > 1)
                {
                    Utils.PlaceOnStructureWithZ(parent, this.criminal.transform, collisionMask[1], new Vector2(0, -0.5f) + new Vector2(0, -0.3125f), preStructureOffset);
                }
            }
        }

        /// <summary>
        /// Jailor and executioner are placed on mask cell 0, while the criminal and the corpse use
        /// cell 1. Their facing is a quarter turn from the criminal's: at rotation 0 the criminal
        /// faces down and these NPCs face right.
        /// </summary>
        private void SetJailorOrExecutionerVisualPosition(ActiveNPC npc)
        {
            if (npc != null)
            {
                Vector3 preStructureOffset = Vector3.zero;
                int rotation = parent.GetRotation();

                if (rotation == 0)
                {
                    preStructureOffset = new Vector3(0.125f, 0.59375f, 0.0f);
                    npc.SetFacingDirection(Utils.FacingDirection.R90_Right);
                }
                else if (rotation == 90)
                {
                    preStructureOffset = new Vector3(0.0f, 0.25f, 0.0f);
                    npc.SetFacingDirection(Utils.FacingDirection.R180_Up);
                }
                else if (rotation == 180)
                {
                    preStructureOffset = new Vector3(-0.0625f, 0.59375f, 0.0f);
                    npc.SetFacingDirection(Utils.FacingDirection.R270_Left);
                }
                else if (rotation == 270)
                {
                    preStructureOffset = new Vector3(-0.03125f, 0.625f, 0.0f);
                    npc.SetFacingDirection(Utils.FacingDirection.R0_Down);
                }

                var collisionMask = parent.GetCollisionMask();
                if (collisionMask.Count > 1)
                {
                    Utils.PlaceOnStructureWithZ(parent, npc.transform, collisionMask[0], new Vector2(0, -0.5f) + new Vector2(0, -0.3125f), preStructureOffset);
                }
            }
        }

        public bool IsReadyToBeExecuted(ActiveNPC npc)
        {
            return this.criminal == npc && this.criminalIsReady;
        }

        /// <summary>
        /// Also requires the NPC to be scheduled for today, so a criminal still in the slot without
        /// a schedule for today counts as absent.
        /// </summary>
        public bool HasCriminal()
        {
            return this.criminal != null && this.criminal.IsScheduledForExecutionToday();
        }
        public bool HasCriminalReadyForExecution()
        {
            // Adds the ready flag and excludes an agent that is shutting down.
            return this.criminal != null && this.criminal.IsScheduledForExecutionToday() && this.criminalIsReady && !this.criminal.AIAgent.IsShuttingDown();
        }

        public bool CorpseIsAllowedToBeRemoved()
        {
            // Converts the configured days to world time at 86,400 per day; for example, 2 days
            // requires 172,800 to have passed since the corpse was hung.
            return WorldTime.TimestampIsDeltaTimeAgo(GameManager.instance.GetWorldTime(), this.criminalCorpseStartHangingTimestmap, CriminalityManager.instance.criminalityData.corpseHangTimeDays * 24u * 60u * 60u);
        }

        public void MarkCriminalReadyToBeExecuted()
        {
            // Setting the flag and refreshing switches the post from the scheduled sprite to the
            // ready sprite.
            this.criminalIsReady = true;
            RefreshSprite();
        }

        public ActiveNPC GetCriminal()
        {
            return this.criminal;
        }
    }
}
