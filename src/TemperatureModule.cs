/*
 * Simulates a per-tile temperature grid on the GPU. InitializeGridData reads the world map to
 * build one GridData per tile, holding wall and roof protection factors and heat source
 * temperatures, and subscribes to every heat source it finds; the build, destroy, heat-source and
 * deterioration callbacks then patch single entries. InitializeComputeBuffers needs columns, rows
 * and currentTemperature already set, because it sizes every buffer from the grid and seeds the
 * output buffer. Each SimulateGPU call uploads the frame parameters and grid data, swaps the input
 * and output buffers, and dispatches kernel 0; ReadBack copies the result into currentTemperature,
 * which Serialize and GetTemperatureAtPosition read. Every tile index is x + y * columns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class TemperatureModule : ISerializable
{
    //=----------------------------------------------------=
    //  ENUM & STRUCT
    //=----------------------------------------------------=

    //CS Struct
    //Struct link to HLSL
    //Layout must be same as HLSL ; refer to https://docs.unity3d.com/ScriptReference/Shader.SetConstantBuffer.html
    //Size must be in multiple of 16. uint size = 4 byte
    internal struct CS_CONSTANT_BUFFER
    {
        public uint columns;
        public uint rows;
        /// <summary>
        /// Left at zero; they make the struct four uints, 16 bytes.
        /// </summary>
        public uint extraA;
        public uint extraB;
    }

    //CS Struct
    //Struct link to HLSL
    //Layout must be same as HLSL ; refer to https://docs.unity3d.com/ScriptReference/Shader.SetConstantBuffer.html
    //Size must be in multiple of 16. uint size = 4 byte
    internal struct CS_FRAME_BUFFER
    {
        public float globalTemperature;
        public float globalAffectPercentage;
        public float neighbourAffectPercentage;
        public float heatSourceStructureAffectPercentage;
        public float heatSourceDecorationAffectPercentage;
        public float percentageDifferenceChange;
        /// <summary>
        /// Never assigned, so they stay zero; with them the struct holds eight floats, 32 bytes.
        /// </summary>
        public float extraA;
        public float extraB;
    }

    //CS Struct
    //Struct link to HLSL
    //Layout must be same as HLSL
    public struct GridData
    {
        // Static data
        public float structureHeatSourceTemperature;
        
        /// <summary>
        /// One slot per decoration placement index 0 to 4, written through
        /// SetDecorationHeatSourceValue; 0 means no active source.
        /// </summary>
        public float decorationHeatSourceTemperature1;
        public float decorationHeatSourceTemperature2;
        public float decorationHeatSourceTemperature3;
        public float decorationHeatSourceTemperature4;
        public float decorationHeatSourceTemperature5;
        
        /// <summary>
        /// Both are stored as 1 minus the protection, so 1 means unprotected; e.g. protection 0.6
        /// at no damage gives 0.4.
        /// </summary>
        public float roofProtectionPercentage;
        public float wallProtectionPercentage;
    }

    //=----------------------------------------------------=
    //   VARIABLES
    //=----------------------------------------------------=
    //Public
    public float[] currentTemperature;
    
    //Private
    private GridData[] constantData;
    /// <summary>
    /// Set only by InitializeGridData from the map dimensions; all index math and buffer sizes
    /// depend on them.
    /// </summary>
    private int columns, rows;

    //Private: Thread x,y depends on shader settings
    private int threadsPerGroupX = 8;
    /// <summary>
    /// Used in SimulateGPU to turn grid size into thread group counts.
    /// </summary>
    private int threadsPerGroupY = 8;
    
    /// <summary>
    /// The names must match the constant buffer names in the shader, because they are bound
    /// globally by these ids.
    /// </summary>
    private int cID = Shader.PropertyToID("CS_CONSTANT_BUFFER");
    private int fID = Shader.PropertyToID("CS_FRAME_BUFFER");

    //Private: To pass the data into the GPU
    private ComputeBuffer cConstantBuffer;
    private ComputeBuffer cFrameBuffer;
    /// <summary>
    /// Holds constantData; re-uploaded in full on every SimulateGPU call.
    /// </summary>
    private ComputeBuffer cGridDataBuffer;
    /// <summary>
    /// cInputBuffer and cOutputBuffer swap roles on every step, so either reference may point at
    /// either buffer.
    /// </summary>
    private ComputeBuffer cInputBuffer;
    private ComputeBuffer cOutputBuffer;

    //Private: READ Output from this texture
    private RenderTexture renderTexture;

    //Private: Compute shader; edit shader to change data
    private ComputeShader temperatureComputeShader;
    //Private: Sprite renderer; to update sprite where rendering is needed for debug
    private SpriteRenderer temperatureRenderer;

    //Private: To find out rain & snow
    private WeatherData weatherData;
    /// <summary>
    /// Receives the render texture as _temperatureTexture on each simulation step.
    /// </summary>
    private Material temperatureMaterial;

    /// <summary>
    /// Only stores references; no buffers exist and the grid size is zero until InitializeGridData
    /// and InitializeComputeBuffers run.
    /// </summary>
    public TemperatureModule(
        ComputeShader temperatureComputeShader, 
        SpriteRenderer temperatureRenderer, 
        Material temperatureMaterial,
        WeatherData weatherData
    ) {
        this.temperatureComputeShader = temperatureComputeShader;
        this.temperatureRenderer = temperatureRenderer;
        this.temperatureMaterial = temperatureMaterial;
        this.weatherData = weatherData;
    }

    /// <summary>
    /// Saves the CPU-side copy, which is only as fresh as the last ReadBack, load or
    /// InitializeTemperature.
    /// </summary>
    public ISerializableItem Serialize()
    {
        return new TemperatureModuleSaveData()
        {
            currentTemperature = new List<float>(this.currentTemperature)
        };
    }

    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        TemperatureModuleSaveData temperatureModuleSaveData = (TemperatureModuleSaveData)saveData;
        // Takes the saved array as is; InitializeComputeBuffers later uploads it to a buffer of
        // columns * rows floats, so its length must match the current map.
        this.currentTemperature = temperatureModuleSaveData.currentTemperature.ToArray();  //Assuming load before
        yield break;
    }

    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        yield break;
    }

    /// <summary>
    /// Runs after loading, setting columns and rows and subscribing to heat sources.
    /// </summary>
    public IEnumerator AfterLoadingFinished()
    {
        InitializeGridData();
        yield break;
    }
    
    /// <summary>
    /// E.g. a 100 × 80 map gives 8000 elements in each of the grid, input and output buffers.
    /// </summary>
    public void InitializeComputeBuffers()
    {
        cConstantBuffer = new ComputeBuffer(1, Marshal.SizeOf(typeof(CS_CONSTANT_BUFFER)), ComputeBufferType.Constant);
        cFrameBuffer = new ComputeBuffer(1, Marshal.SizeOf(typeof(CS_FRAME_BUFFER)), ComputeBufferType.Constant);
        cGridDataBuffer = new ComputeBuffer(columns * rows, Marshal.SizeOf(typeof(GridData)), ComputeBufferType.Structured);
        cInputBuffer = new ComputeBuffer(columns * rows, sizeof(float), ComputeBufferType.Structured);
        cOutputBuffer = new ComputeBuffer(columns * rows, sizeof(float), ComputeBufferType.Structured);
        
        // Set all output to default
        cOutputBuffer.SetData(currentTemperature);
        
        // Only the grid size is filled in; the padding fields stay zero.
        CS_CONSTANT_BUFFER[] constant = new CS_CONSTANT_BUFFER[]
        {
            new() { columns = (uint)columns, rows = (uint)rows }
        };
        cConstantBuffer.SetData(constant);

        // Bound globally, so every shader reading this constant buffer name sees the grid size.
        Shader.SetGlobalConstantBuffer(cID, cConstantBuffer, 0, Marshal.SizeOf(typeof(CS_CONSTANT_BUFFER)));

        // These binding names must match the kernel's buffer names; the two temperature bindings
        // are redone after each swap in SimulateGPU.
        temperatureComputeShader.SetBuffer(0, "inputConstant", cGridDataBuffer);
        temperatureComputeShader.SetBuffer(0, "inputTemperature", cInputBuffer);
        temperatureComputeShader.SetBuffer(0, "output", cOutputBuffer);
            
        // A single-channel float texture, one texel per tile, writable from the kernel as outputT.
        renderTexture = new RenderTexture(columns, rows, 0, RenderTextureFormat.RFloat, RenderTextureReadWrite.Linear);
        renderTexture.enableRandomWrite = true;
        renderTexture.Create();
        temperatureComputeShader.SetTexture(0, "outputT", renderTexture);
            
        // Places the renderer at the grid's midpoint and scales it by the grid size, e.g. 100 × 80
        // gives position (50, 40, 1) and scale (100, 80, 1).
        temperatureRenderer.transform.localPosition = new Vector3(columns * 0.5f, rows * 0.5f, 1);
        temperatureRenderer.transform.localScale = new Vector3(columns, rows, 1);
    }
    
    /// <summary>
    /// Rebuilds all grid data from the current map and subscribes OnHeatSourceChanged to each heat
    /// source found.
    /// </summary>
    public void InitializeGridData()
    {
        WorldManager.MapData[,] _mapData = WorldManager.instance.mapData;
        
        columns = _mapData.GetLength(0);
        rows = _mapData.GetLength(1);
        int numCount = columns * rows;
        
        constantData = new GridData[numCount];

        for (int x = 0; x < columns; x++)
        {
            for (int y = 0; y < rows; y++)
            {
                // Row-major index, e.g. with 100 columns the tile (3, 2) is at 203.
                int setAt = x + y * columns;

                constantData[setAt] = new GridData();
                
                // Initialize wall protection percentage
                if (_mapData[x, y].wall != null)
                {
                    // A wall takes precedence over a structure on the same tile. The protection is
                    // scaled by damage, e.g. protection 0.8 at Medium gives 0.8 × 0.5 = 0.4 and a
                    // stored 0.6.
                    Wall wall = _mapData[x, y].wall;
                    constantData[setAt].wallProtectionPercentage = 1.0f - (
                        wall.GetWallAsset().temperatureProtectionPercentage * GetInsulationPercentageByDeterioration(
                            wall.GetBuildableObjectAsset(), wall.GetDeterioration()
                        )
                    );
                }
                else if (
                    _mapData[x, y].structure != null && 
                    _mapData[x, y].structure.GetStructureAsset().structureName != StructureName.FishingNet
                )
                {
                    // Fishing nets are excluded, so such a tile falls through to the terrain rule
                    // below.
                    Structure structure = _mapData[x, y].structure;
                    constantData[setAt].wallProtectionPercentage = 1.0f - (
                        structure.GetStructureAsset().temperatureProtectionPercentage * GetInsulationPercentageByDeterioration(
                            structure.GetBuildableObjectAsset(), structure.GetDeterioration()
                        )
                    );
                }
                else
                {
                    // Tiles with no wall or qualifying structure take the weather's water
                    // protection if they are water, otherwise 1, meaning none.
                    if (_mapData[x, y].terrainType == TerrainTypeName.Water)
                    {
                        constantData[setAt].wallProtectionPercentage = 1.0f - weatherData.waterTemperatureProtectionPercentage;
                    }
                    else
                    {
                        constantData[setAt].wallProtectionPercentage = 1f;
                    }
                }
                
                // Initialize roof protection percentage
                if (_mapData[x, y].roof != null)
                {
                    // Roof protection does not depend on deterioration.
                    constantData[setAt].roofProtectionPercentage = 1.0f - _mapData[x, y].roof.GetRoofAsset().temperatureProtectionPercentage;
                }
                else
                {
                    constantData[setAt].roofProtectionPercentage = 1f;
                }
                
                if (_mapData[x, y].structure != null)
                {
                    // The entry written is found from the heat source's own grid position, not
                    // from x and y.
                    IHeatSource heatSource = _mapData[x, y].structure.GetStructureBehavior() as IHeatSource;
                    if (heatSource != null)
                    {
                        // Subscribed here so OnHeatSourceChanged can update this entry later.
                        heatSource.GetOnHeatSourceChangedEvent().AddListener(OnHeatSourceChanged);
                        Vector3Int pos = heatSource.GetPosInGrid();
                        int id = pos.x + pos.y * columns;
                        
                        // Structure only have one heat source
                        if (heatSource.IsHeatSourceActive())
                        {
                            constantData[id].structureHeatSourceTemperature = heatSource.GetHeatSourceTemperature();
                        }
                        else
                        {
                            constantData[id].structureHeatSourceTemperature = 0;
                        }
                    }
                }
                
                // Each of the five decoration slots maps to its own temperature field, with i as
                // the placement index.
                for (int i = 0; i < 5; i++)
                {
                    if (_mapData[x, y].decoration[i] != null)
                    {
                        IHeatSource heatSource = _mapData[x, y].decoration[i].GetDecorationBehavior() as IHeatSource;
                        if (heatSource != null)
                        {
                            heatSource.GetOnHeatSourceChangedEvent().AddListener(OnHeatSourceChanged);
                            Vector3Int pos = heatSource.GetPosInGrid();
                            int id = pos.x + pos.y * columns;
                            
                            // Decoration might have multiple heat sources
                            // Find the decoration asset
                            if (heatSource.IsHeatSourceActive())
                            {
                                SetDecorationHeatSourceValue(i, id, heatSource.GetHeatSourceTemperature());
                            }
                            else
                            {
                                SetDecorationHeatSourceValue(i, id, 0f);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Any placement index outside 0 to 4 leaves the data unchanged.
    /// </summary>
    private void SetDecorationHeatSourceValue(int placementIndex, int heatSourceID, float value)
    {
        switch (placementIndex)
        {
            case 0:
                this.constantData[heatSourceID].decorationHeatSourceTemperature1 = value;
                break;
            case 1:
                this.constantData[heatSourceID].decorationHeatSourceTemperature2 = value;
                break;
            case 2:
                this.constantData[heatSourceID].decorationHeatSourceTemperature3 = value;
                break;
            case 3:
                this.constantData[heatSourceID].decorationHeatSourceTemperature4 = value;
                break;
            case 4:
                this.constantData[heatSourceID].decorationHeatSourceTemperature5 = value;
                break;
        }
    }
    
    /// <summary>
    /// One simulation step; InitializeComputeBuffers must have run first. Weather values are read
    /// on each call, so changes take effect at the next step.
    /// </summary>
    public void SimulateGPU(float globalTemperature)
    {
        temperatureMaterial.SetTexture("_temperatureTexture", renderTexture);
        
        CS_FRAME_BUFFER[] frame = new CS_FRAME_BUFFER[]
        {
            new() {
                // The decoration total is split across the five slots, e.g. 0.5 becomes 0.1 per
                // slot.
                globalTemperature = globalTemperature,
                globalAffectPercentage = weatherData.globalAffectPercentage,
                neighbourAffectPercentage = weatherData.neighbourAffectPercentage,
                heatSourceStructureAffectPercentage = weatherData.structureHeatSourceAffectPercentage,
                heatSourceDecorationAffectPercentage = weatherData.totalDecorationHeatSourceAffectPercentage / 5f,
                percentageDifferenceChange = weatherData.percentageDifferenceChange
            }
        };
        cFrameBuffer.SetData(frame);
        
        // Update temperature constant buffer
        Shader.SetGlobalConstantBuffer(fID, cFrameBuffer, 0, Marshal.SizeOf(typeof(CS_FRAME_BUFFER)));

        // The whole grid is uploaded on each step, so edits made by the callbacks reach the GPU at
        // the next dispatch.
        cGridDataBuffer.SetData(constantData);
        
        //Copy current output to input buffer / temperature
        ComputeBuffer earlyBuffer = cOutputBuffer;
        // The previous output becomes this step's input and the old input buffer is overwritten.
        // On the first step the input holds the temperatures seeded by InitializeComputeBuffers.
        cOutputBuffer = cInputBuffer;
        cInputBuffer = earlyBuffer;
        
        // Rebinding is needed because the swap changed which buffer each name refers to.
        temperatureComputeShader.SetBuffer(0, "inputTemperature", cInputBuffer);
        temperatureComputeShader.SetBuffer(0, "output", cOutputBuffer);
        
        // Calculate groups of threads
        int x = Mathf.CeilToInt((float)columns / threadsPerGroupX);
        // Rounds up, e.g. 100 columns / 8 = 12.5 gives 13 groups, which is 104 threads across.
        int y = Mathf.CeilToInt((float)rows / threadsPerGroupY);
        
        // Dispatch thread kernals with value of 0 - 1
        // This is a GPU process. It will not halt the current thread process in the game but you may use aysnc to handle the data return
        temperatureComputeShader.Dispatch(0, x, y, 1);
    }

    //0.25 is when it is dirty, this value ++ when clean
    private float GetInsulationPercentageByDeterioration(IBuildableObjectAsset asset, DamageLevel level)
    {
        int beautyValue = asset.GetBeautyValue();
        // None 1, Low 0.75, Medium 0.5, High 0.25; any other level throws.
        switch (level)
        {
            case DamageLevel.None:
                return 1f;
            case DamageLevel.Low:
                return 0.75f;
            case DamageLevel.Medium:
                return 0.5f;
            case DamageLevel.High:
                return 0.25f;
            default:
                throw new ArgumentOutOfRangeException(nameof(level), level, null);
        }
    }

    /// <summary>
    /// Sets every tile to the global temperature. It needs columns and rows from InitializeGridData
    /// and must run before InitializeComputeBuffers uploads the array.
    /// </summary>
    public void InitializeTemperature(float globalTemperature)
    {
        int count = columns * rows;
        currentTemperature = new float[count];

        for (int x = 0; x < columns; x++)
        {
            for (int y = 0; y < rows; y++)
            {
                int setAt = x + y * columns;
                
                currentTemperature[setAt] = globalTemperature;
            }
        }
    }

    /// <summary>
    /// Ignored until the grid data exists. A wall returns after its own update; structure,
    /// decoration and roof checks follow in turn. Heat sources are written only when active,
    /// otherwise the slot keeps its value.
    /// </summary>
    public void OnStructureBuilt(IAITargetable target)
    {
        if (this.constantData == null) return;
        
        Vector3Int pos = target.GetPosInGrid();
        int x = pos.x;
        int y = pos.y;
        int idAt = x + y * columns;
        if (target is Wall wall)
        {
            this.constantData[idAt].wallProtectionPercentage = 1.0f - wall.GetWallAsset().temperatureProtectionPercentage * GetInsulationPercentageByDeterioration(
                wall.GetBuildableObjectAsset(), wall.GetDeterioration()
            );
            return;
        }

        if (target is Structure structure)
        {
            // A fishing net changes neither protection nor heat source data.
            if (structure.GetStructureAsset().structureName != StructureName.FishingNet)
            {
                this.constantData[idAt].wallProtectionPercentage = 1.0f - structure.GetStructureAsset().temperatureProtectionPercentage * GetInsulationPercentageByDeterioration(
                    structure.GetBuildableObjectAsset(), structure.GetDeterioration()
                );
                
                IHeatSource heatSource = structure.GetStructureBehavior() as IHeatSource;
                if (heatSource != null)
                {
                    heatSource.GetOnHeatSourceChangedEvent().AddListener(OnHeatSourceChanged);
                    if (heatSource.IsHeatSourceActive())
                    {
                        Vector3Int heatSourcePos = heatSource.GetPosInGrid();
                        int id = heatSourcePos.x + heatSourcePos.y * columns;
                        this.constantData[id].structureHeatSourceTemperature = heatSource.GetHeatSourceTemperature();
                    }
                }
            }
        }

        if (target is Decoration decoration)
        {
            IHeatSource heatSource = decoration.GetDecorationBehavior() as IHeatSource;
            if (heatSource != null)
            {
                heatSource.GetOnHeatSourceChangedEvent().AddListener(OnHeatSourceChanged);

                if (heatSource.IsHeatSourceActive())
                {
                    Vector3Int heatSourcePos = heatSource.GetPosInGrid();
                    int id = heatSourcePos.x + heatSourcePos.y * columns;
                    // The decoration's placementIndex selects which of the five slots receives the
                    // temperature.
                    SetDecorationHeatSourceValue(decoration.placementIndex, id, heatSource.GetHeatSourceTemperature());
                }
            }
        }
        
        
        if (target is Roof roof)
        {
            this.constantData[idAt].roofProtectionPercentage = 1.0f - roof.GetRoofAsset().temperatureProtectionPercentage;
        }
    }

    /// <summary>
    /// Reverses OnStructureBuilt for the tile: protection goes back to its default and heat source
    /// entries are zeroed and unsubscribed.
    /// </summary>
    public void OnStructureDestroyed(IAITargetable target)
    {
        Vector3Int pos = target.GetPosInGrid();
        int x = pos.x;
        int y = pos.y;
        int idAt = x + y * columns;
        if (target is Wall)
        {
            this.constantData[idAt].wallProtectionPercentage = 1.0f;
            return;
        }

        if (target is Structure structure)
        {
            // Uses the same water or open-ground rule as InitializeGridData.
            if (WorldManager.instance.mapData[x, y].terrainType == TerrainTypeName.Water)
            {
                constantData[idAt].wallProtectionPercentage = 1.0f - weatherData.waterTemperatureProtectionPercentage;
            }
            else
            {
                constantData[idAt].wallProtectionPercentage = 1f;
            }
            
            IHeatSource heatSource = structure.GetStructureBehavior() as IHeatSource;
            if (heatSource != null)
            {
                heatSource.GetOnHeatSourceChangedEvent().RemoveListener(OnHeatSourceChanged);
                Vector3Int heatSourcePos = heatSource.GetPosInGrid();
                int id = heatSourcePos.x + heatSourcePos.y * columns;
                this.constantData[id].structureHeatSourceTemperature = 0;
                return;
            }
        }
        
        if (target is Decoration decoration)
        {
            IHeatSource heatSource = decoration.GetDecorationBehavior() as IHeatSource;
            if (heatSource != null)
            {
                heatSource.GetOnHeatSourceChangedEvent().RemoveListener(OnHeatSourceChanged);
                Vector3Int heatSourcePos = heatSource.GetPosInGrid();
                int id = heatSourcePos.x + heatSourcePos.y * columns;

                SetDecorationHeatSourceValue(decoration.placementIndex, id, 0f);
                return;
            }
        }
        
        if (target is Roof roof)
        {
            this.constantData[idAt].roofProtectionPercentage = 1.0f;
        }
    }

    /// <summary>
    /// Structure behaviors update the structure field and decoration behaviors update the slot
    /// given by their decoration's placementIndex; any other heat source type is ignored.
    /// </summary>
    private void OnHeatSourceChanged(IHeatSource heatSource)
    {
        Vector3Int pos = heatSource.GetPosInGrid();
        int x = pos.x;
        int y = pos.y;
        int id = x + y * columns;
        
        if (heatSource is IStructureBehavior structure)
        {
            if (heatSource.IsHeatSourceActive())
            {
                this.constantData[id].structureHeatSourceTemperature = heatSource.GetHeatSourceTemperature();
                return;
            }
            
            this.constantData[id].structureHeatSourceTemperature = 0;
            return;
        }

        if (heatSource is DecorationBehavior.BaseDecorationBehavior baseDecorationBehavior)
        {
            int placementID = baseDecorationBehavior.GetDecoration().placementIndex;

            if (heatSource.IsHeatSourceActive())
            {
                SetDecorationHeatSourceValue(placementID, id, heatSource.GetHeatSourceTemperature());
                return;
            }

            SetDecorationHeatSourceValue(placementID, id, 0f);
        }
    }

    /// <summary>
    /// Uses newLevel rather than the object's current deterioration; only walls and non-fishing-net
    /// structures are affected.
    /// </summary>
    public void UpdateProtectionPercentageByDeterioriation(IDeteriorable deteriorable, DamageLevel oldLevel, DamageLevel newLevel)
    {
        Vector3Int pos = deteriorable.GetPosInGrid();
        int x = pos.x;
        int y = pos.y;
        int id = x + y * columns;
        
        if (deteriorable is Wall wall)
        {
            constantData[id].wallProtectionPercentage = 1.0f - wall.GetWallAsset().temperatureProtectionPercentage * GetInsulationPercentageByDeterioration(
                deteriorable.GetBuildableObjectAsset(), newLevel
            );
            return;
        }

        if (deteriorable is Structure structure)
        {
            if (structure.GetStructureAsset().structureName != StructureName.FishingNet)
            {
                constantData[id].wallProtectionPercentage = 1.0f - structure.GetStructureAsset().temperatureProtectionPercentage * GetInsulationPercentageByDeterioration(
                    deteriorable.GetBuildableObjectAsset(), newLevel
                );
            }
        }
    }

    public void ReadBack()
    {
        // Copies the last dispatch's output into currentTemperature; GetData waits for the GPU to
        // finish.
        cOutputBuffer.GetData(currentTemperature);
    }
    
    public void OnDestroy()
    {
        // The null-conditional calls skip buffers that were never created.
        cConstantBuffer?.Release();
        cFrameBuffer?.Release();
        cFrameBuffer?.Release();
        cGridDataBuffer?.Release();
        cInputBuffer?.Release();
        cOutputBuffer?.Release();
    }
    
    public float GetTemperatureAtPosition(Vector3Int pos)
    {
        int x = pos.x;
        int y = pos.y;
        // Reads the CPU copy. An x outside 0 to columns - 1 lands on another row, e.g. x = columns
        // reads (0, y + 1).
        int id = x + y * columns;
        return currentTemperature[id];
    }
}
