/*
 * Hierarchy flags Novice=1 and Initiated=2; setting both gives 3.
 */
using System;

[Flags]
public enum WorkGroupHierarchyType { Undefined, Novice = 1, Initiated = 2 }
