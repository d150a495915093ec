/*
 * Share of a total the caller passes in: OnValidate rounds totalAmount times percentage into whole
 * minutes, then derives hours and days, so a total of 1000 at 0.25 gives 250 minutes, about 4.17
 * hours.
 */
using System;
using UnityEngine;

[Serializable]
public struct DurationPercentage
{
    [Range(0f, 1f)]
    public float percentage;
    [MReadOnly]
    public uint durationMinutes;
    [MReadOnly]
    public float durationHours;
    [MReadOnly]
    public float durationDays;

    public void OnValidate(uint totalAmount) {
        durationMinutes = (uint)Mathf.RoundToInt(totalAmount * percentage);
        durationHours = durationMinutes / 60f;
        durationDays = durationHours / 24f;
    }
}
