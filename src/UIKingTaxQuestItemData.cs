/// <summary>
/// Wraps a single QuestTypeDelivery reference in one object.
/// </summary>
public class UIKingTaxQuestItemData
{
    public QuestTypeDelivery deliveryQuest;
}
