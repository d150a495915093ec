/*
 * Inspector-edited duration in which minutes are the input, and OnValidate refreshes the read-only
 * values: 90 minutes gives 1.5 hours and 0.0625 days, and durationSeconds is minutes times
 * WorldTime.ticksPerMinute.
 */
using System;
using UnityEngine;

[Serializable]
public struct Duration
{
    public uint durationMinutes;
    [MReadOnly]
    public float durationHours;
    [MReadOnly]
    public float durationDays;
    [MReadOnly]
    public uint durationSeconds;

    public void OnValidate() {
        durationHours = durationMinutes / 60f;
        durationDays = durationHours / 24f;
        durationSeconds = durationMinutes * WorldTime.ticksPerMinute;
    }
}
