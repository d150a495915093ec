/*
 * Shows localized text in a TextMeshPro component on the same object. labelMode picks the lookup
 * key: a string key, the object's own name, or one of several enum fields whose member name serves
 * as the key. At runtime, Start caches the text component, fills it once and registers UpdateText
 * with LocalizationManager.onLanguageChange, so every language switch refills the label; OnDestroy
 * removes that registration. LoadTextFromFile and TryStoreTexValueToJson form a second path that
 * covers all six languages at once: the first reads each language's entry from the localization
 * files into the six translation fields, and the second writes those fields back. For every mode
 * they both handle, the two use the same library and key, so a change to one must be mirrored in
 * the other or a load and a later store will address different entries.
 */
using UnityEngine;
using TMPro;

/// <summary>
/// Each instance drives the TMP_Text found by GetComponent on its own GameObject. The methods write
/// text.text right after that lookup without testing it, so the object needs a TMP_Text component
/// whenever they run; Start is the only place that checks for null before writing.
/// </summary>
public class UILabel : MonoBehaviour
{
    /// <summary>
    /// Per-language strings edited in the inspector, where TextArea(2, 2) gives each a two-line
    /// box. LoadTextFromFile fills them from the localization files and TryStoreTexValueToJson
    /// writes them back. UpdateText never reads them, so at runtime the displayed text comes from
    /// LocalizationManager's getters rather than from these fields.
    /// </summary>
    [TextArea(2, 2)] public string englishTranslation;
    /// <summary>
    /// Paired with LanguageID.cs_CZ in both file methods; the fields below pair with de_DE, fr_FR,
    /// ru_RU and zh_CN, in the order they are declared.
    /// </summary>
    [TextArea(2, 2)] public string czechTranslation;
    [TextArea(2, 2)] public string germanTranslation;
    [TextArea(2, 2)] public string frenchTranslation;
    [TextArea(2, 2)] public string russianTranslation;
    [TextArea(2, 2)] public string chineseTranslation;

    /// <summary>
    /// Selects the branch taken in UpdateText, LoadTextFromFile and TryStoreTexValueToJson, and
    /// therefore which field below supplies the key. A mode with no branch in a method does nothing
    /// there beyond the lazy component lookup and, in TryStoreTexValueToJson, showing the English
    /// field.
    /// </summary>
    public UILabelMode labelMode = UILabelMode.LabelKey;

    /// <summary>
    /// Key into the UI library, read only in LabelKey mode. With useKeyAsPrefix set, the object's
    /// name is appended with no separator: labelKey "Menu" on an object named "Quit" gives the key
    /// "MenuQuit". Renaming the object in that case changes which entry is read and written.
    /// </summary>
    public string labelKey;
    /// <summary>
    /// Read only inside the LabelKey branches of the three methods; in every other mode it has no
    /// effect on the key.
    /// </summary>
    public bool useKeyAsPrefix;

    /// <summary>
    /// Cached on first use. Start and each public method call GetComponent while this is still
    /// null, so the public methods can also run before Start has cached it.
    /// </summary>
    private TMP_Text text;

    /// <summary>
    /// Key source for UseTipTriggerValue mode. Its member name is the key in the
    /// TutorialTipDescription library, and LoadTextFromFile also uses it to rename this object and
    /// its parent.
    /// </summary>
    public TutorialTipTrigger trigger;

    /// <summary>
    /// Shared by two modes. ZoneFlavor mode passes it to GetFlavorText and the file methods use the
    /// ZoneFlavor library. ZoneTitle mode passes it to GetDisplayName and LoadTextFromFile uses the
    /// ZoneName library. One field therefore gives either the description or the name of the same
    /// zone.
    /// </summary>
    public ZoneName zoneFlavor;

    /// <summary>
    /// Key source for NeedName mode; the file lookup uses the AgentNeedName library.
    /// </summary>
    public Needs.AgentNeedName needName;

    /// <summary>
    /// Key source for ResourceName mode, read from the ResourceName library.
    /// </summary>
    public ResourceName resourceName;

    /// <summary>
    /// Key source for CookingIngredient mode; the library it is read from is named in the plural,
    /// CookingIngredients.
    /// </summary>
    public CookingIngredient cookingIngredient;

    /// <summary>
    /// Read by StructureFlavor mode, which asks for flavor text rather than a display name and uses
    /// the StructureFlavor library.
    /// </summary>
    public StructureName structureName;

    /// <summary>
    /// Key source for TerrainType mode, read from the TerrainType library.
    /// </summary>
    public TerrainTypeName terrainType;

    /// <summary>
    /// DifficultyClass mode looks this up in the DifficultyClassName library, in both file methods.
    /// </summary>
    public DifficultyClass difficultyClass;

    /// <summary>
    /// Key source for BuildableTierName mode, which uses the library of the same name for both
    /// loading and storing.
    /// </summary>
    public BuildableTierName buildableTierName;

    /// <summary>
    /// Key source for RoyaltyType mode, read from the RoyaltyType library.
    /// </summary>
    public RoyaltyType royaltyType;

    /// <summary>
    /// Key source for WarehouseResourceMode mode; LoadTextFromFile names the object after it with
    /// the suffix "Mode".
    /// </summary>
    public WarehouseResourceMode warehouseResourceMode;

    /// <summary>
    /// Key source for FinancesTabName mode, used against the FinancesTabName library for both
    /// loading and storing.
    /// </summary>
    public FinancesTabName financesTabName;

    /// <summary>
    /// Read by AccountingTabHelp mode, which fetches help text for the tab from the
    /// AccountingReportTabHelp library rather than a tab title.
    /// </summary>
    public AccountingReportTabName accountingTabName;

