/// <summary>
/// Callback that receives the QuestDeliveryItem to remove.
/// </summary>
public delegate void RemoveQuestDeliveryItem(QuestDeliveryItem item);
