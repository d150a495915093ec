/*
 * Tracks a tub through a fixed cycle, from Empty to Filled to Mashed to InBarrel and back to
 * Empty, and shows each step in the parent structure's sprite set. The action methods change state
 * and then call RefreshSprite, and the Can... checks guard the ones that test state. Occupy places
 * one NPC at the tub, and Leave releases it only if it is that same NPC. Saving writes the state,
 * pour count, content resource and occupant ID as JSON. Loading restores values first, resolves
 * the occupant in BindSaveData, then re-places it and refreshes the sprite in
 * AfterLoadingFinished.
 */
using UnityEngine;

namespace StructureBehavior
{
    public class MashingTubBehavior : IStructureBehavior, ISerializable
    {
        /// <summary>
        /// Order of the cycle. State is saved as the enum's integer value, so reordering these
        /// members changes what existing saves load as.
        /// </summary>
        enum MashingTubState
        {
            Empty,
            Filled,
            Mashed,
            InBarrel
        }

        private Structure parent;
        private int fermentingTimer;
        /// <summary>
        /// pouredAmount counts partial pours while Mashed and is capped at fullPourAmount, which
        /// the constructor sets to 2. It also offsets the Mashed sprite set ID.
        /// </summary>
        private int pouredAmount, fullPourAmount;
        private ResourceName contentResource;
        private MashingTubState state;
        /// <summary>
        /// The one NPC placed at the tub, or null. It is saved by numeric ID, with 0 meaning none.
        /// </summary>
        private ActiveNPC occupyingNPC;

        public MashingTubBehavior(Structure parent)
        {
            this.parent = parent;
            fullPourAmount = 2;
            // contentResource stays Undefined until the first Fill. State starts at its default
            // Empty, and InitData sets it explicitly.
            contentResource = ResourceName.Undefined;
        }

        public ISerializableItem Serialize()
        {
            StructureBehaviorSaveData structureBehaviorSaveData = new StructureBehaviorSaveData();
            MashingTubBehaviorSaveData mashingTubBehaviorSaveData = new MashingTubBehaviorSaveData();
            mashingTubBehaviorSaveData.state = (int)state;
            mashingTubBehaviorSaveData.amount = pouredAmount;
            mashingTubBehaviorSaveData.contentResourceID = (int)contentResource;
            // Zero stands for no occupant, and BindSaveData only looks up IDs greater than zero.
            if (occupyingNPC != null)
            {
                mashingTubBehaviorSaveData.occuypingNPCID = occupyingNPC.GetNumID();
            }
            else
            {
                mashingTubBehaviorSaveData.occuypingNPCID = 0;
            }
            structureBehaviorSaveData.behaviorSaveDataAsJSON = JsonUtility.ToJson(mashingTubBehaviorSaveData);
            return structureBehaviorSaveData;
        }

        public System.Collections.IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            // Restores only plain values. The occupant reference is resolved separately in
            // BindSaveData.
            MashingTubBehaviorSaveData loadSaveData = (MashingTubBehaviorSaveData)JsonUtility.FromJson(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON, typeof(MashingTubBehaviorSaveData));
            state = (MashingTubState)loadSaveData.state;
            pouredAmount = loadSaveData.amount;
            contentResource = (ResourceName)loadSaveData.contentResourceID;
            yield break;
        }
        public System.Collections.IEnumerator BindSaveData(ISerializableItem saveData)
        {
            MashingTubBehaviorSaveData loadSaveData = (MashingTubBehaviorSaveData)JsonUtility.FromJson(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON, typeof(MashingTubBehaviorSaveData));
            if (loadSaveData.occuypingNPCID > 0)
            {
                // Looks the NPC up in the active NPC database by the saved numeric ID.
                occupyingNPC = NPCManager.instance.activeNPCDB.GetItemByID(loadSaveData.occuypingNPCID);
            }
            yield break;
        }

