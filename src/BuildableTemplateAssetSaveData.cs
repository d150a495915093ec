/*
 * Serializable records for a saved building template and its parts; enums are stored as ints and
 * each part's asset is stored by type and ID.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class BuildableTemplateAssetSaveData : ISerializableItem
{
    /// <summary>
    /// Game version current when the template was saved.
    /// </summary>
    public Vector3Int saveVersion;
    public string userDefinedName;
    public int createdZoneName;
    public Vector2Int createdSize;
    public List<Vector3Int> zoneTilePositions;
    public List<int> prioritizedResources;

    //This list needs to be ordered by BuildableObjectType order value.
    //Do not change!
    public List<BuildableTemplatePartSaveData> templateObjects;
}

[System.Serializable]
public class BuildableTemplatePartSaveData : ISerializableItem
{
    public int assetType;
    public int assetID;
    public Vector3Int position;
    public int rotation;
    public int variation;
}
