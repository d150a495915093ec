/*
 * Six equipment kinds numbered 0 to 5; RangedWeapon is the default value.
 */
using UnityEngine;

public enum EquipmentType
{
    RangedWeapon = 0,
    MeleeWeapon = 1,
    Armor = 2,
    Clothing = 3,
    Accessory = 4,
    Tool = 5
}
