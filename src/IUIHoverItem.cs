/*
 * Hover item that is spawned at an offset inside a UIOnHoverTooltip and can be refreshed
 * afterwards.
 */
using UnityEngine;
public interface IUIHoverItem
{
    void Spawn(Vector2 offset, UIOnHoverTooltip onHoverTooltip);
    void Refresh();
}
