/*
 * Lists every personal relationship of one NPC, one row per other NPC. Init fills the header,
 * drops rows left from a previous NPC and builds the rows. RefreshContent syncs the rows against
 * the relationship dictionary. It reruns whenever the NPC's relationship-changed event fires
 * between Open and Close.
 */
using System.Collections.Generic;
using TMPro; using UnityEngine;
using UnityEngine.UI;

public class UIRelationshipDetail : MonoBehaviour, IUIDialogue
{
    public UIDeskScreen UIDeskScreenScript;
    public Button closeButton;

    public Image npcIcon;
    public TMP_Text npcName;
    public TMP_Text npcLikes;

    public UIRelationshipItemDetail relationshipItem;

    public RectTransform relationshipsItemsParent;

    private BaseNPC mainNPC;
    /// <summary>
    /// Rows keyed by the other NPC. Entries whose rows were destroyed stay in the dictionary.
    /// </summary>
    private Dictionary<BaseNPC, UIRelationshipItemDetail> items;

    public GameObject GetParentGameObject()
    {
        return base.gameObject;
    }

    public bool IsCached()
    {
        return UIDeskScreenScript.isCached;
    }

    public void InitForCache() { }

    public void Init(BaseNPC npc)
    {
        mainNPC = npc;
        npcIcon.sprite = npc.GetPreviewSprite();
        npcName.text = npc.GetFullName();
        // With likeFemale true and likeMale false the label reads "Likes: Female". With both false
        // it reads "Likes: None".
        npcLikes.text = "Likes: " + (npc.likeFemale && npc.likeMale ? "Both" : npc.likeFemale ? "Female" : npc.likeMale ? "Male" : "None");
        if (items != null)
        {
            foreach (var item in items.Values)
            {
                if (item != null)
                {
                    Destroy(item.gameObject);
                }
            }
        }
        items = new Dictionary<BaseNPC, UIRelationshipItemDetail>();
        RefreshContent();
    }

    public void Open()
    {
        closeButton.onClick.AddListener(delegate
        {
            UIManager.instance.CloseUIDialogue(this, false);
        });
        // Subscribed here and removed in Close, so refreshes only happen while the dialogue is
        // open.
        mainNPC.personalRelationshipChangedEvent.AddListener(OnNPCRelationshipChanged);
        UIDeskScreenScript.Render();
    }

    public void OnNPCRelationshipChanged(BaseNPC npc)
    {
        RefreshContent();
    }

    public bool Close(bool forceClose)
    {
        UIDeskScreenScript.SetAnimationState(UIDeskScreenAnimationState.Closed);
        mainNPC.personalRelationshipChangedEvent.RemoveListener(OnNPCRelationshipChanged);
        return true;
    }

    private void RefreshContent()
    {
        Dictionary<BaseNPC, PersonalRelationship> relationships = mainNPC.personalRelationships.GetDictionary();

        // Rows for NPCs no longer in the relationships are destroyed.
        foreach (var item in items)
        {
            if (!relationships.ContainsKey(item.Key) && item.Value != null)
            {
                Destroy(item.Value.gameObject);
            }
        }

        foreach (var item in relationships)
        {
            BaseNPC key = item.Key;
            if (key != null)
            {
                // Unity treats destroyed objects as equal to null, so a row removed earlier is
                // rebuilt if the relationship comes back.
                if (!items.ContainsKey(key) || items[key] == null)
                {
                    // A new row clones the template under the list parent and is activated
                    // explicitly, so it shows even if the template is inactive.
                    GameObject instanceGO = Instantiate(relationshipItem.gameObject, relationshipsItemsParent);
                    UIRelationshipItemDetail instanceScript = instanceGO.GetComponent<UIRelationshipItemDetail>();
                    instanceGO.gameObject.SetActive(value: true);

                    items[key] = instanceScript;
                }

                items[key].Set(mainNPC, key);
            }
        }
    }

    public UIDialogueName GetName()
    {
        return UIDialogueName.RelationshipDetail;
    }
}
