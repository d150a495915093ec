/*
 * Age groups as flags, where All = 7 is Young | Adult | Old (1 | 2 | 4).
 */
using System;
[Flags]
public enum NPCAgeGroup
{
    Young = 1, Adult = 2, Old = 4, All = 7,
}
