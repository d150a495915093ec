/*
 * Callback signatures that return an integer resource amount, either contracted between two
 * organizations or free within an inventory view.
 */
using UnityEngine;

public delegate int GetContractedAmountForResource(ResourceName res, ActiveOrganization organizationFrom, ActiveOrganization organizationTo);
public delegate int GetFreeAmountForResource(ResourceName res, IInventoryView inventory);
