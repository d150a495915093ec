/*
 * Renders a mood value as a label and as a coloured bar that grows left or right from the middle
 * of its parent, and always reports success.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
public class MoodBar : MonoBehaviour
{
	public TMP_Text moodLabel;
	public RectTransform bar;
	public Image barImage;
	float maxWidth;

	public bool SetMood(float moodLvl)
	{
		maxWidth = bar.parent.GetComponent<RectTransform>().sizeDelta.x / 2;

		// Buckets of 0.2: mood 0.5 gives 2 ("moodLvl2"), while 1.0 gives 5 and falls to "moodLvl4"
		// like anything above 3.
		int moodLvlInt = (int)(moodLvl / 0.2f);

		if (moodLvlInt == 0)
		{
			moodLabel.text = LocalizationManager.GetUIText("moodLvl0");
		}
		else if (1 == moodLvlInt) {
			moodLabel.text = LocalizationManager.GetUIText("moodLvl1");
		}
		else if (2 == moodLvlInt) {
			moodLabel.text = LocalizationManager.GetUIText("moodLvl2");
		}
		else if(3 == moodLvlInt){
			moodLabel.text = LocalizationManager.GetUIText("moodLvl3");
		}
		else
		{
			moodLabel.text = LocalizationManager.GetUIText("moodLvl4");
		}

		// Hue grows with mood, from 0 at mood 0 to 0.27 at mood 1.
		barImage.color = Color.HSVToRGB(0.27f * moodLvl, 1f, 0.65f);

		if (moodLvl == 0)
		{
			bar.sizeDelta = new Vector2(0, bar.sizeDelta.y);
		}
		else if (moodLvl < 0.5f)
		{
			float width = (1 - (moodLvl * 2)) * maxWidth;
			bar.anchoredPosition = new Vector2(-width, 0);
			bar.sizeDelta = new Vector2(width, bar.sizeDelta.y);
		}
		else
		{
			float width = (moodLvl * 2 - 1) * maxWidth;
			bar.anchoredPosition = new Vector2(0, 0);
			bar.sizeDelta = new Vector2(width, bar.sizeDelta.y);
		}

		return true;
	}
}
