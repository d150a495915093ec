/*
 * Describes one notification kind as a ScriptableObject asset: its icons, stacking and seriousness
 * flags, and the kind of context data it carries. OnValidate first takes notificationName from the
 * asset's own name when that name parses as a NotificationName. It then picks defaultContextType
 * from a fixed mapping of names. Finally it turns canShowSource on for the ActiveOrganization,
 * ActiveNPC and Targetable context types.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NotificationDefinition", menuName = "Definitions/NotificationDefinition")]
public class NotificationDefinition : ScriptableObject {
    public NotificationName notificationName;
    public bool stacksByContext = false;
    public bool isSeriousNotification = false;
    public bool showMoreSpecialFunction = false;
    public NotificationContextTypeName defaultContextType;

    public Sprite defaultIcon;
    public Sprite multipleIcon;
    public bool destroyOnSingleTargetRemoval = false;
    public bool canShowSource = false;

    /// <summary>
    /// Called when values in inspector are changed.
    /// </summary>
    public void OnValidate() {
        // This Enum.TryParse overload is case sensitive and also accepts numeric strings; when the
        // asset name does not parse, the name chosen in the inspector is kept.
        if (System.Enum.TryParse(this.name, out NotificationName parsedNotificationName)) {
            this.notificationName = parsedNotificationName;
        }

        //Set proper context types:
        if (this.notificationName == NotificationName.MarketOutOfStock || this.notificationName == NotificationName.EmergencySupply ||
            this.notificationName == NotificationName.MarketSoldOut) {
            // These branches overwrite defaultContextType on every validation, so a context type
            // picked by hand in the inspector never survives; names not listed fall through to
            // Default.
            this.defaultContextType = NotificationContextTypeName.Resource;

        } else if (this.notificationName == NotificationName.ResourceProfitableAgain || this.notificationName == NotificationName.ResourceNotProfitable) {
            this.defaultContextType = NotificationContextTypeName.ResourceCategory;

        } else if (this.notificationName == NotificationName.AnimalDied || this.notificationName == NotificationName.VillagerDied) {
            this.defaultContextType = NotificationContextTypeName.DeathType;

        } else if (this.notificationName == NotificationName.FamilyDeliveryQuestCompleted) {
            this.defaultContextType = NotificationContextTypeName.ResourceDeliveryFamily;

        } else if (this.notificationName == NotificationName.RoyalDeliveryQuestCompleted) {
            this.defaultContextType = NotificationContextTypeName.ResourceDeliveryRoyals;

        } else if (this.notificationName == NotificationName.FavorPointsAdded) {
            this.defaultContextType = NotificationContextTypeName.Favor;

        } else if (this.notificationName == NotificationName.CriminalCaptured || this.notificationName == NotificationName.CriminalActOccured) {
            this.defaultContextType = NotificationContextTypeName.CriminalAct;

        } else if (this.notificationName == NotificationName.RegimentReturnedFromWar || this.notificationName == NotificationName.RegimentDiedFromWar) {
            this.defaultContextType = NotificationContextTypeName.Regiment;
        } else if (this.notificationName == NotificationName.NotEnoughMoneyForConstruction || this.notificationName == NotificationName.CollectIntelligenceFinished ||
          this.notificationName == NotificationName.TooManyTrashpiles)
        {
            this.defaultContextType = NotificationContextTypeName.ActiveOrganization;

        }
        else if (notificationName == NotificationName.VillagerBorn || notificationName == NotificationName.ChildAdopted || notificationName == NotificationName.NobleFamilyArrivedForVisit) {
            defaultContextType = NotificationContextTypeName.WorldOrganization;

        }
        else if (notificationName == NotificationName.TargetInaccessible) {
            defaultContextType = NotificationContextTypeName.Targetable;

        }
        else if (notificationName == NotificationName.RoyalReputationInfluenced) {
            defaultContextType = NotificationContextTypeName.RoyalReputationInfluenced;
        }
        else if (notificationName == NotificationName.NobleFamilyEndedVisit) {
            defaultContextType = NotificationContextTypeName.NobleHosting;
        }
        else if (notificationName == NotificationName.NobleSentDonation) {
            defaultContextType = NotificationContextTypeName.ResourceAmountCollection;
        } else {
            // Any name not matched above ends up here, including one kept from the inspector
            // because the asset name failed to parse.
            this.defaultContextType = NotificationContextTypeName.Default;
        }

        // canShowSource is only ever set to true here and never cleared; for other context types
        // the inspector value is left as it is.
        if (this.defaultContextType == NotificationContextTypeName.ActiveOrganization || this.defaultContextType == NotificationContextTypeName.ActiveNPC ||
            this.defaultContextType == NotificationContextTypeName.Targetable) {
            this.canShowSource = true;
        }
    }
}
