/*
 * Builds the credits dialogue from hard-coded lists and runs it as an IUIDialogue inside a
 * UIDeskScreen. Init clones one row template for each entry into one of six content areas,
 * choosing for each list whether the role is a localization key or literal text. It then wires the
 * close button. Open locks the main menu, subscribes the scroll reset and starts the open
 * animation; Close unlocks the menu and starts the closing animation. The scroll view returns to
 * the top each time the open animation completes.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UICreditsScreen : MonoBehaviour, IUIDialogue
{
    /// <summary>
    /// Desk screen providing the animation, the cached flag and the open event used below.
    /// </summary>
    public UIDeskScreen UIDeskScreenScript;

    /// <summary>
    /// Row template carrying a UICreditsItem; Init only clones it, so the Destroy calls made on the
    /// clones' role labels leave the template's own label intact.
    /// </summary>
    public GameObject creditsItem;
    /// <summary>
    /// Section parents; each list in Init fills exactly one of them, and the names do not always
    /// match: tortaVelCredits fill oneCEUContent and kickstarterSupporters fill extrasContent.
    /// </summary>
    public RectTransform ixviVioContent;
    public RectTransform tortaVelContent;
    public RectTransform oneCEUContent;
    public RectTransform TortaVelChampsContent;

    public RectTransform fontsContent;
    public RectTransform extrasContent;

    /// <summary>
    /// Scroll view reset to the top by OnDialogueOpen.
    /// </summary>
    public ScrollRect scrollRect;
    public Button closeButton;

    public GameObject GetParentGameObject()
    {
        return gameObject;
    }

    public bool IsCached()
    {
        return UIDeskScreenScript.isCached;
    }

    public void InitForCache()
    {
        return;
    }


    /// <summary>
    /// Must run before Open and is the only place rows are created, so each call adds a complete
    /// new set of rows after any existing ones.
    /// </summary>
    public void Init()
    {
        // Each dictionary maps a name to its role. Names are keys, so adding the same name twice
        // throws and stops Init before any row is created. Roles may repeat, as MarketingandPR
        // does.
        var studioCredits = new Dictionary<string, string>();
        studioCredits.Add("Studio Member 1", "Production");
        studioCredits.Add("Studio Member 2", "Programming");
        studioCredits.Add("Studio Member 3", "Art");
        studioCredits.Add("Studio Member 4", "Music");

        // Kept apart from the other publisher list because its role goes through InitWithValues
        // and is shown as the literal text CEO instead of a localized key.
        var tortaVelCeo = new Dictionary<string, string>();
        tortaVelCeo.Add("Publisher Member 1", "CEO");

        var tortaVelCredits = new Dictionary<string, string>();
        tortaVelCredits.Add("Publisher Member 2", "ManagingDirector");
        tortaVelCredits.Add("Publisher Member 3", "CommercialDirector");
        tortaVelCredits.Add("Publisher Member 4", "HeadOfProduction");
        tortaVelCredits.Add("Publisher Member 5", "AssociateProjectManager");
        tortaVelCredits.Add("Publisher Member 6", "SeniorPublishingManager");
        tortaVelCredits.Add("Publisher Member 7", "PublishingManager");
        tortaVelCredits.Add("Publisher Member 8", "QA");
        tortaVelCredits.Add("Publisher Member 9", "MarketingandPR");
        tortaVelCredits.Add("Publisher Member 10", "MarketingandPR");
        tortaVelCredits.Add("Publisher Member 11", "MarketingandPR");
        tortaVelCredits.Add("Publisher Member 12", "SeniorSalesManager");
        tortaVelCredits.Add("QLOC S.A.", "LocalizationBy");
        tortaVelCredits.Add("Publisher Member 13", "ProjectManager");

        // Name-only list: its entries get no role, so every row built from it loses its role
        // label.
        var tortaVelChamps = new List<string>();
        tortaVelChamps.Add("Champion 1");
        tortaVelChamps.Add("Champion 2");
        tortaVelChamps.Add("Champion 3");
        tortaVelChamps.Add("Champion 4");
        tortaVelChamps.Add("Champion 5");
        tortaVelChamps.Add("Champion 6");
        tortaVelChamps.Add("Champion 7");
        tortaVelChamps.Add("Champion 8");
        tortaVelChamps.Add("Champion 9");
        tortaVelChamps.Add("Champion 10");
        tortaVelChamps.Add("Champion 11");

        var kickstarterSupporters = new List<string>();
        kickstarterSupporters.Add("Supporter 1");
        kickstarterSupporters.Add("Supporter 2");
        kickstarterSupporters.Add("Supporter 3");
        kickstarterSupporters.Add("Supporter 4");
        kickstarterSupporters.Add("Supporter 5");
        kickstarterSupporters.Add("Supporter 6");
        kickstarterSupporters.Add("Supporter 7");
        kickstarterSupporters.Add("Supporter 8");
        kickstarterSupporters.Add("Supporter 9");
        kickstarterSupporters.Add("Supporter 10");
        kickstarterSupporters.Add("Supporter 11");
        kickstarterSupporters.Add("Supporter 12");
        kickstarterSupporters.Add("Supporter 13");
        kickstarterSupporters.Add("Supporter 14");
        kickstarterSupporters.Add("Supporter 15");
        kickstarterSupporters.Add("Supporter 16");
        kickstarterSupporters.Add("Supporter 17");
        kickstarterSupporters.Add("Supporter 18");
        kickstarterSupporters.Add("Supporter 19");
        kickstarterSupporters.Add("Supporter 20");
        kickstarterSupporters.Add("Supporter 21");
        kickstarterSupporters.Add("Supporter 22");
        kickstarterSupporters.Add("Supporter 23");
        kickstarterSupporters.Add("Supporter 24");
        kickstarterSupporters.Add("Supporter 25");
        kickstarterSupporters.Add("Supporter 26");
        kickstarterSupporters.Add("Supporter 27");
        kickstarterSupporters.Add("Supporter 28");
        kickstarterSupporters.Add("Supporter 29");
        kickstarterSupporters.Add("Supporter 30");
        kickstarterSupporters.Add("Supporter 31");
        kickstarterSupporters.Add("Supporter 32");
        kickstarterSupporters.Add("Supporter 33");
        kickstarterSupporters.Add("Supporter 34");
        kickstarterSupporters.Add("Supporter 35");
        kickstarterSupporters.Add("Supporter 36");
        kickstarterSupporters.Add("Supporter 37");
        kickstarterSupporters.Add("Supporter 38");
        kickstarterSupporters.Add("Supporter 39");
        kickstarterSupporters.Add("Supporter 40");
        kickstarterSupporters.Add("Supporter 41");
        kickstarterSupporters.Add("Supporter 42");
        kickstarterSupporters.Add("Supporter 43");
        kickstarterSupporters.Add("Supporter 44");
        kickstarterSupporters.Add("Supporter 45");
        kickstarterSupporters.Add("Supporter 46");
        kickstarterSupporters.Add("Supporter 47");
        kickstarterSupporters.Add("Supporter 48");
        kickstarterSupporters.Add("Supporter 49");
        kickstarterSupporters.Add("Supporter 50");
        kickstarterSupporters.Add("Supporter 51");
        kickstarterSupporters.Add("Supporter 52");
        kickstarterSupporters.Add("Supporter 53");
        kickstarterSupporters.Add("Supporter 54");
        kickstarterSupporters.Add("Supporter 55");
        kickstarterSupporters.Add("Supporter 56");
        kickstarterSupporters.Add("Supporter 57");
        kickstarterSupporters.Add("Supporter 58");
        kickstarterSupporters.Add("Supporter 59");
        kickstarterSupporters.Add("Supporter 60");
        kickstarterSupporters.Add("Supporter 61");
        kickstarterSupporters.Add("Supporter 62");
        kickstarterSupporters.Add("Supporter 63");
        kickstarterSupporters.Add("Supporter 64");


        // These strings are displayed exactly as written; Init passes each one as a name with no
        // role.
        var extraAssets = new List<string>();
        extraAssets.Add("Tiny Pixel by Font Author 1");
        extraAssets.Add("Pixeloid by Font Author 2");
        extraAssets.Add("LanaPixel by Font Author 3 (https://social.example/@fontauthor3)");
        extraAssets.Add("Digital Disco by pixelfonts.example");
        extraAssets.Add("Scriptorium by pixelfonts.example");
        extraAssets.Add("Alkhemikal by pixelfonts.example");

        // Roles here are keys, which UICreditsItem.Init turns into CreditsRole_Production and so
        // on.
        foreach(KeyValuePair<string, string> credit in studioCredits)
        {
            // GetComponent expects the template to carry a UICreditsItem. The clone is activated
            // after it is filled because it starts with the template's active state.
            var item = GameObject.Instantiate(creditsItem, ixviVioContent).GetComponent<UICreditsItem>();
            item.Init(credit.Key, credit.Value);
            item.gameObject.SetActive(true);
        }

        // The only loop that uses InitWithValues, so this role string is shown verbatim.
        foreach (KeyValuePair<string, string> credit in tortaVelCeo)
        {
            var item = GameObject.Instantiate(creditsItem, tortaVelContent).GetComponent<UICreditsItem>();
            item.InitWithValues(credit.Key, credit.Value);
            item.gameObject.SetActive(true);
        }

        foreach (KeyValuePair<string, string> credit in tortaVelCredits)
        {
            var item = GameObject.Instantiate(creditsItem, oneCEUContent).GetComponent<UICreditsItem>();
            item.Init(credit.Key, credit.Value);
            item.gameObject.SetActive(true);
        }

        // Init with one argument leaves role null, so the row's role label is destroyed.
        foreach (string credit in tortaVelChamps)
        {
            var item = GameObject.Instantiate(creditsItem, TortaVelChampsContent).GetComponent<UICreditsItem>();
            item.Init(credit);
            item.gameObject.SetActive(true);
        }

        foreach (string credit in kickstarterSupporters)
        {
            var item = GameObject.Instantiate(creditsItem, extrasContent).GetComponent<UICreditsItem>();
            item.Init(credit);
            item.gameObject.SetActive(true);
        }

        foreach (string credit in extraAssets)
        {
            var item = GameObject.Instantiate(creditsItem, fontsContent).GetComponent<UICreditsItem>();
            item.Init(credit);
            item.gameObject.SetActive(true);
        }

        // The close button goes through UIManager, as the other dialogues' buttons do.
        closeButton.onClick.AddListener(() =>
        {
            UIManager.instance.CloseUIDialogue(this);
        });
    }

    /// <summary>
    /// The listener is added before Render so that it is already in place when the finished scale
    /// animation raises the open event.
    /// </summary>
    public void Open()
    {
        UIManager.instance.ToggleMainMenuInteractivity(false);
        UIDeskScreenScript.onDialogueOpen.AddListener(OnDialogueOpen);
        UIDeskScreenScript.Render();
    }

    /// <summary>
    /// forceClose is ignored and true is returned. UIDeskScreen hides or destroys the object once
    /// the closing animation reaches zero scale.
    /// </summary>
    public bool Close(bool forceClose)
    {
        UIManager.instance.ToggleMainMenuInteractivity(true);
        UIDeskScreenScript.SetAnimationState(UIDeskScreenAnimationState.Closed);
        return true;
    }

    /// <summary>
    /// A verticalNormalizedPosition of 1 is the top of the scroll content.
    /// </summary>
    public void OnDialogueOpen()
    {
        scrollRect.verticalNormalizedPosition = 1f;
    }


    /// <summary>
    /// Fixed identifier for this dialogue type.
    /// </summary>
    public UIDialogueName GetName()
    {
        return UIDialogueName.CreditsDialogue;
    }
}
