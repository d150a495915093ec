/*
 * Models one piece of gear as a live durability value on top of an EquipmentDefinition that
 * supplies every fixed stat. Use and PerMinuteUse wear it down and report breaking, and the melee,
 * ranged and defence bonuses scale with the fraction of durability left. Saving writes the id, the
 * definition name, the visual subtype and the durability. Loading restores only durability, so the
 * other fields must come from the constructor.
 */
using System.Collections;
using UnityEngine;

public class Equipment : ISerializable
{
    public int id;
    public EquipmentDefinition equipmentDefinition;
    public int visualSubtype;

    public float durability;
    public float maxDurability;

    public Equipment(EquipmentDefinition equipmentDefinition, int id, int visualSubtype = -1)
    {
        this.id = id;
        this.equipmentDefinition = equipmentDefinition;
        this.visualSubtype = visualSubtype;

        // Every piece starts at 100 durability. maxDurability is not saved, so loaded items rely
        // on this value.
        maxDurability = 100;
        durability = maxDurability;
    }

    public int GetCombatPower()
    {
        return equipmentDefinition.combatPower;
    }

    #region Saving/Loading
    public ISerializableItem Serialize()
    {
        EquipmentSaveData equipmentSaveData = new EquipmentSaveData();
        equipmentSaveData.id = id;
        equipmentSaveData.name = (int)equipmentDefinition.equipmentName;
        equipmentSaveData.visualSubtype = visualSubtype;
        equipmentSaveData.durability = durability;
        return equipmentSaveData;
    }

    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        // The cast throws if given any other save type. One MoveNext call completes this method,
        // because it yields nothing before finishing.
        EquipmentSaveData equipmentSaveData = (EquipmentSaveData)saveData;
        durability = equipmentSaveData.durability;
        yield break;
    }

    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        yield break;
    }

    public IEnumerator AfterLoadingFinished()
    {
        yield break;
    }
    #endregion

    #region Data interactions
    public int GetWeight()
    {
        return equipmentDefinition.resourceConnection.weightPerUnit;
    }

    public EquipmentName GetEquipmentName()
    {
        return equipmentDefinition.equipmentName;
    }

    public float GetDurabilityPercentage()
    {
        // This is the fraction of durability left, so 60 of 100 gives 0.6. Nothing clamps it, so
        // worn-out items give zero or negative values.
        return durability / maxDurability;
    }

    public Vector2 GetTemperatureToleranceChange()
    {
        return equipmentDefinition.minMaxTemperatureToleranceChange;
    }

    public bool IsWeapon()
    {
        return equipmentDefinition.equipmentType == EquipmentType.MeleeWeapon || equipmentDefinition.equipmentType == EquipmentType.RangedWeapon;
    }

    public bool IsArmor()
    {
        return equipmentDefinition.equipmentType == EquipmentType.Armor || equipmentDefinition.equipmentType == EquipmentType.Clothing;
    }

    //returns true if broken
    public bool Use(float durabilityLossPercentage)
    {
        // The per-use loss is scaled by the caller's percentage, so a loss of 2 at 0.5 removes 1.
        // Durability is not clamped, so later calls keep lowering it and keep returning true.
        durability -= equipmentDefinition.durabilityLossPerUse * durabilityLossPercentage;
        if(durability <= 0)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public bool PerMinuteUse(uint minutes)
    {
        // Wear grows linearly with elapsed minutes, so a loss of 0.5 per minute over 30 minutes
        // removes 15.
        durability -= equipmentDefinition.durabilityLossPerMinute * minutes;
        if (durability <= 0)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public float GetMeleeBonus()
    {
        // Bonuses shrink with wear, so a melee bonus of 10 at 60% durability yields 6.
        return equipmentDefinition.meleeDamageBonus * GetDurabilityPercentage();
    }

    public float GetRangedBonus()
    {
        return equipmentDefinition.rangedDamageBonus * GetDurabilityPercentage();
    }

    public float GetDefenceBonus()
    {
        return equipmentDefinition.defenseBonus * GetDurabilityPercentage();
    }

    public Skills.SkillName GetAssociatedSkill()
    {
        // Equipment with no related skill reports Skills.SkillName.Undefined instead of failing.
        if(equipmentDefinition.relatedSkill != null)
        {
            return equipmentDefinition.relatedSkill.skillName;
        }
        else
        {
            return Skills.SkillName.Undefined;
        }
    }

    public float GetOnHitSkillProgressPercentage()
    {
        return equipmentDefinition.relatedSkillOnHitProgressPercentage;
    }

    public bool IsTwoHanded()
    {
        return equipmentDefinition.isTwoHanded;
    }
    #endregion
}
