/*
 * Economy constants: a maximum durability of 100 and two wave family tax day numbers, 2 and 4.
 */
using UnityEngine;

public static class ECONOMY_GLOBALS
{
    public const int MAX_DURABILITY = 100;
    public const int WAVE_FAMILY_TAX_DEBT_DAY = 2;
    public const int WAVE_FAMILY_TAX_RETURNS_DAY = 4;
}
