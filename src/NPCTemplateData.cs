/*
 * Describes one NPC's identity, looks, orientation and starting equipment as serializable integers
 * and flags. RandomizeDefaultValues rolls all of these for a given age group, gender and equipment
 * set. Orientation uses chances from NPCManager when it exists and fixed defaults otherwise, and
 * the fix flags let a caller force attraction to a partner's sex. The copy constructor duplicates
 * every field.
 */
using UnityEngine;

[System.Serializable]
public class NPCTemplateData
{
    public string title;
    public string forename;
    public int ageGroupID;
    public int sexID;

    public int skinToneIndex;
    public int hairStyleIndex;
    public int hairColorIndex;
    public int beardStyleIndex;
    public int decorationStyleIndex;

    public bool likeMale;
    public bool likeFemale;

    public int headEquipmentID;
    public int bodyEquipmentID;
    public int lefthandEquipmentID;
    public int righthandEquipmentID;

    public int bodyEquipmentStyleIndex;
    public int headSlotStyleIndex;

    public NPCTemplateData() {}

    /// <summary>
    /// Passing -1 for skinToneIndex, the default, rolls a new tone; any other value, such as a
    /// parent's tone, is kept. The parameter hides the field, which is only written at the end.
    /// </summary>
    public void RandomizeDefaultValues(NPCAgeGroup ageGroup, Gender gender, bool fixLikeMale, bool fixLikeFemale, bool hasNobleOrigin, DefaultEquipmentSet equipmentSet, int skinToneIndex = -1)
    {
        if (skinToneIndex == -1)
        {
            skinToneIndex = Random.Range(0, BaseNPCSubFactory.GetMaxSkinTypeVariationAmount());
        }

        // sameSexChance becomes a cumulative threshold. With the defaults, rolls up to 0.25 are
        // bisexual, rolls above that up to 0.5 are same-sex, and the rest are opposite-sex.
        // Without NPCManager, forename is left unset.
        float biSexChance = 0.25f, sameSexChance = 0.5f;
        if(NPCManager.instance != null)
        {
            biSexChance = NPCManager.instance.npcData.biSexOrientationChance;
            sameSexChance = biSexChance + NPCManager.instance.npcData.sameSexOrientationChance;

            forename = NPCManager.instance.npcFactory.baseNpcSubFactory.GenerateNPCFirstName(hasNobleOrigin, gender);
        }
        

        float sexRoll = Random.Range(0f, 1f);
        
        // A fix flag forces that attraction on, while the other side is true only on a bisexual
        // roll. For example, fixLikeMale with a roll of 0.7 gives likeMale true and likeFemale
        // false.
        if (fixLikeMale || fixLikeFemale || sexRoll <= biSexChance)
        {
            likeMale = fixLikeMale || sexRoll <= biSexChance;
            likeFemale = fixLikeFemale || sexRoll <= biSexChance;

        } else if (sexRoll <= sameSexChance)
        {
            likeMale = gender == Gender.Male;
            likeFemale = gender == Gender.Female;
        } else
        {
            likeMale = gender == Gender.Female;
            likeFemale = gender == Gender.Male;
        }

        ageGroupID = (int)ageGroup;
        sexID = (int)gender;


        // An equipment set outside these four leaves the four equipment IDs at their current
        // values.
        if(equipmentSet == DefaultEquipmentSet.Peasant)
        {
            headEquipmentID = MathUtils.RollChance(0.2f) ? (int)EquipmentName.Cape : (int)EquipmentName.None;
            bodyEquipmentID = (int)EquipmentName.Clothes;
            lefthandEquipmentID = (int)EquipmentName.None;
            righthandEquipmentID = (int)EquipmentName.None;
        }
        else if (equipmentSet == DefaultEquipmentSet.Noble)
        {
            headEquipmentID = MathUtils.RollChance(0.2f) ? (int)EquipmentName.Cape : (int)EquipmentName.None;
            bodyEquipmentID = (int)EquipmentName.FineClothes;
            lefthandEquipmentID = (int)EquipmentName.None;
            righthandEquipmentID = (int)EquipmentName.None;
        }
        else if (equipmentSet == DefaultEquipmentSet.Monk)
        {
            headEquipmentID = (int)EquipmentName.Cape;
            bodyEquipmentID = (int)EquipmentName.Robe;
            lefthandEquipmentID = (int)EquipmentName.None;
            righthandEquipmentID =  (int)EquipmentName.None;
        }
        else if (equipmentSet == DefaultEquipmentSet.Soldier)
        {
            headEquipmentID = (int)EquipmentName.Helmet;
            bodyEquipmentID = (int)EquipmentName.LeatherArmor;
            lefthandEquipmentID = (int)EquipmentName.LeatherShield;
            righthandEquipmentID = (int)EquipmentName.Warhammer;
        }

        bodyEquipmentStyleIndex = 0;
        headSlotStyleIndex = 0;

        hairStyleIndex = Random.Range(0, BaseNPCSubFactory.GetMaxHairTypeVariationAmount(ageGroup, gender));
        hairColorIndex = Random.Range(0, BaseNPCSubFactory.GetMaxHairColorVariationAmount());
        beardStyleIndex = Random.Range(0, BaseNPCSubFactory.GetMaxBeardVariationAmount(ageGroup, gender));
        // The body style range depends on the body item chosen above, so this line must come after
        // the equipment branch.
        bodyEquipmentStyleIndex = Random.Range(0, EconomyManager.GetEquipmentTextureVariance((EquipmentName)bodyEquipmentID, ageGroup, gender));
        decorationStyleIndex = Random.Range(0, BaseNPCSubFactory.GetMaxDecorationVariationAmount(ageGroup));

        // this. is needed because the parameter hides the field.
        this.skinToneIndex = skinToneIndex;
    }

    /// <summary>
    /// o is read without a null check; the organization copy constructor checks for null before
    /// calling this.
    /// </summary>
    public NPCTemplateData(NPCTemplateData o)
    {
        title = o.title;
        forename = o.forename;
        ageGroupID = o.ageGroupID;
        sexID = o.sexID;

        skinToneIndex = o.skinToneIndex; 
        hairStyleIndex = o.hairStyleIndex;
        hairColorIndex = o.hairColorIndex;
        beardStyleIndex = o.beardStyleIndex;
        decorationStyleIndex = o.decorationStyleIndex;

        likeMale = o.likeMale;
        likeFemale = o.likeFemale;

        headEquipmentID = o.headEquipmentID;
        bodyEquipmentID = o.bodyEquipmentID; 
        lefthandEquipmentID = o.lefthandEquipmentID;
        righthandEquipmentID = o.righthandEquipmentID;

        bodyEquipmentStyleIndex = o.bodyEquipmentStyleIndex;
        headSlotStyleIndex = o.headSlotStyleIndex;
    }
}
