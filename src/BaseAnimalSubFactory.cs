/*
 * Builds animal data and visuals: at construction it loads animal assets and body textures,
 * sorting the textures into per-animal lists keyed by age group and gender, and sets up one
 * reusable render texture plus an alpha-only black texture per animal kind. Generating or
 * restoring a BaseAnimal picks stats, age, gender, variation and equipment, then renders its
 * spritesheet, compositing worn body equipment on the GPU, and slices it into named idle, walk and
 * eat clips. The per-kind render textures are shared scratch space, so each dispatch result must
 * be copied out before the next dispatch for that kind. OnDestroy frees them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BaseAnimalSubFactory {
    private AnimalTextures[] animalTextures;
    /// <summary>
    /// Shift in pixels for the riding-mask strips of sideways rows in CreateAnimationClipsForNPC;
    /// public and static, so changing it affects every later call.
    /// </summary>
    public static int riderSidewaysXOffsetInPixels = 10;
    /// <summary>
    /// Vertical start offset into the riding mask for each row strip, also trimmed from the last
    /// row's strip height.
    /// </summary>
    public static int riderYOffsetInPixels = 15;
    public Dictionary<AnimalName, AnimalAsset> animalAssets;
    /// <summary>
    /// For each animal kind, the distinct resources from its asset's feederFillConsumption;
    /// duplicates collapse in the set.
    /// </summary>
    public Dictionary<AnimalName, HashSet<ResourceName>> animalFeederResourceSet;
    private Texture2D ridingMaskMale;
    private Texture2D ridingMaskFemale;

    // the number of sets in an animal spritesheet
    const int numSpriteX = 3;

    // the number of angles in an animal spritesheet
    const int numSpriteY = 8;

    private ComputeShader visualComputeShader;

    /// <summary>
    /// One render texture per animal kind, written by compute kernels and then copied out; every
    /// animal of that kind reuses it.
    /// </summary>
    private Dictionary<AnimalName, RenderTexture> renderTextureDict;

    /// <summary>
    /// Per kind, the result of the constructor's blackout pass, sized like the sheet with alpha
    /// kept; CreateAnimationClipsForNPC copies it before drawing a mask on it.
    /// </summary>
    private Dictionary<AnimalName, Texture2D> blackTextureDict;

    public BaseAnimalSubFactory(ComputeShader visualComputeShader) {
        this.visualComputeShader = visualComputeShader;
        // Both parse steps must run first, because the render-texture loop below iterates
        // animalAssets.
        ParseAnimalTextures();
        ParseAnimalAssets();

        // initialize render texture dict
        renderTextureDict = new Dictionary<AnimalName, RenderTexture>();
        blackTextureDict = new Dictionary<AnimalName, Texture2D>();
        // initialize all the render textures
        foreach (KeyValuePair<AnimalName, AnimalAsset> kvp in animalAssets) {
            Vector2Int textureRes = kvp.Value.textureGridResolution;
            int width = textureRes.x * numSpriteX;
            // A sheet is three columns by eight rows of cells; e.g. a 32×32 cell gives a 96×256
            // texture.
            int height = textureRes.y * numSpriteY;

            RenderTexture rt = new RenderTexture(width, height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
            // Random write must be enabled before Create so compute kernels can write into the
            // texture.
            rt.enableRandomWrite = true;
            rt.Create();
            renderTextureDict.Add(kvp.Key, rt);
            visualComputeShader.SetTexture(3, "npcVisualOutputTexture", rt);

            // blackout RGB but keep alpha channel for all textures
            int threadGroupsX = 1;
            int threadGroupsY = 1;

            // With one as the divisor, the group counts equal the texture size in pixels, e.g. 96
            // by 256 groups.
            int groupX = Mathf.CeilToInt(width / (float)threadGroupsX);
            int groupY = Mathf.CeilToInt(height / (float)threadGroupsY);

            visualComputeShader.Dispatch(3, groupX, groupY, 1);

            Texture2D copiedBlackTexture = new Texture2D(width, height, TextureFormat.RGBA32, false);
            copiedBlackTexture.filterMode = FilterMode.Point;
            // Copying into a separate Texture2D keeps the result once later dispatches overwrite
            // rt.
            Graphics.CopyTexture(rt, copiedBlackTexture);
            blackTextureDict.Add(kvp.Key, copiedBlackTexture);
        }

        ridingMaskMale = Resources.Load<Texture2D>("Textures/NPC/RidingMask/RidingMask_male");
        ridingMaskFemale = Resources.Load<Texture2D>("Textures/NPC/RidingMask/RidingMask_female");
    }


    private void AddToAtlas(AnimalName animalName, AnimalAgeGroup animalAgeGroup, Gender gender, string variantName, Texture2D texture) {
        List<Texture2D> texturesToRecolor;
        // Lists are created on first use, so a key exists only when at least one texture matched
        // it; textures are appended, so an index reflects load order.
        if (!animalTextures[(int)animalName].texturesAtlas.TryGetValue((animalAgeGroup, gender), out texturesToRecolor)) {
            texturesToRecolor = new List<Texture2D>();
            animalTextures[(int)animalName].texturesAtlas.Add((animalAgeGroup, gender), texturesToRecolor);
        }
        texturesToRecolor.Add(texture);
    }


    private static string Capitalize(string input) {
        // Enum.TryParse is case-sensitive by default, so the first character is upper-cased; e.g.
        // "sheep" becomes "Sheep" while the rest stays as written.
        if (input.Length == 0)
            return "";

        if (input.Length == 1)
            return input.First().ToString().ToUpper();

        return input.First().ToString().ToUpper() + input.Substring(1);
    }

    private void ParseAnimalAssets() {
        AnimalAsset[] animalAssetArray = Resources.LoadAll<AnimalAsset>("ScriptableObjects/Animals/");
        animalAssets = new Dictionary<AnimalName, AnimalAsset>();
        foreach (AnimalAsset animalAsset in animalAssetArray) {
            // Dictionary.Add throws if two assets share an animalName.
            animalAssets.Add(animalAsset.animalName, animalAsset);
        }
        animalFeederResourceSet = new Dictionary<AnimalName, HashSet<ResourceName>>();
        foreach (KeyValuePair<AnimalName, AnimalAsset> kvp in animalAssets) {
            animalFeederResourceSet.Add(kvp.Key, new HashSet<ResourceName>(kvp.Value.feederFillConsumption));
        }
    }

    /// <summary>
    /// Goes over all textures in Textures/Animals/Body and selects the needed ones for animalTextures, instantiates a new AnimalTextures object and populates it
    /// </summary>

    /// Example: Sheep_Adult_Male_1.png should be in texturesAtlas[(Adult, Male)][1]
    /// Example: Sheep_Adult_All_1.png should be in texturesAtlas[(Adult, Male)][1] and [(Adult, Female)][1]
    private void ParseAnimalTextures() {
        // One slot per AnimalName, indexed by the enum cast to int, so this relies on its values
        // running from zero without gaps.
        animalTextures = new AnimalTextures[System.Enum.GetNames(typeof(AnimalName)).Length];
        for (int i = 0; i < animalTextures.Length; i++) {
            animalTextures[i] = new AnimalTextures();
            animalTextures[i].texturesAtlas = new Dictionary<(AnimalAgeGroup, Gender), List<Texture2D>>();
        }

        Texture2D[] textureArray = Resources.LoadAll<Texture2D>("Textures/Animals/Body/");
        for (int i = 0; i < textureArray.Length; i++) {
            // A usable name has exactly four underscore-separated parts, e.g. Sheep_Adult_All_1
            // gives animal, age group, gender and variant; anything else is skipped.
            string[] tokens = textureArray[i].name.Split('_', System.StringSplitOptions.None);
            if (tokens.Length != 4) {
                continue;
            }

            if (!System.Enum.TryParse(Capitalize(tokens[0]), out AnimalName animalName)) {
                continue;
            }

            bool forAll = false;
            // A token that fails to parse but reads "all" in any case becomes a wildcard; any
            // other failure skips the texture.
            if (!System.Enum.TryParse(Capitalize(tokens[1]), out AnimalAgeGroup animalAgeGroup)) {
                if (tokens[1].ToLower().Equals("all")) {
                    forAll = true;
                }
                else {
                    continue;
                }
            }

            bool forGenderAll = false;
            if (!System.Enum.TryParse(Capitalize(tokens[2]), out Gender animalGender)) {
                if (tokens[2].ToLower().Equals("all")) {
                    forGenderAll = true;
                }
                else {
                    continue;
                }
            }
            
            // if forAll is false then assign everything directly
            if (forAll) {
                // if slot for both genders is needed assign to all gender combinations
                if (forGenderAll) {
                    // With both wildcards the texture joins the list of every gender and age group
                    // pair, again casting loop counters straight to the enums.
                    for (int j = 0; j < System.Enum.GetNames(typeof(Gender)).Length; j++) {
                        for (int k = 0; k < System.Enum.GetNames(typeof(AnimalAgeGroup)).Length; k++) {
                            AddToAtlas(animalName, (AnimalAgeGroup)k, (Gender)j, tokens[3], textureArray[i]);
                        }
                    }
                }
                else {
                    // else assign to all age groups
                    for (int j = 0; j < System.Enum.GetNames(typeof(AnimalAgeGroup)).Length; j++) {
                        AddToAtlas(animalName, (AnimalAgeGroup)j, animalGender, tokens[3], textureArray[i]);
                    }
                }
            }
            else {
                // if slot for both genders is needed just assign to the correct age group
                if (forGenderAll) {
                    for (int j = 0; j < System.Enum.GetNames(typeof(AnimalAgeGroup)).Length; j++) {
                        AddToAtlas(animalName, animalAgeGroup, (Gender)j, tokens[3], textureArray[i]);
                    }
                }
                else {
                    AddToAtlas(animalName, animalAgeGroup, animalGender, tokens[3], textureArray[i]);
                }
            }
        }
    }

    /// <summary>
    /// Expects 
    ///     0, 1, 2
    /// Sprite. Will generate 
    ///     0, 1, 0, 2
    /// </summary>
    /// <param name="sprites"></param>
    /// <returns></returns>
    private Sprite[] GenerateWalkingKeyFrames(Sprite[] sprites) {
        // Needs at least three sprites; the first serves as the resting frame between the two
        // steps.
        return new Sprite[] {
            sprites[0],
            sprites[1],
            sprites[0],
            sprites[2]
        };
    }

    /// <summary>
    /// Expects 
    ///     0, 1, 2
    /// Sprite. Will generate 
    ///     0
    ///     1, 2 repeated 10 times
    /// </summary>
    /// <param name="sprites"></param>
    /// <returns></returns>
    private Sprite[] GeneratEatingKeyFrames(Sprite[] sprites) {
        int eatTimes = 10;
        // One lead-in frame plus ten pairs gives 21 frames, about 4.2 seconds per loop at 5 frames
        // per second.
        Sprite[] eatingKeyFrames = new Sprite[1 + eatTimes * 2];
        eatingKeyFrames[0] = sprites[0];
        for (int i = 0; i < eatTimes; i++) {
            eatingKeyFrames[1 + 2 * i] = sprites[1];
            eatingKeyFrames[2 + 2 * i] = sprites[2];
        }

        return eatingKeyFrames;
    }

    private SpritesheetAnimation CreateIdleAnimation(Sprite sprite) {
        SpritesheetAnimation animation = (SpritesheetAnimation)ScriptableObject.CreateInstance(typeof(SpritesheetAnimation));
        animation.loopAnimation = false;
        // A single non-looping frame, so the frame rate is zero.
        animation.framesPerSecond = 0;
        animation.keyFrames = new Sprite[] { sprite };
        return animation;
    }

    private SpritesheetAnimation CreateWalkingAnimation(Sprite[] sprites) {
        SpritesheetAnimation animation = (SpritesheetAnimation)ScriptableObject.CreateInstance(typeof(SpritesheetAnimation));
        animation.loopAnimation = true;
        animation.framesPerSecond = 5;
        animation.keyFrames = GenerateWalkingKeyFrames(sprites);
        return animation;
    }

    private SpritesheetAnimation CreateEatingAnimation(Sprite[] sprites) {
        SpritesheetAnimation animation = (SpritesheetAnimation)ScriptableObject.CreateInstance(typeof(SpritesheetAnimation));
        animation.loopAnimation = true;
        animation.framesPerSecond = 5;
        animation.keyFrames = GeneratEatingKeyFrames(sprites);
        return animation;
    }

    public void CreateAnimalVisuals(BaseAnimal baseAnimal) {
        Vector2Int textureGridRes = animalAssets[baseAnimal.animalName].textureGridResolution;
        int width = textureGridRes.x * numSpriteX;
        int height = textureGridRes.y * numSpriteY;

        Texture2D initialTexture = null;
        // A stored variation in range picks that texture; anything else, including -1, picks one
        // at random; a missing or empty list leaves it null.
        if (animalTextures[(int)baseAnimal.animalName].texturesAtlas.TryGetValue((baseAnimal.animalAgeGroup, baseAnimal.gender), out List<Texture2D> list)) {
            if (baseAnimal.visualVariation > -1 && baseAnimal.visualVariation < list.Count) {
                initialTexture = list[baseAnimal.visualVariation];
            }
            else if (list.Count != 0) {
                initialTexture = list[Random.Range(0, list.Count)];
            }
        }

        if (initialTexture == null) {
            // Without a texture the animal keeps whatever visuals it had.
            return;
        }

        Texture2D solidifiedTexture;

        solidifiedTexture = new Texture2D(width, height, TextureFormat.RGBA32, false);
        solidifiedTexture.filterMode = FilterMode.Point;

        // need to solidify by copying using compute shader
        if (baseAnimal.equipments[EquipmentSlot.Body] != null) {
            // Worn body equipment is composited by kernel 2 into this kind's shared render
            // texture, then copied into solidifiedTexture.
            Texture2D equipmentTexture = EconomyManager.instance.GetEquipmentTexture(baseAnimal.equipments[EquipmentSlot.Body], baseAnimal);

			visualComputeShader.SetTexture(2, "baseTexture", initialTexture);
			visualComputeShader.SetTexture(2, "animalEquipmentTexture", equipmentTexture);
			visualComputeShader.SetTexture(2, "npcVisualOutputTexture", renderTextureDict[baseAnimal.animalName]);

			// Set the texture size and group size
			int threadGroupsX = 1;
			int threadGroupsY = 1;

			int groupX = Mathf.CeilToInt(width / (float)threadGroupsX);
			int groupY = Mathf.CeilToInt(height / (float)threadGroupsY);

			visualComputeShader.Dispatch(2, groupX, groupY, 1);

			// copy rendertexture result back to texture2d
			Graphics.CopyTexture(renderTextureDict[baseAnimal.animalName], solidifiedTexture);
		}
        else {
            // Without equipment the chosen texture is copied (mip 0, element 0), so the animal
            // gets its own texture rather than the atlas entry.
            Graphics.CopyTexture(initialTexture, 0, 0, solidifiedTexture, 0, 0);
		}

        Dictionary<string, SpritesheetAnimation> animSheet = CreateAnimationClips(solidifiedTexture, baseAnimal.animalName);
        AnimalManager.instance.animalTextureLibrary.UpdateTexturesForAnimal(baseAnimal, solidifiedTexture);

        // The first idle-left frame is passed as the starting sprite; the active animal, if any,
        // refreshes after the base is updated.
        baseAnimal.UpdateVisuals(animSheet, animSheet[AnimalAnimStates.IdleLeft.ToString()].keyFrames[0]);
		baseAnimal.activeAnimal?.UpdateVisuals();
	}

    private void CopyTextureArea(Texture source, Texture destination, Vector2Int textureGridRes, int sourceX, int sourceY, int destX, int destY) {
        // Offsets are in whole cells, multiplied by cell size; no row flip is applied here, unlike
        // CreateAnimalSprite, which counts rows from the top.
        Graphics.CopyTexture(source,
            0, 0, sourceX * textureGridRes.x, sourceY * textureGridRes.y, textureGridRes.x, textureGridRes.y,
            destination,
            0, 0, destX * textureGridRes.x, destY * textureGridRes.y
            );
    }

    /// <summary>
    /// Given a texture that doesn't have riding sprites, generate a new texture that includes riding sprites and return it together with all animation clips
    /// </summary>
    /// <param name="texture"></param>
    /// <returns></returns>
    public Dictionary<string, SpritesheetAnimation> CreateAnimationClipsForNPC(Texture2D texture, AnimalName animalName, bool isFemale, out Texture2D outTexture) {
        Vector2Int textureGridRes = animalAssets[animalName].textureGridResolution;
        int width = textureGridRes.x * numSpriteX;
        int height = textureGridRes.y * numSpriteY;

        Texture2D modifiedTexture = new Texture2D(width, height, TextureFormat.RGBA32, false);
        modifiedTexture.filterMode = FilterMode.Point;

        // Each destination row gets one source cell in all three columns, so the rider frames are
        // static: cells (0,0), (2,2), (2,1) and (0,3) fill rows 0, 1, 2 and 3, and rows 4 to 7
        // repeat them.
        CopyTextureArea(texture, modifiedTexture, textureGridRes, 0, 0, 0, 0);
        CopyTextureArea(texture, modifiedTexture, textureGridRes, 0, 0, 1, 0);
        CopyTextureArea(texture, modifiedTexture, textureGridRes, 0, 0, 2, 0);
        CopyTextureArea(texture, modifiedTexture, textureGridRes, 0, 0, 0, 4);
        CopyTextureArea(texture, modifiedTexture, textureGridRes, 0, 0, 1, 4);
        CopyTextureArea(texture, modifiedTexture, textureGridRes, 0, 0, 2, 4);

        CopyTextureArea(texture, modifiedTexture, textureGridRes, 2, 2, 0, 1);
        CopyTextureArea(texture, modifiedTexture, textureGridRes, 2, 2, 1, 1);
        CopyTextureArea(texture, modifiedTexture, textureGridRes, 2, 2, 2, 1);
        CopyTextureArea(texture, modifiedTexture, textureGridRes, 2, 2, 0, 5);
        CopyTextureArea(texture, modifiedTexture, textureGridRes, 2, 2, 1, 5);
        CopyTextureArea(texture, modifiedTexture, textureGridRes, 2, 2, 2, 5);

        CopyTextureArea(texture, modifiedTexture, textureGridRes, 2, 1, 0, 2);
        CopyTextureArea(texture, modifiedTexture, textureGridRes, 2, 1, 1, 2);
        CopyTextureArea(texture, modifiedTexture, textureGridRes, 2, 1, 2, 2);
        CopyTextureArea(texture, modifiedTexture, textureGridRes, 2, 1, 0, 6);
        CopyTextureArea(texture, modifiedTexture, textureGridRes, 2, 1, 1, 6);
        CopyTextureArea(texture, modifiedTexture, textureGridRes, 2, 1, 2, 6);

        CopyTextureArea(texture, modifiedTexture, textureGridRes, 0, 3, 0, 3);
        CopyTextureArea(texture, modifiedTexture, textureGridRes, 0, 3, 1, 3);
        CopyTextureArea(texture, modifiedTexture, textureGridRes, 0, 3, 2, 3);
        CopyTextureArea(texture, modifiedTexture, textureGridRes, 0, 3, 0, 7);
        CopyTextureArea(texture, modifiedTexture, textureGridRes, 0, 3, 1, 7);
        CopyTextureArea(texture, modifiedTexture, textureGridRes, 0, 3, 2, 7);

        Texture2D copiedBlackTexture = new Texture2D(width, height, TextureFormat.RGBA32, false);
        copiedBlackTexture.filterMode = FilterMode.Point;
        // A fresh copy is drawn on, so the shared black texture in blackTextureDict stays
        // untouched.
        Graphics.CopyTexture(blackTextureDict[animalName], copiedBlackTexture);

        Texture2D ridingMask;
        
        if (isFemale) {
            ridingMask = ridingMaskFemale;
        }
        else {
            ridingMask = ridingMaskMale;
        }

        // Draw mask onto copiedBlackTexture
        for (int i = 0; i < numSpriteY; i++) {
            // Each row copies a strip one cell tall from the mask, starting riderYOffsetInPixels
            // above the row's own position; rows with i % 4 of 1 shift the source right by the
            // sideways offset, rows of 2 shift the destination right, and both shrink the width by
            // that amount.
            int sourceOffsetX = 0, destOffsetX = 0;
            int w = width;
            int sourceOffsetY = textureGridRes.y;

            if (i % 4 == 1) {
                sourceOffsetX = riderSidewaysXOffsetInPixels;
                w -= riderSidewaysXOffsetInPixels;
            } else if (i % 4 == 2) {
                destOffsetX = riderSidewaysXOffsetInPixels;
                w -= riderSidewaysXOffsetInPixels;
            }
            else if(i == 7) {
                // Only row 7 gets this trim (7 % 4 is 3); with 32-pixel cells its strip starts at
                // 15 + 224 = 239 and is 17 tall, ending at 256, eight cells up.
                sourceOffsetY -= riderYOffsetInPixels;
            }


            Graphics.CopyTexture(
                ridingMask,
                0, 0,
                sourceOffsetX, riderYOffsetInPixels + textureGridRes.y * i,
                w, sourceOffsetY,
                copiedBlackTexture,
                0, 0,
                destOffsetX, textureGridRes.y * i
                );
        }

        int threadGroupsX = 1;
        int threadGroupsY = 1;
        int groupX = Mathf.CeilToInt(width / (float)threadGroupsX);
        int groupY = Mathf.CeilToInt(height / (float)threadGroupsY);

        visualComputeShader.SetTexture(1, "baseTexture", modifiedTexture);
        visualComputeShader.SetTexture(1, "animalMaskTexture", copiedBlackTexture);
        visualComputeShader.SetTexture(1, "npcVisualOutputTexture", renderTextureDict[animalName]);

        // Kernel 1 combines the rebuilt sheet with the mask into the shared render texture, and
        // the copy below replaces modifiedTexture's contents with the result.
        visualComputeShader.Dispatch(1, groupX, groupY, 1);

        // copy rendertexture result back to texture2d

        Graphics.CopyTexture(renderTextureDict[animalName], modifiedTexture);

        Dictionary<string, SpritesheetAnimation> animSheet = CreateAnimationClips(modifiedTexture, AnimalName.Horse); // generic animation name to assign to AnimalInteractable
        // The mask copy is only needed for the dispatch; outTexture goes to the caller, who then
        // owns it.
        UnityEngine.Object.Destroy(copiedBlackTexture);
        outTexture = modifiedTexture;
        return animSheet;
    }


    private Sprite CreateAnimalSprite(Texture2D texture, Vector2Int textureGridRes, int x, int y) {
        // Row y counts from the top (texture row numSpriteY - y - 1, so y = 0 is the highest
        // band); the pivot is centred horizontally and 16 pixels up from the cell's bottom, e.g.
        // 0.5 with 32-pixel cells.
        return Sprite.Create(
            texture, 
            new Rect(
                textureGridRes.x * x, 
                textureGridRes.y * (numSpriteY - y - 1), 
                textureGridRes.x, 
                textureGridRes.y
                ), 
            new Vector2(0.5f, 16f / textureGridRes.y), 
            32f // this denotes the size of a pixel when in world space. Increase to increase game size
            );
    }

    /// <summary>
    /// Produces twelve clips keyed by AnimalAnimStates names as strings: idle from the first column
    /// of rows 0 to 3, walk from those rows, eat from rows 4 to 7; CreateAnimalVisuals reads
    /// IdleLeft by this key.
    /// </summary>
    private Dictionary<string, SpritesheetAnimation> CreateAnimationClips(Texture2D texture, AnimalName animalName) {
        Vector2Int textureGridRes = animalAssets[animalName].textureGridResolution;
        Sprite[][] sheet = new Sprite[numSpriteY][];
        for (int i = 0; i < numSpriteY; i++) {
            sheet[i] = new Sprite[numSpriteX];
            for (int j = 0; j < numSpriteX; j++) {
                sheet[i][j] = CreateAnimalSprite(texture, textureGridRes, j, i);
            }
        }

        // manually precompute this part because of the length and complexity, sue me
        Dictionary<string, SpritesheetAnimation> anims = new Dictionary<string, SpritesheetAnimation>();

        // idle
        anims.Add(AnimalAnimStates.IdleFront.ToString(), CreateIdleAnimation(sheet[0][0]));
        anims.Add(AnimalAnimStates.IdleRight.ToString(), CreateIdleAnimation(sheet[1][0]));
        anims.Add(AnimalAnimStates.IdleLeft.ToString(), CreateIdleAnimation(sheet[2][0]));
        anims.Add(AnimalAnimStates.IdleBack.ToString(), CreateIdleAnimation(sheet[3][0]));

        // walk
        anims.Add(AnimalAnimStates.WalkFront.ToString(), CreateWalkingAnimation(sheet[0]));
        anims.Add(AnimalAnimStates.WalkRight.ToString(), CreateWalkingAnimation(sheet[1]));
        anims.Add(AnimalAnimStates.WalkLeft.ToString(), CreateWalkingAnimation(sheet[2]));
        anims.Add(AnimalAnimStates.WalkBack.ToString(), CreateWalkingAnimation(sheet[3]));

        // eat
        anims.Add(AnimalAnimStates.EatFront.ToString(), CreateEatingAnimation(sheet[4]));
        anims.Add(AnimalAnimStates.EatRight.ToString(), CreateEatingAnimation(sheet[5]));
        anims.Add(AnimalAnimStates.EatLeft.ToString(), CreateEatingAnimation(sheet[6]));
        anims.Add(AnimalAnimStates.EatBack.ToString(), CreateEatingAnimation(sheet[7]));

        return anims;
    }

    /// <summary>
    /// Method that actually rolls the random values on the active animal
    /// Since it has to compute itself, NPCFactory has to call it
    /// </summary>
    public void RandomizeStats(BaseAnimal activeAnimal, AnimalName animalName) {
        // Adds one to each upper bound, which makes the maximum reachable when the bounds are
        // integers, since Unity's integer Random.Range excludes its max.
        activeAnimal.STR = Random.Range(animalAssets[animalName].minMaxSTR.x, animalAssets[animalName].minMaxSTR.y + 1);
        activeAnimal.DEX = Random.Range(animalAssets[animalName].minMaxDEX.x, animalAssets[animalName].minMaxDEX.y + 1);
        activeAnimal.INT = Random.Range(animalAssets[animalName].minMaxINT.x, animalAssets[animalName].minMaxINT.y + 1);
    }

    public BaseAnimal GenerateRandomBaseAnimal(BaseAnimal mother, BaseAnimal father, AnimalName animalName, int animalAgeGroupInt, int genderInt, bool newBirth, bool withHumanEquipment, bool limitAgeBelowOnlyButchering) {
        // The ID is drawn at the start but the animal is added to the database only at the end,
        // after visuals and ancestry are set.
        BaseAnimal baseAnimal = new BaseAnimal();

        // register as DB member
        baseAnimal.id = AnimalManager.instance.baseAnimalDB.GetNewID();

        baseAnimal.animalName = animalName;

        // get AnimalAsset
        baseAnimal.animalAsset = animalAssets[animalName];

        // If random was chosen, determine life stage
        if (animalAgeGroupInt == -1) {
            int randomInt = Random.Range(0, 2);
            // -1 means random: Random.Range(0, 2) yields 0 or 1, giving Adult or Kid with equal
            // odds.
            animalAgeGroupInt = randomInt == 0 ? (int)AnimalAgeGroup.Adult : (int)AnimalAgeGroup.Kid;
        }
        baseAnimal.animalAgeGroup = (AnimalAgeGroup)animalAgeGroupInt;

        // Randomize stats
        RandomizeStats(baseAnimal, animalName);

        // determine existence time
        if (newBirth) {
            baseAnimal.birthTime = GameManager.instance.GetWorldTime();
        }
        else {
            // With the butchering limit the cap in years is the season count divided by
            // seasonsInYear, minus one; e.g. 12 seasons at 4 per year gives 2. Otherwise the
            // asset's maxAge is used.
            uint maxAge = limitAgeBelowOnlyButchering ? baseAnimal.animalAsset.ageOnlySoldForButcheringInSeasons / WorldTime.seasonsInYear - 1 : baseAnimal.animalAsset.maxAge;
            switch (baseAnimal.animalAgeGroup) {
                case AnimalAgeGroup.Kid:
                    // Kids get a random age between zero and the adult threshold, adults between
                    // that threshold and the cap in years; the float age in seconds is cast to
                    // uint and subtracted from the current world time.
                    baseAnimal.birthTime = GameManager.instance.GetWorldTime() - (uint)Random.Range(0f, WorldTime.GetSeasonLengthInSeconds() * baseAnimal.animalAsset.ageAdultThresholdInSeasons);
                    // set birth time to be adult threshold - current time
                    break;
                case AnimalAgeGroup.Adult:
                    baseAnimal.birthTime = GameManager.instance.GetWorldTime() - (uint)Random.Range(
                        WorldTime.GetSeasonLengthInSeconds() * baseAnimal.animalAsset.ageAdultThresholdInSeasons,
                        WorldTime.GetYearLengthInSeconds() * maxAge
                        );
                    // set birth time to be death time - current time
                    break;
            }
        }
        if (genderInt == -1) {
            // -1 means random; 0 or 1 is cast straight to Gender.
            genderInt = Random.Range(0, 2);
        }
        baseAnimal.gender = (Gender)genderInt;

        // Set visual variation
        if (mother != null) {
            int fatherVariation = -1;
            if (father != null) {
                fatherVariation = father.visualVariation;
            }
            // Half the time the mother's variation, otherwise the father's; a missing father gives
            // -1, which CreateAnimalVisuals treats as out of range and renders with a random
            // texture.
            baseAnimal.visualVariation = Random.Range(0, 2) == 0 ? mother.visualVariation : fatherVariation;
        }
        else {
            // Set visual variation according to texture atlas
            if (animalTextures[(int)baseAnimal.animalName].texturesAtlas.TryGetValue((baseAnimal.animalAgeGroup, baseAnimal.gender), out List<Texture2D> list)) {
                // Without a mother, an index into the matching atlas list is drawn; if no list
                // exists the field keeps its default.
                baseAnimal.visualVariation = Random.Range(0, list.Count);
            }
        }

        // Equipment is set before CreateAnimalVisuals below so a body item can be composited into
        // the texture.
        if (animalName == AnimalName.Sheep) {
            Equipment newEquipment = EconomyManager.instance.CreateEquipment(EquipmentName.SheepWool);
            // The wool's visual subtype tracks the body variation; RestoreBaseAnimal reapplies
            // this on load.
            newEquipment.visualSubtype = baseAnimal.visualVariation;
            baseAnimal.equipments[EquipmentSlot.Body] = newEquipment;
        }
        else if (animalName == AnimalName.Horse && baseAnimal.animalAgeGroup == AnimalAgeGroup.Adult & withHumanEquipment) {
            baseAnimal.equipments[EquipmentSlot.Body] = EconomyManager.instance.CreateEquipment(EquipmentName.HorseSaddle);
            baseAnimal.equipments[EquipmentSlot.Feet] = EconomyManager.instance.CreateEquipment(EquipmentName.Horseshoe);
        }

        // Create Visuals
        CreateAnimalVisuals(baseAnimal);

        // if mother not null, init and link ancestry
        if (mother != null) {
            (baseAnimal.parents).Add(mother);
            (mother.children).Add(baseAnimal);
            // A father is linked only when a mother is given; with no mother the animal starts a
            // fresh ancestry even if a father was passed.
            Ancestry fatherAncestry = null;
            if (father != null) {
                fatherAncestry = father.ancestry;
                baseAnimal.parents.Add(father);
                father.children.Add(baseAnimal);
            }
            baseAnimal.ancestry = new Ancestry(mother.ancestry, fatherAncestry, baseAnimal.id);
        }
        else {
            baseAnimal.ancestry = new Ancestry(null, null, baseAnimal.id);
        }

        AnimalManager.instance.baseAnimalDB.AddToDB(baseAnimal.id, baseAnimal);

        return baseAnimal;
    }

    public BaseAnimal RestoreBaseAnimal(BaseAnimalSaveData saveData) {

        BaseAnimal baseAnimal = new BaseAnimal();
        baseAnimal.id = saveData.id;
        // The asset must be set before LoadSaveData; the saved name passes through the version
        // patch helper before the lookup.
        baseAnimal.animalAsset = animalAssets[VersionPatchUtilities.LoadAnimalNameValue(saveData.animalName)];

        // MoveNext runs the load routine only up to its first yield.
        baseAnimal.LoadSaveData(saveData).MoveNext();

        for (int i = 0; i < saveData.equipmentSaveData.Count; i++) {
            Equipment restoredEquipment = EconomyManager.instance.RestoreEquipment(saveData.equipmentSaveData[i]);
            // Null restores are skipped, and an item whose slot is not already a key in equipments
            // is dropped.
            if (restoredEquipment != null) {
                if (restoredEquipment.equipmentDefinition.equipmentName == EquipmentName.SheepWool) {
                    // visual subtype is based on which variant they are, so in order to support older
                    // savefile version we have to always set it to match their visualVariation
                    restoredEquipment.visualSubtype = baseAnimal.visualVariation;
                }
                if (baseAnimal.equipments.ContainsKey(restoredEquipment.equipmentDefinition.equipmentSlot)) {
                    baseAnimal.equipments[restoredEquipment.equipmentDefinition.equipmentSlot] = restoredEquipment;
                }
            }
        }

        // generate visuals before returning
        CreateAnimalVisuals(baseAnimal);

        return baseAnimal;
    }

    /// <summary>
    /// Being a plain class, Unity does not call this itself; the owner must. Both dictionaries end
    /// up empty, so the factory cannot render afterwards.
    /// </summary>
    public void OnDestroy() {
		// clear render textures
		foreach (KeyValuePair<AnimalName, RenderTexture> kvp in renderTextureDict) {
			if (kvp.Value != null) {
				kvp.Value.Release();
			}
		}
        foreach (KeyValuePair<AnimalName, Texture2D> kvp in blackTextureDict) {
			if (kvp.Value != null) {
				UnityEngine.Object.Destroy(kvp.Value);
			}
		}
        blackTextureDict.Clear();
        renderTextureDict.Clear();
	}
}
