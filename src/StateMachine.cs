using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;

/// <summary>
/// Holds the current state and forwards lifecycle calls to its definition. Parent is passed through
/// for states to use.
/// </summary>
public class StateMachine<TEnum, P>
{
    public class StateChangedEvent : UnityEvent<TEnum>
    {
    }

    public Dictionary<TEnum, StateMachineState<TEnum, P>> stateDefinitions;
    public StateMachineState<TEnum, P> currentStateDefinition;
    public TEnum currentStateName;
    public P parent;

    public StateChangedEvent stateChangedEvent;

    public StateMachine(Dictionary<TEnum, StateMachineState<TEnum, P>> stateDefinitions, TEnum defaultStateName, P parent)
    {
        this.parent = parent;
        this.stateDefinitions = stateDefinitions;
        this.currentStateName = defaultStateName;
        // A default name with no entry leaves the definition null.
        stateDefinitions.TryGetValue(defaultStateName, out this.currentStateDefinition);

        stateChangedEvent = new StateChangedEvent();
    }

    /// <summary>
    /// Updates the current state to new state.
    /// </summary>
    /// <returns><c>true</c>, if the state is available and updated, <c>false</c> otherwise.</returns>
    /// <param name="toState">To state.</param>
    public bool UpdateState(TEnum toState)
    {
        // Re-entering the current state only resets it: no Stop, no Invoke, no event.
        if (currentStateName.Equals(toState))
        {
            currentStateDefinition.Reset();
            return true;
        }

        if(stateDefinitions.ContainsKey(toState))
        {
            // The old state stops before the new one starts, and listeners hear of the change
            // last. The name changes first, so a state that switches again while stopping or
            // starting sees the new name.
            currentStateName = toState;
            currentStateDefinition.Stop();
            currentStateDefinition = stateDefinitions[toState];
            currentStateDefinition.Invoke();
            currentStateName = toState;
            stateChangedEvent.Invoke(toState);
            return true;
        }

        return false;    
    }

    /// <summary>
    /// Update loop of the current state. Used as a coroutine
    /// </summary>
    public IEnumerator RunState()
    {
        // Meant for StartCoroutine. Run is called once per frame on whichever state is current, so
        // a switch takes effect on the next frame.
        while (true)
        {
            // Method stops here until next iteration
           currentStateDefinition.Run();
            yield return 0;
        }
    }
}

/// <summary>
/// Subclasses must set stateName and parent themselves; nothing here assigns them.
/// </summary>
public abstract class StateMachineState<TEnum, P>
{
    protected TEnum stateName;
    protected P parent;

    public abstract void Invoke();
    public abstract void Stop();
    public abstract void Reset();
    public abstract void Run();
    public abstract void OnDestroy();
    public TEnum GetName()
    {
        return stateName;
    }
}
