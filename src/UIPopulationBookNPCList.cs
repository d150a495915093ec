/*
 * Shows the population book's entries as a sliding list. It keeps one set of spawned entries per
 * page type in a dictionary and shows only the active type's set. InitForCache must run first
 * because it creates that dictionary. Init then picks the active type from the selected
 * organization and rebuilds all five types through RefreshList, which spawns one entry per agent
 * filter of each organization. SetActiveType and ToggleFamilyActive swap the visible set and
 * choose the highlight. Open subscribes NPCManager handlers that remove entries, Close
 * unsubscribes them, and Update drives the horizontal slide.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class UIPopulationBookNPCList : MonoBehaviour {
	public RectTransform UIFamilyDetailListContent;
	public GameObject UIFamilyDetailListItem;

	float animationTime = 0.3f;
	/// <summary>
	/// Left offset of the content when fully closed. Update sets the offset to
	/// xposition*(1-progress), which gives 115 closed, 57.5 halfway and 0 open.
	/// </summary>
	float xposition = 115;

	public RectTransform mainListTransform;

	[FormerlySerializedAs("UIFamilyDetail")]
	public UIPopulationBook UIPopulationBook;
	public ScrollRect scrollRect;

	UIBookDialogueListAnimationState currentState;
	UIBookDialogueListAnimationState targetState;
	UIBookDialogueListAnimation currentAnimation;
	
	/// <summary>
	/// The entry currently lit. SelectItem keeps at most one entry highlighted at a time.
	/// </summary>
	UIPopulationBookNPCListItem highlightedItem;

	bool animating;
	float animationProggress;

	FamilyBookPageType activeType;

	/// <summary>
	/// Holds only the five page types added in InitForCache, and looking up any other type throws.
	/// activeList points at one of these lists.
	/// </summary>
	Dictionary<FamilyBookPageType, List<UIPopulationBookNPCListItem>> familyLists;
	List<UIPopulationBookNPCListItem> activeList;

	/// <summary>
	/// Returns the list object itself. When RefreshList rebuilds the active type it stores a new
	/// list, so a reference taken earlier no longer follows the shown entries.
	/// </summary>
	public List<UIPopulationBookNPCListItem> GetActiveFamilyList() {
		return activeList;
	}

	/// <summary>
	/// Expects an entry to be highlighted. highlightedItem is null after a type switch until
	/// something is selected.
	/// </summary>
	public void UpdateHighlightedItem() {
		highlightedItem.UpdateFamilyName();
	}

	/// <summary>
	/// newItem must not be null. The previous highlight is switched off first so only one entry
	/// stays lit.
	/// </summary>
	public void SelectItem(UIPopulationBookNPCListItem newItem) {
		if(highlightedItem != null) {
			highlightedItem.HighlightItemOff();
		}

		highlightedItem = newItem;
		highlightedItem.HighlightItemOn();
	}
	
	/// <summary>
	/// Ignores a request for the type already active. Otherwise it clears the highlight, resets the
	/// scroll, hides the old set and shows the new one. With selectFamily set, it selects the first
	/// entry and loads that organization and its head into the book's left page.
	/// </summary>
	public void SetActiveType(FamilyBookPageType type, bool selectFamily) {
		if (activeType != type) {
			activeType = type;
			// Demesne leaves a 40-unit strip at the bottom of the list; every other type uses 0.
			mainListTransform.offsetMin = new Vector2(mainListTransform.offsetMin.x, activeType == FamilyBookPageType.Demesne ? 40 : 0);

			if (highlightedItem != null) {
				highlightedItem.HighlightItemOffImmediate();
				highlightedItem = null;
			}
			scrollRect.verticalNormalizedPosition = 0;

			// Deactivate old active list
			if (activeList != null) {
				foreach (var v in activeList) {
					v.gameObject.SetActive(false);
				}
			}

			// Set and activate new list
			activeList = familyLists[type];
			foreach (var v in activeList) {
				v.gameObject.SetActive(true);
			}

			// Select first item
			if (activeList.Count > 0) {
				if(selectFamily) {
					SelectItem(activeList[0]);
					UIPopulationBook.LoadLeftPageData(activeList[0].worldOrganization, activeList[0].worldOrganization.GetHeadOfOrganization());
				}
			} else {
				// An empty set shows the book's error message for that type, whether or not
				// selectFamily was set.
				UIPopulationBook.LoadFamilyErrorMessage(type);
			}
		}
	}

	/// <summary>
	/// Resets the content to its closed offset. The dictionary is created only on the first call,
	/// so entries spawned earlier survive later calls.
	/// </summary>
	public void InitForCache() {
		UIFamilyDetailListContent.offsetMin = new Vector2(xposition, 0);
		animationProggress = 0;

		if(familyLists == null) {
			familyLists = new Dictionary<FamilyBookPageType, List<UIPopulationBookNPCListItem>>();
			familyLists.Add(FamilyBookPageType.Demesne, new List<UIPopulationBookNPCListItem>());
			familyLists.Add(FamilyBookPageType.Artisan, new List<UIPopulationBookNPCListItem>());
			familyLists.Add(FamilyBookPageType.Clergy, new List<UIPopulationBookNPCListItem>());
			familyLists.Add(FamilyBookPageType.Peasant, new List<UIPopulationBookNPCListItem>());
			familyLists.Add(FamilyBookPageType.Noble, new List<UIPopulationBookNPCListItem>());
		}
	}

	/// <summary>
	/// Returns the organization the caller should show. That is the one passed in, or, when none
	/// was passed and the active set is not empty, the first entry's organization. It is null when
	/// both are missing.
	/// </summary>
	public WorldOrganization Init(WorldOrganization selectedWorldOrganization = null, WorkGroup selectedWorkGroup = null, AgentFilterDefinition selectedFilter = null) {
		// activeType must be set before the RefreshList calls, because each spawned entry starts
		// active only when its type equals activeType.
		activeType = GetFamilyBookPageTypeByOrganization(selectedWorldOrganization);
		mainListTransform.offsetMin = new Vector2(mainListTransform.offsetMin.x, activeType == FamilyBookPageType.Demesne ? 40 : 0);

		// INIT PREVIOUS FAMILIES
		RefreshList(FamilyBookPageType.Clergy, selectedWorldOrganization, selectedWorkGroup, selectedFilter);
		RefreshList(FamilyBookPageType.Demesne, selectedWorldOrganization, selectedWorkGroup, selectedFilter);
		RefreshList(FamilyBookPageType.Artisan, selectedWorldOrganization, selectedWorkGroup, selectedFilter);
		RefreshList(FamilyBookPageType.Peasant, selectedWorldOrganization, selectedWorkGroup, selectedFilter);
		RefreshList(FamilyBookPageType.Noble, selectedWorldOrganization, selectedWorkGroup, selectedFilter);

		// ACTIVATE PREVIOUSLY SELECTED GROUP
		activeList = familyLists[activeType];
		foreach (var v in activeList) {
			v.gameObject.SetActive(true);
		}

		// UPDATE UI IF INIT WAS NULL (SELECT FIRST)
		if (selectedWorldOrganization == null && activeList.Count != 0) {
			selectedWorldOrganization = activeList[0].worldOrganization;
			SelectItem(activeList[0]);
		}

		return selectedWorldOrganization;
	}
	
	/// <summary>
	/// Destroys the type's old entries and spawns new ones under the content transform. An
	/// organization with one agent filter gets a single entry for the whole organization. One with
	/// several filters gets an entry per filter, in display order. Several entries may pass the
	/// selection tests; each SelectItem call replaces the previous one, so the last match stays
	/// highlighted.
	/// </summary>
	public void RefreshList(FamilyBookPageType type, WorldOrganization selectedOrganization = null, WorkGroup selectedSocialGroup = null, AgentFilterDefinition selectedFilter = null) {
		// INITIALIZE LIST
		List<WorldOrganization> previousOrganization = null;
		if(type == FamilyBookPageType.Clergy) {
			previousOrganization = NPCManager.instance.worldOrganizationDB.GetAllOrganizationsOfOwnerAndType(OrganizationOwner.Settlement, OrganizationType.Clergy);
		} else if (type == FamilyBookPageType.Demesne) {
			previousOrganization = NPCManager.instance.worldOrganizationDB.GetAllOrganizationsOfOwnerAndType(OrganizationOwner.Settlement, OrganizationType.Demesne);
		} else if (type == FamilyBookPageType.Noble) {
			previousOrganization = NPCManager.instance.worldOrganizationDB.GetAllOrganizationsOfOwnerAndType(OrganizationOwner.Self, OrganizationType.NobleHouse);
		} else if (type == FamilyBookPageType.Artisan) {
			previousOrganization = NPCManager.instance.worldOrganizationDB.GetFamilyBusinessOfSocialClass(SocialClassType.Artisan);
        } else if(type == FamilyBookPageType.Peasant) {
			previousOrganization = NPCManager.instance.worldOrganizationDB.GetFamilyBusinessOfSocialClass(SocialClassType.Peasant);
        }

		// DESTROY PREVIOUS CHILDREN
		if(familyLists[type].Count > 0) {
			foreach(var v in familyLists[type]) {
				// Destroy takes effect at the end of the frame, while the list itself is replaced
				// right away.
				Destroy(v.gameObject);
			}
		}
		// A new list replaces the old one. If the query returned null, the method returns here and
		// the type has an empty set.
		familyLists[type] = new List<UIPopulationBookNPCListItem>();
		if (previousOrganization == null)
			return;
		foreach (WorldOrganization worldOrganization in previousOrganization) {
			List<IAgentFilter> agentFilters =  worldOrganization.CreateAgentFilterListWithDisplayOrder();
			for (int i = 0; i < agentFilters.Count; i++) {
				IAgentFilter agentFilter = agentFilters[i];
				GameObject spawnedObject = Instantiate(UIFamilyDetailListItem, UIFamilyDetailListContent);
				// Only the active type's entries start visible.
				spawnedObject.SetActive(activeType == type);

				UIPopulationBookNPCListItem item = spawnedObject.GetComponent<UIPopulationBookNPCListItem>();
				familyLists[type].Add(item);
				if(agentFilters.Count == 1) {
					item.SetFamily(worldOrganization);
					if (worldOrganization == selectedOrganization)
						SelectItem(item);
				} else {
					if(agentFilter.GetAgentFilterType() == AgentFilterType.WorkGroup) {
						WorkGroup workGroup = agentFilter as WorkGroup;
						item.SetWorkGroup(worldOrganization, workGroup);
						// Example: the filters are [work group A, work group B],
						// selectedOrganization is this organization and selectedSocialGroup is B.
						// A is selected at i == 0, then B replaces it, so B ends up highlighted.
						if((worldOrganization == selectedOrganization && i == 0) || workGroup == selectedSocialGroup)
							SelectItem(item);
					} else {
						AgentFilterDefinition filterDefinition = agentFilter as AgentFilterDefinition;
						item.SetAgentFilter(worldOrganization, filterDefinition);
						if (filterDefinition == selectedFilter)
							SelectItem(item);
					}
				}
			}
		}

		// UPDATE ACTIVE LIST
		if(activeType == type) {
			activeList = familyLists[type];
		}
	}

	/// <summary>
	/// The checks run in this order, so an organization that passes several gets the first match.
	/// Null or no match gives Peasant.
	/// </summary>
	private FamilyBookPageType GetFamilyBookPageTypeByOrganization(WorldOrganization selectedWorldOrganization) {
		FamilyBookPageType selectedType = FamilyBookPageType.Peasant;
		if(selectedWorldOrganization != null) {
			if(selectedWorldOrganization.IsClergyOrganization()) {
				selectedType = FamilyBookPageType.Clergy;
			} else if (selectedWorldOrganization.IsRulingOrganization()) {
				selectedType = FamilyBookPageType.Demesne;
			}  else if (selectedWorldOrganization.IsArtisanFamilyBusiness()) {
				selectedType = FamilyBookPageType.Artisan;
			} else if (selectedWorldOrganization.IsNobleFamily()) {
				selectedType = FamilyBookPageType.Noble;
			} else {
				selectedType = FamilyBookPageType.Peasant;
			}
		}
		return selectedType;
	}
	/// <summary>
	/// Shows the organization's page type without auto-selection, then highlights the matching
	/// entry. It matches by agent filter when one is given, by organization when the organization
	/// has exactly one work group, and by work group otherwise. The first match returns; no match
	/// only logs an error. If the type was already active, the current highlight stays until a
	/// match replaces it.
	/// </summary>
	public void ToggleFamilyActive(WorldOrganization worldOrganization, WorkGroup workGroup, AgentFilterDefinition selectAgentFilter) {
		FamilyBookPageType type = GetFamilyBookPageTypeByOrganization(worldOrganization);
		SetActiveType(type, false);

		if (selectAgentFilter != null) {
			foreach (var v in activeList) {
				if (v.activeFilter == selectAgentFilter) {
					SelectItem(v);
					return;
				}
			}
		} else if (worldOrganization.GetWorkGroups().Count == 1) {
			foreach (var v in activeList) {
				if (v.worldOrganization == worldOrganization) {
					SelectItem(v);
					return;
				}
			}
		} else {
			foreach (var v in activeList) {
				if (v.activeWorkGroup == workGroup) {
					SelectItem(v);
					return;
				}
			}
		}
		Logger.LogAllError("Toggled family was not in active list");
	}
	
	/// <summary>
	/// Starts the closing slide and removes the four handlers added in Open.
	/// </summary>
	public void Close() {
		SetAnimationState(UIBookDialogueListAnimationState.closed);
		NPCManager.instance.OnWorldNPCDeathWithoutFamily.RemoveListener(OnWorldNPCDeathWithoutFamily);
		NPCManager.instance.OnWorldOrganizationOwnerChanged.RemoveListener(this.OnNPCFamilyControllerChanged);
		NPCManager.instance.onWorkGroupRemoved.RemoveListener(this.OnWorkGroupRemoved);
		NPCManager.instance.OnWorldOrganizationRemoved.RemoveListener(this.OnNPCFamilyDiedOrLeft);
	}

	/// <summary>
	/// Each Open pairs with a Close for the four subscriptions. The content is reset to the closed
	/// offset with progress 0, so the slide starts from the edge.
	/// </summary>
	public void Open() {
		NPCManager.instance.OnWorldOrganizationOwnerChanged.AddListener(this.OnNPCFamilyControllerChanged);
		NPCManager.instance.OnWorldOrganizationRemoved.AddListener(this.OnNPCFamilyDiedOrLeft);
		NPCManager.instance.onWorkGroupRemoved.AddListener(this.OnWorkGroupRemoved);
		NPCManager.instance.OnWorldNPCDeathWithoutFamily.AddListener(OnWorldNPCDeathWithoutFamily);
		UIFamilyDetailListContent.offsetMin = new Vector2(xposition, 0);
		animationProggress = 0;

		SetAnimationState(UIBookDialogueListAnimationState.open);
	}

	void Update() {
		if(animating) {
			float delta = Time.deltaTime / animationTime;
			switch (currentAnimation) {
				case UIBookDialogueListAnimation.ClosedToOpen:
					animationProggress += delta;
					// When the slide finishes, the highlight is switched on again and the state
					// becomes open. The offset below is applied after clamping, so it lands
					// exactly on 0.
					if (animationProggress > 1) {
						animationProggress = 1;
						animating = false;
						if(highlightedItem != null) {
							this.highlightedItem.HighlightItemOn();	
						}
						currentState = UIBookDialogueListAnimationState.open;
					}
					UIFamilyDetailListContent.offsetMin = new Vector2(xposition*(1-animationProggress), 0);
					break;
				
				case UIBookDialogueListAnimation.OpenToClosed:
					// Progress stops at 0, which holds the content at the closed offset of 115.
					animationProggress -= delta;
					if(animationProggress < 0) {
						animationProggress = 0;
					}
					UIFamilyDetailListContent.offsetMin = new Vector2(xposition*(1-animationProggress), 0);
					break;

			}
		} else {
			// Starts a slide on the frame after the target changes, picking the direction from the
			// settled state.
			if(currentState != targetState) {
				switch (currentState) {
					case UIBookDialogueListAnimationState.closed:
						currentAnimation = UIBookDialogueListAnimation.ClosedToOpen;
						break;
					case UIBookDialogueListAnimationState.open:
						currentAnimation = UIBookDialogueListAnimation.OpenToClosed;
						break;
				}
				animating = true;
			}
		}
	}

	/// <summary>
	/// When idle, only the target is stored. During a slide, an opposing request flips the
	/// direction and keeps the current progress, so the list turns back from where it is.
	/// </summary>
	public void SetAnimationState(UIBookDialogueListAnimationState toState) {
		if(targetState != toState) {
			targetState = toState;
			if(animating) {
				switch (currentAnimation) {
					case UIBookDialogueListAnimation.ClosedToOpen:
						if(targetState == UIBookDialogueListAnimationState.closed) {
							currentAnimation = UIBookDialogueListAnimation.OpenToClosed;
						}
						break;
					case UIBookDialogueListAnimation.OpenToClosed:
						if(targetState == UIBookDialogueListAnimationState.open) {
							currentAnimation = UIBookDialogueListAnimation.ClosedToOpen;
						}
						break;
				}
			}
		}

	}

    public void OnWorldNPCDeathWithoutFamily(WorldNPC npc, AIAgentDamageType aiAgentDamageType) {
        OnNPCRemoved(npc);
    }

    /// <summary>
    /// The npc argument is not read. Every Peasant, Artisan and Noble entry is checked, and it is
    /// removed when its organization is null or has no members left. i-- after RemoveAt rechecks
    /// the entry that moved into slot i. For example, removing index 2 of 5 moves the old index 3
    /// to slot 2, which the next pass tests.
    /// </summary>
    public void OnNPCRemoved(WorldNPC npc) {
		///Remove Peasant UI
		for (int i = 0; i < familyLists[FamilyBookPageType.Peasant].Count; i++) {
			bool organizationWasDestroyed = familyLists[FamilyBookPageType.Peasant][i].worldOrganization == null;
			if (!organizationWasDestroyed && familyLists[FamilyBookPageType.Peasant][i].worldOrganization.GetMembers().Count == 0)
				organizationWasDestroyed = true;

			if(organizationWasDestroyed) {
				Destroy(familyLists[FamilyBookPageType.Peasant][i].gameObject);
				familyLists[FamilyBookPageType.Peasant].RemoveAt(i);
				i--;
			}
		}

		///Remove Artisan UI
		for (int i = 0; i < familyLists[FamilyBookPageType.Artisan].Count; i++) {
			bool organizationWasDestroyed = familyLists[FamilyBookPageType.Artisan][i].worldOrganization == null;
			if (organizationWasDestroyed == false && familyLists[FamilyBookPageType.Artisan][i].worldOrganization.GetMembers().Count == 0)
				organizationWasDestroyed = true;

			if (organizationWasDestroyed) {
				Destroy(familyLists[FamilyBookPageType.Artisan][i].gameObject);
				familyLists[FamilyBookPageType.Artisan].RemoveAt(i);
				i--;
			}
		}

		///Remove Noble UI
		for (int i = 0; i < familyLists[FamilyBookPageType.Noble].Count; i++) {
			bool nobleWasDestroyed = familyLists[FamilyBookPageType.Noble][i].worldOrganization == null;
			if (nobleWasDestroyed == false && familyLists[FamilyBookPageType.Noble][i].worldOrganization.GetMembers().Count == 0)
				nobleWasDestroyed = true;

			if (nobleWasDestroyed) {
				Destroy(familyLists[FamilyBookPageType.Noble][i].gameObject);
				familyLists[FamilyBookPageType.Noble].RemoveAt(i);
				i--;
			}
		}
	}


	/// <summary>
	/// Reacts only when the organization has an active organization and its owner is not the
	/// settlement. In that case its entries leave the Peasant, Artisan and Noble sets, and the
	/// Clergy and Demesne sets are left unchanged.
	/// </summary>
	public void OnNPCFamilyControllerChanged(WorldOrganization changedActiveOrganization) {
		if(changedActiveOrganization.HasActiveOrganization() && changedActiveOrganization.GetOrganizationOwner() != OrganizationOwner.Settlement) {
			///Remove Peasant UI
			for (int i = 0; i < familyLists[FamilyBookPageType.Peasant].Count; i++) {
				if (familyLists[FamilyBookPageType.Peasant][i].worldOrganization == changedActiveOrganization) {
					Destroy(familyLists[FamilyBookPageType.Peasant][i].gameObject);
					familyLists[FamilyBookPageType.Peasant].RemoveAt(i);
					i--;
				}
			}

			///Remove Artisan UI
			for (int i = 0; i < familyLists[FamilyBookPageType.Artisan].Count; i++) {
				if (familyLists[FamilyBookPageType.Artisan][i].worldOrganization == changedActiveOrganization) {
					Destroy(familyLists[FamilyBookPageType.Artisan][i].gameObject);
					familyLists[FamilyBookPageType.Artisan].RemoveAt(i);
					i--;
				}
			}

			///Remove Noble UI
			for (int i = 0; i < familyLists[FamilyBookPageType.Noble].Count; i++) {
				if(familyLists[FamilyBookPageType.Noble][i].worldOrganization == changedActiveOrganization) {
					Destroy(familyLists[FamilyBookPageType.Noble][i].gameObject);
					familyLists[FamilyBookPageType.Noble].RemoveAt(i);
					i--;
				}
			}
		}
	}

	/// <summary>
	/// Removes every entry of the removed organization from the Peasant, Artisan and Noble sets.
	/// </summary>
	private void OnNPCFamilyDiedOrLeft(WorldOrganization worldOrganization) {
		///Remove Peasant UI
		for (int i = 0; i < familyLists[FamilyBookPageType.Peasant].Count; i++) {
			if (familyLists[FamilyBookPageType.Peasant][i].worldOrganization == worldOrganization) {
				Destroy(familyLists[FamilyBookPageType.Peasant][i].gameObject);
				familyLists[FamilyBookPageType.Peasant].RemoveAt(i);
				i--;
			}
		}

		///Remove Artisan UI
		for (int i = 0; i < familyLists[FamilyBookPageType.Artisan].Count; i++) {
			if (familyLists[FamilyBookPageType.Artisan][i].worldOrganization == worldOrganization) {
				Destroy(familyLists[FamilyBookPageType.Artisan][i].gameObject);
				familyLists[FamilyBookPageType.Artisan].RemoveAt(i);
				i--;
			}
		}

		///Remove Noble UI
		for (int i = 0; i < familyLists[FamilyBookPageType.Noble].Count; i++) {
			if (familyLists[FamilyBookPageType.Noble][i].worldOrganization == worldOrganization) {
				Destroy(familyLists[FamilyBookPageType.Noble][i].gameObject);
				familyLists[FamilyBookPageType.Noble].RemoveAt(i);
				i--;
			}
		}
	}

	/// <summary>
	/// Looks only in the Demesne set and stops after removing the first entry that matches the work
	/// group.
	/// </summary>
	private void OnWorkGroupRemoved(WorkGroup workGroup) {
		for (int i = 0; i < familyLists[FamilyBookPageType.Demesne].Count; i++) {
			if (familyLists[FamilyBookPageType.Demesne][i].activeWorkGroup == workGroup) {
				Destroy(familyLists[FamilyBookPageType.Demesne][i].gameObject);
				familyLists[FamilyBookPageType.Demesne].RemoveAt(i);
				return;
			}
		}
	}

}
