/*
 * Twelve animation states: idle, walk and eat each take a block of four consecutive values,
 * ordered front, right, left, back.
 */
using UnityEngine;

public enum AnimalAnimStates
{
    IdleFront = 0,
    IdleRight = 1,
    IdleLeft = 2,
    IdleBack = 3,
    WalkFront = 4,
    WalkRight = 5,
    WalkLeft = 6,
    WalkBack = 7,
    EatFront = 8,
    EatRight = 9,
    EatLeft = 10,
    EatBack = 11
}
