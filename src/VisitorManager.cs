/*
 * Tracks inn bars, inn zones and the beds each family owns in inns, and spawns visiting peasant or
 * artisan families on two hour-based countdowns. On each hour tick it samples the free inn bed
 * count at 3 o'clock and decrements both countdowns. When a countdown runs out, a family spawns
 * only if at least 3 beds are free both now and at the last sample, and outside the tutorial only
 * without the UnsafeTourism debuff; the countdown is then rerolled either way. Loading copies the
 * counters first, then turns saved structure and organization IDs back into objects. Certain
 * deaths of NPCs whose world organization is owned by Self add that debuff.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Debuffs;
using StructureBehavior;
using static WorldManager;
using UnityEngine.Events;
using UnityEngine.Serialization;

[System.Serializable]
public class VisitorManagerSaveData : ISerializableItem
{
    /// <summary>
    /// Bars are stored by the structure's numeric ID and resolved again in BindSaveData.
    /// </summary>
    public List<int> availableInnBarStructureIDs;
    /// <summary>
    /// This list runs parallel to the structure ID list, one entry per bed, so a family's ID
    /// repeats once for each bed it owns.
    /// </summary>
    public List<int> familyInnOwnedBedsFamilyIDs;
    public List<int> familyInnOwnedBedsStructureIDs;
    /// <summary>
    /// FormerlySerializedAs makes Unity load data stored under the former field name into this
    /// field.
    /// </summary>
    [FormerlySerializedAs("freeBedsLastNight")]
    public int freeInnBedsLastNight;
    public int peasantHoursToNextStandardSpawn;
    [FormerlySerializedAs("nobleHoursToNextStandardSpawn")]
    public int artisanHoursToNextStandardSpawn;
}

public class VisitorManager : MonoBehaviour, ISerializable
{
    public static VisitorManager instance;

    public VisitorData visitorData;

    List<Zone> innZones;
    public List<BarStorageStructureBehavior> availableInnBars;
    
    /// <summary>
    /// Maps an organization to the inn beds it owns. GetOwnedInnBeds returns the stored list
    /// itself, not a copy.
    /// </summary>
    Dictionary<ActiveOrganization, List<BedBehavior>> familyInnOwnedBeds;

    /// <summary>
    /// Free inn beds at the most recent 3 o'clock sample. A spawn needs both this and the current
    /// count to be at least 3.
    /// </summary>
    private int freeInnBedsLastNight;
    public int peasantHoursToNextStandardSpawn;
    [FormerlySerializedAs("nobleHoursToNextStandardSpawn")]
    public int artisanHoursToNextStandardSpawn;

    private void Awake()
    {
        instance = this;
        availableInnBars = new List<BarStorageStructureBehavior>();
        familyInnOwnedBeds = new Dictionary<ActiveOrganization, List<BedBehavior>>();
        innZones = new List<Zone>();
    }

    public ISerializableItem Serialize()
    {
        VisitorManagerSaveData visitorManagerSaveData = new VisitorManagerSaveData();

        visitorManagerSaveData.availableInnBarStructureIDs = new List<int>();

        foreach(BarStorageStructureBehavior barStorageStructureBehavior in availableInnBars)
        {
            visitorManagerSaveData.availableInnBarStructureIDs.Add(barStorageStructureBehavior.GetStructure().GetNumID());
        }

        visitorManagerSaveData.familyInnOwnedBedsFamilyIDs = new List<int>();
        visitorManagerSaveData.familyInnOwnedBedsStructureIDs = new List<int>();
        // Flattens the dictionary into the two parallel ID lists, pairing index i in each.
        foreach (KeyValuePair<ActiveOrganization, List<BedBehavior>> kvp in familyInnOwnedBeds)
        {
            foreach (BedBehavior bedBehavior in kvp.Value)
            {
                visitorManagerSaveData.familyInnOwnedBedsFamilyIDs.Add(kvp.Key.GetNumID());
                visitorManagerSaveData.familyInnOwnedBedsStructureIDs.Add(bedBehavior.GetStructure().GetNumID());
            }
        }

        visitorManagerSaveData.freeInnBedsLastNight = freeInnBedsLastNight;
        visitorManagerSaveData.peasantHoursToNextStandardSpawn = peasantHoursToNextStandardSpawn;
        visitorManagerSaveData.artisanHoursToNextStandardSpawn = artisanHoursToNextStandardSpawn;

        return visitorManagerSaveData;
    }

    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        // Save data of another type throws on this cast; null passes the cast and ends the load
        // early.
        VisitorManagerSaveData saveDataT = (VisitorManagerSaveData)saveData;

        if (saveDataT == null)
            yield break;

        // Only plain counters are copied here; object references are resolved in BindSaveData.
        freeInnBedsLastNight = saveDataT.freeInnBedsLastNight;
        peasantHoursToNextStandardSpawn = saveDataT.peasantHoursToNextStandardSpawn;
        artisanHoursToNextStandardSpawn = saveDataT.artisanHoursToNextStandardSpawn;

        yield break;
    }

    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        VisitorManagerSaveData saveDataT = (VisitorManagerSaveData)saveData;

        if (saveDataT == null)
            yield break;

        if(saveDataT.availableInnBarStructureIDs != null)
        {
            foreach (int i in saveDataT.availableInnBarStructureIDs)
            {
                availableInnBars.Add(BuildManager.instance.structureDB.GetItemByID(i).GetStructureBehavior() as BarStorageStructureBehavior);
            }
        }
        

        // Control returns to the caller between the bar pass and the bed pass.
        yield return 0;

        if (saveDataT.familyInnOwnedBedsFamilyIDs != null)
        {
            // Index i is read from both lists, so they must be the same length, as Serialize
            // writes them.
            for (int i = 0; i < saveDataT.familyInnOwnedBedsFamilyIDs.Count; i++)
            {
                ActiveOrganization familyActiveOrganization = NPCManager.instance.activeOrganizationDB.GetItemByID(saveDataT.familyInnOwnedBedsFamilyIDs[i]);
                Structure structure = BuildManager.instance.structureDB.GetItemByID(saveDataT.familyInnOwnedBedsStructureIDs[i]);
                if (!familyInnOwnedBeds.ContainsKey(familyActiveOrganization))
                {
                    familyInnOwnedBeds.Add(familyActiveOrganization, new List<BedBehavior>());
                }
                familyInnOwnedBeds[familyActiveOrganization].Add(structure.GetStructureBehavior() as BedBehavior);
            }
        }
        
        yield return 0;
    }

    public IEnumerator AfterLoadingFinished()
    {
        // OnHourTick and OnWorldNPCDeathWithFamily run only after these listeners are attached.
        GameManager.instance.onHourTick.AddListener(OnHourTick);
        NPCManager.instance.OnWorldNPCDeathWithFamily.AddListener(OnWorldNPCDeathWithFamily);
        yield return 0;
    }

    public void InitNewGameData()
    {
        // A new game rolls both countdowns; a loaded game restores them in LoadSaveData instead.
        GenerateNewPeasantSpawnTime();
        GenerateNewArtisanSpawnTime();
    }

    #region Inn

    public int GetInnAndTavernOpenHour()
    {
        return visitorData.barOpenHour;
    }

    public int GetInnAndTavernClosehour()
    {
        return visitorData.barCloseHour;
    }

    public void AddInnOwnedBar(BarStorageStructureBehavior barStorage)
    {
        availableInnBars.Add(barStorage);
    }

    public void RemoveInnOwnedBar(BarStorageStructureBehavior barStorage)
    {
        availableInnBars.Remove(barStorage);
    }

    public int GetMealsInBarStock()
    {
        return visitorData.mealsInBarStock;
    }

    public int GetAlcoholStackSize()
    {
        return visitorData.alcoholStackSize;
    }

    public int GetAlcoholinBarStock()
    {
        return visitorData.alcoholInBarStock;
    }

    public int GetAlcoholProfitPerGlass()
    {
        return visitorData.alcoholProfitPerGlass;
    }

    public int GetInnBedPrice()
    {
        return visitorData.innBedPrice;
    }

    public List<BedBehavior> GetOwnedInnBeds(ActiveOrganization ownerActiveOrganization)
    {
        if (familyInnOwnedBeds.TryGetValue(ownerActiveOrganization, out List<BedBehavior> beds))
        {
            return beds;
        }
        // With no entry, a fresh empty list is returned; adding to it does not register any bed.
        return new List<BedBehavior>();
    }

    public void AddInnOwnedBed (ActiveOrganization activeOrganization, BedBehavior bedBehavior)
    {
        if (!familyInnOwnedBeds.ContainsKey(activeOrganization))
        {
            familyInnOwnedBeds.Add(activeOrganization, new List<BedBehavior>());
        }
        familyInnOwnedBeds[activeOrganization].Add(bedBehavior);
    }

    public void RemoveInnOwnedBed(ActiveOrganization activeOrganization, BedBehavior bedBehavior)
    {
        // An unknown organization is ignored. A list emptied by removals stays in the dictionary
        // as an empty value.
        if (familyInnOwnedBeds.TryGetValue(activeOrganization, out List<BedBehavior> beds))
        {
            beds.Remove(bedBehavior);
        }
    }

    public bool FamilyHasFreeInnBed(ActiveOrganization activeOrganization)
    {
        List<BedBehavior> ownedInnBeds = GetOwnedInnBeds(activeOrganization);

        foreach(BedBehavior bedBehavior in ownedInnBeds)
        {
            if(bedBehavior.CanBePurchased())
            {
                return true;
            }
        }
        return false;
    }

    public int GetFreeAmountOfInnBeds(ActiveOrganization activeOrganization)
    {
        List<BedBehavior> ownedInnBeds = GetOwnedInnBeds(activeOrganization);
        int freeAmount = 0;
        foreach(BedBehavior bedBehavior in ownedInnBeds)
        {
            freeAmount += bedBehavior.GetFreeAmountOfBedSpots();
        }
        return freeAmount;
    }

    /// <summary>
    /// Counts beds by owner rather than by bar. Bars with no owning zone or no zone owner are
    /// skipped, and the HashSet makes an owner with several bars count once. For example, two bars
    /// owned by family A and one by B give A's free spots plus B's free spots.
    /// </summary>
    public int GetFreeAmountOfInnBeds()
    {
        HashSet<ActiveOrganization> activeOrganizations = new HashSet<ActiveOrganization>();

        foreach(BarStorageStructureBehavior barStorageStructureBehavior in availableInnBars)
        {
            ActiveOrganization activeOrganizationOwner = barStorageStructureBehavior.GetStructure().GetOwningZone()?.GetZoneOwner();
            if(activeOrganizationOwner != null)
                activeOrganizations.Add(activeOrganizationOwner);
        }

        int totalFreeAmount = 0;
        foreach(ActiveOrganization activeOrg in activeOrganizations)
        {
            totalFreeAmount += GetFreeAmountOfInnBeds(activeOrg);
        }
        return totalFreeAmount;
    }

    void OnHourTick (uint hour, uint hoursAdded)
    {
        // && binds tighter than ||, so this samples at exactly hour 3 or when a tick jumps past 3.
        // Hour 5 with 3 hours added gives 2, which is below 3, so it samples; hour 5 with 1 hour
        // added gives 4 and does not. If hoursAdded exceeds hour, the uint difference wraps, and
        // the int cast makes it negative, which also samples.
        if (hour == 3 || hour > 3 && (int)(hour - hoursAdded) < 3)
        {
            freeInnBedsLastNight = GetFreeAmountOfInnBeds();
        }

        if (!GameManager.instance.IsGameOver())
        {
            // All elapsed hours are subtracted at once, so the countdown can go below zero before
            // it is rerolled.
            peasantHoursToNextStandardSpawn -= (int)hoursAdded;

            if (peasantHoursToNextStandardSpawn <= 0)
            {
                if (GetFreeAmountOfInnBeds() >= 3 && instance.GetFreeAmountOfInnBedsLastNight() >= 3)
                {
                    // The UnsafeTourism debuff blocks spawns only outside the tutorial.
                    if (GameManager.instance.gameMode == GameMode.Tutorial || !PlayerManager.instance.settlementDebuffModule.HasDebuff(SettlementDebuffType.UnsafeTourism))
                    {
                        SpawnVisitingFamily(false);
                    }
                }

                // The countdown is rerolled even when the checks blocked the spawn, so a failed
                // attempt waits a whole new interval.
                GenerateNewPeasantSpawnTime();
            }

            artisanHoursToNextStandardSpawn -= (int)hoursAdded;

            if (artisanHoursToNextStandardSpawn <= 0)
            {
                if (GetFreeAmountOfInnBeds() >= 3 && instance.GetFreeAmountOfInnBedsLastNight() >= 3)
                {
                    if (GameManager.instance.gameMode == GameMode.Tutorial || !PlayerManager.instance.settlementDebuffModule.HasDebuff(SettlementDebuffType.UnsafeTourism))
                    {
                        SpawnVisitingFamily(true);
                    }
                }

                GenerateNewArtisanSpawnTime();
            }
        }
    }

    void GenerateNewPeasantSpawnTime ()
    {
        float settlementSizeMultiplier = PlayerManager.instance.GetSettlementSizeRatingMultiplier();
        NPCData npcData = NPCManager.instance.npcData;

        // The integer Random.Range excludes its upper bound. With base 24, delay 48 and multiplier
        // 0.5, it picks from Range(24, 48), giving 24 to 47. The result is then scaled by the
        // VisitorRate difficulty multiplier: 30 with 1.5 becomes 45.
        peasantHoursToNextStandardSpawn = Random.Range(npcData.peasantRandomSpawnBaseHours, Mathf.RoundToInt(npcData.peasantRandomSpawnBaseHours + npcData.peasantRandomSpawnDelayBySizeHours * settlementSizeMultiplier));
        peasantHoursToNextStandardSpawn = Mathf.RoundToInt(peasantHoursToNextStandardSpawn * GameManager.instance.GetDifficultyOptionMultiplier(DifficultyOption.VisitorRate));
    }

    void GenerateNewArtisanSpawnTime ()
    {
        float settlementSizeMultiplier = PlayerManager.instance.GetSettlementSizeRatingMultiplier();
        NPCData npcData = NPCManager.instance.npcData;

        artisanHoursToNextStandardSpawn = Random.Range(npcData.artisanRandomSpawnBaseHours, Mathf.RoundToInt(npcData.artisanRandomSpawnBaseHours + npcData.artisanRandomSpawnDelayBySizeHours * settlementSizeMultiplier));
        // The artisan countdown follows the same two steps as the peasant one, using the artisan
        // fields.
        artisanHoursToNextStandardSpawn = Mathf.RoundToInt(artisanHoursToNextStandardSpawn * GameManager.instance.GetDifficultyOptionMultiplier(DifficultyOption.VisitorRate));
    }

    public void AddInn(ZoneBehaviors.InnBehavior innBehavior)
    {
        // The inn's parent zone is stored, and RemoveInn takes out one matching occurrence.
        innZones.Add(innBehavior.GetParentZone());
    }

    public void RemoveInn(ZoneBehaviors.InnBehavior innBehavior)
    {
        innZones.Remove(innBehavior.GetParentZone());
    }

    public List<Zone> GetInnZones()
    {
        return innZones;
    }

    int GetFreeAmountOfInnBedsLastNight()
    {
        return freeInnBedsLastNight;
    }

    #endregion

    public void SpawnVisitingFamily(bool isArtisan)
    {
        // If no map entry point is found, nothing spawns; OnHourTick has already rerolled the
        // countdown by then.
        if(WorldManager.instance.GetMapEntryPoint(out Vector3Int entryPoint))
        {
            NPCProfessionName randomProfession;

            if (isArtisan)
            {
                randomProfession = NPCManager.instance.GetRandomArtisanProfession();
            }
            else
            {
                randomProfession = NPCManager.instance.GetRandomPeasantProfession();
            }

            int randomizedFamilySize = NPCManager.instance.npcFactory.GetRandomizedFamilySize();

            // Random.Range(1, 4) with integers yields 1, 2 or 3.
            WorldOrganization visitingWorldOrganization = NPCManager.instance.GenerateFamilyBusiness(randomizedFamilySize, randomProfession, true, Random.Range(1, 4), true);

            NPCManager.instance.CreateFirstTimeSpawnResourcesForOrganization(visitingWorldOrganization);
            var npc = NPCManager.instance.SpawnFamilyAtBorderWithDelay(visitingWorldOrganization, entryPoint, true, 0);
            // The leave timer is rolled on the NPC that the spawn call returns.
            npc.RollLeaveTimer();
        }
    }

    void OnWorldNPCDeathWithFamily(WorldNPC npc, AIAgentDamageType aiAgentDamageType)
    {
        // Only these four damage types count; every other type falls to default and is ignored.
        switch (aiAgentDamageType)
        {
            case AIAgentDamageType.Hunger:
            case AIAgentDamageType.Hyperthermia:
            case AIAgentDamageType.Hypothermia:
            case AIAgentDamageType.Fight:
                if (npc.GetWorldOrganization().GetOrganizationOwner() == OrganizationOwner.Self && npc.GetBaseOrganization().GetOrganizationType() != OrganizationType.Caravan)
                {
                    //You need to signal that a tourist died on our settlement, were you at fault?
                    if (!PlayerManager.instance.settlementDebuffModule.HasDebuff(SettlementDebuffType.UnsafeTourism))
                    {
                        // The notification fires only while the debuff is absent, so later deaths
                        // still call AddDebuff but raise no second notification.
                        NotificationManager.instance.TriggerNotification(NotificationName.UnsafeTourism, NotificationContextTypeName.Default, null, new List<INotificationTarget>() { npc });
                    }

                    PlayerManager.instance.settlementDebuffModule.AddDebuff(DebuffManager.instance.CreateDebuff<SettlementDebuffType>(SettlementDebuffType.UnsafeTourism));
                }
                break;
            default:
                break;
        }
    }
}
