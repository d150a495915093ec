/*
 * Criminal act kinds numbered 1 to 5, with Undefined at 0 as the default.
 */
using UnityEngine;

public enum CriminalActName
{
    Undefined = 0,

    Vandalism = 1,
    Theft = 2,
    Murder = 3,
    Treason = 4,
    CoupMurder = 5
}
