/*
 * Concrete UnityEvent type whose listeners receive an ActiveOrganization and a resource-to-amount
 * dictionary.
 */
using System.Collections.Generic;
using UnityEngine.Events;

public class OrganizationContractCreatedEvent : UnityEvent<ActiveOrganization, Dictionary<ResourceName, int>>
{
}
