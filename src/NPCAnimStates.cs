/*
 * Idle and walk animation states, each in four facings.
 */
using UnityEngine;

public enum NPCAnimStates
{
    IdleRight, IdleLeft, IdleFront, IdleBack,
    WalkRight, WalkLeft, WalkFront, WalkBack,
}
