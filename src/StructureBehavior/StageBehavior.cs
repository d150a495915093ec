/*
 * Places NPC performers on a stage structure and, for the theatre variant, draws an animated
 * back-curtain overlay. Occupy and Leave edit the actor list and then call
 * UpdatePerformersPositions. That method looks up pixel offsets by the stage's rotation, and by
 * slot index when there are two or more actors, converts them to world units and sets each NPC's
 * position and facing. Actors are saved as numeric IDs and turned back into NPCs in BindSaveData.
 * Positions and the curtain state are reapplied in AfterLoadingFinished. Joining or leaving an
 * organization registers the stage with the theatre manager when its zone has theatre behavior.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

namespace StructureBehavior
{
    [Serializable]
    public class StageBehaviorSaveData : ISerializableItem
    {
        /// <summary>
        /// Numeric IDs of the actors in list order. The order decides each actor's slot index after
        /// loading.
        /// </summary>
        public List<int> currentActors;
    }

    //Idle active table structure

    public class StageBehavior : IStructureBehavior, ISerializable
    {
        Structure parent;

        #region Save Data
        /// <summary>
        /// List order matters: the actor at index i takes slot i in multiActorOffsets.
        /// </summary>
        List<ActiveNPC> currentActors;
        #endregion
        /// <summary>
        /// Keyed by rotation in degrees (0, 90, 180, 270). Offsets are in pixels and are divided by
        /// 32 in SetPosForNPC.
        /// </summary>
        Dictionary<int, Vector2> singleActorOffsets;
        /// <summary>
        /// Keyed by (rotation, slot). Slots 0 to 4 exist for each rotation.
        /// </summary>
        Dictionary<(int, int), Vector2> multiActorOffsets;
        Dictionary<int, Utils.FacingDirection> facingDirections;

        GameObject topPartGO;
        SpritesheetAnimator topPartAnimator;

        /// <summary>
        /// IsRoomForMore compares the actor count against this value, which matches the five slots
        /// defined per rotation.
        /// </summary>
        int maxPerformers = 5;

        public StageBehavior(Structure parent, Dictionary<string, SpritesheetAnimation> structureAnimations)
        {
            this.parent = parent;
            currentActors = new List<ActiveNPC>();

            // Pixel spacings used to spread group slots around the single-actor spot.
            int backDist = 31;
            int diagDist = 21;
            int sideDist = 28;

            Vector2 singleBack = new Vector2(32, 23);
            Vector2 singleLeft = new Vector2(-7, 41);
            Vector2 singleFront = new Vector2(-31, -9);
            Vector2 singleRight = new Vector2(7, -23);

            singleActorOffsets = new Dictionary<int, Vector2>()
            {
                { 0, singleBack},
                { 90, singleLeft},
                { 180, singleFront},
                { 270, singleRight }
            };
            // Example for rotation 0: slot 0 = (32,23)+(-14,0) = (18,23) and slot 1 = (46,23)
            // flank the single spot; slots 2 to 4 = (32,44), (4,44) and (60,44) form a second row
            // 21 pixels further along y. Each other rotation repeats this layout along its own
            // axes.
            multiActorOffsets = new Dictionary<(int, int), Vector2>()
            {
                {(0, 0), singleBack + new Vector2(-0.5f * sideDist, 0)},
                {(0, 1), singleBack + new Vector2(0.5f * sideDist, 0)},
                {(0, 2), singleBack + new Vector2(0, diagDist)},
                {(0, 3), singleBack + new Vector2(-sideDist, diagDist)},
                {(0, 4), singleBack + new Vector2(sideDist, diagDist)},

                {(90, 0), singleLeft + new Vector2(0, -0.5f * sideDist)},
                {(90, 1), singleLeft + new Vector2(0, 0.5f * sideDist)},
                {(90, 2), singleLeft + new Vector2(-backDist, 0)},
                {(90, 3), singleLeft + new Vector2(-backDist, -sideDist)},
                {(90, 4), singleLeft + new Vector2(-backDist, sideDist)},

                {(180, 0), singleFront + new Vector2(0.5f * sideDist, 0)},
                {(180, 1), singleFront + new Vector2(-0.5f * sideDist, 0)},
                {(180, 2), singleFront + new Vector2(0, - diagDist)},
                {(180, 3), singleFront + new Vector2(sideDist, - diagDist)},
                {(180, 4), singleFront + new Vector2(-sideDist, -diagDist)},

                {(270, 0), singleRight + new Vector2(0, 0.5f * sideDist)},
                {(270, 1), singleRight + new Vector2(0, -0.5f * sideDist)},
                {(270, 2), singleRight + new Vector2(backDist, 0)},
                {(270, 3), singleRight + new Vector2(backDist, sideDist)},
                {(270, 4), singleRight + new Vector2(backDist, -sideDist)},
            };

            // Every actor on the stage faces the same direction, chosen by the stage's rotation.
            facingDirections = new Dictionary<int, Utils.FacingDirection>()
            {
                {0, Utils.FacingDirection.R0_Down },
                {90, Utils.FacingDirection.R90_Right },
                {180, Utils.FacingDirection.R180_Up },
                {270, Utils.FacingDirection.R270_Left }
            };

            // More than four animations marks the theatre variant. Other stages get no curtain,
            // and topPartAnimator stays null, which RefreshSprite checks for.
            if (structureAnimations.Count > 4)//Theatre
            {
                topPartGO = new GameObject("Back curtains");
                Transform realParentTransform = parent.transform;
                topPartGO.transform.parent = realParentTransform;
                Vector3 realParentPos = realParentTransform.position;
                // The curtain sits 0.7 lower in z than the structure (0.2 + 0.5).
                topPartGO.transform.position = new Vector3(realParentPos.x + parent.GetGraphicsOffset().x, realParentPos.y + parent.GetGraphicsOffset().y, realParentPos.z - 0.2f - 0.5f);
                SpriteRenderer topPartSpriteRenderer = topPartGO.AddComponent<SpriteRenderer>();
                topPartSpriteRenderer.sortingLayerName = "Content";
                topPartSpriteRenderer.sortingOrder = 13;
                topPartSpriteRenderer.material = BuildManager.instance.GetStructureMaterial();
                topPartAnimator = topPartGO.AddComponent<SpritesheetAnimator>();

                // Keeps only the four "S1" clips, one per rotation, keyed "R{rotation}S1".
                Dictionary<string, SpritesheetAnimation> structureAnimationsToUse = new Dictionary<string, SpritesheetAnimation>();
                //We only use the last 4 animations which traditionally are the 4 rotation for open
                foreach (KeyValuePair<string, SpritesheetAnimation> animationPair in structureAnimations)
                {
                    if (animationPair.Key == "R0S1")
                    {
                        structureAnimationsToUse.Add(animationPair.Key, animationPair.Value);
                    }
                    else if (animationPair.Key == "R90S1")
                    {
                        structureAnimationsToUse.Add(animationPair.Key, animationPair.Value);
                    }
                    else if (animationPair.Key == "R180S1")
                    {
                        structureAnimationsToUse.Add(animationPair.Key, animationPair.Value);
                    }
                    else if (animationPair.Key == "R270S1")
                    {
                        structureAnimationsToUse.Add(animationPair.Key, animationPair.Value);
                    }
                }

                topPartAnimator.SetAnimationClips(structureAnimationsToUse, 13);
                // The state name is built from the rotation, for example rotation 90 gives
                // "R90S1".
                topPartAnimator.SetState("R" + parent.GetRotation().ToString() + "S1");
            }
        }

        #region Save and Load
        public ISerializableItem Serialize()
        {
            StructureBehaviorSaveData saveData = new StructureBehaviorSaveData();
            StageBehaviorSaveData internalData = new StageBehaviorSaveData()
            {
                currentActors = new List<int>()
            };
            // Saves each actor's GetNumID value, the same ID BindSaveData looks up in activeNPCDB.
            foreach (ActiveNPC actor in currentActors)
            {
                internalData.currentActors.Add(actor.GetNumID());
            }
            saveData.behaviorSaveDataAsJSON = JsonUtility.ToJson(internalData);

            return saveData;
        }

        /// <summary>
        /// Actors are restored in BindSaveData instead, where they are looked up by ID in the NPC
        /// manager.
        /// </summary>
        public IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            yield break;
        }

        public IEnumerator BindSaveData(ISerializableItem saveData)
        {
            StageBehaviorSaveData interBehaviorSaveData = JsonUtility.FromJson<StageBehaviorSaveData>(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON);
            foreach (int idNumberOfActor in interBehaviorSaveData.currentActors)
            {
                ActiveNPC actor = NPCManager.instance.activeNPCDB.GetItemByID(idNumberOfActor);
                // Saved IDs with no matching NPC are skipped, so a stage can load with fewer
                // actors than were saved.
                if (actor != null)
                {
                    currentActors.Add(actor);
                }
            }
            yield break;
        }
        #endregion

        public void InitData()
        {

        }

        /// <summary>
        /// Call after all world objects have been created and placed.
        /// </summary>
        /// <returns></returns>
        public IEnumerator AfterLoadingFinished()
        {
            RefreshSprite();
            // Moves the restored actors onto their slots once the stage is placed.
            UpdatePerformersPositions();
            yield break;
        }

        public string GetUIBehaviorDetailText()
        {
            return LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName);
        }

        public void RefreshSprite()
        {
            if (topPartAnimator != null)
            {
                // Re-syncs the curtain with the stage's current rotation.
                topPartAnimator.SetState("R" + parent.GetRotation().ToString() + "S1");
            }
            // The base structure always uses sprite set 0.
            parent.SetSetID(0);
        }

        public void OnDestroy()
        {

        }

        public void Occupy(AIAgent AIAgent)
        {
            // Appends the agent's ActiveNPC, so it takes the next slot index. Every actor is
            // repositioned because going from one actor to two switches from the single layout to
            // the group layout.
            currentActors.Add(AIAgent.AIAgentType as ActiveNPC);
            UpdatePerformersPositions();
        }

        public void Leave(AIAgent AIAgent)
        {
            // Removing an actor shifts later actors down one slot, so all are repositioned. If one
            // actor remains, it moves to the single spot.
            currentActors.Remove(AIAgent.AIAgentType as ActiveNPC);
            UpdatePerformersPositions();
        }

        void UpdatePerformersPositions()
        {
            // An empty stage has nothing to place.
            if (currentActors.Count == 0)
            {
                return;
            }

            Vector3 stagePos = parent.transform.position;
            int stageRotation = parent.GetRotation();

            if (currentActors.Count == 1)//Single person
            {
                // Example: at rotation 180 a lone actor is offset by (-31,-9) pixels, which is
                // about (-0.97,-0.28) world units, and faces R180_Up.
                SetPosForNPC(currentActors[0], stagePos, singleActorOffsets[stageRotation], facingDirections[stageRotation]);
            }
            else//Group of actors
            {
                for (int i = 0; i < currentActors.Count; i++)
                {
                    SetPosForNPC(currentActors[i], stagePos, multiActorOffsets[(stageRotation, i)], facingDirections[stageRotation]);
                }
            }
        }

        void SetPosForNPC(ActiveNPC npc, Vector3 stagePos, Vector2 offset,Utils.FacingDirection facingDirection)
        {
            // Converts pixel offsets to world units at 32 pixels per unit.
            Vector3 npcPos = stagePos + new Vector3(offset.x / 32.0f, offset.y / 32.0f, 0.0f);
            float deltaY = stagePos.y - npcPos.y;
            // Example: an offset of +23 pixels in y gives deltaY = -0.71875 and yOffset ≈
            // -0.00112, so z ≈ stage.z - 0.49898. An NPC lower on screen gets a slightly smaller z
            // than one higher up.
            float yOffsetBasedOnHeight = 0 - 0.001f + 0.0005f * deltaY / 3f;
            npc.transform.position = new Vector3(npcPos.x, npcPos.y, stagePos.z - 0.5f - 0.0001f - yOffsetBasedOnHeight);
            npc.SetFacingDirection(facingDirection);
        }


        public void OnAddedToFamily(ActiveOrganization activeOrganization)
        {
            Zone ownZone = parent.GetOwningZone();
            // Only zones with theatre behavior register the stage with TheatreManager. Any other
            // zone leaves it unregistered.
            if (ownZone.GetZoneBehaviour() is ZoneBehaviors.TheatreBehavior || ownZone.GetZoneBehaviour() is ZoneBehaviors.TheatreBehavior)
            {
                TheatreManager.instance.AddTheatreSceneToTheatreZone(parent, ownZone);
            }
        }

        public void OnRemovedFromFamily(ActiveOrganization activeOrganization, Zone oldZone)
        {
            if (oldZone.GetZoneBehaviour() is ZoneBehaviors.TheatreBehavior || oldZone.GetZoneBehaviour() is ZoneBehaviors.TheatreBehavior)
            {
                TheatreManager.instance.RemoveTheatreSceneToTheatreZone(parent, oldZone);
            }
        }
        public bool IsRoomForMore()
        {
            // True while there are 0 to 4 actors.
            return currentActors.Count < maxPerformers;
        }
    }
}
