/*
 * Small numeric and random helpers: remapping between ranges, roots, chance rolls, range rolls,
 * and rotating a grid offset by right angles.
 */
using UnityEngine;

public static class MathUtils
{
    public static float Remap(float aLow, float aHigh, float bLow, float bHigh, float value)
    {
        // Unity's InverseLerp and Lerp both clamp, so the result stays within bLow..bHigh.
        // Remap(0, 10, 100, 200, 5) gives 150, and a value of 20 gives 200.
        float valueOnSegment = Mathf.InverseLerp(aLow, aHigh, value);
        return Mathf.Lerp(bLow, bHigh, valueOnSegment);
    }

    public static float NthRoot(float A, float N)
    {
        return Mathf.Pow(A, 1.0f / N);
    }

    public static bool RollChance(float P) { return Random.Range(0f, 1f) <= P; }

    public static int RollFromMinMaxVector(Vector2Int minMaxVector)
    {
        // For example, (2, 4) yields 2, 3 or 4.
        return Random.Range(minMaxVector.x, minMaxVector.y + 1); // vector is min / max inclusive
    }

    public static float RollFromMinMaxVector(Vector2 minMaxVector)
    {
        return Random.Range(minMaxVector.x, minMaxVector.y);
    }

    /// <summary>
    /// Rotates counter-clockwise in 90-degree steps, so (1, 0) becomes (0, 1) at 90. Any rotation
    /// other than 0, 90 or 180 is treated as 270, and z is always 0 in the result.
    /// </summary>
    public static Vector3Int RotateVectorWithRotation(Vector3Int heatOffset, int rotation)
    {
        Vector3Int returnValue = Vector3Int.zero;
        if (rotation == 0)
        {
            returnValue.x = heatOffset.x;
            returnValue.y = heatOffset.y;
        }
        else if (rotation == 90)
        {
            returnValue.x = -heatOffset.y;
            returnValue.y = heatOffset.x;
        }
        else if (rotation == 180)
        {
            returnValue.x = -heatOffset.x;
            returnValue.y = -heatOffset.y;
        }
        else
        {
            returnValue.x = heatOffset.y;
            returnValue.y = -heatOffset.x;
        }

        return returnValue;
    }
}
