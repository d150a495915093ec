/*
 * Serializable record of one access point: a grid offset, a facing direction and a flag marking it
 * secondary.
 */
using UnityEngine;

[System.Serializable]

public struct AccessPointPosition
{
    public Vector2Int relativePosition;
    public Utils.FacingDirection direction;
    public bool isSecondary;
}