    /// <summary>
    /// Unity calls this once, before the first frame in which the component is enabled.
    /// </summary>
    private void Start()
    {
        // Caches the component; the null test below guards only this first fill, not the listener
        // registration.
        text = gameObject.GetComponent<TMP_Text>();
        if (text != null)
        {
            UpdateText();
        }
        // Registered even when no TMP_Text was found; a later language change then calls
        // UpdateText, which looks the component up again. Every live label reruns UpdateText on
        // each language change, and OnDestroy removes this listener so destroyed labels drop out.
        LocalizationManager.onLanguageChange.AddListener(UpdateText);
    }

    /// <summary>
    /// Runs whenever the inspector changes a value. Ticking useKeyAsPrefix switches labelMode to
    /// LabelKey each time validation runs, so the mode cannot be left on anything else while
    /// the box is ticked.
    /// </summary>
    public void OnValidate()
    {
        if (useKeyAsPrefix == true)
        {
            labelMode = UILabelMode.LabelKey;
        }
    }

    /// <summary>
    /// Fills the label from LocalizationManager's getters, chosen by labelMode, and serves as the
    /// onLanguageChange handler. Its empty parameter list matches the listener type passed to
    /// AddListener and RemoveListener, so adding parameters would break both registrations. The
    /// chain stops at the first matching mode; a mode with no branch leaves the previous text in
    /// place.
    /// </summary>
    public void UpdateText()
    {
        // Needed when Start found no component, or when another caller runs this before Start.
        if (text == null)
        {
            text = gameObject.GetComponent<TMP_Text>();
        }
        // update label based on UI mode
        if (labelMode == UILabelMode.LabelKey)
        {
            if (useKeyAsPrefix == true)
            {
                // Builds the key the same way as LoadTextFromFile and TryStoreTexValueToJson, so
                // all three address the same UI entry.
                text.text = LocalizationManager.GetUIText(labelKey + gameObject.name);
            }
            else
            {
                text.text = LocalizationManager.GetUIText(labelKey);
            }
        }
        else if (labelMode == UILabelMode.TutorialBook)
        {
            // TutorialBook mode uses the object's name alone as the key, so the object must be
            // named after its tutorial entry.
            text.text = LocalizationManager.GetTutorialText(gameObject.name);
        }
        else if (labelMode == UILabelMode.UseTipTriggerValue)
        {
            // Passes the enum value itself; the file methods use its member name as the key in the
            // TutorialTipDescription library.
            text.text = LocalizationManager.GetTutorialTipDescription(trigger);
        }
        else if (labelMode == UILabelMode.ZoneFlavor)
        {
            // This branch and the next both read zoneFlavor; only the getter differs, giving
            // flavor text here and a display name for ZoneTitle.
            text.text = LocalizationManager.GetFlavorText(zoneFlavor);            
        }
        else if (labelMode == UILabelMode.ZoneTitle)
        {
            text.text = LocalizationManager.GetDisplayName(zoneFlavor);
        }
        else if (labelMode == UILabelMode.NeedName)
        {
            // Each GetDisplayName call below passes a different enum type, and the declared type
            // of the field picks the overload at compile time. Changing a field's type therefore
            // changes which overload runs.
            text.text = LocalizationManager.GetDisplayName(needName);
        }
        else if (labelMode == UILabelMode.ResourceName)
        {
            text.text = LocalizationManager.GetDisplayName(resourceName);
        }
        else if (labelMode == UILabelMode.CookingIngredient)
        {
            text.text = LocalizationManager.GetDisplayName(cookingIngredient);
        }
        else if (labelMode == UILabelMode.StructureFlavor)
        {
            // StructureFlavor goes through GetFlavorText with the structure value, not through
            // GetDisplayName like the other enum name modes.
            text.text = LocalizationManager.GetFlavorText(structureName);
        }
        else if (labelMode == UILabelMode.TerrainType)
        {
            text.text = LocalizationManager.GetDisplayName(terrainType);
        }
        else if (labelMode == UILabelMode.DifficultyClass)
        {
            text.text = LocalizationManager.GetDisplayName(difficultyClass);
        }
        else if (labelMode == UILabelMode.BuildableTierName)
        {
            text.text = LocalizationManager.GetDisplayName(buildableTierName);
        }
        else if (labelMode == UILabelMode.RoyaltyType)
        {
            text.text = LocalizationManager.GetDisplayName(royaltyType);
        }
        else if (labelMode == UILabelMode.WarehouseResourceMode)
        {
            text.text = LocalizationManager.GetDisplayName(warehouseResourceMode);
        }
        else if (labelMode == UILabelMode.FinancesTabName)
        {
            text.text = LocalizationManager.GetDisplayName(financesTabName);
        }
        else if (labelMode == UILabelMode.AccountingTabHelp)
        {
            // AccountingTabHelp has its own getter, which returns help text for the tab rather
            // than its name.
            text.text = LocalizationManager.GetAccountingTabHelp(accountingTabName);
        }
    }

    /// <summary>
    /// Unity calls this when the component or its object is destroyed. Removing the listener stops
    /// the static event from calling UpdateText on a label that no longer exists.
    /// </summary>
    private void OnDestroy()
    {
        // Skips the removal when the static event field is null, so tearing down a label cannot
        // dereference it.
        if (LocalizationManager.onLanguageChange != null)
        {
            LocalizationManager.onLanguageChange.RemoveListener(UpdateText);
        }
    }

