/*
 * Tracks whether an input action has been moved in each direction its value type supports, and
 * raises an event once all of them have been seen. The constructor sizes a flag array from the
 * value type: four flags for a Vector2, two for a float and one for a button-like trigger.
 * InputActionPerformedListener runs as a Unity coroutine and reads the action's value each frame.
 * It sets the matching flags, and once IsCompleted reports them all set it marks the object
 * finished, invokes actionPerformedInAllDirections with itself and stops. Flags only change from
 * false to true, so the directions can be done in any order and across different frames.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Events;

/// <summary>
/// Carries the data object itself, so a listener can tell which action finished.
/// </summary>
public class InputActionPerformedEvent : UnityEvent<InputActionPerformedData> { }

public class InputActionPerformedData
{
    public InputActionValueType actionType;
    public InputAction action;
    public InputActionPerformedEvent actionPerformedInAllDirections;
    /// <summary>
    /// Index meaning is fixed by the listener: for vectors 0 is +x, 1 is -x, 2 is +y and 3 is -y;
    /// for floats 0 is positive and 1 is negative.
    /// </summary>
    private bool[] directionsPerformed;
    /// <summary>
    /// Set only by the listener just before it fires the event, so callers can poll whether the
    /// coroutine has ended.
    /// </summary>
    private bool finished;

    public InputActionPerformedData(InputAction action, InputActionValueType actionType)
    {
        this.action = action;
        this.actionType = actionType;
        this.finished = false;
        if (actionType == InputActionValueType.VectorAction)
        {
            this.directionsPerformed = new bool[4];
        }
        else if (actionType == InputActionValueType.FloatAction)
        {
            this.directionsPerformed = new bool[2];
        }
        else if (actionType == InputActionValueType.SingleAction)
        {
            this.directionsPerformed = new bool[1];
        }

        // fill with FALSE
        for (int i = 0; i < directionsPerformed.Length; i++)
        {
            this.directionsPerformed[i] = false;
        }

        this.actionPerformedInAllDirections = new InputActionPerformedEvent();
    }


    /// <summary>
    /// True only when every flag is set. For example, on a vector action where right, up and down
    /// were pushed but never left, index 1 stays false and this returns false.
    /// </summary>
    public bool IsCompleted()
    {
        for (int i = 0; i < directionsPerformed.Length; i++)
        {
            if (!this.directionsPerformed[i]) return false;
        }
        return true;
    }

    public bool IsFinished()
    {
        return this.finished;
    }

    /// <summary>
    /// Yields once per frame until completion, then ends with yield break, so the event fires at
    /// most once per run.
    /// </summary>
    public IEnumerator InputActionPerformedListener()
    {
        while (true)
        {
            if (actionType == InputActionValueType.VectorAction)
            {
                Vector2 dir = action.ReadValue<Vector2>();
                // The x and y axes are checked on their own, so a diagonal such as (0.7, 0.7) sets
                // both index 0 and index 2 in one frame, while a zero component sets nothing.
                if (dir.x > 0) 
                { 
                    this.directionsPerformed[0] = true;
                }
                else if (dir.x < 0)
                {
                    this.directionsPerformed[1] = true;
                }

                if (dir.y > 0)
                {
                    this.directionsPerformed[2] = true;
                }
                else if (dir.y < 0)
                {
                    this.directionsPerformed[3] = true;
                }
            }
            else if (actionType == InputActionValueType.FloatAction)
            {
                float dir = action.ReadValue<float>();
                if (dir > 0)
                {
                    this.directionsPerformed[0] = true;
                }
                else if (dir < 0)
                {
                    this.directionsPerformed[1] = true;
                }
            }
            else if (actionType == InputActionValueType.SingleAction)
            {
                // triggered is only true in the frame the action performs, which is why this is
                // sampled every frame.
                if (action.triggered)
                    this.directionsPerformed[0] = true;
            }

            if (IsCompleted())
            {
                this.finished = true;
                actionPerformedInAllDirections.Invoke(this);
                yield break;
            }
            // Waits one frame before sampling the action again.
            yield return 0;
        }
    }
}
