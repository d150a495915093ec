/*
 * Shows a profession's icon and localized name, and, when a level label is assigned, its level out
 * of the game's maximum ability points, e.g. "3/10".
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ProfessionItem : MonoBehaviour
{
	public Image icon;
	public TMP_Text professionName;
	public TMP_Text professionLvl;

	public bool SetProfession(NPCProfession profession)
	{
		icon.sprite = profession.GetProfessionIcon();
		professionName.text = LocalizationManager.GetDisplayName(profession.GetProfessionName());

		if(professionLvl != null)
        {
			professionLvl.text = profession.GetProfessionLvl().ToString() + "/" + GameManager.instance.gameSettings.maxAbilityPoints.ToString();
		}

		return true;
	}
}
