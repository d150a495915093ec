/*
 * Flag enums for organization owner and organization type, in which each value is a power of two,
 * so Self | King = 5 marks both.
 */
using System;
using UnityEngine;
[Flags]
public enum OrganizationOwner
{
    Undefined, Self = 1, Settlement = 2, King = 4
}
[Flags]
public enum OrganizationType
{
    Undefined, Demesne = 1, FamilyBusiness = 2, Clergy = 4, Caravan = 8, Adoption = 16, Delivery = 32,  TaxCollection = 64,
    NobleHouse = 128, RoyalFamily = 256
}
