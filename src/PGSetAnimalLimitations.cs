/*
 * A goal that holds while any zone with an animal behaviour allows at least targetValue of one
 * animal. It rechecks all zones whenever that animal's limits are adjusted. It completes when the
 * condition becomes true and undoes completion when no zone qualifies any more.
 */
using UnityEngine;
using UnityEngine.Events;

public class PGSetAnimalLimitations : PlayerGoal
{
    private float targetValue;
    private AnimalName animal;
    public PGSetAnimalLimitations(float targetValue, ZoneName zone, AnimalName animal) : base(null, LocalizationManager.GetUIText("PGIncreaseLimitedAmountToOwn") + " " + LocalizationManager.GetDisplayName(animal) + " " + LocalizationManager.GetUIText("PGTo") + " " + targetValue.ToString() , new TutorialSequenceLinkedData(GlowSequenceID.AdjustAnimalLimits, GlowSequenceID.Undefined, zone, StructureName.Undefined, ResourceName.Undefined, ResourceType.Undefined, animal, WallName.Undefined, CropName.Undefined, RoofName.Undefined, ToolName.Undefined, NPCProfessionName.Undefined, WorkGroupName.Undefined, SocialClassType.Undefined, OrganizationType.Undefined, EquipmentSlot.Undefined, EquipmentName.None, ImportantPersonType.Undefined), TutorialChapters.Undefined)
    {
        this.targetValue = targetValue;
        this.isCounterType = false;
        this.animal = animal;
        UpdateUIText();
    }
    public override void ActivateGoal()
    {
        AnimalManager.instance.animalLimitationsAdjustedEvent.AddListener(OnAnimalLimitationsAdjusted);
        ValidateCondition();
    }
    public override void DeactivateGoal()
    {
        AnimalManager.instance.animalLimitationsAdjustedEvent.RemoveListener(OnAnimalLimitationsAdjusted);
        if (this.uiItem != null)
        {
            GameObject.Destroy(uiItem.gameObject);
            this.uiItem = null;
        }
    }
    /// <summary>
    /// Limit changes for other animals are ignored, and newVal is not used; a match triggers a full
    /// rescan of the zones.
    /// </summary>
    public void OnAnimalLimitationsAdjusted(AnimalName animal, int newVal)
    {
        if (this.animal == animal)
        {
            ValidateCondition();
        }
    }
    private void ValidateCondition()
    {
        bool isValid = false;
        foreach (Zone zone in BuildManager.instance.zoneDB.GetAllItems())
        {
            ZoneBehaviors.IAnimalZone animalZone = zone.GetZoneBehaviour() as ZoneBehaviors.IAnimalZone;
            // The zone passed to the constructor only feeds the tutorial data, so here any zone
            // can qualify. For example, a target of 5 passes a zone whose maximum is 5 or more.
            if (animalZone != null && animalZone.GetAnimalZone().zoneAnimalData[animal].maxAnimalsInZone >= targetValue)
            {
                isValid = true;
                break;
            }
        }

        // The two branches keep completion in step with the current limits in both directions, and
        // they do nothing when the state already matches.
        if (!completed & isValid)
        {
            CompleteGoal();
        }
        else if (completed && !isValid)
        {
            UndoCompletion();
        }
    }
}
