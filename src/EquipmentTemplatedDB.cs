/*
 * Keeps regiment equipment templates in an ObjectDB, rebuilding each saved template through
 * MilitaryManager.RestoreRegimentEquipmentTemplate.
 */
using UnityEngine;

public class EquipmentTemplatedDB : ObjectDB<RegimentEquipmentTemplate, RegimentEquipmentTemplateSaveData>
{
    protected override RegimentEquipmentTemplate RestoreObject(RegimentEquipmentTemplateSaveData saveData)
    {
        return MilitaryManager.instance.RestoreRegimentEquipmentTemplate(saveData);
    }
}
