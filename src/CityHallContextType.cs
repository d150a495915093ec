/*
 * City hall content kinds numbered 1 to 5, with Undefined at 0 as the default.
 */
using UnityEngine;

public enum CityHallContextType
{
    //content types
    Undefined = 0,
    ResourceCost = 1,
    ActiveNPC = 2,
    Organization = 3,
    Zone = 4,
    Presenter = 5
}
