/*
 * Beauty grades with uneven integer values, from -5 for Ugly up to 8 for Astonishing.
 */
using UnityEngine;

public enum BeautyRating
{
    Ugly = -5,
    Poor = -2,
    Neutral = 0,
    Average = 1,
    Pretty = 2,
    Beautiful = 4,
    Astonishing = 8,
}
