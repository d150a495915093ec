/*
 * Serializable set of four shadow sprites, one per rotation named R0 to R270, held by AnimalAsset
 * for young and adult animals.
 */
using System;
using UnityEngine;

[Serializable]
public class AnimalShadowCollection
{
    public Sprite R0Shadow;
    public Sprite R90Shadow;
    public Sprite R180Shadow;
    public Sprite R270Shadow;

    public AnimalShadowCollection(Sprite R0, Sprite R90, Sprite R180, Sprite R270)
    {
        R0Shadow = R0;
        R90Shadow = R90;
        R180Shadow = R180;
        R270Shadow = R270;
    }
}
