/*
 * Riding state, where NotRiding = 0 is the default and RidingMale and RidingFemale are the riding
 * cases.
 */
using UnityEngine;

public enum NPCRidingState
{
    NotRiding,
    RidingMale,
    RidingFemale
}
