/*
 * Keeps the eggs laid on a nest structure: a plain count of unfertilized eggs plus a list of
 * fertilized eggs, each with a hatch countdown and a reserved flag (markedNotPick). While an
 * animal sits on the bed, each minute tick lowers every countdown; a finished egg is removed and
 * spawns a child from its recorded parents. RearrangeMarkedEggs reserves, across all beds of a
 * zone, the soonest-hatching eggs up to the zone's free animal capacity, and harvesting takes the
 * rest. Loading runs LoadSaveData (egg values), then BindSaveData (animal references by ID), then
 * AfterLoadingFinished (tick subscription and sprite); FertalizedEgg follows the same split.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ZoneBehaviors;

namespace StructureBehavior
{
    /// <summary>
    /// JSON payload for an egg bed. Animal IDs of -1 mean no animal, and fertilizedEggs keeps list
    /// order so both load phases can match entries by index.
    /// </summary>
    [Serializable]
    public class ChickenBedBehaviorSaveData : ISerializableItem
    {
        public int spotAnimalID;
        public int spotOwnerAnimalID;
        public bool markedNotPick;
        public int unfertilizedEggs;
        public FertalizedEggSaveData[] fertilizedEggs;
    }


    /// <summary>
    /// One fertilized egg in save form. The parents are stored by numeric ID and turned back into
    /// references in BindSaveData.
    /// </summary>
    [Serializable]
    public class FertalizedEggSaveData : ISerializableItem
    {
        public int motherID;
        public int fatherID;
        /// <summary>
        /// Remaining minutes, counting down. It equals fullTime only while the egg has never been
        /// incubated, which the harvest and HasUnfertileEggs checks rely on.
        /// </summary>
        public int timer;
        public int fullTime;
        public bool markedNotPick;
    }


    /// <summary>
    /// Runtime egg whose parents are object references. markedNotPick means the egg is reserved to
    /// hatch, so harvesting and the unreserved-egg queries skip it.
    /// </summary>
    public class FertalizedEgg : ISerializable
    {
        public BaseAnimal mother;
        public BaseAnimal father;
        public int timer;
        public int fullTime;
        public bool markedNotPick;


        public ISerializableItem Serialize()
        {
            return new FertalizedEggSaveData { motherID = mother.GetNumID(), fatherID = father.GetNumID(), timer = timer, fullTime = fullTime, markedNotPick = markedNotPick };
        }


        /// <summary>
        /// Copies plain values only. mother and father stay null until BindSaveData looks them up
        /// in baseAnimalDB.
        /// </summary>
        public IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            FertalizedEggSaveData fertalizedEggSaveData = (FertalizedEggSaveData)saveData;

            timer = fertalizedEggSaveData.timer;
            fullTime = fertalizedEggSaveData.fullTime;
            markedNotPick = fertalizedEggSaveData.markedNotPick;

            yield break;
        }
        public IEnumerator BindSaveData(ISerializableItem saveData)
        {
            FertalizedEggSaveData fertalizedEggSaveData = (FertalizedEggSaveData)saveData;

            mother = AnimalManager.instance.baseAnimalDB.GetItemByID(fertalizedEggSaveData.motherID);
            father = AnimalManager.instance.baseAnimalDB.GetItemByID(fertalizedEggSaveData.fatherID);

            yield break;
        }

        public IEnumerator AfterLoadingFinished()
        {
            yield break;
        }
    }


    public class EggBedBehavior : IStructureBehavior, ISerializable
    {
        private Structure parent;
        /// <summary>
        /// Animal currently sitting on the bed. Eggs incubate only while this is non-null.
        /// </summary>
        private ActiveAnimal spot;
        /// <summary>
        /// Animal assigned to the bed through SetAsOwner. This is separate from whichever animal is
        /// sitting on it.
        /// </summary>
        private ActiveAnimal ownerSpot;
        private List<FertalizedEgg> fertilizedEggs;
        private int unfertilizedEggs;
        /// <summary>
        /// Capacity used by CanLayEggs and RefreshSprite; set to 10 in the constructor.
        /// </summary>
        private int maxEggs;


        public EggBedBehavior(Structure parent)
        {
            this.parent = parent;
            spot = null;
            fertilizedEggs = new List<FertalizedEgg>();
            maxEggs = 10;
            unfertilizedEggs = 0;
        }

        /// <summary>
        /// Only the minute-tick listener needs removing; AfterLoadingFinished adds it.
        /// </summary>
        public void OnDestroy()
        {
            if (GameManager.instance != null)
            {
                GameManager.instance.onMinuteTick.RemoveListener(OnMinuteTickAction);
            }
        }

        /// <summary>
        /// Writes -1 when no animal is on the bed or owns it, matching the checks in BindSaveData.
        /// </summary>
        public ISerializableItem Serialize()
        {
            StructureBehaviorSaveData structureBehaviorSaveData = new();
            ChickenBedBehaviorSaveData chickenBedBehaviorSaveData = new();

            if (spot != null)
            {
                chickenBedBehaviorSaveData.spotAnimalID = spot.GetNumID();
            }
            else
            {
                chickenBedBehaviorSaveData.spotAnimalID = -1;
            }
            if (ownerSpot != null)
            {
                chickenBedBehaviorSaveData.spotOwnerAnimalID = ownerSpot.GetNumID();
            }
            else
            {
                chickenBedBehaviorSaveData.spotOwnerAnimalID = -1;
            }

            chickenBedBehaviorSaveData.unfertilizedEggs = unfertilizedEggs;

            chickenBedBehaviorSaveData.fertilizedEggs = new FertalizedEggSaveData[fertilizedEggs.Count];

            for (int i = 0; i < fertilizedEggs.Count; i++)
            {
                chickenBedBehaviorSaveData.fertilizedEggs[i] = (FertalizedEggSaveData)fertilizedEggs[i].Serialize();
            }

            structureBehaviorSaveData.behaviorSaveDataAsJSON = JsonUtility.ToJson(chickenBedBehaviorSaveData);

            return structureBehaviorSaveData;
        }

        /// <summary>
        /// Each egg's LoadSaveData is stepped once with MoveNext. It yields only after its
        /// assignments, so one step loads it fully. Eggs are appended in save order, which
        /// BindSaveData then depends on.
        /// </summary>
        public IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            ChickenBedBehaviorSaveData chickenBedBehaviorSaveData = (ChickenBedBehaviorSaveData)JsonUtility.FromJson(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON, typeof(ChickenBedBehaviorSaveData));

            unfertilizedEggs = chickenBedBehaviorSaveData.unfertilizedEggs;

            for (int i = 0; i < chickenBedBehaviorSaveData.fertilizedEggs.Length; i++)
            {
                FertalizedEgg fertalizedEgg = new();
                fertalizedEgg.LoadSaveData(chickenBedBehaviorSaveData.fertilizedEggs[i]).MoveNext();
                fertilizedEggs.Add(fertalizedEgg);
            }

            yield break;
        }

        /// <summary>
        /// Must run after LoadSaveData on the same data. fertilizedEggs[i] is indexed by save
        /// position, so a list shorter than the saved array makes the indexer throw.
        /// </summary>
        public IEnumerator BindSaveData(ISerializableItem saveData)
        {
            ChickenBedBehaviorSaveData chickenBedBehaviorSaveData = (ChickenBedBehaviorSaveData)JsonUtility.FromJson(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON, typeof(ChickenBedBehaviorSaveData));

            if (chickenBedBehaviorSaveData.spotAnimalID != -1)
            {
                spot = AnimalManager.instance.activeAnimalDB.GetItemByID(chickenBedBehaviorSaveData.spotAnimalID);
            }
            if (chickenBedBehaviorSaveData.spotOwnerAnimalID != -1)
            {
                ownerSpot = AnimalManager.instance.activeAnimalDB.GetItemByID(chickenBedBehaviorSaveData.spotOwnerAnimalID);
            }

            for (int i = 0; i < chickenBedBehaviorSaveData.fertilizedEggs.Length; i++)
            {
                fertilizedEggs[i].BindSaveData(chickenBedBehaviorSaveData.fertilizedEggs[i]).MoveNext();
            }

            yield break;
        }



        public void InitData()
        {
        }

        /// <summary>
        /// A saved sitter that is no longer occupying a targetable after load is dropped, so
        /// incubation does not resume for it.
        /// </summary>
        public IEnumerator AfterLoadingFinished()
        {
            if (spot != null)
            {
                if (!spot.AIAgent.IsOccupyingTargetable())
                {
                    spot = null;
                }
            }

            GameManager.instance.onMinuteTick.AddListener(OnMinuteTickAction);
            RefreshSprite();

            yield break;
        }

        /// <summary>
        /// Maps the egg total onto the parent's animation sets: 0 for empty, the last set when
        /// full, and otherwise 1 + (n-1)*eggs/maxEggs with integer division. Example: with 5 sets
        /// and maxEggs 10, 1 egg gives 1, 3 eggs give 1 + 12/10 = 2, and 9 eggs give 4.
        /// </summary>
        public void RefreshSprite()
        {
            int eggs = fertilizedEggs.Count + unfertilizedEggs;

            if (eggs == 0)
            {
                parent.SetSetID(0);
            }
            else if (eggs == maxEggs)
            {
                parent.SetSetID(parent.GetNumAnimations() - 1);
            }
            else
            {
                parent.SetSetID(1 + ((parent.GetNumAnimations() - 1) * eggs) / maxEggs);
            }
        }

        public string GetUIBehaviorDetailText()
        {
            string text = LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName) + "\r\n";
            text += unfertilizedEggs.ToString() + " " + LocalizationManager.GetUIText("UI_Tooltip_EggBed_UnfertilizedEggs") + "\r\n";
            text += fertilizedEggs.Count.ToString() + " " + LocalizationManager.GetUIText("UI_Tooltip_EggBed_FertilizedEggs");
            return text;
        }

        /// <summary>
        /// Expects an animal agent; the cast throws for any other type. The animal is placed at the
        /// cell's world position offset by (0.5, 0.7), with z 0.1 below the bed's.
        /// </summary>
        public void Occupy(AIAgent AIAgent)
        {
            ActiveAnimal activeAnimal = (ActiveAnimal)AIAgent.AIAgentType;
            spot = activeAnimal;

            Vector3 pos = WorldManager.instance.worldGrid.CellToWorld(parent.GetPosInGrid());
            pos.z = parent.transform.position.z - 0.1f;

            activeAnimal.transform.position = pos + new Vector3(0.5f, 0.7f, 0);
        }

        /// <summary>
        /// Ignores agents other than the current sitter, so another animal leaving cannot clear the
        /// spot.
        /// </summary>
        public void Leave(AIAgent AIAgent)
        {
            if (spot == AIAgent.AIAgentType)
            {
                spot = null;
            }
        }

        public bool HasOwner()
        {
            return ownerSpot != null;
        }

        public bool IsOwner(ActiveAnimal activeAnimal)
        {
            return activeAnimal == ownerSpot;
        }

        /// <summary>
        /// Runs only while an animal sits on the bed. Example: a 30-minute tick on timers 20 and 50
        /// hatches the first egg (20 - 30 &lt;= 0) and leaves the second at 20.
        /// </summary>
        private void OnMinuteTickAction(uint minute, uint deltaMinutes)
        {
            if (spot != null)
            {
                for (int i = 0; i < fertilizedEggs.Count; i++)
                {
                    fertilizedEggs[i].timer -= (int)deltaMinutes;

                    if (fertilizedEggs[i].timer <= 0)
                    {
                        FertalizedEgg temp = fertilizedEggs[i];
                        fertilizedEggs.RemoveAt(i);
                        // Stepping back after RemoveAt keeps the element that shifted into slot i
                        // from being skipped.
                        i--;

                        RefreshSprite();
                        if (parent.IsHighlighted())
                        {
                            UIManager.instance.RefreshSelectedItemDetailText();
                        }

                        // The child spawns at the bed's cell, owned by the zone's owner, or by
                        // null when the bed has no zone.
                        AnimalManager.instance.SpawnChildForParents(temp.mother, temp.father, parent.GetOwningZone()?.GetZoneOwner(), null, parent.GetPosInGrid());
                    }
                }
            }
        }

        public void OnAddedToFamily(ActiveOrganization activeOrganization)
        {
            RearrangeMarkedEggs(AnimalName.Chicken, parent.GetOwningZone());
        }

        /// <summary>
        /// Besides re-marking, this releases the current owner so the animal is no longer bound to
        /// this bed.
        /// </summary>
        public void OnRemovedFromFamily(ActiveOrganization activeOrganization, Zone oldZone)
        {
            RearrangeMarkedEggs(AnimalName.Chicken, parent.GetOwningZone());

            if (ownerSpot != null)
            {
                FreeAsOwner(ownerSpot);
            }
        }

        /// <summary>
        /// Static so it can work over every egg bed of the zone at once. It does nothing when zone
        /// is null.
        /// </summary>
        public static void RearrangeMarkedEggs(AnimalName animalName, Zone zone)
        {
            if (zone != null)
            {
                IAnimalZone animalZone = zone.GetZoneBehaviour() as IAnimalZone;
                if (animalZone == null)
                {
                    // Zones whose behaviour is not an IAnimalZone return before any marks are
                    // cleared.
                    return;
                }

                AnimalZone animalSubZone = animalZone.GetAnimalZone();

                List<EggBedBehavior> eggBedBehaviors = zone.eggBedBehaviors;
                List<FertalizedEgg> fertilizedEggs = new();

                foreach (EggBedBehavior eggBedBehavior in eggBedBehaviors)
                {
                    fertilizedEggs.AddRange(eggBedBehavior.GetFertilizedEggs());
                }

                foreach (FertalizedEgg fertalizedEgg in fertilizedEggs)
                {
                    // All marks are cleared first, so reservations are recomputed from scratch
                    // over every bed in the zone.
                    fertalizedEgg.markedNotPick = false;
                }

                // Ascending by remaining minutes, so the eggs closest to hatching are reserved
                // first.
                fertilizedEggs.Sort((eggA, eggB) => eggA.timer - eggB.timer);

                // Example: capacity 6 with 4 chickens present gives 2 slots. With timers 120, 30
                // and 45, the eggs at 30 and 45 are reserved. A full or over-full zone gives 0, so
                // nothing is reserved.
                int maxToPickUp = Mathf.Max(0, animalSubZone.GetMaxInZone(animalName) - animalSubZone.GetAnimalsInZone(animalName).Count);
                maxToPickUp = Mathf.Min(fertilizedEggs.Count, maxToPickUp);

                for (int i = 0; i < maxToPickUp; i++)
                {
                    fertilizedEggs[i].markedNotPick = true;
                }
            }
        }

        public bool CanLayEggs()
        {
            return fertilizedEggs.Count + unfertilizedEggs < maxEggs;
        }

        /// <summary>
        /// Does nothing when the bed is full, and then hoursTillNextEgg is left untouched too. A
        /// fertilized egg gets a random hatch time from the asset's range (integer Random.Range
        /// excludes the upper bound) and uses up the mother's fertilization. Otherwise the egg only
        /// raises the unfertilized count.
        /// </summary>
        public void LayEgg(ActiveAnimal activeAnimal)
        {
            if (CanLayEggs())
            {
                AnimalAsset animalAsset = activeAnimal.GetAnimalAsset();

                if (activeAnimal.isFertalized)
                {
                    int minutesTime = UnityEngine.Random.Range(animalAsset.minMaxMinutesHatchEgg.x, animalAsset.minMaxMinutesHatchEgg.y);

                    fertilizedEggs.Add(new FertalizedEgg() 
                    { 
                        fullTime = minutesTime, 
                        timer = minutesTime, 
                        mother = activeAnimal.baseAnimal, 
                        father = activeAnimal.lastFather, 
                    });

                    activeAnimal.isFertalized = false;

                    if (parent.GetOwningZone() != null)
                    {
                        RearrangeMarkedEggs(AnimalName.Chicken, parent.GetOwningZone());
                    }
                }
                else
                {
                    unfertilizedEggs++;
                }

                // The next-egg delay is reset on both paths.
                activeAnimal.hoursTillNextEgg = (uint)UnityEngine.Random.Range(animalAsset.minMaxHoursToGiveBirth.x, animalAsset.minMaxHoursToGiveBirth.y);

                RefreshSprite();

                if (parent.IsHighlighted())
                {
                    UIManager.instance.RefreshSelectedItemDetailText();
                }
            }
        }

        /// <summary>
        /// Also true for an unreserved fertilized egg whose timer still equals fullTime, that is,
        /// one that has never been incubated.
        /// </summary>
        public bool HasUnfertileEggs()
        {
            if (unfertilizedEggs > 0)
            {
                return true;
            }
            else
            {
                foreach (FertalizedEgg fertalizedEgg in fertilizedEggs)
                {
                    if (fertalizedEgg.timer == fertalizedEgg.fullTime && !fertalizedEgg.markedNotPick)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Counts any unreserved egg, incubated or not.
        /// </summary>
        public bool HasNonReservedEgg()
        {
            if (unfertilizedEggs > 0)
            {
                return true;
            }
            else
            {
                foreach (FertalizedEgg fertalizedEgg in fertilizedEggs)
                {
                    if (!fertalizedEgg.markedNotPick)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Two or more eggs of either kind.
        /// </summary>
        public bool ShouldSitOnEggs()
        {
            return fertilizedEggs.Count + unfertilizedEggs >= 2;
        }

        /// <summary>
        /// Largest remaining countdown, or 0 when there are no fertilized eggs.
        /// </summary>
        public float GetMinutesToLastHatch()
        {
            int val = 0;

            for (int i = 0; i < fertilizedEggs.Count; i++)
            {
                val = Mathf.Max(fertilizedEggs[i].timer, val);
            }

            return val;
        }

        /// <summary>
        /// Returns the internal list itself; RearrangeMarkedEggs changes markedNotPick through it.
        /// </summary>
        public List<FertalizedEgg> GetFertilizedEggs()
        {
            return fertilizedEggs;
        }

        public int GetNumFertilizedAndNonReservedEggs()
        {
            int val = unfertilizedEggs;

            foreach (FertalizedEgg fertalizedEgg in fertilizedEggs)
            {
                if (!fertalizedEgg.markedNotPick)
                {
                    val++;
                }
            }

            return val;
        }

        /// <summary>
        /// Takes every unfertilized egg and removes every unreserved fertilized egg, but counts
        /// only the ones never incubated. Example: 2 unfertilized, one untouched unreserved egg,
        /// one incubated unreserved egg and one reserved egg returns 3; the incubated egg is
        /// removed and the reserved one stays.
        /// </summary>
        public int TryHarvestEggs()
        {
            int eggsHarvested = unfertilizedEggs;
            unfertilizedEggs = 0;

            for (int i = 0; i < fertilizedEggs.Count; i++)
            {
                if (!fertilizedEggs[i].markedNotPick)
                {
                    if (fertilizedEggs[i].timer == fertilizedEggs[i].fullTime)
                    {
                        eggsHarvested++;
                    }

                    fertilizedEggs.RemoveAt(i);
                    i--;
                }
            }

            RefreshSprite();

            if (parent.IsHighlighted())
            {
                UIManager.instance.RefreshSelectedItemDetailText();
            }

            return eggsHarvested;
        }

        public Structure GetStructure()
        {
            return parent;
        }

        /// <summary>
        /// The animal's previous bed releases it first, so its old bed no longer lists it as owner
        /// before this bed takes it.
        /// </summary>
        public void SetAsOwner(ActiveAnimal activeAnimal)
        {
            if (activeAnimal.eggBedBehavior != null)
            {
                activeAnimal.eggBedBehavior.FreeAsOwner(activeAnimal);
            }

            activeAnimal.SetEggBed(this);
            ownerSpot = activeAnimal;
        }

        /// <summary>
        /// Does nothing unless the animal is this bed's current owner.
        /// </summary>
        public void FreeAsOwner(ActiveAnimal activeAnimal)
        {
            if (activeAnimal == ownerSpot)
            {
                activeAnimal.SetEggBed(null);
                ownerSpot = null;
            }
        }

        public bool HasAnimalOnBed()
        {
            return spot != null;
        }

        public ActiveAnimal GetAnimalOnBed()
        {
            return spot;
        }

        /// <summary>
        /// True when another animal sits here, or when any other animal agent is among the current
        /// or planned reservers. NPC reservers are ignored.
        /// </summary>
        public bool HasOtherOccupiedOrAnimalReserver(ActiveAnimal animal)
        {
            if (HasAnimalOnBed() && GetAnimalOnBed() != animal)
            {
                return true;
            }

            foreach (AIAgent aiAgent in GetStructure().GetCurrentAndPlannedReservers())
            {
                if (aiAgent != animal.AIAgent && aiAgent.AIAgentType is ActiveAnimal)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Counterpart of the animal check: only NPC reservers other than the given agent count,
        /// and animal reservers are ignored.
        /// </summary>
        public bool HasOtherNPCReserver(AIAgent aiAgent)
        {
            foreach (AIAgent reserver in GetStructure().GetCurrentAndPlannedReservers())
            {
                if (reserver != aiAgent && reserver.AIAgentType is ActiveNPC)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
