/*
 * Tracks one NPC's level and experience in a single profession. Work adds experience through
 * GainExperience, which can raise the level, while an hourly tick subscription removes experience
 * once the NPC has gone too long without working. Losing experience at level 1 flags the
 * profession for removal, and ShouldRemove reports that flag. The constructor subscribes to
 * GameManager.onHourTick, and OnRemove must be called to unsubscribe. Save data carries type,
 * level, xp and the removal flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NPCProfession : ISerializable
{
    private NPCProfessionName name;
    private Sprite icon;
    /// <summary>
    /// Level starts at 1; the threshold lookups index lvl - 1, so level 0 is not valid.
    /// </summary>
    private int lvl;
    /// <summary>
    /// Experience counts hours of work toward the next level, scaled by the child learning bonus.
    /// </summary>
    private float xp;
    /// <summary>
    /// Hours since the last GainExperience call. Once it exceeds professionLoseXpAfterHours, the
    /// profession starts losing experience.
    /// </summary>
    private uint latestXPHourTimer;
    /// <summary>
    /// Hours of experience needed to leave level i + 1, stored at index i. Reaching the maximum
    /// level needs no threshold, so the array has maxProfessionLevel - 1 entries.
    /// </summary>
    private int[] levelTreshold;
    /// <summary>
    /// Set when experience drops below zero at level 1, and cleared again by GainExperience.
    /// </summary>
    private bool waitingForRemoval;

    public NPCProfession(ProfessionDefinition profession, int lvl)
    {
        name = profession.professionName;
        icon = profession.professionIcon;
        // A requested level above the settings maximum is clamped. For example, 12 with a maximum
        // of 10 gives 10.
        this.lvl = Mathf.Min(lvl, GameManager.instance.gameSettings.maxProfessionLevel);
        waitingForRemoval = false;
        this.levelTreshold = new int[GameManager.instance.gameSettings.maxProfessionLevel - 1];

        // Every level uses the same threshold. With maxProfessionLevel 10 and hoursOfWorkToLvlUp
        // 50, there are nine entries, each 50.
        for (int i = 0; i < GameManager.instance.gameSettings.maxProfessionLevel - 1; i++)
        {
            this.levelTreshold[i] = GameManager.instance.gameSettings.hoursOfWorkToLvlUp;
        }

        // Each constructed instance adds its own listener, so each instance needs a matching
        // OnRemove call.
        GameManager.instance.onHourTick.AddListener(OnHourTick);
    }


    /// <summary>
    /// Unsubscribes from the hour tick. Without this call, a discarded profession keeps receiving
    /// ticks and stays referenced by the event.
    /// </summary>
    public void OnRemove()
    {
        GameManager.instance.onHourTick.RemoveListener(OnHourTick);
    }


    #region Save & Load

    public ISerializableItem Serialize()
    {
        NPCProfessionSaveData saveData = new NPCProfessionSaveData();

        saveData.professionType = (int)name;
        saveData.professionLvl = lvl;
        saveData.xp = xp;
        saveData.waitingForRemoval = waitingForRemoval;

        return saveData;
    }

    /// <summary>
    /// Restores only xp and the removal flag. Name, icon and level keep the values the constructor
    /// set, and the hour timer starts again from zero.
    /// </summary>
    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        NPCProfessionSaveData castData = (NPCProfessionSaveData)saveData;
        this.xp = castData.xp;
        this.waitingForRemoval = castData.waitingForRemoval;

        yield break;
    }

    public IEnumerator BindSaveData(ISerializableItem saveData)
    {

        yield break;
    }

    public IEnumerator AfterLoadingFinished()
    {

        yield break;
    }

    #endregion





    #region Getters

    public int GetProfessionLvl()
    {
        return lvl;
    }

    /// <summary>
    /// Ratio of the current level to a maximum level of 10
    /// </summary>
    public float GetLvlToMaxLvlRatio()
    {
        // Level 4 gives 0.4.
        return lvl / 10f;
    }

    public Sprite GetProfessionIcon()
    {
        return icon;
    }

    public NPCProfessionName GetProfessionName()
    {
        return name;
    }

    #endregion


    #region HourTimer - Xp Loss

    /// <summary>
    /// Returns the highest level of this same profession among the members of the NPC's world
    /// organization, or 0 if no member has it. Requires the NPC to have an active organization.
    /// </summary>
    int GetMaxFamilyLevel(ActiveNPC npc)
    {
        int A_maxFamilyLvl = 0;

        foreach (WorldNPC member in npc.GetActiveOrganization().worldOrganization.GetMembers())
        {
            NPCProfession familyProfession;
            if (member.professions.TryGetValue(name, out familyProfession))
            {
                A_maxFamilyLvl = Mathf.Max(A_maxFamilyLvl, familyProfession.lvl);
            }
        }

        return A_maxFamilyLvl;
    }

    /// <summary>
    /// Young NPCs learn faster the more skilled their family is. With a MIN of 1, a MAX of 2,
    /// maxProfessionLevel 10 and a best family level of 5, the multiplier is Lerp(1, 2, 0.5) = 1.5.
    /// Mathf.Lerp clamps the fraction to 0..1. Any other age group uses a multiplier of 1.
    /// </summary>
    float GetChildXPBonus(ActiveNPC npc)
    {
        if (npc.ageGroup == NPCAgeGroup.Young)
        {
            int A_maxFamilyLvl = GetMaxFamilyLevel(npc);

            return Mathf.Lerp(
                    GameManager.instance.gameSettings.learningSpeedBonusMIN,
                    GameManager.instance.gameSettings.learningSpeedBonusMAX,
                ((float)A_maxFamilyLvl / GameManager.instance.gameSettings.maxProfessionLevel)
            );
        }
        else
        {
            return 1;
        }
    }

    public void GainExperience(float totalTime, ActiveNPC npc)
    {
        // totalTime is in seconds and is converted to hours. For example, 1800 seconds at
        // multiplier 1 adds 0.5 xp.
        xp += GetChildXPBonus(npc) * ((totalTime) / (60f * 60f));

        // At most one level is gained per call, and any surplus carries over. For example, with a
        // threshold of 50, xp 53 at level 2 becomes level 3 with xp 3. The maximum-level guard
        // keeps the index lvl - 1 inside the array.
        if (lvl < GameManager.instance.gameSettings.maxProfessionLevel && xp > levelTreshold[lvl - 1])
        {
            xp -= levelTreshold[lvl - 1];
            lvl++;
        }

        // Working resets the forgetting countdown and cancels any pending removal.
        latestXPHourTimer = 0;
        waitingForRemoval = false;
    }

    public bool IsForgettingProfession()
    {
        // Strictly greater: with a limit of 24, the 25th idle hour is the first that loses
        // experience.
        return latestXPHourTimer > GameManager.instance.gameSettings.professionLoseXpAfterHours;
    }

    public void OnHourTick(uint hour, uint deltaHours)
    {
        // deltaHours can exceed 1 when several hours pass in one tick, so both the countdown and
        // the loss scale with it.
        latestXPHourTimer += deltaHours;

        if (IsForgettingProfession())
        {
            xp -= deltaHours * GameManager.instance.gameSettings.professionLevelXpLostPerHour;

            // Falling below zero costs at most one level per tick. For example, xp -3 at level 3
            // with a threshold of 50 becomes level 2 with xp 47.
            if (xp < 0)
            {
                if (lvl > 1)
                {
                    lvl--;
                    xp += levelTreshold[lvl - 1];
                }
                else
                {
                    // At level 1 the level cannot drop further, so xp is clamped to 0 and the
                    // profession is flagged. It keeps ticking until the flag is acted on or
                    // GainExperience clears it.
                    xp = 0;
                    waitingForRemoval = true;
                }
            }
        }
    }

    public bool ShouldRemove()
    {
        return waitingForRemoval;
    }

    #endregion
}
