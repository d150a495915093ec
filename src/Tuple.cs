/*
 * A generic serializable pair with value-based equality, plus named subclasses pairing a resource
 * with an amount, a demand, a supply and cost pair, or a Vector2Int.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Tuple<T1, T2>
{
    public T1 first;
    public T2 second;

    public Tuple(T1 first, T2 second)
    {
        this.first = first;
        this.second = second;
    }

    public override string ToString()
    {
        return $"<{first}, {second}>";
    }
    /// <summary>
    /// Two null tuples are equal and one null with one non-null is not. Otherwise both elements are
    /// compared with their own Equals.
    /// </summary>
    public static bool operator ==(Tuple<T1, T2> a, Tuple<T1, T2> b)
    {
        if (Tuple<T1, T2>.IsNull(a) && !Tuple<T1, T2>.IsNull(b))
        {
            return false;
        }
        if (!Tuple<T1, T2>.IsNull(a) && Tuple<T1, T2>.IsNull(b))
        {
            return false;
        }
        if (Tuple<T1, T2>.IsNull(a) && Tuple<T1, T2>.IsNull(b))
        {
            return true;
        }
        return  a.first.Equals(b.first) && a.second.Equals(b.second);
    }

    public static bool operator !=(Tuple<T1, T2> a, Tuple<T1, T2> b)
    {
        return !(a == b);
    }

    /// <summary>
    /// Combines element hashes with the multipliers 17 and 23; unchecked lets the arithmetic wrap
    /// on overflow instead of throwing.
    /// </summary>
    public override int GetHashCode()
    {
        unchecked // Overflow is fine, just wrap
        {
            int hash = 17;
            hash = hash * 23 + first.GetHashCode();
            hash = hash * 23 + second.GetHashCode();
            return hash;
        }
    }

    public override bool Equals(object obj)
    {
        Tuple<T1, T2> tuple = obj as Tuple<T1, T2>;
        // This goes through the overloaded == above, which checks null through IsNull and so does
        // not reach the element comparison.
        if (tuple == null)
        {
            return false;
        }
        return Tuple<T1, T2>.Item1Comparer.Equals(first, tuple.first) && Tuple<T1, T2>.Item2Comparer.Equals(second, tuple.second);
    }

    /// <summary>
    /// Taking object makes == compare references here instead of calling the overloaded tuple
    /// operator again.
    /// </summary>
    private static bool IsNull(object obj)
    {
        return obj == null;
    }

    private static readonly IEqualityComparer Item1Comparer = EqualityComparer<T1>.Default;
    private static readonly IEqualityComparer Item2Comparer = EqualityComparer<T2>.Default;
}

[System.Serializable]
public class ResourceCostTuple : Tuple<ResourceName, int>
{
    public ResourceCostTuple(ResourceName resource, int cost) : base(resource, cost)
    {

    }
}

/// <summary>
/// The nested pair holds supply in first and cost in second.
/// </summary>
[System.Serializable]
public class ResourceSupplyTuple : Tuple<ResourceName, Tuple<int, int>>
{
    public ResourceSupplyTuple(ResourceName resource, int supply, int cost) : base(resource, new Tuple<int, int>(supply, cost))
    {

    }
}

[System.Serializable]
public class ResourceCostTupleSO : Tuple<ResourceDefinition, int>
{
    public ResourceCostTupleSO(ResourceDefinition resource, int cost) : base(resource, cost)
    {
        this.first = resource;
        this.second = cost;
    }
}

[System.Serializable]
public class ResourceCostTupleFloatSO : Tuple<ResourceDefinition, float>
{
    public ResourceCostTupleFloatSO(ResourceDefinition resource, float demand) : base(resource, demand)
    {
        this.first = resource;
        this.second = demand;
    }
}

[System.Serializable]
public class ResourceVector2IntTuple : Tuple<ResourceName, Vector2Int>
{
    public ResourceVector2IntTuple(ResourceName resource, int x, int y) : base(resource, new Vector2Int(x, y))
    {
        this.first = resource;
        this.second = new Vector2Int(x, y);
    }
}
