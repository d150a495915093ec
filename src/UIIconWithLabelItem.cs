/*
 * Fills a UI row with an icon and a localized label and then shows it. The row can describe a
 * resource, a resource with an amount, a health condition or one of two fixed cases. Each Setup
 * variant sets the sprite and text, marks setup as finished and activates the object. Awake
 * applies the resource set in the inspector only when no Setup call has run first.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debuffs;

public class UIIconWithLabelItem : MonoBehaviour
{
    public Image resourceIcon;
    public TMP_Text resourceLabel;

    public ResourceName resource;

    /// <summary>
    /// Set before SetActive(true) in every Setup variant, so the Awake that activation may trigger
    /// does not overwrite the label with the serialized resource.
    /// </summary>
    private bool setupFinished;

    public void Awake()
    {
        if (!setupFinished)
            Setup(resource);
    }

    public void Setup(ResourceName resource)
    {
        this.resource = resource;
        resourceIcon.sprite = EconomyManager.instance.GetResourceIcon(resource);
        resourceLabel.text = LocalizationManager.GetDisplayName(resource);

        setupFinished = true;
        gameObject.SetActive(true);
    }

    public void Setup(ResourceName resource, int amount)
    {
        this.resource = resource;
        resourceIcon.sprite = EconomyManager.instance.GetResourceIcon(resource);
        // The amount is appended after a single space, so 3 of a resource reads as its display
        // name followed by " 3".
        resourceLabel.text = LocalizationManager.GetDisplayName(resource) + " " + amount.ToString();

        setupFinished = true;
        gameObject.SetActive(true);
    }

    public void SetupPie()
    {
        resourceIcon.sprite = EconomyManager.instance.GetResourceIcon(ResourceName.ApplePie);
        resourceLabel.text = LocalizationManager.GetUIText("UI_Tutorial_VariousPies");

        setupFinished = true;
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Unlike the resource variants, this leaves the resource field unchanged.
    /// </summary>
    public void Setup(AgentHealthConditionDebuffType healthCondition)
    {
        resourceIcon.sprite = DebuffManager.instance.debuffFactory.GetHealthConditionDebuffDefinition(healthCondition).icon;
        resourceLabel.text = LocalizationManager.GetDisplayName(healthCondition);

        setupFinished = true;
        gameObject.SetActive(true);
    }

    public void SetupFracture()
    {
        resourceIcon.sprite = DebuffManager.instance.debuffFactory.GetHealthConditionDebuffDefinition(AgentHealthConditionDebuffType.ArmFracture).icon;
        // The icon comes from the arm-fracture debuff definition, while the label uses the general
        // fracture condition name.
        resourceLabel.text = LocalizationManager.GetDisplayName(HealthConditionType.Fracture);

        setupFinished = true;
        gameObject.SetActive(true);
    }
}
