/*
 * A toggle that picks a profession for one starting family. Switching it on records that
 * profession under the family's index in the new-game configuration, and its icon and tooltip show
 * the profession.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StartingFamilyProfessionToggle : MonoBehaviour
{
    public Toggle toggle;
    public Image professionIcon;

    public int familyNumber;
    public NPCProfessionName profession;

    public UIOnHoverTooltip onHoverTooltip;

    public void Init(int familyNumber, NPCProfessionName profession)
    {
        this.familyNumber = familyNumber;
        this.profession = profession;

        professionIcon.sprite = NPCManager.instance.GetProfessionIcon(profession);

        toggle.onValueChanged.AddListener(delegate { OnStartingFamilyProfessionToggleChaged(toggle.isOn); });

        onHoverTooltip.displayType = UIOnHoverTooltipDisplayType.ProfessionName;
        onHoverTooltip.professionName = profession;
    }

    public void OnStartingFamilyProfessionToggleChaged(bool val)
    {
        // Switching off records nothing, so the value stays at whichever toggle for that family
        // was last switched on.
        if (val)
        {
            LoadingManager.instance.lastGameConfig.startingFamilyChosenProfession[familyNumber] = profession;
        }
    }
}
