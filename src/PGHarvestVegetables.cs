/*
 * Counts produced units of every resource whose cooking ingredient is vegetable. It seeds the
 * count from the global produced totals on activation, then adds amounts from the world's
 * resource-produced event until the target is reached. Completion is never undone here.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;


/// <summary>
/// This Player Goal will mark as completed once the player has harvested the amount
/// of vegetables that is established in the targetAmount.
/// </summary>
public class PGHarvestVegetables : PlayerGoal
{
    // Serialized data
    private CookingIngredient cookingIngredient;

    /// <summary>
    /// cookingIngredient is fixed to vegetable, so both the label and the matching rule refer to
    /// vegetables.
    /// </summary>
    public PGHarvestVegetables(int amount, TutorialChapters chapterName = TutorialChapters.Undefined, int page = 0) : base(null, LocalizationManager.GetUIText("PGHarvest") + " " + LocalizationManager.GetUIText("PGVegetable"), 
                                                    tutorialSequenceLinkedData: null,
                                                    chapterName: chapterName, page: page) {
        this.counter = 0;
        this.target = amount;
        this.cookingIngredient = CookingIngredient.Vegetable;
        this.isCounterType = true;
        UpdateUIText();
    }


    public override void ActivateGoal() {
        WorldManager.instance.allResourceProducedEvent.AddListener(OnResourceAddedAction);
        // Sums the stored totals of all matching resources; for example, two vegetable resources
        // with 5 and 7 produced give 12.
        foreach(KeyValuePair<ResourceName, int> res in EconomyManager.instance.currentGlobalResourceTracker.producedResources) {
            if(EconomyManager.instance.GetResourceIngredient(res.Key) == cookingIngredient) {
                counter += res.Value;
            }
        }
        // Past harvests alone may meet the target, which completes the goal right away.
        if (counter >= target) {
            CompleteGoal();
        }
        UpdateUIText();
    }

    public override void DeactivateGoal() {
        WorldManager.instance.allResourceProducedEvent.RemoveListener(OnResourceAddedAction);

        if (uiItem != null) {
            MonoBehaviour.Destroy(uiItem.gameObject);
            uiItem = null;
        }
    }


    /// <summary>
    /// Each produced resource is mapped to its ingredient, so any resource of the vegetable kind
    /// counts, not one named resource.
    /// </summary>
    public void OnResourceAddedAction(ResourceName resource, int amount) {

        CookingIngredient ci = EconomyManager.instance.GetResourceIngredient(resource);
        if (cookingIngredient == ci) {
            counter += amount;
            UpdateUIText();

            if (!IsCompleted() && counter >= target) {
                CompleteGoal();
            }
        }
    }

}
