/*
 * Holds the equipment catalogue and the texture sets used to draw equipment on NPCs and animals.
 * The constructor loads the NPC texture libraries from Resources and indexes animal equipment
 * textures by parsing their file names. It also builds lookups from equipment name and from
 * resource name to EquipmentDefinition, plus the highest-defence definition per slot.
 * CreateEquipment hands out ids from a running counter, while RestoreEquipment rebuilds items with
 * their saved id. An Equipment's visualSubtype is an index into whichever texture list applies.
 * The texture getters pick a random index when it is unset or out of range and write it back onto
 * the item, so later lookups return the same texture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EquipmentFactory
{
    private Dictionary<EquipmentName, EquipmentDefinition> equipmentDefinitionLib = null;
    private Dictionary<ResourceName, EquipmentDefinition> equipmentResourceDefinitionLib = null;
    private Dictionary<EquipmentSlot, EquipmentDefinition> bestDefenceEquipmentForSlot = null;

    /// <summary>
    /// Next id that CreateEquipment will hand out; only the getter, the setter and CreateEquipment
    /// touch it, and RestoreEquipment leaves it alone.
    /// </summary>
    private int equipmentIDCounter = 0;

    //20250427 add an extra folder level to distinguish childrend and adult capes
    public static string childrenCapesLibPath = "Textures/NPC/Equipment/Capes/Children/";
    public static string adultCapesLibPath = "Textures/NPC/Equipment/Capes/Adults/";

    //20251024 add mask
    public static string childrenCapesMaskLibPath = "Textures/NPC/Equipment/Capes/ChildrenMasks/";
    public static string adultCapesMaskLibPath = "Textures/NPC/Equipment/Capes/AdultsMasks/";

    /// <summary>
    /// Paths are relative to a Resources folder, as Resources.Load and LoadAll expect; the helmet
    /// mask path names a single asset rather than a folder.
    /// </summary>
    public static string helmetLibPath = "Textures/NPC/Equipment/Helmet/Helmet/";

    //20251024 add mask
    public static string helmetMaskPath = "Textures/NPC/Equipment/Helmet/HelmetMask/HelmetMask";


    public static string boyClothesLibPath = "Textures/NPC/Equipment/Clothes/Boys/";
    public static string girlClothesLibPath = "Textures/NPC/Equipment/Clothes/Girls/";
    public static string manClothesLibPath = "Textures/NPC/Equipment/Clothes/Men/";
    public static string womanClothesLibPath = "Textures/NPC/Equipment/Clothes/Women/";

    public static string boyFineClothesLibPath = "Textures/NPC/Equipment/FineClothes/Boys/";
    public static string girlFineClothesLibPath = "Textures/NPC/Equipment/FineClothes/Girls/";
    public static string manFineClothesLibPath = "Textures/NPC/Equipment/FineClothes/Men/";
    public static string womanFineClothesLibPath = "Textures/NPC/Equipment/FineClothes/Women/";

    public static string heavyLeatherArmorLibPath = "Textures/NPC/Equipment/HeavyLeatherArmor/";
    public static string leatherArmorLibPath = "Textures/NPC/Equipment/LeatherArmor/";
    public static string plateArmorLibPath = "Textures/NPC/Equipment/PlateArmor/";

    public static string robeAdultLibPath = "Textures/NPC/Equipment/Robe/Adult/";
    public static string robeYoungLibPath = "Textures/NPC/Equipment/Robe/Young/";

    public static string boyUnderwearLibPath = "Textures/NPC/Equipment/Underwear/Boys/";
    public static string girlUnderwearLibPath = "Textures/NPC/Equipment/Underwear/Girls/";
    public static string manUnderwearLibPath = "Textures/NPC/Equipment/Underwear/Men/";
    public static string womanUnderwearLibPath = "Textures/NPC/Equipment/Underwear/Women/";

    /// <summary>
    /// Each array holds the Texture2D assets found under its path, in the order Resources.LoadAll
    /// returns them. An equipment's visualSubtype indexes into one of these arrays, so adding or
    /// removing files can change which texture a saved subtype points at.
    /// </summary>
    private Texture2D[] boyClothesLib = null;
    private Texture2D[] girlClothesLib = null;
    private Texture2D[] boyFineClothesLib = null;
    private Texture2D[] girlFineClothesLib = null;
    private Texture2D[] manClothesLib = null;
    private Texture2D[] womanClothesLib = null;
    private Texture2D[] manFineClothesLib = null;
    private Texture2D[] womanFineClothesLib = null;
    private Texture2D[] heavyLeatherArmorLib = null;
    private Texture2D[] leatherArmorLib = null;
    private Texture2D[] plateArmorLib = null;
    private Texture2D[] robeAdultLib = null;
    private Texture2D[] robeYoungLib = null;
    private Texture2D[] helmetLib = null;
    
    private Texture2D[] adultCapesLib = null;
    private Texture2D[] childrenCapesLib = null;
    /// <summary>
    /// Mask arrays are indexed in parallel with the cape texture arrays, because GetHeadSlotMask
    /// uses the same visualSubtype for both.
    /// </summary>
    private Texture2D[] childrenCapesMaskLib = null;
    private Texture2D[] adultCapesMaskLib = null;

    /// <summary>
    /// One mask shared by every helmet variant.
    /// </summary>
    private Texture2D helmetMask = null;

    private Texture2D[] boyUnderwearLib = null;
    private Texture2D[] girlUnderwearLib = null;
    private Texture2D[] manUnderwearLib = null;
    private Texture2D[] womanUnderwearLib = null;

    /// <summary>
    /// Animal equipment textures keyed by equipment, then animal, then (age group, gender).
    /// ParseAnimalTextures fills it, and the BaseAnimal overload of GetTextureForEquipment reads
    /// it.
    /// </summary>
    public Dictionary<EquipmentName, Dictionary<AnimalName, AnimalTextures>> animalEquipment;

    /// <summary>
    /// ParseAnimalTextures must run before anything reads animalEquipment. If equipmentDefinitions
    /// repeats an equipment name or a connected resource, Dictionary.Add throws and construction
    /// stops partway.
    /// </summary>
    public EquipmentFactory (EquipmentDefinition[] equipmentDefinitions)
    {
        childrenCapesLib = Resources.LoadAll<Texture2D>(childrenCapesLibPath);
        adultCapesLib = Resources.LoadAll<Texture2D>(adultCapesLibPath);

        childrenCapesMaskLib = Resources.LoadAll<Texture2D>(childrenCapesMaskLibPath);
        adultCapesMaskLib = Resources.LoadAll<Texture2D>(adultCapesMaskLibPath);

        helmetLib = Resources.LoadAll<Texture2D>(helmetLibPath);

        helmetMask = Resources.Load<Texture2D>(helmetMaskPath);

        boyClothesLib = Resources.LoadAll<Texture2D>(boyClothesLibPath);
        girlClothesLib = Resources.LoadAll<Texture2D>(girlClothesLibPath);
        manClothesLib = Resources.LoadAll<Texture2D>(manClothesLibPath);
        womanClothesLib = Resources.LoadAll<Texture2D>(womanClothesLibPath);

        boyFineClothesLib = Resources.LoadAll<Texture2D>(boyFineClothesLibPath);
        girlFineClothesLib = Resources.LoadAll<Texture2D>(girlFineClothesLibPath);
        manFineClothesLib = Resources.LoadAll<Texture2D>(manFineClothesLibPath);
        womanFineClothesLib = Resources.LoadAll<Texture2D>(womanFineClothesLibPath);

        heavyLeatherArmorLib = Resources.LoadAll<Texture2D>(heavyLeatherArmorLibPath);
        leatherArmorLib = Resources.LoadAll<Texture2D>(leatherArmorLibPath);
        plateArmorLib = Resources.LoadAll<Texture2D>(plateArmorLibPath);

        robeAdultLib = Resources.LoadAll<Texture2D>(robeAdultLibPath);
        robeYoungLib = Resources.LoadAll<Texture2D>(robeYoungLibPath);

        boyUnderwearLib = Resources.LoadAll<Texture2D>(boyUnderwearLibPath);
        girlUnderwearLib = Resources.LoadAll<Texture2D>(girlUnderwearLibPath);
        manUnderwearLib = Resources.LoadAll<Texture2D>(manUnderwearLibPath);
        womanUnderwearLib = Resources.LoadAll<Texture2D>(womanUnderwearLibPath);
        
        ParseAnimalTextures();

        CreateEquipmentDefinitionLib(equipmentDefinitions);
    }

    /// <summary>
    /// Creates each nested level on first use and appends the texture. A key's list therefore grows
    /// in the order textures arrive, and duplicates are kept.
    /// </summary>
    private void AddToAtlas(EquipmentName equipmentName, AnimalName animalName, AnimalAgeGroup animalAgeGroup, Gender gender, string variantName, Texture2D texture)
    {
        if (!animalEquipment.TryGetValue(equipmentName, out var animalNameToAnimalTextures))
        {
            animalNameToAnimalTextures = new Dictionary<AnimalName, AnimalTextures>();
            animalEquipment.Add(equipmentName, animalNameToAnimalTextures);
        }

        if (!animalNameToAnimalTextures.TryGetValue(animalName, out var animalTextures))
        {
            animalTextures = new AnimalTextures();
            animalTextures.texturesAtlas = new Dictionary<(AnimalAgeGroup, Gender), List<Texture2D>>();
            animalNameToAnimalTextures.Add(animalName, animalTextures);
        }

        if (!animalTextures.texturesAtlas.TryGetValue((animalAgeGroup, gender), out var list))
        {
            list = new List<Texture2D>();
            animalTextures.texturesAtlas.Add((animalAgeGroup, gender), list);
        }
        list.Add(texture);
    }

    /// <summary>
    /// Upper-cases only the first character and leaves the rest as is, to suit the case-sensitive
    /// Enum.TryParse calls below. For example, "leatherArmor" becomes "LeatherArmor", but
    /// "leatherarmor" becomes "Leatherarmor" and does not match. A null input throws on Length.
    /// </summary>
    private static string Capitalize(string input)
    {
        if (input.Length == 0)
        {
            return "";
        }
        else if (input.Length == 1)
        {
            return input.First().ToString().ToUpper();
        }
        else
        {
            return input.First().ToString().ToUpper() + input.Substring(1);
        }
    }

    /// <summary>
    /// Texture names must split on underscores into exactly five parts: equipment, animal, age
    /// group, gender and variant. Names with any other count, or whose first two parts don't parse,
    /// are skipped silently. The age group or gender part may instead be "all", in any case, when
    /// it does not parse as a member; the texture is then filed under every value of that enum. For
    /// example, if neither enum has an All member, "cape_horse_all_all_red" is added once per age
    /// group and gender pair.
    /// </summary>
    private void ParseAnimalTextures()
    {
        animalEquipment = new Dictionary<EquipmentName, Dictionary<AnimalName, AnimalTextures>>();

        Texture2D[] textures = Resources.LoadAll<Texture2D>("Textures/Animals/Equipment/");
        foreach (var texture in textures)
        {
            string[] splitted = texture.name.Split('_');
            if (splitted.Length == 5)
            {
                if (Enum.TryParse<EquipmentName>(Capitalize(splitted[0]), out var equipmentName))
                {
                    if (Enum.TryParse<AnimalName>(Capitalize(splitted[1]), out var animalName))
                    {
                        bool allAnimalAgeGroup = false;
                        if (!Enum.TryParse<AnimalAgeGroup>(Capitalize(splitted[2]), out var animalAgeGroup))
                        {
                            if (splitted[2].ToLower().Equals("all"))
                            {
                                allAnimalAgeGroup = true;
                            }
                            else
                            {
                                continue;
                            }
                        }

                        bool allGender = false;
                        if (!Enum.TryParse<Gender>(Capitalize(splitted[3]), out var gender))
                        {
                            if (splitted[3].ToLower().Equals("all"))
                            {
                                allGender = true;
                            }
                            else
                            {
                                continue;
                            }
                        }

                        if (allAnimalAgeGroup)
                        {
                            if (allGender)
                            {
                                // These loops cast indices 0 to count-1 to the enum. That covers
                                // every member only when the members are numbered from 0 upward
                                // without gaps.
                                for (int g = 0; g < Enum.GetNames(typeof(Gender)).Length; g++)
                                {
                                    for (int a = 0; a < Enum.GetNames(typeof(AnimalAgeGroup)).Length; a++)
                                    {
                                        AddToAtlas(equipmentName, animalName, (AnimalAgeGroup)a, (Gender)g, splitted[4], texture);
                                    }
                                }
                            }
                            else
                            {
                                for (int a = 0; a < Enum.GetNames(typeof(AnimalAgeGroup)).Length; a++)
                                {
                                    AddToAtlas(equipmentName, animalName, (AnimalAgeGroup)a, gender, splitted[4], texture);
                                }
                            }
                        }
                        else
                        {
                            if (allGender)
                            {
                                for (int g = 0; g < Enum.GetNames(typeof(Gender)).Length; g++)
                                {
                                    AddToAtlas(equipmentName, animalName, animalAgeGroup, (Gender)g, splitted[4], texture);
                                }
                            }
                            else
                            {
                                AddToAtlas(equipmentName, animalName, animalAgeGroup, gender, splitted[4], texture);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Every slot is seeded with null first, so the indexer reads below never miss and
    /// GetBestDefenceArmorBonusForSlot can return 0 for unused slots.
    /// </summary>
    private void CreateEquipmentDefinitionLib(EquipmentDefinition[] resourceDefinitions)
    {
        equipmentDefinitionLib = new Dictionary<EquipmentName, EquipmentDefinition>();
        
        equipmentResourceDefinitionLib = new Dictionary<ResourceName, EquipmentDefinition>();

        bestDefenceEquipmentForSlot = new  Dictionary<EquipmentSlot, EquipmentDefinition>();

        foreach (EquipmentSlot slot in Enum.GetValues(typeof(EquipmentSlot)))
        {
            bestDefenceEquipmentForSlot.Add(slot, null);
        }

        for (int i = 0; i < resourceDefinitions.Length; i++)
        {
            EquipmentDefinition equipmentDefinition = resourceDefinitions[i];
            // Add throws if a second definition has the same equipment name or the same connected
            // resource name.
            equipmentDefinitionLib.Add(equipmentDefinition.equipmentName, equipmentDefinition);

            equipmentResourceDefinitionLib.Add(equipmentDefinition.resourceConnection.resourceName, equipmentDefinition);
            
            // Strict less-than keeps the earlier definition on ties: bonuses 3, 5, 5 in that order
            // leave the first 5 as best.
            if (bestDefenceEquipmentForSlot[equipmentDefinition.equipmentSlot] == null || bestDefenceEquipmentForSlot[equipmentDefinition.equipmentSlot].defenseBonus < equipmentDefinition.defenseBonus)
            {
                bestDefenceEquipmentForSlot[equipmentDefinition.equipmentSlot] = equipmentDefinition;
            }
        }
    }

    /// <summary>
    /// Definitions whose chance is zero or below are left out, and the order follows dictionary
    /// enumeration.
    /// </summary>
    public List<EquipmentDefinition> GetListOfValidBonusEquipments ()
    {
        List<EquipmentDefinition> list = new List<EquipmentDefinition>();

        foreach (var item in equipmentDefinitionLib)
        {
            if (item.Value.selectAsBonusEquipmentChance > 0)
            {
                list.Add(item.Value);
            }
        }

        return list;
    }

    public int GetEquipmentIDCounter()
    {
        return equipmentIDCounter;
    }

    /// <summary>
    /// RestoreEquipment does not advance the counter. After loading saved items, it has to be set
    /// past their ids, or CreateEquipment may repeat one.
    /// </summary>
    public void SetEquipmentIDCounter(int counter)
    {
        equipmentIDCounter = counter;
    }

    /// <summary>
    /// The saved name is an integer cast back to EquipmentName. None logs and gives null, while a
    /// name with no definition throws KeyNotFoundException from the dictionary indexer.
    /// </summary>
    public Equipment RestoreEquipment (EquipmentSaveData equipmentSaveData)
    {
        var equipmentName = (EquipmentName)equipmentSaveData.name;
        if (equipmentName != EquipmentName.None)
        {
            // The saved id and visualSubtype are kept, so the item shows the same texture as long
            // as the texture libraries are unchanged.
            Equipment restoredEquipment = new Equipment(equipmentDefinitionLib[equipmentName], equipmentSaveData.id, equipmentSaveData.visualSubtype);
            var coroutine = restoredEquipment.LoadSaveData(equipmentSaveData);
            // One MoveNext runs LoadSaveData only up to its first yield.
            coroutine.MoveNext();

            return restoredEquipment;
        }
        else
        {
            Debug.Log("None equipment");
            return null;
        }
    }

    public Equipment CreateEquipment(EquipmentName name)
    {
        // Post-increment means the first item gets id 0, the next gets 1, and so on.
        int equipmentIndex = equipmentIDCounter;
        equipmentIDCounter++;
        // A visualSubtype of -1 marks that no texture has been chosen yet; the first texture
        // lookup picks one at random and stores it. An unknown name throws from the indexer.
        Equipment equipment = new Equipment(equipmentDefinitionLib[name], equipmentIndex, -1);
        //at the beginning, there is no visual changes in stats
        var coroutine = equipment.AfterLoadingFinished();
        // Runs AfterLoadingFinished only up to its first yield.
        coroutine.MoveNext();

        return equipment;
    }

    public Equipment CreateEquipment(ResourceName equipmentResource)
    {
        // Throws KeyNotFoundException if no definition is connected to this resource.
        EquipmentDefinition equipmentDefinition = equipmentResourceDefinitionLib[equipmentResource];
        return CreateEquipment(equipmentDefinition.equipmentName);
    }

    public Sprite GetEquipmentIcon (EquipmentName name)
    {
        return equipmentDefinitionLib[name].icon;
    }

    /// <summary>
    /// Male with Young gives boys, any other Male gives men, and Female with Young gives girls.
    /// Every remaining case gives women, including any gender that is neither Male nor Female.
    /// </summary>
    public Texture2D[] GetUnderwearTextureLib (NPCAgeGroup ageGroup, Gender gender)
    {
        if ((gender == Gender.Male) && ageGroup == NPCAgeGroup.Young)
        {
            return boyUnderwearLib;
        }
        else if (gender == Gender.Male)
        {
            return manUnderwearLib;
        }
        else if (gender == Gender.Female && ageGroup == NPCAgeGroup.Young)
        {
            return girlUnderwearLib;
        }
        else
        {
            return womanUnderwearLib;
        }
    }

    /// <summary>
    /// Mirrors GetEquipmentTextureLib branch for branch but returns the folder path instead of the
    /// loaded array, so the two must be kept in step. Capes and robes split only on age group, the
    /// armours and the helmet use one folder for all NPCs, and None or any unlisted equipment gives
    /// null.
    /// </summary>
    public static string GetEquipmentTextureLibPath(EquipmentName equipment, NPCAgeGroup ageGroup, Gender gender)
    {
        switch (equipment)
        {
            case EquipmentName.Clothes:
                if ((gender == Gender.Male) && ageGroup == NPCAgeGroup.Young)
                {
                    return boyClothesLibPath;
                }
                else if (gender == Gender.Male)
                {
                    return manClothesLibPath;
                }
                else if (gender == Gender.Female && ageGroup == NPCAgeGroup.Young)
                {
                    return girlClothesLibPath;
                }
                else
                {
                    return womanClothesLibPath;
                }
            
            case EquipmentName.FineClothes:
                if ((gender == Gender.Male) && ageGroup == NPCAgeGroup.Young)
                {
                    return boyFineClothesLibPath;
                }
                else if (gender == Gender.Male)
                {
                    return manFineClothesLibPath;
                }
                else if (gender == Gender.Female && ageGroup == NPCAgeGroup.Young)
                {
                    return girlFineClothesLibPath;
                }
                else
                {
                    return womanFineClothesLibPath;
                }
            
            case EquipmentName.Cape:
                if (ageGroup == NPCAgeGroup.Young)
                {
                    return childrenCapesLibPath;
                }
                else
                {
                    return adultCapesLibPath;
                }
            
            case EquipmentName.LeatherArmor:
                return leatherArmorLibPath;
            
            
            case EquipmentName.PlateArmor:
                return plateArmorLibPath;
            
            
            case EquipmentName.Helmet:
                return helmetLibPath;
            
            case EquipmentName.HeavyLeatherArmor:
                return heavyLeatherArmorLibPath;
            
            case EquipmentName.Robe:
                if (ageGroup == NPCAgeGroup.Young)
                {
                    return robeYoungLibPath;
                }
                else
                {
                    return robeAdultLibPath;
                }
            
            case EquipmentName.None:
                return null;

            default:
                return null;
        }
    }

    /// <summary>
    /// A null result means the equipment has no NPC texture set, and LoadTextureFromLib turns that
    /// into a null texture.
    /// </summary>
    public Texture2D[] GetEquipmentTextureLib(EquipmentName equipment, NPCAgeGroup ageGroup, Gender gender)
    {
        switch (equipment)
        {
            case EquipmentName.Clothes:
                if ((gender == Gender.Male) && ageGroup == NPCAgeGroup.Young)
                {
                    return boyClothesLib;
                }
                else if (gender == Gender.Male)
                {
                    return manClothesLib;
                }
                else if (gender == Gender.Female && ageGroup == NPCAgeGroup.Young)
                {
                    return girlClothesLib;
                }
                else
                {
                    return womanClothesLib;
                }
            
            case EquipmentName.FineClothes:
                if ((gender == Gender.Male) && ageGroup == NPCAgeGroup.Young)
                {
                    return boyFineClothesLib;
                }
                else if (gender == Gender.Male)
                {
                    return manFineClothesLib;
                }
                else if (gender == Gender.Female && ageGroup == NPCAgeGroup.Young)
                {
                    return girlFineClothesLib;
                }
                else
                {
                    return womanFineClothesLib;
                }
            
            case EquipmentName.Cape:
                if (ageGroup == NPCAgeGroup.Young)
                {
                    return childrenCapesLib;
                }
                else
                {
                    return adultCapesLib;
                }
            
            case EquipmentName.LeatherArmor:
                return leatherArmorLib;
            
            
            case EquipmentName.PlateArmor:
                return plateArmorLib;
            
            
            case EquipmentName.Helmet:
                return helmetLib;
            
            case EquipmentName.HeavyLeatherArmor:
                return heavyLeatherArmorLib;
            
            case EquipmentName.Robe:
                if (ageGroup == NPCAgeGroup.Young)
                {
                    return robeYoungLib;
                }
                else
                {
                    return robeAdultLib;
                }
            
            case EquipmentName.None:
                return null;

            default:
                return null;
        }
    }

    public Texture2D GetTextureForEquipment(Equipment equipment, NPCAgeGroup ageGroup, Gender gender)
    {
        // As a side effect, this may assign a random visualSubtype to the equipment through
        // LoadTextureFromLib.
        Texture2D[] texArray = GetEquipmentTextureLib(equipment.GetEquipmentName(), ageGroup, gender);
        return LoadTextureFromLib(equipment, texArray);
    }

    /// <summary>
    /// A cape's mask comes from the mask array at the same index as its texture, so the mask files
    /// and texture files must sort into the same order. An index past the end of the mask array
    /// gives null. Helmets share one mask for all variants. A subtype of -1, or any other
    /// equipment, gives null.
    /// </summary>
    public Texture2D GetHeadSlotMask(Equipment equipment, NPCAgeGroup ageGroup)
    {
        if (equipment.visualSubtype == -1) return null;
        if (equipment.GetEquipmentName() == EquipmentName.Cape)
        {
            if (ageGroup == NPCAgeGroup.Young)
            {
                if (equipment.visualSubtype < childrenCapesMaskLib.Length)
                {
                    return childrenCapesMaskLib[equipment.visualSubtype];
                }
            }
            else
            {
                if (equipment.visualSubtype < adultCapesMaskLib.Length)
                {
                    return adultCapesMaskLib[equipment.visualSubtype];
                }
            }
        }
        else if (equipment.GetEquipmentName() == EquipmentName.Helmet)
        {
            return helmetMask;
        }
        return null;
    }

    /// <summary>
    /// A null lib means there is nothing to draw. An unset or out-of-range subtype is replaced by a
    /// random index and written back to the equipment. With a 4-texture lib and subtype 7,
    /// Random.Range(0, 4) picks 0 to 3, because its integer upper bound is exclusive.
    /// </summary>
    private Texture2D LoadTextureFromLib (Equipment equipment, Texture2D[] lib)
    {
        if (lib == null) return null;

        if (equipment.visualSubtype <= -1 || equipment.visualSubtype >= lib.Length)
        {
            equipment.visualSubtype = UnityEngine.Random.Range(0, lib.Length);
        }

        return lib[equipment.visualSubtype];
    }

    /// <summary>
    /// Walks three nested lookups: the equipment, the animal's kind, and its (age group, gender). A
    /// miss at any level gives null. As on the NPC path, an unset or out-of-range subtype is
    /// rerolled over the list and stored on the equipment, so the item keeps that texture
    /// afterwards. This stored index shares the visualSubtype field with NPC texture arrays.
    /// </summary>
    public Texture2D GetTextureForEquipment(Equipment equipment, BaseAnimal activeAnimal)
    {
        if (animalEquipment.TryGetValue(equipment.GetEquipmentName(), out var animalNameToAnimalTextures))
        {
            if (animalNameToAnimalTextures.TryGetValue(activeAnimal.animalName, out var animalTextures))
            {
                if (animalTextures.texturesAtlas.TryGetValue((activeAnimal.animalAgeGroup, activeAnimal.gender), out var textures))
                {
                    if (equipment.visualSubtype > -1 && equipment.visualSubtype < textures.Count)
                    {
                        return textures[equipment.visualSubtype];
                    }
                    else
                    {
                        equipment.visualSubtype = UnityEngine.Random.Range(0, textures.Count);
                        return textures[equipment.visualSubtype];
                    }
                }
            }

        }
        return null;
    }

    /// <summary>
    /// These getters index the dictionary directly and throw for a name with no definition, unlike
    /// GetEquipmentDefinition, which returns null.
    /// </summary>
    public ResourceName GetConnectedResource (EquipmentName equipment)
    {
        return equipmentDefinitionLib[equipment].resourceConnection.resourceName;
    }

    public float GetEquipmentBonus (EquipmentName equipmentName)
    {
        return equipmentDefinitionLib[equipmentName].activityExecutionBonus;
    }

    public EquipmentSlot GetEquipmentSlot (EquipmentName equipmentName)
    {
        return equipmentDefinitionLib[equipmentName].equipmentSlot;
    }

    public EquipmentDefinition GetEquipmentDefinition (EquipmentName equipmentName)
    {
        if (equipmentDefinitionLib.ContainsKey(equipmentName))
        {
            return equipmentDefinitionLib[equipmentName];
        }
        return null;
    }

    /// <summary>
    /// Scans every definition and returns the names defined for the slot in dictionary enumeration
    /// order; the list is empty if there are none.
    /// </summary>
    public List<EquipmentName> GetEquipmentsOfSlot (EquipmentSlot slot)
    {
        List<EquipmentName> equipments = new List<EquipmentName>();
        foreach (var item in equipmentDefinitionLib)
        {
            if (item.Value.equipmentSlot == slot)
            {
                equipments.Add(item.Key);
            }
        }
        return equipments;
    }

    /// <summary>
    /// Gives 0 when no definition uses the slot, because the slot was seeded with null.
    /// </summary>
    public float GetBestDefenceArmorBonusForSlot (EquipmentSlot slot)
    {
        if (bestDefenceEquipmentForSlot[slot] != null)
        {
            return bestDefenceEquipmentForSlot[slot].defenseBonus;
        }
        else
        {
            return 0;
        }
    }
}
