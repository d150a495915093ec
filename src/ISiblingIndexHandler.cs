/*
 * Exposes a sibling index together with a Transform.
 */
using UnityEngine;
public interface ISiblingIndexHandler
{
    int GetSiblingIndex();
    Transform GetTransform();
}
