/*
 * Shows a family tree centred on one NPC: both parents, the NPC with a partner, and rows of
 * siblings and children. Init stores the NPC and builds an item pool, and Open renders the screen
 * and loads that NPC. Each load first returns the previous sibling and child items to the pool and
 * then draws fresh ones. The parent, NPC and partner slots are fixed items that are only refilled
 * or hidden. Clicking a tree item that has a button calls LoadNPCData again, so the tree can be
 * walked without reopening the dialogue.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UINPCLineageTree : MonoBehaviour, IUIDialogue
{
    public UIDeskScreen screenScript;
    public TMP_Text NPCname;
    public Button closeButton;

    public GameObject treeItem;

    public UINPCLineageTreeItem directParent;
    public UINPCLineageTreeItem indirectParent;
    public UINPCLineageTreeItem selectedNPC;
    public UINPCLineageTreeItem selectedNPCpartner;

    public RectTransform parentsHoverTransform;
    public RectTransform siblingsHoverTransform;
    public RectTransform childrenHoverTransform;

    public RectTransform siblingsTransform;
    public RectTransform childrenTransform;

    public RectTransform objectPoolTransform;

    public GameObject noPartnerIndicator;
    public GameObject noDirectParentIndicator;
    public GameObject noIndirectParentIndicator;

    /// <summary>
    /// Shared source of sibling and child items. Clear hands them back here, so repeated loads
    /// reuse the same objects.
    /// </summary>
    private ObjectPoolTyped<UINPCLineageTreeItem> treeItemsPool;

    /// <summary>
    /// Items currently drawn from the pool, kept so the next Clear can return exactly those. These
    /// stay null until the first Clear.
    /// </summary>
    private List<UINPCLineageTreeItem> siblingsItems;
    private List<UINPCLineageTreeItem> childrenItems;

    private BaseNPC npc;

    public GameObject GetParentGameObject()
    {
        return base.gameObject;
    }

    public bool IsCached()
    {
        return screenScript.isCached;
    }

    public void InitForCache() { }

    public void Init(BaseNPC npc)
    {
        closeButton.onClick.AddListener(delegate
        {
            UIManager.instance.CloseUIDialogue(this, false);
        });
        treeItemsPool = new ObjectPoolTyped<UINPCLineageTreeItem>(10, 5, treeItem, objectPoolTransform);
        this.npc = npc;
    }

    public void Open()
    {
        screenScript.Render();
        LoadNPCData(npc);
    }

    /// <summary>
    /// Before the first load both lists are null, so nothing is returned. After that, every drawn
    /// item goes back to the pool and the lists start empty.
    /// </summary>
    public void Clear()
    {
        if (siblingsItems != null)
        {
            for (int i = 0; i < siblingsItems.Count; i++)
            {
                treeItemsPool.StorePooledObject(siblingsItems[i], siblingsItems[i].gameObject);
            }
        }
        if (childrenItems != null)
        {
            for (int j = 0; j < childrenItems.Count; j++)
            {
                treeItemsPool.StorePooledObject(childrenItems[j], childrenItems[j].gameObject);
            }
        }

        siblingsItems = new List<UINPCLineageTreeItem>();
        childrenItems = new List<UINPCLineageTreeItem>();
    }

    public void LoadNPCData(BaseNPC npc)
    {
        Clear();
        NPCname.text = npc.GetFullNameWithTitle();

        // The mother is the direct parent only when she has a world NPC and belongs to the direct
        // lineage of this NPC's origin organization. Otherwise she goes in the indirect slot.
        BaseOrganization familyOrg = npc.GetOriginOrganization();
        BaseNPC directParent = null;
        BaseNPC indirectParent = null;
        if (npc.mom != null)
        {
            BaseNPC mother = npc.mom;
            if (mother.worldNPC != null && mother.IsDirectLineageMember(familyOrg))
            {
                directParent = mother;
            }
            else
            {
                indirectParent = mother;
            }
        }
        // The father takes whichever slot the mother left, with no lineage check. A mother outside
        // the lineage plus a father gives father direct and mother indirect. A mother in the
        // lineage gives mother direct and father indirect.
        if (npc.dad != null)
        {
            BaseNPC father = npc.dad;
            if (directParent == null)
            {
                directParent = father;
            }
            else
            {
                indirectParent = father;
            }
        }
        // An empty slot hides its item and shows its placeholder, so a parent from an earlier load
        // never lingers.
        if (directParent == null)
        {
            noDirectParentIndicator.SetActive(value: true);
            this.directParent.gameObject.SetActive(value: false);
        }
        else
        {
            noDirectParentIndicator.SetActive(value: false);
            this.directParent.gameObject.SetActive(value: true);
            this.directParent.SetNPC(directParent, parentsHoverTransform);
        }
        if (indirectParent == null)
        {
            noIndirectParentIndicator.SetActive(value: true);
            this.indirectParent.gameObject.SetActive(value: false);
        }
        else
        {
            noIndirectParentIndicator.SetActive(value: false);
            this.indirectParent.gameObject.SetActive(value: true);
            this.indirectParent.SetNPC(indirectParent, parentsHoverTransform);
        }
        selectedNPC.SetNPC(npc, siblingsHoverTransform);
        // A current partner from the world NPC comes first. Otherwise the latest recorded partner
        // is shown, and only with neither does the no-partner marker appear.
        if (npc.HasWorldNPC() && npc.worldNPC.GetPartner() != null)
        {
            selectedNPCpartner.SetNPC(npc.worldNPC.GetPartner().baseNPC, siblingsHoverTransform);
            selectedNPCpartner.gameObject.SetActive(value: true);
            noPartnerIndicator.SetActive(value: false);
        }
        else if (npc.GetLatestPartner() != null)
        {
            selectedNPCpartner.SetNPC(npc.GetLatestPartner(), siblingsHoverTransform);
            selectedNPCpartner.gameObject.SetActive(value: true);
            noPartnerIndicator.SetActive(value: false);
        }
        else
        {
            selectedNPCpartner.gameObject.SetActive(value: false);
            noPartnerIndicator.SetActive(value: true);
        }
        // Pooled items are reparented into their row with local layout kept, then tracked so the
        // next Clear can return them.
        for (int i = 0; i < npc.siblings.Count; i++)
        {
            UINPCLineageTreeItem siblingItem = treeItemsPool.GetPooledObject();
            siblingItem.gameObject.transform.SetParent(siblingsTransform, worldPositionStays: false);
            siblingItem.SetNPC(npc.siblings[i], siblingsHoverTransform);
            siblingsItems.Add(siblingItem);
        }
        for (int j = 0; j < npc.children.Count; j++)
        {
            UINPCLineageTreeItem childItem = treeItemsPool.GetPooledObject();
            childItem.gameObject.transform.SetParent(childrenTransform, worldPositionStays: false);
            childItem.SetNPC(npc.children[j], childrenHoverTransform);
            childrenItems.Add(childItem);
        }
    }

    /// <summary>
    /// Always returns true. Pooled items are not returned here but at the start of the next load.
    /// </summary>
    public bool Close(bool forceClose)
    {
        screenScript.SetAnimationState(UIDeskScreenAnimationState.Closed);
        return true;
    }

    public UIDialogueName GetName()
    {
        return UIDialogueName.LineageTree;
    }
}
