/*
 * Agent filter exposing an icon, a UI sort order and its filter kind.
 */
using UnityEngine;
using UnityEngine.UI;

public interface IAgentFilter
{
    Sprite GetFilterIcon();
    int GetUIOrderID();
    AgentFilterType GetAgentFilterType();
}
