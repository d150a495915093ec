/*
 * Deterioration ratings rising from Weak at 1 to NoDeterioration at 5, with Undefined at 0.
 */
using UnityEngine;


public enum DeteriorationRating
{
    Undefined = 0,
    Weak = 1,
    Stable = 2,
    Sturdy = 3,
    Reinforced = 4,
    NoDeterioration = 5,
}
