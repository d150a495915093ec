/*
 * Header for one resource category that flips between open and closed on each click. Each flip
 * swaps the indicator sprite to match and tells UIPlayerResources to show or hide that category.
 * The state starts open, and SetResourceType sets the category and label without changing it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ResourceTypeListItem : MonoBehaviour
{
    [SerializeField] UIPlayerResources playerResourcesScript;
    [SerializeField] Image categoryOpenIndicator;
    [SerializeField] TMP_Text resourceTypeLabel;
    [SerializeField] Button button;
    [SerializeField] Sprite categoryOpenSprite;
    [SerializeField] Sprite categoryClosedSprite;
    ResourceType resourceType;

    // Start is called before the first frame update
    public void Start()
    {
        button.onClick.AddListener(OnButtonClickAction);
        if (toggle)
        {
            categoryOpenIndicator.sprite = categoryOpenSprite;
        }
        else
        {
            categoryOpenIndicator.sprite = categoryClosedSprite;
        }
    }

    public void OnButtonClickAction()
    {
        // The state is flipped first so that the sprite and the ToggleCategory call both use the
        // new value.
        toggle = !toggle;
        if (toggle)
        {
            categoryOpenIndicator.sprite = categoryOpenSprite;
        }
        else
        {
            categoryOpenIndicator.sprite = categoryClosedSprite;
        }
        playerResourcesScript.ToggleCategory(resourceType, toggle);
    }
    /// <summary>
    /// Open state, true until the first click.
    /// </summary>
    bool toggle = true;
    public void SetResourceType(ResourceType resourceType)
    {
        this.resourceType = resourceType;
        resourceTypeLabel.text = LocalizationManager.GetDisplayName(resourceType);
    }

    public ResourceType GetResourceType()
    {
        return resourceType;
    }
}
