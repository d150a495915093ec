// Stand-in for Unity's UnityEngine.Collider2D, BoxCollider2D, Physics2D, RaycastHit2D and
// LayerMask (Unity is not on this machine): boxes in the xy plane that the physics queries src
// makes (Physics2D.RaycastAll) test for real against every enabled, active collider.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        internal static readonly List<Collider2D> all = new List<Collider2D>();

        protected Collider2D()
        {
            lock (all)
                all.Add(this);
        }

        public Vector2 offset { get; set; }

        /// <summary>The collider's box in world space (position and scale of its transform; rotation is not applied).</summary>
        internal virtual bool GetWorldBox(out Vector2 min, out Vector2 max)
        {
            min = max = Vector2.zero;
            return false;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal override bool GetWorldBox(out Vector2 min, out Vector2 max)
        {
            Vector3 scale = transform.lossyScale;
            Vector3 position = transform.position;
            Vector2 center = new Vector2(position.x + offset.x * scale.x, position.y + offset.y * scale.y);
            Vector2 half = new Vector2(Math.Abs(size.x * scale.x) / 2f, Math.Abs(size.y * scale.y) / 2f);
            min = center - half;
            max = center + half;
            return true;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public static class Physics2D
    {
        /// <summary>
        /// Every collider on the layers of layerMask that the ray from origin along direction
        /// touches within distance, nearest first. A zero direction tests the point origin.
        /// </summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            Collider2D[] colliders;
            lock (Collider2D.all)
            {
                Collider2D.all.RemoveAll(c => !Object.IsAlive(c));
                colliders = Collider2D.all.ToArray();
            }
            Vector2 dir = direction.sqrMagnitude > 0f ? direction.normalized : Vector2.zero;
            var hits = new List<RaycastHit2D>();
            foreach (Collider2D collider in colliders)
            {
                if (collider.gameObject == null || !collider.isActiveAndEnabled || (layerMask & (1 << collider.gameObject.layer)) == 0)
                    continue;
                if (!collider.GetWorldBox(out Vector2 min, out Vector2 max))
                    continue;
                if (RayEntersBox(origin, dir, distance, min, max, out float enter))
                    hits.Add(new RaycastHit2D { collider = collider, point = origin + dir * enter, distance = enter });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        /// <summary>Slab test of the ray against the box; enter is 0 when origin is inside it.</summary>
        static bool RayEntersBox(Vector2 origin, Vector2 dir, float maxDistance, Vector2 min, Vector2 max, out float enter)
        {
            float tMin = 0f, tMax = maxDistance;
            enter = 0f;
            for (int axis = 0; axis < 2; axis++)
            {
                float o = axis == 0 ? origin.x : origin.y;
                float d = axis == 0 ? dir.x : dir.y;
                float lo = axis == 0 ? min.x : min.y;
                float hi = axis == 0 ? max.x : max.y;
                if (d == 0f)
                {
                    if (o < lo || o > hi)
                        return false;
                    continue;
                }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                if (t1 > t2)
                {
                    float t = t1;
                    t1 = t2;
                    t2 = t;
                }
                tMin = Math.Max(tMin, t1);
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax)
                    return false;
            }
            enter = tMin;
            return true;
        }
    }

    public static class LayerMask
    {
        // Unity's built-in layers; the project's own layers (from its settings, not on this
        // machine) get the free user layers from 8 on, in the order they are first named.
        static readonly List<string> layerNames = new List<string>
        {
            "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
        };

        public static int NameToLayer(string layerName)
        {
            lock (layerNames)
            {
                int index = layerNames.IndexOf(layerName);
                if (index >= 0)
                    return index;
                if (layerNames.Count >= 32)
                    return -1;
                layerNames.Add(layerName);
                return layerNames.Count - 1;
            }
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string layerName in layerNames)
            {
                int layer = NameToLayer(layerName);
                if (layer >= 0)
                    mask |= 1 << layer;
            }
            return mask;
        }
    }
}
