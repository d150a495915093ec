/*
 * Shows one animal's icon and count, optionally followed by its localized name, and hides itself
 * while the count is zero or below. SetAnimal and SetAnimalAmount each store their input and then
 * call UpdateAnimal, so they can be called in either order.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AnimalListItem : MonoBehaviour
{
    [SerializeField] private Image icon;
    [SerializeField] private TMP_Text resourceNumberText;
    private AnimalName animalName;
    private int val;
    private bool isVisible = false;
    private bool displayWithName = false;

    public void UpdateAnimal()
    {
        resourceNumberText.text = $"{val}";
        if (displayWithName)
        {
            resourceNumberText.text += $" {LocalizationManager.GetDisplayName(animalName)}";
        }
        // The item stays inactive until SetAnimal has set isVisible, and also while the count is
        // zero or negative.
        gameObject.SetActive(isVisible && val > 0);
    }

    public void SetAnimal(AnimalName animalName, bool displayWithName = false)
    {
        this.icon.sprite = AnimalManager.instance.GetAnimalAsset(animalName).animalIcon;
        this.animalName = animalName;
        this.isVisible = true;
        this.displayWithName = displayWithName;
        UpdateAnimal();
    }

    public void SetAnimalAmount(int value)
    {
        this.val = value;
        UpdateAnimal();
    }
}
