/*
 * Shows a single localized UI text line looked up by key.
 */
using TMPro;
using UnityEngine;

public class FeedbackItem : MonoBehaviour
{
	public TMP_Text text;

	public void SetText(string key)
	{
		text.text = LocalizationManager.GetUIText(key);
	}
}
