/*
 * Asks the player to approve or refuse a marriage between two active NPCs, showing each one's
 * name, preview, family profession, family size and number of owned zones. OK marries them through
 * ActiveOrganization.GetMarried and triggers a notification. Cancel reports the refusal between
 * different families and may end the romance. Close refuses unless a button was pressed or the
 * close is forced, and on closing clears partnerA's marriage-request flag.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections.Generic;
using Object = UnityEngine.Object;

public class UIMarriageRequest : MonoBehaviour, IUIDialogue
{
	public UIDeskScreen UIDeskScreenScript;

	public Button okButton;
	public Button cancelButton;
	public Button openFamilyBookButton;

	public TMP_Text partnerAName;
	public TMP_Text partnerBName;
    
	public NPCUIPreview partnerAPreview;
	public NPCUIPreview partnerBPreview;

	public Image partnerAProfessionIcon;
	public Image partnerBProfessionIcon;
	public TMP_Text partnerAProfessionName;
	public TMP_Text partnerBProfessionName;
	public TMP_Text partnerAFamilySize;
	public TMP_Text partnerBFamilySize;
	public TMP_Text partnerAFamilyOwnedZones;
	public TMP_Text partnerBFamilyOwnedZones;

	/// <summary>
	/// Lets Close accept a close only after one of the dialogue's own buttons was used, unless the
	/// close is forced.
	/// </summary>
	private bool buttonWasClicked = false;

	private ActiveNPC partnerA;
	private ActiveNPC partnerB;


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
	}

	public void Init(ActiveNPC partnerA, ActiveNPC partnerB)
	{
		this.partnerA = partnerA;
		this.partnerB = partnerB;

		partnerAPreview.SetNPC(partnerA.baseNPC);
		partnerBPreview.SetNPC(partnerB.baseNPC);

		partnerAName.text = partnerA.GetAgentName();
		partnerBName.text = partnerB.GetAgentName();
		
		NPCProfessionName profAName = partnerA.GetActiveOrganization().GetFamilyProfession();
		NPCProfessionName profBName = partnerB.GetActiveOrganization().GetFamilyProfession();

		partnerAProfessionIcon.sprite = NPCManager.instance.GetProfessionIcon(profAName);
		partnerBProfessionIcon.sprite = NPCManager.instance.GetProfessionIcon(profBName);

		partnerAProfessionName.text = LocalizationManager.GetDisplayName(profAName);
		partnerBProfessionName.text = LocalizationManager.GetDisplayName(profBName);

		partnerAFamilySize.text = partnerA.GetWorldOrganization().GetMembers().Count.ToString();
		partnerBFamilySize.text = partnerB.GetWorldOrganization().GetMembers().Count.ToString();
		partnerAFamilyOwnedZones.text = partnerA.GetActiveOrganization().GetOwnedZones().Count.ToString();
		partnerBFamilyOwnedZones.text = partnerB.GetActiveOrganization().GetOwnedZones().Count.ToString();

		okButton.onClick.AddListener(OnOKClick);
		cancelButton.onClick.AddListener(OnCancelClick);
		openFamilyBookButton.onClick.AddListener(OpenFamilyBookAction);
	}

	public void OpenFamilyBookAction()
	{
		UIPopulationBook uiPopulationBook = UIManager.instance.InstantiateUIDialogue(UIDialogueName.FamilyDetail, false) as UIPopulationBook;
		// Opens the family detail dialogue with no filters and the Personality subtype.
		uiPopulationBook.Init(null, null, AgentFilterType.Undefined, UIPopulationBookSubTypeType.Personality, null);
		uiPopulationBook.Open();
	}

	public void Open()
	{
		UIDeskScreenScript.Render();
	}

	public bool Close(bool forceClose)
	{
		if (buttonWasClicked || forceClose)
		{
			UIDeskScreenScript.SetAnimationState(UIDeskScreenAnimationState.Closed);
			partnerA.marrigeRequestActive = false;
			return true;
		}

		return false;
	}

	public void OnOKClick()
	{
		ActiveOrganization partnerAFamily = partnerA.GetActiveOrganization();
		ActiveOrganization partnerBFamily = partnerB.GetActiveOrganization();

		ActiveOrganization.GetMarried(partnerA, partnerB, partnerAFamily, partnerBFamily, true);
		NotificationManager.instance.TriggerNotification(NotificationName.VillagersMarried, NotificationContextTypeName.Default, null, new List<INotificationTarget>(){ partnerA, partnerB });

        // Set before CloseUIDialogue so that the Close call it triggers returns true.
        buttonWasClicked = true;

		UIManager.instance.CloseUIDialogue(this);
	}

	public void OnCancelClick()
	{
		WorldOrganization partnerAWorldFamily = partnerA.GetWorldOrganization();
		WorldOrganization partnerBWorldFamily = partnerB.GetWorldOrganization();

		// A refusal between two members of the same family reports nothing to the organization.
		if (partnerAWorldFamily != partnerBWorldFamily)
		{
			partnerAWorldFamily.OnMarriageRequestDeclined(partnerBWorldFamily);
		}

		// Random.Range with int bounds excludes the upper bound, so rand is 0 or 1 and the romance
		// ends on half of refusals. This expects partnerA to hold a relationship entry for
		// partnerB.
		int rand = UnityEngine.Random.Range(0, 2);
		if (rand == 0)
		{
			// do break up
			partnerA.PersonalRelationships.GetDictionary()[partnerB.baseNPC].BreakUpRomance();
		}

		buttonWasClicked = true;

		UIManager.instance.CloseUIDialogue(this);
	}

	public UIDialogueName GetName()
	{
		return UIDialogueName.MarriageRequest;
	}
}
