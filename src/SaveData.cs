/*
 * The root save record: version strings plus one field per manager, each holding that manager's
 * own save record. Writing or reading a save goes through this object, so a manager's data is kept
 * only if its record has a field here. Fields are grouped by manager rather than by game concept.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SaveData
{
    public string version;       //each version must work in the next version (each save, after loading, then it gets saved in the version it currently is)
    public List<string> previousVersions; //lists of everythin that has been played on the same save
    public WorldSaveData worldSaveData;
    public EconomyManagerSaveData economySaveData;
    public GameManagerSaveData gameManagerSaveData;
    public NPCManagerSaveData npcSaveData;
    public BuildManagerSaveData buildSaveData;
    public PlayerManagerSaveData playerSaveData;
    public CameraManagerSaveData cameraManagerSaveData;
    public NPCCorpseManagerSaveData npcCorpseManagerSaveData;
    public AnimalManagerSaveData animalManagerSaveData;
    public BlueprintManagerSaveData blueprintManagerSaveData;
    public NotificationManagerSaveData notificationManagerSaveData;
    public TutorialSequenceManagerSaveData tutorialSequenceManagerSaveData;
    public MarketManagerSaveData marketManagerSaveData;
    public AIManagerSaveData aiManagerSaveData;
    public RoyaltyManagerSaveData royaltyManagerSaveData;
    public VisitorManagerSaveData visitorManagerSaveData;
    public CaravanManagerSaveData caravanManagerSaveData;
    public WeatherManagerSaveData weatherManagerSaveData;
    public BeautyManagerSaveData beautyManagerSaveData;
    public ClergyManagerSaveData clergyManagerSaveData;
    public TheatreManagerSaveData theatreManagerSaveData;
    public VegetationManagerSaveData vegetationManagerSaveData;
    /// <summary>
    /// This record and the achievement record are referenced through their namespaces, Debuffs and
    /// Achievements.
    /// </summary>
    public Debuffs.DebuffManagerSaveData debuffManagerSaveData;
    public MilitaryManagerSaveData militaryManagerSaveData;
    public CriminalityManagerSaveData criminalityManagerSaveData;
    /// <summary>
    /// This record type has no fields, so this slot carries no role data.
    /// </summary>
    public ImportantPersonManagerSaveData importantPersonManagerSaveData;
    public DemesneManagerSaveData demesneManagerSaveData;
    public PublicHearingManagerSaveData publicHearingManagerSaveData;
    public PublicCelebrationManagerSaveData publicCelebrationManagerSaveData;
    public OppositionManagerSaveData oppositionManagerSaveData;
    public Achievements.AchievementManagerSaveData achievementManagerSaveData;
}
