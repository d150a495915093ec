/*
 * Serializable DB item that reserves resources, may have sub-reservers and reports an active
 * organization.
 */
using System.Collections.Generic;
public interface IResourceReserver : IDBItem, ISerializable
{
    bool HasSubReservers();
    List<IResourceReserver> GetSubReservers();
    ActiveOrganization GetActiveOrganization();
}
