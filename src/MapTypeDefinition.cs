/*
 * An asset created from the editor menu that holds the tuning values for one map type: five level
 * values limited to 0 to 1 in the Inspector, an overlay terrain with its intensity and inversion
 * flag, and two intersection flags.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "MapType", menuName = "Definitions/Map Type")]
public class MapTypeDefinition : ScriptableObject {

    public MapTypeName mapTypeName;

    [Range(0f, 1f)] public float islandsLevel;
    [Range(0f, 1f)] public float waterLevel;
    [Range(0f, 1f)] public float sandLevel;
    [Range(0f, 1f)] public float grassLevel;
    [Range(0f, 1f)] public float forestLevel;

    public TerrainTypeName overlayTerrainType;
    public bool isInverted;
    [Range(0f, 1f)] public float overlayIntensity;

    public bool intersectWithMountain;
    public bool intersectWithWater;
}
