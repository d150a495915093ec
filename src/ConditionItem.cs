/*
 * Shows one active debuff as an icon with a stack count and a hover tooltip, and records which
 * agent, family or health-condition type it stands for according to the definition's context.
 */
using Debuffs;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ConditionItem : MonoBehaviour
{
	public Image image;
	public TMP_Text stackCounter;
	public AgentHealthConditionDebuffType healthCondition;
	public AgentDebuffType agentDebuff;
	public FamilyDebuffType organizationDebuff;
	public DebuffDefinition debuff;
	public UIOnHoverTooltip onHoverTooltip;

	public void SetDebuffCondition(DebuffDefinition debuff, int stacks, bool highlightDebug)
	{
		this.debuff = debuff;
		// Only the field matching the context is written, and the other two type fields keep
		// whatever they held before, so read the one that matches debuff.debuffContext.
		if (debuff.debuffContext == DebuffContext.Agent)
		{
			agentDebuff = debuff.agentDebuffType;
		}
		else if (debuff.debuffContext == DebuffContext.Family)
		{
			organizationDebuff = debuff.familyDebuffType;
		}
		else if (debuff.debuffContext == DebuffContext.AgentHealthCondition)
		{
			healthCondition = debuff.agentHealthConditionDebuffDebuffType;
		}

		image.sprite = debuff.icon;

		stackCounter.gameObject.SetActive(stacks > 1);

		stackCounter.text = stacks.ToString();
		if (highlightDebug)
		{
			image.color = Color.red;
		}
		else
		{
			image.color = Color.white;
		}

		onHoverTooltip.SetDebuffDefinition(debuff);
	}
}
