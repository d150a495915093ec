using UnityEngine;
using System;

/// <summary>
/// General class that represents the goal of donating X amount of anything.
/// Each sub-class will determine exactly what is donated, so this is the general behaviour.
/// PGDonate works like this:
///     
///     When it gets activated, the donations already received by the organizations
///     controlled or owned by the player are counted, since the player may have
///     donated before learning about this PGDonate.
///     
///     Then we subscribe to the global EconomyManager's resourceDonatedEvent, so
///     every time that a resource is donated to an organization, this goal
///     grabs that information and counts the amount donated.
///     
///         Donations that do not suit the goal are ignored.
///         
///         Once the desired amount has been donated, the CompleteGoal is called.
///         
///     When deactivated this class unsubscribes to the global EconomyManager's event.
///     
/// </summary>
public class PGDonate : PlayerGoal
{
    // Serialized data. All are optional (undefined), so we have to not assume
    // that all these values will have some data in them.
    private NPCProfessionName toProfession;
    private ResourceName resourceName;
    private OrganizationType organizationType;

    /// <summary>
    /// resourceName is the resource counted; displayedResource is the one the tutorial points at in
    /// the warehouse (for money, the largest coin type given).
    /// </summary>
    public PGDonate(int amount, ResourceName resourceName, ResourceName displayedResource, string labelText, NPCProfessionName toProfession, OrganizationType toOrganization)
        : base(null, labelText, new TutorialSequenceLinkedData(GlowSequenceID.DonateResources, linkedResource: displayedResource, linkedProfession: toProfession, linkedOrganizationType: toOrganization))
    {
        this.resourceName = resourceName;
        this.toProfession = toProfession;
        this.organizationType = toOrganization;
        this.counter = 0;
        this.target = amount;
        this.isCounterType = true;
        UpdateUIText();
    }

    /// <summary>
    /// The listener is added before counting past donations, so the count and the event feed the
    /// same counter.
    /// </summary>
    override public void ActivateGoal() {
        EconomyManager.instance.resourceDonatedEvent.AddListener(OnResourceDonated);

        // Since the player may have donated even before knowing about this goal
        // we count what the player's organizations have already received.
        foreach(ActiveOrganization ao in NPCManager.instance.activeOrganizationDB.GetAllItems()) {
            if(ao.IsControlledOrOwnedByPlayer()) {
                // Only the goal's own resource is counted from past totals, and only for
                // organizations the player controls or owns.
                if(ao.totalyReceivedDonations.TryGetValue(resourceName, out int totalReceived)) {
                    OnResourceDonated(resourceName, totalReceived, ao);
                }
            }
        }
    }

    override public void DeactivateGoal() {
        EconomyManager.instance.resourceDonatedEvent.RemoveListener(OnResourceDonated);

        if (uiItem != null) {
            UnityEngine.Object.Destroy(uiItem.gameObject);
            uiItem = null;
        }
    }

    
    // This gets called when "any" resource gets donated to "any" organization
    // we must filter the donation here and see if it matches the TARGET of the PGDonate goal.
    public void OnResourceDonated(ResourceName resource, int amount, ActiveOrganization activeOrganization) {

        // A donation counts when the resource and organization type both match, when the
        // receiving family has the target profession, or when the resource matches and no
        // recipient is specified; the profession branch does not check the resource.
        if((resource == resourceName && organizationType != OrganizationType.Undefined && activeOrganization.GetOrganizationType() == organizationType) ||
            (toProfession != NPCProfessionName.Undefined && activeOrganization.GetFamilyProfession() == toProfession) ||
            (resource == resourceName && organizationType == OrganizationType.Undefined && toProfession == NPCProfessionName.Undefined)) {
            
            // The counter keeps adding even after completion, so the on-screen progress can exceed
            // the target.
            counter += amount;
            UpdateUIText();

            if (!IsCompleted() && counter >= target) {
                CompleteGoal();
            }
        }
    }

}
