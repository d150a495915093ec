/*
 * Configures one criminal act as a Unity asset: trigger tuning, whether it is serious, the guard
 * response when the player is caught, relationship threshold, sentence length, active hours and a
 * success sound. OnValidate derives the read-only reference values and the hourly rate from the
 * CriminalityManager found in the scene.
 */
using UnityEngine;


[CreateAssetMenu(fileName = "CriminalActDefinition", menuName = "Definitions/Criminal Act")]
public class CriminalActDefinition : ScriptableObject
{
    public CriminalActName criminalActName;

    public bool hasSpecialTrigger = false;
    [ConditionalField("hasSpecialTrigger", false, false)]
    public float onceEveryXDaysWithHappinessAtHalfThreshold;
    [MReadOnly]
    [ConditionalField("hasSpecialTrigger", false, false)]
    public int referenceSettlementSize;
    [MReadOnly]
    [ConditionalField("hasSpecialTrigger", false, false)]
    public float referenceHappinessThreshold;
    [MReadOnly]
    [ConditionalField("hasSpecialTrigger", false, false)]
    public uint criminalActRateInHours;

    public bool isSeriousCrime;

    //PLAYER CAUGHT IN ACT FLOW
    public bool lockpickingAllowed;
    /// <summary>
    /// Static, so Unity does not serialize it; OnValidate copies it into guardAwarenessIntensity
    /// whenever lockpicking is off.
    /// </summary>
    static public GuardAwarenessIntensity lockpickingNotAllowedAwarness = GuardAwarenessIntensity.Medium;
    [ConditionalField("lockpickingAllowed", false, true)]
    public GuardAwarenessIntensity guardAwarenessIntensity;

    [Range(0,1)]
    public float relationshipThreshold;
    public uint targetSentenceLengthInDays;
    public Vector2Int hoursStartEnd;

    public SFXName stingerOnSuccess;

    void OnValidate()
    {
        if (!lockpickingAllowed)
        {
            guardAwarenessIntensity = lockpickingNotAllowedAwarness;
        }
        var criminalityManager = FindObjectOfType<CriminalityManager>();
        if (criminalityManager != null)
        {
            referenceSettlementSize = criminalityManager.criminalityData.referenceSettlementSize;
            referenceHappinessThreshold = criminalityManager.criminalityData.criminalActHappinessThreshold;
            // Counts active hours from hoursStartEnd and wraps past midnight: equal start and end
            // means 24 hours at 0 and one hour otherwise, and 22 to 4 gives 24 - 22 + 4 = 6.
            int activeHours = 0;
            if (hoursStartEnd.x == hoursStartEnd.y)
            {
                if (hoursStartEnd.x == 0)
                {
                    activeHours = 24;
                }
                else
                {
                    activeHours = 1;
                }
            }
            else if (hoursStartEnd.x > hoursStartEnd.y)
            {
                activeHours = 24 - hoursStartEnd.x + hoursStartEnd.y;
            }
            else
            {
                activeHours = hoursStartEnd.y - hoursStartEnd.x;
            }

            // A day count of zero gives a rate of zero and skips the formula.
            if (onceEveryXDaysWithHappinessAtHalfThreshold == 0)
            {
                this.criminalActRateInHours = 0;
                return;
            }

            // The rate is half the day count times active hours times settlement size, rounded: 2
            // days, 6 hours and size 50 give 0.5 * 2 * 6 * 50 = 300.
            this.criminalActRateInHours = (uint)Mathf.RoundToInt(0.5f * onceEveryXDaysWithHappinessAtHalfThreshold  * activeHours * referenceSettlementSize);
        }
    }
}
