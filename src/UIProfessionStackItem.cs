/*
 * Fills one profession row with its icon and display name; the four-argument Init, used for the
 * stack, shows score, draw count and share as in "40 | 3x (30%)", while the two-argument Init,
 * used for drafted entries, shows only the score.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIProfessionStackItem : MonoBehaviour
{
    public Image professionIcon;
    public TMP_Text professionNameLabel;
    public TMP_Text scoreLabel;

    public void Init(NPCProfessionName professionName, int score, int selectedX, int probability)
    {
        professionIcon.sprite = NPCManager.instance.GetProfessionIcon(professionName);
        professionNameLabel.text = LocalizationManager.GetDisplayName(professionName);
        scoreLabel.text = score.ToString() + " | " + selectedX.ToString() + "x (" + probability.ToString() + "%)";
    }

    public void Init(NPCProfessionName professionName, int score)
    {
        professionIcon.sprite = NPCManager.instance.GetProfessionIcon(professionName);
        professionNameLabel.text = LocalizationManager.GetDisplayName(professionName);
        scoreLabel.text = score.ToString();
    }
}
