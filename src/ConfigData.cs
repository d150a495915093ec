/*
 * Holds the player's persisted options and the named import templates for difficulty and map
 * settings. ImportSettingsTemplates owns two template lists. Each add, and each remove whose index
 * is in range, is followed by a call to LoadingManager.instance.SerializeImportTemplates, so that
 * singleton must exist before any edit. ConfigData is a flat serializable record of settings, and
 * its field initializers give a new instance its defaults.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[System.Serializable]
public class ImportSettingsTemplates
{
    public List<DifficultyImportSettingsTemplate> difficultyTemplates;
    public List<MapImportSettingsTemplate> mapImportSettingsTemplates;

    /// <summary>
    /// Both lists start empty rather than null, so the add methods can append from the first call.
    /// </summary>
    public ImportSettingsTemplates()
    {
        difficultyTemplates = new List<DifficultyImportSettingsTemplate>();
        
        mapImportSettingsTemplates = new List<MapImportSettingsTemplate>();

    }

    /// <summary>
    /// Appends the new template and then serializes the whole template set, so the list and what
    /// SerializeImportTemplates sees stay in step. Duplicate names are accepted.
    /// </summary>
    public void AddDifficultyTemplate(string name, string importCode)
    {
        difficultyTemplates.Add(new DifficultyImportSettingsTemplate(name, importCode));
        LoadingManager.instance.SerializeImportTemplates();
    }

    public void RemoveDifficultyTemplate(int index)
    {
        // Count-1 >= index is the same test as index < Count. For example, with 3 templates, index
        // 2 removes the last one and serializes, while index 3 changes nothing and skips
        // serialization.
        if (difficultyTemplates.Count-1 >= index)
        {
            difficultyTemplates.RemoveAt(index);
            LoadingManager.instance.SerializeImportTemplates();
        }
    }

    /// <summary>
    /// Works like AddDifficultyTemplate but also keeps the seed string with the template.
    /// </summary>
    public void AddMapSettingsTemplate(string name, string importCode, string seed)
    {
        mapImportSettingsTemplates.Add(new MapImportSettingsTemplate(name, importCode, seed));
        LoadingManager.instance.SerializeImportTemplates();
    }

    public void RemoveMapSettingsTemplate(int index)
    {
        // Same upper-bound test as RemoveDifficultyTemplate. An index past the end leaves the list
        // unchanged and triggers no save.
        if (mapImportSettingsTemplates.Count - 1 >= index)
        {
            mapImportSettingsTemplates.RemoveAt(index);
            LoadingManager.instance.SerializeImportTemplates();
        }
    }
}

[System.Serializable]
public class DifficultyImportSettingsTemplate
{
    public string templateName;
    public string importCode;


    public DifficultyImportSettingsTemplate(string templateName, string importCode)
    {
        this.templateName = templateName;
        this.importCode = importCode;
    }
}

[System.Serializable]
public class MapImportSettingsTemplate
{
    public string templateName;
    public string importCode;
    public string seed;

    public MapImportSettingsTemplate(string templateName, string importCode, string seed)
    {
        this.templateName = templateName;
        this.importCode = importCode;
        this.seed = seed;
    }
}


[System.Serializable]
public class ConfigData
{
    /// <summary>
    /// Initializers set the values used when a ConfigData is constructed. Fields without one start
    /// at their type default: false, 0 or null.
    /// </summary>
    public int locale = 1;
    public float sfxVolume = 100f;
    public float musicVolume = 100f;
    public Vector3 configVersion;
    public bool sfxMuted;
    public bool musicMuted;
    public float uiScale;
    public bool loopMusic;
    public bool cursorIsLocked;

    /// <summary>
    /// FormerlySerializedAs makes data stored under the key lastRulingFamilySaveData load into this
    /// field.
    /// </summary>
    [FormerlySerializedAs("lastRulingFamilySaveData")]
    public OrganizationTemplateData organizationTemplateData;
    public bool enableTutorialTips = true;
    public int selectedMainFont;
    public int selectedSecondaryFont;
    public int screenshotFormat;
    public bool storeScreenshotsOnSteam;
    public float cameraSpeed = 0.2f;
    public bool statusMonitorOnTop;
    public bool vegetationWindMovement = true;
    public bool weatherEffectsDisplayed = true;

    public int autosaveFrequency = 1;

    public bool serializePathfinding;
    public NewGameConfig lastGameConfigData;
    public HouseSigilData houseSigilData;
    public bool contrastedHUD;
    /// <summary>
    /// As above, data stored under requestsToStayStartDelayed loads into this flag.
    /// </summary>
    [FormerlySerializedAs("requestsToStayStartDelayed")]
    public bool settlementRequestsPopup;
}
