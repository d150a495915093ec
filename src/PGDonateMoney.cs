
/// <summary>
/// Goal of donating a given amount of money (gold, silver and copper coins, counted in copper),
/// optionally to a family with a given profession or to a given type of organization.
/// </summary>
public class PGDonateMoney : PGDonate
{
    /// <summary>
    /// The target is one copper total: gold and silver are converted with Utils and the copper is
    /// added on. Donations are counted as Money, while the resource the tutorial points at is gold
    /// coins if any gold is asked, otherwise silver if any silver is asked, otherwise copper. The
    /// label lists only non-zero coin types, joined by commas. For example, 0 gold, 2 silver and 5
    /// copper read as the donate text, "2 silver, 5 copper", then the recipient. A profession
    /// phrase is used over an organization phrase, and the to-anyone text is used when neither is
    /// given.
    /// </summary>
    public PGDonateMoney(int goldAmount, int silverAmount, int copperAmount, NPCProfessionName toProfession = NPCProfessionName.Undefined, OrganizationType toOrganization= OrganizationType.Undefined) : base(Utils.GetGoldAsCopper(goldAmount)+Utils.GetSilverAsCopper(silverAmount)+copperAmount,
            ResourceName.Money, goldAmount > 0 ? ResourceName.GoldCoins:silverAmount > 0 ? ResourceName.SilverCoins: ResourceName.CopperCoins,
            LocalizationManager.GetUIText("PGDonateMoney") + " " +
                ( goldAmount > 0 ? goldAmount.ToString()+" " + LocalizationManager.GetDisplayName(ResourceName.GoldCoins) : "") + 
                (silverAmount > 0 ? (goldAmount > 0 ? ", " :"") + silverAmount.ToString() + " " + LocalizationManager.GetDisplayName(ResourceName.SilverCoins): "") +
                (copperAmount > 0 ? (goldAmount > 0 || silverAmount > 0 ? ", ":"") + copperAmount.ToString() + " " + LocalizationManager.GetDisplayName(ResourceName.CopperCoins) : "") +" "+
                (toProfession != NPCProfessionName.Undefined ?
                                            LocalizationManager.GetUIText("PGToFamilyWith")+" "+ 
                                            LocalizationManager.GetDisplayNameInstrumental(toProfession)+" "+
                                            LocalizationManager.GetUIText("PGProfession"):
                            toOrganization != OrganizationType.Undefined ?
                                            LocalizationManager.GetUIText("PGToOrganization")+" "+ LocalizationManager.GetDisplayNameDative(toOrganization) :
                            LocalizationManager.GetUIText("PGToAnyone")), toProfession, toOrganization) {
    }
}
