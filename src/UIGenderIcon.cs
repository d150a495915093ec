/*
 * Shows the female icon for Gender.Female and the male icon for every other value.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIGenderIcon : MonoBehaviour
{
	public Sprite maleGenderIcon;
	public Sprite femaleGenderIcon;
	public Image imageComponent;

	public void SetGender(Gender gender)
	{
		if(gender == Gender.Female)
        {
			imageComponent.sprite = femaleGenderIcon;
		}
        else
        {
			imageComponent.sprite = maleGenderIcon;
		}
	}
}
