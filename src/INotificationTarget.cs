/*
 * Notification target that is both a DB item and serializable, and gives a grid position and a
 * selectable.
 */
using UnityEngine;
public interface INotificationTarget : IDBItem, ISerializable
{
    Vector3Int GetNotificationPosition();
    ISelectable GetSelectableFromTarget();
}
