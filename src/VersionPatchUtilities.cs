/*
 * Adapts values read from older saves to the current layout. Each loader asks LoadingManager
 * whether the loaded save predates a given major.minor.patch; if so it renames, renumbers or
 * replaces the value, and otherwise it passes the value through. IsLoadedVersionBefore compares a
 * Vector3 version whose x, y and z are major, minor and patch.
 */
using System.Collections.Generic;
using UnityEngine;

public static class VersionPatchUtilities
{
    public static bool IsLoadedVersionBefore(Vector3 loadedVersion, int major, int minor, int patch)
    {
        var comparingVersion = new Vector3Int(major, minor, patch);
        // The comparison is lexicographic and strict, so an equal version returns false. Loaded
        // (0, 13, 5) against 0.15.0 counts as before because 13 < 15, whatever the patch.
        if (loadedVersion.x < comparingVersion.x)
        {
            return true;
        }

        if (loadedVersion.x == comparingVersion.x && loadedVersion.y < comparingVersion.y)
        {
            return true;
        }

        if (loadedVersion.x == comparingVersion.x && loadedVersion.y == comparingVersion.y &&
            loadedVersion.z < comparingVersion.z)
        {
            return true;
        }

        return false;
    }

    public static uint GetNPCMaxAge(uint loadedMaxAge)
    {
        // Saves before 1.2.0 get 20 regardless of the stored value.
        if (LoadingManager.instance.IsLoadedVersionBefore(1, 2, 0))
        {
            return 20;
        }
        else
        {
            return loadedMaxAge;
        }
    }

    public static bool ShouldScanForWarehouseStores()
    {
        // True only for saves from 0.15.12 on.
        return LoadingManager.instance.IsLoadedVersionBefore(0, 15, 12) == false;
    }

    public static bool ShouldLoadStructure(StructureName key)
    {
        // FishingRod structures from saves before 0.13.0 are skipped.
        if (LoadingManager.instance.IsLoadedVersionBefore(0, 13, 0))
        {
            if (key == StructureName.FishingRod)
            {
                return false;
            }
        }

        return true;
    }

    public static string ValidateActivityName(string activityName)
    {
        if (LoadingManager.instance.IsLoadedVersionBefore(0, 13, 0))
        {
            // Only this one activity name from saves before 0.13.0 is renamed; all others pass
            // through.
            if (activityName == "ACNPCSleepInInnBed")
            {
                return "ACNPCSleepInRentedBed";
            }
        }

        return activityName;
    }

    public static SocialClassType LoadFamilyTypeValue(int value)
    {
        if (LoadingManager.instance.IsLoadedVersionBefore(0, 7, 26))
        {
            // Saves before 0.7.26 stored a plain index, which is turned into a single bit here, so
            // 2 becomes 4.
            return (SocialClassType)(1 << value);
        }

        return (SocialClassType)value;
    }

    public static int ValidateAssetNameID(BuildableObjectType type, int assetNameID)
    {
        // Only Structure IDs change, and only for saves before 0.13.0.
        if (LoadingManager.instance.IsLoadedVersionBefore(0, 13, 0))
        {
            if (type == BuildableObjectType.Structure)
            {
                if (assetNameID == 25) //Manor to ModernManor
                {
                    return 27;
                }
            }
        }

        return assetNameID;
    }

    public static ResourceName ConvertCauldronContentType(int i)
    {
        if (LoadingManager.instance.IsLoadedVersionBefore(0, 15, 0))
        {
            // For saves before 0.15.0, indexes 0 to 3 map to these resources. Any other value, and
            // every value in newer saves, is cast directly.
            if (i == 0)
            {
                return ResourceName.WaterCasket; //Water
            }

            if (i == 1)
                return ResourceName.Milk; //Milk

            if (i == 2)
                return ResourceName.Hops; //Hops

            if (i == 3)
                return ResourceName.Honey; //Honey
        }

        return (ResourceName)i;
    }
    
