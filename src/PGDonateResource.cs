
/// <summary>
/// Goal of donating a given amount of a resource, optionally to a family with a
/// given profession or to a given type of organization.
/// </summary>
public class PGDonateResource : PGDonate
{ 
    /// <summary>
    /// The same resource is passed twice to the base. The text names the profession first if set,
    /// else the organization type, else anyone.
    /// </summary>
    public PGDonateResource(int amount, ResourceName resourceName, NPCProfessionName toProfession= NPCProfessionName.Undefined, OrganizationType toOrganization= OrganizationType.Undefined) : base(amount, resourceName, resourceName,
            LocalizationManager.GetUIText("PGDonateResource")+" "+LocalizationManager.GetDisplayName(resourceName)+" "+
                            (toProfession != NPCProfessionName.Undefined ? 
                                            LocalizationManager.GetUIText("PGToFamilyWith")+" "+ 
                                            LocalizationManager.GetDisplayNameInstrumental(toProfession)+" "+
                                            LocalizationManager.GetUIText("PGProfession"):
                            toOrganization != OrganizationType.Undefined ?
                                            LocalizationManager.GetUIText("PGToOrganization")+" "+ LocalizationManager.GetDisplayNameDative(toOrganization) :
                            LocalizationManager.GetUIText("PGToAnyone")), toProfession, toOrganization) {

    }
}
