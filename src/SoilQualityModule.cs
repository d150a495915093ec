/*
 * Keeps a soil quality grid for the map: a target ("aim") value per cell built on the CPU from
 * terrain, water and vegetation, and a current value that a compute shader advances each step.
 * InitializeGridData sets the grid size and builds the aim values. The current values come from a
 * save or from InitializeSoilQuality, and InitializeComputeBuffers must run after both, because it
 * sizes its buffers from columns and rows and seeds them from currentSoilQuality. SimulateGPU then
 * swaps two quality buffers and dispatches the kernel, and ReadBack copies the newest result into
 * currentSoilQuality, which Serialize saves and GetSoilQualityAtPos returns. Terrain, crop and
 * tree events adjust the aim values one contribution at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SoilQualityModule : ISerializable
{
    /// <summary>
    /// Per-step constants sent as one 16-byte constant buffer, so the four floats and their order
    /// must match the shader's layout.
    /// </summary>
    internal struct CS_FRAME_QUALITY_BUFFER
    {
        public float soilQualityIncreasePerMinute;
        public float soilQualityDecreasePerMinute;

        public float soilWeatherGainSpeedIncreasePercentage;

        public float perTokenDegradation;
    }

    /// <summary>
    /// Per-cell data uploaded each step with a 16-byte stride, so it must stay four 4-byte fields
    /// in this order. aimQualityInteger sums contributions unclamped in fixed point, scaled by
    /// floatToIntPrecision, so adding and later removing the same contribution cancels exactly.
    /// aimQualityFloat is that sum rescaled and clamped to 0..1.
    /// </summary>
    public struct GridData
    {
        public int unusableLand;
        public int aimQualityInteger;
        public float aimQualityFloat;
        public int soilDrainerTokens;
    }

    private SoilQualityData soilQualityData;
    /// <summary>
    /// Cells are stored flat at x + y * columns, so with 100 columns cell (3, 2) is index 203. Only
    /// as current as the last ReadBack or load.
    /// </summary>
    private float[] currentSoilQuality;

    private GridData[] constantData;

    private int columns;
    private int rows;
    /// <summary>
    /// SimulateGPU divides the grid by these to get its group counts, so they must match the
    /// kernel's thread group size.
    /// </summary>
    private int threadsPerGroupX = 8;
    private int threadsPerGroupY = 8;

    private ComputeBuffer cFrameBuffer;
    private ComputeBuffer cGridDataBuffer;
    private ComputeBuffer cInputBuffer;
    private ComputeBuffer cOutputBuffer;
    private RenderTexture renderTexture;
    private ComputeShader soilQualityComputeShader;
    private SpriteRenderer soilQualityRenderer;
    private WeatherData weatherData;
    private Material soilQualityMaterial;
    private int fID = Shader.PropertyToID("CS_FRAME_QUALITY_BUFFER");

    /// <summary>
    /// Circle offset lists cached by radius so each mask is built only once.
    /// </summary>
    private Dictionary<int, List<Vector3Int>> circleMasksDict = new Dictionary<int, List<Vector3Int>>();

    /// <summary>
    /// Enum values in declaration order. Their IndexOf position is used as the index into
    /// baseSoilQualities, so that list must follow the enum's order.
    /// </summary>
    private List<TerrainTypeName> terrainTypeNames;

    private float soilQualityIncreasePerMinute;
    private float soilQualityDecreasePerMinute;

    public SoilQualityModule(ComputeShader soilQualityComputeShader, SpriteRenderer soilQualityRenderer, Material soilQualityMaterial, SoilQualityData soilQualityData)
    {
        this.soilQualityComputeShader = soilQualityComputeShader;
        this.soilQualityRenderer = soilQualityRenderer;
        this.soilQualityMaterial = soilQualityMaterial;
        this.soilQualityData = soilQualityData;

        terrainTypeNames = new List<TerrainTypeName>();
        foreach (TerrainTypeName terrainType in Enum.GetValues(typeof(TerrainTypeName)))
        {
            terrainTypeNames.Add(terrainType);
        }

    }

    public ISerializableItem Serialize()
    {
        SoilQualityModuleSaveData data = new()
        {
            currentSoilQuality = new List<float>(currentSoilQuality)
        };

        return data;
    }

    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        SoilQualityModuleSaveData data = (SoilQualityModuleSaveData)saveData;

        currentSoilQuality = data.currentSoilQuality.ToArray();

        yield break;
    }
    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        yield break;
    }

    public IEnumerator AfterLoadingFinished()
    {

        CalculateSoilSpeedChange();

        // The handlers return early until InitializeGridData below has created constantData.
        WorldManager.instance.cropSpawnedEvent.AddListener(OnVegetationSpawned);
        WorldManager.instance.treeSpawnedEvent.AddListener(OnVegetationSpawned);
        WorldManager.instance.cropRemovedEvent.AddListener(OnVegetationRemoved);
        WorldManager.instance.treeRemovedEvent.AddListener(OnVegetationRemoved);

        InitializeGridData();

        yield break;
    }

    private void CalculateSoilSpeedChange()
    {
        uint seasonLengthInMinutesUint = WorldTime.GetSeasonLengthInMinutes();

        float cropSoilPenalty = soilQualityData.cropSoilPenalty;
        float targetCropRotationPercentage = soilQualityData.targetCropRotationPercentage;

        // Spreads cropSoilPenalty over seasonsForCropToDepleteSoil seasons: a penalty of 0.3,
        // 60-minute seasons and 2 seasons give 0.3 / 120 = 0.0025 per minute.
        soilQualityDecreasePerMinute = cropSoilPenalty / (seasonLengthInMinutesUint * soilQualityData.seasonsForCropToDepleteSoil);
        // Scaled so a cell cropped for a fraction p of the time regains what it loses: p *
        // decrease = (1 - p) * increase. With p = 0.25 this is 0.0025 * 3 = 0.0075 per minute.
        soilQualityIncreasePerMinute = soilQualityDecreasePerMinute * ((1 - targetCropRotationPercentage) / targetCropRotationPercentage);
    }

    public void InitializeComputeBuffers()
    {


        cFrameBuffer = new ComputeBuffer(1, 4 * 4,
            ComputeBufferType.Constant, ComputeBufferMode.Immutable);

        // Strides mirror the data: 16 bytes per GridData cell and 4 bytes per float quality value.
        cGridDataBuffer = new ComputeBuffer(columns * rows,
            4 * 4, ComputeBufferType.Structured, ComputeBufferMode.Immutable);

        cInputBuffer = new ComputeBuffer(columns * rows,
            4 * 1, ComputeBufferType.Structured, ComputeBufferMode.Immutable);

        cOutputBuffer = new ComputeBuffer(columns * rows,
        4 * 1, ComputeBufferType.Structured, ComputeBufferMode.Immutable);

        // Seeding the output buffer makes this data the first step's input, because SimulateGPU
        // swaps the pair before it dispatches.
        cOutputBuffer.SetData(currentSoilQuality);

        soilQualityComputeShader.SetBuffer(0, "inputConstant", cGridDataBuffer);
        soilQualityComputeShader.SetBuffer(0, "inputQuality", cInputBuffer);
        soilQualityComputeShader.SetBuffer(0, "outputQuality", cOutputBuffer);

        // Single-channel float texture that the kernel writes directly, which is why random write
        // is enabled. SimulateGPU hands it to the material for drawing.
        renderTexture = new RenderTexture(columns, rows, 0, RenderTextureFormat.RFloat, RenderTextureReadWrite.Linear);
        renderTexture.enableRandomWrite = true;
        renderTexture.Create();

        soilQualityComputeShader.SetTexture(0, "outputTexture", renderTexture);

        // Centres the renderer over the grid and scales it by the column and row counts.
        soilQualityRenderer.transform.localPosition = new Vector3(columns * 0.5f, rows * 0.5f, 1);
        soilQualityRenderer.transform.localScale = new Vector3(columns, rows, 1);
    }

    /// <summary>
    /// Builds a fresh aim array for the whole map and sets columns and rows, which every index
    /// calculation here depends on.
    /// </summary>
    public void InitializeGridData()
    {
        WorldManager.MapData[,] mapData = WorldManager.instance.mapData;

        columns = mapData.GetLength(0);
        rows = mapData.GetLength(1);

        int length = columns * rows;
        constantData = new GridData[length];

        for (int x = 0; x < columns; x++)
        {
            for (int y = 0; y < rows; y++)
            {
                TerrainTypeName terrainType = mapData[x, y].terrainType;

                int index = x + y * columns;

                // Cells whose terrain is marked ignore are flagged as unusable for the shader.
                constantData[index].unusableLand = soilQualityData.baseSoilQualities[terrainTypeNames.IndexOf(terrainType)].ignore ? 1 : 0;

                ChangeQualityOnSpot(new Vector3Int(x, y, 0), soilQualityData.baseSoilQualities[terrainTypeNames.IndexOf(terrainType)].baseValue, false);

                if (mapData[x, y].terrainType == TerrainTypeName.Water)
                {
                    // Water writes a falloff bonus into neighbouring cells too, so the whole array
                    // must be allocated before the loop, as it is above.
                    ChangeQualityFromCircle(new Vector3Int(x, y, 0), soilQualityData.waterSoilBonusRadius, soilQualityData.waterSoilBonus, false, false);
                }

                if (mapData[x, y].structure != null)
                {
                    if (mapData[x, y].structure.GetStructureBehavior() is StructureBehavior.TreeBehavior tree && tree.GetTreeAsset() != null)
                    {
                        // Trees that have an asset subtract a circle penalty and also add drainer
                        // tokens.
                        ChangeQualityFromCircle(new Vector3Int(x, y, 0), soilQualityData.treeSoilPenaltyRadius, -soilQualityData.treeSoilPenalty, false, true);
                    }
                    else if (mapData[x, y].structure.GetStructureBehavior() is StructureBehavior.PlantBehavior plant && plant.GetCropAsset() != null && !plant.GetCropAsset().isWild)
                    {
                        // Non-wild crops lower only their own cell.
                        ChangeQualityOnSpot(new Vector3Int(x, y, 0), -soilQualityData.GetCropSoilPenalty(), false);
                    }
                }
            }
        }
    }

    public void SimulateGPU(float soilQualityGainPercentageByWeatherEffect)
    {
        // Recomputed every step so that changes to the season length take effect.
        CalculateSoilSpeedChange();
        soilQualityMaterial.SetTexture("_temperatureTexture", renderTexture);

        CS_FRAME_QUALITY_BUFFER[] frameConstant = new CS_FRAME_QUALITY_BUFFER[1]
        {
            new CS_FRAME_QUALITY_BUFFER() {soilQualityIncreasePerMinute = soilQualityIncreasePerMinute, soilQualityDecreasePerMinute = soilQualityDecreasePerMinute, soilWeatherGainSpeedIncreasePercentage = soilQualityGainPercentageByWeatherEffect, perTokenDegradation = soilQualityData.treePerTokenDegradation}
        };

        cFrameBuffer.SetData(frameConstant);
        // Makes the uploaded constants visible to shaders under the CS_FRAME_QUALITY_BUFFER name.
        Shader.SetGlobalConstantBuffer(fID, cFrameBuffer, 0, 4 * 4);
        // All grid data is uploaded again each step so that changes made by events reach the
        // shader.
        cGridDataBuffer.SetData(constantData);

        (cOutputBuffer, cInputBuffer) = (cInputBuffer, cOutputBuffer);

        // After the swap the previous output is the new input. Both are bound again because the
        // kernel still refers to the old pair.
        soilQualityComputeShader.SetBuffer(0, "inputQuality", cInputBuffer);
        soilQualityComputeShader.SetBuffer(0, "outputQuality", cOutputBuffer);

        // Rounds up so edge cells are covered: 100 columns at 8 threads per group gives ceil(12.5)
        // = 13 groups, and the last group runs 4 threads past the grid.
        int threadGroupsX = Mathf.CeilToInt((float)columns / threadsPerGroupX);
        int threadGroupsY = Mathf.CeilToInt((float)rows / threadsPerGroupY);

        soilQualityComputeShader.Dispatch(0, threadGroupsX, threadGroupsY, 1);
    }

    /// <summary>
    /// Starts every cell at its aim value. It needs InitializeGridData first for constantData and
    /// the grid size.
    /// </summary>
    public void InitializeSoilQuality()
    {
        int length = columns * rows;

        currentSoilQuality = new float[length];

        for(int x = 0; x < columns; x++)
        {
            for(int y = 0; y < rows; y++)
            {
                int index = x + y * columns;

                currentSoilQuality[index] = constantData[index].aimQualityFloat;
            }
        }
    }

    /// <summary>
    /// Adds value to every cell in a cached circle around pos, weakening with distance. Cells
    /// outside the map are skipped.
    /// </summary>
    private void ChangeQualityFromCircle(Vector3Int pos, int radius, float value, bool remove, bool soilDrainerTokens)
    {
        if (!circleMasksDict.TryGetValue(radius, out List<Vector3Int> points))
        {
            points = Utils.CreateCircleMaskList(radius);
            circleMasksDict.Add(radius, points);
        }

        // remove negates the same computed amount, so undoing a contribution needs the same pos,
        // radius and value used when it was added.
        int sign = remove ? -1 : 1;

        foreach (Vector3Int offset in points)
        {
            Vector3Int localPos = pos + offset;
            int index = localPos.x + localPos.y * columns;

            // Cells past the edge are skipped before the index computed above is used.
            if (!WorldManager.IsWithinMapBoundaries(localPos))
            {
                continue;
            }

            // The falloff is value * (1 - distance / (radius + 1)). With radius 3, value 0.2 and
            // precision 1000, the centre gets 200 and a cell two away gets 100. It stays above
            // zero everywhere inside the mask.
            constantData[index].aimQualityInteger += sign * Mathf.RoundToInt(soilQualityData.floatToIntPrecision * (value * (1 - (localPos - pos).magnitude / (radius + 1))));
            // Only the float is clamped, so a cell pushed above 1 returns to its exact sum once a
            // contribution is removed.
            constantData[index].aimQualityFloat = Mathf.Clamp01(constantData[index].aimQualityInteger / (float)soilQualityData.floatToIntPrecision);

            if (soilDrainerTokens)
            {
                // Tokens always use treeSoilPenaltyRadius, whatever radius was passed. With 3, the
                // centre gets 9 tokens and a cell one away gets round(9 * 0.75) = 7.
                constantData[index].soilDrainerTokens += sign * Mathf.RoundToInt(soilQualityData.treeSoilPenaltyRadius * soilQualityData.treeSoilPenaltyRadius * (1 - offset.magnitude / (soilQualityData.treeSoilPenaltyRadius + 1)));
            }
        }
    }

    /// <summary>
    /// Has no bounds check, so pos must lie inside the map.
    /// </summary>
    private void ChangeQualityOnSpot(Vector3Int pos, float value, bool remove)
    {
        int index = pos.x + pos.y * columns;

        int sign = remove ? -1 : 1;

        constantData[index].aimQualityInteger += sign * Mathf.RoundToInt(soilQualityData.floatToIntPrecision * value);
        constantData[index].aimQualityFloat = Mathf.Clamp01(constantData[index].aimQualityInteger / (float)soilQualityData.floatToIntPrecision);
    }


    public void OnTerrainTypeChange(Vector3Int pos, TerrainTypeName oldTerrain, TerrainTypeName newTerrain)
    {
        if (constantData == null)
        {
            // Terrain changes before the grid exists are ignored; InitializeGridData reads the
            // terrain later anyway.
            return;
        }

        int index = pos.x + pos.y * columns;

        ref GridData data = ref constantData[index];

        data.unusableLand = soilQualityData.baseSoilQualities[terrainTypeNames.IndexOf(newTerrain)].ignore ? 1 : 0;

        // Takes out the old terrain's base value and adds the new one, leaving water, tree and
        // crop contributions as they are.
        ChangeQualityOnSpot(pos, soilQualityData.baseSoilQualities[terrainTypeNames.IndexOf(oldTerrain)].baseValue, true);
        ChangeQualityOnSpot(pos, soilQualityData.baseSoilQualities[terrainTypeNames.IndexOf(newTerrain)].baseValue, false);
    }

    /// <summary>
    /// Applies the same contributions InitializeGridData would, based on whatever structure is now
    /// at the target's cell. Any TreeBehavior counts here, whether or not it has an asset.
    /// </summary>
    public void OnVegetationSpawned(IAITargetable target)
    {
        if (constantData == null)
        {
            return;
        }
        WorldManager.MapData[,] mapData = WorldManager.instance.mapData;

        Vector3Int pos = target.GetPosInGrid();

        int x = pos.x;
        int y = pos.y;

        if (mapData[x, y].structure != null)
        {
            if (mapData[x, y].structure.GetStructureBehavior() is StructureBehavior.TreeBehavior)
            {
                ChangeQualityFromCircle(new Vector3Int(x, y, 0), soilQualityData.treeSoilPenaltyRadius, -soilQualityData.treeSoilPenalty, false, true);
            }
            else if (mapData[x, y].structure.GetStructureBehavior() is StructureBehavior.PlantBehavior plant && plant.GetCropAsset() != null && !plant.GetCropAsset().isWild)
            {
                ChangeQualityOnSpot(new Vector3Int(x, y, 0), -soilQualityData.GetCropSoilPenalty(), false);
            }
        }
    }

    /// <summary>
    /// Reverses OnVegetationSpawned, with remove set. It only undoes something if the structure is
    /// still in mapData when the event fires.
    /// </summary>
    public void OnVegetationRemoved(IAITargetable target)
    {
        if (constantData == null)
        {
            return;
        }
        WorldManager.MapData[,] mapData = WorldManager.instance.mapData;

        Vector3Int pos = target.GetPosInGrid();

        int x = pos.x;
        int y = pos.y;

        if (mapData[x, y].structure != null)
        {
            if (mapData[x, y].structure.GetStructureBehavior() is StructureBehavior.TreeBehavior)
            {
                ChangeQualityFromCircle(new Vector3Int(x, y, 0), soilQualityData.treeSoilPenaltyRadius, -soilQualityData.treeSoilPenalty, true, true);
            }
            else if (mapData[x, y].structure.GetStructureBehavior() is StructureBehavior.PlantBehavior plant && plant.GetCropAsset() != null && !plant.GetCropAsset().isWild)
            {
                ChangeQualityOnSpot(new Vector3Int(x, y, 0), -soilQualityData.GetCropSoilPenalty(), true);
            }
        }
    }

    /// <summary>
    /// Applies the crop penalty to the target's cell without looking at the structure there.
    /// </summary>
    public void OnCropAdded(IAITargetable target)
    {
        if (constantData == null)
        {
            return;
        }

        _ = WorldManager.instance.mapData;

        Vector3Int pos = target.GetPosInGrid();

        int x = pos.x;
        int y = pos.y;

        ChangeQualityOnSpot(new Vector3Int(x, y, 0), -soilQualityData.GetCropSoilPenalty(), false);

    }

    /// <summary>
    /// Reverses OnCropAdded for the same cell.
    /// </summary>
    public void OnCropRemoved(IAITargetable target)
    {
        if (constantData == null)
        {
            return;
        }

        Vector3Int pos = target.GetPosInGrid();

        int x = pos.x;
        int y = pos.y;

        ChangeQualityOnSpot(new Vector3Int(x, y, 0), -soilQualityData.GetCropSoilPenalty(), true);
    }

    /// <summary>
    /// Copies the buffer written by the latest dispatch into the CPU array used by saves and
    /// queries.
    /// </summary>
    public void ReadBack()
    {
        cOutputBuffer.GetData(currentSoilQuality);
    }

    /// <summary>
    /// The null checks allow this to run even if InitializeComputeBuffers never did.
    /// </summary>
    public void OnDestroy()
    {
        cFrameBuffer?.Release();
        cGridDataBuffer?.Release();
        cInputBuffer?.Release();
        cOutputBuffer?.Release();
    }

    /// <summary>
    /// Returns the value as of the last ReadBack or load, not the GPU's newest value.
    /// </summary>
    public float GetSoilQualityAtPos(Vector3Int pos)
    {
        int index = pos.x + pos.y * columns;
        return currentSoilQuality[index];
    }

    /// <summary>
    /// Returns the clamped target the cell is drawn toward, not its current value.
    /// </summary>
    public float GetAimSoilQualityAtPos(Vector3Int pos)
    {
        int index = pos.x + pos.y * columns;
        return constantData[index].aimQualityFloat;
    }

    public float GetTerrainTypeSoilQuality(TerrainTypeName terrainType)
    {
        // Gives the terrain's base value alone, without water or vegetation effects.
        return soilQualityData.baseSoilQualities[terrainTypeNames.IndexOf(terrainType)].baseValue;
    }
}
