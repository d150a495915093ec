/*
 * Idle state used while zones are shown. Invoke clears any zone selection, puts the cursor in
 * room-highlight mode and shows zones, and Run handles select clicks. With no build selection and
 * the pointer off UI, a click with the highlight modifier makes the clicked zone both the zone
 * selection and, through its ZoneAsset, the build selection. A plain click opens that zone's
 * context menu, or closes menus and clears the selection when the cell has no zone or the zone is
 * already selected.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class RoomVisibleIdleState : StateMachineState<PlayerManagerState, PlayerManager>
{

    private Cursor cursorScript => PlayerManager.instance.cursorScript;

    private InputAction selectAction;
    private InputAction highlightModeAction;
    

    public RoomVisibleIdleState(MainInputActions playerInput)
    {
        selectAction = playerInput.Global.Select;
        highlightModeAction = playerInput.Global.HighlightMode;
        stateName = PlayerManagerState.RoomVisibleIdle;
    }

    public override void Reset()
    {
        cursorScript.SetCursorMode(CursorModes.IdleHighlightRoom);
    }

    public override void Invoke()
    {
        PlayerManager.instance.SetZoneSelection(null, false);
        cursorScript.SetCursorMode(CursorModes.IdleHighlightRoom);
        UIManager.instance.ToggleZoneVisibility(true);
        // Reports the zone-visibility glow to the tutorial only while that glow is active.
        if (TutorialSequenceManager.instance.IsGlowElementActive(GlowElementID.ZoneVisibility)) TutorialSequenceManager.instance.OnGlowElementActivated(GlowElementID.ZoneVisibility);
    }

    public override void Run()
    {
        if (selectAction.WasPerformedThisFrame()) OnSelectActionPerformed();
    }

    public override void Stop()
    {
        // Closes any zone context menu opened here, so it does not outlive the state.
        if (UIManager.instance != null) UIManager.instance.CloseUIContextMenu(true);
        if (cursorScript != null)
        {
            cursorScript.SetCursorMode(CursorModes.Idle);
        }
        UnsubscribeActions();
    }

    public override void OnDestroy()
    {
        UnsubscribeActions();
    }

    private void UnsubscribeActions()
    {
    }

    public void OnSelectActionPerformed()
    {
        // Clicks are ignored while something is selected for building or the pointer is over UI.
        if (PlayerManager.instance.GetBuildSelection() == null && !EventSystem.current.IsPointerOverGameObject())
        {
            if (highlightModeAction.phase == InputActionPhase.Performed)
            {
                // Like the branch below, this path checks map bounds before indexing.
                if (WorldManager.IsWithinMapBoundaries(cursorScript.GetCursorPos()) && WorldManager.instance.mapData[cursorScript.GetCursorPos().x, cursorScript.GetCursorPos().y].zone != null)
                {
                    Vector3Int cursorPos = cursorScript.GetCursorPos();
                    PlayerManager.instance.SetZoneSelection(WorldManager.instance.mapData[cursorPos.x, cursorPos.y].zone, true);
                    PlayerManager.instance.SetBuildSelection(WorldManager.instance.mapData[cursorPos.x, cursorPos.y].zone.GetZoneAsset());
                }
            }
            else
            {
                // While a dialogue is queued or open, the click leaves the selection unchanged.
                if (!UIManager.instance.HasUIDialogueQueuedOrOpened())
                {
                    Vector3Int worldPos = cursorScript.GetCursorPos();
                    bool shouldDeselect = true;
                    // A click on an already selected zone falls through to deselect, so clicking
                    // the same zone twice opens its menu and then closes it.
                    if (WorldManager.IsWithinMapBoundaries(worldPos) && WorldManager.instance.mapData[worldPos.x, worldPos.y].zone != null && !WorldManager.instance.mapData[worldPos.x, worldPos.y].zone.IsSelected())
                    {
                        shouldDeselect = false;

                        // Any open menu is closed first. The new zone is then selected, and its
                        // menu is built at the cursor's world position.
                        UIManager.instance.CloseUIContextMenu(true);
                        PlayerManager.instance.SetZoneSelection(WorldManager.instance.mapData[worldPos.x, worldPos.y].zone, false);
                        var contextMenu = UIManager.instance.InstantiateContextMenu(UIDialogueName.ZoneContextMenu) as UIZoneContextMenu;
                        contextMenu.Init(PlayerManager.instance.GetZoneSelection(), cursorScript.GetCursorPosW());
                        contextMenu.Open();
                    }
                    if (shouldDeselect)
                    {
                        UIManager.instance.CloseUIContextMenu(true);
                        PlayerManager.instance.SetZoneSelection(null, false);
                    }
                }
            }
        }
    }
}
