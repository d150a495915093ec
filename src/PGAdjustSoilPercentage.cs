/*
 * Tracks a player goal that completes once a soil percentage reported for a planting zone equals a
 * fixed target value. Activation subscribes to the world's soil-adjustment event. It then passes
 * the current value of every zone whose behaviour implements the soil planting interface to the
 * same handler, so a zone that already matches completes the goal at once. Deactivation
 * unsubscribes and destroys the goal's UI item.
 */
using UnityEngine;

public class PGAdjustSoilPercentage : PlayerGoal
{
    private float targetValue;
    public PGAdjustSoilPercentage(float targetValue) : base(null, LocalizationManager.GetUIText("PGAdjustSoilPercentage") + " " + targetValue.ToString(), new TutorialSequenceLinkedData(GlowSequenceID.AdjustSoilPercentage, GlowSequenceID.Undefined, ZoneName.Farmland, StructureName.Undefined, ResourceName.Undefined, ResourceType.Undefined, AnimalName.Undefined, WallName.Undefined, CropName.Undefined, RoofName.Undefined, ToolName.Undefined, NPCProfessionName.Undefined, WorkGroupName.Undefined, SocialClassType.Undefined, OrganizationType.Undefined, EquipmentSlot.Undefined, EquipmentName.None, ImportantPersonType.Undefined))
    {
        this.targetValue = targetValue;

        // Flagged as not a counter goal; the target value appears only in the label text built in
        // the base call.
        isCounterType = false;
        UpdateUIText();
    }

    public override void ActivateGoal()
    {
        WorldManager.instance.soilPercentageAdjustedEvent.AddListener(OnSoilPercentageAdjusted);
        // Init percentage
        foreach (Zone zone in BuildManager.instance.zoneDB.GetAllItems())
        {
            ZoneBehaviors.ISoilPlantingZone soilZoneBehaviour = zone.GetZoneBehaviour() as ZoneBehaviors.ISoilPlantingZone;
            if (soilZoneBehaviour != null)
            {
                float percentage = soilZoneBehaviour.GetIgnoreSoilPercentage();
                OnSoilPercentageAdjusted(percentage);
            }
        }
    }

    public override void DeactivateGoal()
    {
        WorldManager.instance.soilPercentageAdjustedEvent.RemoveListener(OnSoilPercentageAdjusted);

        if (uiItem != null)
        {
            GameObject.Destroy(uiItem.gameObject);
            uiItem = null;
        }
    }

    public void OnSoilPercentageAdjusted(float newVal)
    {
        // This is exact float equality: with a target of 50, a reported 50 completes the goal but
        // 49.9 does not. Nothing here undoes completion if the value changes later.
        if (newVal == targetValue)
        {
            CompleteGoal();
        }
    }
}
