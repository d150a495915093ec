/*
 * Asks for confirmation before deleting a zone from its context menu. A click stores the menu's
 * zone in a static field, closes the menu and opens a confirm dialogue, with warehouse-specific
 * labels for warehouse zones. Confirming calls ConfirmZoneRemoval, which removes all of that
 * zone's tiles and clears the field. The button stops being interactable once the game is over.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class EraseZoneButton : MonoBehaviour
{
    public Button button;
    public UIZoneContextMenu zoneContextMenu;
    /// <summary>
    /// Static, so it holds the last zone chosen by any instance; the confirm callback removes
    /// whichever zone is stored when it runs.
    /// </summary>
    public static Zone zone;

    void Awake()
    {
        button.onClick.AddListener(OnClickAction);
    }

    private void Start()
    {
        GameManager.instance.OnGameOverTriggered.AddListener(OnGameOver);
        // Covers a game over that happened before this listener was added.
        if(GameManager.instance.IsGameOver())
        {
            OnGameOver();
        }
    }
    private void OnDestroy()
    {
        GameManager.instance.OnGameOverTriggered.RemoveListener(OnGameOver);
    }
    private void OnGameOver()
    {
        button.interactable = false;
    }

    public static void ConfirmZoneRemoval()
    {
        if (zone != null)
        {
            zone.RemoveAllZoneTiles();
        }
        zone = null;
    }

    public void OnClickAction()
    {
        zone = zoneContextMenu.GetContentZone();
        UIManager.instance.CloseUIContextMenu(true);

        if(zone.GetZoneAsset().zoneName == ZoneName.Warehouse)
        {
            UIConfirmMessageDialogue warehouseConfirmMessage = UIManager.instance.InstantiateUIDialogue(UIDialogueName.ConfirmMessageDialogue) as UIConfirmMessageDialogue;
            warehouseConfirmMessage.InitWithID("UIZoneTenure_WarehouseRemovedErrorLabel1", "UIZoneTenure_WarehouseRemovedErrorLabel2", null, () => ConfirmZoneRemoval(), null);
            warehouseConfirmMessage.Open();
        }
        else
        {
            UIConfirmMessageDialogue ownedZoneConfirmMessage = UIManager.instance.InstantiateUIDialogue(UIDialogueName.ConfirmMessageDialogue) as UIConfirmMessageDialogue;
            ownedZoneConfirmMessage.InitWithID("ConfirmOwnedZoneDeleteLabel1", "ConfirmOwnedZoneDeleteLabel2", null, () => ConfirmZoneRemoval(), null);
            ownedZoneConfirmMessage.Open();
        }
    }
}
