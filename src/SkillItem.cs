/*
 * Shows a skill's icon, taken from the skill factory, next to its localized name.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Skills;

public class SkillItem : MonoBehaviour
{
	public Image icon;
	public TMP_Text skillName;

	public void SetSkill(SkillName skill)
	{
		icon.sprite = NPCManager.instance.skillFactory.GetSkillIcon(skill);
		skillName.text = LocalizationManager.GetDisplayName(skill);
	}
}
