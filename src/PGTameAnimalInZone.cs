/*
 * A counter goal that counts tamed animals of one kind whose zone asset has the given zone name.
 * Activation resets the counter, subscribes to the world's tamed event, and replays every animal
 * already held by player-controlled or player-owned organizations as a taming. OnAnimalTamed
 * handles both the replay and live events. It completes the goal once the counter reaches the
 * target.
 */
using UnityEngine;
using UnityEngine.Events;

public class PGTameAnimalInZone : PlayerGoal
{
    private AnimalName animal;
    private ZoneName zone;
    public PGTameAnimalInZone(AnimalName animal, ZoneName zone, int amount) : base(null, LocalizationManager.GetUIText("PGTame") + " " + LocalizationManager.GetDisplayName(animal), new TutorialSequenceLinkedData(GlowSequenceID.AdjustAnimalLimits, GlowSequenceID.Undefined, zone, StructureName.Undefined, ResourceName.Undefined, ResourceType.Undefined, animal, WallName.Undefined, CropName.Undefined, RoofName.Undefined, ToolName.Undefined, NPCProfessionName.Undefined, WorkGroupName.Undefined, SocialClassType.Undefined, OrganizationType.Undefined, EquipmentSlot.Undefined, EquipmentName.None, ImportantPersonType.Undefined), TutorialChapters.Undefined)
    {
        this.animal = animal;
        this.zone = zone;
        this.counter = 0;
        this.target = amount;
        this.isCounterType = true;
        UpdateUIText();
    }
    public override void ActivateGoal()
    {
        // Resetting before the replay stops animals from being counted twice when the goal is
        // activated again.
        this.counter = 0;
        UpdateUIText();
        WorldManager.instance.animalTamedEvent.AddListener(OnAnimalTamed);
        foreach (ActiveOrganization activeFamily in NPCManager.instance.activeOrganizationDB.GetAllItems())
        {
            if (activeFamily.IsControlledOrOwnedByPlayer())
            {
                // The species and zone filters are applied in OnAnimalTamed, not by this lookup.
                foreach (ActiveAnimal activeAnimal in activeFamily.GetActiveFamilyAnimals(AnimalName.Undefined))
                {
                    // Existing animals are replayed as tamings; counter is reset on activation,
                    // so reactivation counts them once.
                    OnAnimalTamed(activeAnimal);
                }
            }
        }
    }
    public override void DeactivateGoal()
    {
        WorldManager.instance.animalTamedEvent.RemoveListener(OnAnimalTamed);
        if (this.uiItem != null)
        {
            GameObject.Destroy(uiItem.gameObject);
            this.uiItem = null;
        }
    }
    public void OnAnimalTamed(ActiveAnimal activeAnimal)
    {
        // Matching is by the name on the zone's asset, not by a specific zone object. The counter
        // may pass the target, but CompleteGoal runs only once.
        if (activeAnimal.animalName == animal && activeAnimal.zone.GetZoneAsset().zoneName == zone)
        {
            counter++;
            UpdateUIText();

            if (!IsCompleted() && counter >= target)
            {
                CompleteGoal();
            }
        }
    }
}
