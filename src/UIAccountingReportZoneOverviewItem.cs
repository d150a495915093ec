/*
 * Fills one row of the accounting report's zone overview: icon, name, owner preview and, for owned
 * zones, landlord and clergy tenure icons with a percentage, a fee or salary, or a none label.
 * Awake wires the buttons and sets the products and money tooltips from localized tab names. Init
 * must then be called with a zone before any button is used, since the handlers read the zone
 * field. The products and money buttons switch tabs by invoking the tab buttons' click events and
 * then select the zone or its owner in the report.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIAccountingReportZoneOverviewItem : MonoBehaviour {
    public Zone zone;
    public Image zoneIcon;
    public Button zoneButotn;
    public TMP_Text zoneName;
    public GameObject noOwnerLabel;
    public TMP_Text landlordTenureTypeLabel;
    public UIOnHoverTooltip landlordTenureTypeTooltip;
    public MoneyDisplay landlordSalaryOrFee;
    public Image landlordTenureType;
    public TMP_Text clergyTenureTypeLabel;
    public UIOnHoverTooltip clergyTenureTypeTooltip;
    public MoneyDisplay clergySalaryOrFee;
    public Image clergyTenureType;
    public UIZoneOwnerDisplayItem ownerPreview;
    public Button openTenureButton;
    public Button openProductsButton;
    public Button openMoneyButton;

    public UIAccountingReport accountingReport;

    public UIAccountingReportTabItem resourcesTab;
    public UIAccountingReportTabItem financeTab;

    public Sprite socageTenureIcon;
    public Sprite stewardryTenureIcon;
    public Sprite feefarmTenureIcon;
    public Sprite frankalmoigneTenureIcon;

    public void Awake() {
        openTenureButton.onClick.AddListener(OnOpenTenureClicked);
        openProductsButton.onClick.AddListener(OnOpenProductsClicked);
        openMoneyButton.onClick.AddListener(OnOpenMoneyClicked);

        // Only the first tooltip variant is overwritten, so each tooltip must hold at least one
        // variant.
        openProductsButton.GetComponent<UIOnHoverTooltip>().variants[0].value = LocalizationManager.GetDisplayName(AccountingReportTabName.Products);
        openMoneyButton.GetComponent<UIOnHoverTooltip>().variants[0].value = LocalizationManager.GetDisplayName(AccountingReportTabName.Finances);

        zoneButotn.onClick.AddListener(OnZoneButtonClick);
    }

    public void Init(Zone zone) {
        this.zone = zone;

        zoneIcon.sprite = zone.GetZoneAsset().menuIcon;
        zoneName.text = zone.GetZoneName();
        ownerPreview.SetZone(zone);
        if (zone.IsOwned()) {
            noOwnerLabel.gameObject.SetActive(false);
            landlordTenureType.gameObject.SetActive(true);
            clergyTenureType.gameObject.SetActive(true);
            ZoneTenure.TenureType tenure = zone.GetZoneTenure().GetTenureType();
            // Socage and frankalmoinage show a text label for the landlord, while feefarm and
            // stewardry show money instead; the clergy side shows money only under feefarm and
            // text in every other case.
            landlordTenureTypeLabel.gameObject.SetActive(tenure == ZoneTenure.TenureType.socage || tenure == ZoneTenure.TenureType.frankalmoinage);
            landlordSalaryOrFee.gameObject.SetActive(tenure == ZoneTenure.TenureType.feefarm || tenure == ZoneTenure.TenureType.stewardry);
            clergyTenureTypeLabel.gameObject.SetActive(tenure != ZoneTenure.TenureType.feefarm);
            clergySalaryOrFee.gameObject.SetActive(tenure == ZoneTenure.TenureType.feefarm);
            switch (tenure) {
                case ZoneTenure.TenureType.feefarm:
                    landlordTenureTypeTooltip.variants[0].key = "Tenancy_FF";
                    clergyTenureTypeTooltip.variants[0].key = "Tenancy_FF";
                    landlordTenureType.sprite = feefarmTenureIcon;
                    clergyTenureType.sprite = feefarmTenureIcon;
                    landlordSalaryOrFee.SetMoney(zone.GetZoneTenure().GetFeefarmSeasonalFee());
                    clergySalaryOrFee.SetMoney(zone.GetZoneTenure().GetFeefarmSeasonalClergyFee());
                    break;
                case ZoneTenure.TenureType.frankalmoinage:
                    landlordTenureTypeTooltip.variants[0].key = "Tenancy_FR";
                    clergyTenureTypeTooltip.variants[0].key = "Tenancy_FR";
                    landlordTenureType.sprite = frankalmoigneTenureIcon;
                    clergyTenureType.sprite = frankalmoigneTenureIcon;
                    landlordTenureTypeLabel.text = LocalizationManager.GetUIText("NoneLabelNeuter");
                    clergyTenureTypeLabel.text = LocalizationManager.GetUIText("NoneLabelNeuter");
                    break;
                case ZoneTenure.TenureType.socage:
                    landlordTenureTypeTooltip.variants[0].key = "Tenancy_SC";
                    clergyTenureTypeTooltip.variants[0].key = "Tenancy_SC";
                    landlordTenureType.sprite = socageTenureIcon;
                    clergyTenureType.sprite = socageTenureIcon;
                    // Fractions become whole percents, e.g. 0.125 gives RoundToInt(12.5) = 12,
                    // because halves round to even, so the label reads 12%.
                    landlordTenureTypeLabel.text = Mathf.RoundToInt(zone.GetZoneTenure().GetSocagePercentage() * 100f) + "%";
                    clergyTenureTypeLabel.text = Mathf.RoundToInt(zone.GetZoneTenure().GetSocageClergyPercentage() * 100f) + "%";
                    break;
                case ZoneTenure.TenureType.stewardry:
                    landlordTenureTypeTooltip.variants[0].key = "Tenancy_ST";
                    // Under stewardry the clergy side reuses the frankalmoinage tooltip and icon
                    // and shows the none label.
                    clergyTenureTypeTooltip.variants[0].key = "Tenancy_FR";
                    landlordTenureType.sprite = stewardryTenureIcon;
                    clergyTenureType.sprite = frankalmoigneTenureIcon;
                    landlordSalaryOrFee.SetMoney(zone.GetZoneTenure().GetSewardrySeasonalSalary());
                    clergyTenureTypeLabel.text = LocalizationManager.GetUIText("NoneLabelNeuter");
                    break;
            }

            openMoneyButton.gameObject.SetActive(true);
        } else {
            // Unowned zones hide every tenure element and the money button, leaving only the
            // no-owner label.
            landlordTenureTypeLabel.gameObject.SetActive(false);
            landlordTenureType.gameObject.SetActive(false);
            landlordSalaryOrFee.gameObject.SetActive(false);
            clergyTenureType.gameObject.SetActive(false);
            clergyTenureTypeLabel.gameObject.SetActive(false);
            clergySalaryOrFee.gameObject.SetActive(false);
            noOwnerLabel.gameObject.SetActive(true);
            openMoneyButton.gameObject.SetActive(false);
        }
    }

    public void OnOpenTenureClicked() {
        UIZoneTenure ui = UIManager.instance.InstantiateUIDialogue(UIDialogueName.ZoneTenure, false) as UIZoneTenure;
        ui.Init(zone);
        ui.Open();
    }

    /// <summary>
    /// The tab is switched first by simulating its button click, then the selection is made; owned
    /// zones select the owner family together with this zone.
    /// </summary>
    public void OnOpenProductsClicked() {
        resourcesTab.button.onClick.Invoke();
        if (zone.IsOwned()) {
            accountingReport.SelectFamilyViaContext(zone.GetZoneOwner(), zone);
        } else {
            accountingReport.SelectZoneViaContext(zone);
        }
    }

    public void OnOpenMoneyClicked() {
        financeTab.button.onClick.Invoke();
        // The money button is shown only for owned zones; the zone argument is null, so the owner
        // family is selected without a zone.
        accountingReport.SelectFamilyViaContext(zone.GetZoneOwner(), null);
    }

    public void OnZoneButtonClick() {
        if (zone != null) {
            // The null check covers rows that are clicked before Init has set a zone.
            CameraManager.instance.PanToPosition(zone.zonePivot);
        }
    }
}
