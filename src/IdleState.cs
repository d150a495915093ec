/*
 * A player state with no behaviour: every lifecycle method is empty, and it sets no stateName and
 * reads no input.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class IdleState : StateMachineState<PlayerManagerState, PlayerManager>
{
    public IdleState()
    {

    }

    public override void Reset()
    {

    }

    public override void Invoke()
    {


    }

    public override void Run()
    {

    }

    public override void Stop()
    {

    }

    public override void OnDestroy()
    {
        UnsubscribeActions();
    }

    private void UnsubscribeActions()
    {

    }
}
