/*
 * Sizes three vertical bars for an NPC's STR, INT and DEX values relative to the game's maximum
 * stat points, and hands the NPC to the hover tooltip.
 */
using UnityEngine;
public class StatsBars : MonoBehaviour
{
	public RectTransform strTransform;
	public RectTransform intTransform;
	public RectTransform charTransform;
	public UIOnHoverTooltip hoverTooltip;
	float maxSize;

	public bool SetStatValues(WorldNPC npc)
	{
		int strength = npc.baseNPC.STR;
        int intelligence = npc.baseNPC.INT;
        int character = npc.baseNPC.DEX;

        hoverTooltip.SetWorldNPC(npc);

        // Any value below zero or above the maximum leaves the bars unchanged and returns false,
        // after the tooltip has already been set.
        if (strength > GameManager.instance.gameSettings.maxStatPoints 
            || intelligence > GameManager.instance.gameSettings.maxStatPoints 
            || character > GameManager.instance.gameSettings.maxStatPoints 
            || strength < 0 || character < 0 || intelligence < 0)
		{
			return false;
		}

		maxSize = GetComponent<RectTransform>().sizeDelta.y;
		// Height is one plus the value's share of this object's height: with a height of 100, STR
		// 5 and a maximum of 10, the bar is 51 tall.
		strTransform.sizeDelta = new Vector2(strTransform.sizeDelta.x, 1 + maxSize * strength / GameManager.instance.gameSettings.maxStatPoints);
		intTransform.sizeDelta = new Vector2(intTransform.sizeDelta.x, 1 + maxSize * intelligence / GameManager.instance.gameSettings.maxStatPoints);
		charTransform.sizeDelta = new Vector2(charTransform.sizeDelta.x, 1 + maxSize * character / GameManager.instance.gameSettings.maxStatPoints);

		return true;
	}
}
