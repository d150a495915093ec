/*
 * Serializable inventory snapshot holding equipment and resource save entries, resourceTicketIDs,
 * a type code and a total resource amount.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class InventorySaveData : ISerializableItem
{
    public int type;
    
    public List<EquipmentSaveData> equipmentContent;
    
    public List<ResourceSaveData> resourceContent;

    public List<int> resourceTicketIDs;
    
    public int totalResourceAmount;
    
    /// <summary>
    /// Lists start empty, not null, so entries can be added right away.
    /// </summary>
    public InventorySaveData()
    {
        equipmentContent = new List<EquipmentSaveData>();
        resourceContent = new List<ResourceSaveData>();
        resourceTicketIDs = new List<int>();
    }

}
