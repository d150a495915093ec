/*
 * One row of a market list, with an icon, a name and an amount label, filled by whichever Init
 * overload matches the entry. The resource and animal overloads also store what the row is for and
 * its amount. The cooking and animal food ones only set the visible text.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIMarketListItem : MonoBehaviour {
    public Image resourceIcon;
    public TMP_Text resourceNameLabel;
    public TMP_Text resourceAmountLabel;

    public ResourceName resourceName;
    public AnimalName animal; 
    public bool isMale;

    private int amount;

    public void Init(ResourceCostTuple res) {
        resourceName = res.first;
        resourceIcon.sprite = EconomyManager.instance.GetResourceIcon(res.first);
        resourceNameLabel.text = LocalizationManager.GetDisplayName(res.first);
        amount = res.second;
        resourceAmountLabel.text = amount.ToString();
    }
    public void Init(ResourceName res, int amount) {
        resourceName = res;
        resourceIcon.sprite = EconomyManager.instance.GetResourceIcon(res);
        resourceNameLabel.text = LocalizationManager.GetDisplayName(res);
        this.amount = amount;
        resourceAmountLabel.text = this.amount.ToString();
    }
    public void Init(AnimalName animal, int amount, bool isMale) {
        this.animal = animal;
        this.isMale = isMale;
        resourceIcon.sprite = AnimalManager.instance.GetAnimalAsset(animal).animalIcon;
        // The name joins the animal's display name with a localized male or female suffix, chosen
        // by isMale.
        resourceNameLabel.text = LocalizationManager.GetDisplayName(animal) + ", " + ((isMale) ? LocalizationManager.GetUIText("UI_Gender_MaleAnimal") : LocalizationManager.GetUIText("UI_Gender_FemaleAnimal"));
        this.amount = amount;
        resourceAmountLabel.text = this.amount.ToString();
    }

    public void Init(CookingIngredient category, int weight) {
        resourceIcon.sprite = EconomyManager.instance.GetCookingIngredientIcon(category);
        // Undefined means any ingredient and gets its own label. Other categories get a prefix
        // before their display name.
        if (category == CookingIngredient.Undefined) {
            resourceNameLabel.text = LocalizationManager.GetUIText("AnyIngredientLabel");
        } else {
            resourceNameLabel.text = LocalizationManager.GetUIText("AnyPrefix") + LocalizationManager.GetDisplayName(category);
        }
        // The weight is divided by 1000 and shown with one decimal and a KG suffix, so 2500
        // displays 2.5KG and 1234 displays 1.2KG.
        resourceAmountLabel.text = (weight / 1000f).ToString("0.0") + "KG";
    }
    public void InitAnimalFood(int weight) {
        resourceIcon.sprite = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.TameAnimal);
        resourceNameLabel.text = LocalizationManager.GetUIText("AnimalFoodLabel");
        resourceAmountLabel.text = (weight / 1000f).ToString("0.0") + "KG";
    }

    public void Init(ResourceName res, int amountA, int amountB, int amountC) {
        resourceName = res;
        resourceIcon.sprite = EconomyManager.instance.GetResourceIcon(res);
        resourceNameLabel.text = LocalizationManager.GetDisplayName(res);
        // Only the first value is kept as the amount, while all three appear in the label, as (5,
        // 0, 20).
        amount = amountA;
        resourceAmountLabel.text = "(" + amountA.ToString() + ", " + amountB.ToString() + ", " + amountC.ToString() + ")";
    }

    public void Init(ResourceName res, int amountA, int amountB) {
        resourceName = res;
        resourceIcon.sprite = EconomyManager.instance.GetResourceIcon(res);
        resourceNameLabel.text = LocalizationManager.GetDisplayName(res);
        // Shows amountA over amountB, as 7/10, and stores only amountA.
        amount = amountA;
        resourceAmountLabel.text = amountA.ToString() + "/" + amountB.ToString();
    }

    /// <summary>
    /// Rewrites the label as the plain running total, which replaces any bracketed or slash form an
    /// earlier Init set.
    /// </summary>
    public void AddAmount(int addAmount) {
        amount += addAmount;
        resourceAmountLabel.text = amount.ToString();
    }
}
