/*
 * Runs a structure that holds at most one NPC. It can optionally build a child "Top part" sprite,
 * and it can optionally act as a guard post. Occupy and Leave set or clear the occupant. For guard
 * posts, they add or subtract a distance-weighted guard detect value on map cells around the
 * station's grid cell, so a matching Occupy/Leave pair cancels out. Saving keeps only the
 * occupant's numeric ID. LoadSaveData resolves that ID, and AfterLoadingFinished must run
 * afterwards: it drops an occupant that is no longer occupying, registers the post with
 * MilitaryManager in the jail or regular list, and reapplies detection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace StructureBehavior {
    public class ObservingStationBehavior : IStructureBehavior, ISerializable {
        private Structure parent;
        /// <summary>
        /// The top part and its animator exist only when built with hasTopPart; ActsAsDefence,
        /// HasElevatedBonus, RefreshSprite and SetNPCVisualsInside all test topPartAnimator for
        /// null to tell the two kinds apart.
        /// </summary>
        private GameObject topPartGO;
        private SpritesheetAnimator topPartAnimator;
        /// <summary>
        /// Null means free; Occupy leaves any second arrival unplaced.
        /// </summary>
        private ActiveNPC occupyingNPC;
        private bool isGuardPost;
        /// <summary>
        /// Added to the occupant's y position only when a top part exists; ignored otherwise.
        /// </summary>
        private float yOffset;

        public ObservingStationBehavior(Structure parent, Dictionary<string, SpritesheetAnimation> structureAnimations, bool hasTopPart, bool isGuardPost, float yOffset) {
            this.parent = parent;
            this.occupyingNPC = null;
            this.isGuardPost = isGuardPost;
            this.yOffset = yOffset;
            if (hasTopPart) {
                topPartGO = new GameObject("Top part");
                topPartGO.transform.parent = this.parent.transform;
                Vector3 v = this.parent.gameObject.transform.position;
                // The top part sits at the parent's position plus its graphics offset, with z
                // pulled 0.2 toward smaller values so it differs in depth from the base sprite.
                topPartGO.transform.position = new Vector3(v.x + this.parent.GetGraphicsOffset().x, v.y + this.parent.GetGraphicsOffset().y, v.z - 0.2f);
                SpriteRenderer r = topPartGO.AddComponent<SpriteRenderer>();
                r.sortingLayerName = "Content";
                r.sortingOrder = 13;
                r.material = BuildManager.instance.GetStructureMaterial();
                topPartAnimator = topPartGO.AddComponent<SpritesheetAnimator>();
                Dictionary<string, SpritesheetAnimation> topPartAnimations = new Dictionary<string, SpritesheetAnimation>();
                // Only the four rotation clips ending in "S1" are copied to the top part; every
                // other animation of the structure is left out.
                foreach (KeyValuePair<string, SpritesheetAnimation> dictEntry in structureAnimations) {
                    if (dictEntry.Key == "R0S1") {
                        topPartAnimations.Add(dictEntry.Key, dictEntry.Value);
                    }
                    
                    else if (dictEntry.Key == "R90S1") {
                        topPartAnimations.Add(dictEntry.Key, dictEntry.Value);
                    }

                    else if (dictEntry.Key == "R180S1") {
                        topPartAnimations.Add(dictEntry.Key, dictEntry.Value);
                    }

                    else if (dictEntry.Key == "R270S1") {
                        topPartAnimations.Add(dictEntry.Key, dictEntry.Value);
                    }
                }
                topPartAnimator.SetAnimationClips(topPartAnimations, 13);
                // The state key is built from the rotation, so a rotation of 90 selects "R90S1";
                // RefreshSprite repeats this after the structure turns.
                topPartAnimator.SetState("R" + this.parent.GetRotation().ToString() + "S1");
            }
        }

        #region Saving and Loading
        public ISerializableItem Serialize() {
            StructureBehaviorSaveData saveData = new StructureBehaviorSaveData();
            ObservingStationBehaviorSaveData behaviorSaveData = new ObservingStationBehaviorSaveData();
            if (this.occupyingNPC != null) {
                // -1 is the stored sentinel for an empty station; LoadSaveData tests for exactly
                // this value.
                behaviorSaveData.occupyingNPC = this.occupyingNPC.GetNumID();
            } else {
                behaviorSaveData.occupyingNPC = -1;
            }
            saveData.behaviorSaveDataAsJSON = JsonUtility.ToJson(behaviorSaveData);
            return saveData;
        }

        public IEnumerator LoadSaveData(ISerializableItem saveData) {
            ObservingStationBehaviorSaveData behaviorSaveData = JsonUtility.FromJson<ObservingStationBehaviorSaveData>(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON);
            if (behaviorSaveData.occupyingNPC != -1) {
                // Only the reference is restored here; placement and detection are left to
                // AfterLoadingFinished, which needs the NPC's AI agent state.
                this.occupyingNPC = NPCManager.instance.activeNPCDB.GetItemByID(behaviorSaveData.occupyingNPC);
            }

            yield break;
        }
        public IEnumerator BindSaveData(ISerializableItem saveData) {
            yield break;
        }
        #endregion

        public void InitData() { }

        public IEnumerator AfterLoadingFinished() {
            // A loaded occupant whose agent no longer reports occupying a targetable is discarded,
            // so it neither blocks the post nor adds detection.
            if (this.occupyingNPC != null && this.occupyingNPC.AIAgent.IsOccupyingTargetable() == false) {
                this.occupyingNPC = null;
            }
            if (this.isGuardPost) {
                // Guard posts inside a zone with JailBehavior go to the jail list, all others to
                // the regular list; OnDestroy uses the same test to pick the list to deregister
                // from.
                if (this.parent.GetOwningZone() != null && this.parent.GetOwningZone().GetZoneBehaviour() is ZoneBehaviors.JailBehavior) {
                    MilitaryManager.instance.RegisterJailGuardPost(this.parent);
                } else {
                    MilitaryManager.instance.RegisterGuardPost(this.parent);
                }

                if (this.occupyingNPC != null) {
                    // Reapplies the same amount Occupy would have added, so a later Leave
                    // subtracts a matching value.
                    UpdateMapGuardDetectValue(this.parent.GetPosInGrid(), true);
                }
            }
            yield break;
        }
        /// <summary>
        /// Adds (positive) or removes (negative) detection around pos, then reports every touched
        /// cell through InvokeWorldHasChanged.
        /// </summary>
        private void UpdateMapGuardDetectValue(Vector3Int pos, bool positive) {
            int factor = positive ? 1 : -1;
            List<Vector3Int> circleArea = WorldManager.instance.criminalGuardPostCircleAreaList;
            List<Vector3Int> listOfUpdatedPos = new List<Vector3Int>(circleArea.Count);
            int guardPostRadius = WorldManager.instance.pathingData.criminalGuardPostRadius;
            // Each entry is an offset from pos; cells falling outside the map are skipped and not
            // reported.
            foreach (Vector3Int relativePos in circleArea) {
                Vector3Int actualPos = pos + relativePos;
                if (WorldManager.IsWithinMapBoundaries(actualPos)) {
                    // pos - actualPos equals -relativePos, so this is the offset's length rounded;
                    // with radius 5, offset (1,0) adds 4, offset (3,4) adds 0, and offset (0,0),
                    // if listed, adds 5.
                    int distanceFromPosition = Mathf.RoundToInt((pos - actualPos).magnitude);
                    WorldManager.instance.mapData[actualPos.x, actualPos.y].guardDetectValue += (guardPostRadius - distanceFromPosition) * factor;
                    listOfUpdatedPos.Add(actualPos);
                }
            }
            WorldManager.instance.InvokeWorldHasChanged(listOfUpdatedPos, "Map guard detect value updated");
        }
        public void RefreshSprite() {
            if (this.topPartAnimator != null) {
                this.topPartAnimator.SetState("R" + this.parent.GetRotation().ToString() + "S1");
            }
        }
        public string GetUIBehaviorDetailText() {
            // Shows the structure's display name, plus a CRLF line with the occupant's full name
            // only while occupied.
            return LocalizationManager.GetDisplayName(this.parent.GetStructureAsset().structureName) + (this.occupyingNPC != null ? "\r\n" + LocalizationManager.GetUIText("UI_HideoutOccupiedBy") + " " + occupyingNPC.baseNPC.GetFullName() : "");
        }
        public void Occupy(AIAgent AIAgent) {
            // The cast throws if the agent's type is not an ActiveNPC.
            ActiveNPC activeNPC = (ActiveNPC)AIAgent.AIAgentType;
            if (this.occupyingNPC == null) {
                this.occupyingNPC = activeNPC;
                int rotation = this.parent.GetRotation();
                SetNPCVisualsInside(activeNPC, rotation);
                // Detection is raised only when this is a guard post. A
                // second resident arriving while the post is taken is ignored and gets no
                // placement.
                if (this.isGuardPost) {
                    UpdateMapGuardDetectValue(this.parent.GetPosInGrid(), true);
                }
            }
        }
        public void SetNPCVisualsInside(ActiveNPC NPCScript, int rot) {
            // CellToWorld gives the cell's corner; adding 0.5 on every axis moves it to the cell's
            // centre.
            Vector3 gridWorldPos = WorldManager.instance.worldGrid.CellToWorld(this.parent.GetPosInGrid());
            gridWorldPos += new Vector3(0.5f, 0.5f, 0.5f);

            if (topPartAnimator != null) {
                // With a top part, depth is set 0.1 below the parent's z instead of the cell
                // centre's z, and the NPC is raised by yOffset.
                gridWorldPos.z = parent.transform.position.z - 0.1f;
                switch (rot) {
                    case 0:
                        NPCScript.SetFacingDirection(Utils.FacingDirection.R180_Up);
                        // Only rotation 0 takes this extra 0.0001 depth step.
                        NPCScript.transform.position = new Vector3(gridWorldPos.x, gridWorldPos.y + yOffset, gridWorldPos.z - 0.0001f);
                        break;
                    case 90:
                        NPCScript.SetFacingDirection(Utils.FacingDirection.R270_Left);
                        NPCScript.transform.position = new Vector3(gridWorldPos.x, gridWorldPos.y + yOffset, gridWorldPos.z);
                        break;
                    case 180:
                        NPCScript.SetFacingDirection(Utils.FacingDirection.R0_Down);
                        NPCScript.transform.position = new Vector3(gridWorldPos.x, gridWorldPos.y + yOffset, gridWorldPos.z);
                        break;
                    case 270:
                        NPCScript.SetFacingDirection(Utils.FacingDirection.R180_Up);
                        NPCScript.transform.position = new Vector3(gridWorldPos.x, gridWorldPos.y + yOffset, gridWorldPos.z);
                        break;
                }
            } else {
                // Without a top part, the NPC stands at the cell centre with no yOffset; only the
                // four listed rotations set a facing.
                NPCScript.transform.position = gridWorldPos;
                switch (rot) {
                    case 0:
                        NPCScript.SetFacingDirection(Utils.FacingDirection.R180_Up);
                        break;
                    case 90:
                        NPCScript.SetFacingDirection(Utils.FacingDirection.R270_Left);
                        break;
                    case 180:
                        NPCScript.SetFacingDirection(Utils.FacingDirection.R0_Down);
                        break;
                    case 270:
                        NPCScript.SetFacingDirection(Utils.FacingDirection.R180_Up);
                        break;
                }
            }
        }
        public void Leave(AIAgent AIAgent) {
            // Only the current occupant can leave; any other agent's call changes nothing,
            // including the detect values.
            if (this.occupyingNPC == AIAgent.AIAgentType) {
                this.occupyingNPC = null;
                if (this.isGuardPost) {
                    UpdateMapGuardDetectValue(this.parent.GetPosInGrid(), false);
                }
            }
        }
        public void OnAddedToFamily(ActiveOrganization activeOrganization) {
            if (this.isGuardPost) {
                // Called when the structure joins a family; a guard post that now lies in a jail
                // zone moves from the regular list to the jail list.
                if (this.parent.GetOwningZone() != null && this.parent.GetOwningZone().GetZoneBehaviour() is ZoneBehaviors.JailBehavior) {
                    MilitaryManager.instance.DeregisterGuardPost(this.parent);
                    MilitaryManager.instance.RegisterJailGuardPost(this.parent);
                } 
            }
        }

        public void OnRemovedFromFamily(ActiveOrganization activeOrganization, Zone oldZone) {
            if (this.isGuardPost) {
                // The old zone is used because the structure's own zone has already changed;
                // oldZone must be non-null here.
                if (oldZone.GetZoneBehaviour() is ZoneBehaviors.JailBehavior) {
                    MilitaryManager.instance.DeregisterJailGuardPost(this.parent);
                    MilitaryManager.instance.RegisterGuardPost(this.parent);
                } 
            }
        }

        public void OnUpdate() { }
        public void OnDestroy() {
            if (this.isGuardPost) {
                // The post is deregistered from the list it was registered in.
                if (this.parent.GetOwningZone() != null && this.parent.GetOwningZone().GetZoneBehaviour() is ZoneBehaviors.JailBehavior) {
                    MilitaryManager.instance.DeregisterJailGuardPost(this.parent);
                } else {
                    MilitaryManager.instance.DeregisterGuardPost(this.parent);
                }
            }
        }

        public Structure GetStructure() { return this.parent; }
        public bool HasOccupier() { return this.occupyingNPC != null; }
        public IAIAgentType GetOccupier() { return this.occupyingNPC; }
        /// <summary>
        /// Both defence and elevated bonus are granted only to stations built with a top part.
        /// </summary>
        public bool ActsAsDefence() {
            return this.topPartAnimator != null;
        }
        public bool HasElevatedBonus() {
            return this.topPartAnimator != null;
        }
        public bool IsGuardPost() {
            return isGuardPost;
        }
    }
}
