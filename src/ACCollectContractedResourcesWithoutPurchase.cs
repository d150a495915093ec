/*
 * Abstract variant of contracted resource collection that adds no purchase logic, state or
 * members.
 */
using System.Collections.Generic;

public abstract class ACCollectContractedResourcesWithoutPurchase : ACCollectContractedResources
{

    public ACCollectContractedResourcesWithoutPurchase(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, string nameSuffix) : base(aiAgent, sfxData, bonusEquipment, nameSuffix)
    {
    }
}
