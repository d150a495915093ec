/*
 * Shows one entry in a collapsible notification list, holding either a tutorial tip or a game
 * notification. One of the two Init overloads fills the title, body text, icon and buttons. It
 * also subscribes to UIManager events, so the entry greys out and stops taking input while a UI
 * dialogue is open. Flipping the toggle runs a coroutine that grows or shrinks the animated
 * transform's height toward the content height, and a new toggle stops the running one. Close
 * marks the item as destroying and collapses it. NotificationManager removal then happens at once
 * or when the closing animation ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Must be set up through exactly one Init overload before use, because every click handler reads
/// state that Init assigns.
/// </summary>
public class UINotificationScrollItem : MonoBehaviour {
	/// <summary>
	/// Chosen by the Init overload that was called. Close reads it to decide whether to mark a
	/// tutorial tip as completed.
	/// </summary>
	public enum UINotificationScrollType { TutorialTip, Notification }


    #region

    /// <summary>
    /// Its isOn state drives expanding and collapsing through OnValueChanged. Close forces it off
    /// and disables it.
    /// </summary>
    public Toggle openItemToggle;
    #endregion

    [SerializeField]
    private Image icon;
    [SerializeField]
    private TMP_Text labelField;
    [SerializeField]
    private RectTransform animatedTransform;
    [SerializeField]
    private RectTransform contextTransform;
    [SerializeField]
    private TMP_Text contentTextField;
    [SerializeField]
    private Button showMoreButton;
    [SerializeField]
    private Button confirmButton;
    [SerializeField]
    private Button showTargetButton;
    [SerializeField]
    private Button showSourceButton;
    [SerializeField]
    private RightClickUI rightClickUI;
    /// <summary>
    /// Seconds for a full open or close. Speed is maxSize / animTime per second, so partial travel
    /// is shorter. With maxSize 200 and animTime 0.5 the speed is 400 per second, and closing from
    /// a height of 100 takes 0.25 s.
    /// </summary>
    [SerializeField]
    private float animTime;
	[SerializeField]
	private float notifyAnimSpeed = 0.75f;
	[SerializeField]
	private float scaleIncrease = 0.1f;

	[SerializeField]
	private Image bgTop;
	[SerializeField]
	private Image bgBody;

	[SerializeField]
	private RectTransform parentTransform;

	/// <summary>
	/// The enabled sprites are shown while the item accepts input. The disabled ones are swapped in
	/// by ToggleInteractivity(false).
	/// </summary>
	[SerializeField]
	private Sprite enabledTopSprite;
	[SerializeField]
	private Sprite disabledTopSprite;
	[SerializeField]
	private Sprite enabledBottomSprite;
	[SerializeField]
	private Sprite disabledBottomSprite;

	/// <summary>
	///  stores the size of the ui item so it can be animated
	/// </summary>
	private Coroutine routine;
	/// <summary>
	/// Current animated height, kept between 0 and maxSize. It persists between toggles, so
	/// reversing mid-animation continues from the height reached so far.
	/// </summary>
	private float currSize;
	/// <summary>
	/// Refreshed from contextTransform at the start of every open or close.
	/// </summary>
	private float maxSize;
	public UINotificationScrollType uiType { get; private set; }
	public Notification linkedNotification { get; private set; }
	/// <summary>
	/// Only assigned by the tutorial-tip Init, and only read on the tutorial-tip paths.
	/// </summary>
	private TutorialTipTrigger tutorialTip;
	/// <summary>
	/// Once Close sets this, OnValueChanged ignores further toggle changes and AnimateClose removes
	/// the item when it finishes.
	/// </summary>
	private bool destroying;
	/// <summary>
	/// True while AnimateOpen or AnimateClose is stepping. Close checks it to choose between
	/// removing now or leaving removal to AnimateClose.
	/// </summary>
	private bool runningRoutine;
	/// <summary>
	/// Index into targetLocations for the next detail click, so repeated clicks cycle through the
	/// targets.
	/// </summary>
	private int panToTargetCounter;
	/// <summary>
	/// Runs from 0 to 1 over one pulse and is left at 1 afterwards.
	/// </summary>
	private float notifyAnimProgress;

	/// <summary>
	/// Tutorial-tip setup. Fills the title and description from the trigger, wires the toggle,
	/// buttons and right click, and hides the target button.
	/// </summary>
	public void Init(TutorialTipTrigger tutorialTipTrigger) {

		uiType = UINotificationScrollType.TutorialTip;
		bgTop.sprite = enabledTopSprite;
		bgBody.sprite = enabledBottomSprite;

		openItemToggle.onValueChanged.AddListener(OnValueChanged);
		showMoreButton.onClick.AddListener(OnShowMoreClick);
		confirmButton.onClick.AddListener(OnConfirmClick);
		rightClickUI.onClick.AddListener(Close);
		showTargetButton.gameObject.SetActive(false);

		tutorialTip = tutorialTipTrigger;
		labelField.text = LocalizationManager.GetTutorialTipTitle(tutorialTipTrigger);
		contentTextField.text = LocalizationManager.GetTutorialTipDescription(tutorialTipTrigger);

		// The show-more button stays visible only when NotificationManager reports extra content
		// for this trigger.
		if (!NotificationManager.instance.TriggerHasMoreInfo(tutorialTip)) {
			showMoreButton.gameObject.SetActive(false);
		}

		// onFirstUIOpened may already have fired before this item existed, so the current dialogue
		// state is applied directly.
		if (UIManager.instance.HasUIDialogueQueuedOrOpened()) {
			ToggleInteractivity(false);
		}

		// These listeners are removed in OnDestroy.
		UIManager.instance.onFirstUIOpened.AddListener(OnFirstUIOpened);
		UIManager.instance.onLastUIClosed.AddListener(OnLastUIClosed);
	}

	/// <summary>
	/// Notification setup. Picks the icon, builds the title and a context-specific description,
	/// then applies the serious styling, the optional pulse and the interactivity state.
	/// </summary>
	public void Init(Notification notification) {

		uiType = UINotificationScrollType.Notification;

		linkedNotification = notification;

		bgTop.sprite = enabledTopSprite;
		bgBody.sprite = enabledBottomSprite;

		openItemToggle.onValueChanged.AddListener(OnValueChanged);
		showMoreButton.gameObject.SetActive(false);
		showSourceButton.gameObject.SetActive(linkedNotification.notificationDefinition.canShowSource);
		// The target button needs a non-null targetLocations list, plus either at least one
		// location or the definition's showMoreSpecialFunction flag.
		showTargetButton.gameObject.SetActive(notification.targetLocations != null && (notification.targetLocations.Count > 0 || notification.notificationDefinition.showMoreSpecialFunction));
		showTargetButton.onClick.AddListener(OnDetailClick);
		showSourceButton.onClick.AddListener(OnShowSourceClick);
		confirmButton.onClick.AddListener(OnConfirmClick);
		rightClickUI.onClick.AddListener(Close);

		Sprite iconSprite = null;
		// The icon is chosen in order: resource category icon, resource icon, multipleIcon when
		// there is more than one target, then the default icon. For example, three targets with a
		// non-null multipleIcon and no resource context give multipleIcon.
		if (notification.contextTypeName == NotificationContextTypeName.ResourceCategory) {
			ResourceCollectionNotificationContextData asdc = notification.contextData as ResourceCollectionNotificationContextData;
			iconSprite = EconomyManager.instance.GetResourceTypeIcon(asdc.resourceType);
		} else if (notification.contextTypeName == NotificationContextTypeName.Resource) {
			ResourceNotificationContextData asdc = notification.contextData as ResourceNotificationContextData;
			iconSprite = EconomyManager.instance.GetResourceIcon(asdc.resource);
		} else if (notification.targets != null && notification.targets.Count > 1  && notification.notificationDefinition.multipleIcon != null) {
			iconSprite = notification.notificationDefinition.multipleIcon;
		} else {
			iconSprite = notification.notificationDefinition.defaultIcon;
		}
		icon.sprite = iconSprite;

		//Title
		string notificationTitle = "";
		// Stays 0 unless the context is DeathType. The value is passed to the title lookup so the
		// title can vary by damage type.
		int deathType = 0;
		if (notification.contextTypeName == NotificationContextTypeName.DeathType) {
			deathType = (int)(notification.contextData as DeathNotificationContextData).lastDamageType;
		}
		notificationTitle += LocalizationManager.GetNotificationTitle(linkedNotification.notificationDefinition.notificationName, deathType);
		// Appends the target count only for more than one target. Three targets give "Title: 3",
		// and one target adds nothing.
		if (notification.targets != null) {
			notificationTitle += notification.targets.Count > 1 ? (": " + notification.targets.Count.ToString()) : "";
		}

		//Description
		string notificationDescription = "";

		// Most context types start with the localized description and then add labelled context
		// lines. Resource puts the affected resource first. A context type not matched here leaves
		// the description empty.
		if (notification.contextTypeName == NotificationContextTypeName.Default) {
			notificationDescription += LocalizationManager.GetNotificationDescription(linkedNotification.notificationDefinition.notificationName);
		} else if (notification.contextTypeName == NotificationContextTypeName.DeathType) {
			DeathNotificationContextData asd = notification.contextData as DeathNotificationContextData;
			notificationDescription += LocalizationManager.GetNotificationDescription(linkedNotification.notificationDefinition.notificationName, (int)asd.lastDamageType);
		} else if (notification.contextTypeName == NotificationContextTypeName.ActiveOrganization) {
			ActiveOrganizationNotificationContextData asd = notification.contextData as ActiveOrganizationNotificationContextData;
			notificationDescription += LocalizationManager.GetNotificationDescription(linkedNotification.notificationDefinition.notificationName);
			notificationDescription += "\n\n" + LocalizationManager.GetUIText("AffectedFamily") + ":\r\n" + asd.organizationName;
		} else if (notification.contextTypeName == NotificationContextTypeName.WorldOrganization) {
			WorldOrganizationNotificationContextData asd = notification.contextData as WorldOrganizationNotificationContextData;
			notificationDescription += LocalizationManager.GetNotificationDescription(linkedNotification.notificationDefinition.notificationName);
			notificationDescription += "\n\n" + LocalizationManager.GetUIText("AffectedFamily") + ":\r\n" + asd.organizationName;

		} else if (notification.contextTypeName == NotificationContextTypeName.ActiveNPC) {
			ActiveNPCNotificationContextData asd = notification.contextData as ActiveNPCNotificationContextData;
			notificationDescription += LocalizationManager.GetNotificationDescription(linkedNotification.notificationDefinition.notificationName);
			notificationDescription += "\n\n" + LocalizationManager.GetUIText("AffectedPerson") + ":\r\n" + asd.npcFullName;
		} else if (notification.contextTypeName == NotificationContextTypeName.Targetable) {
			TargetNotificationContextData asd = notification.contextData as TargetNotificationContextData;
			notificationDescription += LocalizationManager.GetNotificationDescription(linkedNotification.notificationDefinition.notificationName);
			notificationDescription += "\n\n" + LocalizationManager.GetUIText("AffectedTarget") + ":\r\n" + asd.targetableDisplayName;
		} else if (notification.contextTypeName == NotificationContextTypeName.Resource) {
			ResourceNotificationContextData asd = notification.contextData as ResourceNotificationContextData;
			notificationDescription += LocalizationManager.GetUIText("AffectedResource") + ":\r\n" + LocalizationManager.GetDisplayName(asd.resource) + "\r\n";
			notificationDescription += LocalizationManager.GetNotificationDescription(linkedNotification.notificationDefinition.notificationName);
		} else if (notification.contextTypeName == NotificationContextTypeName.ResourceCategory) {
			ResourceCollectionNotificationContextData asd = notification.contextData as ResourceCollectionNotificationContextData;
			notificationDescription += LocalizationManager.GetNotificationDescription(linkedNotification.notificationDefinition.notificationName);
			notificationDescription += "\r\n \r\n" + LocalizationManager.GetUIText("AffectedResourceType") + ":\r\n" + LocalizationManager.GetDisplayName(asd.resourceType) + "\r\n";
			notificationDescription += "\r\n" + LocalizationManager.GetUIText("AffectedResource");
			// Each affected resource goes on its own line under the "AffectedResource" label.
			foreach (ResourceName resourceName in asd.affectedResources) {
				notificationDescription += "\r\n" + LocalizationManager.GetDisplayName(resourceName);
			}
		} else if (notification.contextTypeName == NotificationContextTypeName.CriminalAct) {
			CriminalActNotificationContextData asd = notification.contextData as CriminalActNotificationContextData;
			notificationDescription += LocalizationManager.GetNotificationDescription(linkedNotification.notificationDefinition.notificationName);
			// The committed-act line is added only when an act is set.
			if (asd.criminalAct != CriminalActName.Undefined) {
				notificationDescription += "\r\n \r\n" + LocalizationManager.GetUIText("CommittedCriminalAct") + ":\r\n" + LocalizationManager.GetDisplayName(asd.criminalAct);
			}
		} else if (notification.contextTypeName == NotificationContextTypeName.Regiment) {
			WorkGroupNotificationContextData asd = notification.contextData as WorkGroupNotificationContextData;
			notificationDescription += LocalizationManager.GetNotificationDescription(linkedNotification.notificationDefinition.notificationName);
			// The regiment line depends on the workGroup object being present, but it prints the
			// stored workGroupName.
			if (asd.workGroup != null) {
				notificationDescription += "\r\n \r\n" + LocalizationManager.GetUIText("AffectedRegiment") + ":\r\n" + asd.workGroupName;
			}
		} else if (notification.contextTypeName == NotificationContextTypeName.Favor) {
			FavorPointsNotificationContextData asd = notification.contextData as FavorPointsNotificationContextData;
			notificationDescription += LocalizationManager.GetNotificationDescription(linkedNotification.notificationDefinition.notificationName);
			notificationDescription += "\r\n \r\n" + LocalizationManager.GetUIText("awardedFavorPoints") + ": " + asd.favorPoints.ToString();
		} else if (notification.contextTypeName == NotificationContextTypeName.ResourceDeliveryFamily) {
			DeliveryNotificationContextData asd = notification.contextData as DeliveryNotificationContextData;
			notificationDescription += LocalizationManager.GetNotificationDescription(linkedNotification.notificationDefinition.notificationName);
			notificationDescription += "\n\n" + LocalizationManager.GetUIText("deliveryContent");
			// Money entries are formatted by Utils.GetMoneyAsString. Other resources appear as
			// "name countx".
			foreach (var kvp in asd.deliveredResources) {
				if (kvp.Key == ResourceName.Money) {
					notificationDescription += "\r\n" + Utils.GetMoneyAsString(kvp.Value);
				} else {
					notificationDescription += "\r\n" + LocalizationManager.GetDisplayName(kvp.Key) + " " + kvp.Value.ToString() + "x";
				}
			}

			if (asd.targetOrganization != null) {
				notificationDescription += "\n\n" + LocalizationManager.GetUIText("deliveredToFamily") + ":\n" + (asd.targetOrganization.GetOrganizationName());
			}
			if (asd.moneyReward > 0) {
				notificationDescription += "\n\n" + LocalizationManager.GetUIText("awardedMoney") + ":\n" + (Utils.GetMoneyAsString(asd.moneyReward));
			}
			if (asd.valueContributed > 0) {
				notificationDescription += "\n\n" + LocalizationManager.GetUIText("UI_Contribution") + "\n" + (Utils.GetMoneyAsString(asd.valueContributed));
			}
            // The bonus is shown as value / 2 * 100 with two decimals, so 0.05 becomes "+2.50%".
            notificationDescription += "\n\n" + LocalizationManager.GetUIText("awardedRelationshipBonus") + ":\n+" + (asd.relationshipBonus / 2f * 100f).ToString("F2") + "%";
		} else if (notification.contextTypeName == NotificationContextTypeName.ResourceDeliveryRoyals) {
			DeliveryNotificationContextData asd = notification.contextData as DeliveryNotificationContextData;
			notificationDescription += LocalizationManager.GetNotificationDescription(linkedNotification.notificationDefinition.notificationName);
			notificationDescription += "\n\n" + LocalizationManager.GetUIText("deliveryContent");
			foreach (var kvp in asd.deliveredResources) {
				if (kvp.Key == ResourceName.Money) {
					notificationDescription += "\r\n" + Utils.GetMoneyAsString(kvp.Value);
				} else {
					notificationDescription += "\r\n" + LocalizationManager.GetDisplayName(kvp.Key) + " " + kvp.Value.ToString() + "x";
				}
			}
			// Unlike the family delivery, the contribution is always printed here, while favor
			// points appear only when positive.
			notificationDescription += "\n\n" + LocalizationManager.GetUIText("UI_Contribution") + "\n" + (Utils.GetMoneyAsString(asd.valueContributed));
			if (asd.favorPointsBonus > 0) {
				notificationDescription += "\n\n" + LocalizationManager.GetUIText("awardedFavorPoints") + ":\n" + (asd.favorPointsBonus.ToString());
			}
		} else if (notification.contextTypeName == NotificationContextTypeName.RoyalReputationInfluenced) {
			notificationDescription += LocalizationManager.GetNotificationDescription(linkedNotification.notificationDefinition.notificationName);
			RelationshipChangeContextData asd = notification.contextData as RelationshipChangeContextData;
			notificationDescription += "\n\n" + LocalizationManager.GetUIText("royalReputationInfluencer") + ":\n" + asd.influceningWorldOrganizationName;
			// Uses the same /2*100 scaling as the relationship bonus, so a change of -0.1 is shown
			// as -5.00%.
			notificationDescription += "\n\n" + LocalizationManager.GetUIText("royalReputationLost") + ":\n" + (asd.change/2f*100f).ToString("F2") + "%";
		} else if (notification.contextTypeName == NotificationContextTypeName.ReputatioWithFamilyChanged) {
			notificationDescription += LocalizationManager.GetNotificationDescription(linkedNotification.notificationDefinition.notificationName);
			RelationshipChangeContextData asd = notification.contextData as RelationshipChangeContextData;
			notificationDescription += "\n\n" + LocalizationManager.GetUIText("AffectedFamily") + ":\r\n" + asd.worldOrganizationAName;
			notificationDescription += "\n\n" + LocalizationManager.GetUIText("relationshipChanged") + ":\n" + (asd.change/2f*100f).ToString("F2") + "%";
		} else if (notification.contextTypeName == NotificationContextTypeName.ResourceAmountCollection) {
            notificationDescription += LocalizationManager.GetNotificationDescription(linkedNotification.notificationDefinition.notificationName);
            ResourceAmountcollectionContextData asd = notification.contextData as ResourceAmountcollectionContextData;
            notificationDescription += "\n\n"+LocalizationManager.GetUIText("deliveryCameFrom") + ":\r\n" + asd.sourceOrganizationName;
            notificationDescription += "\n\n" + LocalizationManager.GetUIText("deliveryContent");
            foreach (var kvp in asd.deliveredResources) {
                if (kvp.Key == ResourceName.Money) {
                    notificationDescription += "\r\n" + Utils.GetMoneyAsString(kvp.Value);
                } else {
                    notificationDescription += "\r\n" + LocalizationManager.GetDisplayName(kvp.Key) + " " + kvp.Value.ToString() + "x";
                }
            }
        } else if(notification.contextTypeName == NotificationContextTypeName.NobleHosting) {
            notificationDescription += LocalizationManager.GetNotificationDescription(linkedNotification.notificationDefinition.notificationName);
            NobleHostingContextData asd = notification.contextData as NobleHostingContextData;
            notificationDescription += "\n\n" + LocalizationManager.GetUIText("AffectedFamily") + ":\r\n" + asd.worldOrganizationName;
            notificationDescription += "\n\n" + LocalizationManager.GetUIText("relationshipChanged") + ":\n" + (asd.change/2f*100f).ToString("F2") + "%";
            // Ended-early adds its own note. "Perfect" needs both no early end and no complaint
            // flag. If it ended early with no flags, neither the perfect line nor the complaints
            // line is added.
            if(asd.endedEarly) {
                notificationDescription += "\n\n" + LocalizationManager.GetUIText("hostingEndedEarly");
            }
            if(!asd.endedEarly && !asd.AnyFlagIsActive()) {
                notificationDescription += "\n\n" + LocalizationManager.GetUIText("perfectHosting");
            } else if(asd.AnyFlagIsActive()) {
                // Lists one line for each complaint flag that is set.
                notificationDescription += "\n\n" + LocalizationManager.GetUIText("hostingWithComplaints") + ":";
                if (asd.badBed) {
                    notificationDescription += "\n" + LocalizationManager.GetUIText("hostingBadBed");
                }
                if (asd.badMeal) {
                    notificationDescription += "\n" + LocalizationManager.GetUIText("hostingBadMeal");
                }
                if (asd.badTemperature) {
                    notificationDescription += "\n" + LocalizationManager.GetUIText("hostingBadTemperature");
                }
                if (asd.uglyVilla) {
                    notificationDescription += "\n" + LocalizationManager.GetUIText("hostingUglyVilla");
                }
                if (asd.noBishopOrChapel) {
                    notificationDescription += "\n" + LocalizationManager.GetUIText("hostingNoBishopOrChapel");
                }

            }

        }

		labelField.text = notificationTitle;
		contentTextField.text = notificationDescription;

		// Serious notifications get tinted backgrounds and white text on top of the standard
		// sprites.
		if (notification.notificationDefinition.isSeriousNotification) {

			bgTop.color = new Color(0.57f, 0.34f, 0.34f, 2f);
			bgBody.color = new Color(0.57f, 0.34f, 0.34f, 2f);
			labelField.color = Color.white;
			contentTextField.color = Color.white;
		}

		// Coroutines cannot be started on an inactive GameObject, so the pulse is only started
		// while the item is active.
		if (notification.withNotify && gameObject.activeSelf) {
			StartCoroutine(AnimateNotify());
		}

		if (UIManager.instance.HasUIDialogueQueuedOrOpened()) {
			ToggleInteractivity(false);
		}

		UIManager.instance.onFirstUIOpened.AddListener(OnFirstUIOpened);
		UIManager.instance.onLastUIClosed.AddListener(OnLastUIClosed);
	}

	public void OnFirstUIOpened() {
		ToggleInteractivity(false);
	}

	public void OnLastUIClosed() {
		ToggleInteractivity(true);
	}

	/// <summary>
	/// Switches the toggle, show-more, confirm and target button interactivity together, and swaps
	/// in the matching background sprites.
	/// </summary>
	public void ToggleInteractivity(bool val) {
		openItemToggle.interactable = val;
		showMoreButton.interactable = val;
		confirmButton.interactable = val;
		showTargetButton.interactable = val;
		if (val) {
			bgTop.sprite = enabledTopSprite;
			bgBody.sprite = enabledBottomSprite;
		} else {
			bgTop.sprite = disabledTopSprite;
			bgBody.sprite = disabledBottomSprite;
		}
	}

	/// <summary>
	/// Only wired in the tutorial-tip Init, where tutorialTip is set.
	/// </summary>
	private void OnShowMoreClick() {
		NotificationManager.instance.OpenMoreFromTutorialTip(tutorialTip);
	}

	/// <summary>
	/// A few notification names open a specific dialogue. Each dialogue is created, initialised
	/// with its tab or subject, then opened. Any other notification with target locations pans the
	/// camera to the next target instead.
	/// </summary>
	private void OnDetailClick() {
		if (linkedNotification.notificationDefinition.notificationName == NotificationName.MarketOutOfStock || linkedNotification.notificationDefinition.notificationName == NotificationName.MarketSoldOut) {
			UIFinancesBook financesBook = UIManager.instance.InstantiateUIDialogue(UIDialogueName.FinancesBook, false) as UIFinancesBook;
			financesBook.Init(FinancesTabName.Trade);
			financesBook.Open();
		} else if (linkedNotification.notificationDefinition.notificationName == NotificationName.ResourceNotProfitable || linkedNotification.notificationDefinition.notificationName == NotificationName.ResourceProfitableAgain) {
			ResourceCollectionNotificationContextData asdc = linkedNotification.contextData as ResourceCollectionNotificationContextData;
			if (asdc != null) {
				UIMarketPriceList marketPriceList = UIManager.instance.InstantiateUIDialogue(UIDialogueName.MarketPriceList, false) as UIMarketPriceList;
				marketPriceList.Init(asdc.resourceType);
				marketPriceList.Open();
			}
		} else if (linkedNotification.notificationDefinition.notificationName == NotificationName.CollectIntelligenceFinished) {
			WorldOrganizationNotificationContextData asd = linkedNotification.contextData as WorldOrganizationNotificationContextData;
			if (asd != null) {
				UIPopulationBook populationBook = UIManager.instance.InstantiateUIDialogue(UIDialogueName.FamilyDetail, false) as UIPopulationBook;
				populationBook.Init(asd.worldOrganization, null, AgentFilterType.Undefined, UIPopulationBookSubTypeType.IntelligenceReports);
				populationBook.Open();
			}
		} else if(linkedNotification.notificationDefinition.notificationName == NotificationName.PropagandaSuccess || linkedNotification.notificationDefinition.notificationName == NotificationName.PropagandaSuccess) {
			WorldNPC bishop = ImportantPersonManager.instance.GetImportantPerson(ImportantPersonType.Bishop);
			if (bishop != null) {
				UIPopulationBook populationBook = UIManager.instance.InstantiateUIDialogue(UIDialogueName.FamilyDetail, false) as UIPopulationBook;
				populationBook.Init(bishop.GetWorldOrganization(), bishop, AgentFilterType.Undefined, UIPopulationBookSubTypeType.Propaganda);
				populationBook.Open();
			}
		} else if(linkedNotification.notificationDefinition.notificationName == NotificationName.HighCouncilMemberLost) {
			UIPopulationBook populationBook = UIManager.instance.InstantiateUIDialogue(UIDialogueName.FamilyDetail, false) as UIPopulationBook;
			// Opens the ruling family on the first member of its HighCouncil work group.
			populationBook.Init(PlayerManager.instance.GetWorldRulingOrganization(), null, AgentFilterType.Undefined, UIPopulationBookSubTypeType.Personality, PlayerManager.instance.GetActiveRulingOrganization().worldOrganization.GetWorkGroups()[WorkGroupName.HighCouncil][0]);
			populationBook.Open();
		} else if (linkedNotification.notificationDefinition.notificationName == NotificationName.NobleFamilyArrivedForVisit) {
			WorldOrganizationNotificationContextData asd = linkedNotification.contextData as WorldOrganizationNotificationContextData;
			if (asd != null) {
				UIPopulationBook populationBook = UIManager.instance.InstantiateUIDialogue(UIDialogueName.FamilyDetail, false) as UIPopulationBook;
				populationBook.Init(asd.worldOrganization, null, AgentFilterType.Undefined, UIPopulationBookSubTypeType.Personality);
				populationBook.Open();
			}
		} else if(linkedNotification.notificationDefinition.notificationName == NotificationName.NobleFamilyEndedVisit) {
			RelationshipChangeContextData asd = linkedNotification.contextData as RelationshipChangeContextData;
			if(asd != null) {
				UIPopulationBook populationBook = UIManager.instance.InstantiateUIDialogue(UIDialogueName.FamilyDetail, false) as UIPopulationBook;
				populationBook.Init(asd.worldOrganizationA, null, AgentFilterType.Undefined, UIPopulationBookSubTypeType.Personality);
				populationBook.Open();
			}

		} else if (linkedNotification.notificationDefinition.notificationName == NotificationName.RoyalReputationInfluenced) {
			UIKingsReportScreen kingsReport = UIManager.instance.InstantiateUIDialogue(UIDialogueName.KingsReport, false) as UIKingsReportScreen;
			kingsReport.Init(false, false);
			kingsReport.Open();
		} else if (linkedNotification.targetLocations.Count > 0) {
			if (panToTargetCounter >= linkedNotification.targetLocations.Count) {
				panToTargetCounter = 0;
			}
			Vector3Int position = linkedNotification.targetLocations[panToTargetCounter];
			if (linkedNotification.targets != null && panToTargetCounter < linkedNotification.targets.Count && linkedNotification.targets[panToTargetCounter] != null) {
				INotificationTarget target = linkedNotification.targets[panToTargetCounter];
				ISelectable selectable = target.GetSelectableFromTarget();
				if (selectable != null) {
					position = target.GetNotificationPosition();
					PlayerManager.instance.SetHighlightedObject(selectable);
				}
			}
			CameraManager.instance.PanToPosition(position);
			panToTargetCounter++;
			CameraManager.instance.PanToPosition(position);
		}
	}

	private void OnConfirmClick() {
		Close();
	}

	/// <summary>
	/// Pans to the object the notification came from, chosen by context type. Context types other
	/// than the three handled here do nothing.
	/// </summary>
	public void OnShowSourceClick() {
		if (linkedNotification.contextTypeName == NotificationContextTypeName.ActiveOrganization) {
			ActiveOrganizationNotificationContextData asd = linkedNotification.contextData as ActiveOrganizationNotificationContextData;
			if (asd.activeOrganization != null) {
				// For an organization, the position of its notification target, when it has one,
				// replaces the organization's own position, and that target is highlighted.
				Vector3Int position = asd.activeOrganization.GetNotificationPosition();
				INotificationTarget target = asd.activeOrganization.GetNotificationTarget();
				if (target != null) {
					position = target.GetNotificationPosition();
					PlayerManager.instance.SetHighlightedObject(target.GetSelectableFromTarget());
				}
				CameraManager.instance.PanToPosition(position);
			}
		} else if (linkedNotification.contextTypeName == NotificationContextTypeName.ActiveNPC) {
			ActiveNPCNotificationContextData asdb = linkedNotification.contextData as ActiveNPCNotificationContextData;
			if (asdb.activeNPC != null) {
				Vector3Int position = asdb.activeNPC.GetNotificationPosition();
				PlayerManager.instance.SetHighlightedObject(asdb.activeNPC.GetSelectableFromTarget());
				CameraManager.instance.PanToPosition(position);
			}
		} else if (linkedNotification.contextTypeName == NotificationContextTypeName.Targetable) {
			TargetNotificationContextData asd = linkedNotification.contextData as TargetNotificationContextData;
			if (asd.targetable != null) {
				Vector3Int position = asd.targetable.GetNotificationPosition();
				PlayerManager.instance.SetHighlightedObject(asd.targetable.GetSelectableFromTarget());
				CameraManager.instance.PanToPosition(position);
			}
		}
	}

	/// <summary>
	/// Collapses the item and marks it for removal. The item leaves NotificationManager either here
	/// or at the end of AnimateClose.
	/// </summary>
	public void Close() {
		// True when the item was already collapsed. In that case setting isOn to false fires no
		// change, so no close animation will run to remove it.
		bool val = !openItemToggle.isOn;
		// This runs before destroying is set. For an open item, OnValueChanged therefore still
		// starts AnimateClose, which then sees destroying and removes the item when done.
		openItemToggle.isOn = false;
		destroying = true;
		openItemToggle.interactable = false;
		if (uiType == UINotificationScrollType.TutorialTip) {
			NotificationManager.instance.SetTipCompleted(tutorialTip);
		}

		if (val) {
			// If a closing animation is still running on a collapsed item, that coroutine does the
			// removal instead.
			if (routine == null || !runningRoutine) {
				NotificationManager.instance.RemoveUINotificationItem(this);
			}
		}
	}

	/// <summary>
	/// Stops any running animation first, so only one coroutine changes currSize. The new one
	/// continues from the current height.
	/// </summary>
	private void OnValueChanged(bool val) {
		if (destroying) {
			return;
		}

		if (routine != null) {
			StopCoroutine(routine);
			routine = null;
			runningRoutine = false;
		}

		if (val) {
			SoundManager.instance.sfxSoundGroup.PlayClip(SFXName.UI_ScrollSmall, null, 0.0001f, -1, true, true, false, 0f);
			routine = StartCoroutine(AnimateOpen());
		} else {
			SoundManager.instance.sfxSoundGroup.PlayClip(SFXName.UI_ScrollSmall, null, 0.0001f, -1, true, true, false, 0f);
			routine = StartCoroutine(AnimateClose());
		}
	}

	/// <summary>
	/// Pulses the parent's scale. In the first half a quarter sine rises to 1 + scaleIncrease, and
	/// in the second half it falls back. With scaleIncrease 0.1, progress 0.25 gives 1 + 0.1 *
	/// sin(π/4) ≈ 1.071, and 0.5 gives 1.1. The scale is reset to exactly 1 at the end.
	/// </summary>
	private IEnumerator AnimateNotify() {
		while (notifyAnimProgress < 1f) {
			notifyAnimProgress += Time.deltaTime / notifyAnimSpeed;
			if (notifyAnimProgress < 0.5f) {
				float scale = 1f + scaleIncrease * Mathf.Sin(notifyAnimProgress / 0.5f * Mathf.PI * 0.5f);
				parentTransform.localScale = new Vector3(scale, scale, 1f);
			} else {
				float scale = 1f + scaleIncrease - scaleIncrease * Mathf.Sin((notifyAnimProgress - 0.5f) / 0.5f * Mathf.PI * 0.5f);
				parentTransform.localScale = new Vector3(scale, scale, 1f);
			}

			yield return null;
		}
		parentTransform.localScale = new Vector3(1f, 1f, 1f);
		notifyAnimProgress = 1f;
	}

	private IEnumerator AnimateOpen() {
		runningRoutine = true;
		maxSize = contextTransform.rect.height;
		// Mathf.Min clamps currSize to maxSize, so the exact comparison ends the loop. If maxSize
		// is 0, the loop is skipped. Each step waits a frame before growing.
		while (currSize != maxSize) {
			yield return null;
			currSize += Time.deltaTime * maxSize / animTime;
			currSize = Mathf.Min(currSize, maxSize);

			Vector2 vec = animatedTransform.sizeDelta;
			vec.y = currSize;
			animatedTransform.sizeDelta = vec;
		}
		// Waits one more frame before clearing runningRoutine.
		yield return null;
		runningRoutine = false;
	}

	private IEnumerator AnimateClose() {
		runningRoutine = true;
		maxSize = contextTransform.rect.height;
		// Mathf.Max clamps at 0, so the exact comparison ends the loop. Speed uses the freshly
		// read maxSize.
		while (currSize != 0) {
			yield return null;
			currSize -= Time.deltaTime * maxSize / animTime;
			currSize = Mathf.Max(currSize, 0f);

			Vector2 vec = animatedTransform.sizeDelta;
			vec.y = currSize;
			animatedTransform.sizeDelta = vec;
		}

		// Set by Close. An ordinary collapse leaves the item in the list.
		if (destroying) {
			NotificationManager.instance.RemoveUINotificationItem(this);
		}
		runningRoutine = false;
	}

	/// <summary>
	/// Removes the listeners added in Init, so the UIManager events stop calling into this
	/// destroyed item.
	/// </summary>
	public void OnDestroy() {
		UIManager.instance.onFirstUIOpened.RemoveListener(OnFirstUIOpened);
		UIManager.instance.onLastUIClosed.RemoveListener(OnLastUIClosed);
	}

}
