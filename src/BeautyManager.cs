/*
 * Keeps a per-tile integer beauty grid for the map and mirrors it into a one-channel float texture
 * shown by a sprite overlay. Every contributor (terrain, floor, structure, wall, roof, trashpile,
 * decoration) adds its value to each tile inside a circle of its radius, and removal subtracts the
 * same value, so each removal must use the same position, radius and value as its matching
 * addition. AfterLoadingFinished allocates the grid and texture, builds them from the map data and
 * subscribes to construction and removal events; until then beautyGrid and beautyTexture are null.
 * Changes only set a dirty flag, and Update uploads the texture when the game is not loading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BeautyManager : MonoBehaviour, ISerializable
{
    public BeautyData beautyData;

    public Material beautyMaterial;

    public Sprite whiteSquare;

    public Toggle beautyToggle;

    /// <summary>
    /// Filled in Awake from beautyData; Add throws on a duplicate terrain name, and
    /// ChangeBeautyFromTerrain throws for a terrain type with no entry.
    /// </summary>
    private Dictionary<TerrainTypeName, int> terrainBeautyLookup;

    /// <summary>
    /// Running sum of all contributions per tile, indexed [x, y] with the same size as
    /// WorldManager.mapData.
    /// </summary>
    private int[,] beautyGrid;

    /// <summary>
    /// Circle masks cached by radius, so each radius is built by Utils.CreateCircleMask only once.
    /// </summary>
    private Dictionary<int, bool[,]> circleMasksDict;

    private Texture2D beautyTexture;

    /// <summary>
    /// Set by every change so that many SetPixel calls are uploaded with a single Apply in Update.
    /// </summary>
    private bool dirty = false;

    private SpriteRenderer beautyRenderer;

    private static readonly int beautyTextureID = Shader.PropertyToID("_beautyTexture");

    /// <summary>
    /// Scale the ugly-structure penalty by damage level: with penalty P, Low gives P, Medium 2P and
    /// High 3P.
    /// </summary>
    private static int lowPenaltyMultiplier = 1;
    private static int mediumPenaltyMultiplier = 2;
    private static int highPenaltyMultiplier = 3;

    public static BeautyManager instance;

    /// <summary>
    /// Lets OnTerrainTypeChange ignore calls made before the grid exists.
    /// </summary>
    bool hasGenerated;

    private void Awake()
    {
        instance = this;
        circleMasksDict = new Dictionary<int, bool[,]>();
        terrainBeautyLookup = new Dictionary<TerrainTypeName, int>();
        foreach (BeautyData.TerrainBeauty b in beautyData.terrainBeautyData)
        {
            terrainBeautyLookup.Add(b.terrainTypeName, b.beauty);
        }
        // The overlay is a separate GameObject whose material reads beautyTexture;
        // AfterLoadingFinished sizes it to the map.
        GameObject rendererGO = new GameObject("Beauty Renderer");
        beautyRenderer = rendererGO.AddComponent<SpriteRenderer>();
        beautyRenderer.sortingLayerName = "Content";
        beautyRenderer.sortingOrder = 25;
        beautyRenderer.material = beautyMaterial;
        beautyRenderer.sprite = whiteSquare;

        // Hidden until SetBeautyOverlay(true) is called.
        rendererGO.SetActive(false);
    }

    /// <summary>
    /// Beauty is not saved; it is rebuilt from the map data in AfterLoadingFinished, which is why
    /// the load methods do nothing.
    /// </summary>
    public ISerializableItem Serialize()
    {
        return new BeautyManagerSaveData();
    }

    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        yield break;
    }

    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        yield break;
    }

    public IEnumerator AfterLoadingFinished()
    {
        WorldManager.instance.targetConstructedEvent.AddListener(OnStructureBuilt);
        WorldManager.instance.targetHasBeenRemoved.AddListener(OnStructureDestroyed);
        WorldManager.MapData[,] mapData = WorldManager.instance.mapData;
        int mapWidth = mapData.GetLength(0),
            mapHeigth = mapData.GetLength(1);
        beautyGrid = new int[mapWidth, mapHeigth];
        // One texel per tile with no mipmaps; the red channel holds the raw beauty sum, and the
        // shader gets the min and max values to map it.
        beautyTexture = new Texture2D(mapWidth, mapHeigth, TextureFormat.RFloat, false);
        beautyMaterial.SetFloat("_MinBeautyValue", beautyData.minMaxBeautyValue.x);
        beautyMaterial.SetFloat("_MaxBeautyValue", beautyData.minMaxBeautyValue.y);
        beautyMaterial.SetTexture(beautyTextureID, beautyTexture);
        // Centres the square on the map and stretches it to the map size, e.g. a 100x80 map gives
        // position (50, 40) and scale (100, 80).
        beautyRenderer.transform.localPosition = new Vector3(mapWidth * 0.5f, mapHeigth * 0.5f, 1);
        beautyRenderer.transform.localScale = new Vector3(mapWidth, mapHeigth, 1);
        // update beauty from data 
        for (int x = 0; x < mapWidth; x++)
        {
            for (int y = 0; y < mapHeigth; y++)
            {
                // update beauty from terrain
                if (mapData[x, y].floor != null)
                {
                    ChangeBeautyFromBuildAsset(mapData[x, y].floor, false);
                }
                else
                {
                    ChangeBeautyFromTerrain(new Vector3Int(x, y, 0), mapData[x, y].terrainType, false);
                }
                // update beauty from structure
                if (mapData[x, y].structure != null)
                {
                    Vector3Int structurePos = mapData[x, y].structure.GetPosInGrid();
                    // A multi-tile structure is present in every tile it covers, so it is counted
                    // only at its own grid position, because ChangeBeautyFromDeterioratableAsset
                    // already spreads it over the whole collision mask.
                    if (structurePos.x == x && structurePos.y == y)
                    {
                        ChangeBeautyFromDeterioratableAsset(mapData[x, y].structure, false);
                    }
                }
                // update beauty from wall
                if (mapData[x, y].wall != null)
                {
                    ChangeBeautyFromDeterioratableAsset(mapData[x, y].wall, false);
                }
                // update beauty from roof
                if (mapData[x, y].roof != null)
                {
                    ChangeBeautyFromBuildAsset(mapData[x, y].roof, false);
                }
                // update beauty from trash
                if (mapData[x, y].trashpile != null)
                {
                    ChangeBeautyFromTrashpile(mapData[x, y].trashpile, false);
                }
                // update beauty from decorations
                for (int d = 0; d < mapData[x, y].decoration.Length; d++)
                {
                    Decoration decoration = mapData[x, y].decoration[d];
                    if (decoration != null)
                    {
                        ChangeBeautyFromBuildAsset(decoration, false);
                    }
                }
            }
        }
        beautyTexture.Apply();
        dirty = true;
        hasGenerated = true;
        yield return 0;
    }

    public void InitNewGameData()
    {
    }

    /// <summary>
    /// All terrain types share one radius from beautyData; only the value depends on the type.
    /// </summary>
    public void ChangeBeautyFromTerrain(Vector3Int pos, TerrainTypeName terrainName, bool remove)
    {
        int val = terrainBeautyLookup[terrainName];
        int radius = beautyData.terrainBeautyRadius;
        ChangeBeautyFromCircle(pos, radius, val, remove);
        dirty = true;
    }

    /// <summary>
    /// The value is applied once around each tile of the collision mask, so an object covering
    /// several tiles raises overlapping tiles several times.
    /// </summary>
    public void ChangeBeautyFromDeterioratableAsset(IDeteriorable buildableObject, bool remove)
    {
        IBuildableObjectAsset asset = buildableObject.GetBuildableObjectAsset();
        // Depends on the current damage level, so a later removal matches only if
        // UpdateBeautyByDeterioriation has kept the grid in step with each level change.
        int val = GetBeautyByDeterioration(buildableObject.GetBuildableObjectAsset(),buildableObject.GetDeterioration());
        int radius = asset.GetBeautyRadius();
        foreach (Vector3Int pos in buildableObject.GetCollisionMask())
        {
            ChangeBeautyFromCircle(pos, radius, val, remove);    
        }
        dirty = true;
    }
    
    public void ChangeBeautyFromBuildAsset(IBuildableObject buildableObject, bool remove)
    {
        Vector3Int pos = buildableObject.GetPosInGrid();
        IBuildableObjectAsset asset = buildableObject.GetBuildableObjectAsset();
        int val = asset.GetBeautyValue();
        int radius = asset.GetBeautyRadius();
        ChangeBeautyFromCircle(pos, radius, val, remove);
        dirty = true;
    }

    public void ChangeBeautyFromTrashpile(Trashpile trahspile, bool remove)
    {
        Vector3Int pos = trahspile.GetPosInGrid();
        int val = beautyData.trashpileBeauty;
        int radius = beautyData.trashpileBeautyRadius;
        ChangeBeautyFromCircle(pos, radius, val, remove);
        dirty = true;
    }
    
    /// <summary>
    /// Centres the mask on pos by shifting it back by half its size; a mask 5 wide maps x = 0 to
    /// pos.x - 2 and x = 4 to pos.x + 2. Tiles outside the map are skipped, and the texture is
    /// written but not applied here.
    /// </summary>
    private void ChangeBeautyFromCircle(Vector3Int pos, int beautyRadius, int beautyValue, bool remove)
    {
        bool[,] mask;
        if (!circleMasksDict.TryGetValue(beautyRadius, out mask))
        {
            mask = Utils.CreateCircleMask(beautyRadius, false);
            circleMasksDict.Add(beautyRadius, mask);
        }
        int maskWidth = mask.GetLength(0),
            maskHeigth = mask.GetLength(1);
        for (int y = 0; y < maskHeigth; y++)
        {
            for (int x = 0; x < maskWidth; x++)
            {
                if (mask[x, y])
                {
                    Vector3Int maskPos = new Vector3Int(pos.x - maskWidth / 2 + x, pos.y - maskHeigth / 2 + y, 0);
                    if (WorldManager.IsWithinMapBoundaries(maskPos))
                    {
                        // Negating the value reverses an earlier addition exactly only when pos,
                        // radius and value are the same.
                        beautyGrid[maskPos.x, maskPos.y] += remove ? -beautyValue : beautyValue;
                        beautyTexture.SetPixel(maskPos.x, maskPos.y,
                            new Color(beautyGrid[maskPos.x, maskPos.y], 0, 0));
                    }
                }
            }
        }
    }
    
    //When the terrain type changes, the old terrain's beauty is replaced by the new one's unless a floor covers the tile
    public void OnTerrainTypeChange(Vector3Int pos, TerrainTypeName oldTerrainType, TerrainTypeName newTerrainType)
    {
        if (hasGenerated)
        {
            // Under a floor the terrain adds nothing, so there is nothing to swap.
            if (WorldManager.instance.mapData[pos.x, pos.y].floor == null)
            {
                ChangeBeautyFromTerrain(pos, oldTerrainType, true);
                ChangeBeautyFromTerrain(pos, newTerrainType, false);
            }
        }
    }

    private void OnStructureBuilt(IAITargetable target)
    {
        Vector3Int pos = target.GetPosInGrid();
        WorldManager.MapData data = WorldManager.instance.mapData[pos.x, pos.y];
        // A new floor first takes away the terrain contribution of its tile and then adds its own
        // value.
        if (target as Floor != null)
        {
            Floor floor = target as Floor;
            ChangeBeautyFromTerrain(pos, data.terrainType, true);
            ChangeBeautyFromBuildAsset(floor, false);
        }
        else if (target is Structure)
        {
            Structure structure = target as Structure;
            ChangeBeautyFromDeterioratableAsset(structure, false);
        }
        else if (target as Wall != null)
        {
            Wall wall = target as Wall;
            ChangeBeautyFromDeterioratableAsset(wall, false);
        }
        else if (target as Roof != null)
        {
            Roof roof = target as Roof;
            ChangeBeautyFromBuildAsset(roof, false);
        }
        else if (target is Trashpile)
        {
            Trashpile trashpile = target as Trashpile;
            ChangeBeautyFromTrashpile(trashpile, false);
        }
        else if (target is Decoration)
        {
            Decoration decoration = target as Decoration;
            ChangeBeautyFromBuildAsset(decoration, false);
        }
    }

    private void OnStructureDestroyed(IAITargetable target)
    {
        Vector3Int pos = target.GetPosInGrid();
        WorldManager.MapData data = WorldManager.instance.mapData[pos.x, pos.y];
        // The reverse of OnStructureBuilt: the floor is taken away and the tile's current terrain
        // type is added back.
        if (target as Floor != null)
        {
            Floor floor = target as Floor;
            ChangeBeautyFromBuildAsset(floor, true);
            ChangeBeautyFromTerrain(pos, data.terrainType, false); 
        }
        else if (target is Structure)
        {
            Structure structure = target as Structure;
            ChangeBeautyFromDeterioratableAsset(structure, true);
        }
        else if (target as Wall != null)
        {
            Wall wall = target as Wall;
            ChangeBeautyFromDeterioratableAsset(wall, true);
        }
        else if (target as Roof != null)
        {
            Roof roof = target as Roof;
            ChangeBeautyFromBuildAsset(roof, true);
        }
        else if (target is Trashpile)
        {
            Trashpile trashpile = target as Trashpile;
            ChangeBeautyFromTrashpile(trashpile, true);
        }
        else if (target is Decoration)
        {
            Decoration decoration = target as Decoration;
            ChangeBeautyFromBuildAsset(decoration, true);
        }
    }

    void Update()
    {
        // Texture uploads wait until loading has finished.
        if (LoadingManager.instance.IsLoading())
        {
            return;
        }
        if (dirty)
        {
            dirty = false;
            beautyTexture.Apply();
        }
        beautyMaterial.SetTexture(beautyTextureID, beautyTexture);
    }
    
    /// <summary>
    /// An undamaged object uses its asset's beauty value; any damage replaces that value entirely
    /// with the scaled penalty. An unlisted level throws.
    /// </summary>
    private int GetBeautyByDeterioration(IBuildableObjectAsset asset, DamageLevel level)
    {
        int baseBeauty = asset.GetBeautyValue();
        switch (level)
        {
            case DamageLevel.None: return baseBeauty;
            case DamageLevel.Low: return GameManager.instance.gameSettings.uglyStructurePenalty * lowPenaltyMultiplier;
            case DamageLevel.Medium: return GameManager.instance.gameSettings.uglyStructurePenalty * mediumPenaltyMultiplier;
            case DamageLevel.High: return GameManager.instance.gameSettings.uglyStructurePenalty * highPenaltyMultiplier;
            default: throw new ArgumentOutOfRangeException("level", level, null);
        }
    }
    
    
    /// <summary>
    /// Applies only the difference between the two levels, e.g. base 5 and penalty -3 going from
    /// None to Low gives -3 - 5 = -8 on every tile in range.
    /// </summary>
    public void UpdateBeautyByDeterioriation(IDeteriorable deteriorable, DamageLevel oldLevel, DamageLevel newLevel)
    {
        IBuildableObjectAsset asset = deteriorable.GetBuildableObjectAsset();
        int oldBeauty = GetBeautyByDeterioration(asset, oldLevel);
        int newBeauty = GetBeautyByDeterioration(asset, newLevel);
        int delta = newBeauty - oldBeauty;
        int radius = asset.GetBeautyRadius();
        foreach (Vector3Int pos in deteriorable.GetCollisionMask())
        {
            ChangeBeautyFromCircle(pos, radius, delta, false);
        }
        dirty = true;
    }

    /// <summary>
    /// Overlay state is read from the toggle, not from the renderer.
    /// </summary>
    public bool IsBeautyOverlayOn() => beautyToggle.isOn;
    
    public void SetBeautyOverlay(bool val) 
    { 
        beautyToggle.isOn = val;
        beautyRenderer.gameObject.SetActive(val);
    }
    
    /// <summary>
    /// Flips only the toggle; the renderer is shown or hidden here only through SetBeautyOverlay.
    /// </summary>
    public void ToggleBeauty()
    {
        beautyToggle.isOn = !beautyToggle.isOn;
    }

    /// <summary>
    /// Positions off the map are clamped to the nearest edge tile, e.g. (-3, 200) on a 100x100 map
    /// reads (0, 99). The grid must already be built.
    /// </summary>
    public int GetBeautyAtPosition(Vector3Int pos)
    {
        if (pos.x < 0 || pos.x >= beautyGrid.GetLength(0) || pos.y < 0 || pos.y >= beautyGrid.GetLength(1))
        {
            pos = new Vector3Int(Mathf.Clamp(pos.x, 0, beautyGrid.GetLength(0) - 1),
                Mathf.Clamp(pos.y, 0, beautyGrid.GetLength(1) - 1));

        }  
        return beautyGrid[pos.x, pos.y];
    }
}
