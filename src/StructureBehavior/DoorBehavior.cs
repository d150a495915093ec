/*
 * Drives a door or fence gate structure: it opens and closes the parent structure, plays a sound
 * chosen by the structure's name, and auto-closes a locked door once it has stayed open for more
 * than ten game minutes with nobody in its cell. It also turns the door to line up with
 * neighbouring walls. The constructor subscribes to wall and structure add/remove events, so any
 * change to nearby building re-runs RefreshRotation. AfterLoadingFinished then joins the minute
 * tick and applies the saved open state, and OnDestroy removes every subscription. Serialize and
 * LoadSaveData round-trip the timers, flags and initial rotation as JSON inside a
 * StructureBehaviorSaveData.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Tilemaps;


namespace StructureBehavior
{
    /// <summary>
    /// Locking is tracked inversely. Unlocked starts false, so a new door reports IsLocked() as
    /// true until UnlockAndOpen runs, and TryLock can set it back to false.
    /// </summary>
    public class DoorBehavior : IStructureBehavior, ISerializable
    {
        public Structure parent;
        /// <summary>
        /// True while the parent shows set ID 1. Open and Close only switch the set and play a
        /// sound when this value actually changes.
        /// </summary>
        private bool open;
        /// <summary>
        /// Fixed at construction and not written by Serialize.
        /// </summary>
        private bool isFenceDoor;
        private Tilemap wallsTilemap;
        /// <summary>
        /// Read once in the constructor and never refreshed. RefreshRotation, the auto-close agent
        /// check and OnDestroy all use this cell.
        /// </summary>
        private Vector3Int positionInGrid;
        /// <summary>
        /// Game minutes the door has stayed open while locked. Open resets it to 0, and so does an
        /// agent standing in the doorway when the limit is reached.
        /// </summary>
        private float closeTimer;
        private bool unlocked;
        /// <summary>
        /// Within this class it is only copied into and out of save data.
        /// </summary>
        public float unlockDoorTimer;
        /// <summary>
        /// Rotation to fall back to when the walls don't settle on a single axis, and the
        /// tie-breaker between the two rotations on an axis. Taken from the parent at construction
        /// and overwritten by LoadSaveData.
        /// </summary>
        public int initRotation;
        /// <summary>
        /// Kept in fields so OnDestroy can hand RemoveListener the same delegate instances; a new
        /// lambda there would not match and the listener would stay registered.
        /// </summary>
        private UnityAction<Wall> wallListener;
        private UnityAction<Structure> structureListener;


        public DoorBehavior(Structure parent, bool isFenceDoor)
        {
            this.parent = parent;
            this.isFenceDoor = isFenceDoor;
            // Cached once. RefreshRotation and OnDestroy skip all tilemap work when it is null.
            this.wallsTilemap = BuildManager.instance.wallsTilemap;
            this.positionInGrid = parent.GetPosInGrid();
            this.initRotation = parent.GetRotation();

            wallListener = (Wall wall) => { RefreshRotation(); };
            structureListener = (Structure structure) => { RefreshRotation(); };

            // Subscribing here means rotation updates start as soon as the behavior exists, before
            // AfterLoadingFinished runs.
            BuildManager.instance.wallDB.OnElementAdded.AddListener(wallListener);
            BuildManager.instance.wallDB.OnElementRemoved.AddListener(wallListener);
            BuildManager.instance.structureDB.OnElementAdded.AddListener(structureListener);
            BuildManager.instance.structureDB.OnElementRemoved.AddListener(structureListener);
        }


        /// <summary>
        /// Double encoding: the door fields become a JSON string stored on the generic
        /// StructureBehaviorSaveData, and LoadSaveData parses that string back into the same type.
        /// isFenceDoor and positionInGrid are not part of it.
        /// </summary>
        public ISerializableItem Serialize()
        {
            StructureBehaviorSaveData structureBehaviorSaveData = new();
            DoorBehaviorSaveData doorBehaviorSaveData = new();

            doorBehaviorSaveData.closeTimer = closeTimer;
            doorBehaviorSaveData.open = open;
            doorBehaviorSaveData.unlocked = unlocked;
            doorBehaviorSaveData.unlockDoorTimer = unlockDoorTimer;
            doorBehaviorSaveData.initRotation = initRotation;

            structureBehaviorSaveData.behaviorSaveDataAsJSON = JsonUtility.ToJson(doorBehaviorSaveData);

            return structureBehaviorSaveData;
        }


        /// <summary>
        /// Restores field values only and finishes in one MoveNext. The open visual is applied
        /// later by AfterLoadingFinished.
        /// </summary>
        public IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            DoorBehaviorSaveData doorBehaviorSaveData = (DoorBehaviorSaveData)JsonUtility.FromJson(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON, typeof(DoorBehaviorSaveData));

            closeTimer = doorBehaviorSaveData.closeTimer;
            open = doorBehaviorSaveData.open;
            unlocked = doorBehaviorSaveData.unlocked;
            unlockDoorTimer = doorBehaviorSaveData.unlockDoorTimer;
            initRotation = doorBehaviorSaveData.initRotation;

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
            GameManager.instance.onMinuteTick.AddListener(OnMinuteTickAction);
            // Called on the door's own cell before RefreshRotation, which only inspects the four
            // neighbouring cells.
            BuildManager.instance.SetWallDummyTile(positionInGrid);
            RefreshRotation();

            // Restores the open sprite set without going through Open(), so no sound plays and
            // closeTimer keeps its saved value.
            if (open)
            {
                parent.SetSetID(1);
            }

            yield break;
        }
        public string GetUIBehaviorDetailText()
        {
            return LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName);
        }

        /// <summary>
        /// Neighbouring walls decide the door's axis. Example: with initRotation 180, current
        /// rotation 90 and a wall at x+1 only, the door turns to 180; with initRotation 90 in the
        /// same case it turns to 0. Access points are recomputed only when the rotation actually
        /// changes.
        /// </summary>
        public void RefreshRotation()
        {
            if (wallsTilemap != null)
            {
                int rot = parent.GetRotation();
                // East here means a wall on either side along x, and North means either side along
                // y.
                bool hasWallsEast = wallsTilemap.HasTile(new Vector3Int(positionInGrid.x - 1, positionInGrid.y, 0)) || wallsTilemap.HasTile(new Vector3Int(positionInGrid.x + 1, positionInGrid.y, 0));
                bool hasWallsNorth = wallsTilemap.HasTile(new Vector3Int(positionInGrid.x, positionInGrid.y - 1, 0)) || wallsTilemap.HasTile(new Vector3Int(positionInGrid.x, positionInGrid.y + 1, 0));

                // If exactly one axis has walls, the door turns to that axis. If both axes or
                // neither have walls, it goes back to initRotation.
                if (hasWallsEast != hasWallsNorth)
                {
                    if (hasWallsEast)
                    {
                        // A door already at 0 or 180 is left alone, so a matching opposite
                        // rotation is kept.
                        if (rot != 0 && rot != 180)
                        {
                            if (initRotation == 180)
                            {
                                parent.SetRotation(180);
                            }
                            else
                            {
                                parent.SetRotation(0);
                            }

                            parent.UpdateAccessPoints();
                        }
                    }
                    if (hasWallsNorth)
                    {
                        if (rot != 90 && rot != 270)
                        {
                            if (initRotation == 270)
                            {
                                parent.SetRotation(270);
                            }
                            else
                            {
                                parent.SetRotation(90);
                            }

                            parent.UpdateAccessPoints();
                        }
                    }
                }
                else
                {
                    if (rot != initRotation)
                    {
                        parent.SetRotation(initRotation);
                        parent.UpdateAccessPoints();
                    }
                }
            }

            // Runs even when the tilemap is null or the rotation was unchanged.
            parent.RefreshSpriteAnimator();
        }
        public void RefreshSprite()
        {
        }

        /// <summary>
        /// Does nothing when the door is already closed. It does not reset closeTimer; Open does
        /// that on the next opening. HeavyDoor shares the wooden sound, and structure names not
        /// listed here play nothing.
        /// </summary>
        public void Close()
        {
            if (open)
            {
                open = false;
                parent.SetSetID(0);

                if (parent.GetStructureAsset().structureName == StructureName.WoodenDoor)
                {
                    parent.PlaySFX(new SFXData(SFXName.DoorClose_Wood));
                }
                else if (parent.GetStructureAsset().structureName == StructureName.HeavyDoor)
                {
                    parent.PlaySFX(new SFXData(SFXName.DoorClose_Wood));
                }
                else if (parent.GetStructureAsset().structureName == StructureName.SteelDoor)
                {
                    parent.PlaySFX(new SFXData(SFXName.DoorClose_Steel));
                }
                else if (parent.GetStructureAsset().structureName == StructureName.WoodenFenceGate)
                {
                    parent.PlaySFX(new SFXData(SFXName.DoorClose_WoodenGate));
                }
                else if (parent.GetStructureAsset().structureName == StructureName.SteelFenceGate)
                {
                    parent.PlaySFX(new SFXData(SFXName.DoorClose_SteelGate));
                }
            }
        }

        /// <summary>
        /// closeTimer is zeroed even when the door is already open, so every call restarts the
        /// auto-close countdown.
        /// </summary>
        public void Open()
        {
            closeTimer = 0;

            if (!open)
            {
                open = true;
                parent.SetSetID(1);

                if (parent.GetStructureAsset().structureName == StructureName.WoodenDoor)
                {
                    parent.PlaySFX(new SFXData(SFXName.DoorOpen_Wood));
                }
                else if (parent.GetStructureAsset().structureName == StructureName.HeavyDoor)
                {
                    parent.PlaySFX(new SFXData(SFXName.DoorOpen_Wood));
                }
                else if (parent.GetStructureAsset().structureName == StructureName.SteelDoor)
                {
                    parent.PlaySFX(new SFXData(SFXName.DoorOpen_Steel));
                }
                else if (parent.GetStructureAsset().structureName == StructureName.WoodenFenceGate)
                {
                    parent.PlaySFX(new SFXData(SFXName.DoorOpen_WoodenGate));
                }
                else if (parent.GetStructureAsset().structureName == StructureName.SteelFenceGate)
                {
                    parent.PlaySFX(new SFXData(SFXName.DoorOpen_SteelGate));
                }
            }
        }

        /// <summary>
        /// Only NPCs can relock. The door relocks when it has no zone, when its zone has no owner,
        /// or when the owner is the NPC's own organization. In a zone owned by another
        /// organization, unlocked is left as it is. Other agent types change nothing.
        /// </summary>
        public void TryLock(IAIAgentType aiAgentType)
        {
            if (aiAgentType is ActiveNPC activeNPC)
            {
                Zone zone = parent.GetOwningZone();

                if (zone == null)
                {
                    unlocked = false;
                }
                else
                {
                    ActiveOrganization zoneOrganization = zone.GetZoneOwner();

                    if (zoneOrganization == null || zoneOrganization == activeNPC.GetActiveOrganization())
                    {
                        unlocked = false;
                    }
                }
            }
        }

        /// <summary>
        /// Open() runs first and zeroes closeTimer. With unlocked set to true, the minute tick
        /// stops counting, so the door stays open until Close is called.
        /// </summary>
        public void UnlockAndOpen()
        {
            Open();
            unlocked = true;
        }

        public bool IsLocked()
        {
            return !unlocked;
        }

        public bool IsOpen()
        {
            return open;
        }

        /// <summary>
        /// The countdown runs only for an open door that is still locked. Example: ticks of 4
        /// minutes give 4, 8, 12, so the door closes on the third tick, because 12 &gt; 10.
        /// </summary>
        public void OnMinuteTickAction(uint minutes, uint minutesPassed)
        {
            if (open)
            {
                if (!unlocked)
                {
                    // The float timer adds the whole minutes passed since the previous tick.
                    closeTimer += (int)minutesPassed;

                    if (closeTimer > 10f)
                    {
                        // If any agent is on the door's cell, the countdown restarts from zero
                        // instead of closing. The next check then comes after more than ten
                        // further minutes.
                        if (!WorldManager.instance.IsAgentAtGridPos(positionInGrid, null))
                        {
                            Close();
                        }
                        else
                        {
                            closeTimer = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the walls-tilemap tile at the door's cell and removes every listener this
        /// behavior added. Each manager is null-checked, so a manager that is already gone is
        /// simply skipped.
        /// </summary>
        public void OnDestroy()
        {
            if (wallsTilemap != null)
            {
                wallsTilemap.SetTile(new Vector3Int(positionInGrid.x, positionInGrid.y, 0), null);
            }

            if (BuildManager.instance != null)
            {
                BuildManager.instance.wallDB.OnElementAdded.RemoveListener(wallListener);
                BuildManager.instance.wallDB.OnElementRemoved.RemoveListener(wallListener);
                BuildManager.instance.structureDB.OnElementAdded.RemoveListener(structureListener);
                BuildManager.instance.structureDB.OnElementRemoved.RemoveListener(structureListener);
            }

            if (GameManager.instance != null)
            {
                GameManager.instance.onMinuteTick.RemoveListener(OnMinuteTickAction);
            }
        }

        /// <summary>
        /// Doors keep no occupant, so these interface hooks do nothing here.
        /// </summary>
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
        /// Value passed to the constructor.
        /// </summary>
        public bool IsFenceDoor()
        {
            return isFenceDoor;
        }
    }
}
