/*
 * Construction tab subcategories, with Default at 0 and three named subcategories numbered 1 to 3.
 */
using UnityEngine;

public enum ConstructionTabSubCategory
{
    Default = 0,

    BuiltByOwner = 1,
    ToBeOrdered = 2,
    BuiltByService = 3
}
