/*
 * Player state for the main menu. It keeps the cursor idle with no tile, and between Invoke and
 * Stop it closes the topmost UI whenever the UI cancel action is performed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

public class MainMenuIdleState : StateMachineState<PlayerManagerState, PlayerManager>
{

    private Cursor cursorScript => PlayerManager.instance.cursorScript;

    private InputAction UICancelAction;

    public MainMenuIdleState(MainInputActions playerInput)
    {
        stateName = PlayerManagerState.GameIdle;
        
        UICancelAction = playerInput.UI.Cancel;
    }

    public override void Reset()
    {
        cursorScript.SetCursorMode(CursorModes.Idle);
        cursorScript.UpdateCursorTile();
    }

    public override void Invoke()
    {
        cursorScript.SetCursorMode(CursorModes.Idle);
        cursorScript.UpdateCursorTile();
        // Event-driven rather than polled, so Run stays empty. UnsubscribeActions removes the
        // handler on Stop and OnDestroy.
        UICancelAction.performed += OnUICancelActionPerformed;
    }

    public override void Run()
    {
    }

    public override void Stop()
    {
        cursorScript.SetCursorMode(CursorModes.Idle);
        cursorScript.UpdateCursorTile();
        UnsubscribeActions();
    }

    public override void OnDestroy()
    {
        UnsubscribeActions();
    }

    private void UnsubscribeActions()
    {
        UICancelAction.performed -= OnUICancelActionPerformed;
    }

    public void OnUICancelActionPerformed(InputAction.CallbackContext context)
    {
        // Closes one UI layer per cancel press.
        UIManager.instance.CloseTopUI();
    }
}
