/*
 * Sets up one row of a hover table. The icon is hidden when no sprite is given, the label is set,
 * and the row is made active.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BuildItemHoverTableItem : MonoBehaviour
{
    public Image icon;
    public TMP_Text label;

    public void SetListItem(Sprite icon, string label)
    {
        if (icon == null)
        {
            this.icon.gameObject.SetActive(false);
        }
        else
        {
            this.icon.sprite = icon;
        }

        this.label.text = label;

        gameObject.SetActive(true);
    }
}
