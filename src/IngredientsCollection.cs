/*
 * Merges resources into one dictionary keyed by resource name, so adding a name already present
 * adds its amount to the existing entry instead of creating a duplicate.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class IngredientsCollection
{
    public IngredientsCollection()
    {
        resourceContent = new Dictionary<ResourceName, Resource>();
    }

    public readonly Dictionary<ResourceName, Resource> resourceContent;

    public void AddResource(Resource resource)
    {
        var resourceName = resource.GetResourceName();
        if (resourceContent.ContainsKey(resourceName))
        {
            resourceContent[resourceName].Gain(resource.GetAmount());
        }
        else
        {
            resourceContent.Add(resourceName, new Resource(resource));
        }
        // This runs after either branch, so the incoming reserved amount is applied to the stored
        // entry whether it was just created or already existed.
        resourceContent[resourceName].Reserve(resource.GetReservedAmount());
    }

    public Dictionary<ResourceName, Resource> GetResourceContent()
    {
        return resourceContent;
    }
}
