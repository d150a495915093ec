/*
 * Minute range, x as minimum and y as maximum, whose read-only hour and day ranges OnValidate
 * refreshes; (30, 120) minutes gives (0.5, 2) hours and about (0.021, 0.083) days.
 */
using System;
using UnityEngine;

[Serializable]
public struct DurationMinMax
{
    public Vector2Int durationMinutes;
    [MReadOnly]
    public Vector2 durationHours;
    [MReadOnly]
    public Vector2 durationDays;

    public void OnValidate() {
        durationHours = new Vector2(
            durationMinutes.x / 60f,
            durationMinutes.y / 60f
            );
        durationDays = durationHours / 24f;
    }
}
