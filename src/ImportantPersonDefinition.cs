/*
 * Describes one important-person role as an asset. It lists who may hold the role: organization,
 * work group, social class, prerequisite roles, adulthood and demesne relationship. It also sets
 * limits, such as a single holder in the world, and effects, including a role given to the
 * holder's partner. It is data only.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "ImportantPersonDefinition", menuName = "Definitions/Important Person")]
public class ImportantPersonDefinition : ScriptableObject
{
    public ImportantPersonType importantPersonType;
    public Sprite icon;

    public bool isHighCouncilRole;

    [Header("Requirements")]
    public OrganizationType allowedOrganizationType;
    public WorkGroupCategory allowedWorkGroupCategory;
    public SocialClassType allowedClassType;
    public WorkGroupHierarchyType allowedWorkGroupHierarchyTypes;
    public WorkGroupName allowedWorkGroupName;
    public List<ImportantPersonType> prerequisities;
    public bool onlyAdults = true;
    public bool positiveDemesneRelationship;


    [Header("Limitations")]
    public bool singleInWorld;
    public bool unassignOnNegativeDemesneRelationship;


    [Header("Effects")]
    public bool hasPrivileges;
    public bool grantsPromotionAndDemotionDebuffs;
    public bool hasRulerPersonalRelationshipBonusAndPenalty;
    public bool hasRulingOrganizationRelationshipBonusAndPenalty;
    public ImportantPersonDefinition roleAwardedToPartner;
}
