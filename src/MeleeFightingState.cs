/*
 * Drives a timed melee swing for an AI agent as a five-step state machine that survives saving.
 * Subclasses pick the target, decide whether it can be hit and apply the blow. RunState moves the
 * agent's visual toward the target for 20% of the minimum attack cooldown, strikes, and pulls back
 * over the next 80%. It then waits out the full attack cooldown before starting again. The step
 * and the lunge offset are saved as JSON. LeaveState clears any leftover offset, so an interrupted
 * lunge leaves no shift.
 */
using System;
using UnityEngine;

[Serializable]
public class MeleeFightingStateSaveData : ISerializableItem
{ 
    public int state;
    /// <summary>
    /// Lunge vector of half a unit, saved so a swing that resumes after loading keeps the same
    /// direction.
    /// </summary>
    public Vector3 distanceVector;
}

public abstract class MeleeFightingState : FightingStateBase
{
    private State state;
    private Vector3 distanceVector;

    protected abstract bool CanMeleeTarget();
    protected abstract void PerformMelee();
    protected abstract Vector3 GetMeleeTargetPosition();

    protected MeleeFightingState(AIAgent aiAgent, float weight) : base(aiAgent, weight)
    {
    }

    protected override string OnSerialize()
    {
        MeleeFightingStateSaveData saveData = new MeleeFightingStateSaveData();
        saveData.state = (int)state;
        saveData.distanceVector = distanceVector;
        return JsonUtility.ToJson(saveData);
    }

    protected override void OnLoadSaveData(string saveData)
    {
        if (saveData == null)
            return;
        MeleeFightingStateSaveData loadedData = JsonUtility.FromJson<MeleeFightingStateSaveData>(saveData);
        if (loadedData == null)
            return;
        state = (State)loadedData.state;
        distanceVector = loadedData.distanceVector;
    }

    protected override void OnBindSaveData(string saveData)
    {
    }

    protected override void OnAfterLoadingFinished()
    {
    }

    public override bool CanEnter()
    {
        return CanMeleeTarget();
    }

    public override void EnterState()
    {
        state = State.Prepare;
        // Resetting timePassed makes every phase measure from the moment of entry.
        timePassed = 0;
    }

    public override bool RunState()
    {
        timePassed += GameManager.instance.GetGameTimeSecondsDelta();

        // Phases are fractions of the minimum cooldown: with 1 s, forward lasts 0.2 s and back 0.8
        // s, 1 s in total.
        float attackCooldownSeconds = AIAgent.GetMinimumAttackCooldownSeconds();
        float timeSecondsForward = attackCooldownSeconds * 0.2f;
        float timeSecondsBackward = attackCooldownSeconds * 0.8f;
        float allMovementSeconds = timeSecondsForward + timeSecondsBackward;

        while (true)
        {
            switch (state)
            {
                case State.Prepare:
                    if (!CanMeleeTarget())
                        return false;
                    var targetPosition = GetMeleeTargetPosition();
                    // Direction is fixed once per swing and halved, so the visual moves at most
                    // half a unit toward the target.
                    distanceVector = GetFightingDirectionNormalized(targetPosition);
                    distanceVector *= 0.5f;
                    state = State.AnimateTowards;

                    break;

                case State.AnimateTowards:
                    // Progress rises from 0 to 1 over the forward phase, so 0.1 s of 0.2 s gives
                    // half the vector. A long frame can push it past 1 before the check below
                    // changes state.
                    float progress = timePassed / timeSecondsForward;
                    if (AIAgent.AIAgentType is ActiveNPC npc)
                    {
                        npc.visualNPC.SetTransformCombatAnimationOffset(distanceVector * progress);
                    }
                    else if (AIAgent.AIAgentType is ActiveAnimal animal)
                    {
                        animal.visualAnimal.SetTransformCombatAnimationOffset(distanceVector * progress);
                    }
                    if (timePassed >= timeSecondsForward)
                    {
                        state = State.Perform;
                    }
                    else
                    {
                        return true;
                    }

                    break;

                case State.Perform:
                    // Checks the target again after the lunge because it may have moved or died;
                    // the pullback still plays if no blow lands.
                    if (CanMeleeTarget())
                        PerformMelee();

                    state = State.AnimateBack;
                    break;
                case State.AnimateBack:
                    // Progress falls from 1 to 0 across the back phase: with 0.2 forward and 0.8
                    // back, timePassed 0.6 gives 1 - 0.4/0.8 = 0.5.
                    float progress2 = 1 - ((timePassed - timeSecondsForward) / timeSecondsBackward);
                    if (AIAgent.AIAgentType is ActiveNPC npc2)
                    {
                        npc2.visualNPC.SetTransformCombatAnimationOffset(distanceVector * progress2);
                    }
                    else if (AIAgent.AIAgentType is ActiveAnimal animal2)
                    {
                        animal2.visualAnimal.SetTransformCombatAnimationOffset(distanceVector * progress2);
                    }

                    if (timePassed >= allMovementSeconds)
                    {
                        // Snaps to zero so that overshoot leaves no offset behind.
                        if (AIAgent.AIAgentType is ActiveNPC npc3)
                        {
                            npc3.visualNPC.SetTransformCombatAnimationOffset(Vector3.zero);
                        }
                        else if (AIAgent.AIAgentType is ActiveAnimal animal3)
                        {
                            animal3.visualAnimal.SetTransformCombatAnimationOffset(Vector3.zero);
                        }
                        state = State.Cooldown;
                    }
                    else
                    {
                        return true;
                    }

                    break;
                case State.Cooldown:
                    // Cooldown uses the same timePassed that began at Prepare, so the lunge counts
                    // toward it. With a 1.5 s cooldown and a 1 s minimum, the next Prepare comes
                    // 0.5 s after the pullback, and any leftover carries into the next swing.
                    float cooldownSeconds = AIAgent.GetAttackCooldownSeconds();
                    if (timePassed >= cooldownSeconds)
                    {
                        timePassed -= cooldownSeconds;
                        AIAgent.ResetAttackPenality();
                        state = State.Prepare;
                    }
                    else
                    {
                        return true;
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    public override void LeaveState()
    {
        // Resets both the penalty and the offset, whichever step was interrupted.
        AIAgent.ResetAttackPenality();

        if (AIAgent.AIAgentType is ActiveNPC npc)
        {
            npc.visualNPC.SetTransformCombatAnimationOffset(Vector3.zero);
        }
        else if (AIAgent.AIAgentType is ActiveAnimal animal)
        {
            animal.visualAnimal.SetTransformCombatAnimationOffset(Vector3.zero);
        }
    }

    private enum State
    {
        Prepare,
        AnimateTowards,
        Perform,
        AnimateBack,
        Cooldown
    }
}
