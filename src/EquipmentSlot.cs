/*
 * Equipment slots numbered 0 to 6, with Undefined last at 7 and Head as the default value.
 */
using UnityEngine;

public enum EquipmentSlot
{
    Head = 0,
    Body = 1,
    LeftHand = 2,
    RightHand = 3,
    Jewelry = 4,
    Feet = 5,
    Leg = 6,
    Undefined = 7
}
