/*
 * Marks a structure as a spot reserved for one assigned NPC, which can use it only while the spot
 * is switched active. Visibility is kept as the parent's animation set, 0 for visible and 1 for
 * hidden. Occupy turns the arriving NPC to face along the structure's rotation. Saving writes the
 * NPC's numeric ID, -1 for none, and the active flag; loading restores the flag in LoadSaveData
 * and resolves the NPC from the active NPC database in BindSaveData.
 */
using System;
using System.Collections;
using UnityEngine;

namespace StructureBehavior
{
    [System.Serializable]
        public class MachinimaBehaviorSaveData : ISerializableItem
        {
            public int npcID;
            public bool active;
        }
    public class MachinimaBehavior : IStructureBehavior
    {
        private Structure parent;
        /// <summary>
        /// The only NPC that IsValidForAgent accepts; it is set through SetAgent or restored by
        /// BindSaveData.
        /// </summary>
        private ActiveNPC assignedNPC;
        private bool active = false;

        public MachinimaBehavior(Structure parent)
        {
            this.parent = parent;
        }
        public ISerializableItem Serialize()
        {
            StructureBehaviorSaveData structureBehaviorSaveData = new StructureBehaviorSaveData();
            MachinimaBehaviorSaveData behaviorSaveData = new MachinimaBehaviorSaveData();

            if (assignedNPC == null)
            {
                behaviorSaveData.npcID = -1;
            }
            else
            {
                behaviorSaveData.npcID = assignedNPC.GetNumID();
            }
            behaviorSaveData.active = active;
            structureBehaviorSaveData.behaviorSaveDataAsJSON = JsonUtility.ToJson(behaviorSaveData);

            return structureBehaviorSaveData;
        }

        public IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            MachinimaBehaviorSaveData behaviorSaveData = (MachinimaBehaviorSaveData)JsonUtility.FromJson(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON, typeof(MachinimaBehaviorSaveData));


            // Only the flag is restored here; the NPC link waits for BindSaveData, which parses
            // the same JSON again.
            active = behaviorSaveData.active;

            yield break;
        }

        public IEnumerator BindSaveData(ISerializableItem saveData)
        {
            MachinimaBehaviorSaveData behaviorSaveData = (MachinimaBehaviorSaveData)JsonUtility.FromJson(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON, typeof(MachinimaBehaviorSaveData));

            if (behaviorSaveData.npcID != -1)
            {
                assignedNPC = NPCManager.instance.activeNPCDB.GetItemByID(behaviorSaveData.npcID);
            }

            yield break;
        }

        public void InitData()
        {

        }

        public IEnumerator AfterLoadingFinished()
        {
            yield break;
        }

        public Structure GetStructure()
        {
            return parent;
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
        }

        public void SetAgent(ActiveNPC npc)
        {
            assignedNPC = npc;
        }

        public ActiveNPC GetAssignedAgent()
        {
            return assignedNPC;
        }

        public bool IsValidForAgent(ActiveNPC npc)
        {
            // Both conditions are needed: the assigned NPC is refused while the spot is inactive,
            // and an active spot refuses every other NPC.
            return (assignedNPC == npc) && active;
        }

        public bool IsVisible()
        {
            // Reads visibility back from the current animation set, so it reflects ToggleVisible
            // and any other call to SetSetID on the parent.
            return parent.GetActiveAnimationSetID() == 0;
        }

        public bool IsActive()
        {
            return active;
        }

        public void ToggleVisible(bool val)
        {
            if (val)
            {
                parent.SetSetID(0);
            }
            else
            {
                parent.SetSetID(1);
            }
        }

        public void ToggleActive(bool val)
        {
            // Does not touch the sprite; activity and visibility are set independently.
            active = val;
        }

        public int GetRotation()
        {
            return parent.GetRotation();
        }

        public void Occupy(AIAgent AIAgent)
        {
            // Rotations 0, 90, 180 and 270 map to down, right, up and left; any other rotation
            // leaves the NPC's facing as it was.
            if (parent.GetRotation() == 0)
            {
                (AIAgent.AIAgentType as ActiveNPC).SetFacingDirection(Utils.FacingDirection.R0_Down);
            }
            else if (parent.GetRotation() == 90)
            {
                (AIAgent.AIAgentType as ActiveNPC).SetFacingDirection(Utils.FacingDirection.R90_Right);
            }
            else if (parent.GetRotation() == 180)
            {
                (AIAgent.AIAgentType as ActiveNPC).SetFacingDirection(Utils.FacingDirection.R180_Up);
            }
            else if (parent.GetRotation() == 270)
            {
                (AIAgent.AIAgentType as ActiveNPC).SetFacingDirection(Utils.FacingDirection.R270_Left);
            }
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
    }
}
