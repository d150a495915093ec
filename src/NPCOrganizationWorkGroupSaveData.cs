/*
 * Serializable record that holds a list of work group ids as ints.
 */
using System.Collections.Generic;

[System.Serializable]
public class NPCOrganizationWorkGroupSaveData : ISerializableItem
{
    public List<int> workGroupIDs;
}
