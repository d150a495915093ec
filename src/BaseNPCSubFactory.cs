/*
 * Builds base NPCs and their looks. The constructor loads hair, beard, body, decoration, skin
 * tone, hair color and forename data from Resources, then allocates one constant buffer, one
 * render texture and one blank texture that every visual build reuses. CreateNPCVisualsGPU picks
 * textures and tints by age group and gender, writes them to the buffer and runs compute kernel 0,
 * which draws a 3x4 sheet of 38x46 cells. RefreshBaseNPCVisuals cuts one cell from that sheet for
 * the NPC, and CreateAnimationClips cuts all twelve cells into idle and walking clips. NPCs come
 * from templates or save data, and the static counters read the live factory through NPCManager or
 * else load the folders again. The constructor must run before any other instance method, and
 * OnDestroy frees the GPU objects.
 */
using System;
using System.Collections.Generic;
using OdinSerializer;
using Unity.Mathematics;
using UnityEngine;

public class BaseNPCSubFactory
{
    /// <summary>
    /// Mirrors the shader's constant buffer field by field. Five Vector4 (20 floats), one float, a
    /// float3 (3 floats) and four ints give 28 four-byte values, the size used when the buffer is
    /// created. Field order and size must match the shader, or every field after a mismatch is read
    /// at the wrong offset.
    /// </summary>
    private struct CS_NPC_VISUAL_GENERATE_DATA
    {
        public Vector4 skinToneMultiplyTexture;
        public Vector4 skinToneColorTexture;
        public Vector4 overlayToneNormalTexture;
        
        public Vector4 hairColorTextureColor;
        public Vector4 hairColorTextureMultiply;
        
        public float overlayOpacity;
        
        /// <summary>
        /// Pads overlayOpacity out to a full 16-byte row so the four int flags fill the last row
        /// together; it is always written as zero.
        /// </summary>
        public float3 filler;
        
        /// <summary>
        /// Flags are passed as ints, 1 for present and 0 for absent.
        /// </summary>
        public int hasClothes;
        public int hasBeard;
        public int hasCape;
        public int hasDecoration;
    }
    
    /// <summary>
    /// Filled once by LoadForenames. Each list is deduplicated, and both peasant and noble lists of
    /// a sex also hold that sex's shared names.
    /// </summary>
    private List<string> firstPeasantNamesMan;
    private List<string> firstPeasantNamesWoman;
    private List<string> firstNobleNamesMan;
    private List<string> firstNobleNamesWoman;
    /// <summary>
    /// Indexed by BaseNPC.hairStyleID. Which library applies depends on gender and on whether the
    /// age group is Young. The arrays are public so the static counters can read their lengths.
    /// </summary>
    public Texture2D[] manHairLib;
    public Texture2D[] womanHairLib;
    public Texture2D[] boyHairLib;
    public Texture2D[] girlHairLib;
    /// <summary>
    /// Indexed by beardStyleID, where -1 means no beard. Only non-Young males draw from it.
    /// </summary>
    public Texture2D[] beardLib;

    /// <summary>
    /// Paths are relative to a Resources folder. They are static so the static counters can load
    /// the same folders when no NPCManager instance exists.
    /// </summary>
    private static string manHairLibPath = "Textures/NPC/Hairs/Men/";
    private static string womanHairLibPath = "Textures/NPC/Hairs/Women/";
    private static string boyHairLibPath = "Textures/NPC/Hairs/Boys/";
    private static string girlHairLibPath = "Textures/NPC/Hairs/Girls/";
    private static string beardsLibPath = "Textures/NPC/Beards/";
    private static string youngDecorationsLibPath = "Textures/NPC/CharacterDecorations/Young";
    private static string adultDecorationsLibPath = "Textures/NPC/CharacterDecorations/Adult";
    
    private static string skinTonesLibPath = "Textures/NPC/SkinTones";
    private static string hairColorsLibPath = "Textures/NPC/HairColors";

    /// <summary>
    /// The full sheet is textureWidth x textureHeight. A sprite is one cell of its 3-column, 4-row
    /// grid.
    /// </summary>
    private int textureWidth;
    private int textureHeight;
    private int spriteWidth;
    private int spriteHeight;

    private Texture2D youngBlackBody;
    private Texture2D youngWhiteBody;
    private Texture2D oldBlackBody;
    private Texture2D oldWhiteBody;
    private Texture2D kidBlackBody;
    private Texture2D kidWhiteBody;
    /// <summary>
    /// The base body is chosen by age group. The child overlay is used for Young, and the other
    /// overlay for every other group.
    /// </summary>
    private Texture2D bodyChild;
    private Texture2D bodyAdult;
    private Texture2D bodyOld;
    private Texture2D bodyOverlayChild;
    private Texture2D bodyOverlayOther;
    
    /// <summary>
    /// Indexed by decorationID, where -1 means none. Young NPCs use the first array and all other
    /// age groups use the second.
    /// </summary>
    public Texture2D[] youngDecorations;
    public Texture2D[] adultDecorations;

    /// <summary>
    /// NPCs hold a reference to an entry here. Save data stores the entry's asset name, and
    /// RestoreBaseNPC matches it back.
    /// </summary>
    public SkinToneDefinition[] skinToneLibrary;
    public HairColorDefinition[] hairColorLibrary;

    /// <summary>
    /// Only kernel 0 is used. It receives its parameters from npcVisualComputeBuffer and writes
    /// into npcRenderTexture. Both are shared by every build, so each result is copied out before
    /// the next build starts.
    /// </summary>
    public ComputeShader visualComputeShader;
    private ComputeBuffer npcVisualComputeBuffer;
    private RenderTexture npcRenderTexture;
    /// <summary>
    /// Bound to any texture slot the current NPC does not use, so every shader input always has a
    /// texture of the right size.
    /// </summary>
    private Texture2D dummyTexture;

