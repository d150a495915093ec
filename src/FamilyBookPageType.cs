/*
 * Family book page kinds numbered 0 to 4, with Undefined placed last at 5.
 */
using UnityEngine;

public enum FamilyBookPageType
{
    Demesne = 0,
    Peasant = 1,
    Noble = 2,
    Clergy = 3,
    Artisan = 4,
    Undefined = 5
}
