/*
 * Scriptable asset base that only records which QuestTypeName a quest type asset stands for.
 */
using UnityEngine;

public class QuestTypeDefinition : ScriptableObject
{
    public QuestTypeName questTypeName;
}
