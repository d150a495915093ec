/*
 * Defines a kind of work group as an asset. It sets the group name and the organization type it is
 * added to, and who may join by category, social class, hierarchy type, professions and skills. It
 * also sets how groups are generated and sized, the default equipment for each slot, UI data, and
 * a few behaviour switches such as horse use and crime.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Skills;

[CreateAssetMenu(fileName = "WorkGroupDefinition", menuName = "Definitions/Work Group")]
public class WorkGroupDefinition : ScriptableObject
{
    /// <summary>
    /// FormerlySerializedAs lets assets saved under the older field name load their value into this
    /// field.
    /// </summary>
    [FormerlySerializedAs("socialGroupName")] public WorkGroupName workGroupName;

    public OrganizationType addedToOrganizationType;

    [FormerlySerializedAs("socialPurposeType")]
    [Header("Join requirements")]
    public WorkGroupCategory workGroupCategory;
    public SocialClassType allowedClassType;

    /// <summary>
    /// Both older names are listed, so data saved under either one still loads here.
    /// </summary>
    [FormerlySerializedAs("allowedSocialPurposeHierarchyTypes")]
    [FormerlySerializedAs("allowedMemberTypes")]
    public WorkGroupHierarchyType allowedWorkGroupHierarchyTypes;

    public bool requireProfessions;
    public List<ProfessionDefinition> associatedProfessions;
    public List<SkillDefinition> associatedSkills;

    [Header("General")]
    public bool singleGeneratedFromStart;
    public bool canBeCreatedByPlayer;
    [ConditionalField("singleGeneratedFromStart", false, true)] public bool generatedInTutorial = true;
    
    public bool singleGroupRequired;
    public bool memberMaxCountCanBeAdjusted;
    public int singleGeneratedFromStartStartingMemberMaxCount;

    /// <summary>
    /// One default item per body slot, each given as an EquipmentDefinition.
    /// </summary>
    [Header("Default Equipment")]
    public EquipmentDefinition headSlot;
    public EquipmentDefinition bodySlot;
    public EquipmentDefinition jewelrySlot;
    public EquipmentDefinition rightHandSlot;
    public EquipmentDefinition leftHandSlot;
    public EquipmentDefinition shoesSlot;

    [Header("UI")] 
    public Sprite icon;
    public int uiOrderID;
    public bool displayAverageHappiness;
    public string noMembersErrorKey;

    [Header("Specific")]
    public bool supportsHorseUse;
    public bool canCommitCrime;
}
