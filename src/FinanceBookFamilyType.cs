/*
 * Finance book family kinds numbered 1 to 6, with None at 0 as the default.
 */
using UnityEngine;

public enum FinanceBookFamilyType
{
    None = 0,

    Clergy = 1,
    Caravans = 2,
    Peasants = 3,
    Artisans = 4,
    Nobles = 5,
    Royalty = 6
}
