/*
 * Tree flags with one bit each, from OakTree=2 to BlueberryBush=256.
 */
using UnityEngine;

[System.FlagsAttribute]
public enum TreeName
{
    Undefined, OakTree=1<<1, MapleTree=1<<2, BirchTree=1<<3, PoplarTree=1<<4,
    AppleTree=1<<5, PearTree=1<<6, Spruce=1<<7, BlueberryBush=1<<8
}
