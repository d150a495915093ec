/*
 * Bit flags for work groups, from Ministry at 1 up to NobleFamily at 1<<27, combinable with
 * bitwise or, so DayGuard|NightGuard is 6144. Undefined is zero.
 */
using System;

[Flags]
public enum WorkGroupName
{
    Undefined, Ministry=1<<0, Novitiate=1<<1, Monks=1<<2, Librarians=1<<3, Beekeepers=1<<4, 
    Morticians=1<<5, Herbalists=1<<6, Inscriptionists=1<<7, Nurses=1<<8, Papermakers=1<<9,
    Winemakers=1<<10, DayGuard=1<<11, NightGuard=1<<12, Soldiers=1<<13, Labourers=1<<14,
    Ruler=1<<15, BusinessOwner=1<<16, Collector=1<<17, ProtectiveGuard=1<<18, Cooks=1<<19,
    Stablehands=1<<20, DayJailors=1<<21, NightJailors=1<<22, Recruits=1<<23, Nurturers=1<<24,
    Orphans=1<<25, HighCouncil = 1<<26, NobleFamily = 1<<27
}
