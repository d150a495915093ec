/*
 * Delivery quest asset that extends the quest type base with a list of difficulty categories, each
 * holding a relationship bonus, a favor bonus and min-max ranges for requested value and requested
 * item count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class DeliveryQuestDifficultyCategory
{
    public float completionRelationshipBonus;
    public int favorBonus;
    public Vector2Int minMaxRequestedValue;
    public Vector2Int minMaxRequestedItems;
}

[CreateAssetMenu(fileName = "QuestTypeDeliveryDefinition", menuName = "QuestTypeDefinitions/QuestTypeDeliveryDefinition")]
public class QuestTypeDeliveryDefinition : QuestTypeDefinition
{
    [Header("Specific")]
    public List<DeliveryQuestDifficultyCategory> difficultyCategories;
}
