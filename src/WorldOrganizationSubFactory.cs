/*
 * Creates and restores WorldOrganization objects and renders house sigil textures with a compute
 * shader. The constructor sets up one dynamic constant buffer for three colors, a 250 by 300
 * random-write render texture, and four texture libraries loaded from Resources. CreateSigilOnGPU
 * reuses these for every sigil: it binds the chosen layer textures to kernel 4, dispatches, and
 * copies the result into a new Texture2D. The static variant counters read the live factory's
 * libraries when an NPCManager exists, and otherwise load the folders again. OnDestroy releases
 * the constant buffer.
 */
using UnityEngine;
using System.Collections.Generic;
public class WorldOrganizationSubFactory{
    public ComputeShader visualComputeShader;
    private ComputeBuffer sigilComputeBuffer;
    private RenderTexture sigilRenderTexture;
    private int textureWidth;
    private int textureHeight;
    private static string sigilShapeLibPath = "Textures/Sigils/Shapes/";
    private static string sigilPatternLibPath = "Textures/Sigils/Patterns/";
    private static string sigilSymbolLibPath = "Textures/Sigils/Symbols/";
    private static string sigilShadeLibPath = "Textures/Sigils/Shades/";

    public Texture2D[] sigilShapeLib;
    public Texture2D[] sigilPatternLib;
    public Texture2D[] sigilSymbollLib;
    public Texture2D[] sigilShadeLib;

    /// <summary>
    /// Three Vector4 values, which is 12 floats or 48 bytes. That is the size given to the
    /// ComputeBuffer and to SetConstantBuffer.
    /// </summary>
    private struct CS_SIGIL_GENERATE_DATA{
        public Vector4 primaryColor;
        public Vector4 secondaryColor;
        public Vector4 symbolColor;
    }

