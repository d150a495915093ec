/*
 * Drives a mill's running animation and looping sound, and hides NPCs inside it. Toggle switches
 * the running flag, the parent's animation and the looping windmill sound together, and
 * AfterLoadingFinished reapplies the flag to the animation. Occupy moves the NPC beside the
 * structure's grid cell according to rotation and hides it, and Leave shows it again; both play a
 * door sound. Nothing specific to this behavior is written to or read from save data.
 */
using UnityEngine;

namespace StructureBehavior
{
    public class MillBehavior : IStructureBehavior, ISerializable
    {
        private Structure parent;
        /// <summary>
        /// isRunning is not part of the save data, so after a load AfterLoadingFinished applies the
        /// value held at that time. That is false from the constructor unless Toggle has run.
        /// </summary>
        private bool isRunning;

        public MillBehavior(Structure parent)
        {
            this.parent = parent;
            isRunning = false;
        }
        public ISerializableItem Serialize()
        {
            StructureBehaviorSaveData structureBehaviorSaveData = new StructureBehaviorSaveData();
            //No special info to be saved
            return structureBehaviorSaveData;
        }

        public System.Collections.IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            //No special info to be saved
            yield break;
        }
        public System.Collections.IEnumerator BindSaveData(ISerializableItem saveData)
        {
            yield break;
        }

        public void InitData()
        {

        }
        public System.Collections.IEnumerator AfterLoadingFinished()
        {
            parent.ToggleAnimation(isRunning);
            yield break;
        }
        public string GetUIBehaviorDetailText()
        {
            return LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName);
        }
        public void Toggle(bool val)
        {
            isRunning = val;
            parent.ToggleAnimation(val);
            if (val)
            {
                // The loop flag is true here, so the sound keeps playing until Toggle(false) calls
                // StopSFX.
                parent.PlaySFX(new SFXData(SFXName.WindmillLoop, 0, 0, true));
            }
            else
            {
                parent.StopSFX();
            }
            
        }
        public void RefreshSprite()
        {
            //No sprites for this trigger event
        }
        public void OnDestroy()
        {
            //Nothing to do here
        }

        public void Occupy(AIAgent AIAgent)
        {
            ActiveNPC npc = AIAgent.AIAgentType as ActiveNPC;

            parent.PlaySFX(new SFXData(SFXName.DoorOpen_Wood, 0, 0, false));

            // Converts the grid cell to world space and shifts it by half a cell on x and y to
            // reach the cell's center. It then sets z to 0.1 beyond the structure's own z.
            Vector3 pos = WorldManager.instance.worldGrid.CellToWorld(parent.GetPosInGrid());
            pos += new Vector3(0.5f, 0.5f, 0);
            pos.z = parent.transform.position.z + 0.1f;
            int rot = parent.GetRotation();
            float addition = 0.5f;
            // Moves half a cell diagonally from the center, in a direction set by rotation: 0
            // gives (+0.5, +0.5), 90 gives (-0.5, +0.5), 180 gives (-0.5, -0.5) and 270 gives
            // (+0.5, -0.5). Other rotations leave the NPC where it was, but it is still hidden.
            switch (rot)
            {
                case 0:
                    npc.transform.position = new Vector3(pos.x + addition, pos.y + addition, pos.z);
                    break;
                case 90:
                    npc.transform.position = new Vector3(pos.x - addition, pos.y + addition, pos.z);
                    break;
                case 180:
                    npc.transform.position = new Vector3(pos.x - addition, pos.y - addition, pos.z);
                    break;
                case 270:
                    npc.transform.position = new Vector3(pos.x + addition, pos.y - addition, pos.z);
                    break;
                default:
                    //Do nothing
                    break;
            }
            npc.ToggleVisuals(false);
        }

        public void Leave(AIAgent AIAgent)
        {
            parent.PlaySFX(new SFXData(SFXName.DoorOpen_Wood, 0, 0, false));
            (AIAgent.AIAgentType as ActiveNPC).ToggleVisuals(true);
        }

        public void OnAddedToFamily(ActiveOrganization activeOrganization)
        {
            
        }

        public void OnRemovedFromFamily(ActiveOrganization activeOrganization, Zone oldZone)
        {

        }
    }
}
