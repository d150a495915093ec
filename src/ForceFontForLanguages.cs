/*
 * Once at start, compares this label's text with each listed language's display name, and on the
 * first match forces that language's font through the font controller; with no match the
 * controller's usual font choice stays.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;

public class ForceFontForLanguages : MonoBehaviour
{
    public List<Tuple<LanguageID, FontOption>> detectedID;
    public TMP_Text text;
    public TextFontController controller;

    // attach this component to the label in the language dropdown

    public void Start() {
        foreach(var sid in detectedID)
        {
            if (text.text == LocalizationManager.GetDisplayName(sid.first))
            {
                controller.SetForcedFont(sid.second);
                return;
            }
        }
    }
}
