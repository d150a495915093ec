/*
 * Fills one credits row with a name and an optional role, and destroys the role label when no role
 * is given.
 */
using UnityEngine;
using TMPro;

public class UICreditsItem : MonoBehaviour
{
    public TMP_Text roleLabel;
    public TMP_Text nameLabel;

    /// <summary>
    /// role is used as a key suffix, so "Programming" is looked up as CreditsRole_Programming. With
    /// no role, the label object of this row is destroyed.
    /// </summary>
    public void Init(string name, string role = null)
    {
        if(role != null)
        {
            roleLabel.text = LocalizationManager.GetUIText("CreditsRole_" + role);
        }
        else
        {
            Destroy(roleLabel.gameObject);
        }
        nameLabel.text = name;
    }

    /// <summary>
    /// Same as Init, except that the role text is shown exactly as passed.
    /// </summary>
    public void InitWithValues(string name, string role = null)
    {
        if (role != null)
        {
            roleLabel.text = role;
        }
        else
        {
            Destroy(roleLabel.gameObject);
        }
        nameLabel.text = name;
    }
}