    //this method is meant to be a sort of an intermediary, allowing UILabels to load tex fromm localized .json files       
    //but allowing the option to manually translate texts and skip the localized .json files
    public void LoadTextFromFile()
    {
        // assign label component if it hasn't been initialized yet
        if (text == null)
        {
            // Same lazy lookup as in UpdateText, so this method can run on a label whose Start has
            // not run.
            text = gameObject.GetComponent<TMP_Text>();
        }
        // update label based on UI mode
        if (labelMode == UILabelMode.LabelKey)
        {
            // Every branch below follows one pattern: six TryGetValueFromFile calls, one per
            // LanguageID, each into its matching translation field. A lookup that returns false
            // leaves that field with whatever it held before, so an entry missing in some
            // languages keeps the older strings for those languages.
            string translation;
            // The key expression matches UpdateText's. It is evaluated again for each language,
            // but the result stays the same because nothing in this branch renames the object.
            if (LocalizationManager.TryGetValueFromFile(LanguageID.en_US, LocalizationLibraryName.UI.ToString(), (useKeyAsPrefix == true) ? (labelKey + gameObject.name) : labelKey, out translation))
            {
                // Only the English result reaches the visible text. If the English lookup fails,
                // the label keeps its previous text even when other languages succeed.
                text.text = translation;
                englishTranslation = translation;
            }
            // The same out variable is reused for each call; its value after a false return is
            // never read.
            if (LocalizationManager.TryGetValueFromFile(LanguageID.cs_CZ, LocalizationLibraryName.UI.ToString(), (useKeyAsPrefix == true) ? (labelKey + gameObject.name) : labelKey, out translation))
            {
                czechTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.de_DE, LocalizationLibraryName.UI.ToString(), (useKeyAsPrefix == true) ? (labelKey + gameObject.name) : labelKey, out translation))
            {
                germanTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.fr_FR, LocalizationLibraryName.UI.ToString(), (useKeyAsPrefix == true) ? (labelKey + gameObject.name) : labelKey, out translation))
            {
                frenchTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.ru_RU, LocalizationLibraryName.UI.ToString(), (useKeyAsPrefix == true) ? (labelKey + gameObject.name) : labelKey, out translation))
            {
                russianTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.zh_CN, LocalizationLibraryName.UI.ToString(), (useKeyAsPrefix == true) ? (labelKey + gameObject.name) : labelKey, out translation))
            {
                chineseTranslation = translation;
            }
        }
        else if (labelMode == UILabelMode.TutorialBook)
        {
            string translation;
            // Keyed by the object's name, as in UpdateText and TryStoreTexValueToJson for this
            // mode. This branch does not rename the object, since a rename would change its own
            // key.
            if (LocalizationManager.TryGetValueFromFile(LanguageID.en_US, LocalizationLibraryName.TutorialBook.ToString(), gameObject.name, out translation))
            {
                text.text = translation;
                englishTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.cs_CZ, LocalizationLibraryName.TutorialBook.ToString(), gameObject.name, out translation))
            {
                czechTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.de_DE, LocalizationLibraryName.TutorialBook.ToString(), gameObject.name, out translation))
            {
                germanTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.fr_FR, LocalizationLibraryName.TutorialBook.ToString(), gameObject.name, out translation))
            {
                frenchTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.ru_RU, LocalizationLibraryName.TutorialBook.ToString(), gameObject.name, out translation))
            {
                russianTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.zh_CN, LocalizationLibraryName.TutorialBook.ToString(), gameObject.name, out translation))
            {
                chineseTranslation = translation;
            }
        }
        else if (labelMode == UILabelMode.UseTipTriggerValue)
        {
            string translation;
            // Library and key match TryStoreTexValueToJson's UseTipTriggerValue branch, so loading
            // and storing address the same entry.
            if (LocalizationManager.TryGetValueFromFile(LanguageID.en_US, LocalizationLibraryName.TutorialTipDescription.ToString(), trigger.ToString(), out translation))
            {
                text.text = translation;
                englishTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.cs_CZ, LocalizationLibraryName.TutorialTipDescription.ToString(), trigger.ToString(), out translation))
            {
                czechTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.de_DE, LocalizationLibraryName.TutorialTipDescription.ToString(), trigger.ToString(), out translation))
            {
                germanTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.fr_FR, LocalizationLibraryName.TutorialTipDescription.ToString(), trigger.ToString(), out translation))
            {
                frenchTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.ru_RU, LocalizationLibraryName.TutorialTipDescription.ToString(), trigger.ToString(), out translation))
            {
                russianTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.zh_CN, LocalizationLibraryName.TutorialTipDescription.ToString(), trigger.ToString(), out translation))
            {
                chineseTranslation = translation;
            }

            // Renaming comes after the lookups, which are keyed by the trigger value rather than
            // the name, so their order does not matter here. The object is named after the
            // trigger's member name plus "Tip".
            gameObject.name = trigger.ToString() + "Tip";
            // Requires a parent transform. The parent takes the trigger's member name plus "Line",
            // so the tip and its containing line share a recognizable prefix.
            transform.parent.gameObject.name = trigger.ToString() + "Line";
        }
        else if (labelMode == UILabelMode.ZoneFlavor)
        {
            string translation;
            // Enum ToString returns the member name, so each enum-keyed branch looks up the entry
            // named after the selected member. Renaming an enum member changes the key and loses
            // the match with existing file entries.
            if (LocalizationManager.TryGetValueFromFile(LanguageID.en_US, LocalizationLibraryName.ZoneFlavor.ToString(), zoneFlavor.ToString(), out translation))
            {
                text.text = translation;
                englishTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.cs_CZ, LocalizationLibraryName.ZoneFlavor.ToString(), zoneFlavor.ToString(), out translation))
            {
                czechTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.de_DE, LocalizationLibraryName.ZoneFlavor.ToString(), zoneFlavor.ToString(), out translation))
            {
                germanTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.fr_FR, LocalizationLibraryName.ZoneFlavor.ToString(), zoneFlavor.ToString(), out translation))
            {
                frenchTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.ru_RU, LocalizationLibraryName.ZoneFlavor.ToString(), zoneFlavor.ToString(), out translation))
            {
                russianTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.zh_CN, LocalizationLibraryName.ZoneFlavor.ToString(), zoneFlavor.ToString(), out translation))
            {
                chineseTranslation = translation;
            }

            //this game object is reformated to better fit the kit
            gameObject.name = zoneFlavor.ToString() + "Flavor";
        }
        else if (labelMode == UILabelMode.ZoneTitle)
        {
            string translation;
            // ZoneTitle reads the ZoneName library with the same zoneFlavor key that ZoneFlavor
            // mode uses against the ZoneFlavor library. TryStoreTexValueToJson has no ZoneTitle
            // branch, so these values are loaded but not written back.
            if (LocalizationManager.TryGetValueFromFile(LanguageID.en_US, LocalizationLibraryName.ZoneName.ToString(), zoneFlavor.ToString(), out translation))
            {
                text.text = translation;
                englishTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.cs_CZ, LocalizationLibraryName.ZoneName.ToString(), zoneFlavor.ToString(), out translation))
            {
                czechTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.de_DE, LocalizationLibraryName.ZoneName.ToString(), zoneFlavor.ToString(), out translation))
            {
                germanTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.fr_FR, LocalizationLibraryName.ZoneName.ToString(), zoneFlavor.ToString(), out translation))
            {
                frenchTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.ru_RU, LocalizationLibraryName.ZoneName.ToString(), zoneFlavor.ToString(), out translation))
            {
                russianTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.zh_CN, LocalizationLibraryName.ZoneName.ToString(), zoneFlavor.ToString(), out translation))
            {
                chineseTranslation = translation;
            }
            //this game object is reformated to better fit the kit
            gameObject.name = zoneFlavor.ToString() + "Title";
        }
        else if (labelMode == UILabelMode.NeedName)
        {
            string translation;
            // AgentNeedName is the library for the nested Needs.AgentNeedName values stored in
            // needName.
            if (LocalizationManager.TryGetValueFromFile(LanguageID.en_US, LocalizationLibraryName.AgentNeedName.ToString(), needName.ToString(), out translation))
            {
                text.text = translation;
                englishTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.cs_CZ, LocalizationLibraryName.AgentNeedName.ToString(), needName.ToString(), out translation))
            {
                czechTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.de_DE, LocalizationLibraryName.AgentNeedName.ToString(), needName.ToString(), out translation))
            {
                germanTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.fr_FR, LocalizationLibraryName.AgentNeedName.ToString(), needName.ToString(), out translation))
            {
                frenchTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.ru_RU, LocalizationLibraryName.AgentNeedName.ToString(), needName.ToString(), out translation))
            {
                russianTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.zh_CN, LocalizationLibraryName.AgentNeedName.ToString(), needName.ToString(), out translation))
            {
                chineseTranslation = translation;
            }
            // NeedName labels get the suffix "Title", the same suffix ZoneTitle uses, so the mode
            // is not visible from the object name alone.
            gameObject.name = needName.ToString() + "Title";
        }
        else if (labelMode == UILabelMode.ResourceName)
        {
            string translation;
            // Resource names are read from the ResourceName library keyed by resourceName's member
            // name.
            if (LocalizationManager.TryGetValueFromFile(LanguageID.en_US, LocalizationLibraryName.ResourceName.ToString(), resourceName.ToString(), out translation))
            {
                text.text = translation;
                englishTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.cs_CZ, LocalizationLibraryName.ResourceName.ToString(), resourceName.ToString(), out translation))
            {
                czechTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.de_DE, LocalizationLibraryName.ResourceName.ToString(), resourceName.ToString(), out translation))
            {
                germanTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.fr_FR, LocalizationLibraryName.ResourceName.ToString(), resourceName.ToString(), out translation))
            {
                frenchTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.ru_RU, LocalizationLibraryName.ResourceName.ToString(), resourceName.ToString(), out translation))
            {
                russianTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.zh_CN, LocalizationLibraryName.ResourceName.ToString(), resourceName.ToString(), out translation))
            {
                chineseTranslation = translation;
            }
            //this game object is reformated to better fit the kit
            gameObject.name = resourceName.ToString() + "Name";
        }
        else if (labelMode == UILabelMode.CookingIngredient)
        {
            string translation;
            // The library name is plural here while the mode and the field are singular; the exact
            // string must match the library's name.
            if (LocalizationManager.TryGetValueFromFile(LanguageID.en_US, LocalizationLibraryName.CookingIngredients.ToString(), cookingIngredient.ToString(), out translation))
            {
                text.text = translation;
                englishTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.cs_CZ, LocalizationLibraryName.CookingIngredients.ToString(), cookingIngredient.ToString(), out translation))
            {
                czechTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.de_DE, LocalizationLibraryName.CookingIngredients.ToString(), cookingIngredient.ToString(), out translation))
            {
                germanTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.fr_FR, LocalizationLibraryName.CookingIngredients.ToString(), cookingIngredient.ToString(), out translation))
            {
                frenchTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.ru_RU, LocalizationLibraryName.CookingIngredients.ToString(), cookingIngredient.ToString(), out translation))
            {
                russianTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.zh_CN, LocalizationLibraryName.CookingIngredients.ToString(), cookingIngredient.ToString(), out translation))
            {
                chineseTranslation = translation;
            }
            //this game object is reformated to better fit the kit
            gameObject.name = cookingIngredient.ToString() + "Name";
        }
        else if (labelMode == UILabelMode.FinancesTabName)
        {
            string translation;
            // In this chain FinancesTabName comes before StructureFlavor, in a different order
            // from UpdateText. Because each test compares against a distinct enum value, the order
            // of the else-if branches does not change which one runs.
            if (LocalizationManager.TryGetValueFromFile(LanguageID.en_US, LocalizationLibraryName.FinancesTabName.ToString(), financesTabName.ToString(), out translation))
            {
                text.text = translation;
                englishTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.cs_CZ, LocalizationLibraryName.FinancesTabName.ToString(), financesTabName.ToString(), out translation))
            {
                czechTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.de_DE, LocalizationLibraryName.FinancesTabName.ToString(), financesTabName.ToString(), out translation))
            {
                germanTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.fr_FR, LocalizationLibraryName.FinancesTabName.ToString(), financesTabName.ToString(), out translation))
            {
                frenchTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.ru_RU, LocalizationLibraryName.FinancesTabName.ToString(), financesTabName.ToString(), out translation))
            {
                russianTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.zh_CN, LocalizationLibraryName.FinancesTabName.ToString(), financesTabName.ToString(), out translation))
            {
                chineseTranslation = translation;
            }
            //this game object is reformated to better fit the kit
            gameObject.name = financesTabName.ToString() + "Name";
        }
        else if (labelMode == UILabelMode.StructureFlavor)
        {
            string translation;
            // Keyed by structureName, the same field UpdateText passes to GetFlavorText in this
            // mode.
            if (LocalizationManager.TryGetValueFromFile(LanguageID.en_US, LocalizationLibraryName.StructureFlavor.ToString(), structureName.ToString(), out translation))
            {
                text.text = translation;
                englishTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.cs_CZ, LocalizationLibraryName.StructureFlavor.ToString(), structureName.ToString(), out translation))
            {
                czechTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.de_DE, LocalizationLibraryName.StructureFlavor.ToString(), structureName.ToString(), out translation))
            {
                germanTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.fr_FR, LocalizationLibraryName.StructureFlavor.ToString(), structureName.ToString(), out translation))
            {
                frenchTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.ru_RU, LocalizationLibraryName.StructureFlavor.ToString(), structureName.ToString(), out translation))
            {
                russianTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.zh_CN, LocalizationLibraryName.StructureFlavor.ToString(), structureName.ToString(), out translation))
            {
                chineseTranslation = translation;
            }
            //this game object is reformated to better fit the kit
            gameObject.name = structureName.ToString() + "Flavor";
        }
        else if (labelMode == UILabelMode.TerrainType)
        {
            string translation;
            // Terrain names come from the TerrainType library keyed by terrainType's member name.
            if (LocalizationManager.TryGetValueFromFile(LanguageID.en_US, LocalizationLibraryName.TerrainType.ToString(), terrainType.ToString(), out translation))
            {
                text.text = translation;
                englishTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.cs_CZ, LocalizationLibraryName.TerrainType.ToString(), terrainType.ToString(), out translation))
            {
                czechTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.de_DE, LocalizationLibraryName.TerrainType.ToString(), terrainType.ToString(), out translation))
            {
                germanTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.fr_FR, LocalizationLibraryName.TerrainType.ToString(), terrainType.ToString(), out translation))
            {
                frenchTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.ru_RU, LocalizationLibraryName.TerrainType.ToString(), terrainType.ToString(), out translation))
            {
                russianTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.zh_CN, LocalizationLibraryName.TerrainType.ToString(), terrainType.ToString(), out translation))
            {
                chineseTranslation = translation;
            }
            //this game object is reformated to better fit the kit
            gameObject.name = terrainType.ToString() + "Name";
        }
        else if (labelMode == UILabelMode.DifficultyClass)
        {
            string translation;
            // The library is DifficultyClassName while the mode is DifficultyClass;
            // TryStoreTexValueToJson writes to the same library string.
            if (LocalizationManager.TryGetValueFromFile(LanguageID.en_US, LocalizationLibraryName.DifficultyClassName.ToString(), difficultyClass.ToString(), out translation))
            {
                text.text = translation;
                englishTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.cs_CZ, LocalizationLibraryName.DifficultyClassName.ToString(), difficultyClass.ToString(), out translation))
            {
                czechTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.de_DE, LocalizationLibraryName.DifficultyClassName.ToString(), difficultyClass.ToString(), out translation))
            {
                germanTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.fr_FR, LocalizationLibraryName.DifficultyClassName.ToString(), difficultyClass.ToString(), out translation))
            {
                frenchTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.ru_RU, LocalizationLibraryName.DifficultyClassName.ToString(), difficultyClass.ToString(), out translation))
            {
                russianTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.zh_CN, LocalizationLibraryName.DifficultyClassName.ToString(), difficultyClass.ToString(), out translation))
            {
                chineseTranslation = translation;
            }
            //this game object is reformated to better fit the kit
            gameObject.name = difficultyClass.ToString() + "Name";
        }
        else if (labelMode == UILabelMode.BuildableTierName)
        {
            string translation;
            // Reads the BuildableTierName library, which TryStoreTexValueToJson also writes for
            // this mode.
            if (LocalizationManager.TryGetValueFromFile(LanguageID.en_US, LocalizationLibraryName.BuildableTierName.ToString(), buildableTierName.ToString(), out translation))
            {
                text.text = translation;
                englishTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.cs_CZ, LocalizationLibraryName.BuildableTierName.ToString(), buildableTierName.ToString(), out translation))
            {
                czechTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.de_DE, LocalizationLibraryName.BuildableTierName.ToString(), buildableTierName.ToString(), out translation))
            {
                germanTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.fr_FR, LocalizationLibraryName.BuildableTierName.ToString(), buildableTierName.ToString(), out translation))
            {
                frenchTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.ru_RU, LocalizationLibraryName.BuildableTierName.ToString(), buildableTierName.ToString(), out translation))
            {
                russianTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.zh_CN, LocalizationLibraryName.BuildableTierName.ToString(), buildableTierName.ToString(), out translation))
            {
                chineseTranslation = translation;
            }
            //this game object is reformated to better fit the kit
            gameObject.name = buildableTierName.ToString() + "Name";
        }
        else if (labelMode == UILabelMode.RoyaltyType)
        {
            string translation;
            // RoyaltyType entries are loaded here, but TryStoreTexValueToJson has no RoyaltyType
            // branch to write them back.
            if (LocalizationManager.TryGetValueFromFile(LanguageID.en_US, LocalizationLibraryName.RoyaltyType.ToString(), royaltyType.ToString(), out translation))
            {
                text.text = translation;
                englishTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.cs_CZ, LocalizationLibraryName.RoyaltyType.ToString(), royaltyType.ToString(), out translation))
            {
                czechTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.de_DE, LocalizationLibraryName.RoyaltyType.ToString(), royaltyType.ToString(), out translation))
            {
                germanTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.fr_FR, LocalizationLibraryName.RoyaltyType.ToString(), royaltyType.ToString(), out translation))
            {
                frenchTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.ru_RU, LocalizationLibraryName.RoyaltyType.ToString(), royaltyType.ToString(), out translation))
            {
                russianTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.zh_CN, LocalizationLibraryName.RoyaltyType.ToString(), royaltyType.ToString(), out translation))
            {
                chineseTranslation = translation;
            }
            //this game object is reformated to better fit the kit
            gameObject.name = royaltyType.ToString() + "Name";
        }
        else if (labelMode == UILabelMode.WarehouseResourceMode)
        {
            string translation;
            // Library and key match TryStoreTexValueToJson's WarehouseResourceMode branch.
            if (LocalizationManager.TryGetValueFromFile(LanguageID.en_US, LocalizationLibraryName.WarehouseResourceMode.ToString(), warehouseResourceMode.ToString(), out translation))
            {
                text.text = translation;
                englishTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.cs_CZ, LocalizationLibraryName.WarehouseResourceMode.ToString(), warehouseResourceMode.ToString(), out translation))
            {
                czechTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.de_DE, LocalizationLibraryName.WarehouseResourceMode.ToString(), warehouseResourceMode.ToString(), out translation))
            {
                germanTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.fr_FR, LocalizationLibraryName.WarehouseResourceMode.ToString(), warehouseResourceMode.ToString(), out translation))
            {
                frenchTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.ru_RU, LocalizationLibraryName.WarehouseResourceMode.ToString(), warehouseResourceMode.ToString(), out translation))
            {
                russianTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.zh_CN, LocalizationLibraryName.WarehouseResourceMode.ToString(), warehouseResourceMode.ToString(), out translation))
            {
                chineseTranslation = translation;
            }
            //this game object is reformated to better fit the kit
            gameObject.name = warehouseResourceMode.ToString() + "Mode";
        }
        else if (labelMode == UILabelMode.AccountingTabHelp)
        {
            string translation;
            // Help text for an accounting tab is read from the AccountingReportTabHelp library,
            // keyed by accountingTabName's member name.
            if (LocalizationManager.TryGetValueFromFile(LanguageID.en_US, LocalizationLibraryName.AccountingReportTabHelp.ToString(), accountingTabName.ToString(), out translation))
            {
                text.text = translation;
                englishTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.cs_CZ, LocalizationLibraryName.AccountingReportTabHelp.ToString(), accountingTabName.ToString(), out translation))
            {
                czechTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.de_DE, LocalizationLibraryName.AccountingReportTabHelp.ToString(), accountingTabName.ToString(), out translation))
            {
                germanTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.fr_FR, LocalizationLibraryName.AccountingReportTabHelp.ToString(), accountingTabName.ToString(), out translation))
            {
                frenchTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.ru_RU, LocalizationLibraryName.AccountingReportTabHelp.ToString(), accountingTabName.ToString(), out translation))
            {
                russianTranslation = translation;
            }
            if (LocalizationManager.TryGetValueFromFile(LanguageID.zh_CN, LocalizationLibraryName.AccountingReportTabHelp.ToString(), accountingTabName.ToString(), out translation))
            {
                chineseTranslation = translation;
            }
            //this game object is reformated to better fit the kit
            gameObject.name = zoneFlavor.ToString() + "Mode";
        }
    }

    /// <summary>
    /// Writes the six translation fields back to the localization files for the current mode, with
    /// one TryUpdateValueInFile call per language and allowCreateNew passed unchanged to each.
    /// Branches exist only for LabelKey, TutorialBook, UseTipTriggerValue, ZoneFlavor,
    /// DifficultyClass, BuildableTierName, WarehouseResourceMode, FinancesTabName and
    /// AccountingTabHelp; in any other mode the method only changes the displayed text.
    /// </summary>
    public void TryStoreTexValueToJson(bool allowCreateNew)
    {
        if (text == null)
        {
            // Lazy lookup as in the other methods, so storing works on a label whose Start has not
            // run.
            text = gameObject.GetComponent<TMP_Text>();
        }
        // Runs before the mode check, so every call, even in a mode with no branch, shows the
        // English field on the label and replaces whatever UpdateText or LoadTextFromFile set.
        text.text = englishTranslation;
        // update label based on UI mode
        if (labelMode == UILabelMode.LabelKey)
        {
            // Keys and library mirror LoadTextFromFile's LabelKey branch, so a load followed by a
            // store reaches the same entries. The six writes are independent and nothing is
            // checked between them, so one language's outcome does not stop the others.
            LocalizationManager.TryUpdateValueInFile(LanguageID.en_US, LocalizationLibraryName.UI.ToString(), (useKeyAsPrefix == true) ? (labelKey + gameObject.name) : labelKey, englishTranslation, allowCreateNew);
            LocalizationManager.TryUpdateValueInFile(LanguageID.cs_CZ, LocalizationLibraryName.UI.ToString(), (useKeyAsPrefix == true) ? (labelKey + gameObject.name) : labelKey, czechTranslation, allowCreateNew);
            LocalizationManager.TryUpdateValueInFile(LanguageID.de_DE, LocalizationLibraryName.UI.ToString(), (useKeyAsPrefix == true) ? (labelKey + gameObject.name) : labelKey, germanTranslation, allowCreateNew);
            LocalizationManager.TryUpdateValueInFile(LanguageID.fr_FR, LocalizationLibraryName.UI.ToString(), (useKeyAsPrefix == true) ? (labelKey + gameObject.name) : labelKey, frenchTranslation, allowCreateNew);
            LocalizationManager.TryUpdateValueInFile(LanguageID.ru_RU, LocalizationLibraryName.UI.ToString(), (useKeyAsPrefix == true) ? (labelKey + gameObject.name) : labelKey, russianTranslation, allowCreateNew);
            LocalizationManager.TryUpdateValueInFile(LanguageID.zh_CN, LocalizationLibraryName.UI.ToString(), (useKeyAsPrefix == true) ? (labelKey + gameObject.name) : labelKey, chineseTranslation, allowCreateNew);
        }
        else if (labelMode == UILabelMode.TutorialBook)
        {
            // Keyed by the object's current name, so renaming the object before storing writes the
            // strings under a different key.
            LocalizationManager.TryUpdateValueInFile(LanguageID.en_US, LocalizationLibraryName.TutorialBook.ToString(), gameObject.name, englishTranslation, allowCreateNew);
            LocalizationManager.TryUpdateValueInFile(LanguageID.cs_CZ, LocalizationLibraryName.TutorialBook.ToString(), gameObject.name, czechTranslation, allowCreateNew);
            LocalizationManager.TryUpdateValueInFile(LanguageID.de_DE, LocalizationLibraryName.TutorialBook.ToString(), gameObject.name, germanTranslation, allowCreateNew);
            LocalizationManager.TryUpdateValueInFile(LanguageID.fr_FR, LocalizationLibraryName.TutorialBook.ToString(), gameObject.name, frenchTranslation, allowCreateNew);
            LocalizationManager.TryUpdateValueInFile(LanguageID.ru_RU, LocalizationLibraryName.TutorialBook.ToString(), gameObject.name, russianTranslation, allowCreateNew);
            LocalizationManager.TryUpdateValueInFile(LanguageID.zh_CN, LocalizationLibraryName.TutorialBook.ToString(), gameObject.name, chineseTranslation, allowCreateNew);
        }
        else if (labelMode == UILabelMode.UseTipTriggerValue)
        {
            // Unlike LoadTextFromFile, this branch leaves the names of the object and its parent
            // unchanged.
            LocalizationManager.TryUpdateValueInFile(LanguageID.en_US, LocalizationLibraryName.TutorialTipDescription.ToString(), trigger.ToString(), englishTranslation, allowCreateNew);
            LocalizationManager.TryUpdateValueInFile(LanguageID.cs_CZ, LocalizationLibraryName.TutorialTipDescription.ToString(), trigger.ToString(), czechTranslation, allowCreateNew);
            LocalizationManager.TryUpdateValueInFile(LanguageID.de_DE, LocalizationLibraryName.TutorialTipDescription.ToString(), trigger.ToString(), germanTranslation, allowCreateNew);
            LocalizationManager.TryUpdateValueInFile(LanguageID.fr_FR, LocalizationLibraryName.TutorialTipDescription.ToString(), trigger.ToString(), frenchTranslation, allowCreateNew);
            LocalizationManager.TryUpdateValueInFile(LanguageID.ru_RU, LocalizationLibraryName.TutorialTipDescription.ToString(), trigger.ToString(), russianTranslation, allowCreateNew);
            LocalizationManager.TryUpdateValueInFile(LanguageID.zh_CN, LocalizationLibraryName.TutorialTipDescription.ToString(), trigger.ToString(), chineseTranslation, allowCreateNew);
        }
        else if (labelMode == UILabelMode.ZoneFlavor)
        {
            // Writes to the ZoneFlavor library only, under zoneFlavor's member name.
            LocalizationManager.TryUpdateValueInFile(LanguageID.en_US, LocalizationLibraryName.ZoneFlavor.ToString(), zoneFlavor.ToString(), englishTranslation, allowCreateNew);
            LocalizationManager.TryUpdateValueInFile(LanguageID.cs_CZ, LocalizationLibraryName.ZoneFlavor.ToString(), zoneFlavor.ToString(), czechTranslation, allowCreateNew);
            LocalizationManager.TryUpdateValueInFile(LanguageID.de_DE, LocalizationLibraryName.ZoneFlavor.ToString(), zoneFlavor.ToString(), germanTranslation, allowCreateNew);
            LocalizationManager.TryUpdateValueInFile(LanguageID.fr_FR, LocalizationLibraryName.ZoneFlavor.ToString(), zoneFlavor.ToString(), frenchTranslation, allowCreateNew);
            LocalizationManager.TryUpdateValueInFile(LanguageID.ru_RU, LocalizationLibraryName.ZoneFlavor.ToString(), zoneFlavor.ToString(), russianTranslation, allowCreateNew);
            LocalizationManager.TryUpdateValueInFile(LanguageID.zh_CN, LocalizationLibraryName.ZoneFlavor.ToString(), zoneFlavor.ToString(), chineseTranslation, allowCreateNew);
        }
        else if (labelMode == UILabelMode.DifficultyClass)
        {
            // Uses the DifficultyClassName library, the same string LoadTextFromFile reads for
            // this mode.
            LocalizationManager.TryUpdateValueInFile(LanguageID.en_US, LocalizationLibraryName.DifficultyClassName.ToString(), difficultyClass.ToString(), englishTranslation, allowCreateNew);
            LocalizationManager.TryUpdateValueInFile(LanguageID.cs_CZ, LocalizationLibraryName.DifficultyClassName.ToString(), difficultyClass.ToString(), czechTranslation, allowCreateNew);
            LocalizationManager.TryUpdateValueInFile(LanguageID.de_DE, LocalizationLibraryName.DifficultyClassName.ToString(), difficultyClass.ToString(), germanTranslation, allowCreateNew);
            LocalizationManager.TryUpdateValueInFile(LanguageID.fr_FR, LocalizationLibraryName.DifficultyClassName.ToString(), difficultyClass.ToString(), frenchTranslation, allowCreateNew);
            LocalizationManager.TryUpdateValueInFile(LanguageID.ru_RU, LocalizationLibraryName.DifficultyClassName.ToString(), difficultyClass.ToString(), russianTranslation, allowCreateNew);
            LocalizationManager.TryUpdateValueInFile(LanguageID.zh_CN, LocalizationLibraryName.DifficultyClassName.ToString(), difficultyClass.ToString(), chineseTranslation, allowCreateNew);
        }
        else if (labelMode == UILabelMode.BuildableTierName)
        {
            // Stores under buildableTierName's member name in the BuildableTierName library.
            LocalizationManager.TryUpdateValueInFile(LanguageID.en_US, LocalizationLibraryName.BuildableTierName.ToString(), buildableTierName.ToString(), englishTranslation, allowCreateNew);
            LocalizationManager.TryUpdateValueInFile(LanguageID.cs_CZ, LocalizationLibraryName.BuildableTierName.ToString(), buildableTierName.ToString(), czechTranslation, allowCreateNew);
            LocalizationManager.TryUpdateValueInFile(LanguageID.de_DE, LocalizationLibraryName.BuildableTierName.ToString(), buildableTierName.ToString(), germanTranslation, allowCreateNew);
            LocalizationManager.TryUpdateValueInFile(LanguageID.fr_FR, LocalizationLibraryName.BuildableTierName.ToString(), buildableTierName.ToString(), frenchTranslation, allowCreateNew);
            LocalizationManager.TryUpdateValueInFile(LanguageID.ru_RU, LocalizationLibraryName.BuildableTierName.ToString(), buildableTierName.ToString(), russianTranslation, allowCreateNew);
            LocalizationManager.TryUpdateValueInFile(LanguageID.zh_CN, LocalizationLibraryName.BuildableTierName.ToString(), buildableTierName.ToString(), chineseTranslation, allowCreateNew);
        }
        else if (labelMode == UILabelMode.WarehouseResourceMode)
        {
            // Stores under warehouseResourceMode's member name; the object's name, which
            // LoadTextFromFile may have changed, is not part of the key.
            LocalizationManager.TryUpdateValueInFile(LanguageID.en_US, LocalizationLibraryName.WarehouseResourceMode.ToString(), warehouseResourceMode.ToString(), englishTranslation, allowCreateNew);
            LocalizationManager.TryUpdateValueInFile(LanguageID.cs_CZ, LocalizationLibraryName.WarehouseResourceMode.ToString(), warehouseResourceMode.ToString(), czechTranslation, allowCreateNew);
            LocalizationManager.TryUpdateValueInFile(LanguageID.de_DE, LocalizationLibraryName.WarehouseResourceMode.ToString(), warehouseResourceMode.ToString(), germanTranslation, allowCreateNew);
            LocalizationManager.TryUpdateValueInFile(LanguageID.fr_FR, LocalizationLibraryName.WarehouseResourceMode.ToString(), warehouseResourceMode.ToString(), frenchTranslation, allowCreateNew);
            LocalizationManager.TryUpdateValueInFile(LanguageID.ru_RU, LocalizationLibraryName.WarehouseResourceMode.ToString(), warehouseResourceMode.ToString(), russianTranslation, allowCreateNew);
            LocalizationManager.TryUpdateValueInFile(LanguageID.zh_CN, LocalizationLibraryName.WarehouseResourceMode.ToString(), warehouseResourceMode.ToString(), chineseTranslation, allowCreateNew);
        }
        else if (labelMode == UILabelMode.FinancesTabName)
        {
            // Stores under financesTabName's member name in the FinancesTabName library.
            LocalizationManager.TryUpdateValueInFile(LanguageID.en_US, LocalizationLibraryName.FinancesTabName.ToString(), financesTabName.ToString(), englishTranslation, allowCreateNew);
            LocalizationManager.TryUpdateValueInFile(LanguageID.cs_CZ, LocalizationLibraryName.FinancesTabName.ToString(), financesTabName.ToString(), czechTranslation, allowCreateNew);
            LocalizationManager.TryUpdateValueInFile(LanguageID.de_DE, LocalizationLibraryName.FinancesTabName.ToString(), financesTabName.ToString(), germanTranslation, allowCreateNew);
            LocalizationManager.TryUpdateValueInFile(LanguageID.fr_FR, LocalizationLibraryName.FinancesTabName.ToString(), financesTabName.ToString(), frenchTranslation, allowCreateNew);
            LocalizationManager.TryUpdateValueInFile(LanguageID.ru_RU, LocalizationLibraryName.FinancesTabName.ToString(), financesTabName.ToString(), russianTranslation, allowCreateNew);
            LocalizationManager.TryUpdateValueInFile(LanguageID.zh_CN, LocalizationLibraryName.FinancesTabName.ToString(), financesTabName.ToString(), chineseTranslation, allowCreateNew);
        }
        else if (labelMode == UILabelMode.AccountingTabHelp)
        {
            // Help text is stored under accountingTabName's member name, the same key
            // LoadTextFromFile reads from the AccountingReportTabHelp library.
            LocalizationManager.TryUpdateValueInFile(LanguageID.en_US, LocalizationLibraryName.AccountingReportTabHelp.ToString(), accountingTabName.ToString(), englishTranslation, allowCreateNew);
            LocalizationManager.TryUpdateValueInFile(LanguageID.cs_CZ, LocalizationLibraryName.AccountingReportTabHelp.ToString(), accountingTabName.ToString(), czechTranslation, allowCreateNew);
            LocalizationManager.TryUpdateValueInFile(LanguageID.de_DE, LocalizationLibraryName.AccountingReportTabHelp.ToString(), accountingTabName.ToString(), germanTranslation, allowCreateNew);
            LocalizationManager.TryUpdateValueInFile(LanguageID.fr_FR, LocalizationLibraryName.AccountingReportTabHelp.ToString(), accountingTabName.ToString(), frenchTranslation, allowCreateNew);
            LocalizationManager.TryUpdateValueInFile(LanguageID.ru_RU, LocalizationLibraryName.AccountingReportTabHelp.ToString(), accountingTabName.ToString(), russianTranslation, allowCreateNew);
            LocalizationManager.TryUpdateValueInFile(LanguageID.zh_CN, LocalizationLibraryName.AccountingReportTabHelp.ToString(), accountingTabName.ToString(), chineseTranslation, allowCreateNew);
        }
    }



}
