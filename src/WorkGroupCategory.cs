/*
 * Work group category flags, from Ruler=1 to Noble=32; Undefined is zero.
 */
using System;

[Flags]
public enum WorkGroupCategory { Undefined, Ruler = 1, Worker = 2, Clergy = 4, Military = 8, Servant = 16, Noble = 32 }
