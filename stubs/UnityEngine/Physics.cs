// Stand-in for Unity: Physics queries over axis-aligned collider boxes, Collider, BoxCollider,
// RaycastHit, QueryTriggerInteraction and LayerMask (a fixed table of layer names).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Layer names and masks.</summary>
    public struct LayerMask
    {
        private static readonly string[] Names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "effect", "character", "piece", "terrain", "static_solid", "item", "ghost", "character_net",
            "character_ghost", "character_noenv", "vehicle", "Hidden", "", "", "", "",
            "", "", "", "", "", "", "", ""
        };

        /// <summary>Index of the named layer, or -1.</summary>
        public static int NameToLayer(string layerName)
        {
            return Array.IndexOf(Names, layerName);
        }

        /// <summary>Bit mask of the named layers (unknown names are skipped).</summary>
        public static int GetMask(params string[] layerNames)
        {
            var mask = 0;
            foreach (var layerName in layerNames)
            {
                var layer = NameToLayer(layerName);
                if (layer >= 0)
                {
                    mask |= 1 << layer;
                }
            }

            return mask;
        }

        /// <summary>Name of the layer ("" when unnamed).</summary>
        public static string LayerToName(int layer)
        {
            return layer >= 0 && layer < Names.Length ? Names[layer] : "";
        }
    }

    /// <summary>Whether queries hit trigger colliders (there are no triggers here).</summary>
    public enum QueryTriggerInteraction
    {
        Ignore = 1
    }

    /// <summary>A solid shape in the physics world.</summary>
    public abstract class Collider : Component
    {
        /// <summary>World-space axis-aligned box around the shape.</summary>
        public abstract Bounds bounds { get; }
    }

    /// <summary>A box collider, axis-aligned (rotation is not applied).</summary>
    public class BoxCollider : Collider
    {
        /// <summary>Host: centre offset from the transform position.</summary>
        public Vector3 center { get; set; }

        /// <summary>Host: full size of the box.</summary>
        public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);

        /// <summary>The box at transform.position + center.</summary>
        public override Bounds bounds
        {
            get => new Bounds(transform.position + center, size);
        }
    }

    /// <summary>One result of a ray or sweep query.</summary>
    public struct RaycastHit
    {
        /// <summary>The collider hit.</summary>
        public Collider collider { get; internal set; }

        /// <summary>Distance along the ray to the hit (0 when the sweep started inside).</summary>
        public float distance { get; internal set; }
    }

    /// <summary>Ray, sweep and overlap queries against the live colliders' boxes.</summary>
    public static class Physics
    {
        /// <summary>Nearest collider on the mask whose box the ray enters within maxDistance.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            var dir = direction.normalized;
            var found = false;
            foreach (var collider in Colliders(layerMask))
            {
                if (Enter(collider.bounds, origin, dir, out var t) && t > 0f && t <= maxDistance
                    && (!found || t < hitInfo.distance))
                {
                    hitInfo = new RaycastHit { collider = collider, distance = t };
                    found = true;
                }
            }

            return found;
        }

        /// <summary>Sphere sweep (ray against boxes grown by radius); hits by distance, returns the count.</summary>
        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results,
            float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var dir = direction.normalized;
            var grow = new Vector3(radius, radius, radius) * 2f;
            var hits = new List<RaycastHit>();
            foreach (var collider in Colliders(layerMask))
            {
                var box = collider.bounds;
                if (Enter(new Bounds(box.center, box.size + grow), origin, dir, out var t) && t <= maxDistance)
                {
                    hits.Add(new RaycastHit { collider = collider, distance = Math.Max(t, 0f) });
                }
            }

            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            var count = Math.Min(hits.Count, results.Length);
            hits.CopyTo(0, results, 0, count);
            return count;
        }

        /// <summary>Colliders on the mask whose box lies within radius of position; returns the count.</summary>
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction)
        {
            var count = 0;
            foreach (var collider in Colliders(layerMask))
            {
                var box = collider.bounds;
                var min = box.min;
                var max = box.max;
                var nearest = new Vector3(Math.Clamp(position.x, min.x, max.x), Math.Clamp(position.y, min.y, max.y),
                    Math.Clamp(position.z, min.z, max.z));
                if (count < results.Length && (nearest - position).sqrMagnitude <= radius * radius)
                {
                    results[count++] = collider;
                }
            }

            return count;
        }

        /// <summary>Live colliders on active GameObjects whose layer is in the mask.</summary>
        private static IEnumerable<Collider> Colliders(int layerMask)
        {
            foreach (var obj in Object.Live.ToArray())
            {
                if (obj is Collider collider && collider.gameObject != null && collider.gameObject.activeInHierarchy
                    && (layerMask & (1 << collider.gameObject.layer)) != 0)
                {
                    yield return collider;
                }
            }
        }

        /// <summary>Slab test: where the ray enters the box (negative when it starts inside).</summary>
        private static bool Enter(Bounds box, Vector3 origin, Vector3 dir, out float enter)
        {
            var min = box.min;
            var max = box.max;
            float[] o = { origin.x, origin.y, origin.z }, d = { dir.x, dir.y, dir.z };
            float[] lo = { min.x, min.y, min.z }, hi = { max.x, max.y, max.z };
            enter = float.NegativeInfinity;
            var exit = float.PositiveInfinity;
            for (var i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i])
                    {
                        return false;
                    }

                    continue;
                }

                var t1 = (lo[i] - o[i]) / d[i];
                var t2 = (hi[i] - o[i]) / d[i];
                enter = Math.Max(enter, Math.Min(t1, t2));
                exit = Math.Min(exit, Math.Max(t1, t2));
            }

            return enter <= exit && exit >= 0f;
        }
    }
}
