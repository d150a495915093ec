/*
 * Shows a need's icon from its definition in the AI manager next to the need's localized name.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Needs;

public class UINeedItem : MonoBehaviour
{
	public Image needIcon;
	public TMP_Text text;

	public void SetNeed(AgentNeedName need)
	{
		needIcon.sprite = AIManager.instance.GetNPCNeedDefinition(need).icon;
		text.text = LocalizationManager.GetDisplayName(need);
	}	
}
