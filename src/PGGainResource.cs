/*
 * Counts produced units of one resource toward a target. It seeds the count from the global
 * produced-resource tracker when activated, then adds each amount reported by the world's
 * resource-produced event. Simple meals also count when the target resource is normal meal. This
 * goal never calls UndoCompletion.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Goal that gets completed when the player produces a certain amount of a resource.
/// </summary>
public class PGGainResource : PlayerGoal
{
    // Serialized data
    private ResourceName resource;

    /// <summary>
    /// The label uses the PGProduce text unless customVerb names another UI text key. Tutorial
    /// data, chapter and page go straight to the base.
    /// </summary>
    public PGGainResource(ResourceName resource, int amount, TutorialSequenceLinkedData tutorialSequence = null, TutorialChapters chapterName = TutorialChapters.Undefined, int page = 0, string customVerb = "") : base(null, (customVerb == "" ? LocalizationManager.GetUIText("PGProduce") : LocalizationManager.GetUIText(customVerb)) + " "+LocalizationManager.GetDisplayName(resource), tutorialSequence, chapterName, page) {
        this.counter = 0;
        this.target = amount;
        this.resource = resource;
        this.isCounterType = true;
        UpdateUIText();
    }


    public override void ActivateGoal() {
        WorldManager.instance.allResourceProducedEvent.AddListener(OnResourceAddedAction);
        // For normal meals the seed is the sum of both meal totals; for example, 4 simple and 6
        // normal meals produced give 10. For other resources the stored total replaces counter.
        if (resource == ResourceName.NormalMeal) {
            // simple meals count towards normal meals too
            if (EconomyManager.instance.currentGlobalResourceTracker.producedResources.ContainsKey(ResourceName.SimpleMeal)) {
                counter += EconomyManager.instance.currentGlobalResourceTracker.producedResources[ResourceName.SimpleMeal];
            }
            if (EconomyManager.instance.currentGlobalResourceTracker.producedResources.ContainsKey(ResourceName.NormalMeal)) {
                counter += EconomyManager.instance.currentGlobalResourceTracker.producedResources[ResourceName.NormalMeal];
            }
        }else if( EconomyManager.instance.currentGlobalResourceTracker.producedResources.ContainsKey(resource)) {
            counter = EconomyManager.instance.currentGlobalResourceTracker.producedResources[resource];
        }

        // A target already met by past production completes the goal at once.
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
    /// The parameter shadows the field, so the field is reached through this. Simple meals also add
    /// here when the target is normal meal.
    /// </summary>
    public void OnResourceAddedAction(ResourceName resource, int amount) {
        if (this.resource == resource || (this.resource == ResourceName.NormalMeal && resource == ResourceName.SimpleMeal)) {
            counter += amount;
            UpdateUIText();

            if (!IsCompleted() && counter >= target) {
                CompleteGoal();
            }
        }
    }
}
