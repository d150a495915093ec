/*
 * Serializable structure behavior that gives UI detail text, refreshes its sprite, is occupied and
 * left by an AIAgent, and reacts to being added to or removed from an organization.
 */
using UnityEngine;

public interface IStructureBehavior : ISerializable
{
    string GetUIBehaviorDetailText();
    void OnDestroy();
    void RefreshSprite();        
    void Occupy(AIAgent AIAGent);
    void Leave(AIAgent AIAgent);
    void InitData();
    void OnAddedToFamily(ActiveOrganization activeOrganization);
    void OnRemovedFromFamily(ActiveOrganization activeOrganization, Zone zone);
}
