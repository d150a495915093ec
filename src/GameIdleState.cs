/*
 * Handles clicks on the world while no build or zone tool is active. Run watches the select and
 * copy-select actions, and when the pointer is not over UI, OnSelectActionPerformed collects
 * candidate selectables at the cursor. Candidates come in this order: animals and NPCs hit by a 2D
 * raycast on the ISelectable layer, then other raycast hits, then the wall, roof and floor of the
 * cursor's map cell, each preceded by its blueprint when blueprints are visible. A plain select
 * highlights the first candidate. Copy-select instead makes a player-buildable object's asset the
 * build selection, preferring the object that is already highlighted.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class GameIdleState : StateMachineState<PlayerManagerState, PlayerManager>
{

    private Cursor cursorScript => PlayerManager.instance.cursorScript;

    private InputAction selectAction;
    private InputAction copySelectAction;
    private InputAction cancelAction;
    private InputAction cancelSelectionAction;

    public GameIdleState(MainInputActions playerInput)
    {
        stateName = PlayerManagerState.GameIdle;

        selectAction = playerInput.Global.Select;
        copySelectAction = playerInput.Global.CopySelect;
        cancelAction = playerInput.UI.Cancel;
        cancelSelectionAction = playerInput.Global.CancelSelection;
    }

    public override void Reset()
    {
        cursorScript.SetCursorMode(CursorModes.Idle);
        cursorScript.UpdateCursorTile();
    }

    /// <summary>
    /// The UIManager check lets Invoke run when no UI manager instance exists.
    /// </summary>
    public override void Invoke()
    {
        cursorScript.SetCursorMode(CursorModes.Idle);
        cursorScript.UpdateCursorTile();
        if (UIManager.instance != null)
        {
            UIManager.instance.ToggleZoneVisibility(false);
            UIManager.instance.ResetRoofVisibility();
            UIManager.instance.CloseUIContextMenu(true);
        }
    }

    public override void Run()
    {
        // Copy-select is checked first, so a frame where both actions fire is treated as a copy.
        if (copySelectAction.WasPerformedThisFrame() && !EventSystem.current.IsPointerOverGameObject())
        {
            OnSelectActionPerformed(true);
            return;
        }
        else if (selectAction.WasPerformedThisFrame() && !EventSystem.current.IsPointerOverGameObject())
        {
            OnSelectActionPerformed(false);
            return;
        }
    }

    public override void Stop()
    {
        if (cursorScript != null)
        {
            cursorScript.SetCursorMode(CursorModes.Idle);
            cursorScript.UpdateCursorTile();
        }
        // Clears the highlight so no selection carries over once the idle state ends.
        PlayerManager.instance.SetHighlightedObject(null);
        UnsubscribeActions();
    }

    public override void OnDestroy()
    {
        UnsubscribeActions();
    }

    private void UnsubscribeActions()
    {

    }

    public void OnSelectActionPerformed(bool withCopy)
    {
        if (EventSystem.current.IsPointerOverGameObject()) return;
        // Captured before the context menu closes. A hit on this object is kept as placedObject
        // rather than offered as a candidate, so repeated clicks on a stack move past the current
        // highlight to the next object.
        ISelectable highlightedObject = PlayerManager.instance.GetHighlightedObject();
        UIManager.instance.CloseUIContextMenu(false);
        ISelectable placedObject = null;
        // Stops here if a context menu stays open after the non-forced close, or if a dialogue is
        // queued or open.
        if (UIManager.instance.HasUIContextMenuOpen() || UIManager.instance.HasUIDialogueQueuedOrOpened()) return;

        int mask = LayerMask.GetMask("ISelectable");

        List<ISelectable> selectablesWithoutFloors = new();
        List<ISelectable> selectablesOnlyFloors = new();

        Vector3Int worldPos = cursorScript.GetCursorPos();
        bool blueprintVisibility = BlueprintManager.instance.BlueprintsAreVisible();

        // A zero direction with infinite distance returns every collider on the mask that overlaps
        // the cursor's world point.
        RaycastHit2D[] hits = Physics2D.RaycastAll(cursorScript.GetCursorPosW(), Vector2.zero, Mathf.Infinity, mask);
        if (hits.Length > 0)
        {
            for (int i = 0; i < hits.Length; i++)
            {
                ISelectable newSelectable = hits[i].collider.gameObject.GetComponent<ISelectable>();
                if (newSelectable != highlightedObject)
                {
                    // Blueprint proxies are candidates only while blueprints are visible.
                    if (!(newSelectable is BlueprintSelectableProxy bpSelectableProxy) || blueprintVisibility)
                    {
                        // Creatures go into the first list and everything else into the second.
                        // Appending the second list afterwards puts creatures ahead of other
                        // objects.
                        if (newSelectable is VisualAnimal || newSelectable is VisualNPC)
                        {
                            selectablesWithoutFloors.Add(newSelectable);
                        }
                        else
                        {
                            selectablesOnlyFloors.Add(newSelectable);
                        }
                    }
                }
                else
                {
                    placedObject = highlightedObject;
                }
            }
        }
        
        selectablesWithoutFloors.AddRange(selectablesOnlyFloors);

        // Cell contents follow the raycast hits, with mapData indexed only inside the bounds. For
        // example, a cell with a built wall and a visible floor blueprint adds wall, then
        // floorBlueprint.
        if (WorldManager.IsWithinMapBoundaries(worldPos))
        {
            if (blueprintVisibility && WorldManager.instance.mapData[worldPos.x, worldPos.y].wallBlueprint != null) selectablesWithoutFloors.Add(WorldManager.instance.mapData[worldPos.x, worldPos.y].wallBlueprint);
            if (WorldManager.instance.mapData[worldPos.x, worldPos.y].wall != null) selectablesWithoutFloors.Add(WorldManager.instance.mapData[worldPos.x, worldPos.y].wall);

            if (blueprintVisibility && WorldManager.instance.mapData[worldPos.x, worldPos.y].roofBlueprint != null) selectablesWithoutFloors.Add(WorldManager.instance.mapData[worldPos.x, worldPos.y].roofBlueprint);
            if (WorldManager.instance.mapData[worldPos.x, worldPos.y].roof != null) selectablesWithoutFloors.Add(WorldManager.instance.mapData[worldPos.x, worldPos.y].roof);

            if (blueprintVisibility && WorldManager.instance.mapData[worldPos.x, worldPos.y].floorBlueprint != null) selectablesWithoutFloors.Add(WorldManager.instance.mapData[worldPos.x, worldPos.y].floorBlueprint);
            if (WorldManager.instance.mapData[worldPos.x, worldPos.y].floor != null) selectablesWithoutFloors.Add(WorldManager.instance.mapData[worldPos.x, worldPos.y].floor);
        }

        if (withCopy)
        {
            // A copy-click on the highlighted object copies it. This check has to come first
            // because the candidate list never contains that object.
            if (placedObject is IBuildableObject { } placedBuildableObject && placedBuildableObject.GetBuildableObjectAsset().CanBeBuiltByPlayer())
            {
                PlayerManager.instance.SetHighlightedObject(null);
                PlayerManager.instance.SetZoneSelection(null, false);
                PlayerManager.instance.SetBuildSelection(placedBuildableObject.GetBuildableObjectAsset());
                return;
            }
        }

        if (selectablesWithoutFloors.Count > 0)
        {
            if (withCopy)
            {
                // If the first candidate cannot be built by the player, a copy-click falls back to
                // highlighting it.
                if (selectablesWithoutFloors[0] is IBuildableObject { } firstSelectableBuildableObject && firstSelectableBuildableObject.GetBuildableObjectAsset().CanBeBuiltByPlayer())
                {
                    PlayerManager.instance.SetHighlightedObject(null);
                    PlayerManager.instance.SetZoneSelection(null, false);
                    PlayerManager.instance.SetBuildSelection(firstSelectableBuildableObject.GetBuildableObjectAsset());
                    return;
                }
            }
            PlayerManager.instance.SetHighlightedObject(selectablesWithoutFloors[0]);
        }
        else
        {
            // No candidates means the click clears any highlight.
            PlayerManager.instance.SetHighlightedObject(null);
        }
    }


}
