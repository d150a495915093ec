/*
 * Shows a relationship pair by filling two NPC tree items, one for each NPC, with no colouring
 * mode.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIRelationshipPairItem : MonoBehaviour
{
    public NPCTreeItem mainNPC;
    public NPCTreeItem partnerNPC;

    /// <summary>
    /// Both items get the same false flag and no colouring, so a pair shows only the two NPCs.
    /// </summary>
    public void SetPair(WorldNPC mainNPC, WorldNPC partnerNPC)
    {
        this.mainNPC.SetNPC(mainNPC, false, WorkGroupMembersContentColoringMode.None);
        this.partnerNPC.SetNPC(partnerNPC, false, WorkGroupMembersContentColoringMode.None);
    }
}
