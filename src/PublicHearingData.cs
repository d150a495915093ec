/*
 * A ScriptableObject asset holding the scheduling and sizing settings for public hearings as plain
 * fields, with no logic of its own.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "PublicHearingData", menuName = "Data/PublicHearingData")]
public class PublicHearingData : ScriptableObject
{
    public int publicHearingDayOneIndex;
    public int publicHearingDayTwoIndex;
    public int delayedEncounterExpirationDays;
    public int publicHearingStartWalkHour;
    public int publicHearingStartHour;
    public int publicHearingStopHour;
    public Vector2Int minMaxPublicHearingEncounters;
}
