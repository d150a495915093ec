/*
 * Describes one tutorial glow sequence together with an optional linked second sequence and a set
 * of enum filters naming the zone, structure, resource, animal, equipment and other targets it
 * applies to. The constructors and ResetData fill these fields, and whenever a resource is given,
 * its resource type is looked up through EconomyManager. IsMatchingActiveSequence compares an
 * instance against the currently active one, and TryLinkCurrentActiveSequence records which
 * sequence is linked. CreateSequenceDataForLinkedSequence then builds a copy in which that linked
 * sequence becomes the main one, so chains can be nested one level deeper.
 */
using System;
using UnityEngine;

public class TutorialSequenceLinkedData
{
    /// <summary>
    /// Matched against both the main and the linked sequence of the active data in
    /// IsMatchingActiveSequence.
    /// </summary>
    public GlowSequenceID mainSequence;
    /// <summary>
    /// Set through TryLinkCurrentActiveSequence; Undefined means no linked sequence.
    /// </summary>
    public GlowSequenceID linkedSequence;
    public ZoneName LinkedZone;
    /// <summary>
    /// Under the parameterless constructor, fields without an initializer, such as LinkedZone or
    /// LinkedAnimal, start at their enum's zero value rather than at a named Undefined member.
    /// </summary>
    public StructureName LinkedStructure = StructureName.Undefined;
    public ResourceName LinkedResource = ResourceName.Undefined;
    /// <summary>
    /// Kept in step with LinkedResource by the full constructor and SetLinkedResource, but not by
    /// direct writes to LinkedResource.
    /// </summary>
    public ResourceType LinkedResourceType;
    public AnimalName LinkedAnimal;
    public WallName LinkedWall = WallName.Undefined;
    public CropName LinkedCrop;
    public RoofName LinkedRoof = RoofName.Undefined;
    public ToolName LinkedTool;
    public NPCProfessionName LinkedProfession;
    public WorkGroupName LinkedWorkGroup;
    public SocialClassType LinkedSocialClassType;
    public OrganizationType LinkedOrganizationType;
    public EquipmentSlot LinkedEquipmentSlot = EquipmentSlot.Undefined;
    /// <summary>
    /// EquipmentName uses None, not Undefined, as its blank value, here and in ResetData and the
    /// constructors.
    /// </summary>
    public EquipmentName LinkedEquipmentName = EquipmentName.None;
    public ImportantPersonType LinkedImportantPersonType;

    /// <summary>
    /// A bare new TutorialSequenceLinkedData() binds to this constructor, not to the all-optional
    /// one below, because C# prefers the overload that needs no default arguments.
    /// </summary>
    public TutorialSequenceLinkedData()
    {

    }

    /// <summary>
    /// Every parameter defaults to its enum's blank value, so callers name only the filters they
    /// need.
    /// </summary>
    public TutorialSequenceLinkedData
    (
        GlowSequenceID mainSequence = GlowSequenceID.Undefined,
        GlowSequenceID linkedSequence = GlowSequenceID.Undefined,
        ZoneName linkedZone = ZoneName.Undefined,
        StructureName linkedStructure = StructureName.Undefined,
        ResourceName linkedResource = ResourceName.Undefined,
        ResourceType linkedResourceType = ResourceType.Undefined,
        AnimalName linkedAnimal = AnimalName.Undefined,
        WallName linkedWall = WallName.Undefined,
        CropName linkedCrop = CropName.Undefined,
        RoofName linkedRoof = RoofName.Undefined,
        ToolName linkedTool = ToolName.Undefined,
        NPCProfessionName linkedProfession = NPCProfessionName.Undefined,
        WorkGroupName linkedWorkGroup = WorkGroupName.Undefined,
        SocialClassType linkedSocialClassType = SocialClassType.Undefined,
        OrganizationType linkedOrganizationType = OrganizationType.Undefined,
        EquipmentSlot linkedEquipmentSlot = EquipmentSlot.Undefined,
        EquipmentName linkedEquipmentName = EquipmentName.None,
        ImportantPersonType linkedImportantPersonType = ImportantPersonType.Undefined
    ) {
        this.mainSequence = mainSequence;
        this.linkedSequence = linkedSequence;
        LinkedZone = linkedZone;
        LinkedStructure = linkedStructure;
        LinkedResource = linkedResource;
        LinkedResourceType = linkedResourceType;
        LinkedAnimal = linkedAnimal;
        LinkedWall = linkedWall;
        LinkedCrop = linkedCrop;
        LinkedRoof = linkedRoof;
        LinkedTool = linkedTool;
        LinkedProfession = linkedProfession;
        LinkedWorkGroup = linkedWorkGroup;
        LinkedSocialClassType = linkedSocialClassType;
        LinkedOrganizationType = linkedOrganizationType;
        LinkedEquipmentSlot = linkedEquipmentSlot;
        LinkedEquipmentName = linkedEquipmentName;
        LinkedImportantPersonType = linkedImportantPersonType;

        // When a resource is given, the type looked up for it replaces any linkedResourceType
        // argument, so the two cannot disagree after construction.
        if (linkedResource != ResourceName.Undefined)
        {
            LinkedResourceType = EconomyManager.instance.GetResourceType(linkedResource);
        }
    }

