/*
 * A counter goal that adds up the amounts of one resource reported through the economy's seizure
 * event, and keeps only those whose organization has the given profession. The constructor builds
 * the localized label and the tutorial link, and sets the target to the requested amount.
 * ActivateGoal subscribes to the seizure event and then replays the stored seizure totals of each
 * player-controlled or player-owned organization through the same handler. DeactivateGoal
 * unsubscribes and destroys the UI item.
 */
using UnityEngine;
using UnityEngine.Events;

public class PGSeize : PlayerGoal
{
    private NPCProfessionName fromProfession;
    private ResourceName resourceName;
    public PGSeize(int amount, ResourceName resourceName, NPCProfessionName fromProfession) : base(null, LocalizationManager.GetUIText("PGSeizeResource") + " " + LocalizationManager.GetDisplayName(resourceName) + " " +
                                                                            LocalizationManager.GetUIText("PGFromFamilyWith") + " " + LocalizationManager.GetDisplayNameInstrumental(fromProfession) + " " + LocalizationManager.GetUIText("PGProfession"), new TutorialSequenceLinkedData(GlowSequenceID.SeizeResources, GlowSequenceID.Undefined, ZoneName.Undefined, StructureName.Undefined, resourceName, ResourceType.Undefined, AnimalName.Undefined, WallName.Undefined, CropName.Undefined, RoofName.Undefined, ToolName.Undefined, fromProfession, WorkGroupName.Undefined, SocialClassType.Undefined, OrganizationType.Undefined, EquipmentSlot.Undefined, EquipmentName.None, ImportantPersonType.Undefined), TutorialChapters.Undefined)
    {
        this.fromProfession = fromProfession;
        this.resourceName = resourceName;
        this.counter = 0;
        this.target = amount;
        this.isCounterType = true;
        UpdateUIText();
    }
    public override void ActivateGoal()
    {
        EconomyManager.instance.resourceSeizedEvent.AddListener(OnResourceSeized);
        foreach (ActiveOrganization activeFamily in NPCManager.instance.activeOrganizationDB.GetAllItems())
        {
            // Only organizations with a recorded total for this resource are replayed, and the
            // whole total is passed as one amount; for example, a stored 30 adds 30 at once.
            if (activeFamily.IsControlledOrOwnedByPlayer() && activeFamily.totalyReceivedSeizures.ContainsKey(resourceName))
            {
                OnResourceSeized(resourceName, activeFamily.totalyReceivedSeizures[resourceName], activeFamily);
            }
        }
    }
    public override void DeactivateGoal()
    {
        EconomyManager.instance.resourceSeizedEvent.RemoveListener(OnResourceSeized);
        if (this.uiItem != null)
        {
            GameObject.Destroy(uiItem.gameObject);
            this.uiItem = null;
        }
    }
    /// <summary>
    /// Shared by live events and the activation replay. An amount is added only when both the
    /// resource and the organization's profession match. The counter may grow past the target, but
    /// CompleteGoal runs once because of the IsCompleted check; for example, with target 50 and
    /// counter 40, a seizure of 20 gives 60 and completes the goal.
    /// </summary>
    public void OnResourceSeized(ResourceName resource, int amount, ActiveOrganization activeOrganization)
    {
        if (resource == resourceName && activeOrganization.GetFamilyProfession() == fromProfession)
        {
            counter += amount;
            UpdateUIText();

            if (!IsCompleted() && counter >= target)
            {
                CompleteGoal();
            }
        }
    }
}
