/*
 * Finances tab names numbered 1 to 5, with Default at 0 as the default value.
 */
using UnityEngine;
using UnityEngine.UI;

public enum FinancesTabName
{
    Default = 0,

    Donate = 1,
    Trade = 2,
    Seize = 3,
    Purchase = 4,
    Send = 5,
}