    /// <summary>
    /// Every field is an enum value, so the copy is fully independent and changing it leaves the
    /// source untouched.
    /// </summary>
    public TutorialSequenceLinkedData(TutorialSequenceLinkedData o) {
        mainSequence = o.mainSequence;
        linkedSequence = o.linkedSequence;
        LinkedZone = o.LinkedZone;
        LinkedStructure = o.LinkedStructure;
        LinkedResource = o.LinkedResource;
        LinkedResourceType = o.LinkedResourceType;
        LinkedAnimal = o.LinkedAnimal;
        LinkedWall = o.LinkedWall;
        LinkedCrop = o.LinkedCrop;
        LinkedRoof = o.LinkedRoof;
        LinkedTool = o.LinkedTool;
        LinkedProfession = o.LinkedProfession;
        LinkedWorkGroup = o.LinkedWorkGroup;
        LinkedSocialClassType = o.LinkedSocialClassType;
        LinkedOrganizationType = o.LinkedOrganizationType;
        LinkedEquipmentSlot = o.LinkedEquipmentSlot;
        LinkedEquipmentName = o.LinkedEquipmentName;
        LinkedImportantPersonType = o.LinkedImportantPersonType;
    }

    /// <summary>
    /// For combining multiple trackers together, so that they can be re-used.
    /// </summary>
    public void ResetData() {
        // Unlike the parameterless constructor, this sets every field to its explicit blank value,
        // including those that have no initializer.
        mainSequence = GlowSequenceID.Undefined;
        linkedSequence = GlowSequenceID.Undefined;
        LinkedZone = ZoneName.Undefined;
        LinkedStructure = StructureName.Undefined;
        LinkedResource = ResourceName.Undefined;
        LinkedResourceType = ResourceType.Undefined;
        LinkedAnimal = AnimalName.Undefined;
        LinkedWall = WallName.Undefined;
        LinkedCrop = CropName.Undefined;
        LinkedRoof = RoofName.Undefined;
        LinkedTool = ToolName.Undefined;
        LinkedProfession = NPCProfessionName.Undefined;
        LinkedWorkGroup = WorkGroupName.Undefined;
        LinkedSocialClassType = SocialClassType.Undefined;
        LinkedOrganizationType = OrganizationType.Undefined;
        LinkedEquipmentSlot = EquipmentSlot.Undefined;
        LinkedEquipmentName = EquipmentName.None;
        LinkedImportantPersonType = ImportantPersonType.Undefined;
    }

    /// <summary>
    /// Creates a copy of this data, replacing the main sequence with the current linked sequence.
    /// Used to allow two levels of linked sequences to happen at the same time, by building a new sequence chain.
    /// </summary>
    /// <returns></returns>
    public TutorialSequenceLinkedData CreateSequenceDataForLinkedSequence()
    {
        // The filters carry over unchanged; only the two sequence ids shift.
        TutorialSequenceLinkedData copy = new TutorialSequenceLinkedData(this);
        // Example: main A with linked B yields a copy with main B and linked Undefined.
        copy.mainSequence = copy.linkedSequence;
        copy.linkedSequence = GlowSequenceID.Undefined;
        return copy;
    }

