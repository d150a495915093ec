/*
 * One cell of a family or work-group tree that shows an NPC's preview and status marks and
 * forwards clicks to the population book. SetNPC resets the cell and subscribes to the NPC's
 * change event so the preview follows changes, and that subscription is removed when the cell is
 * rebound or destroyed. Selecting a cell also lights the partner and relative marks on the cells
 * it is linked to.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;
public class NPCTreeItem : MonoBehaviour
{
	public Image npcUIPreview;
	public Button npcButton;
	public List<NPCTreeItem> relatives;
	public NPCTreeItem partner;
	public Image bg;
	public Sprite BG_unselected;
	public Sprite BG_selected;
	public Sprite BG_empty;
	public GameObject indirectMark;
	public GameObject relativesMark;
	public GameObject partnerMark;
	public GameObject deadMark;
	public TMP_Text title;
	public bool isLineageTreeItem = false;
	public bool isLineageTreePartnerItem;
	public Image unassignableHighlight;

	public UIPopulationBook UIBookDialoguePopulationBookScript;
	public WorldNPC npc = null;
	public UITutorialElementGlow elementGlow;
	public WorkGroupMembersContentColoringMode coloringMode = WorkGroupMembersContentColoringMode.None;

	public void Awake()
	{
		npcButton.onClick.AddListener(OnNPCButtonClick);
	}

	public void HighlightAsRelative(bool val)
	{
		relativesMark.SetActive(val);
	}

	public void HighlightAsPartner(bool val)
	{
		partnerMark.SetActive(val);
	}

	/// <summary>
	/// Besides its own background, it switches the partner and relative marks on the linked cells,
	/// so it must run while those links still point at the cells that were highlighted.
	/// </summary>
	public void SetSelectionSprite(bool val)
	{
		if (partner != null)
		{
			partner.HighlightAsPartner(val);

		}
		if (relatives != null)
		{
			for (int i = 0; i < relatives.Count; i++)
			{
				relatives[i].HighlightAsRelative(val);

			}
		}


		if (val)
		{
			bg.sprite = BG_selected;
			return;
		}
		bg.sprite = BG_unselected;
	}

	public WorldNPC GetNPC()
	{
		return npc;
	}

	public void OnNPCButtonClick()
	{
		if (npc != null)
		{
			// Lineage cells whose NPC has an active NPC go through lineage selection; every other
			// cell, including a lineage cell without one, is selected as a plain tree item.
			if(isLineageTreeItem && npc.activeNPC != null)
			{
				UIBookDialoguePopulationBookScript.SelectLineageTreeItem(npc);
			}
			else
			{
				UIBookDialoguePopulationBookScript.SelectNPCTreeItem(this, npc);
			}		
		}
	}

	public void ToggleUnassignable(bool val)
	{
		if(unassignableHighlight != null)
		{
			unassignableHighlight.gameObject.SetActive(val);
		}
	}

	public bool SetNPC(WorldNPC npc, bool isLineageTreeItem = false, WorkGroupMembersContentColoringMode coloringMode = WorkGroupMembersContentColoringMode.None)
	{
		if (this.npc != null)
		{
			// Runs before relatives and partner are replaced below, so the marks lit on the old
			// linked cells are cleared.
			SetSelectionSprite(false);
			this.npc.baseNPC?.NPCChangedEvent.RemoveListener(UpdateNPCSprite);
		}
		this.isLineageTreeItem = isLineageTreeItem;

		this.npc = npc;
		relatives = new List<NPCTreeItem>();
		relativesMark.SetActive(false);
		partnerMark.SetActive(false);
		indirectMark.SetActive(false);
		deadMark.SetActive(false);
		partner = null;
		npcUIPreview.gameObject.SetActive(false);

		if (npc != null)
		{
			npcButton.interactable = true;
			npcUIPreview.gameObject.SetActive(true);
			UpdateNPCSprite(npc.baseNPC);
			npc.baseNPC.NPCChangedEvent.AddListener(UpdateNPCSprite);
			// The indirect mark shows for NPCs that are not clergy, not a non-ruler of a demesne,
			// and not a direct lineage member of their own base organization.
			indirectMark.SetActive(!npc.baseNPC.IsClergy() && !npc.IsNonRulerOfDemesne() && !npc.baseNPC.IsDirectLineageMember(npc.GetBaseOrganization()));
			deadMark.SetActive(!npc.baseNPC.IsAlive());
			bg.sprite = BG_unselected;
		}
		else
		{
			bg.sprite = BG_empty;
			npcButton.interactable = false;
		}

		this.coloringMode = coloringMode;

		UpdateColoring();
		ToggleUnassignable(false);

		return true;
	}

	public void UpdateNPCSprite(BaseNPC baseNPC)
	{
		npcUIPreview.sprite = baseNPC.GetPreviewSprite();
	}

	/// <summary>
	/// In prisoner mode the background turns dark red for an NPC scheduled for execution, dark
	/// green when no jail days remain, and white otherwise; other modes are always white.
	/// </summary>
	public void UpdateColoring()
	{
		if(coloringMode == WorkGroupMembersContentColoringMode.Prisoner)
		{
			if (CriminalityManager.instance.IsScheduledForExecution(npc.activeNPC))
            {
				bg.color = new Color(0.5f, 0, 0);
			}
			else if(npc.activeNPC.GetDaysLeftInJail() == 0)
            {
				bg.color = new Color(0, 0.5f, 0);
			}
            else
            {
				bg.color = Color.white;
			}
		}
        else
        {
			bg.color = Color.white;
		}
	}

	public void SetTitle(string titleText)
	{
		if(title != null)
        {
			title.text = titleText;
        }
	}

    public void OnDestroy()
    {
		// Drops the change-event listener so a destroyed cell is not called back.
		if (npc != null)
		{
			npc.baseNPC?.NPCChangedEvent.RemoveListener(UpdateNPCSprite);
		}
    }
}