    public static string ValidateAIStateName(string stateName)
    {
        if (LoadingManager.instance.IsLoadedVersionBefore(0, 15, 0))
        {
            // Three state names from saves before 0.15.0 map to their newer names.
            if (stateName == "NPC_hasWater")
            {
                return "NPC_hasWaterCasket";
            }
            if (stateName == "NPC_dragsNPCCorpse")
            {
                return "NPC_hasNPCCorpse";
            }
            if (stateName == "NPC_dragsAnimalCorpse")
            {
                return "NPC_hasAnimalCorpse";
            }
        }

        return stateName;
    }

    public static void ValidatePlantingPriorities(ref Dictionary<CropName, int> priorities,
        ref Dictionary<CropName, int> amounts)
    {
        // Runs for every save version. Pumpkin gets priority 0 and amount 0 in whichever
        // dictionary lacks it, and existing entries are left alone.
        if (!priorities.ContainsKey(CropName.Pumpkin))
        {
            priorities.Add(CropName.Pumpkin, 0);
        }

        if (!amounts.ContainsKey(CropName.Pumpkin))
        {
            amounts.Add(CropName.Pumpkin, 0);
        }
    }

    public static AnimalName LoadAnimalNameValue(int value)
    {
        if (LoadingManager.instance.IsLoadedVersionBefore(0, 12, 0))
        {
            if (value == 5) //mandrake AnimalName previously pushed mandrake back. Without this mandrakes die from starvation as they have a new value
            {
                return AnimalName.Undefined;
            }

            // Every other stored value, including those below 5, is shifted up by one, so 6 loads
            // as 7.
            return (AnimalName)(value + 1); //other new animalnames added after mandrake need to be incremented by 1

        }
        else
        {
            return (AnimalName)value;
        }
    }

    public static float LoadStructureHPValue(float value, float maxHP)
    {
        if (LoadingManager.instance.IsLoadedVersionBefore(0, 12, 0))
        {
            // Saves before 0.12.0 restore structures at full health and ignore the stored HP.
            return maxHP;
        }

        return value;
    }

    public static ZoneName LoadZoneNameValue(int value)
    {
        if (LoadingManager.instance.IsLoadedVersionBefore(0, 12, 0))
        {
            if (value == 44) // commutable none want commutable
            {
                return ZoneName.Undefined;
            }

            // Values below 44 are kept as stored, and 46 loads as 45.
            if (value > 44) // commutable none want commutable, values higher than none needs to be pushed back one
            {
                value -= 1;
            }

            return (ZoneName)value;
        }
        else
        {
            return (ZoneName)value;
        }
    }

    public static NPCProfessionName LoadNPCProfessionNameValue(int value)
    {
        if (LoadingManager.instance.IsLoadedVersionBefore(0, 15, 0))
        {
            if (value < 0)
            {
                return (NPCProfessionName)value; // Undefined = -1
            }

            if (value == 9)
            {
                return NPCProfessionName.Undefined; // Previous Commutable converted to Undefined
            }

            // Values below 9 shift down as well, so 10 loads as 9 and 3 loads as 2.
            return (NPCProfessionName)(value - 1); //The rest of NPC professions are just pushed over by one
        }
        else
        {
            return (NPCProfessionName)value;
        }
    }

    public static GameModuleName LoadActiveGameModules(int activeGameModules)
    {
        // Saves before 0.20.0 get the default modules. Newer saves cast the stored value directly
        // in both remaining branches.
        if (LoadingManager.instance.IsLoadedVersionBefore(0, 20, 0))
        {
            return GameManager.DefaultGameModules;
        }
        else if (LoadingManager.instance.IsLoadedVersionBefore(0, 20, 4))
        {
            return (GameModuleName)activeGameModules;
        }
        else
        {
            return (GameModuleName)activeGameModules;
        }
    }

    public static WarehousePricingType LoadWarehousePricingType(int warehousePricingType)
    {
        if (LoadingManager.instance.IsLoadedVersionBefore(0, 20, 0))
        {
            // Before 0.20.0, stored values from the slot Caravans holds now shift down by one.
            if (warehousePricingType >= (int)WarehousePricingType.Caravans)
            {
                return (WarehousePricingType)(warehousePricingType - 1); 
            }
            else
            {
                return (WarehousePricingType)warehousePricingType;
            }
        }
        else
        {
            return (WarehousePricingType)warehousePricingType;
        }
    }
}
