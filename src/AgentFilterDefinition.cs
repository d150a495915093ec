/*
 * ScriptableObject asset, created from the Definitions menu, that gives an agent filter its type,
 * icon and UI order through IAgentFilter; flagSprite and noMembersErrorKey are stored on the asset
 * but not returned here.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "AgentFilterDefinition", menuName = "Definitions/Agent Filter")]
public class AgentFilterDefinition : ScriptableObject, IAgentFilter
{
    public AgentFilterType filterType;
    public Sprite icon;
    public int uiOrderID;
    public Sprite flagSprite;
    public string noMembersErrorKey;

    //IAgentFilter

    public Sprite GetFilterIcon()
    {
        return icon;
    }

    public int GetUIOrderID()
    {
        return uiOrderID;
    }

    public AgentFilterType GetAgentFilterType()
    {
        return filterType;
    }
    //END IAgentFilter
}
