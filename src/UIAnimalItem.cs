/*
 * Fills an animal row with the animal's icon and its localized name, with an optional count shown
 * before the name.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIAnimalItem : MonoBehaviour
{
    public Image animalImage;
    public TMP_Text animalName;

    public void SetAnimal(AnimalName animal, int amount = -1)
    {
        animalImage.sprite = AnimalManager.instance.GetAnimalAsset(animal).animalIcon;
        animalName.text = "";
        // The default of -1 means no count; an amount of 3 shows "3x " before the name.
        if(amount != -1)
        {
            animalName.text += amount.ToString() + "x ";
        }
        animalName.text += LocalizationManager.GetDisplayName(animal);
    }
}
