/*
 * Decides once, at Start, whether this dropdown item's tutorial glow turns on, using the rule
 * chosen in glowingType; nothing here turns the glow off again.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIDropdownItemGlowActivator : MonoBehaviour
{
    public UITutorialElementGlow glowElement;
    public TMP_Text label;
    public Image icon;
    public string optionKeyToActivate;
    public DropdownGlowActivatorType glowingType;

    private void Start()
    {
        switch (glowingType)
        {
            // Types without a case below leave the glow untouched.
            default:
                break;

            case DropdownGlowActivatorType.Auto:
                glowElement.ToggleActivated(true);
                break;

            case DropdownGlowActivatorType.UndefinedProfession:
                if (TutorialSequenceManager.instance.IsCurrentSequenceLinkedWithProfession(NPCProfessionName.Undefined))
                {
                    glowElement.ToggleActivated(true);
                }
                break;

            case DropdownGlowActivatorType.GlowingProfession:
                // Matches when the icon's sprite name equals the enum name of the profession
                // linked to the current tutorial sequence.
                if(icon.sprite.name == TutorialSequenceManager.instance.GetTutorialSequenceData().LinkedProfession.ToString())
                {
                    glowElement.ToggleActivated(true);
                }
                break;

            case DropdownGlowActivatorType.ItemText:
                // Compares the shown text with the localized text for optionKeyToActivate, so the
                // match follows the current language.
                if(label.text == LocalizationManager.GetUIText(optionKeyToActivate))
                {
                    glowElement.ToggleActivated(true);
                }
                break;
        }
    }
}
