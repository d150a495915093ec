/*
 * Builds a scrollable changelog dialogue from a hard-coded list of heading and body pairs and runs
 * it as an IUIDialogue inside a UIDeskScreen. Init clones one of two text templates for each entry
 * into the scroll content, sets its text, activates it and keeps the clone in items. Init then
 * sets the close button to ask UIManager to close this dialogue. Open disables main menu
 * interaction, subscribes OnDialogueOpen to the desk screen's open event and starts the open
 * animation, and when that animation finishes the scroll view jumps to the top. Close re-enables
 * the menu and starts the closing animation.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIChangelogScreen : MonoBehaviour, IUIDialogue
{
    /// <summary>
    /// Desk screen that owns the open and close scale animation; its isCached flag is what IsCached
    /// reports, and its onDialogueOpen event drives the scroll reset.
    /// </summary>
    public UIDeskScreen UIDeskScreenScript;
    /// <summary>
    /// Template for heading entries; Init only clones it and never edits or activates the template
    /// itself.
    /// </summary>
    public TMP_Text titleText;
    /// <summary>
    /// Template for body entries, cloned the same way as titleText.
    /// </summary>
    public TMP_Text changelogText;

    /// <summary>
    /// Parent of every cloned entry; clones become its children in the order Init creates them,
    /// which is the order of the Add calls.
    /// </summary>
    public RectTransform content;
    /// <summary>
    /// Scroll view whose vertical position OnDialogueOpen resets.
    /// </summary>
    public ScrollRect scrollRect;

    public Button closeButton;
    /// <summary>
    /// Every clone created by Init, in creation order; each Init call assigns a fresh list.
    /// </summary>
    private List<GameObject> items;

    public GameObject GetParentGameObject()
    {
        return gameObject;
    }

    /// <summary>
    /// When true, UIDeskScreen hides the object at the end of a close instead of destroying it, so
    /// the clones built by Init stay alive between openings.
    /// </summary>
    public bool IsCached()
    {
        return UIDeskScreenScript.isCached;
    }

    /// <summary>
    /// Nothing to prepare for caching; all content is built in Init.
    /// </summary>
    public void InitForCache()
    {
        return;
    }

    /// <summary>
    /// Builds every visible entry and the close listener; Open only animates, so without Init the
    /// dialogue opens with an empty list and a close button that does nothing.
    /// </summary>
    public void Init()
    {
        // Each pair is (heading flag, text): first = true picks the title template and false picks
        // the body template. Entries alternate heading then body, and each body string packs its
        // bullet lines with \n so one text component shows all of them.
        var changelogs = new List<Tuple<bool, string>>();
        changelogs.Add(new Tuple<bool, string>(true, "Performance Optimization"));
        changelogs.Add(new Tuple<bool, string>(false, "- Path computed in one direction is now used in reverse order for opposite direction.\n- Pathfinding is now distributed over multiple frames and threads using a BurstCompile job system.\n- All visitors now share a common pathfinding map instead of each family calculating their own.\n- Prioritization of path search for NPC over animals and further limiting animals use of pathfinding in a single frame.\n- New option in the settings to serialize pathfinding data. It will increase save and load time, but prevents spike on reload."));
        changelogs.Add(new Tuple<bool, string>(true, "Replaced Nobles with Artisans"));
        changelogs.Add(new Tuple<bool, string>(false, "- Chapel is no longer used by artisans. They share the church with everybody else.\n- The Tavern was removed. Artisans arrive through the inn.\n- Inn now also serves mead and wine.\n- Donations to clergy no longer reflect noble families. The clergy simply expects the player to donate a calculated amount of valuables over some time.\n- Theatre is now visited by everyone, including peasants."));
        changelogs.Add(new Tuple<bool, string>(true, "Added a new class of Noble Houses"));
        changelogs.Add(new Tuple<bool, string>(false, "- Nobles houses are generated automatically at the start of the game.\n- Their growth is stimulated automatically outside of the map.\n- Noble houses can be viewed in the population book in a new Nobles tab.\n- Noble houses now accept ruling family marriage proposals instead of the previous artisan families."));
        changelogs.Add(new Tuple<bool, string>(true, "New Quests and Deliveries"));
        changelogs.Add(new Tuple<bool, string>(false, "- Noble houses and royalty offers optional delivery quests for extra rewards.\n- New Loading Site structure added that is used by villagers to prepare deliveries.\n- Players can also grant resources to noble houses or a royal family which is sent away through the delivery system."));
        changelogs.Add(new Tuple<bool, string>(true, "Hosting at Vila"));
        changelogs.Add(new Tuple<bool, string>(false, "- Players can now invite a noble house to be hosted at their villa.\n- The noble house will spend a certain amount of days and consume the meals of the player.\n- After they leave, the relationship with the player will change based on how satisfied they are with the quality."));
        changelogs.Add(new Tuple<bool, string>(true, "Combat Power"));
        changelogs.Add(new Tuple<bool, string>(false, "- Villagers in the military regiments now display their combat power.\n- Combat power is a function of their equipment, age, health, training, skills, blessings, and other buffs and bonuses.\n- Total combat power of a regiment is used when delivering military as a royal tax.\n- Combat power is now displayed in the population book"));
        changelogs.Add(new Tuple<bool, string>(true, "Royal Taxes Updated"));
        changelogs.Add(new Tuple<bool, string>(false, "- Royalty now only expresses their demand in terms of the gold value of delivered resources and the total combat power of delivered soldiers.\n- Players can complete the taxes through deliveries or sending regiments to war at any time during the year.\n- The Tax Evasion mechanic was removed. Instead, having a Master of Coin appointed will boost the rewards and contributions made through deliveries.\n- Royalty also offers optional quests that provide extra money and favor points.\n- Royalty also offers a list of bonus equipment, which boosts the combat power a certain regiment contributes with."));
        changelogs.Add(new Tuple<bool, string>(true, "Changes to professions"));
        changelogs.Add(new Tuple<bool, string>(false, "- Ropemakers can now utilize Loom to create a new Carpet resource. This resource can be used to build new floor-type carpets. Five different carpet patterns are added.\n- Alchemists no longer make health, magic, or stamina potions. Instead, they make love potions that peasants consume to boost their pregnancy chance, exotic mixtures which can be used as a cooking ingredient, or transmuted gold, which can be minted into gold coins or granted to nobles as a valuable gift.\n- Glassmakers now also produce glass bottles, which are required to make potions."));
        changelogs.Add(new Tuple<bool, string>(true, "New options to manage priorities"));
        changelogs.Add(new Tuple<bool, string>(false, "- Priority screen is updated and shows more detailed information.\n- The player can update how much material a family is stocking for production.\n- Player can also limit production if a family has stock over a certain amount.\n- Player can also restrict tax-deductible options, to prevent villagers from consuming taxed resources to produce other taxed resources"));
        changelogs.Add(new Tuple<bool, string>(true, "New cooking management options"));
        changelogs.Add(new Tuple<bool, string>(false, "- The accounting management screen has a new cooking tab.\n- Players can set custom targets for cooking meals and toggle if families are allowed to supplement high-quality targets with a lower quality meals.\n- Logic for cooking was also updated so that families will continue cooking higher quality meals even if they have plenty of lower quality meals, to meet their targets.\n- It is possible that families go over their target if multiple people start cooking at the same time."));
        changelogs.Add(new Tuple<bool, string>(true, "Other changes"));
        changelogs.Add(new Tuple<bool, string>(false, "- Rework the internal system for generating new families.\n- The notification system was reworked to allow more flexible data transition. As a result, several notifications were updated to provide more information about their context.\n- Storage management screen now has copy/paste option.\n- CTRL+Select when clicking on a buildable object will now select that object from the build menu.\n- A number of UI screens was improved for performance.\n- Multiple churches are now possible. Secondary churches hold sunday mass by villagers assigned to the monk order.\n- Inns can now be toggled in the context menu to prevent selling beds and meals to locals"));
        changelogs.Add(new Tuple<bool, string>(true, "Small UI changes"));
        changelogs.Add(new Tuple<bool, string>(false, "- Notifications now distinguish between source and target. Players can click separate buttons to move the camera to them.\n- Zone context menu was reworked to separate the quick-build menu into structures, furniture, and storage. Buttons to switch between tiered collections were added to quickly access different quality furniture and storage.\n- New option in the settings to display a contrasted version of the HUD"));

        items = new List<GameObject>();
        foreach(var changelog in changelogs)
        {
            GameObject item = null;
            // Worked example: the first pair has first = true and becomes a titleText clone; the
            // second has first = false and becomes a changelogText clone.
            if (changelog.first)
            {
                // Instantiate with a parent places the clone under content and copies the
                // template's components, so the TMP_Text lookup below finds the clone's own text
                // component.
                item = GameObject.Instantiate(titleText.gameObject, content);
            }
            else
            {
                item = GameObject.Instantiate(changelogText.gameObject, content);
            }
            // Text is set on the clone, not the template, so both templates stay reusable for the
            // next entry.
            item.GetComponent<TMP_Text>().text = changelog.second;
            // Activated explicitly because a clone starts with the template's active state.
            item.gameObject.SetActive(true);
            items.Add(item);
        }

        // The button asks UIManager to close this dialogue rather than calling Close itself.
        closeButton.onClick.AddListener(() =>
        {
            UIManager.instance.CloseUIDialogue(this);
        });
    }

    /// <summary>
    /// Order matters: the scroll reset is subscribed before Render starts the scale-up, since
    /// onDialogueOpen is raised when that animation finishes.
    /// </summary>
    public void Open()
    {
        UIManager.instance.ToggleMainMenuInteractivity(false);
        UIDeskScreenScript.onDialogueOpen.AddListener(OnDialogueOpen);
        UIDeskScreenScript.Render();
    }

    /// <summary>
    /// forceClose is ignored and the result is always true, so this dialogue never refuses a close.
    /// Hiding or destroying the object happens later in UIDeskScreen, once its scale reaches zero.
    /// </summary>
    public bool Close(bool forceClose)
    {
        UIManager.instance.ToggleMainMenuInteractivity(true);
        UIDeskScreenScript.SetAnimationState(UIDeskScreenAnimationState.Closed);
        return true;
    }

    /// <summary>
    /// Invoked by the desk screen when the opening animation reaches its target scale; 1 is the top
    /// of the content, so each opening starts at the first entry.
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
        return UIDialogueName.ChangelogDialogue;
    }

}
