/*
 * Singleton that keeps the player's building templates in memory and as .bt files under a shared
 * folder in the persistent data path. Awake loads every file into the list, sorted by file path.
 * Saving builds a template from a zone, writes it to a new unique file and re-sorts. Deleting
 * removes it from memory and disk. Any change raises onTemplatesChanged.
 */
using OdinSerializer;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Class that manages loading/saving templates and shows them on building menu.
/// </summary>
public class BuildingTemplatesManager : MonoBehaviour
{
    public static BuildingTemplatesManager instance;

    private string buildableTemplatePath;
    private List<BuildableTemplateAsset> buildableTemplateAssets;

    public UnityEvent onTemplatesChanged;

    /// <summary>
    /// A second instance destroys its own object and returns before loading; the first survives
    /// scene loads and loads templates only once.
    /// </summary>
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        DontDestroyOnLoad(gameObject);


        buildableTemplateAssets = new List<BuildableTemplateAsset>();
        onTemplatesChanged = new UnityEvent();
        LoadTemplates();
    }

    private void LoadTemplates()
    {
        // Sets the folder that SaveTemplate later writes into, so loading must run before any
        // save.
        buildableTemplatePath = Path.Combine(Application.persistentDataPath, "BuildableTemplates", "Shared");

        if (!Directory.Exists(buildableTemplatePath))
        {
            Directory.CreateDirectory(buildableTemplatePath);
        }

        string[] templates = Directory.GetFiles(buildableTemplatePath);
        foreach (string path in templates)
        {
            LoadTemplate(path);
        }

        SortTemplates();
    }

    /// <summary>
    /// A .bt file is one format byte that must be 1, followed by the LZ4-compressed OdinSerializer
    /// binary form of BuildableTemplateAssetSaveData.
    /// </summary>
    private void LoadTemplate(string path)
    {
        // Reject all files that are not save files
        if (path.EndsWith(".bt") == false)
        {
            return;
        }

        FileStream fs = new FileStream(path, FileMode.Open);

        try
        {
            // Check serializerType (not important ATM, but it never hurts to have)
            byte[] serializerTypeBuffer = new byte[1];
            fs.Read(serializerTypeBuffer, 0, 1);

            if (serializerTypeBuffer[0] != 1)
            {
                throw new Exception("Bad save file or unsupported serialization");
            }

            // decompress buffer
            int compressedBufferSize = (int)fs.Length - 1;
            byte[] compressedSaveOriginalFile = new byte[compressedBufferSize];
            fs.Read(compressedSaveOriginalFile, 0, compressedBufferSize);

            BuildableTemplateAssetSaveData saveData = SerializationUtility.DeserializeValue<BuildableTemplateAssetSaveData>(LZ4.decompressBuffer(compressedSaveOriginalFile, true, 0), DataFormat.Binary);

            fs.Close();

            BuildableTemplateAsset buildableTemplateAsset = new BuildableTemplateAsset();
            buildableTemplateAsset.SetOriginFileName(path);
            buildableTemplateAsset.LoadSaveData(saveData);
            //Check if it can be loaded
            if (buildableTemplateAsset.GetCreatedZoneName() != ZoneName.OBSOLETE &&
                buildableTemplateAsset.GetCreatedZoneName() != ZoneName.OBSOLETE2 &&
                buildableTemplateAsset.GetCreatedZoneName() != ZoneName.OBSOLETE3)
            {
                buildableTemplateAssets.Add(buildableTemplateAsset);
            }
        }
        catch (Exception)
        {
            fs.Close();
            //File is either broken or our of date, don't care.
        }
    }

    /// <summary>
    /// Name matching is exact and case-sensitive, and only templates of the same zone type count.
    /// </summary>
    public bool BuildingTemplateNameWithZoneExist(ZoneName zoneName, string name)
    {
        return buildableTemplateAssets.Exists(x => x.GetCreatedZoneName() == zoneName && x.GetName().Equals(name));
    }

    private bool SaveTemplate(BuildableTemplateAsset buildableTemplateAsset)
    {
        if (!Directory.Exists(buildableTemplatePath))
        {
            Directory.CreateDirectory(buildableTemplatePath);
        }

        // Spaces and invalid file name characters are stripped, so "My Base/1" becomes "MyBase1".
        string saveName = buildableTemplateAsset.GetName().Replace(" ", "");
        saveName = string.Concat(saveName.Split(Path.GetInvalidFileNameChars()));

        // check if it already exist
        string saveFilePath = Path.Combine(buildableTemplatePath, saveName + ".bt");
        int iteration = 1;
        // Existing files are never overwritten: if MyBase.bt exists, MyBase_1.bt is tried, then
        // MyBase_2.bt and so on.
        while (File.Exists(saveFilePath))
        {
            saveFilePath = Path.Combine(buildableTemplatePath, saveName +"_" + iteration + ".bt");
            iteration++;
        }

        FileStream fs = new FileStream(saveFilePath, FileMode.Create);
        try
        {
            byte[] saveFileBuffer = LZ4.compressBuffer(SerializationUtility.SerializeValue(buildableTemplateAsset.Serialize(), DataFormat.Binary), 9, true);

            fs.WriteByte(1);
            fs.Write(saveFileBuffer, 0, saveFileBuffer.Length);
        }
        catch (Exception)
        {
            fs.Close();
            if (File.Exists(saveFilePath))
            {
                File.Delete(saveFilePath);
            }

            return false;
        }

        fs.Close();
        buildableTemplateAsset.SetOriginFileName(saveFilePath);

        Logger.LogAll("Template saved to: " + saveFilePath);

        return true;
    }

    public void DeleteBuildingTemplate(BuildableTemplateAsset asset)
    {
        buildableTemplateAssets.Remove(asset);

        if (File.Exists(asset.GetOriginFileName()))
        {
            File.Delete(asset.GetOriginFileName());
        }

        onTemplatesChanged.Invoke();
    }

    /// <summary>
    /// The template is added to the list even if writing its file fails; sorting comes after saving
    /// because the sort key is the file path set there.
    /// </summary>
    public void SaveBuildingTemplate(Zone zone, string blueprintName, bool saveZoneTiles, bool saveTrees)
    {
        BuildableTemplateAsset buildableTemplateAsset = new BuildableTemplateAsset(zone, blueprintName, saveZoneTiles, saveTrees);

        buildableTemplateAssets.Add(buildableTemplateAsset);

        SaveTemplate(buildableTemplateAsset);
        SortTemplates();

        onTemplatesChanged.Invoke();
    }

    /// <summary>
    /// Returns the live list itself, which later saves and deletes will change.
    /// </summary>
    public IEnumerable<IBuildMenuAsset> GetTemplates()
    {
        return buildableTemplateAssets;
    }

    private void SortTemplates()
    {
        buildableTemplateAssets.Sort(delegate(BuildableTemplateAsset assetA, BuildableTemplateAsset assetB) { return string.Compare(assetA.GetOriginFileName(), assetB.GetOriginFileName(), StringComparison.InvariantCultureIgnoreCase); });
    }

    public bool IsAllowedZoneSizeForTemplateCreation(Zone contentZone)
    {
        //MaxSideSize is max building size, so restrict zone size to max sise -1, if user tries to build a template he wont be able to.
        int maxSideSize = BuildManager.instance.buildData.buildingTemplateZoneMaxSideSize;

        var bounds = contentZone.GetBounds();
        // The bounds are inclusive, so with a maximum of 10 a zone from x=0 to x=9 gives 9 < 10
        // and is allowed, a width of 10 tiles.
        return bounds.Item2.x - bounds.Item1.x < maxSideSize && bounds.Item2.y - bounds.Item1.y < maxSideSize;
    }
}
