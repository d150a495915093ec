/*
 * Displays the floating icon for a zone with its name and, when an owner organization is set, the
 * family's leader portrait, name, profession, size and zone count. SetZone and SetOwner store the
 * zone and the owner. Update rereads the owner's data every frame, so the family info follows
 * changes without further calls. The edit button shows only in the BuildZone player state for a
 * zone that is not selected. It is rechecked on each player state change through a listener added
 * in Start and removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ZoneIconOverlay : MonoBehaviour {
    [Header("Components")]
    public Image zoneIconUI;
    public TMP_Text familyOwnerName;
    public Image familyOwnerPreview;
    public TMP_Text zoneName;
    public GameObject owner;
    public Canvas canvas;
    public RectTransform rectTransform;
    public Zone zone;
    public Button zoneEditButton;

    public GameObject glowHighlight;

    WorldOrganization ownerWorldOrganization;

    [Header("Family Profile")]
    public GameObject infoParentGO;
    public Image ownerProfessionIcon;
    public TMP_Text familySize;
    public TMP_Text zonesOwned;
    public Image zonesOwnedIcon;

    public void Awake() {
        canvas.sortingLayerName = "UI";
        canvas.sortingOrder = 2;
        // Draws in the UI sorting layer at order 2, with the main camera as the canvas camera.
        canvas.worldCamera = Camera.main;
    }
    public void Start() {
        if(PlayerManager.instance != null) {
            PlayerManager.instance.stateMachine.stateChangedEvent.AddListener(OnPlayerStateChange);
            // Called once directly so the button matches the state that was already current before
            // the listener was added.
            OnPlayerStateChange(PlayerManager.instance.stateMachine.currentStateName);
        }
    }
    public void OnPlayerStateChange(PlayerManagerState state) {
        RefreshZoneEditButton();
    }
    public void RefreshZoneEditButton() {
        if (PlayerManager.instance.stateMachine.currentStateName == PlayerManagerState.BuildZone 
            && zone != null && !zone.IsSelected()) {
            zoneEditButton.gameObject.SetActive(true);
        } else {
            zoneEditButton.gameObject.SetActive(false);
        }
    }
    // Setting up related zone icon object
    public void SetZone(Zone zone) {
        zoneIconUI.sprite = zone.GetZoneAsset().zoneIcon;
        this.zone = zone;
        zoneName.text = zone.GetZoneName();
        // Hidden only when no owner has been set yet; an existing owner's display is left as it
        // is.
        if (ownerWorldOrganization == null) {
            owner.SetActive(false);
        }
    }
    public void SetOwner(WorldOrganization worldOrganization) {
        ownerWorldOrganization = worldOrganization;
        if(ownerWorldOrganization == null) {
            owner.SetActive(false);
        } else {
            UpdateFamilyInfo();
            owner.SetActive(true);
        }
    }

    public void Update() {
        UpdateScale();
        UpdateFamilyInfo();
    }

    public void UpdateFamilyInfo() {
        if(ownerWorldOrganization != null) {
            WorldNPC leader = ownerWorldOrganization.GetHeadOfOrganization();

            // With no leader, the portrait becomes fully transparent instead of showing an empty
            // white image.
            familyOwnerPreview.sprite = leader != null ? leader.baseNPC.GetPreviewSprite() : null;
            familyOwnerPreview.color = leader != null ? Color.white : new Color(1, 1, 1, 0);

            familyOwnerName.text = ownerWorldOrganization.GetOrganizationName();

            // Clergy and ruling organizations show only the name and portrait; the profile block
            // is for other families.
            if(!ownerWorldOrganization.IsClergyOrganization() && !ownerWorldOrganization.IsRulingOrganization()) {
                infoParentGO.SetActive(true);

                NPCProfessionName profession = ownerWorldOrganization.GetFamilyProfession();

                // The enum's default value stands for no profession, which hides the icon by
                // making it transparent.
                ownerProfessionIcon.sprite = profession == default(NPCProfessionName) ? null : NPCManager.instance.GetProfessionIcon(profession);
                ownerProfessionIcon.color = profession == default(NPCProfessionName) ? new Color(1, 1, 1, 0) : Color.white;

                familySize.text = ownerWorldOrganization.GetMembers().Count.ToString();
                
                // The owned-zones count needs an active organization and is left out for noble
                // families.
                bool showZonesOwned = ownerWorldOrganization.HasActiveOrganization() && !ownerWorldOrganization.IsNobleFamily();

                zonesOwned.gameObject.SetActive(showZonesOwned);
                zonesOwnedIcon.gameObject.SetActive(showZonesOwned);

                if (showZonesOwned) {
                    zonesOwned.text = ownerWorldOrganization.activeOrganization.GetOwnedZones(true).Count.ToString();
                }
            } else {
                infoParentGO.SetActive(false);
            }
        }else {
            // With no owner, the profile block is hidden as well.
            infoParentGO.SetActive(false);
        }
    }
    public void OnDestroy() {
        if(PlayerManager.instance != null && PlayerManager.instance.stateMachine != null) {
            PlayerManager.instance.stateMachine.stateChangedEvent.RemoveListener(OnPlayerStateChange);
        }
    }
    private void UpdateScale() {
    }
}
