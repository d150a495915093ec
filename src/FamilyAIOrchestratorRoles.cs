/*
 * Family orchestrator roles numbered 1 to 10, with Undefined at 0; a blank line sets the last
 * three apart.
 */
using UnityEngine;

public enum FamilyAIOrchestratorRoles
{
    Undefined = 0,
    Shopper = 1,
    Storekeeper = 2,
    Barkeeper = 3,
    Farmer = 4,
    Stablehand = 5,
    ConstructionWorker = 6,
    Supplier = 7,

    Housekeeper = 8,
    Gardener = 9,
    Housechef = 10,
}
