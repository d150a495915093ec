/*
 * A single DLC identifier; GreatHouses has the implicit value 0.
 */
using UnityEngine;

public enum DLCName
{
    GreatHouses
}
