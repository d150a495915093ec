/*
 * Lists the animals of a family waiting to be accepted, one row per animal kind with its count.
 * The data comes from the parent's UIOnHoverTooltip, through its parentInfoGameObject, to the
 * UIAcceptNewFamily and its worldOrganization. Each row is an active clone of the item template
 * placed under rectTransform. Refresh does nothing.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class AnimalInfoHover : MonoBehaviour, IUIHoverItem
{
    public UIAnimalItem item; //"Template" for animal item

    public RectTransform rectTransform;

    public void Spawn(Vector2 offset, UIOnHoverTooltip onHoverTooltip)
    {
        rectTransform.anchoredPosition = offset;

        // Needs a parent carrying UIOnHoverTooltip whose parentInfoGameObject holds a
        // UIAcceptNewFamily. The dictionary groups the family's animals by kind.
        Dictionary<AnimalName, List<WorldAnimal>> animalFamilyDict = transform.parent.GetComponent<UIOnHoverTooltip>().parentInfoGameObject.GetComponent<UIAcceptNewFamily>().worldOrganization.GetFamilyAnimalsDict();
        foreach (KeyValuePair<AnimalName, List<WorldAnimal>> kvp in animalFamilyDict)
        {
            GameObject newAnimalItem = Instantiate(item.gameObject, rectTransform);
            newAnimalItem.GetComponent<UIAnimalItem>().SetAnimal(kvp.Key, kvp.Value.Count);
            newAnimalItem.SetActive(true);
        }

        GetComponent<Canvas>().sortingLayerName = "UI";
        rectTransform.localScale = Vector3.one;
    }
	public void Refresh() { }
}
