/*
 * Holds regiment equipment templates: a name, a mapping from equipment slot to equipment
 * definition, and cavalry and old-regiment-demand flags, plus their save record. Serialize
 * flattens the dictionary into two parallel int arrays of slots and equipment names. LoadSaveData
 * rebuilds it by looking each name up through EconomyManager.
 */
using static Inventory;
using System.Collections;
using System.Collections.Generic;

public class RegimentEquipmentTemplateSaveData : IDBItemSaveData, ISerializableItem {
    public int templateID;
    public string customName;
    public int linkedSoldierTemplate;
    /// <summary>
    /// Parallel to equipmentNamesInSlots, matched by index; both are null when the template has no
    /// equipment.
    /// </summary>
    public int[] equipmentSlotIDs;
    public int[] equipmentNamesInSlots;
    public int GetNumID () {
        return templateID;
    }
    
    public bool isCavalry;
    public bool isOldRegimentDemand;
}

public class RegimentEquipmentTemplate : IDBItem, ISerializable {
    public int templateID;
    public string customName;
    public Dictionary<EquipmentSlot, EquipmentDefinition> equipment;
    public bool isCavalry;
    public bool isOldRegimentDemand;

    #region IDB Item
    public string GetID() {
        // For example, template 7 gives "RET_7".
        return "RET_" + templateID.ToString();
    }
    public int GetNumID() {
        return templateID;
    }
    public void OnPrepareDestroyDBItem() {
    }
    public void OnDestroyDBItem() {
    }
    public string GetDisplayName() {
        return customName;
    }
    #endregion

    #region Save Data
    public ISerializableItem Serialize() {
        RegimentEquipmentTemplateSaveData saveData = new RegimentEquipmentTemplateSaveData();
        saveData.templateID = templateID;
        saveData.customName = customName;
        saveData.isCavalry = isCavalry;
        saveData.isOldRegimentDemand = isOldRegimentDemand;
        // An empty dictionary leaves both arrays null, which LoadSaveData reads back as no
        // equipment.
        if (equipment.Count > 0) {
            saveData.equipmentSlotIDs = new int[equipment.Count];
            saveData.equipmentNamesInSlots = new int[equipment.Count];
            int currIndex = 0;
            // Pairs are written at the same index in both arrays; only that pairing matters, not
            // their order.
            foreach (var kvp in equipment) {
                saveData.equipmentSlotIDs[currIndex] = (int)kvp.Key;
                saveData.equipmentNamesInSlots[currIndex] = (int)kvp.Value.equipmentName;
                currIndex++;
            }
        }

        return saveData;
    }
    public IEnumerator LoadSaveData(ISerializableItem saveData) {
        var regimentData = (RegimentEquipmentTemplateSaveData) saveData;
        templateID = regimentData.templateID;
        customName = regimentData.customName;
        // Always starts from a new dictionary, so loading replaces any equipment already held.
        equipment = new Dictionary<EquipmentSlot, EquipmentDefinition>();
        if (regimentData.equipmentSlotIDs != null) {
            for (int i = 0; i < regimentData.equipmentSlotIDs.Length; i++) {
                equipment.Add((EquipmentSlot)regimentData.equipmentSlotIDs[i], EconomyManager.instance.GetEquipmentDefinition((EquipmentName)regimentData
                    .equipmentNamesInSlots[i]));
            }
        }

        isCavalry = regimentData.isCavalry;
        isOldRegimentDemand = regimentData.isOldRegimentDemand;
        yield break;
    }
    /// <summary>
    /// There is nothing to bind, since definitions are already resolved by name in LoadSaveData.
    /// </summary>
    public IEnumerator BindSaveData(ISerializableItem saveData) {
        yield break;
    }
    public IEnumerator AfterLoadingFinished() {
        yield break;
    }
    #endregion
}
