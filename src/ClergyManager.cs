/*
 * Runs the settlement's clergy as a single Unity component. Other code registers the buildings the
 * clergy uses: church, chapel and quarters zones, service chairs and speaker tables, graves,
 * hospital beds, tending stations, writing tables and altars. After AfterLoadingFinished
 * subscribes to the game's hourly and early-morning ticks, the hourly handler rings the service
 * bell, scores Sunday service attendance into relationship changes and resolves propaganda orders.
 * The morning handler decays donations and rewards or penalizes the ruler by donation rating.
 * Saving writes scalars and structure IDs; LoadSaveData restores the scalars, then BindSaveData
 * turns IDs back into objects through the zone, structure and organization databases.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Achievements;
using UnityEngine;
using UnityEngine.Events;

public class ClergyManager : MonoBehaviour, ISerializable
{
    /// <summary>
    /// Set in Awake, so other components can reach the manager through this field only after this
    /// object has woken.
    /// </summary>
    public static ClergyManager instance;
    public ClergyData clergyData;
    public Sprite clergyIcon;

    private ActiveOrganization clergyActiveOrganization;
    private WorldOrganization clergyWorldOrganization;
    private BaseOrganization clergyBaseOrganization;

    private List<Zone> churchZones;
    private List<Zone> chapelZones;
    private List<Zone> quartersZones;
    /// <summary>
    /// Keyed by service zone; a zone's entry is created on its first chair and dropped when its
    /// last chair is removed, so every key has at least one chair.
    /// </summary>
    private Dictionary<Zone, List<Structure>> serviceAreaChairs;
    private Dictionary<Zone, List<Structure>> serviceAreaSpeakerTables;

    /// <summary>
    /// Holds one list of empty graves per grave type, and only for the types in gravePriorityOrder;
    /// a grave of any other type is rejected when it is added.
    /// </summary>
    private Dictionary<StructureName, List<Structure>> freeGravesDict;
    /// <summary>
    /// Maps each buried NPC to their grave; Dictionary.Add throws if the same NPC is added twice.
    /// </summary>
    private Dictionary<BaseNPC, Structure> filledGraves;
    private List<StructureName> gravePriorityOrder;

    private List<Structure> libraryWritingTable;
    //medicine
    private List<Structure> hospitalBeds;
    private List<Structure> tendingStations;
    //alchemy
    private List<Structure> altars;
    

    //propaganda
    private float rulerClergyRelationshipValueOnPropagandaStart;
    /// <summary>
    /// While true, CanTriggerPropaganda refuses a new order and the hourly tick checks whether the
    /// running one has reached its end.
    /// </summary>
    private bool propagandaIsActive;
    /// <summary>
    /// World time in seconds when the current propaganda order started; its duration is counted
    /// from here.
    /// </summary>
    private uint propagandaTriggerTimestamp;
    //propaganda last result record
    private bool lastPropagandaWasSuccess;
    private float lastPropagandaRelationshipChange;

    //donations
    private float totalDonations;


    /// <summary>
    /// Builds every collection before any registration call can arrive, so the Add and Register
    /// methods never see a null list.
    /// </summary>
    private void Awake()
    {
        instance = this;

        churchZones = new List<Zone>();
        chapelZones = new List<Zone>();
        quartersZones = new List<Zone>();
        serviceAreaChairs = new Dictionary<Zone, List<Structure>>();
        serviceAreaSpeakerTables = new Dictionary<Zone, List<Structure>>();

        filledGraves = new Dictionary<BaseNPC, Structure>();
        libraryWritingTable = new List<Structure>();
        freeGravesDict = new Dictionary<StructureName, List<Structure>>();
        // Keep these keys in sync with the grave structures in the game, since OnGraveAdded and
        // OnCorpseBuried look up freeGravesDict by the grave's structure name.
        gravePriorityOrder = new List<StructureName>()
                             {
                                 StructureName.MemorialGrave,
                                 StructureName.StoneGrave,
                                 StructureName.WoodenGrave,
                             };
        //populate dictionary with init empty lists
        foreach (StructureName structureName in gravePriorityOrder) {
          freeGravesDict.Add(structureName, new List<Structure>());
        }

        hospitalBeds = new List<Structure>();
        tendingStations = new List<Structure>();
        altars = new List<Structure>();
    }


    /// <summary>
    /// Needs SetClergyOrganization to have run first, because the clergy family ID is read from
    /// clergyActiveOrganization without a null check.
    /// </summary>
    public ISerializableItem Serialize()
    {
        ClergyManagerSaveData saveData = new ClergyManagerSaveData();

        saveData.clergyFamilyID = clergyActiveOrganization.GetNumID();

        saveData.rulerClergyRelationshipValueOnPropagandaStart = rulerClergyRelationshipValueOnPropagandaStart;
        saveData.propagandaIsActive = propagandaIsActive;
        saveData.propagandaTriggerTimestamp = propagandaTriggerTimestamp;

        // Chairs and speaker tables are stored as two parallel lists each, with a structure ID and
        // its zone ID at the same index; BindSaveData depends on that pairing to rebuild the
        // per-zone lists.
        saveData.serviceAreaChairsIDs = new List<int>();
        saveData.serviceAreaChairsZoneIDs = new List<int>();
        saveData.serviceAreaSpeakerTablesIDs = new List<int>();
        saveData.serviceAreaSpeakerTablesZoneIDs = new List<int>();

        saveData.lastPropagandaWasSuccess = lastPropagandaWasSuccess;
        saveData.lastPropagandaRelationshipChange = lastPropagandaRelationshipChange;

        // A zone holding three chairs adds three chair IDs and three copies of that zone's ID.
        foreach (var kvp in serviceAreaChairs)
        {
            foreach (var chair in kvp.Value)
            {
                saveData.serviceAreaChairsIDs.Add(chair.GetNumID());
                saveData.serviceAreaChairsZoneIDs.Add(kvp.Key.GetNumID());
            }
        }

        foreach (var kvp in serviceAreaSpeakerTables)
        {
            foreach (var speakerTable in kvp.Value)
            {
                saveData.serviceAreaSpeakerTablesIDs.Add(speakerTable.GetNumID());
                saveData.serviceAreaSpeakerTablesZoneIDs.Add(kvp.Key.GetNumID());
            }
        }

        //donations
        saveData.familyDonationsIDs = new List<int>();
        saveData.familyDonationValues = new List<float>();
        saveData.totalDonations = totalDonations;

        saveData.hospitalBeds = new List<int>();
        foreach (var structure in hospitalBeds)
        {
            saveData.hospitalBeds.Add(structure.GetNumID());
        }

        saveData.tendingStations = new List<int>();
        foreach (var structure in tendingStations)
        {
            saveData.tendingStations.Add(structure.GetNumID());
        }

        saveData.libraryWritingTableIDs = new List<int>();
        foreach (var structure in libraryWritingTable)
        {
            saveData.libraryWritingTableIDs.Add(structure.GetNumID());
        }

        saveData.altarIDs = new List<int>();
        foreach (var structure in altars)
        {
            saveData.altarIDs.Add(structure.GetNumID());
        }

        return saveData;
    }

    /// <summary>
    /// Restores only plain values; anything that refers to other game objects waits for
    /// BindSaveData, when the databases can resolve IDs.
    /// </summary>
    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        if (saveData == null)
        {
            yield break;
        }

        ClergyManagerSaveData saveDataT = (ClergyManagerSaveData) saveData;

        totalDonations = saveDataT.totalDonations;
        rulerClergyRelationshipValueOnPropagandaStart = saveDataT.rulerClergyRelationshipValueOnPropagandaStart;
        propagandaIsActive = saveDataT.propagandaIsActive;
        propagandaTriggerTimestamp = saveDataT.propagandaTriggerTimestamp;
        lastPropagandaRelationshipChange = saveDataT.lastPropagandaRelationshipChange;
        lastPropagandaWasSuccess = saveDataT.lastPropagandaWasSuccess;

        yield break;
    }

    /// <summary>
    /// Turns saved IDs back into objects through NPCManager's organization database and
    /// BuildManager's zone and structure databases, so those have to be loaded already. An ID that
    /// no longer resolves is skipped. Each yield spreads the work over several frames.
    /// </summary>
    public IEnumerator BindSaveData(ISerializableItem saveData) {
        if (saveData == null)
        {
            yield break;
        }

        ClergyManagerSaveData saveDataT = (ClergyManagerSaveData) saveData;

        SetClergyOrganization(NPCManager.instance.activeOrganizationDB.GetItemByID(saveDataT.clergyFamilyID));
        

        // Walks both parallel lists by one index, so the zone and the chair at position i belong
        // together, as Serialize wrote them.
        for (int i = 0; i < saveDataT.serviceAreaChairsIDs.Count; i++)
        {
            Zone zone = BuildManager.instance.zoneDB.GetItemByID(saveDataT.serviceAreaChairsZoneIDs[i]);
            Structure chair = BuildManager.instance.structureDB.GetItemByID(saveDataT.serviceAreaChairsIDs[i]);
            if (zone != null && chair != null)
            {
                if (!serviceAreaChairs.ContainsKey(zone))
                {
                    serviceAreaChairs.Add(zone, new List<Structure>());
                }
                serviceAreaChairs[zone].Add(chair);
            }
        }
        yield return 0;

        for (int i = 0; i < saveDataT.serviceAreaSpeakerTablesIDs.Count; i++)
        {
            Zone zone = BuildManager.instance.zoneDB.GetItemByID(saveDataT.serviceAreaSpeakerTablesZoneIDs[i]);
            Structure speakerTable = BuildManager.instance.structureDB.GetItemByID(saveDataT.serviceAreaSpeakerTablesIDs[i]);
            if (zone != null && speakerTable != null)
            {
                if (!serviceAreaSpeakerTables.ContainsKey(zone))
                {
                    serviceAreaSpeakerTables.Add(zone, new List<Structure>());
                }
                serviceAreaSpeakerTables[zone].Add(speakerTable);
            }
        }
        yield return 0;

        // The structure ID lists are checked for null because a save can lack them; the matching
        // collection then stays empty.
        if (saveDataT.hospitalBeds != null)
        {
            foreach (var bedID in saveDataT.hospitalBeds)
            {
                Structure bed = BuildManager.instance.structureDB.GetItemByID(bedID);
                if (bed != null)
                {
                    hospitalBeds.Add(bed);
                }
            }
        }
        yield return 0;

        if (saveDataT.tendingStations != null)
        {
            foreach (var structureID in saveDataT.tendingStations)
            {
                Structure structure = BuildManager.instance.structureDB.GetItemByID(structureID);
                if (structure != null)
                {
                    tendingStations.Add(structure);
                }
            }
        }
        yield return 0;

        if (saveDataT.libraryWritingTableIDs != null)
        {
            foreach (var structureID in saveDataT.libraryWritingTableIDs)
            {
                Structure structure = BuildManager.instance.structureDB.GetItemByID(structureID);
                if (structure != null)
                {
                    libraryWritingTable.Add(structure);
                }
            }
        }
        yield return 0;

        if (saveDataT.altarIDs != null)
        {
            foreach (var structureID in saveDataT.altarIDs)
            {
                Structure structure = BuildManager.instance.structureDB.GetItemByID(structureID);
                if (structure != null)
                {
                    altars.Add(structure);
                }
            }
        }

        yield return 0;
    }

    /// <summary>
    /// The tick handlers start running only from here, so service, donation and propaganda logic
    /// waits until loading is done.
    /// </summary>
    public IEnumerator AfterLoadingFinished()
    {
        GameManager.instance.onHourTick.AddListener(OnHourTick);
        GameManager.instance.onEarlyMorningStartTick.AddListener(OnEarlyMorningStartTick);

        yield return 0;
    }

    public void InitNewGameData()
    {
        
    }

    /// <summary>
    /// Caches the world and base organizations next to the active one; the service evaluation and
    /// the propaganda checks read clergyWorldOrganization directly.
    /// </summary>
    public void SetClergyOrganization(ActiveOrganization activeOrganization)
    {
        clergyActiveOrganization = activeOrganization;
        clergyWorldOrganization = activeOrganization.worldOrganization;
        clergyBaseOrganization = activeOrganization.baseOrganization;
    }

    public ActiveOrganization GetActiveClergyFamily() {
        return clergyActiveOrganization;
    }

    public WorldOrganization GetWorldClergyFamily() {
        // The null-conditional returns null until SetClergyOrganization has been called.
        return clergyActiveOrganization?.worldOrganization;
    }

    public BaseOrganization GetBaseClergyFamily() {
        return clergyActiveOrganization?.baseOrganization;
    }

    public bool CanPayClergyTax() {
        // Both are needed: at least one quarters zone and a living bishop in the clergy family.
        return quartersZones.Count > 0 && clergyActiveOrganization.worldOrganization.GetBishop() != null;
    }

    /// <summary>
    /// Expects serviceDayOneIndex to be before serviceDayTwoIndex in the season. With days 6 and
    /// 13, today 9 gives 13 - 9 = 4. Today 15 wraps into the next season: with 28 days that gives 6
    /// + 28 - 15 = 19. A service day itself gives 0.
    /// </summary>
    public int GetDaysUntilSundayService() {
        int todayDayIndex = (int) WorldTime.GetDayOfSeasonIndex(GameManager.instance.GetWorldTime());

        if (todayDayIndex <= clergyData.serviceDayOneIndex)
        {
            return clergyData.serviceDayOneIndex - todayDayIndex;
        }
        else if (todayDayIndex <= clergyData.serviceDayTwoIndex)
        {
            return clergyData.serviceDayTwoIndex - todayDayIndex;
        }
        else
        {
            return clergyData.serviceDayOneIndex + (int) WorldTime.daysInSeason - todayDayIndex;
        }
    }

    public bool IsSundayServiceDay() {
        uint dayOfSeasonIndex = WorldTime.GetDayOfSeasonIndex(GameManager.instance.GetWorldTime());
        return IsSundayServiceDay(dayOfSeasonIndex);
    }
    public bool IsSundayServiceDayYesterday() {
        // World time counts in seconds, so subtracting 24 * 60 * 60 steps back exactly one day.
        uint dayOfSeasonIndex = WorldTime.GetDayOfSeasonIndex(GameManager.instance.GetWorldTime() - 24 * 60 * 60);
        return IsSundayServiceDay(dayOfSeasonIndex);
    }

    public bool IsSundayServiceDay(uint dayOfSeasonINdex) {
        return dayOfSeasonINdex == clergyData.serviceDayOneIndex || dayOfSeasonINdex == clergyData.serviceDayTwoIndex;
    }

    private void OnHourTick(uint hour, uint deltaHours)
    {
        // The service is scored one hour after the configured stop hour.
        int serviceBellHour = clergyData.sundayServiceStopHour + 1;
        int serviceStartHour = clergyData.sundayServiceStartHour;

        // Fires only on the tick that crosses the start hour, even when one tick covers several
        // hours. With a start of 9, a tick reporting hour 10 with deltaHours 2 covers hours 8 to
        // 10 and fires; the next tick at 11 does not. The subtraction is signed, so hour 0 minus 1
        // gives -1 rather than wrapping.
        if (IsSundayServiceDay() && hour >= serviceStartHour && ((int) hour - deltaHours) < serviceStartHour)
        {
            bool hasMinisterNow = ImportantPersonManager.instance.GetImportantPerson(ImportantPersonType.Minister) != null;
            bool hasBishopNow = clergyActiveOrganization.worldOrganization.GetBishop() != null;
            bool playedChurchBell = false;

            // A church with a minister takes precedence; the chapel, which needs a bishop, is used
            // only when that fails. The bell rings only if one of the two services could be held.
            if (hasMinisterNow && churchZones.Count > 0)
            {
                NotificationManager.instance.TriggerNotification(NotificationName.SundayService, NotificationContextTypeName.Default, null, new List<INotificationTarget>() { clergyActiveOrganization.GetActiveBishop(), ImportantPersonManager.instance.GetActiveImportantPerson(ImportantPersonType.Minister) });
                playedChurchBell = true;

            }
            else if (hasBishopNow && chapelZones.Count > 0)
            {
                NotificationManager.instance.TriggerNotification(NotificationName.SundayService, NotificationContextTypeName.Default, null, new List<INotificationTarget>() { clergyActiveOrganization.GetActiveBishop() });
                playedChurchBell = true;

            }
            
            if (playedChurchBell) {
                SoundManager.instance.sfxSoundGroup.PlayClip(SFXName.ChurchBell);
            }
        }
        // Uses the same crossing test as the bell, so the evaluation runs once per service day.
        if (IsSundayServiceDay() && hour >= serviceBellHour && ((int) hour - deltaHours) < serviceBellHour)
        {
            EvaluateSundayService();
        }

        OnHourTickPropaganda(hour, deltaHours);
    }


    /// <summary>
    /// First has every organization refresh its attendance count, then turns those counts into
    /// relationship changes and achievement stats. It returns early when there is no ruling
    /// organization, so clergy penalties and stats are skipped in that case.
    /// </summary>
    private void EvaluateSundayService() {
        List<ActiveOrganization> organizations = NPCManager.instance.activeOrganizationDB.GetAllItems();

        //update all organizations
        foreach (var organization in organizations) {
            organization.UpdateSundayServiceAttendance();
        }

        //change relationships
        ActiveOrganization rulingActiveOrganization = PlayerManager.instance.GetActiveRulingOrganization();
        WorldOrganization rulingWorldOrganization = PlayerManager.instance.GetWorldRulingOrganization();
        if (rulingActiveOrganization == null) {
            return;
        }
        bool hasMinisterAtService = ImportantPersonManager.instance.GetImportantPerson(ImportantPersonType.Minister) != null;
        bool hasBishopAtService = clergyWorldOrganization.GetBishop() != null;

        float peasantRChange = clergyData.peasantSundayServiceRChange;
        // The ruler's current standing with the clergy also weighs into how service attendance
        // shifts each family business's opinion of the ruler.
        float rulingRelationshipStanding = rulingActiveOrganization.worldOrganization.GetFamilyRelationshipStandard(clergyWorldOrganization);

        int totalAttendanceToChurch = 0;
        int totalMembersOfChurch = 0;

        foreach (var organization in organizations)
        {
            int totalMembers = organization.worldOrganization.GetMembers().Count;
            int totalAttendees = organization.GetTempLastSundayServiceAttendance();
            float attendancePercent = Mathf.Clamp01(totalAttendees / (float) totalMembers);

            if (organization.worldOrganization.IsFamilyBusiness() && hasMinisterAtService)
            {
                // The change is p * (attendance + standing - 1). For p = 2, half attendance and a
                // standing of 0.25, that is -2 + 1 + 0.5 = -0.5. Full attendance at zero standing
                // gives 0.
                organization.worldOrganization.ChangeRelationship(rulingActiveOrganization.worldOrganization, -peasantRChange + (peasantRChange * attendancePercent) + (peasantRChange * rulingRelationshipStanding));

                //church attendance for achievement
                totalMembersOfChurch += totalMembers;
                totalAttendanceToChurch += totalAttendees;
            }
            else if (organization.worldOrganization.IsNobleFamily() && (!hasBishopAtService || totalAttendees < totalMembers))
            {
                organization.worldOrganization.hostingImpact.noBishopOrChapel = true;
            }

        }

        // The chapel penalty is measured on the ruling family's own members and attendance only.
        int totalNobleMembersAtRulingFamily = rulingActiveOrganization.worldOrganization.GetMembers().Count;
        int totalNobleAttendanceToRulingFamily = rulingActiveOrganization.GetTempLastSundayServiceAttendance();

        //evaluate clergy penalties for not going to services
        if (hasMinisterAtService) {
            ApplyClergyRelationshipChangeForAttendance(totalMembersOfChurch, totalAttendanceToChurch, clergyData.attendanceThresholdForNoPenaltyChurch, clergyData.noServiceChurchRPenaltyChurch, rulingWorldOrganization);
        }
        if (hasBishopAtService) {
            ApplyClergyRelationshipChangeForAttendance(totalNobleMembersAtRulingFamily, totalNobleAttendanceToRulingFamily, clergyData.attendanceThresholdForNoPenaltyChapel, clergyData.noServiceChurchRPenaltyChapel, rulingWorldOrganization);
        }
        
        // Church attendance here counts only family businesses served by a minister; the ruling
        // family's attendance is added on top.
        int totalServiceAttendance = (totalAttendanceToChurch + totalNobleAttendanceToRulingFamily);
        if (totalAttendanceToChurch + totalNobleAttendanceToRulingFamily >= 1) {
            AchievementConnectionManager.instance.ChangeIntStat(StatAPIName.SundayServiceHosted);
        }
        // The big-service achievement stat is set at 100 or more attendees.
        if (totalServiceAttendance >= 100) {
            AchievementConnectionManager.instance.SetIntStat(StatAPIName.HostBigSundayService, 1);
        }

    }

    /// <summary>
    /// Any attendance at or above the threshold costs nothing; below it, the penalty scales with
    /// the share that stayed away. With a threshold of 0.6 and 40% attendance the factor is 0.6, so
    /// the change is -penalty * 0.6. With zero members, attendance counts as full and no penalty
    /// applies.
    /// </summary>
    private void ApplyClergyRelationshipChangeForAttendance(int totalMembers, int totalAttendees, float threshold, float penalty, WorldOrganization rulingWorldOrganization) {
        float attendancePercent = 1f;
        if (totalMembers > 0) {
            attendancePercent = Mathf.Clamp01(totalAttendees / (float) totalMembers);
        }
        //change relationship of clergy, penalty occurs only below attendance target
        float rChangeFactor = 1f - Mathf.Clamp01(attendancePercent >= threshold ? 1f : attendancePercent);
        clergyWorldOrganization.ChangeRelationship(rulingWorldOrganization, -penalty * rChangeFactor);
    }

    /// <summary>
    /// Does nothing unless the ClergyDonations game module is on. On service days the running
    /// donation total is scaled by the decrease factor; then the donation rating gives a flat bonus
    /// at 1 and a penalty for any shortfall.
    /// </summary>
    private void OnEarlyMorningStartTick(uint day, uint deltaDays)
    {
        if (!GameManager.instance.IsGameModuleActive(GameModuleName.ClergyDonations)) {
            return;
        }
        //degrade value by factor
        if (IsSundayServiceDay()) {
            totalDonations *= clergyData.donationClergyDailyDecreaseFactor;
        }

        //evaluate relationship change
        float playerDonationRating = GetPlayerDonationRating();
        // The rating is capped at 1, so donations at or above the bar earn the bonus.
        if (playerDonationRating == 1f) {
            clergyWorldOrganization.ChangeRelationship(PlayerManager.instance.rulingActiveOrganization.worldOrganization, clergyData.donationClergyDailyBonus);
        }
        else {
            // The penalty scales with the shortfall: a rating of 0.75 with a daily penalty of 4
            // changes the relationship by -1. After seizures the rating can drop below zero, and
            // the penalty then exceeds the configured amount.
            clergyWorldOrganization.ChangeRelationship(PlayerManager.instance.rulingActiveOrganization.worldOrganization, -clergyData.donationClergyDailyPenalty * (1-playerDonationRating));
        }

    }

    public string GetDefaultOrderLocale() {
        return LocalizationManager.GetUIText("UI_clergyDefaultOrder");
    }

    public Sprite GetClergyIcon() {
        return clergyIcon;
    }

    /// <summary>
    /// Moves the grave from the free list of its type to filledGraves. An unknown grave type throws
    /// KeyNotFoundException from the indexer, and an NPC already present throws from Add.
    /// </summary>
    public void OnCorpseBuried(StructureBehavior.GraveBehavior graveBehavior)
    {
        Structure structure = graveBehavior.GetStructure();
        StructureName structureName = structure.GetStructureAsset().structureName;
        freeGravesDict[structureName].Remove(structure);

        //update dict of filled graves
        filledGraves.Add(graveBehavior.buriedNPC, structure);
    }

    /// <summary>
    /// Only money from the ruling organization counts toward the donation total used by the daily
    /// rating.
    /// </summary>
    public void OnDonatedToClergy(int value, ActiveOrganization fromActiveOrganization) {
        if (fromActiveOrganization.IsRulingOrganization()) {
            totalDonations += value;
        }
    }

    /// <summary>
    /// Subtracts the seized amount from the ruler's donation total, with no lower bound, so the
    /// total can go negative.
    /// </summary>
    public void OnSeizedFromClergy(int value, ActiveOrganization fromActiveOrganization) {
        if (fromActiveOrganization.IsRulingOrganization()) {
            totalDonations -= value;
        }
    }

    public float GetRulerDonatedAmount() {
        return totalDonations;
    }

    /// <summary>
    /// Returns close minus open hour: 8 to 20 gives 12. A close hour before the open hour gives a
    /// negative count.
    /// </summary>
    public int GetLibraryOpenedHours() {
        return clergyData.libraryCloseHour - clergyData.libraryOpenHour;
    }

    public void JoinClergy(ActiveNPC npc) {
        // The NPC joins the clergy family as a novice in the clergy work group, and the enlistment
        // stat goes up by one.
        NPCManager.instance.JoinOrganizationAndLeaveBelongings(npc, ClergyManager.instance.GetActiveClergyFamily(), WorkGroupCategory.Clergy, WorkGroupHierarchyType.Novice, true);
        AchievementConnectionManager.instance.ChangeIntStat(StatAPIName.NovicesEnlisted);
    }

    public bool LastPropagandaWasSuccess() {
        return lastPropagandaWasSuccess;
    }

    public float LastPropagandaRelationshipChange() {
        return lastPropagandaRelationshipChange;
    }

    #region Propaganda

    /// <summary>
    /// Needs a positive relationship between the ruler and the clergy, a bishop, a minister, at
    /// least one church zone and no order already running.
    /// </summary>
    public bool CanTriggerPropaganda() {
        if (clergyWorldOrganization == null || PlayerManager.instance == null) {
            return false;
        }
        float relationshipValue = PlayerManager.instance.GetWorldRulingOrganization().organizationRelationships[clergyWorldOrganization].GetRelationshipValue();
        return !PropagandaIsActive() && relationshipValue > 0 && clergyWorldOrganization.GetBishop() != null && ImportantPersonManager.instance.GetImportantPerson(ImportantPersonType.Minister) != null && churchZones.Count > 0;
    }

    public bool PropagandaIsActive() {
        return propagandaIsActive;
    }

    public float GetRulerClergyRelationshipValueOnPropagandaStart() {
        return rulerClergyRelationshipValueOnPropagandaStart;
    }

    /// <summary>
    /// The relationship is captured before the cost is subtracted. That captured value becomes the
    /// success chance when the order ends, so paying the cost does not lower the odds.
    /// </summary>
    public void TriggerPropaganda() {
        if (!CanTriggerPropaganda()) {
            return;
        }

        var relationshipWithClergy = PlayerManager.instance.GetWorldRulingOrganization().organizationRelationships[clergyWorldOrganization];

        rulerClergyRelationshipValueOnPropagandaStart = relationshipWithClergy.GetRelationshipValue();
        relationshipWithClergy.ChangeValue(-clergyData.propagandaRelationshipCost);
        propagandaIsActive = true;
        propagandaTriggerTimestamp = GameManager.instance.GetWorldTime();
    }

    public uint GetSecondsLeftToConcludePropaganda() {
        if (!propagandaIsActive)
        {
            return 0;
        }

        uint timeSinceTrigger = GameManager.instance.GetWorldTime() - propagandaTriggerTimestamp;

        //0 if negative
        return (uint) Math.Max(0, (int) clergyData.propagandaOrderDays * 24 * 60 * 60 - (int) timeSinceTrigger);
        
    }

    //percentage of rulers donated amount in relation to max amount needed for 0 penalty
    public float GetPlayerDonationRating() {
        int settlementPopulation = NPCManager.instance.GetTotalSettlementPopulation();
        float minDonationBarForNoPenalty = clergyData.clergyBaseDonation + settlementPopulation * clergyData.clergyDonationPerPerson;
        return Mathf.Min(new float[] { 1f, totalDonations / minDonationBarForNoPenalty });

    }

    private void OnHourTickPropaganda(uint hour, uint deltaHours)
    {
        // The flag is cleared before the outcome is rolled, so each order resolves on one tick
        // only.
        if (propagandaIsActive && WorldTime.TimestampIsDeltaTimeAgo(GameManager.instance.GetWorldTime(), propagandaTriggerTimestamp, clergyData.propagandaOrderDays * 24u * 60u * 60u))
        {
            propagandaIsActive = false;

            float propagandaChange = 0f;

            // Uses the ruler–clergy relationship value recorded in TriggerPropaganda as the
            // success chance passed to MathUtils.RollChance.
            float successChance = rulerClergyRelationshipValueOnPropagandaStart;
            
            if (MathUtils.RollChance(successChance))
            {
                //success
                lastPropagandaWasSuccess = true;
                propagandaChange = clergyData.propagandaBonus;
                NotificationManager.instance.TriggerNotification(NotificationName.PropagandaSuccess);
                AchievementConnectionManager.instance.ChangeIntStat(StatAPIName.SuccessfulPropaganda);
            }
            else
            {
                //fail
                lastPropagandaWasSuccess = false;
                propagandaChange = clergyData.propagandaPenalty;
                NotificationManager.instance.TriggerNotification(NotificationName.PropagandaFailure);
                AchievementConnectionManager.instance.ChangeIntStat(StatAPIName.FailedPropaganda);
            }

            var propagandaForRulerRelationships = PlayerManager.instance.GetWorldRulingOrganization();
            
            // Changes the ruler's relationship with every settlement-owned family business by the
            // same amount. lastPropagandaRelationshipChange is updated only if at least one such
            // business exists.
            foreach (var familyWorldObj in NPCManager.instance.activeOrganizationDB.GetAllItems()) {
                //Propaganda for all family businesses owned by the settlement
                if (familyWorldObj.GetOrganizationOwner() == OrganizationOwner.Settlement && familyWorldObj.GetOrganizationType() == OrganizationType.FamilyBusiness) {
                    lastPropagandaRelationshipChange = propagandaChange;
                    propagandaForRulerRelationships.ChangeRelationship(familyWorldObj.worldOrganization, propagandaChange);
                }
            }

        }
    }

    #endregion

    #region Gravekeeping

    /// <summary>
    /// Returns the live dictionary, so any change the caller makes alters the manager's own
    /// free-grave record.
    /// </summary>
    public Dictionary<StructureName, List<Structure>> GetFreeGraveDict() {
        return freeGravesDict;
    }

    public List<StructureName> GetGravePriorityOrder() {
        return gravePriorityOrder;
    }

    public Dictionary<BaseNPC, Structure> GetFilledGravesDict() {
        return filledGraves;
    }

    /// <summary>
    /// An empty grave joins the free list of its type, and a grave that already holds someone is
    /// filed under that NPC. Types missing from gravePriorityOrder are logged and ignored.
    /// </summary>
    public void OnGraveAdded(StructureBehavior.GraveBehavior graveBehavior)
    {
        Structure structure = graveBehavior.GetStructure();

        //check if already filled
        if (graveBehavior.IsGraveEmpty())
        {
            StructureName structureName = structure.GetStructureAsset().structureName;

            if (!freeGravesDict.ContainsKey(structureName))
            {
                Logger.LogAllError("Grave structure name was not added to grave priority list");
                return;
            }

            freeGravesDict[structureName].Add(structure);
        }
        else {
            filledGraves.Add(graveBehavior.buriedNPC, structure);
        }
    }

    /// <summary>
    /// Mirrors OnGraveAdded: an empty grave leaves its free list, and an occupied one drops its
    /// NPC's entry from filledGraves.
    /// </summary>
    public void OnGraveRemoved(StructureBehavior.GraveBehavior graveBehavior)
    {
        Structure structure = graveBehavior.GetStructure();
        //check if still holding burried (by coffin)
        if (graveBehavior.IsGraveEmpty())
        {
            StructureName structureName = structure.GetStructureAsset().structureName;

            if (!freeGravesDict.ContainsKey(structureName))
            {
                Logger.LogAllError("Grave structure name was not added to grave priority list");
                return;
            }

            freeGravesDict[structureName].Remove(structure);
            
        }
        else {
            filledGraves.Remove(graveBehavior.buriedNPC);
        }
    }
    #endregion

    #region Medicine

    public List<Structure> GetHospitalBeds() {
        return hospitalBeds;
    }

    public void AddHospitalBed(StructureBehavior.BedBehavior bedBehavior) {
        hospitalBeds.Add(bedBehavior.GetStructure());
    }

    public void RemoveHospitalBed(StructureBehavior.BedBehavior bedBehavior) {
        hospitalBeds.Remove(bedBehavior.GetStructure());
    }

    public List<Structure> GetTendingStations() {
        return tendingStations;
    }

    public void AddTendingStation(Structure table) {
        tendingStations.Add(table);
    }

    /// <summary>
    /// Removes from the same list that AddTendingStation fills.
    /// </summary>
    public void RemoveApothecaryTable(Structure table) {
        tendingStations.Remove(table);
    }
    #endregion

    #region Library

    public List<Structure> GetLibraryWritingTables() {
        return libraryWritingTable;
    }

    public void AddLibraryWritingTables(Structure table) {
        libraryWritingTable.Add(table);
    }

    public void RemoveLibraryWritingTables(Structure table) {
        libraryWritingTable.Remove(table);
    }
    #endregion

    #region Alchemy

    public List<Structure> GetAltars() {
        return altars;
    }

    public void AddAltar(Structure altar) {
        altars.Add(altar);
    }

    public void RemoveAltar(Structure altar) {
        altars.Remove(altar);
    }
    #endregion

    /// <summary>
    /// Creates the zone's list on its first chair; Serialize and BindSaveData store and rebuild the
    /// same per-zone layout.
    /// </summary>
    public void AddChairToServiceArea(Structure chair, Zone zone) {
        if (!serviceAreaChairs.ContainsKey(zone))
        {
            serviceAreaChairs.Add(zone, new List<Structure>());
        }
        serviceAreaChairs[zone].Add(chair);
    }

    public void RemoveChairToServiceArea(Structure chair, Zone zone) {
        if (serviceAreaChairs.TryGetValue(zone, out List<Structure> chairs))
        {
            chairs.Remove(chair);

            // Removing the empty entry keeps every key backed by at least one chair.
            if (chairs.Count == 0)
            {
                serviceAreaChairs.Remove(zone);
            }
        }
    }

    public List<Structure> GetServiceChairs(Zone zone) {
        if (serviceAreaChairs.TryGetValue(zone, out List<Structure> chairs))
        {
            return chairs;
        }
        // The empty list is new and not stored, so adding to it does not register a chair.
        return new List<Structure>();
    }

   

    public void AddSpeakerTableToServiceArea(Structure speakerTable, Zone zone)
    {
        if (!serviceAreaSpeakerTables.ContainsKey(zone))
        {
            serviceAreaSpeakerTables.Add(zone, new List<Structure>());
        }

        serviceAreaSpeakerTables[zone].Add(speakerTable);
    }

    /// <summary>
    /// Drops the zone's entry once its last speaker table is gone, like RemoveChairToServiceArea.
    /// </summary>
    public void RemoveSpeakerTableToServiceArea(Structure speakerTable, Zone zone)
    {
        if (serviceAreaSpeakerTables.TryGetValue(zone, out List<Structure> speakerTables))
        {
            speakerTables.Remove(speakerTable);

            if (speakerTables.Count == 0)
            {
                serviceAreaSpeakerTables.Remove(zone);
            }
        }
    }

    public List<Structure> GetServiceSpeakerTables(Zone zone)
    {
        if (serviceAreaSpeakerTables.TryGetValue(zone, out List<Structure> speakerTables))
        {
            return speakerTables;
        }
        return new List<Structure>();
    }

    #region Service Areas
    /// <summary>
    /// Church zones allow the minister's Sunday service, and propaganda needs at least one.
    /// </summary>
    public void RegisterChurchAdded(Zone zone)
    {
        churchZones.Add(zone);
    }

    public void RegisterChurchRemoved(Zone zone)
    {
        churchZones.Remove(zone);
    }

    public List<Zone> GetChurchZones() {
        return churchZones;
    }

    /// <summary>
    /// Chapel zones are used for the bishop's Sunday service when no church service is held.
    /// </summary>
    public void RegisterChapelAdded(Zone zone)
    {
        chapelZones.Add(zone);
    }

    public void RegisterChapelRemoved(Zone zone)
    {
        chapelZones.Remove(zone);
    }

    public List<Zone> GetChapelZones() {
        return chapelZones;
    }

    public List<Zone> GetQuartersZones() {
        return quartersZones;
    }

    /// <summary>
    /// Quarters zones are one of the conditions in CanPayClergyTax.
    /// </summary>
    public void RegisterQuartersAdded(Zone zone)
    {
        quartersZones.Add(zone);
    }

    public void RegisterQuartedRemoved(Zone zone)
    {
        quartersZones.Remove(zone);
    }

    
    #endregion
}
