/*
 * Keeps one persistent object that holds the current main and secondary font choices, picked from
 * font assets loaded from two Resources folders. Awake keeps the first instance, loads both option
 * lists and defaults each choice to the first entry. Setters accept either an option or a list
 * index, and each one fires UIManager's font-changed event when a UIManager exists.
 */
using System.Collections.Generic;
using UnityEngine;

public class FontManger : MonoBehaviour
{
    public static FontManger instance;
    FontOption mainFont;
    FontOption secondaryFont;

    public List<FontOption> mainFontOptions;
    public List<FontOption> secondaryFontOptions;

    void Awake()
    {
        //If no instance of FontManager, set instance equal to this
        if (instance == null)
            instance = this;

        //If instance already exists and it's not this
        else
        { //Destroy this, enforcing the singleton pattern,
          //meaning there can only ever be one instance of a FontManger
            Destroy(gameObject);
            return;
        }

        // Each folder must hold at least one FontOption, since index 0 is read just below and
        // would throw on an empty list.
        mainFontOptions = new List<FontOption>(Resources.LoadAll<FontOption>("ScriptableObjects/FontOptions/Main/"));
        secondaryFontOptions = new List<FontOption>(Resources.LoadAll<FontOption>("ScriptableObjects/FontOptions/Secondary/"));


        mainFont = mainFontOptions[0];
        secondaryFont = secondaryFontOptions[0];
    }

    private void Start()
    {
        // The surviving object is kept across scene loads, so the chosen fonts persist between
        // scenes.
        DontDestroyOnLoad(gameObject);
    }

    public FontOption GetMainFontOption()
    {
        return mainFont;
    }

    public FontOption GetSecondaryFontOption()
    {
        return secondaryFont;
    }

    /// <summary>
    /// The given option is stored without checking that it belongs to mainFontOptions.
    /// </summary>
    public void SetMainFontOption(FontOption option)
    {
        mainFont = option;
        if (UIManager.instance != null)
            UIManager.instance.onFontOptionChanged.Invoke();
    }
    public void SetMainFontOption(int value)
    {
        // Out-of-range values are clamped rather than rejected: with 3 options, 7 selects index 2
        // and -1 selects index 0.
        value = Mathf.Clamp(value, 0, mainFontOptions.Count - 1);
        mainFont = mainFontOptions[value];
        if (UIManager.instance != null)
            UIManager.instance.onFontOptionChanged.Invoke();
    }

    public void SetSecondaryFontOption(FontOption option)
    {
        secondaryFont = option;
        if (UIManager.instance != null)
            UIManager.instance.onFontOptionChanged.Invoke();
    }

    public void SetSecondaryFontOption(int value)
    {
        value = Mathf.Clamp(value, 0, secondaryFontOptions.Count - 1);
        secondaryFont = secondaryFontOptions[value];
        if (UIManager.instance != null)
            UIManager.instance.onFontOptionChanged.Invoke();
    }

    public int GetMainFontOptionIndex()
    {
        // Returns -1 when the current font was set through the FontOption overload to an option
        // that is not in the list.
        return mainFontOptions.IndexOf(mainFont);
    }

    public int GetSecondaryFontOptionIndex()
    {
        return secondaryFontOptions.IndexOf(secondaryFont);
    }
}
