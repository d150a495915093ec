/*
 * Runs a stage with two standing spots. Spot 0 holds the NPC that is the demesne's execution
 * representative, and spot 1 holds an executioner. Occupy puts an arriving NPC into its spot,
 * moves it there and turns it by the stage's rotation. Leave empties whichever spot the NPC holds.
 * The occupants are saved as numeric ids, bound back to NPCs in BindSaveData and placed again in
 * AfterLoadingFinished. A railing child sprite plays the structure's own animation clips, and
 * membership of a ruling organization registers the stage with the criminality manager.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace StructureBehavior
{
    /// <summary>
    /// NPC ids of the two spot holders, with -1 meaning the spot is empty.
    /// </summary>
    [Serializable]
    public class PublicStageBehaviorSaveData : ISerializableItem
    {
        public int demesneRepresentativeNPCID;
        public int executionerNPCID;
    }

    public class PublicStageBehavior : IStructureBehavior, ISerializable
    {
        private ActiveNPC demesneRepresentativeOccupier;
        private ActiveNPC executionerOccupier;

        private Structure parent;
        private SpriteRenderer railingSpriteRenderer;
        private SpritesheetAnimator railingAnimator;

        /// <summary>
        /// Builds a railing child under the structure's graphics and places it on the structure's
        /// grid position. Its animator reuses the structure's clips, drawn with objects and NPCs.
        /// </summary>
        public PublicStageBehavior(Structure parent)
        {
            this.parent = parent;

            GameObject newObj = new GameObject("Railing");
            Vector3 pos = parent.gameObject.transform.position;
            newObj.transform.parent = parent.GetGraphicsTransform();
            newObj.transform.localPosition = Vector3.zero;
            Utils.PlaceOnStructureWithZ(parent, newObj.transform, parent.GetPosInGrid(), Vector3.zero, parent.GetGraphicsOffset());
            railingSpriteRenderer = newObj.AddComponent<SpriteRenderer>();
            railingAnimator = newObj.AddComponent<SpritesheetAnimator>();

            railingSpriteRenderer.sortingLayerName = "Content";
            railingSpriteRenderer.sortingOrder = (int)ContentLayerOrder.ObjectsAndNPC;
            railingSpriteRenderer.material = BuildManager.instance.GetStructureMaterial();

            railingAnimator.SetAnimationClips(parent.GetSpritesheetAnimator().GetAnimationClips(), (int)ContentLayerOrder.ObjectsAndNPC);
        }

        public ISerializableItem Serialize()
        {
            StructureBehaviorSaveData saveData = new StructureBehaviorSaveData();
            PublicStageBehaviorSaveData data = new PublicStageBehaviorSaveData();
            // Empty spots are saved as -1.
            data.demesneRepresentativeNPCID = demesneRepresentativeOccupier != null ? demesneRepresentativeOccupier.GetNumID() : -1;
            data.executionerNPCID = executionerOccupier != null ? executionerOccupier.GetNumID() : -1;
            saveData.behaviorSaveDataAsJSON = JsonUtility.ToJson(data);

            return saveData;
        }

        public System.Collections.IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            yield break;
        }

        /// <summary>
        /// NPCs are resolved by id here, in the bind pass, not in LoadSaveData. Only ids above 0
        /// are looked up, so -1 and 0 leave the spot empty.
        /// </summary>
        public System.Collections.IEnumerator BindSaveData(ISerializableItem saveData)
        {
            PublicStageBehaviorSaveData data = (PublicStageBehaviorSaveData)JsonUtility.FromJson(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON, typeof(PublicStageBehaviorSaveData));
            if (data.demesneRepresentativeNPCID > 0)
            {
                demesneRepresentativeOccupier = NPCManager.instance.activeNPCDB.GetItemByID(data.demesneRepresentativeNPCID);
            }

            if (data.executionerNPCID > 0)
            {
                executionerOccupier = NPCManager.instance.activeNPCDB.GetItemByID(data.executionerNPCID);
            }
            yield break;
        }

        public System.Collections.IEnumerator AfterLoadingFinished()
        {
            RefreshSprite();
            // The spot indices match Occupy: 0 for the representative, 1 for the executioner.
            SetNPCInSpotPosition(demesneRepresentativeOccupier, 0);
            SetNPCInSpotPosition(executionerOccupier, 1);
            yield break;
        }

        public void InitData()
        {

        }

        public string GetUIBehaviorDetailText()
        {
            return LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName);
        }
        public void OnDestroy()
        {
            
        }

        public void RefreshSprite()
        {
            if (railingAnimator != null)
            {
                // The animation state name comes from the rotation. For example, rotation 90 gives
                // "R90S1".
                railingAnimator.SetState("R" + parent.GetRotation().ToString() + "S1");
            }
        }

        /// <summary>
        /// An NPC that is the representative takes spot 0 even if it is also an executioner. Any
        /// other NPC is ignored.
        /// </summary>
        public void Occupy(AIAgent AIAgent)
        {
            ActiveNPC npc = AIAgent.AIAgentType as ActiveNPC;
            if(npc.IsDemesneExecutionReprasentative())
            {
                demesneRepresentativeOccupier = npc;
                SetNPCInSpotPosition(npc, 0);
                return;
            }

            if (npc.baseNPC.GetImportantPersonType() == ImportantPersonType.Executioner)
            {
                executionerOccupier = npc;
                SetNPCInSpotPosition(npc, 1);
                return;
            }
        }
        /// <summary>
        /// Both spots are checked, and an NPC holding neither changes nothing.
        /// </summary>
        public void Leave(AIAgent AIAgent)
        {
            ActiveNPC npc = AIAgent.AIAgentType as ActiveNPC;
            if (npc == demesneRepresentativeOccupier)
            {
                demesneRepresentativeOccupier = null;
            }

            if (npc == executionerOccupier)
            {
                executionerOccupier = null;
            }
        }

        /// <summary>
        /// The NPC faces by rotation: 0 faces up, 90 left, 180 down, 270 right. Any other rotation
        /// keeps its current facing. The spot index selects a cell of the collision mask, and if
        /// the mask is too short the NPC is turned but not moved.
        /// </summary>
        private void SetNPCInSpotPosition(ActiveNPC npc, int spotIndex)
        {
            if (npc == null)
            {
                return;
            }

            if (parent.GetRotation() == 0)
            {
                npc.SetFacingDirection(Utils.FacingDirection.R180_Up);
            }
            else if (parent.GetRotation() == 90)
            {
                npc.SetFacingDirection(Utils.FacingDirection.R270_Left);
            }
            else if (parent.GetRotation() == 180)
            {
                npc.SetFacingDirection(Utils.FacingDirection.R0_Down);
            }
            else if (parent.GetRotation() == 270)
            {
                npc.SetFacingDirection(Utils.FacingDirection.R90_Right);
            }


            List<Vector3Int> collisionMask = parent.GetCollisionMask();
            if (collisionMask.Count > spotIndex)
            {
                // The NPC is lifted 0.4 units so it stands on the stage.
                Utils.PlaceOnStructureWithZ(parent, npc.transform, collisionMask[spotIndex], Vector2.zero, new Vector3(0, 0.4f, 0));
            }
        }

        public void OnAddedToFamily(ActiveOrganization activeOrganization)
        {
            // Only a ruling organization registers the stage with the criminality manager.
            if (activeOrganization.IsRulingOrganization())
            {
                CriminalityManager.instance.RegisterPublicStage(parent);
            }
        }

        public void OnRemovedFromFamily(ActiveOrganization activeOrganization, Zone oldZone)
        {
            if (activeOrganization.IsRulingOrganization())
            {
                CriminalityManager.instance.UnregisterPublicStage(parent);
            }
        }

        public ActiveNPC GetDemesneRepresentative()
        {
            return demesneRepresentativeOccupier;
        }

        public ActiveNPC GetExecutioner()
        {
            return executionerOccupier;
        }

        public Structure GetStructure()
        {
            return this.parent;
        }

        public bool HasDemesneRepresentative()
        {
            return demesneRepresentativeOccupier != null;
        }
    }
}
