using System;
using UnityEngine;
using UnityEngine.Events;

using ZoneBehaviors;

/// <summary>
/// Goal that gets completed when the player plants the N amounts of Vegetables that is set on the constructor.
/// </summary>
public class PGPlantVegetables : PlayerGoal
{
    private CookingIngredient cookingIngredient;

    public PGPlantVegetables(int targetAmount) : base(null, 
        LocalizationManager.GetUIText("PGPlant") + " " + LocalizationManager.GetUIText("PGVegetable"),
        new TutorialSequenceLinkedData(GlowSequenceID.AdjustPlanting, 
            GlowSequenceID.Undefined, 
            ZoneName.Farmland)) {
        this.cookingIngredient = CookingIngredient.Vegetable;
        this.counter = 0;
        this.target = targetAmount;
        this.isCounterType = true;
        this.UpdateUIText();
    }


    /// <summary>
    /// The counter is built from the current plantings of every zone before later plant events
    /// arrive.
    /// </summary>
    public override void ActivateGoal() {
        WorldManager.instance.cropPlantedEvent.AddListener(OnCropPlantedAction);
        // check if any zone has these plantables planting on it
        foreach (Zone zone in BuildManager.instance.zoneDB.GetAllItems()) {
            ISoilPlantingZone spz = zone.GetZoneBehaviour() as ISoilPlantingZone;
            if (spz != null) {
                // Every crop is queried (Undefined names none), and amounts of zero add nothing.
                foreach (CropName cn in Enum.GetValues(typeof(CropName))) {
                    if (cn == CropName.Undefined) continue;
                    int amount = spz.GetCropAmount(cn);
                    OnCropPlantedAction(cn, amount);
                }
            }
        }
    }

    public override void DeactivateGoal() {
        WorldManager.instance.cropPlantedEvent.RemoveListener(OnCropPlantedAction);

        if (uiItem != null) {
            UnityEngine.Object.Destroy(uiItem.gameObject);
            uiItem = null;
        }
    }

    /// <summary>
    /// Crops with no harvest resource are skipped; only crops that harvest into a vegetable add
    /// progress.
    /// </summary>
    public void OnCropPlantedAction(CropName cropName, int amount) {
        CropAsset ca = BuildManager.instance.GetCropAsset(cropName);
        if (ca.resourceFromHarvest != null && ca.resourceFromHarvest.cookingIngredient == cookingIngredient) {
            counter += amount;
            UpdateUIText();

            if (!IsCompleted() && counter >= target) {
                CompleteGoal();
            }
        }
    }
}
