/*
 * Holds the terms under which an organization holds a zone: tenure type, socage percentages,
 * salary and fees, tax exemption and whether the tenure can be reassigned. It saves these as
 * ZoneTenureSaveData. Each money amount is kept both as an integer per season and as a float per
 * day, and the setters and the loader keep the daily value equal to the seasonal value divided by
 * the season length in days. Loading either runs LoadSaveData and then BindSaveData to resolve the
 * owner by ID, or goes through the constructor, which runs the loader at once and takes the owner
 * directly.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


[System.Serializable]
public class ZoneTenureSaveData : ISerializableItem
{
    public int ownerFamilyID;
    /// <summary>
    /// Stored as the enum's int value, so the order of the TenureType members decides how saved
    /// values read back.
    /// </summary>
    public int tenureType;
    public float socagePercentage;
    public float socageClergyPercentage;
    public float dailySalary;
    public float dailyFee;
    public float dailyClergyFee;
    /// <summary>
    /// If this is zero while the matching daily amount is not, LoadSaveData derives the seasonal
    /// value from the daily one.
    /// </summary>
    public int seasonalSalary;
    public int seasonalFee;
    public int seasonalClergyFee;
    public bool exemptTaxation;
    public bool reassignable;
}

public class ZoneTenure : ISerializable
{
    private ActiveOrganization owner;
    private TenureType type;
    private float socagePercentage;
    private float socageClergyPercentage;
    // stewardry wage
    private float dailySalary;
    // feefarm rent
    private float dailyFee;
    private float dailyClergyFee;
    private int seasonalSalary;
    private int seasonalFee;
    private int seasonalClergyFee;
    private bool exemptTaxation;
    private bool reassignable;

    public ZoneTenure() { }
    public ZoneTenure(ZoneTenureSaveData tenureData, ActiveOrganization owner)
    {
        // The loader has no yield before its end, so one MoveNext runs its whole body. The owner
        // is then taken from the argument instead of through BindSaveData.
        LoadSaveData(tenureData).MoveNext();
        this.owner = owner;
    }
    public ISerializableItem Serialize()
    {
        // The owner must be set, because its ID is read here. ownerFamilyID stores the owning
        // organization's numeric ID.
        return new ZoneTenureSaveData()
        {
            ownerFamilyID = owner.GetNumID(),
            tenureType = (int)type,
            socagePercentage = socagePercentage,
            socageClergyPercentage = socageClergyPercentage,
            dailySalary = dailySalary,
            dailyFee = dailyFee,
            dailyClergyFee = dailyClergyFee,
            seasonalSalary = seasonalSalary,
            seasonalFee = seasonalFee,
            seasonalClergyFee = seasonalClergyFee,
            exemptTaxation = exemptTaxation,
            reassignable = reassignable
        };
    }
    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        ZoneTenureSaveData typedSaveData = (ZoneTenureSaveData)saveData;
        type = (TenureType)typedSaveData.tenureType;
        socagePercentage = typedSaveData.socagePercentage;
        socageClergyPercentage = typedSaveData.socageClergyPercentage;
        dailySalary = typedSaveData.dailySalary;
        dailyFee = typedSaveData.dailyFee;
        dailyClergyFee = typedSaveData.dailyClergyFee;
        // When no seasonal value was saved but a daily one was, the seasonal value becomes the
        // daily value times the season length, rounded up, and daily is recomputed from it. With a
        // 10-day season, a daily 1.25 gives 12.5, which rounds up to 13, so daily becomes 1.3.
        if (typedSaveData.seasonalSalary == 0 && dailySalary != 0)
        {
            seasonalSalary = Mathf.CeilToInt(dailySalary * WorldTime.GetSeasonLengthInDays());
            dailySalary = seasonalSalary / (float)WorldTime.GetSeasonLengthInDays();
        }
        else
        {
            seasonalSalary = typedSaveData.seasonalSalary;
        }
        // The fee and the clergy fee below follow the same rule, and when both the saved seasonal
        // and daily values are zero they stay zero.
        if (typedSaveData.seasonalFee == 0 && dailyFee != 0)
        {
            seasonalFee = Mathf.CeilToInt(dailyFee * WorldTime.GetSeasonLengthInDays());
            dailyFee = seasonalFee / (float)WorldTime.GetSeasonLengthInDays();
        }
        else
        {
            seasonalFee = typedSaveData.seasonalFee;
        }
        if (typedSaveData.seasonalClergyFee == 0 && dailyClergyFee != 0)
        {
            seasonalClergyFee = Mathf.CeilToInt(dailyClergyFee * WorldTime.GetSeasonLengthInDays());
            dailyClergyFee = seasonalClergyFee / (float)WorldTime.GetSeasonLengthInDays();
        }
        else
        {
            seasonalClergyFee = typedSaveData.seasonalClergyFee;
        }
        exemptTaxation = typedSaveData.exemptTaxation;
        reassignable = typedSaveData.reassignable;
        yield break;
    }
    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        ZoneTenureSaveData typedSaveData = (ZoneTenureSaveData)saveData;
        // The owner is resolved by ID from the active organization database.
        owner = NPCManager.instance.activeOrganizationDB.GetItemByID(typedSaveData.ownerFamilyID);
        yield break;
    }
    public IEnumerator AfterLoadingFinished()
    {
        yield break;
    }
    public ActiveOrganization GetOwner() { return owner; }
    public TenureType GetTenureType() { return type; }
    public float GetSocagePercentage() { return socagePercentage; }
    public float GetSocageClergyPercentage() { return socageClergyPercentage; }
    public float GetSewardryDailySalary() { return dailySalary; }
    public float GetFeefarmDailyFee() { return dailyFee; }
    public float GetFeefarmClergyFee() { return dailyClergyFee; }
    public int GetSewardrySeasonalSalary() { return seasonalSalary; }
    public int GetFeefarmSeasonalFee() { return seasonalFee; }
    public int GetFeefarmSeasonalClergyFee() { return seasonalClergyFee; }
    public void SetOwner(ActiveOrganization owner) { this.owner = owner; }
    public void SetType(TenureType type) { this.type = type; }
    public void ExemptFromTaxation(bool val) { exemptTaxation = val; }
    public void SetSocageLandPercentage(float value) { socagePercentage = value; }
    public void SetSocageClergyPercentage(float value) { socageClergyPercentage = value; }
    /// <summary>
    /// Each seasonal setter also rewrites the daily amount as the seasonal value over the season
    /// length; for example, 30 over a 10-day season gives 3.0 per day.
    /// </summary>
    public void SetStewardrySeasonalSalary(int stewardrySalary) { seasonalSalary = stewardrySalary; dailySalary = stewardrySalary / (float)WorldTime.GetSeasonLengthInDays(); }
    public void SetFeefarmSeasonalFee(int feefarmFee) { seasonalFee = feefarmFee; dailyFee = feefarmFee / (float)WorldTime.GetSeasonLengthInDays(); }
    public void SetFeefarmClergySeasonalFee(int feefarmFee) { seasonalClergyFee = feefarmFee; dailyClergyFee = feefarmFee / (float)WorldTime.GetSeasonLengthInDays(); }
    public bool IsExemptFromTaxation() { return exemptTaxation; }
    public bool IsReassignable() { return reassignable; }


    /// <summary>
    /// Member order matters, because tenure types are saved as ints.
    /// </summary>
    public enum TenureType
    {
        socage,
        feefarm,
        stewardry,
        frankalmoinage
    }
}
