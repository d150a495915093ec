/*
 * An editor tool that edits one localization key across six language files at once. Load reads the
 * key into the text fields, store writes them back, and delete and rename act on every file.
 * Loading, storing, deleting and renaming all target the UI library; libName is used only by
 * GenerateKeys. Each action reports its result in logOutput.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "LocalizationUpdater", menuName = "Tools/LocalizationUpdater")]
public class LocalizationUpdater : ScriptableObject
{
    public string labelKey;
    public string labelNewKey;
    public LocalizationLibraryName libName;

    [TextArea(2, 2)]
    public string englishTranslation;

    [TextArea(2, 2)]
    public string czechTranslation;

    [TextArea(2, 2)]
    public string germanTranslation;

    [TextArea(2, 2)]
    public string frenchTranslation;

    [TextArea(2, 2)]
    public string russianTranslation;

    [TextArea(2, 2)]
    public string chineseTranslation;

    [TextArea(2, 2)]
    public string logOutput;

    /// <summary>
    /// Only sets the fields here; nothing reaches the files until TryStoreTexValueToJson is called.
    /// </summary>
    public void FillNotTranslated()
    {
        englishTranslation = "NOT TRANSLATED";
        czechTranslation = "NOT TRANSLATED";
        germanTranslation = "NOT TRANSLATED";
        frenchTranslation = "NOT TRANSLATED";
        russianTranslation = "NOT TRANSLATED";
        chineseTranslation = "NOT TRANSLATED";
    }

    public void LoadLocalizationFromKey()
    {
        string val;
        bool loaded = true;

        // The fields are cleared first, so a language that lacks the key shows empty instead of
        // the previous key's text.
        englishTranslation = "";
        czechTranslation = "";
        germanTranslation = "";
        frenchTranslation = "";
        russianTranslation = "";
        chineseTranslation = "";
        if (LocalizationManager.TryGetValueFromFile(LanguageID.en_US, LocalizationLibraryName.UI.ToString(), labelKey, out val))
        {
            englishTranslation = val;
        }
        else
        {
            // Any single language that fails marks the whole load as incomplete, but the languages
            // that did load keep their values.
            loaded = false;
        }
        if (LocalizationManager.TryGetValueFromFile(LanguageID.cs_CZ, LocalizationLibraryName.UI.ToString(), labelKey, out val))
        {
            czechTranslation = val;
        }
        else
        {
            loaded = false;
        }
        if (LocalizationManager.TryGetValueFromFile(LanguageID.de_DE, LocalizationLibraryName.UI.ToString(), labelKey, out val))
        {
            germanTranslation = val;
        }
        else
        {
            loaded = false;
        }
        if (LocalizationManager.TryGetValueFromFile(LanguageID.fr_FR, LocalizationLibraryName.UI.ToString(), labelKey, out val))
        {
            frenchTranslation = val;
        }
        else
        {
            loaded = false;
        }
        if (LocalizationManager.TryGetValueFromFile(LanguageID.ru_RU, LocalizationLibraryName.UI.ToString(), labelKey, out val))
        {
            russianTranslation = val;
        }
        else
        {
            loaded = false;
        }
        if (LocalizationManager.TryGetValueFromFile(LanguageID.zh_CN, LocalizationLibraryName.UI.ToString(), labelKey, out val))
        {
            chineseTranslation = val;
        }
        else
        {
            loaded = false;
        }

        if (loaded)
        {
            logOutput = "Key " + labelKey + " loaded";
        }
        else
        {
            logOutput = "Key " + labelKey + " could not be loaded from all";
        }
    }

    /// <summary>
    /// All six languages are written, empty fields included. The log message is set whatever the
    /// calls return.
    /// </summary>
    public void TryStoreTexValueToJson(bool allowCreateNew)
    {
        LocalizationManager.TryUpdateValueInFile(LanguageID.en_US, LocalizationLibraryName.UI.ToString(), labelKey, englishTranslation, allowCreateNew);
        LocalizationManager.TryUpdateValueInFile(LanguageID.cs_CZ, LocalizationLibraryName.UI.ToString(), labelKey, czechTranslation, allowCreateNew);
        LocalizationManager.TryUpdateValueInFile(LanguageID.de_DE, LocalizationLibraryName.UI.ToString(), labelKey, germanTranslation, allowCreateNew);
        LocalizationManager.TryUpdateValueInFile(LanguageID.fr_FR, LocalizationLibraryName.UI.ToString(), labelKey, frenchTranslation, allowCreateNew);
        LocalizationManager.TryUpdateValueInFile(LanguageID.ru_RU, LocalizationLibraryName.UI.ToString(), labelKey, russianTranslation, allowCreateNew);
        LocalizationManager.TryUpdateValueInFile(LanguageID.zh_CN, LocalizationLibraryName.UI.ToString(), labelKey, chineseTranslation, allowCreateNew);

        logOutput = "Key " + labelKey + " created / updated";
    }

    public void DeleteKey()
    {
        // The text fields are cleared after removal, so the deleted text remains only in this
        // asset's undo history, if any.
        LocalizationManager.TryRemoveKeyInAllFiles(LocalizationLibraryName.UI.ToString(), labelKey);
        englishTranslation = "";
        czechTranslation = "";
        germanTranslation = "";
        frenchTranslation = "";
        russianTranslation = "";
        chineseTranslation = "";
        logOutput = "Key " + labelKey + " deleted";
    }

    public void RenameKey()
    {
        // The log is built before labelKey is reassigned, so it names the old key. The new key
        // then becomes current and labelNewKey is emptied.
        LocalizationManager.TryRenameKeyInAllFiles(LocalizationLibraryName.UI.ToString(), labelKey, labelNewKey);
        logOutput = "Key " + labelKey + " renamed";
        labelKey = labelNewKey;
        labelNewKey = "";
    }

    public void GenerateKeys()
    {
        LocalizationManager.TryGenerateKeysForLibraryInAllFiles(libName);
        logOutput = "Keys for " + libName.ToString() + " generated";
    }
}
