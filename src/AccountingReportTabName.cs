/*
 * Report tab identifiers, with Default at 0 and eleven named tabs numbered 1 to 11.
 */
using UnityEngine;
using UnityEngine.UI;

public enum AccountingReportTabName
{
    Default = 0,

    Products = 1,
    Finances = 2,
    Overview = 3,
    Priorities = 4,
    Animals = 5,
    Soil = 6,
    Trees = 7,
    Storage = 8,
    Construction = 9,
    Cooking = 10,
    Trading = 11,
}