	public WorldOrganizationSubFactory(ComputeShader visualComputeShader) {
        this.visualComputeShader = visualComputeShader;
        
        // One element of 12 floats. Dynamic mode lets SetData overwrite it for each sigil.
        sigilComputeBuffer = new ComputeBuffer(1, sizeof(float) * 12, ComputeBufferType.Constant, ComputeBufferMode.Dynamic);
        visualComputeShader.SetConstantBuffer("CS_SIGIL_GENERATE_DATA", sigilComputeBuffer, 0, sizeof(float) * 12);

        textureWidth = 250;
        textureHeight = 300;
        // No depth buffer and linear color. enableRandomWrite must be set before Create so the
        // compute shader can write into the texture.
        sigilRenderTexture = new RenderTexture(textureWidth, textureHeight, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
        sigilRenderTexture.enableRandomWrite = true;
        sigilRenderTexture.Create();
        // This binding is for kernel 0. CreateSigilOnGPU binds the same texture again for kernel
        // 4, the kernel it dispatches.
        visualComputeShader.SetTexture(0, "sigilOutputTexture", sigilRenderTexture);

        // The four arrays are the variant libraries. HouseSigilData's shape, pattern, symbol and
        // shade indices select entries from them.
        sigilShapeLib = Resources.LoadAll<Texture2D>(sigilShapeLibPath);
        sigilPatternLib = Resources.LoadAll<Texture2D>(sigilPatternLibPath);
        sigilSymbollLib = Resources.LoadAll<Texture2D>(sigilSymbolLibPath);
        sigilShadeLib = Resources.LoadAll<Texture2D>(sigilShadeLibPath);
    }
    public WorldOrganization GenerateWorldOrganization(BaseOrganization baseOrganization, 
        OrganizationOwner organizationOwner, List<WorldNPC> organizationMembers, WorldNPC headOfOrganization){

        WorldOrganization newWorldOrganization = new WorldOrganization();
        newWorldOrganization.SetBaseOrganization(baseOrganization);
        newWorldOrganization.SetOrganizationOwner(organizationOwner);
        newWorldOrganization.SetHeadOfOrganization(headOfOrganization);
        
        // All members are added before any of them initializes family relationships, so that step
        // runs with the full member list in place.
        for (int i = 0; i < organizationMembers.Count; i++) {
            newWorldOrganization.AddMember(organizationMembers[i], false);
        }
        
        for (int i = 0; i < organizationMembers.Count; i++) {
            organizationMembers[i].InitializeRelationshipWithFamilyMembers();
        }

        newWorldOrganization.RollAnimalPreference();

        // The ID and database registration come last, after the animal preference roll.
        newWorldOrganization.id = NPCManager.instance.worldOrganizationDB.GetNewID();
        NPCManager.instance.worldOrganizationDB.AddToDB(newWorldOrganization.id, newWorldOrganization);

        return newWorldOrganization;
    }

    public WorldOrganization RestoreWorldOrganization(WorldOrganizationSaveData saveData){
        WorldOrganization newWorldOrganization = new WorldOrganization();
        // The base organization must already be in baseOrganizationDB before this call, since it
        // is fetched by saveData.baseID.
        BaseOrganization baseOrganization = NPCManager.instance.baseOrganizationDB.GetItemByID(saveData.baseID);
        newWorldOrganization.SetBaseOrganization(baseOrganization);
        newWorldOrganization.LoadSaveData(saveData).MoveNext();
        return newWorldOrganization;
    }

    /// <summary>
    /// With an NPCManager present, this counts the already loaded library. Without one, it loads
    /// the whole folder on every call just to count it. The other three counters work the same way.
    /// </summary>
    public static int GetMaxSigilShapeVariant(){
        if(NPCManager.instance != null){
            return NPCManager.instance.npcFactory.worldOrganizationSubFactory.sigilShapeLib.Length;
        }else{
            return Resources.LoadAll<Texture2D>(sigilShapeLibPath).Length;
        }
    }
    public static int GetMaxSigilPatternVariant(){
        if(NPCManager.instance != null){
            return NPCManager.instance.npcFactory.worldOrganizationSubFactory.sigilPatternLib.Length;
        }else{
            return Resources.LoadAll<Texture2D>(sigilPatternLibPath).Length;
        }
    }
    public static int GetMaxSigilSymbolVariant(){
        if(NPCManager.instance != null){
            return NPCManager.instance.npcFactory.worldOrganizationSubFactory.sigilSymbollLib.Length;
        }else{
            return Resources.LoadAll<Texture2D>(sigilSymbolLibPath).Length;
        }
    }
    public static int GetMaxSigilShadeVariant(){
        if(NPCManager.instance != null){
            return NPCManager.instance.npcFactory.worldOrganizationSubFactory.sigilShadeLib.Length;
        }else{
            return Resources.LoadAll<Texture2D>(sigilShadeLibPath).Length;
        }
    }
    public Texture2D CreateSigilOnGPU(HouseSigilData sigilData){
        // The indices are not range-checked. Each must be below the matching Get...Variant count,
        // or the array access throws IndexOutOfRangeException.
        Texture2D curSigilShape = sigilShapeLib[sigilData.sigilShapeIndex];
        Texture2D curSigilPattern = sigilPatternLib[sigilData.sigilPatternIndex];
        Texture2D curSigilSymbol = sigilSymbollLib[sigilData.sigilSymbolIndex];
        Texture2D curSigilShade = sigilShadeLib[sigilData.sigilShadeIndex];

        var data = new CS_SIGIL_GENERATE_DATA[]{
           new CS_SIGIL_GENERATE_DATA(){
               primaryColor = sigilData.primaryColor,
               secondaryColor = sigilData.secondaryColor,
               symbolColor = sigilData.symbolColor
           }
        };
        // The colors go into the one shared constant buffer, so each call overwrites the previous
        // sigil's colors before its dispatch.
        sigilComputeBuffer.SetData(data);

        visualComputeShader.SetTexture(4, "sigilShapeTexture", curSigilShape);
        visualComputeShader.SetTexture(4, "sigilPatternTexture", curSigilPattern);
        visualComputeShader.SetTexture(4, "sigilSymbolTexture", curSigilSymbol);
        visualComputeShader.SetTexture(4, "sigilShadeTexture", curSigilShade);
        visualComputeShader.SetTexture(4, "sigilOutputTexture", sigilRenderTexture);

        int singleThreadSize = 1;
        int singleThreadSizeY = 1;
        // With a group size of 1, the group counts equal the pixel size: CeilToInt(250/1) is 250
        // in X and CeilToInt(300/1) is 300 in Y. CeilToInt would round up a partial group if the
        // size were larger.
        uint threadGroupsX = (uint)Mathf.CeilToInt(textureWidth / (float)singleThreadSize);
        uint threadGroupsY = (uint)Mathf.CeilToInt(textureHeight / (float)singleThreadSizeY);
        uint threadGroupsZ = 1;

        visualComputeShader.Dispatch(4, (int)threadGroupsX, (int)threadGroupsY, (int)threadGroupsZ);
        
        // Each call allocates a new Texture2D of the render texture's size, as
        // Graphics.CopyTexture needs. Point filtering keeps the sigil's pixels sharp. The copy
        // happens on the GPU, so it does not fill the texture's CPU-side pixel data.
        Texture2D sigilTexture = new Texture2D(textureWidth, textureHeight, TextureFormat.RGBA32, false);
        sigilTexture.filterMode = FilterMode.Point;
        Graphics.CopyTexture(sigilRenderTexture, sigilTexture);
        
        return sigilTexture;
    }
    public void OnDestroy(){
        sigilComputeBuffer?.Release();
    }
}