        public void InitData()
        {
            state = MashingTubState.Empty;
        }
        public System.Collections.IEnumerator AfterLoadingFinished()
        {
            // Uses the occupant restored by BindSaveData and places it again at the parent's
            // rotation and grid position, so its transform and facing match the saved state.
            if(occupyingNPC != null)
            {
                Place(occupyingNPC, parent.GetRotation(), parent.GetPosInGrid());
            }
            UpdateSetID();
            yield break;
        }
        public string GetUIBehaviorDetailText()
        {
            // The text is the structure name, then a CRLF line break, then the localized text for
            // the current state.
            string displayText = LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName);
            switch (state)
            {
                case MashingTubState.Empty:
                    displayText += "\r\n" + LocalizationManager.GetUIText("UI_Tooltip_MashingTub_Empty");
                    break;
                case MashingTubState.Filled:
                    displayText += "\r\n" + LocalizationManager.GetUIText("UI_Tooltip_MashingTub_Filled");
                    break;
                case MashingTubState.Mashed:
                    displayText += "\r\n" + LocalizationManager.GetUIText("UI_Tooltip_MashingTub_Mashed");
                    break;
                case MashingTubState.InBarrel:
                    displayText += "\r\n" + LocalizationManager.GetUIText("UI_Tooltip_MashingTub_InBarrel");
                    break;
            }
            return displayText;
        }



        /// <summary>
        /// Maps state to the parent's sprite set ID: Empty 0, Filled 1, Mashed 2 plus pouredAmount,
        /// InBarrel 4. With fullPourAmount at 2, Mashed runs through 2, 3 and 4, so a fully poured
        /// mashed tub shows the same set ID as InBarrel.
        /// </summary>
        private void UpdateSetID()
        {
            switch (state)
            {
                case MashingTubState.Empty:
                    parent.SetSetID(0);
                    break;
                case MashingTubState.Filled:
                    parent.SetSetID(1);
                    break;
                case MashingTubState.Mashed:
                    parent.SetSetID(2 + pouredAmount);
                    break;
                case MashingTubState.InBarrel:
                    parent.SetSetID(4);
                    break;
                default:
                    break;
            }
        }
        public void RefreshSprite()
        {
            UpdateSetID();
        }

        public void OnDestroy()
        {
            //Nothing to do here
        }
        public void Occupy(AIAgent AIAgent)
        {
            // The cast gives null for agents whose AIAgentType is not an ActiveNPC.
            Place(AIAgent.AIAgentType as ActiveNPC, parent.GetRotation(), parent.GetPosInGrid());
        }
        public void Leave(AIAgent AIAgent)
        {
            ActiveNPC activeNPC = AIAgent.AIAgentType as ActiveNPC;
            // Only the NPC currently placed here is released. Any other agent leaving leaves the
            // occupant as it is.
            if(activeNPC == occupyingNPC)
            {
                activeNPC.MarkAsNoLongerAnimating();
                occupyingNPC = null;
            }
        }
        /// <summary>
        /// Records the NPC as occupant, marks it animating and turns it toward pos. It then snaps
        /// the NPC to an offset chosen by rotation, with matching facing. Example: rot 90 with pos
        /// (10, 5, z) puts the NPC at (10.5, 7.4, z) facing R90_Right. Rotations other than 0, 90,
        /// 180 and 270 leave position and facing unchanged, but the NPC is still recorded and
        /// marked animating.
        /// </summary>
        private void Place(ActiveNPC npc, int rot, Vector3 pos)
        {
            occupyingNPC = npc;
            npc.MarkAsAnimating();
            npc.RotateToPositionWalking(pos);
            int ang = rot;
            switch (ang)
            {
                case 0:
                    npc.SetFacingDirection(Utils.FacingDirection.R0_Down);
                    npc.transform.position = new Vector3(pos.x+2f, pos.y+1.15f, pos.z);
                    break;
                case 90:
                    npc.SetFacingDirection(Utils.FacingDirection.R90_Right);
                    npc.transform.position = new Vector3(pos.x+0.5f, pos.y+2.4f, pos.z);
                    break;
                case 180:
                    npc.SetFacingDirection(Utils.FacingDirection.R180_Up);
                    npc.transform.position = new Vector3(pos.x-1f, pos.y+1.15f, pos.z);
                    break;
                case 270:
                    npc.SetFacingDirection(Utils.FacingDirection.R270_Left);
                    npc.transform.position = new Vector3(pos.x+0.5f, pos.y-0.4f, pos.z);
                    break;
                default:
                    //Do nothing
                    break;
            }
            occupyingNPC = npc;
        }
        public void OnAddedToFamily(ActiveOrganization activeOrganization)
        {

        }
        public void OnRemovedFromFamily(ActiveOrganization activeOrganization, Zone oldZone)
        {

        }

        //======================================================================
        //Actions
        public bool CanBeFilled()
        {
            if (state != MashingTubState.Empty) return false;
            return true;
        }
        /// <summary>
        /// Works only from Empty. It sets the content resource and resets pouredAmount to 0, so the
        /// Mashed sprite later starts at set ID 2.
        /// </summary>
        public bool Fill(ResourceName filledContentResource)
        {
            if (!CanBeFilled())
            {
                return false;
            }
            else
            {
                state = MashingTubState.Filled;
                contentResource = filledContentResource;
                pouredAmount = 0;
                RefreshSprite();
                return true;
            }
        }
        public bool CanBeMashed()
        {
            if (state != MashingTubState.Filled) return false;
            return true;
        }
        /// <summary>
        /// Works only from Filled. The content resource and pour count are left as they are.
        /// </summary>
        public bool MashContent()
        {
            if (!CanBeMashed())
            {
                return false;
            }
            else
            {
                state = MashingTubState.Mashed;
                RefreshSprite();
                return true;
            }
        }
        /// <summary>
        /// Returns false while Empty whatever contentResource holds, since RemoveContent does not
        /// clear it. In any other state it returns true only when the tub holds exactly the given
        /// resource.
        /// </summary>
        public bool HasFilledContent(ResourceName checkContentResource)
        {
            if (state == MashingTubState.Empty) return false;
            if (contentResource != checkContentResource) return false;
            return true;
        }
        public bool CanBeFilledIntoBarrel()
        {
            if (state != MashingTubState.Mashed) return false;
            return true;
        }
        /// <summary>
        /// Does not check state itself. Each call adds one pour, capped at fullPourAmount, so a
        /// third call leaves pouredAmount at 2.
        /// </summary>
        public void PartialPourIntoBarrel()
        {
            pouredAmount = Mathf.Min(pouredAmount + 1, fullPourAmount);
            RefreshSprite();
        }
        /// <summary>
        /// Also does not check state. It moves straight to InBarrel whatever the pour count is.
        /// </summary>
        public void FinishFillIntoBarrel()
        {
            state = MashingTubState.InBarrel;
            RefreshSprite();
        }
        public bool CanBeCollected()
        {
            if (state != MashingTubState.InBarrel) return false;
            return true;
        }
        /// <summary>
        /// Works only from InBarrel. It returns to Empty with the pour count reset and keeps
        /// contentResource; see HasFilledContent.
        /// </summary>
        public bool RemoveContent()
        {

            if (!CanBeCollected())
            {
                return false;
            }
            else
            {
                state = MashingTubState.Empty;
                pouredAmount = 0;
                RefreshSprite();
                return true;
            }
        }
    }
}
