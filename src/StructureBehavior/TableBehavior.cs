/*
 * Creates one icon sprite per access point of a table structure and links each of these seats to a
 * chair standing on that tile. Chairs are matched to seats by chair and sub-chair index, so a
 * resource icon can be shown or hidden at the right place. Seats are built in the constructor in
 * access-point order, and the save data stores per-seat flags in that same order. After loading,
 * every chair found on a seat tile is asked to ConnectToTables, and OnDestroy unlinks the table
 * from each linked chair.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using StructureBehavior;

namespace StructureBehavior
{
    /// <summary>
    /// Two parallel lists with one entry per seat, indexed in possibleTableSeats order.
    /// </summary>
    [System.Serializable]
    public class TableBehaviorSaveData : ISerializableItem
    {
        public List<bool> hasActiveSprite;
        public List<int> spriteResourceID;
    }
    
    public class TableBehavior : IStructureBehavior, ISerializable
    {
        /// <summary>
        /// One place at the table, located at an access point tile; chairBehavior is null until a
        /// chair on that tile is linked.
        /// </summary>
        public class TableSeat
        {
            public Vector3Int position;
            public ChairBehavior chairBehavior;
            public SpriteRenderer spriteRenderer;
            public bool hasActiveSprite;
            public ResourceName spriteResource;
            /// <summary>
            /// Distinguishes seats that are linked to the same chair.
            /// </summary>
            public int subChairIndex;
        }

        private Structure parent;

        /// <summary>
        /// Built in the order of parent.GetAllAccessPoints(); save data relies on this order.
        /// </summary>
        private List<TableSeat> possibleTableSeats;


        public TableBehavior(Structure parent)
        {
            this.parent = parent;
            possibleTableSeats = new List<TableSeat>();

            CreateSeatObjects();
        }

        /// <summary>
        /// Writes each seat's sprite flag and its resource as an int, at the same index.
        /// </summary>
        public ISerializableItem Serialize()
        {
            StructureBehaviorSaveData saveData = new StructureBehaviorSaveData();

            TableBehaviorSaveData tableSaveData = new TableBehaviorSaveData();
            tableSaveData.hasActiveSprite = new List<bool>();
            tableSaveData.spriteResourceID = new List<int>();
            
            foreach(TableSeat seat in possibleTableSeats)
            {
                tableSaveData.hasActiveSprite.Add(seat.hasActiveSprite);
                tableSaveData.spriteResourceID.Add((int)seat.spriteResource);
            }
            
            saveData.behaviorSaveDataAsJSON = JsonUtility.ToJson(tableSaveData);

            return saveData;
        }

        /// <summary>
        /// Seats already exist from the constructor, so entries are copied by index; the saved
        /// lists must not be longer than the seat list. Icons are restored only for active seats.
        /// </summary>
        public IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            TableBehaviorSaveData tableSaveData = JsonUtility.FromJson<TableBehaviorSaveData>(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON);
            for(int i=0;i< tableSaveData.hasActiveSprite.Count;i++)
            {
                possibleTableSeats[i].hasActiveSprite = tableSaveData.hasActiveSprite[i];
                possibleTableSeats[i].spriteResource = (ResourceName)tableSaveData.spriteResourceID[i];

                if (possibleTableSeats[i].hasActiveSprite)
                {
                    possibleTableSeats[i].spriteRenderer.sprite = EconomyManager.instance.GetResourceIcon(possibleTableSeats[i].spriteResource);
                }
            }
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
            TryConnectChairs();
            yield break;
        }

        /// <summary>
        /// For each seat tile inside the map, any ChairBehavior standing there is told to
        /// ConnectToTables.
        /// </summary>
        private void TryConnectChairs()
        {
            foreach(TableSeat seat in possibleTableSeats)
            {
                Vector3Int posInGrid = seat.position;
                if (WorldManager.IsWithinMapBoundaries(posInGrid))
                {
                    Structure structure = WorldManager.instance.mapData[posInGrid.x, posInGrid.y].structure;

                    if (structure != null)
                    {
                        ChairBehavior chair = structure.GetStructureBehavior() as ChairBehavior;
                        if (chair != null)
                        {
                            chair.ConnectToTables();
                        }
                    }
                }
                
            }
        }

        /// <summary>
        /// For each access point, creates a child SpriteRenderer under the graphics transform and
        /// places it on the table edge that faces the access point. Its z value is then set so that
        /// lower sprites sit further forward. The collision mask must contain at least one tile.
        /// </summary>
        private void CreateSeatObjects()
        {
            List<Vector3Int> collisionMask = parent.GetCollisionMask();
            List<AccessPoint> allAccesPoints = parent.GetAllAccessPoints();
            

            foreach (AccessPoint accessPoint in allAccesPoints)
            {
                GameObject seatObject = new GameObject("SeatTableObject");
                seatObject.transform.parent = parent.GetGraphicsTransform();

                SpriteRenderer seatRenderer = seatObject.AddComponent<SpriteRenderer>();
                seatRenderer.sortingLayerName = "Content";
                seatRenderer.sortingOrder = 13;
                seatRenderer.material = BuildManager.instance.GetStructureMaterial();


                // Determine orientation
                Vector3Int closestTile = collisionMask[0];

                // The collision mask's y range and mean x are collected in the same pass.
                float minY = collisionMask[0].y;
                float maxY = collisionMask[0].y;
                float avgX = collisionMask[0].x;

                // Finds the mask tile nearest the access point by integer squared distance; on
                // ties the earliest tile is kept.
                int minDistSqr = (accessPoint.PosInGrid - closestTile).sqrMagnitude;
                for (int i = 1; i < collisionMask.Count; i++)
                {
                    int currDistSqr = (accessPoint.PosInGrid - collisionMask[i]).sqrMagnitude;
                    if (currDistSqr < minDistSqr)
                    {
                        closestTile = collisionMask[i];
                        minDistSqr = currDistSqr;
                    }

                    avgX += collisionMask[i].x;
                    if (collisionMask[i].y > maxY)
                    {
                        maxY = collisionMask[i].y;
                    }
                    if (collisionMask[i].y < minY)
                    {
                        minY = collisionMask[i].y;
                    }
                }
                avgX /= collisionMask.Count;

                Vector3 spriteLocalPos = Vector3.zero;

                // Points from the seat toward the table. For example, access point (3,5) with
                // nearest tile (4,5) gives (1,0), a seat facing right.
                Vector3Int orientation = (closestTile - accessPoint.PosInGrid);
                orientation.z = 0;

                Vector3 orientationPos = new Vector3(orientation.x, orientation.y, 0);
                

                // Sitting left or right
                if (orientation.x != 0)
                {
                    // Continuing the example: (3,5) + (0.8,0) + (0,0.15) = (3.8,5.15).
                    spriteLocalPos = accessPoint.PosInGrid + orientationPos * 0.8f + new Vector3(0, 0.15f, 0);
                }
                // Sitting up or down
                else
                {
                    // A seat below the table (positive y) is offset by 0.9 toward it, and a seat
                    // above by 0.65.
                    if (orientation.y > 0)
                        spriteLocalPos = accessPoint.PosInGrid + orientationPos * 0.9f + new Vector3(0, 0, 0.0f);
                    else
                        spriteLocalPos = accessPoint.PosInGrid + orientationPos * 0.65f + new Vector3(0, 0, 0.0f);

                    // Center over tile
                    float centerDiffX = avgX - accessPoint.PosInGrid.x;
                    // Nudges the sprite 0.1 toward the table's mean x when the seat is off-centre
                    // by more than 0.01.
                    if (centerDiffX > 0.01f)
                    {
                        spriteLocalPos += new Vector3(0.1f, 0, 0);
                    }
                    else if (centerDiffX < -0.01f)
                    {
                        spriteLocalPos += new Vector3(-0.1f, 0, 0);
                    }
                }

                // Adds half a unit on x and y, so (3.8,5.15) becomes (4.3,5.65).
                seatObject.transform.position = spriteLocalPos + new Vector3(0.5f, 0.5f,0.0f);
                Vector3 localPosition = seatObject.transform.localPosition;

                //Add buffer above and below. This makes the top small bit and bottom small bit always up front
                minY -= 1;
                // For a mask with y from 5 to 6, the range becomes 4 to 7.
                maxY += 1;

                // Continuing, y 5.15 gives 1 - (1.15/3) ≈ 0.617, times -0.5 ≈ -0.308, so z ≈
                // -0.408. Lower seats get a more negative z.
                float helperOffset = Mathf.Clamp01(1 - ((spriteLocalPos.y - minY) / (maxY - minY))) * -0.5f;

                seatObject.transform.localPosition = new Vector3
                    (localPosition.x, localPosition.y, -0.1f + helperOffset);

                // Every seat starts unlinked and with no icon.
                possibleTableSeats.Add(new TableSeat { position = accessPoint.PosInGrid, chairBehavior = null, spriteRenderer = seatRenderer, hasActiveSprite = false });
            }
        }

        /// <summary>
        /// For seats at posInGrid, re-reads the map tile. The same chair leaves the seat untouched,
        /// a different chair relinks it with the new sub-index and clears the icon flag, and no
        /// chair unlinks it.
        /// </summary>
        public void RefreshConnectionToChair(Vector3Int posInGrid, int subChairIndex)
        {
            // Cache chair connection
            foreach (TableSeat seat in possibleTableSeats)
            {
                if (seat.position == posInGrid)
                {
                    Structure structure = WorldManager.instance.mapData[seat.position.x, seat.position.y].structure;

                    if (structure != null)
                    {
                        ChairBehavior chair = structure.GetStructureBehavior() as ChairBehavior;
                        if (chair != null)
                        {
                            if (seat.chairBehavior == chair)
                            {
                                continue;
                            }
                            else
                            {
                                seat.chairBehavior = chair;
                                seat.hasActiveSprite = false;
                                seat.subChairIndex = subChairIndex;
                                continue;
                            }
                        }
                    }

                    // Reached when the tile has no structure or no ChairBehavior.
                    seat.chairBehavior = null;
                    seat.hasActiveSprite = false;
                    seat.subChairIndex = 0;
                }
            }
        }

        public string GetUIBehaviorDetailText()
        {
            return LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName);
        }

        public void RefreshSprite()
        {
        }

        /// <summary>
        /// Unlinks this table from every chair linked to a seat.
        /// </summary>
        public void OnDestroy()
        {
            foreach (TableSeat seat in possibleTableSeats)
            {
                if (seat.chairBehavior != null)
                {
                    seat.chairBehavior.UnlinkTable(this);
                }
            }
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

        /// <summary>
        /// Shows the resource icon on the first seat matching both chair and sub-index; nothing
        /// happens if no seat matches.
        /// </summary>
        public void PlaceResourceOnTable(ChairBehavior chairBehavior, int subChairIndex, ResourceName resourceName)
        {
            foreach(TableSeat seat in possibleTableSeats)
            {
                if(seat.chairBehavior == chairBehavior && seat.subChairIndex == subChairIndex)
                {   
                    seat.spriteRenderer.sprite = (EconomyManager.instance.GetResourceIcon(resourceName));
                    
                    
                    seat.hasActiveSprite = true;
                    seat.spriteResource = resourceName;

                    return;
                }
            }
        }

        /// <summary>
        /// Clears the icon on the first matching seat. spriteResource keeps its old value but is
        /// not shown while the flag is false.
        /// </summary>
        public void RemoveResourceOnTable(ChairBehavior chairBehavior, int subChairIndex)
        {
            foreach (TableSeat seat in possibleTableSeats)
            {
                if (seat.chairBehavior == chairBehavior && seat.subChairIndex == subChairIndex)
                {  
                    seat.spriteRenderer.sprite = null;
                    
                    seat.hasActiveSprite = false;
                    
                    return;
                }
            }
        }

        public Structure GetStructure()
        {
            return parent;
        }

        /// <summary>
        /// Concatenates, for each linked seat, the participants its chair reports for this table.
        /// </summary>
        public List<ActiveNPC> GetParticipants()
        {
            List<ActiveNPC> chairParticipants = new List<ActiveNPC>();

            foreach (TableSeat seat in possibleTableSeats)
            {
                if (seat.chairBehavior != null)
                {
                    chairParticipants.AddRange(seat.chairBehavior.GetParticipantsForTable(this));
                }
            }

            return chairParticipants;
        }
    }
}
