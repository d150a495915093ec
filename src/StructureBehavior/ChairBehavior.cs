/*
 * Manages a chair or bench that seats one or two NPCs. It places each NPC on the chair and links
 * each seat to a table in the neighbouring cell, so occupants can put resources on it and find the
 * others at that table. The same object holds theatre seat reservations that count down on the
 * game's minute tick, and a list of prisoners when it serves as a jail bench. It registers with
 * the church, theatre, jail or public hearing manager that matches the zone it joins. Saving
 * writes NPC numeric IDs, with -1 for an empty slot; BindSaveData turns them back into NPCs, then
 * AfterLoadingFinished relinks tables and drops occupants who are no longer seated.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ZoneBehaviors;

namespace StructureBehavior
{
    public class ChairBehavior : IStructureBehavior
    {
        private Structure parent;

        /// <summary>
        /// When true the chair has a second seat (B) on the cell given by GetSecondSeatPosition;
        /// otherwise only seat A is used by Occupy.
        /// </summary>
        private bool doubleSit;
        private bool withBack;
        /// <summary>
        /// Extra height added to the sitting position for 90 and 270 rotations; the constructor
        /// always replaces this initial value with its argument.
        /// </summary>
        private float sideYBonus = 0.2f;
        /// <summary>
        /// Current occupant of each seat, set by SitInA/SitInB and cleared by Leave; null means the
        /// seat has no occupant.
        /// </summary>
        private ActiveNPC seatA;
        private ActiveNPC seatB;
        /// <summary>
        /// Table facing each seat, set by ConnectToTables and cleared by UnlinkTable; seat A talks
        /// to its table as index 0 and seat B as index 1.
        /// </summary>
        private TableBehavior tableForSeatA;
        private TableBehavior tableForSeatB;

        /// <summary>
        /// Overlay sprite object for the chair's top part, created only when the structure has more
        /// than four animations; otherwise both fields stay null.
        /// </summary>
        private GameObject topPartGO;
        private SpritesheetAnimator topPartAnimator;

        /// <summary>
        /// Theatre reservation per seat: the owning NPC and the minutes left, counted down in
        /// OnMinuteTick; a timer at or below zero is treated as inactive.
        /// </summary>
        private ActiveNPC theatreOwnerSpotA;
        private int theatreSpotATimer;
        private ActiveNPC theatreOwnerSpotB;
        private int theatreSpotBTimer;

        /// <summary>
        /// Prisoners assigned to this bench; its count is compared with the parent's max reservers
        /// in HasPrisonerSpotLeft.
        /// </summary>
        private List<ActiveNPC> jailAssignedNPC = new List<ActiveNPC>();
        private bool isForPrison ;
        private bool isThrone;

        public ChairBehavior(Structure parent, bool doubleSit, bool withBack, float sideYBonus, Dictionary<string,SpritesheetAnimation> structureAnimations, bool isForPrison, bool isThrone)
        {
            this.isThrone = isThrone;
            this.isForPrison = isForPrison;
            this.parent = parent;
            this.doubleSit = doubleSit;
            this.withBack = withBack;
            this.sideYBonus = sideYBonus;
            seatA = null;
            seatB = null;
            jailAssignedNPC = new List<ActiveNPC>();
            // With more than four animation clips a separate child object is built for the top
            // part, using only the clips named R0S1, R90S1, R180S1 and R270S1.
            if(structureAnimations.Count > 4)
            {
                topPartGO = new GameObject("Top part");
                topPartGO.transform.parent = parent.transform;
                Vector3 posGO = parent.gameObject.transform.position;
                // Placed at the chair's graphics offset and 0.2 lower in z than the chair.
                topPartGO.transform.position = new Vector3(posGO.x + parent.GetGraphicsOffset().x, posGO.y + parent.GetGraphicsOffset().y, posGO.z - 0.2f);

                SpriteRenderer spriteRenderer = topPartGO.AddComponent<SpriteRenderer>();
                spriteRenderer.sortingLayerName = "Content";
                spriteRenderer.sortingOrder = (int)ContentLayerOrder.ObjectsAndNPC;
                spriteRenderer.material = BuildManager.instance.GetStructureMaterial();

                topPartAnimator = topPartGO.AddComponent<SpritesheetAnimator>();
                Dictionary<string, SpritesheetAnimation> topPartAnimations = new Dictionary<string, SpritesheetAnimation>();
                foreach (KeyValuePair<string, SpritesheetAnimation> anim in structureAnimations)
                {
                    if (anim.Key == "R0S1")
                    {
                        topPartAnimations.Add(anim.Key, anim.Value);
                    }
                    else if (anim.Key == "R90S1")
                    {
                        topPartAnimations.Add(anim.Key, anim.Value);
                    }
                    else if (anim.Key == "R180S1")
                    {
                        topPartAnimations.Add(anim.Key, anim.Value);
                    }
                    else if (anim.Key == "R270S1")
                    {
                        topPartAnimations.Add(anim.Key, anim.Value);
                    }
                }

                topPartAnimator.SetAnimationClips(topPartAnimations, (int)ContentLayerOrder.ObjectsAndNPC);
                // The state name is built from the rotation, e.g. rotation 90 selects R90S1.
                topPartAnimator.SetState("R" + parent.GetRotation() + "S1");
            }
            // Subscribed for the lifetime of the behavior so theatre reservations count down;
            // OnDestroy removes this listener.
            GameManager.instance.onMinuteTick.AddListener(OnMinuteTick);
        }

        public ISerializableItem Serialize()
        {
            // Chair state is written as JSON inside the generic structure save wrapper; -1 marks
            // an empty seat or reservation spot.
            StructureBehaviorSaveData structureBehaviorSaveData = new StructureBehaviorSaveData();
            ChairBehaviorSaveData chairBehaviorSaveData = new ChairBehaviorSaveData();

            if(seatA != null)
            {
                chairBehaviorSaveData.NPCIDseatA = seatA.GetNumID();
            }
            else
            {
                chairBehaviorSaveData.NPCIDseatA = -1;
            }
            if (seatB != null)
            {
                chairBehaviorSaveData.NPCIDseatB = seatB.GetNumID();
            }
            else
            {
                chairBehaviorSaveData.NPCIDseatB = -1;
            }
            if(theatreOwnerSpotA != null)
            {
                chairBehaviorSaveData.theatreOwnerNPCIDspotA = theatreOwnerSpotA.GetNumID();
            }
            else
            {
                chairBehaviorSaveData.theatreOwnerNPCIDspotA = -1;
            }
            if (theatreOwnerSpotB != null)
            {
                chairBehaviorSaveData.theatreOwnerNPCIDspotB = theatreOwnerSpotB.GetNumID();
            }
            else
            {
                chairBehaviorSaveData.theatreOwnerNPCIDspotB = -1;
            }
            chairBehaviorSaveData.theatreSpotATimer = theatreSpotATimer;
            chairBehaviorSaveData.theatreSpotBTimer = theatreSpotBTimer;

            // Only numeric IDs are stored; BindSaveData resolves them back to NPCs.
            chairBehaviorSaveData.jailAssignedNPCIDs = new List<int>();
            foreach(ActiveNPC npc in jailAssignedNPC)
            {
                chairBehaviorSaveData.jailAssignedNPCIDs.Add(npc.GetNumID());
            }
            structureBehaviorSaveData.behaviorSaveDataAsJSON = JsonUtility.ToJson(chairBehaviorSaveData);
            return structureBehaviorSaveData;
        }

        public IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            // Only the top-part sprite is refreshed here; NPC references are restored in
            // BindSaveData.
            if (topPartAnimator != null)
            {
                topPartAnimator.SetState("R" + parent.GetRotation() + "S1");
            }
            
            yield break;
        }

        public IEnumerator BindSaveData(ISerializableItem saveData)
        {
            // Each ID is looked up in NPCManager's active NPC database. Seat IDs are resolved for
            // any value other than -1, theatre owner IDs only when positive.
            ChairBehaviorSaveData chairBehaviorSaveData = (ChairBehaviorSaveData)JsonUtility.FromJson(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON, typeof(ChairBehaviorSaveData));
            if (chairBehaviorSaveData.NPCIDseatA != -1)
            {
                seatA = NPCManager.instance.activeNPCDB.GetItemByID(chairBehaviorSaveData.NPCIDseatA);
            }
            if (chairBehaviorSaveData.NPCIDseatB != -1)
            {
                seatB = NPCManager.instance.activeNPCDB.GetItemByID(chairBehaviorSaveData.NPCIDseatB);
            }
            if(chairBehaviorSaveData.theatreOwnerNPCIDspotA > 0)
            {
                theatreOwnerSpotA = NPCManager.instance.activeNPCDB.GetItemByID(chairBehaviorSaveData.theatreOwnerNPCIDspotA);
            }
            if (chairBehaviorSaveData.theatreOwnerNPCIDspotB > 0)
            {
                theatreOwnerSpotB = NPCManager.instance.activeNPCDB.GetItemByID(chairBehaviorSaveData.theatreOwnerNPCIDspotB);
            }
            theatreSpotATimer = chairBehaviorSaveData.theatreSpotATimer;
            theatreSpotBTimer = chairBehaviorSaveData.theatreSpotBTimer;


            // Jail IDs that resolve to no NPC are skipped, and found NPCs are appended to the
            // current list.
            foreach(int npcID in chairBehaviorSaveData.jailAssignedNPCIDs)
            {
                ActiveNPC npc = NPCManager.instance.activeNPCDB.GetItemByID(npcID);
                if (npc != null)
                {
                    jailAssignedNPC.Add(npc);
                }
            }

            yield break;
        }

        public void InitData()
        {
            ConnectToTables();
        }

        /// <summary>
        /// Looks at the cell next to the chair in its rotation's direction, and for double chairs
        /// the cell next to the second seat, and links any TableBehavior there, telling the table
        /// which seat index faces it. A neighbour outside the map leaves the previous link
        /// untouched; an empty cell or a non-table structure clears it.
        /// </summary>
        public void ConnectToTables()
        {
            Vector3Int chairImmediateGridPos = parent.GetPosInGrid() + Utils.GetDirectionFromRotation(parent.GetRotation());
            if(WorldManager.IsWithinMapBoundaries(chairImmediateGridPos))
            {
                Structure structure = WorldManager.instance.mapData[chairImmediateGridPos.x, chairImmediateGridPos.y].structure;
                if(structure != null)
                {
                    TableBehavior tableBehavior = structure.GetStructureBehavior() as TableBehavior;
                    if (tableBehavior != null)
                    {
                        tableForSeatA = tableBehavior;
                        tableForSeatA.RefreshConnectionToChair(parent.GetPosInGrid(), 0);
                    }
                    else
                    {
                        tableForSeatA = null;
                    }
                }
                else
                {
                    tableForSeatA = null;
                }
            }
            // Seat B's table is only searched for double chairs; for single chairs tableForSeatB
            // is left as it was.
            if (doubleSit)
            {
                Vector3Int seatBPos = GetSecondSeatPosition() + Utils.GetDirectionFromRotation(parent.GetRotation());
                if (WorldManager.IsWithinMapBoundaries(seatBPos))
                {
                    Structure structure = WorldManager.instance.mapData[seatBPos.x, seatBPos.y].structure;
                    if (structure != null)
                    {
                        TableBehavior tableBehavior = structure.GetStructureBehavior() as TableBehavior;
                        if (tableBehavior != null)
                        {
                            tableForSeatB = tableBehavior;
                            tableForSeatB.RefreshConnectionToChair(GetSecondSeatPosition(), 1);
                        }
                        else
                        {
                            tableForSeatB = null;
                        }
                    }
                    else
                    {
                        tableForSeatB = null;
                    }
                }
            }
        }

        /// <summary>
        /// Clears every seat link pointing to the given table; if both seats face the same table
        /// both are cleared.
        /// </summary>
        public void UnlinkTable(TableBehavior table)
        {
            if(tableForSeatA == table)
            {
                tableForSeatA = null;
            }
            if (tableForSeatB == table)
            {
                tableForSeatB = null;
            }
        }

        public IEnumerator AfterLoadingFinished()
        {
            ConnectToTables();
            // An occupant saved as seated whose agent is no longer occupying a targetable is
            // dropped, freeing the seat.
            if(seatA != null && ! seatA.AIAgent.IsOccupyingTargetable())
            {
                seatA = null;
            }
            if (seatB != null && !seatB.AIAgent.IsOccupyingTargetable())
            {
                seatB = null;
            }
            yield break;
        }

        public string GetUIBehaviorDetailText()
        {
            return LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName);
        }

        /// <summary>
        /// Sitting position starts at the cell centre: z is 0.3 below the chair's z unless the
        /// chair is rotated 180 and has a back, and y is raised by 0.25 plus sideYBonus for side
        /// rotations. Example: rotation 90, sideYBonus 0.2, seat A ends at cell centre plus 0.1 in
        /// x and 0.45 in y.
        /// </summary>
        public void Occupy(AIAgent AIAgent)
        {
            int rotation = parent.GetRotation();
            Vector3 pos = WorldManager.instance.worldGrid.GetCellCenterLocal(parent.GetPosInGrid());
            pos.z = parent.transform.position.z;
            if (rotation != 180 || !withBack)
            {
                pos.z -= 0.3f;
            }
            
            pos.y += 0.25f;
            if (rotation == 90 || rotation == 270)
            {
                pos.y += sideYBonus;
            }

            ActiveNPC NPCScript = (ActiveNPC)AIAgent.AIAgentType;

            // Thrones ignore occupancy: the Ruler always goes to seat B and anyone else to seat A,
            // replacing any NPC already referenced there. Other double chairs fill A first, then
            // B, and do nothing when both are taken.
            if (doubleSit)
            {
                if (isThrone)
                {
                    ActiveNPC occupier = AIAgent.AIAgentType as ActiveNPC;
                    if (occupier.baseNPC.GetImportantPersonType() == ImportantPersonType.Ruler)
                    {
                        SitInB(NPCScript, rotation, pos);
                    }
                    else
                    {
                        SitInA(NPCScript, rotation, pos);
                    }
                }
                else
                {
                    if (seatA == null)
                    {
                        SitInA(NPCScript, rotation, pos);
                    }
                    else if (seatB == null)
                    {
                        SitInB(NPCScript, rotation, pos);
                    }
                }

            }
            else
            {
                // A single chair only seats someone when seat A is free; otherwise the call has no
                // effect.
                if (seatA == null)
                {
                    SitInA(NPCScript, rotation, pos);
                }
            }

        }

        /// <summary>
        /// Records the occupant, turns them to the chair's facing and shifts them 0.1 in x for side
        /// rotations; any rotation other than 0, 90, 180 or 270 sets the seat but leaves position
        /// and facing unchanged.
        /// </summary>
        private void SitInA(ActiveNPC NPCScript, int rot, Vector3 pos)
        {
            seatA = NPCScript;
            switch (rot)
            {
                case 0:
                    NPCScript.SetFacingDirection(Utils.FacingDirection.R0_Down);
                    NPCScript.transform.position = new Vector3(pos.x, pos.y, pos.z);
                    break;
                case 90:
                    NPCScript.SetFacingDirection(Utils.FacingDirection.R90_Right);
                    NPCScript.transform.position = new Vector3(pos.x + 0.1f, pos.y, pos.z);
                    break;
                case 180:
                    NPCScript.SetFacingDirection(Utils.FacingDirection.R180_Up);
                    NPCScript.transform.position = new Vector3(pos.x , pos.y, pos.z);
                    break;
                case 270:
                    NPCScript.SetFacingDirection(Utils.FacingDirection.R270_Left);
                    NPCScript.transform.position = new Vector3(pos.x - 0.1f, pos.y, pos.z);
                    break;
            }
        }
        /// <summary>
        /// Same as SitInA but moved one unit onto the second seat cell, matching
        /// GetSecondSeatPosition: +x at 0, +y at 90, -x at 180, -y at 270, with a 0.01 z step for
        /// the side rotations.
        /// </summary>
        private void SitInB(ActiveNPC NPCScript, int rot, Vector3 pos)
        {
            seatB = NPCScript;
            switch (rot)
            {
                case 0:
                    NPCScript.SetFacingDirection(Utils.FacingDirection.R0_Down);
                    NPCScript.transform.position = new Vector3(pos.x + 1, pos.y, pos.z);
                    break;
                case 90:
                    NPCScript.SetFacingDirection(Utils.FacingDirection.R90_Right);
                    NPCScript.transform.position = new Vector3(pos.x + 0.1f, pos.y + 1, pos.z + 0.01f);
                    break;
                case 180:
                    NPCScript.SetFacingDirection(Utils.FacingDirection.R180_Up);
                    NPCScript.transform.position = new Vector3(pos.x -1, pos.y, pos.z);
                    break;
                case 270:
                    NPCScript.SetFacingDirection(Utils.FacingDirection.R270_Left);
                    NPCScript.transform.position = new Vector3(pos.x - 0.1f, pos.y - 1, pos.z - 0.01f);
                    break;
            }
        }

        /// <summary>
        /// Frees whichever seat holds this NPC; theatre reservations are not touched.
        /// </summary>
        public void Leave(AIAgent AIAgent)
        {
            ActiveNPC NPCScript = (ActiveNPC)AIAgent.AIAgentType;

            if (seatA == NPCScript)
            {
                seatA = null;
            }
            if (seatB == NPCScript)
            {
                seatB = null;
            }
        }

        /// <summary>
        /// The second seat is one cell along x for rotations 0 and 180 and along y for 90 and 270;
        /// e.g. a chair at (5,3) rotated 90 gives (5,4). Any other rotation returns the zero
        /// vector.
        /// </summary>
        private Vector3Int GetSecondSeatPosition()
        {
            Vector3Int seatPos = parent.GetPosInGrid();
            switch(parent.GetRotation())
            {
                case 0:
                    return new Vector3Int(seatPos.x + 1, seatPos.y, seatPos.z);
                case 90:
                    return new Vector3Int(seatPos.x , seatPos.y + 1, seatPos.z);
                case 180:
                    return new Vector3Int(seatPos.x - 1, seatPos.y, seatPos.z);
                case 270:
                    return new Vector3Int(seatPos.x , seatPos.y - 1, seatPos.z);
            }
            return Vector3Int.zero;
        }

        public void RefreshSprite()
        {
            if (topPartAnimator != null)
            {
                topPartAnimator.SetState("R" + parent.GetRotation() + "S1");
            }
        }

        /// <summary>
        /// Asks linked tables to refresh their chair link, releases theatre reservations from their
        /// owners and unsubscribes from the minute tick.
        /// </summary>
        public void OnDestroy()
        {
            if(tableForSeatA != null)
            {
                tableForSeatA.RefreshConnectionToChair(parent.GetPosInGrid(), 0);
            }
            if (tableForSeatB != null)
            {
                tableForSeatB.RefreshConnectionToChair(parent.GetPosInGrid(), 1);
            }
            if (theatreOwnerSpotA != null)
            {
                theatreOwnerSpotA.RemoveTheatreOwnedChair(this);
            }
            if (theatreOwnerSpotB != null)
            {
                theatreOwnerSpotB.RemoveTheatreOwnedChair(this);
            }
        
            GameManager.instance.onMinuteTick.RemoveListener(OnMinuteTick);
        }
        /// <summary>
        /// Registers the chair with the manager that matches its owning zone's behavior; the first
        /// matching branch wins. In a jail zone only prison chairs register, so a non-prison chair
        /// there registers nowhere.
        /// </summary>
        public void OnAddedToFamily(ActiveOrganization activeOrganization)
        {
            Zone z = parent.GetOwningZone();
            if(z.GetZoneBehaviour() is ChurchBehavior || z.GetZoneBehaviour() is ChapelBehavior)
            {
                ClergyManager.instance.AddChairToServiceArea(parent, z);
            }
            else if (z.GetZoneBehaviour() is TheatreBehavior)
            {
                TheatreManager.instance.AddChairToTheatreZone(parent, z);
            }
            else if (z.GetZoneBehaviour() is JailBehavior && isForPrison)
            {
                CriminalityManager.instance.AddJailBench(this);
            }
            else if (z.GetZoneBehaviour() is CityHallBehavior)
            {
                // In a city hall, thrones, councillor chairs (plain or simple) and all other
                // chairs go to three separate public hearing lists.
                if (IsThrone())
                {
                    PublicHearingManager.instance.AddPublicHearingThrone(parent);
                }
                else if (GetStructure().GetStructureAsset().structureName == StructureName.CouncillorChair || GetStructure().GetStructureAsset().structureName == StructureName.SimpleCouncillorChair)
                {
                    PublicHearingManager.instance.AddPublicHearingCouncilorChair(parent);
                }
                else
                {
                    PublicHearingManager.instance.AddPublicHearingChair(parent);
                }                
            }
        }

        /// <summary>
        /// Mirrors OnAddedToFamily but tests the zone the chair left, so it unregisters from the
        /// list that zone's behavior selects.
        /// </summary>
        public void OnRemovedFromFamily(ActiveOrganization activeOrganization,Zone oldZone)
        {
           
            if (oldZone.GetZoneBehaviour() is ChurchBehavior || oldZone.GetZoneBehaviour() is ChapelBehavior)
            {
                ClergyManager.instance.RemoveChairToServiceArea(parent, oldZone);
            }
            else if (oldZone.GetZoneBehaviour() is TheatreBehavior)
            {
                TheatreManager.instance.RemoveChairToTheatreZone(parent, oldZone);
            }
            else if (oldZone.GetZoneBehaviour() is JailBehavior && isForPrison)
            {
                CriminalityManager.instance.RemoveJailBench(this);
            }
            else if (oldZone.GetZoneBehaviour() is CityHallBehavior)
            {
                if (IsThrone())
                {
                    PublicHearingManager.instance.RemovePublicHearingThrone(parent);
                }
                else if (GetStructure().GetStructureAsset().structureName == StructureName.CouncillorChair || GetStructure().GetStructureAsset().structureName == StructureName.SimpleCouncillorChair)
                {
                    PublicHearingManager.instance.RemovePublicHearingCouncilorChair(parent);
                }
                else
                {
                    PublicHearingManager.instance.RemovePublicHearingChair(parent);
                }
                
            }
        }

        /// <summary>
        /// Uses the table linked to the seat the agent sits in, passing seat index 0 or 1; an agent
        /// in neither seat, or a seat without a table, does nothing.
        /// </summary>
        public void TryPlaceResourceOnTable(AIAgent agent,ResourceName resourceName)
        {
            if(agent.AIAgentType == seatA)
            {
                if (tableForSeatA != null)
                {
                    tableForSeatA.PlaceResourceOnTable(this, 0, resourceName);
                }
            }
            else if (agent.AIAgentType == seatB)
            {
                if (tableForSeatB != null)
                {
                    tableForSeatB.PlaceResourceOnTable(this, 1, resourceName);
                }
            }
            
        }

        /// <summary>
        /// Same seat-to-table lookup as TryPlaceResourceOnTable, removing the resource at that seat
        /// index instead.
        /// </summary>
        public void TryRemoveResourceOnTable(AIAgent agent)
        {
            if (agent.AIAgentType == seatA)
            {
                if (tableForSeatA != null)
                {
                    tableForSeatA.RemoveResourceOnTable(this, 0);
                }
            }
            else if (agent.AIAgentType == seatB)
            {
                if (tableForSeatB != null)
                {
                    tableForSeatB.RemoveResourceOnTable(this, 1);
                }
            }
        }

        public Structure GetStructure()
        {
            return parent;
        }

        /// <summary>
        /// Returns the participants of the table facing the NPC's seat, or a new empty list when
        /// the NPC is not seated here or that seat has no table.
        /// </summary>
        public List<ActiveNPC> GetTableParticipants(ActiveNPC npc)
        {
            if(npc == seatA)
            {
                if (tableForSeatA != null)
                {
                    return tableForSeatA.GetParticipants();
                }
            }
            else if (npc == seatB)
            {
                if (tableForSeatB != null)
                {
                    return tableForSeatB.GetParticipants();
                }
            }
            
            return new List<ActiveNPC>();
        }

        /// <summary>
        /// Lists this chair's occupants that face the given table; a double chair with both seats
        /// taken and facing that one table returns two NPCs.
        /// </summary>
        public List<ActiveNPC> GetParticipantsForTable(TableBehavior tableBehavior)
        {
            List<ActiveNPC> participants = new List<ActiveNPC>();
            if(tableForSeatA == tableBehavior)
            {
                if(seatA != null)
                {
                    participants.Add(seatA);
                }                
            }
            if(tableForSeatB == tableBehavior)
            {
                if (seatB != null)
                {
                    participants.Add(seatB);
                }
            }
            return participants;
        }

        /// <summary>
        /// A seat counts as free when it has neither an occupant nor a theatre owner. A double
        /// chair with both seats free returns true; otherwise seat A must be free with the
        /// structure unreserved, or seat B must be free. Example: seat A occupied and seat B free
        /// gives true. A single chair needs seat A free and the structure unreserved.
        /// </summary>
        public bool CanBePurchased()
        {
            if (doubleSit)
            {
                if (seatA == null && theatreOwnerSpotA == null && seatB == null && theatreOwnerSpotB == null)
                {
                    return true;
                }
                return (!parent.IsReserved() && seatA == null && theatreOwnerSpotA == null) || (seatB == null && theatreOwnerSpotB == null);
            }
            else
            {
                return seatA == null && theatreOwnerSpotA == null && !parent.IsReserved();
            }
        }

        /// <summary>
        /// Assume this can be purchased
        /// </summary>
        public void ReserveAsTheatreChair(ActiveNPC npc)
        {
            // Seat A is taken first, then seat B; the timer starts at the theatre's reservation
            // length in minutes and the NPC is told it owns this chair. With no free spot only an
            // error is logged.
            if (doubleSit)
            {
                if (seatA == null && theatreOwnerSpotA == null)
                {
                    theatreOwnerSpotA = npc;
                    theatreSpotATimer = TheatreManager.instance.theatreData.theatreChairReservationMinutes;
                    npc.SetTheatreOwnedChair(this);
                }
                else if (seatB == null && theatreOwnerSpotB == null)
                {
                    theatreOwnerSpotB = npc;
                    theatreSpotBTimer = TheatreManager.instance.theatreData.theatreChairReservationMinutes;
                    npc.SetTheatreOwnedChair(this);
                }
                else
                {
                    Logger.LogAllError("Bad chair reserveration");
                }
            }
            else
            {
                if (seatA == null && theatreOwnerSpotA == null)
                {
                    theatreOwnerSpotA = npc;
                    theatreSpotATimer = TheatreManager.instance.theatreData.theatreChairReservationMinutes;
                    npc.SetTheatreOwnedChair(this);
                }
                else
                {
                    Logger.LogAllError("Bad chair reserveration");
                }
            }
        }

        /// <summary>
        /// Counts each active reservation down by the elapsed minutes and releases it from its
        /// owner once it reaches zero or below. Example: a 30-minute reservation with 10-minute
        /// ticks ends on the third tick, after which the timer is no longer positive and is
        /// skipped.
        /// </summary>
        private void OnMinuteTick(uint minute, uint deltaMinutes)
        {
            if(theatreSpotATimer > 0)
            {
                theatreSpotATimer -= (int)deltaMinutes;
                if(theatreSpotATimer <= 0)
                {

                    theatreOwnerSpotA.RemoveTheatreOwnedChair(this);
                    theatreOwnerSpotA = null;
                    
                }
            }
            if (theatreSpotBTimer > 0)
            {
                theatreSpotBTimer -= (int)deltaMinutes;
                if (theatreSpotBTimer <= 0)
                {
                    theatreOwnerSpotB.RemoveTheatreOwnedChair(this);
                    theatreOwnerSpotB = null;                    
                }
            }
        }

        /// <summary>
        /// Returns 1 only for the second seat cell of a double chair; every other position,
        /// including cells not on the chair, maps to 0.
        /// </summary>
        public int GetChairIndexOfPosition(Vector3Int position)
        {
            if (doubleSit)
            {
                Vector3Int secondSeatPos = GetSecondSeatPosition();
                if (position == secondSeatPos)
                {
                    return 1;
                }
                else
                {
                    return 0;                    
                }
            }
            else
            {
                return 0;
            }            
        }

        public bool IsForPrison()
        {
            return isForPrison;
        }

        /// <summary>
        /// Returns the live list, so changes made through it affect this bench directly.
        /// </summary>
        public List<ActiveNPC> GetAssignedPrisoners()
        {
            return jailAssignedNPC;
        }

        /// <summary>
        /// Links the bench on the NPC before adding it to the list; remaining capacity is reported
        /// separately by HasPrisonerSpotLeft.
        /// </summary>
        public void AddPrisoner(ActiveNPC prisoner)
        {
            prisoner.SetJailBench(this);
            jailAssignedNPC.Add(prisoner);
        }

        /// <summary>
        /// The NPC's bench link is cleared only when it was actually in the list.
        /// </summary>
        public void RemovePrisoner(ActiveNPC prisoner)
        {
            if (jailAssignedNPC.Remove(prisoner))
            {
                prisoner.SetJailBench(null);
            }
        }

        /// <summary>
        /// Each prisoner's link to the bench is cleared before the list is emptied.
        /// </summary>
        public void RemoveAllPrisoners()
        {
            foreach(ActiveNPC npc in jailAssignedNPC)
            {
                npc.SetJailBench(null);
            }
            jailAssignedNPC.Clear();
        }

        /// <summary>
        /// Example: with 2 max reservers and one prisoner assigned, this returns true.
        /// </summary>
        public bool HasPrisonerSpotLeft()
        {
            return jailAssignedNPC.Count < parent.GetMaxReservers();
        }

        public bool IsThrone()
        {
            return isThrone;
        }
    }
}
