/*
 * Equipment item identifiers numbered 0 to 27 without gaps, with None placed last at 28.
 */
using UnityEngine;

public enum EquipmentName
{
    Bow = 0,
    Clothes = 1,
    Crossbow = 2,
    FineClothes = 3,
    HeavyLeatherArmor = 4,
    Helmet = 5,
    GoldenJewelry = 6,
    LeatherArmor = 7,
    LeatherShield = 8,
    PlateArmor = 9,
    Spear = 10,
    SteelShield = 11,
    Sword = 12,
    Warhammer = 13,
    Horseshoe = 14,
    Cape = 15,
    Robe = 16,
    SheepWool = 17,
    HorseSaddle = 18,
    LeatherShoes = 19,
    DrawstringBoots = 20,
    HighBoots = 21,
    FrontLacedBoots = 22,
    SteelBoots = 23,
    Tool = 24,
    SilverJewelry = 25,
    BronzeJewelry = 26,
    PhilosopherStone = 27,

    /// <summary>
    /// Because None is 28 and not 0, default(EquipmentName) is Bow, so an unset field reads as Bow
    /// rather than None.
    /// </summary>
    None = 28
}
