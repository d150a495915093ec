using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One tab of the ruling-family creation screen: a family member (ruler, child, or the partner of
/// either, with its generation level and index among its siblings) shown with its name and a
/// preview, or the house sigil. All tabs share the screen itself as their tab.
/// </summary>
public class UICharacterSelectionTabItem : MonoBehaviour, IUITabItem
{
    public Button button;
    public RectTransform animatedRectTransform;
    public TMP_Text nameLabel;
    public Image npcPreview;
    public RawImage sigilImage;
    public GameObject partnerMarker;

    /// <summary>
    /// 0 for the ruler and the ruler's partner, 1 for the children and their partners.
    /// </summary>
    public int level;
    /// <summary>
    /// Index of the child within the family's children; 0 on the ruler's level.
    /// </summary>
    public int index;
    public bool isPartner;
    public bool isSigilType;

    private IUITab characterSelectionTab;
    private Texture2D npcTexture;
    private bool isActive = true;

    public void Init()
    {
        UICharacterSelectionScreen[] screens = GetComponentsInParent<UICharacterSelectionScreen>(true);
        characterSelectionTab = screens.Length > 0 ? screens[0] : null;
    }

    public void SetNPC(NPCTemplateData npcData, int level, int index, bool isPartner)
    {
        this.level = level;
        this.index = index;
        this.isPartner = isPartner;
        isSigilType = false;

        sigilImage.gameObject.SetActive(false);
        npcPreview.gameObject.SetActive(true);
        nameLabel.gameObject.SetActive(true);
        if (partnerMarker != null)
        {
            partnerMarker.SetActive(isPartner);
        }
        UpdateName(npcData.forename);
        UpdateVisual(npcData);
    }

    public void SetSigil(Texture2D sigilTexture)
    {
        isSigilType = true;
        isPartner = false;

        sigilImage.texture = sigilTexture;
        sigilImage.gameObject.SetActive(true);
        npcPreview.gameObject.SetActive(false);
        nameLabel.gameObject.SetActive(false);
        if (partnerMarker != null)
        {
            partnerMarker.SetActive(false);
        }
    }

    /// <summary>
    /// The preview is the front-facing standing frame of the member's current look.
    /// </summary>
    public void UpdateVisual(NPCTemplateData npcData)
    {
        if (npcTexture != null)
        {
            Texture2D.Destroy(npcTexture);
        }
        npcTexture = NPCManager.instance.npcFactory.CreateNPCVisuals(npcData);
        npcPreview.sprite = NPCManager.instance.npcFactory.CreateNPCSprite(npcTexture, 0, 3);
    }

    public void UpdateName(string forename)
    {
        nameLabel.text = forename;
    }

    private void OnDestroy()
    {
        if (npcTexture != null)
        {
            Texture2D.Destroy(npcTexture);
        }
    }

    #region IUITabItem
    public GameObject GetParentGameObject()
    {
        return gameObject;
    }

    public RectTransform GetAnimatedRectTransform()
    {
        return animatedRectTransform;
    }

    public Button GetButton()
    {
        return button;
    }

    public IUITab GetUITab()
    {
        return characterSelectionTab;
    }

    public GameObject GetUITabGameObject()
    {
        return (characterSelectionTab as MonoBehaviour)?.gameObject;
    }

    public void Destroy()
    {
        Destroy(gameObject);
    }

    public void Deactivate()
    {
        gameObject.SetActive(false);
        isActive = false;
    }

    public bool IsActive()
    {
        return isActive;
    }
    #endregion
}
