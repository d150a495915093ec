/*
 * Runs the dialogue in which the player proposes a marriage between a chosen member of the ruling
 * family and a target NPC. Init fills a dropdown with eligible ruler-group members, selects the
 * first one and wires the buttons. OnProposeOffer asks the target's world organization for a
 * response and shows either the accept/reject choice, possibly with an extra couple from the
 * counter offer, or a rejection reason. While the dialogue is open, NPCManager events about the
 * target dying, leaving or getting engaged, or its family leaving, call LockScreen.
 * UnhookListeners removes those subscriptions on every conclusion and in Close.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;

public class UIMarriageProposal : MonoBehaviour, IUIDialogue
{
	public UIDeskScreen UIDeskScreenScript;

	[Header("Propsoe Section")]
	public TMP_Dropdown proposalDropdown;
	public GameObject proposeButtonsParent;
	public UnityEngine.UI.Button proposeOfferButton;
	public UnityEngine.UI.Button cancelofferButton;
	public UIPartnerPreview partnerA;
	public UIPartnerPreview partnerB;
	public GameObject noViableCandidates;

	[Header("Coutner Proposal")]
	public TMPro.TMP_Text proposalAcceptedLabel;
	public GameObject additionalPartners;
	public UIPartnerPreview partner2A;
	public UIPartnerPreview partner2B;

	public GameObject generousDonationLabel;
	public GameObject generousDonationScrollview;
	public Transform generousDonationContent;
	public UIIconWithLabelItem resourceItemPrefab;

	[Header("Counter Proposal Querry")]
	public GameObject acceptOfferParent;
	public UnityEngine.UI.Button acceptButton;
	public UnityEngine.UI.Button rejectButton;

	[Header("Conclusions")]
	public TMP_Text reasonOfRejection;
	public TMP_Text confirmMessageText;
	public GameObject confirmSection;
	public UnityEngine.UI.Button confirmButton;

	private WorldNPC proposeToNPC;	
	private WorldNPC proposedWithNPC;
	/// <summary>
	/// Index of the selected dropdown option; proposalOptions and the dropdown options share
	/// indices.
	/// </summary>
	private int prposedWithNPCOptionID;

	/// <summary>
	/// Candidates, in the same order as the dropdown options.
	/// </summary>
	private List<WorldNPC> proposalOptions;

	private List<UIIconWithLabelItem> resourceItems;
	/// <summary>
	/// Filled by OnProposeOffer through an out parameter and read only when the response is Accept.
	/// </summary>
	private MarriageCounterOffer counterOffer;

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

	public void Init(WorldNPC proposedPartner)
	{
		proposeToNPC = proposedPartner;

		partnerA.SetPartner(proposedPartner.baseNPC);

		List<TMP_Dropdown.OptionData> optionData = new List<TMP_Dropdown.OptionData>();

		proposalOptions = new List<WorldNPC>();

		// Candidates come from the first group under the Ruler work group of the ruling
		// organization, so that group must exist.
		foreach (WorldNPC worldNPC in PlayerManager.instance.GetWorldRulingOrganization().GetWorkGroups()[WorkGroupName.Ruler][0].GetMembers())
		{
			// A candidate must have no partner, must not be Young, must share no ancestry with the
			// target, and must like the target's gender.
			if (worldNPC.GetPartner() == null &&
				worldNPC.ageGroup != NPCAgeGroup.Young &&
				!worldNPC.baseNPC.ancestry.HasCommonAncestry(proposeToNPC.baseNPC))
			{
				if ((proposeToNPC.baseNPC.gender == Gender.Male && worldNPC.baseNPC.likeMale) ||
					(proposeToNPC.baseNPC.gender == Gender.Female && worldNPC.baseNPC.likeFemale))
				{
					optionData.Add(new TMP_Dropdown.OptionData(worldNPC.baseNPC.firstName, worldNPC.GetPreviewSprite()));
					proposalOptions.Add(worldNPC);
				}
			}
		}

		// With no candidates, only the no-candidates notice and the confirm section remain, and
		// the NPCManager events are not subscribed.
		if (optionData.Count == 0)
		{
			partnerB.gameObject.SetActive(false);
			proposalDropdown.gameObject.SetActive(false);
			noViableCandidates.gameObject.SetActive(true);
			proposeButtonsParent.SetActive(false);
			confirmSection.SetActive(true);
		}
		else
		{
			proposalDropdown.options = optionData;

			// SetValueWithoutNotify does not fire OnProposalSelected, so the first candidate is
			// applied to partnerB directly.
			prposedWithNPCOptionID = 0;
			proposedWithNPC = proposalOptions[0];
			proposalDropdown.SetValueWithoutNotify(0);
			partnerB.SetPartner(proposedWithNPC.baseNPC);

			NPCManager.instance.OnActiveNPCDeathWithFamily.AddListener(OnNPCDeathAction);
			NPCManager.instance.OnActiveNPCLeftMap.AddListener(OnNPCLeftMapAction);
			NPCManager.instance.OnFamilyDecidedToLeave.AddListener(OnFamilyDecidedToLeave);
			NPCManager.instance.OnWorldNPCEngaged.AddListener(OnNPCEngagedAction);
		}

		// The buttons are wired in both branches. Confirm and cancel share one handler that closes
		// the dialogue.
		proposalDropdown.onValueChanged.AddListener(OnProposalSelected);
		proposeOfferButton.onClick.AddListener(OnProposeOffer);
		confirmButton.onClick.AddListener(OnConfirmOrCancelOffer);
		cancelofferButton.onClick.AddListener(OnConfirmOrCancelOffer);

		acceptButton.onClick.AddListener(OnAcceptOffer);
		rejectButton.onClick.AddListener(OnRejectOffer);
	}

	public void OnProposalSelected(int val)
	{
		prposedWithNPCOptionID = val;
		// val indexes the parallel proposalOptions list.
		proposedWithNPC = proposalOptions[val];
		partnerB.SetPartner(proposedWithNPC.baseNPC);

		
	}

	void InstantiatCounterOfferResource(ResourceName res, int amount)
	{
		UIIconWithLabelItem resItem = Instantiate(resourceItemPrefab.gameObject, generousDonationContent).GetComponent<UIIconWithLabelItem>();
		resItem.Setup(res, amount);
		resourceItems.Add(resItem);
	}

	public void OnProposeOffer()
	{
		// The selection is frozen before asking, so the answer matches the pair on screen.
		proposalDropdown.interactable = false;
		proposeButtonsParent.gameObject.SetActive(false);

		MarriageRequestResponse response = proposeToNPC.GetWorldOrganization().OnRulingFamilyRequestedMarriage(proposedWithNPC, proposeToNPC, out counterOffer);

		if (response == MarriageRequestResponse.Accept)
		{
			acceptOfferParent.SetActive(true);
			proposalAcceptedLabel.gameObject.SetActive(true);
	

			// The extra couple is shown only when the counter offer names both extra NPCs;
			// otherwise the plain acceptance text appears.
			if (counterOffer.extraOurFamilyNPC != null && counterOffer.extraRulingFamilyNPC != null)
			{
				proposalAcceptedLabel.text = LocalizationManager.GetUIText("ProposalWouldBeAcceptedWithExtraMarriage");

				additionalPartners.SetActive(true);
				partner2A.SetPartner(counterOffer.extraOurFamilyNPC.baseNPC);
				partner2B.SetPartner(counterOffer.extraRulingFamilyNPC.baseNPC);
			}
			else
			{
				proposalAcceptedLabel.text = LocalizationManager.GetUIText("ProposalWouldBeAccepted");
			}
		}
		else
		{
			//REJECTED
			UnhookListeners();

			// A rejection ends the negotiation, so the events were just unhooked. A response with
			// no matching branch below leaves the reason text as it was.
			reasonOfRejection.gameObject.SetActive(true);

			if (response == MarriageRequestResponse.BadFamilyRelationship)
			{
				reasonOfRejection.text = "\"" + LocalizationManager.GetUIText("RejectionReason_BadFamilyRelationship") + "\"";
			}
			else if (response == MarriageRequestResponse.BadPersonalRelationship)
			{
				reasonOfRejection.text = "\"" + LocalizationManager.GetUIText("RejectionReason_BadPersonalRelationship") + "\"";
			}
			else if (response == MarriageRequestResponse.OfferRejected)
			{
				reasonOfRejection.text = "\"" + LocalizationManager.GetUIText("RejectionReason_OfferRejected") + "\"";
			}
			else if (response == MarriageRequestResponse.PoorFamily)
			{
				reasonOfRejection.text = "\"" + LocalizationManager.GetUIText("RejectionReason_PoorFamily") + "\"";
			}
			else if (response == MarriageRequestResponse.Unattractive)
			{
				reasonOfRejection.text = "\"" + LocalizationManager.GetUIText("RejectionReason_Unattractive") + "\"";
			}
			else if (response == MarriageRequestResponse.NothingToOffer)
			{
				reasonOfRejection.text = "\"" + LocalizationManager.GetUIText("RejectionReason_NothingToOffer") + "\"";
			}

			confirmMessageText.text = LocalizationManager.GetUIText("MarriageRejectedTooltip");
			confirmMessageText.gameObject.SetActive(true);
			confirmSection.SetActive(true);
			
		}
	}

	public void OnConfirmOrCancelOffer()
	{
		UIManager.instance.CloseUIDialogue(this);
	}

	public void OnAcceptOffer()
	{
		// Accepting and declining both go through the target's world organization. In each case
		// the confirm section replaces the choice and the events are unhooked.
		proposeToNPC.GetWorldOrganization().AcceptMarriageOffer();

		confirmMessageText.text = LocalizationManager.GetUIText("MarriageAcceptedTooltip");
		confirmMessageText.gameObject.SetActive(true);
		confirmSection.SetActive(true);

		UnhookListeners();
	}

	public void OnRejectOffer()
	{
		proposeToNPC.GetWorldOrganization().DeclineMarriageOffer();

		confirmMessageText.text = LocalizationManager.GetUIText("MarriageRejectedTooltip");
		confirmMessageText.gameObject.SetActive(true);
		confirmSection.SetActive(true);

		UnhookListeners();
	}

	/// <summary>
	/// Shared end state for the event handlers. It hides every proposal, counter-offer and
	/// rejection element, shows the localized message for the given key, and unhooks the events so
	/// later events cannot lock the screen again.
	/// </summary>
	private void LockScreen(string confirmMessageKey)
	{
		proposalDropdown.interactable = false;
		proposeButtonsParent.SetActive(false);

		proposalAcceptedLabel.gameObject.SetActive(false);
		additionalPartners.SetActive(false);

		generousDonationLabel.SetActive(false);
		generousDonationScrollview.SetActive(false);

		acceptOfferParent.SetActive(false);
		reasonOfRejection.gameObject.SetActive(false);

		confirmMessageText.text = LocalizationManager.GetUIText(confirmMessageKey);
		confirmMessageText.gameObject.SetActive(true);
		confirmSection.SetActive(true);

		UnhookListeners();
	}

	//LISTENERS

	public void OnNPCDeathAction(ActiveNPC npc, AIAgentDamageType agentDamageType)
	{
		// Compares the target with the dying NPC's world counterpart; events about anyone else are
		// ignored.
		if (proposeToNPC == npc.worldNPC)
		{
			LockScreen("CantProposePersonDied");
		}
	}

	public void OnNPCLeftMapAction(ActiveNPC npc)
	{
		if (proposeToNPC == npc.worldNPC)
		{
			LockScreen("CantProposePersonLeft");
		}
	}

	public void OnFamilyDecidedToLeave(ActiveOrganization activeOrganization)
	{
		// Locks only when the departing organization is the target's active organization.
		if (proposeToNPC.GetActiveOrganization() == activeOrganization)
		{
			LockScreen("CantProposeFamilyLeft");
		}
	}

	public void OnNPCEngagedAction(WorldNPC npc)
	{
		if (proposeToNPC == npc)
		{
			LockScreen("CantProposePersonEngaged");
		}
	}

	public void Open()
	{
		UIDeskScreenScript.Render();
	}

	public bool Close(bool forceClose)
	{
		// Always agrees to close. Unhooking here also covers a dialogue closed before any
		// conclusion was reached.
		UIDeskScreenScript.SetAnimationState(UIDeskScreenAnimationState.Closed);
		UnhookListeners();
		return true;
	}

	public UIDialogueName GetName()
	{
		return UIDialogueName.MarriageProposal;
	}

	private void UnhookListeners()
	{
		NPCManager.instance.OnActiveNPCDeathWithFamily.RemoveListener(OnNPCDeathAction);
		NPCManager.instance.OnActiveNPCLeftMap.RemoveListener(OnNPCLeftMapAction);
		NPCManager.instance.OnFamilyDecidedToLeave.RemoveListener(OnFamilyDecidedToLeave);
		NPCManager.instance.OnWorldNPCEngaged.RemoveListener(OnNPCEngagedAction);
	}
}