    public BaseNPCSubFactory(ComputeShader visualComputeShader)
    {
        // 114 / 3 = 38 and 184 / 4 = 46, so each sprite cell is 38x46 with no remainder.
        textureWidth = 114;
        textureHeight = 184;
        
        spriteWidth = textureWidth / 3;
        spriteHeight = textureHeight / 4;
        
        this.visualComputeShader = visualComputeShader;
        // Holds one 112-byte element (28 floats). It is bound to the shader's cbuffer once here,
        // so later SetData calls reach the shader without rebinding.
        npcVisualComputeBuffer = new ComputeBuffer(1, sizeof(float) * 28, ComputeBufferType.Constant, ComputeBufferMode.Immutable);
        visualComputeShader.SetConstantBuffer("CS_NPC_VISUAL_GENERATE_DATA", npcVisualComputeBuffer, 0, sizeof(float) * 28);
        
        // enableRandomWrite must be set before Create so the compute kernel can write pixels into
        // the texture. The texture is bound to kernel 0 once and overwritten on every dispatch.
        npcRenderTexture = new RenderTexture(textureWidth, textureHeight, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
        npcRenderTexture.enableRandomWrite = true;
        npcRenderTexture.Create();
        visualComputeShader.SetTexture(0, "npcVisualOutputTexture", npcRenderTexture);

        // Same size as the sheet and never written to.
        dummyTexture = new Texture2D(textureWidth, textureHeight, TextureFormat.RGBA32, false);
        dummyTexture.filterMode = FilterMode.Point;
        
        // The number of assets found in each folder sets the valid ID range for that library, and
        // the static counters report that range.
        manHairLib = Resources.LoadAll<Texture2D>(manHairLibPath);
        womanHairLib = Resources.LoadAll<Texture2D>(womanHairLibPath);
        boyHairLib = Resources.LoadAll<Texture2D>(boyHairLibPath);
        girlHairLib = Resources.LoadAll<Texture2D>(girlHairLibPath);
        beardLib = Resources.LoadAll<Texture2D>(beardsLibPath);

        bodyChild = Resources.Load<Texture2D>("Textures/NPC/Body/BodyChild");
        bodyAdult = Resources.Load<Texture2D>("Textures/NPC/Body/BodyAdult");
        bodyOld = Resources.Load<Texture2D>("Textures/NPC/Body/BodyOld");
        
        bodyOverlayChild = Resources.Load<Texture2D>("Textures/NPC/Body/BodyOverlayChild");
        bodyOverlayOther = Resources.Load<Texture2D>("Textures/NPC/Body/BodyOverlayOther");
        
        youngDecorations = Resources.LoadAll<Texture2D>(youngDecorationsLibPath);
        adultDecorations = Resources.LoadAll<Texture2D>(adultDecorationsLibPath);

        skinToneLibrary = Resources.LoadAll<SkinToneDefinition>(skinTonesLibPath);
        
        hairColorLibrary = Resources.LoadAll<HairColorDefinition>(hairColorsLibPath);

        // Runs last. Name loading does not depend on any texture.
        LoadForenames();
    }

    /// <summary>
    /// With a live manager this returns the cached array length. Without one, it loads the whole
    /// folder on every call just to count it. Any age group other than Young counts adult
    /// decorations.
    /// </summary>
    public static int GetMaxDecorationVariationAmount(NPCAgeGroup ageGroup)
    {
        if (NPCManager.instance != null)
        {
            if(ageGroup == NPCAgeGroup.Young)
                return NPCManager.instance.npcFactory.baseNpcSubFactory.youngDecorations.Length;
            else
                return NPCManager.instance.npcFactory.baseNpcSubFactory.adultDecorations.Length;
        }
        else
        {
            if(ageGroup == NPCAgeGroup.Young)
                return Resources.LoadAll<Texture2D>(youngDecorationsLibPath).Length;
            else
                return Resources.LoadAll<Texture2D>(adultDecorationsLibPath).Length;
        }
        
    }

    /// <summary>
    /// Gives the number of valid skin tone indices. NPCTemplateData.skinToneIndex must stay below
    /// this value.
    /// </summary>
    public static int GetMaxSkinTypeVariationAmount()
    {
        if (NPCManager.instance != null)
        {
            return NPCManager.instance.npcFactory.baseNpcSubFactory.skinToneLibrary.Length;
        }
        else
        {
            return Resources.LoadAll<SkinToneDefinition>(skinTonesLibPath).Length;
        }
    }

    /// <summary>
    /// Young males use boy hair and Young females use girl hair. Adult and Old males use man hair,
    /// and Adult and Old females use woman hair. This is the same choice CreateNPCVisualsGPU makes
    /// for Male and Female NPCs.
    /// </summary>
    public static int GetMaxHairTypeVariationAmount(NPCAgeGroup ageGroup, Gender gender)
    {
        if (NPCManager.instance != null)
        {
            if (gender == Gender.Male && ageGroup == NPCAgeGroup.Young)
                return NPCManager.instance.npcFactory.baseNpcSubFactory.boyHairLib.Length;
            else if(gender == Gender.Female && ageGroup == NPCAgeGroup.Young)
                return NPCManager.instance.npcFactory.baseNpcSubFactory.girlHairLib.Length;
            else if(gender == Gender.Male)
                return NPCManager.instance.npcFactory.baseNpcSubFactory.manHairLib.Length;
            else if(gender == Gender.Female)
                return NPCManager.instance.npcFactory.baseNpcSubFactory.womanHairLib.Length;
        }
        else
        {
            if (gender == Gender.Male && ageGroup == NPCAgeGroup.Young)
                return Resources.LoadAll<Texture2D>(boyHairLibPath).Length;
            else if(gender == Gender.Female && ageGroup == NPCAgeGroup.Young)
                return Resources.LoadAll<Texture2D>(girlHairLibPath).Length;
            else if(gender == Gender.Male)
                return Resources.LoadAll<Texture2D>(manHairLibPath).Length;
            else if(gender == Gender.Female)
                return Resources.LoadAll<Texture2D>(womanHairLibPath).Length;
        }

        // Reached only when the gender is neither Male nor Female.
        return 0;
    }

    /// <summary>
    /// Counts hair color definitions, which are indexed by hairColorID.
    /// </summary>
    public static int GetMaxHairColorVariationAmount()
    {
        if (NPCManager.instance != null)
        {
            return NPCManager.instance.npcFactory.baseNpcSubFactory.hairColorLibrary.Length;
        }
        else
        {
            return Resources.LoadAll<HairColorDefinition>(hairColorsLibPath).Length;
        }
    }

    /// <summary>
    /// Beards exist only for males outside the Young group. Every other combination reports 0, so
    /// callers offer no beard choice for them.
    /// </summary>
    public static int GetMaxBeardVariationAmount(NPCAgeGroup ageGroup, Gender gender)
    {
        if (NPCManager.instance != null)
        {
            if (gender == Gender.Male && ageGroup != NPCAgeGroup.Young)
                return NPCManager.instance.npcFactory.baseNpcSubFactory.beardLib.Length;
            
            return 0;
        }
        else
        {
            if (gender == Gender.Male && ageGroup != NPCAgeGroup.Young)
                return Resources.LoadAll<Texture2D>(beardsLibPath).Length;
            
            return 0;
        }
    }
    
    /// <summary>
    /// Matches by reference. When no entry matches, including a null argument, it returns 0, so an
    /// unknown tone maps to the first library entry.
    /// </summary>
    public int GetIndexOfSkinTone(SkinToneDefinition skinTone)
    {
        for (int i = 0; i < skinToneLibrary.Length; i++)
        {
            if (skinToneLibrary[i] == skinTone)
                return i;
        }

        return 0;
    }

    /// <summary>
    /// Each TextAsset holds one name per line. Each sex has three folders: names only for nobles,
    /// names only for peasants, and names for both.
    /// </summary>
    void LoadForenames()
    {
        var forenameFilesNobleMale = Resources.LoadAll<TextAsset>("Names/Forenames/Noble/Male/");
        var forenameFilesNobleFemale = Resources.LoadAll<TextAsset>("Names/Forenames/Noble/Female/");
        var forenameFilesPeasantMale = Resources.LoadAll<TextAsset>("Names/Forenames/Peasant/Male/");
        var forenameFilesPeasantFemale = Resources.LoadAll<TextAsset>("Names/Forenames/Peasant/Female/");
        var forenameFilesSharedMale = Resources.LoadAll<TextAsset>("Names/Forenames/Shared/Male/");
        var forenameFilesSharedFemale = Resources.LoadAll<TextAsset>("Names/Forenames/Shared/Female/");
        LoadForenamesPerSex(forenameFilesSharedMale, forenameFilesNobleMale, forenameFilesPeasantMale, out firstPeasantNamesMan, out firstNobleNamesMan);
        LoadForenamesPerSex(forenameFilesSharedFemale, forenameFilesNobleFemale, forenameFilesPeasantFemale, out firstPeasantNamesWoman, out firstNobleNamesWoman);
    }

    /// <summary>
    /// The HashSets drop names that repeat within a file or across files. Every line, including an
    /// empty final line left by a trailing newline, is passed through NPCFactory.TrimName before it
    /// is added.
    /// </summary>
    void LoadForenamesPerSex(TextAsset[] forenameFilesShared, TextAsset[] forenameFilesNoble, TextAsset[] forenameFilesPeasant, out List<string> outNamesPeasant, out List<string> outNamesNoble)
    {
        HashSet<string> nobles = new HashSet<string>();
        HashSet<string> peasants = new HashSet<string>();
        
        //Shared names go to both nobles and peasants
        foreach (var textFile in forenameFilesShared)
        {
            var firstNames = textFile.text.Split("\n");
            foreach (var firstName in firstNames)
            {
                var firstNameTrimmed = NPCFactory.TrimName(firstName);
                nobles.Add(firstNameTrimmed);
                peasants.Add(firstNameTrimmed);
            }
        }

        foreach (var textFile in forenameFilesNoble)
        {
            var firstNames = textFile.text.Split("\n");
            foreach (var firstName in firstNames)
            {
                var firstNameTrimmed = NPCFactory.TrimName(firstName);
                nobles.Add(firstNameTrimmed);
            }
        }

        foreach (var textFile in forenameFilesPeasant)
        {
            var firstNames = textFile.text.Split("\n");
            foreach (var firstName in firstNames)
            {
                var firstNameTrimmed = NPCFactory.TrimName(firstName);
                peasants.Add(firstNameTrimmed);
            }
        }

        // Copied into Lists so that GenerateNPCFirstName can pick an entry by random index.
        outNamesPeasant = new List<string>(peasants);
        outNamesNoble = new List<string>(nobles);
    }

    /// <summary>
    /// Random.Range with int arguments excludes its maximum, so the index lies in [0, Count). With
    /// 40 names, index 0 to 39 can be picked.
    /// </summary>
    public string GenerateNPCFirstName(bool hasNobleOrigin, Gender gender)
    {
        string firstName = "";
        int index;
        if (hasNobleOrigin == false)
        {
            if (gender == Gender.Male)
            {
                index = UnityEngine.Random.Range(0, firstPeasantNamesMan.Count);
                firstName = firstPeasantNamesMan[index];
            }
            else
            {
                index = UnityEngine.Random.Range(0, firstPeasantNamesWoman.Count);
                firstName = firstPeasantNamesWoman[index];
            }
        }
        else
        {
            if (gender == Gender.Male)
            {
                index = UnityEngine.Random.Range(0, firstNobleNamesMan.Count);
                firstName = firstNobleNamesMan[index];
            }
            else
            {
                index = UnityEngine.Random.Range(0, firstNobleNamesWoman.Count);
                firstName = firstNobleNamesWoman[index];
            }
        }

        return firstName;
    }

    
    /// <summary>
    /// Keeps the NPC's IDs valid after a change of age group. A hair ID is re-rolled only if it is
    /// past the end of the new library. For example, style 7 becomes a random 0 to 4 when moving to
    /// a library of 5 entries, while an ID still in range is kept and now points into the new
    /// library.
    /// </summary>
    public void UpdateNPCByAge(BaseNPC npc, NPCAgeGroup ageGroupBefore)
    {
        if (npc.ageGroup == NPCAgeGroup.Young && npc.gender == Gender.Male)
        {
            if (npc.hairStyleID >= boyHairLib.Length)
            {
                npc.hairStyleID = UnityEngine.Random.Range(0, boyHairLib.Length);
            }

        }
        else if (npc.ageGroup == NPCAgeGroup.Young && npc.gender == Gender.Female)
        {
            if (npc.hairStyleID >= girlHairLib.Length)
            {
                npc.hairStyleID = UnityEngine.Random.Range(0, girlHairLib.Length);
            }
        }
        else if(npc.gender == Gender.Male)
        {
            if (npc.hairStyleID >= manHairLib.Length)
            {
                npc.hairStyleID = UnityEngine.Random.Range(0, manHairLib.Length);
            }
        }
        else if (npc.gender == Gender.Female)
        {
            if (npc.hairStyleID >= womanHairLib.Length)
            {
                npc.hairStyleID = UnityEngine.Random.Range(0, womanHairLib.Length);
            }
        }

        // Runs only when leaving Young. Random.Range(0, Length + 1) - 1 yields -1 to Length - 1:
        // with 4 beards, the values are -1 to 3, so there is a 1 in 5 chance of no beard.
        if (ageGroupBefore == NPCAgeGroup.Young)
        {
            if (npc.gender == Gender.Male)
            {
                npc.beardStyleID = UnityEngine.Random.Range(0, beardLib.Length + 1) - 1;
            }
        }
    }

    /// <summary>
    /// Builds the full sheet, keeps one cell as the NPC's portrait texture and destroys the sheet.
    /// The resulting texture is handed to the texture library, which owns it from then on.
    /// </summary>
    public void RefreshBaseNPCVisuals(BaseNPC npc)
    {
        Texture2D tex = CreateNPCVisualsGPU(npc.ageGroup, npc.gender, npc.skinTone, npc.hairStyleID,
            npc.hairColorID, npc.beardStyleID, npc.decorationID, npc.underwearID, npc.equipments);

        Texture2D outputTex = new Texture2D(spriteWidth, spriteHeight, TextureFormat.RGBA32, false);
        outputTex.filterMode = FilterMode.Point;
        // Texture coordinates start at the bottom-left, so the source origin (0, 46 * 3 = 138) is
        // the top-left 38x46 cell. This is the same cell CreateAnimationClips uses for IdleFront
        // (sprites[9]).
        Graphics.CopyTexture(tex, 0, 0, 0, spriteHeight * 3, spriteWidth, spriteHeight, outputTex, 0, 0, 0, 0);
        GameObject.Destroy(tex);

        NPCManager.instance.npcTextureLibrary.UpdateTexturesForNPC(npc, outputTex);

        // Pivot y = 0.5 - 4/46 ≈ 0.413, which puts the pivot 4 pixels below the cell's center. At
        // 32 pixels per unit the sprite draws 4 pixels higher than a centered one. CreateNPCSprite
        // uses the same values so the portrait and animation frames line up.
        Sprite sprite = Sprite.Create(outputTex, new Rect(0, 0, spriteWidth, spriteHeight),
            new Vector2(0.5f, 0.5f - 4.0f / spriteHeight), 32);
        npc.UpdateVisuals(sprite);
    }

    /// <summary>
    /// Cells are stored at index y*3 + x, with y counted from the bottom row. Row 0 (indices 0 to
    /// 2) is back, row 1 (3 to 5) is right, row 2 (6 to 8) is left and row 3 (9 to 11) is front.
    /// Idle clips use column 0 of a row, and walking clips use all three columns.
    /// </summary>
    public Dictionary<string, SpritesheetAnimation> CreateAnimationClips(Texture2D texture)
    {
        UnityEngine.Sprite[] sprites = new Sprite[12];
        
        for (int x = 0; x < 3; x++)
        {
            for (int y = 0; y < 4; y++)
            {
                sprites[y*3 + x] = CreateNPCSprite(texture, x, y);
            }
        }

        var anims = new Dictionary<string, SpritesheetAnimation>();
        
        anims.Add(NPCAnimStates.IdleFront.ToString(),
            CreateIdleAnimation(sprites[9]));
        
        anims.Add(NPCAnimStates.IdleLeft.ToString(),
            CreateIdleAnimation(sprites[6]));
        
        anims.Add(NPCAnimStates.IdleRight.ToString(),
            CreateIdleAnimation(sprites[3]));
        
        anims.Add(NPCAnimStates.IdleBack.ToString(),
            CreateIdleAnimation(sprites[0]));
        
        //WALKING
        //Walk Front
        anims.Add(NPCAnimStates.WalkFront.ToString(),
            CreateWalkingAnimation(sprites, 9));
        //Walk Left
        anims.Add(NPCAnimStates.WalkLeft.ToString(),
            CreateWalkingAnimation(sprites, 6));
        //Walk Right
        anims.Add(NPCAnimStates.WalkRight.ToString(),
            CreateWalkingAnimation(sprites, 3));
        //Walk Back
        anims.Add(NPCAnimStates.WalkBack.ToString(),
            CreateWalkingAnimation(sprites, 0));

        return anims;
    }

    /// <summary>
    /// A single still frame. framesPerSecond is 0 and looping is off, so the clip never advances.
    /// </summary>
    SpritesheetAnimation CreateIdleAnimation(Sprite sprite)
    {
        SpritesheetAnimation newAnimation = (SpritesheetAnimation)ScriptableObject.CreateInstance(typeof(SpritesheetAnimation));
        //The animation shouldn't loop
        newAnimation.loopAnimation = false;
        newAnimation.framesPerSecond = 0;
        //Create the animation with the correct keyframes and speed
        newAnimation.keyFrames = new Sprite[1];
        newAnimation.keyFrames[0] = sprite;
        
        return newAnimation;
    }

    public SpritesheetAnimation CreateWalkingAnimation(UnityEngine.Object[] sprites, int start)
    {
        SpritesheetAnimation newAnimation = (SpritesheetAnimation)ScriptableObject.CreateInstance(typeof(SpritesheetAnimation));
        //The animation should loop
        newAnimation.loopAnimation = true;
        //The animation should play with 5 frames per second
        newAnimation.framesPerSecond = 5;
        //Create the animation with the correct keyframes and speed
        newAnimation.keyFrames = GenerateWalkingKeyFrames(sprites, start);

        return newAnimation;
    }

    /// <summary>
    /// Plays start, start+1, start, start+2 in a loop, so column 0 acts as the stance between the
    /// two step poses. For example, start 9 gives frames 9, 10, 9, 11. start + 2 must be a valid
    /// index, and every element used must be a Sprite or the cast throws.
    /// </summary>
    Sprite[] GenerateWalkingKeyFrames(UnityEngine.Object[] sprites, int start)
    {
        Sprite[] keyFrames = new Sprite[] {
            //left step
            (Sprite)sprites[start],
            //middle
            (Sprite)sprites[start+1],
            //right step
            (Sprite)sprites[start],
            //middle
            (Sprite)sprites[start+2]
        };

        return keyFrames;
    }

    /// <summary>
    /// Returns one 38x46 cell's pixels in the same x, y grid as CreateNPCSprite. GetPixels needs a
    /// texture whose pixels are readable on the CPU.
    /// </summary>
    public Color[] CreateNPCColorArray(Texture2D texture, int x, int y)
    {
        return texture.GetPixels(spriteWidth * x, spriteHeight * y, spriteWidth, spriteHeight);
    }

    /// <summary>
    /// Uses the same 4-pixel pivot offset and 32 pixels per unit as the portrait built in
    /// RefreshBaseNPCVisuals.
    /// </summary>
    public Sprite CreateNPCSprite(Texture2D texture, int x, int y)
    {
        return Sprite.Create(texture, new Rect(spriteWidth * x, spriteHeight * y, spriteWidth, spriteHeight),
            new Vector2(0.5f, 0.5f - 4.0f / spriteHeight), 32);
    }

    /// <summary>
    /// Returns a new 114x184 sheet, and the caller owns it and must destroy it. Every ID passed in
    /// must index its library. Hair is indexed without a bounds check, while decoration IDs that
    /// are out of range are quietly treated as no decoration.
    /// </summary>
    public Texture2D CreateNPCVisualsGPU(NPCAgeGroup ageGroup, Gender gender, SkinToneDefinition skinTone, int hairStyleID,
        int hairColorID, int beardStyleID, int decorationID, int underwearID, Dictionary<EquipmentSlot, Equipment> equipments)
    {
        Texture2D activeBodyTexture = null;
        Texture2D hairTexture;
        Texture2D clothesTexture = null;
        Texture2D beardTexture = null;
        Texture2D capeTexture = null;
        Texture2D headMaskTexture = null;
        Texture2D decorationTexture = null;

        bool hasClothes = false;
        bool hasBeard = false;
        bool hasCloak = false;
        bool hasDecoration = false;

        // Every age group other than Young and Adult uses the old body.
        if (ageGroup == NPCAgeGroup.Young)
        {
            activeBodyTexture = bodyChild;
        }
        else if (ageGroup == NPCAgeGroup.Adult)
        {
            activeBodyTexture = bodyAdult;
        }
        else
        {
            activeBodyTexture = bodyOld;
        }

        Color skinToneMultiply;
        Color skinToneColor;
        Color overlayToneNormal;

        Texture2D overlayBody;
        
        float overlayOpacity;

        // Each age group reads its own set of skin tone fields. Only Young uses the child overlay
        // texture.
        if (ageGroup == NPCAgeGroup.Young)
        {
            skinToneMultiply = skinTone.childSkinToneMultiply;
            skinToneColor = skinTone.childSkinToneColor;
            overlayToneNormal = skinTone.childOverlayToneNormal;
            overlayBody = bodyOverlayChild;
            overlayOpacity = skinTone.childOverlayOpacity;
        }
        else if (ageGroup == NPCAgeGroup.Adult)
        {
            skinToneMultiply = skinTone.adultSkinToneMultiply;
            skinToneColor = skinTone.adultSkinToneColor;
            overlayToneNormal = skinTone.adultOverlayToneNormal;
            overlayBody = bodyOverlayOther;
            overlayOpacity = skinTone.adultOverlayOpacity;
        }
        else
        {
            skinToneMultiply = skinTone.oldSkinToneMultiply;
            skinToneColor = skinTone.oldSkinToneColor; 
            overlayToneNormal = skinTone.oldOverlayToneNormal;
            overlayBody = bodyOverlayOther;
            overlayOpacity = skinTone.oldOverlayOpacity;
        }

        // If the body slot holds a non-null equipment, its texture is used. Otherwise the
        // underwear texture for underwearID is used. Both branches set hasClothes, so the clothes
        // layer is always drawn.
        if (equipments.TryGetValue(EquipmentSlot.Body, out var bodyEquipment) && bodyEquipment != null)
        {
            hasClothes = true;
            clothesTexture =
                EconomyManager.instance.GetEquipmentTexture(bodyEquipment, ageGroup, gender);
        }
        else
        {
            hasClothes = true;
            clothesTexture =
                EconomyManager.instance.GetUnderwearTexture(ageGroup, gender, underwearID);
        }
        
        //HAIR

        //GENDER - Male, Female, Boy, Girl
        if (gender == Gender.Male && ageGroup == NPCAgeGroup.Young)
        {
            hairTexture = boyHairLib[hairStyleID];
        }
        else if (gender == Gender.Male && ageGroup != NPCAgeGroup.Young)
        {
            hairTexture = manHairLib[hairStyleID];
        }
        else if (gender == Gender.Female && ageGroup == NPCAgeGroup.Young)
        {
            hairTexture = girlHairLib[hairStyleID];
        }
        else 
        {
            hairTexture = womanHairLib[hairStyleID];
        }

        // A beard is added only for non-Young males whose beardStyleID is not -1. Any other value
        // must be a valid beardLib index.
        if (gender == Gender.Male && ageGroup != NPCAgeGroup.Young)
        {
            if (beardStyleID != -1)
            {
                hasBeard = true;
                beardTexture = beardLib[beardStyleID];
            }
        }

        Color hairColorTextureColor;
        Color hairColorTextureMultiply;
        // Old men and Old women have their own hair colors. Any other Female uses the young women
        // colors, and everything else, including Young and Adult males, uses the young men colors.
        if (gender == Gender.Male && ageGroup == NPCAgeGroup.Old)
        {
            hairColorTextureColor = hairColorLibrary[hairColorID].oldMenColor;
            hairColorTextureMultiply = hairColorLibrary[hairColorID].oldMenColorMultiply;
        }
        else if (gender == Gender.Female && ageGroup == NPCAgeGroup.Old)
        {
            hairColorTextureColor = hairColorLibrary[hairColorID].oldWomenColor;
            hairColorTextureMultiply = hairColorLibrary[hairColorID].oldWomenColorMultiply;
        }
        else if (gender == Gender.Female)
        {
            hairColorTextureColor = hairColorLibrary[hairColorID].youngWomenColor;
            hairColorTextureMultiply = hairColorLibrary[hairColorID].youngWomenColorMultiply;
        }
        else
        {
            hairColorTextureColor = hairColorLibrary[hairColorID].youngMenColor;
            hairColorTextureMultiply = hairColorLibrary[hairColorID].youngMenColorMultiply;
        }

        //HEAD SLOT
        if (equipments.TryGetValue(EquipmentSlot.Head, out var headSlotEquipment))
        {

            if (headSlotEquipment != null)
            {
                capeTexture = EconomyManager.instance.GetEquipmentTexture(headSlotEquipment, ageGroup, gender);
                headMaskTexture = EconomyManager.instance.GetHeadSlotMak(headSlotEquipment, ageGroup);
                hasCloak = true;
            }
        }

        // -1 means no decoration. An ID past the end of the matching array also leaves the layer
        // off instead of throwing.
        if (decorationID != -1)
        {
            if (ageGroup == NPCAgeGroup.Young)
            {
                if (decorationID < youngDecorations.Length)
                {
                    decorationTexture = youngDecorations[decorationID];
                    hasDecoration = true;
                }
            }
            else
            {
                if (decorationID < adultDecorations.Length)
                {
                    decorationTexture = adultDecorations[decorationID];
                    hasDecoration = true;
                }
            }
        }
        
        
        
        // Colors convert to Vector4 as (r, g, b, a), and the flags become 1 or 0 ints to match the
        // shader struct.
        var npcVisualGenerateData = new CS_NPC_VISUAL_GENERATE_DATA[1]
        {
            new CS_NPC_VISUAL_GENERATE_DATA
            {
                skinToneMultiplyTexture = skinToneMultiply,
                skinToneColorTexture = skinToneColor,
                overlayToneNormalTexture = overlayToneNormal,
                hairColorTextureColor = hairColorTextureColor,
                hairColorTextureMultiply = hairColorTextureMultiply,
                overlayOpacity = overlayOpacity,
                filler = default,
                hasClothes = hasClothes == true ? 1 : 0,
                hasBeard = hasBeard == true ? 1 : 0,
                hasCape = hasCloak == true ? 1 : 0,
                hasDecoration = hasDecoration == true ? 1 : 0
            }
        };
        
        // Must be written before Dispatch, because the kernel reads these values for this NPC
        // only.
        npcVisualComputeBuffer.SetData(npcVisualGenerateData);
        
        // Unused layers get dummyTexture, and the shader's has* flags tell it to ignore them.
        visualComputeShader.SetTexture(0, "bodyTexture", activeBodyTexture);
        visualComputeShader.SetTexture(0, "overlayTexture", overlayBody);
        visualComputeShader.SetTexture(0, "hairTexture", hairTexture);
        visualComputeShader.SetTexture(0, "clothesTexture", hasClothes ? clothesTexture : dummyTexture);
        visualComputeShader.SetTexture(0, "beardTexture", hasBeard ? beardTexture : dummyTexture);
        visualComputeShader.SetTexture(0, "capeTexture", hasCloak ? capeTexture : dummyTexture);
        visualComputeShader.SetTexture(0, "headMaskTexture", hasCloak ? headMaskTexture : dummyTexture);
        visualComputeShader.SetTexture(0, "decorationTexture", hasDecoration ? decorationTexture : dummyTexture);
        
        // These must equal the thread group size that kernel 0 declares. With 1x1, the dispatch is
        // ceil(114/1) x ceil(184/1) = 114 x 184 groups, one per pixel.
        int threadSizeX = 1;
        int threadSizeY = 1;
        
        int groupX = Mathf.CeilToInt((float)textureWidth / threadSizeX);
        int groupY = Mathf.CeilToInt((float)textureHeight / threadSizeY);
        
        visualComputeShader.Dispatch(0, groupX, groupY, 1);
        
        Texture2D tempTex = new Texture2D(textureWidth, textureHeight, TextureFormat.RGBA32, false);
        tempTex.filterMode = FilterMode.Point;

        // Copies the shared render texture into a texture of the same size and compatible 32-bit
        // format. This lets the next call overwrite npcRenderTexture without changing this result.
        Graphics.CopyTexture(npcRenderTexture, tempTex);
        
        return tempTex;
    }
    
    /// <summary>
    /// Both parents must be non-null for any inheritance to happen; with only one, the NPC is
    /// treated as having no family. Steps run in a fixed order: fields from the template, birth
    /// time, equipment, ID, class and work group, personality, stats, then ancestry (which needs
    /// the ID), visuals and finally registration in the database.
    /// </summary>
    public BaseNPC GenerateBaseNPCFromTemplate(BaseNPC parent1, BaseNPC parent2, OrganizationTypeClassification organizationTypeClassification, NPCTemplateData npcTemplateData, bool isNewborn = false)
    {
        bool hasParents = parent1 != null && parent2 != null;
        //LIKES
        BaseNPC npc = new BaseNPC();
        npc.likeMale = npcTemplateData.likeMale;
        npc.likeFemale = npcTemplateData.likeFemale;
        
        bool isSameSex = false;
        if (hasParents)
        {
            // With parents of different sexes, mom is the female one whatever the argument order.
            // With parents of the same sex, parent1 becomes mom and parent2 becomes dad.
            isSameSex = parent1.gender == parent2.gender;
            
            //INHERIT PARENTS
            if (isSameSex == false)
            {
                npc.mom = parent1.gender == Gender.Female ? parent1 : parent2;
                npc.dad = parent1.gender == Gender.Male ? parent1 : parent2;
            }
            else
            {
                npc.mom = parent1;
                npc.dad = parent2;
            }
        }
        //SEX
        npc.gender = npcTemplateData.sexID == 0 ? Gender.Male : Gender.Female;
        //AGE
        npc.ageGroup = (NPCAgeGroup)npcTemplateData.ageGroupID;

        // A newborn of same-sex parents gets a birth time up to one year in the past. Other
        // newborns are born now. Everyone else gets the starting age for their group plus a random
        // part of a year. For example, with a year of 100 s, a starting age of 20 and a world time
        // of 10000, birthTime falls between 7900 and 8000.
        if (isNewborn && isSameSex)
        {
            uint currentTime = GameManager.instance.GetWorldTime();
            uint yearLength = WorldTime.GetYearLengthInSeconds();
            //newborns are between 0-1 year length
            npc.birthTime = currentTime - (uint)UnityEngine.Random.Range(0f, yearLength);
        }
        else if (isNewborn)
        {
            npc.birthTime = GameManager.instance.GetWorldTime();
        }
        else
        {
            uint ageInYears = NPCManager.instance.GetStartingAgeFromAgeGroup(npc.ageGroup);
            npc.birthTime = GameManager.instance.GetWorldTime()
                            - ((WorldTime.GetYearLengthInSeconds() * ageInYears))            //start at that year
                            - (uint)UnityEngine.Random.Range(0f, WorldTime.GetYearLengthInSeconds()); //Start at a random point within that year
        }
        
        //TITLE
        if (npcTemplateData.title != "")
        {
            npc.SetTitle(npcTemplateData.title);
        }
        
        //NAMES
        npc.firstName = (npcTemplateData.forename);
        
        //SKIN
        npc.skinTone = skinToneLibrary[npcTemplateData.skinToneIndex];        
        //HAIR STYLE
        npc.hairStyleID = npcTemplateData.hairStyleIndex;
        //HAIR COLOR
        npc.hairColorID = npcTemplateData.hairColorIndex;
        //BEARD
        npc.beardStyleID = npcTemplateData.beardStyleIndex;
        //DECORATION
        npc.decorationID = npcTemplateData.decorationStyleIndex;
        
        // Each non-None equipment is created and keyed by its definition's slot. Dictionary.Add
        // throws if two template items resolve to the same slot. Only body and head items receive
        // a visual subtype.
        Dictionary<EquipmentSlot, Equipment> newNPCEquipments = new Dictionary<EquipmentSlot, Equipment>();
        //EQUIPMENTS or NECESSITIES
        EquipmentName bodyNameID = (EquipmentName)npcTemplateData.bodyEquipmentID;
        if (bodyNameID != EquipmentName.None)
        {
            var bodyEquipment = EconomyManager.instance.CreateEquipment(bodyNameID);
            newNPCEquipments.Add(bodyEquipment.equipmentDefinition.equipmentSlot, bodyEquipment);
            bodyEquipment.visualSubtype = npcTemplateData.bodyEquipmentStyleIndex;
        }
        
        EquipmentName headNameID = (EquipmentName)npcTemplateData.headEquipmentID;
        if (headNameID != EquipmentName.None)
        {
            var headEquipment = EconomyManager.instance.CreateEquipment(headNameID);
            newNPCEquipments.Add(headEquipment.equipmentDefinition.equipmentSlot, headEquipment);
            headEquipment.visualSubtype = npcTemplateData.headSlotStyleIndex;
        }
        
        EquipmentName leftHandNameID = (EquipmentName)npcTemplateData.lefthandEquipmentID;
        if (leftHandNameID != EquipmentName.None)
        {
            var leftHandEquipment = EconomyManager.instance.CreateEquipment(leftHandNameID);
            newNPCEquipments.Add(leftHandEquipment.equipmentDefinition.equipmentSlot, leftHandEquipment);
        }
        
        EquipmentName rightHandNameID = (EquipmentName)npcTemplateData.righthandEquipmentID;
        if (rightHandNameID != EquipmentName.None)
        {
            var rightHandEquipment = EconomyManager.instance.CreateEquipment(rightHandNameID);
            newNPCEquipments.Add(rightHandEquipment.equipmentDefinition.equipmentSlot, rightHandEquipment);
        }

        // Assigned by indexer, so each new item replaces whatever BaseNPC already holds in that
        // slot.
        foreach (var nation in newNPCEquipments)
        {
            npc.equipments[nation.Key] = nation.Value;
        }

        // The ID must exist before the Ancestry is built below.
        npc.id = NPCManager.instance.baseNPCDB.GetNewID();
        
        npc.SetSocialClassType(organizationTypeClassification.socialClassType);

        npc.SetWorkGroupCategory(organizationTypeClassification.workGroupCategory);
        npc.SetWorkGroupHierarchyType(organizationTypeClassification.workGroupMemberType, false);
        
        // Random.Range(0, 4) gives 0 to 3. For inheritance, the parents' average is
        // integer-divided and then gets -1 or 0, clamped to 0 to 4. For example, parents 3 and 2
        // give an average of 2, so the child gets 1 or 2.
        if (hasParents == false)
        {
            //completely new family: randomize personality
            npc.personalityType = (NPCPersonalityType)UnityEngine.Random.Range(0, 4);
        }
        else
        {
            //inherit personality from parents
            var averagePersonality = ((int)parent1.personalityType + (int)parent2.personalityType) / 2;
            var inheritedMod = UnityEngine.Random.Range(0, 2) - 1;//inherit from parents: -1 or 0 to personality
            int finalPersonality = averagePersonality + inheritedMod;
            if (finalPersonality < 0)
            {
                finalPersonality = 0;
            }
            if (finalPersonality > 4)
            {
                finalPersonality = 4;
            }

            npc.personalityType = (NPCPersonalityType)finalPersonality;
        }

        float ageRatio = (float)npc.GetAgeInYears() / NPCManager.instance.GetAdulthoodStartAge();
        
        // Upper bound for every stat. All three stats are clamped to 1 through this value below.
        int statPoints = GameManager.instance.gameSettings.maxStatPoints;
        
        if (hasParents)
        {
            // Each stat is the truncated parent average minus 2, plus 0 to 2 for STR and DEX, or 0
            // to 4 for INT. Males add 0 to 2 STR and females add 0 to 2 DEX. For example, STR 6
            // and 5 average 5, which gives 3 to 5, and up to 7 with the male bonus.
            npc.STR = (int)((npc.dad.STR + npc.mom.STR) / 2f) - 2 + UnityEngine.Random.Range(0, 3);
            npc.DEX = (int)((npc.dad.DEX + npc.mom.DEX) / 2f) - 2 + UnityEngine.Random.Range(0, 3);
            npc.INT = (int)((npc.dad.INT + npc.mom.INT) / 2f) - 2 + UnityEngine.Random.Range(0, 5);

            if(npc.gender == Gender.Male)
                npc.STR += UnityEngine.Random.Range(0, 3);
            if(npc.gender == Gender.Female)
                npc.DEX += UnityEngine.Random.Range(0, 3);
        }
        else
        {
            // Int Random.Range excludes its maximum. With statPoints 10, STR and DEX are 1 to 5,
            // INT is 1 to 10, and the gender bonus is 0 to 5 before the clamp.
            npc.STR = UnityEngine.Random.Range(1, (int)(statPoints/2f) + 1);
            npc.DEX = UnityEngine.Random.Range(1, (int)(statPoints/2f) + 1);
            npc.INT = UnityEngine.Random.Range(1, statPoints + 1);
            
            if(npc.gender == Gender.Male)
                npc.STR += UnityEngine.Random.Range(0, (int)(statPoints/2f) + 1);
            if(npc.gender == Gender.Female)
                npc.DEX += UnityEngine.Random.Range(0, (int)(statPoints/2f) + 1);
        }

        npc.STR = Mathf.Clamp(npc.STR, 1, statPoints);
        npc.DEX = Mathf.Clamp(npc.DEX, 1, statPoints);
        npc.INT = Mathf.Clamp(npc.INT, 1, statPoints);
        
        //GENETIC STUFF
        //this depends on the NPC ID so
        //do this after ID is assigned
        
        if(hasParents)
        {
            npc.ancestry = new Ancestry(parent1.ancestry, parent2.ancestry, npc.id);
        }
        else
        {
            npc.ancestry = new Ancestry(null, null, npc.id);
        }

        // Visuals are built from the fields set above and use NPCManager's texture library. Only
        // after that is the NPC added to the database under its new ID.
        RefreshBaseNPCVisuals(npc);
        
        NPCManager.instance.baseNPCDB.AddToDB(npc.id, npc);

        return npc;
    }
    
    /// <summary>
    /// The skin tone is matched by asset name. If no entry matches, the error is logged and a
    /// random tone is used, so the restored NPC always has a valid tone.
    /// </summary>
    public BaseNPC RestoreBaseNPC(BaseNPCSaveData saveData)
    {
        BaseNPC restoreNPC = new BaseNPC();
        restoreNPC.id = saveData.id;
        foreach (var skinTone in skinToneLibrary)
        {
            if (skinTone.name == saveData.skinTone)
            {
                restoreNPC.skinTone = skinTone;
                break;
            }
        }

        if (restoreNPC.skinTone == null)
        {
            Logger.LogAllError(saveData.skinTone + " not found");
            restoreNPC.skinTone = skinToneLibrary[UnityEngine.Random.Range(0, skinToneLibrary.Length)];
        }
        restoreNPC.hairColorID = saveData.hairColorID;
        restoreNPC.hairStyleID = saveData.hairStyleID;
        restoreNPC.beardStyleID = saveData.beardStyleID;
        restoreNPC.decorationID = saveData.decorationID;
        restoreNPC.underwearID = saveData.underwearID;

        // Restored items are placed only in slots that the new BaseNPC's equipments already
        // contains. An item whose slot is not already a key is dropped.
        for (int i = 0; i < saveData.equipmentSaveData.Count; i++)
        {
            var equipment = EconomyManager.instance.RestoreEquipment(saveData.equipmentSaveData[i]);
            if (restoreNPC.equipments.ContainsKey(equipment.equipmentDefinition.equipmentSlot))
            {
                restoreNPC.equipments[equipment.equipmentDefinition.equipmentSlot] = equipment;
            }
        }
        
        // MoveNext is called once, so the returned enumerator advances a single step instead of
        // running as a coroutine. Visuals are rebuilt afterwards so they reflect whatever that
        // step restored.
        restoreNPC.LoadSaveData(saveData).MoveNext();

        RefreshBaseNPCVisuals(restoreNPC);
        
        return restoreNPC;
    }

    /// <summary>
    /// This class is not a MonoBehaviour, so its owner must call this itself. CreateNPCVisualsGPU
    /// cannot be used afterwards, because the buffer and render texture it needs have been freed.
    /// </summary>
    public void OnDestroy()
    {
        if(npcVisualComputeBuffer != null)
            npcVisualComputeBuffer.Release();

        if (npcRenderTexture != null)
        {
            npcRenderTexture.Release();
        }
        GameObject.Destroy(dummyTexture);
    }
}
