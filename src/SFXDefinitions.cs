/*
 * Shared sound presets, plus the SFXData type that describes one sound as a clip name, a timer
 * range and a loop flag. Each preset gives a base interval in seconds and a variance, which the
 * constructor turns into a minimum and a maximum. GetRandomizedTimer then draws a value from that
 * range. The presets are public static instances, so every user of a preset shares the same
 * object.
 */
using UnityEngine;

public static class SFXDefinitions
{
    // Structures/Workstations
    public static SFXData BuildingSFX = new SFXData(SFXName.BuildingBlueprint_Hammering, 2f, 0.3f);
    public static SFXData DiggingSFX = new SFXData(SFXName.DiggingGround, 3f, 0.5f);
    public static SFXData MiningSFX = new SFXData(SFXName.Mining, 1.8f, 0.2f);
    public static SFXData BashingSFX = new SFXData(SFXName.Bashing, 2.3f, 0.6f);
    public static SFXData SmithingSFX = new SFXData(SFXName.AnvilHit, 2.5f, 0.2f);
    public static SFXData CraftingSFX = new SFXData(SFXName.WorkstationCrafting, 3.5f, 0.5f);
    public static SFXData CraftingClothingSFX = new SFXData(SFXName.WorkstationClothing, 1.5f, 0.5f);
    public static SFXData CutUpMeatSFX = new SFXData(SFXName.ProcessingCarcass, 5f, 1f);
    public static SFXData MeatSquashingSFX = new SFXData(SFXName.MakeSausage, 2f, 0.5f);
    public static SFXData CookingSFX = new SFXData(SFXName.Cooking_Workstation, 5f, 1f);
    public static SFXData FlailingSFX = new SFXData(SFXName.Crop_Flail, 2f, 1f);
    public static SFXData MilkingSFX = new SFXData(SFXName.Cow_Milking, 4f, 1f);
    public static SFXData SheepSheeringSFX = new SFXData(SFXName.Sheep_Sheering, 1.5f, 0.25f);
    public static SFXData TreeCuttingSFX = new SFXData(SFXName.Tree_Cut, 2.5f, 0.5f);
    public static SFXData SawingSFX = new SFXData(SFXName.SawingWood, 4f, 1f);
    public static SFXData MasoningSFX = new SFXData(SFXName.Stone_Masoning, 3.5f, 1f);
    public static SFXData StoneBashingSFX = new SFXData(SFXName.Stone_Impact, 2f, 0.5f);

    public static SFXData AnimalEat_Corpse = new SFXData(SFXName.AnimalEat_Corpse, 2f, 1f);
    public static SFXData AnimalEat_Squishy = new SFXData(SFXName.AnimalEat_Squishy, 2f, 1f);
    public static SFXData AnimalEat_Straw = new SFXData(SFXName.AnimalEat_Straw, 2f, 1f);

    public static SFXData RopeMaking = new SFXData(SFXName.Ropewalk_Work, 2f, 1f);
    public static SFXData LoomOperating = new SFXData(SFXName.LoomSwitch, 2f, 1f);

    public static SFXData Writing = new SFXData(SFXName.UI_Scribble, 1f, 1f);

    public static SFXData GrapeMashing = new SFXData(SFXName.GrapeMashing, 1f, 0.5f);
    public static SFXData GasDust = null;
}

public class SFXData
{
    public SFXName clipName;
    public float minRangeTimer;
    public float maxRangeTimer;
    public bool loop;

    public SFXData(SFXName clipName, float timeInSeconds = 0f, float variance = 0f, bool loop = false)
    {
        this.clipName = clipName;
        // The range is the base plus or minus the variance, with the lower end clamped at 0.
        // BuildingSFX (2, 0.3) gives 1.7 to 2.3, Writing (1, 1) gives 0 to 2, and (0.5, 1) gives 0
        // to 1.5. With the default arguments, both ends are 0.
        this.minRangeTimer = timeInSeconds - variance;
        if(this.minRangeTimer < 0f) this.minRangeTimer = 0f;
        this.maxRangeTimer = timeInSeconds + variance;
        this.loop = loop;
    }

    public float GetRandomizedTimer()
    {
        // UnityEngine.Random.Range with float arguments includes both ends, so a zero-width range
        // returns that single value.
        return Random.Range(this.minRangeTimer, this.maxRangeTimer);
    }
}
