/*
 * Immutable pair used as a key: equality compares both parts with their own Equals, and the hash
 * XORs their hashes.
 */
using System;
using UnityEngine;

public readonly struct TupleKey<T, U> : IEquatable<TupleKey<T, U>>
{

    private readonly T first;
    private readonly U second;

    public TupleKey(T first, U second)
    {
        this.first = first;
        this.second = second;
    }

    public T First => first;

    public U Second => second;

    public override int GetHashCode()
    {
        // XOR is symmetric, so (a,b) and (b,a) of matching types hash alike; equal keys still hash
        // equal. Reference-type components must be non-null, since their methods are called
        // directly.
        return first.GetHashCode() ^ second.GetHashCode();
    }

    public override bool Equals(object obj)
    {
        // GetType compares exact runtime types, so a boxed TupleKey with other type arguments
        // returns false instead of failing the cast.
        if (obj == null || GetType() != obj.GetType())
        {
            return false;
        }
        return Equals((TupleKey<T, U>)obj);
    }

    public bool Equals(TupleKey<T, U> other)
    {
        return other.first.Equals(first) && other.second.Equals(second);
    }
}
