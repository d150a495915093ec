/*
 * Stores settings for church services, clergy reputation and donations, library hours and amounts,
 * and propaganda as a Unity asset, and derives from two of them the daily chance that an NPC joins
 * the clergy.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ClergyData", menuName = "Data/Clergy Data")]
public class ClergyData : ScriptableObject
{
    public int sundayServiceStartWalkHour;
    public int sundayServiceStartHour;
    public int sundayServiceStopHour;
    public int serviceDayOneIndex;
    public int serviceDayTwoIndex;
    public float peasantSundayServiceRChange;
    public float noServiceChurchRPenaltyChurch;
    public float noServiceChurchRPenaltyChapel;
    [Range(0, 1)]
    public float attendanceThresholdForNoPenaltyChurch;
    [Range(0, 1)]
    public float attendanceThresholdForNoPenaltyChapel;
    [Range(0, 1)]
    public float joinClergyMaxAgeThreshold;
    [Range(0, 1)]
    public float joinClergyInLifeChance;
    /// <summary>
    /// Turns the lifetime chance into a per-day chance: repeated over windowInDays days, 1 - (1 -
    /// p)^(1/window) compounds to p. Lifetime in days is NPCMaxAge times daysInSeason times four,
    /// and the window is what remains after the joinClergyMaxAgeThreshold share of it. Example: age
    /// 10 and 5 days per season give 200 days, a threshold of 0.25 leaves 150, and p of 0.3 yields
    /// about 0.00238. Returns 0 when NPCManager.instance is null.
    /// </summary>
    public float GetJoinClergyChancePerDay()
    {
        if (NPCManager.instance != null)
        {
            uint lifetimeDays = NPCManager.instance.NPCMaxAge * WorldTime.daysInSeason * 4; 
            int maxAgeThreshold = Mathf.RoundToInt(lifetimeDays * joinClergyMaxAgeThreshold);
            int windowInDays = (int)lifetimeDays - maxAgeThreshold;

            return -(Mathf.Pow(1 - joinClergyInLifeChance, 1f / windowInDays) - 1);
        }
        return 0;
    }
    
    [Header("Reputation")]
    public float defaultStartClergyRelationship = 0.25f;
    public float clergySeizureMultiplier = 2f;
    public float donationClergyDailyPenalty = 0.05f;
    public float donationClergyDailyBonus = 0.01f;
    public float clergyBaseDonation = 10000;
    public float clergyDonationPerPerson = 100;

    public float donationClergyDailyDecreaseFactor = 0.5f;

    [Header("Library")]
    public int libraryOpenHour = 9;
    public int libraryCloseHour = 14;
    public int secondBonusManuscriptAmount = 80;
    public int firstBonusManuscriptAmount = 20;
    public int paperAmount = 40;
    public uint propagandaOrderDays = 8;

    [Header("Propaganda")]
    public float propagandaRelationshipCost;
    [Range(0,1)]
    public float propagandaBonus;
    [Range(-1, 0)]
    public float propagandaPenalty;
}
