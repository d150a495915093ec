/*
 * Picks a king or queen sprite from a fraction in 0..1 that spans the whole list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIRoyalPortrait : MonoBehaviour
{
    public List<Sprite> kingSprites;
    public List<Sprite> queenSprites;
    public Image image;

    public void SetImageByPercentage(float percentage)
    {
        List<Sprite> targetSpriteList = GameManager.instance.selectedRoyaltyType == RoyaltyType.King ? kingSprites : queenSprites;
        // Example: 0.6 with 5 sprites gives RoundToInt(0.6 * 4) = RoundToInt(2.4) = 2.
        int val = Mathf.RoundToInt(percentage * (targetSpriteList.Count - 1));
        image.sprite = targetSpriteList[val];
    }
}
