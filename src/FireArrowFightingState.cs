/*
 * Runs a ranged attack cycle for an AI agent as a three-step state machine whose current step
 * survives saving. Subclasses decide whether the target can be shot and how the arrow is fired.
 * RunState moves Prepare to AnimateDraw to Perform and back, adds each frame's game time to
 * timePassed and spends one attack cooldown per shot. It returns true while the cycle goes on and
 * false once Prepare finds no shootable target. The step is saved as its enum integer, so
 * reordering State changes what older saves load as.
 */
using System;
using UnityEngine;

[Serializable]
public class FireArrowFightingStateSaveData : ISerializableItem
{
    public int state;
}

public abstract class FireArrowFightingState : FightingStateBase
{
    private State state;

    protected abstract bool CanShootTarget();
    protected abstract void FireArrow();

    public FireArrowFightingState(AIAgent aiAgent, float weight) : base(aiAgent, weight)
    {
    }

    protected override string OnSerialize()
    {
        FireArrowFightingStateSaveData saveData = new FireArrowFightingStateSaveData();
        saveData.state = (int)state;
        return JsonUtility.ToJson(saveData);
    }

    protected override void OnLoadSaveData(string saveData)
    {
        if (saveData == null)
            return;
        FireArrowFightingStateSaveData loadedData = JsonUtility.FromJson<FireArrowFightingStateSaveData>(saveData);
        if (loadedData == null)
            return;
        state = (State)loadedData.state;
    }

    protected override void OnBindSaveData(string saveData)
    {
    }

    protected override void OnAfterLoadingFinished()
    {
    }

    public override bool CanEnter()
    {
        return CanShootTarget();
    }

    public override void EnterState()
    {
        state = State.Prepare;
        timePassed = 0;
    }

    public override bool RunState()
    {
        timePassed += GameManager.instance.GetGameTimeSecondsDelta();

        // Loops so several steps can finish in one frame; the only ways out are a return or the
        // throw.
        while (true)
        {
            switch (state)
            {
                case State.Prepare:
                    if (!CanShootTarget())
                        return false;

                    state = State.AnimateDraw;
                    break;

                case State.AnimateDraw:
                    float cooldownSeconds = AIAgent.GetAttackCooldownSeconds();
                    if (timePassed >= cooldownSeconds)
                    {
                        // Subtracting instead of zeroing keeps the overshoot: with a 2 s cooldown
                        // and 2.5 s passed, 0.5 s already counts toward the next draw.
                        timePassed -= cooldownSeconds;
                        state = State.Perform;
                    }
                    else
                    {
                        return true;
                    }

                    break;

                case State.Perform:
                    // Checks the target again because it may have changed during the draw; the
                    // penalty is reset whether or not an arrow was fired.
                    if (CanShootTarget())
                        FireArrow();
                    AIAgent.ResetAttackPenality();
                    state = State.Prepare;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    public override void LeaveState()
    {
        AIAgent.ResetAttackPenality();
    }

    private enum State
    {
        Prepare,
        AnimateDraw,
        Perform
    }
}
