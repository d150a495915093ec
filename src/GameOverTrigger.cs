/*
 * Three game-over triggers numbered 0 to 2; RoyalRelationship is the default.
 */
using UnityEngine;

public enum GameOverTrigger
{
    RoyalRelationship = 0,
    RulingFamilyDeath = 1,
    CoupDetat = 2
}
