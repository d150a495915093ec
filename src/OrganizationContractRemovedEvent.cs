/*
 * Concrete UnityEvent type whose listeners receive an ActiveOrganization and a list of
 * ResourceCostTuple entries.
 */
using System.Collections.Generic;
using UnityEngine.Events;

public class OrganizationContractRemovedEvent : UnityEvent<ActiveOrganization, List<ResourceCostTuple>>
{
}