    /// <summary>
    /// Whether this data contains the requested glow sequence ID.
    /// </summary>
    /// <param name="sequence"></param>
    /// <returns></returns>
    public Boolean IsSequenceActiveOrLinked(GlowSequenceID sequence)
    {
        // Example: with main A and linked B, asking for either A or B returns true, and asking for
        // any other id returns false.
        return mainSequence == sequence || linkedSequence == sequence;
    }

    /// <summary>
    /// Whether this data matches another (the current active sequence).
    /// </summary>
    /// <param name="currentSequenceData"></param>
    /// <returns></returns>
    public Boolean IsMatchingActiveSequence(TutorialSequenceLinkedData currentSequenceData) {
        // Only this instance's mainSequence is checked, against either id of the active data; this
        // instance's linkedSequence plays no part. Every filter must be equal exactly, so an
        // Undefined filter matches only Undefined, never acting as a wildcard.
        return
            (
                mainSequence == currentSequenceData.mainSequence ||     // THe GlowSequenceID is same
                mainSequence == currentSequenceData.linkedSequence      // THe linked GlowSequenceID is same
            )
            && LinkedZone == currentSequenceData.LinkedZone
            && LinkedStructure == currentSequenceData.LinkedStructure
            && LinkedResource == currentSequenceData.LinkedResource
            && LinkedResourceType == currentSequenceData.LinkedResourceType
            && LinkedCrop == currentSequenceData.LinkedCrop
            && LinkedAnimal == currentSequenceData.LinkedAnimal
            && LinkedProfession == currentSequenceData.LinkedProfession
            && LinkedWall == currentSequenceData.LinkedWall
            && LinkedRoof == currentSequenceData.LinkedRoof
            && LinkedTool == currentSequenceData.LinkedTool
            && LinkedWorkGroup == currentSequenceData.LinkedWorkGroup
            && LinkedSocialClassType == currentSequenceData.LinkedSocialClassType
            && LinkedOrganizationType == currentSequenceData.LinkedOrganizationType
            && LinkedEquipmentName == currentSequenceData.LinkedEquipmentName
            && LinkedEquipmentSlot == currentSequenceData.LinkedEquipmentSlot
            && LinkedImportantPersonType == currentSequenceData.LinkedImportantPersonType;
    }

    /// <summary>
    /// Stores a new current linked sequence, only if it is valid. Enables priority-based replacing of linked sequences.
    /// </summary>
    /// <param name="currentSequence"></param>
    public void TryLinkCurrentActiveSequence(GlowSequenceID currentSequence)
    {
        // A sequence equal to the main one, or any of the eight listed opening or building
        // sequences, is never stored as the link.
        if (mainSequence != currentSequence
            && currentSequence != GlowSequenceID.OpenKnowledgeBook
            && currentSequence != GlowSequenceID.BuildZone
            && currentSequence != GlowSequenceID.BuildProductionStructure
            && currentSequence != GlowSequenceID.BuildStorageStructure
            && currentSequence != GlowSequenceID.BuildFurnitureStructure
            && currentSequence != GlowSequenceID.BuildWallOrDoor
            && currentSequence != GlowSequenceID.BuildDecoration
            && currentSequence != GlowSequenceID.BuildRoof
        )
        {
            // Overwrites any earlier link, so each call leaves at most one linked sequence.
            linkedSequence = currentSequence;
        }
        else
        {
            // A rejected id also clears the previous link instead of keeping it.
            linkedSequence = GlowSequenceID.Undefined;
        }
    }

    /// <summary>
    /// Set the linked resource and auto-set the linked resource type if not undefined
    /// </summary>
    /// <param name="res"></param>
    public void SetLinkedResource(ResourceName res) {
        LinkedResource = res;
        // Cleared first so that setting Undefined does not leave the type of a previously set
        // resource behind.
        LinkedResourceType = ResourceType.Undefined;
        if (res != ResourceName.Undefined) {
            LinkedResourceType = EconomyManager.instance.GetResourceType(LinkedResource);
        }
    }
}
