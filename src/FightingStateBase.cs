/*
 * Base for one state of an agent's fighting state machine. Each state holds a weight, a name taken
 * from its runtime type and the time passed in it, and subclasses supply the enter, run, leave and
 * validity checks. Saving stores timePassed plus a string produced by the subclass, and each
 * loading phase forwards that string to the matching On hook.
 */
using System;
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class FightingStateBaseSaveData : ISerializableItem
{
    public float timePassed;
    public string childSaveData;
}

public abstract class FightingStateBase : ISerializable
{
    protected AIAgent AIAgent;
    protected float timePassed;
    private float weight;
    private string stateName;

    public FightingStateBase(AIAgent aiAgent, float weight)
    {
        this.weight = weight;
        AIAgent = aiAgent;

        // GetType returns the concrete subclass, so a FireArrowCombatFightingState instance is
        // named after that class, not after this base.
        stateName = GetType().Name;
    }

    public float GetWeight()
    {
        return weight;
    }

    public ISerializableItem Serialize()
    {
        return new FightingStateBaseSaveData
        {
            timePassed = timePassed,
            childSaveData = OnSerialize()
        };
    }

    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        var data = (FightingStateBaseSaveData) saveData;
        timePassed = data.timePassed;
        OnLoadSaveData(data.childSaveData);
        yield break;
    }

    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        var data = (FightingStateBaseSaveData) saveData;
        OnBindSaveData(data.childSaveData);
        yield break;
    }

    public IEnumerator AfterLoadingFinished()
    {
        OnAfterLoadingFinished();
        yield break;
    }

    protected abstract string OnSerialize();
    protected abstract void OnLoadSaveData(string data);
    protected abstract void OnBindSaveData(string data);
    protected abstract void OnAfterLoadingFinished();
    public abstract bool CanEnter();
    public abstract void EnterState();

    public abstract bool IsValidState();

    /// <summary>
    /// Snaps the offset to its dominant axis in the XY plane. For example, an offset of (3, -5, 2)
    /// has z zeroed, and since |3| &lt; |5| x is zeroed too, giving (0, -1, 0). When |x| equals
    /// |y|, the y axis is kept. A zero offset is replaced by a random point inside the unit circle.
    /// </summary>
    public Vector3 GetFightingDirectionNormalized(Vector3 targetPosition)
    {
        Vector3 direction = targetPosition - AIAgent.transform.position;
        if (direction.sqrMagnitude == 0f)
            direction = Random.insideUnitCircle;

        direction.z = 0;
        if (Mathf.Abs(direction.x) > Mathf.Abs(direction.y))
            direction.y = 0;
        else
            direction.x = 0;

        direction.Normalize();
        return direction;
    }

    public string GetStateName()
    {
        return stateName;
    }

    public abstract bool RunState();

    public abstract void LeaveState();
}
