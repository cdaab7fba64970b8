// Stand-in for the Unity engine: colliders, CharacterController, Physics queries, LayerMask.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        internal virtual Vector3 LocalCenter { get { return Vector3.zero; } }
        internal virtual Vector3 LocalExtents { get { return Vector3.zero; } }
        internal bool Live { get { return enabled && !destroyed && gameObject.activeInHierarchy; } }

        public Bounds bounds
        {
            get
            {
                Quaternion q = transform.rotation;
                Vector3 e = Vector3.Scale(LocalExtents, transform.lossyScale), ext = Vector3.zero;
                foreach (Vector3 axis in new[] { Vector3.right * e.x, Vector3.up * e.y, Vector3.forward * e.z })
                {
                    Vector3 a = q * axis;
                    ext += new Vector3(Math.Abs(a.x), Math.Abs(a.y), Math.Abs(a.z));
                }
                return new Bounds(transform.TransformPoint(LocalCenter), ext * 2f);
            }
        }
        public Vector3 ClosestPointOnBounds(Vector3 position) { return bounds.ClosestPoint(position); }
        /// <summary>
        /// Box and capsule shapes are tested as the world axis-aligned box from bounds, so rotated
        /// or rounded colliders hit where Unity's exact shapes would not.
        /// </summary>
        internal virtual bool RaycastShape(Ray ray, out float distance) { return bounds.IntersectRay(ray, out distance) && !bounds.Contains(ray.origin); }
        internal virtual bool OverlapsSphere(Vector3 p, float r) { return bounds.SqrDistance(p) <= r * r; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Vector3 LocalCenter { get { return center; } }
        internal override Vector3 LocalExtents { get { return size * 0.5f; } }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override Vector3 LocalCenter { get { return center; } }
        internal override Vector3 LocalExtents { get { return Vector3.one * radius; } }
        float WorldRadius { get { Vector3 s = transform.lossyScale; return radius * Mathf.Max(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)); } }
        internal override bool OverlapsSphere(Vector3 p, float r) { return (p - bounds.center).magnitude <= r + WorldRadius; }
        internal override bool RaycastShape(Ray ray, out float distance)
        {
            Vector3 oc = ray.origin - bounds.center;
            float b = Vector3.Dot(oc, ray.direction), c = oc.sqrMagnitude - WorldRadius * WorldRadius, disc = b * b - c;
            distance = -b - (float)Math.Sqrt(Math.Max(disc, 0f));
            return c > 0f && disc >= 0f && distance >= 0f;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        internal override Vector3 LocalCenter { get { return center; } }
        internal override Vector3 LocalExtents { get { return new Vector3(radius, Math.Max(height * 0.5f, radius), radius); } }
    }

    [Flags]
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public class CharacterController : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public float stepOffset { get; set; } = 0.3f;
        public bool isGrounded { get; private set; }
        public CollisionFlags collisionFlags { get; private set; }
        internal override Vector3 LocalCenter { get { return center; } }
        internal override Vector3 LocalExtents { get { return new Vector3(radius, Math.Max(height * 0.5f, radius), radius); } }

        /// <summary>
        /// Only lifts the controller onto tops it lands on or steps up within stepOffset. Unlike
        /// Unity, it never blocks sideways or upward motion and never reports Sides or Above.
        /// </summary>
        public CollisionFlags Move(Vector3 motion)
        {
            Bounds before = bounds;
            Vector3 start = transform.position;
            transform.position = start + motion;
            Bounds now = bounds;
            isGrounded = false;
            foreach (Collider c in Physics.LiveColliders())
            {
                if (c.isTrigger || c.gameObject == gameObject)
                    continue;
                Bounds o = c.bounds;
                if (now.min.x >= o.max.x || now.max.x <= o.min.x || now.min.z >= o.max.z || now.max.z <= o.min.z)
                    continue;
                float top = o.max.y;
                if (now.min.y <= top + 0.001f && before.min.y + stepOffset >= top)
                {
                    if (now.min.y < top)
                        transform.position += Vector3.up * (top - now.min.y);
                    now = bounds;
                    isGrounded = true;
                }
            }
            collisionFlags = isGrounded ? CollisionFlags.Below : CollisionFlags.None;
            return collisionFlags;
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5, AllLayers = -1;

        internal static IEnumerable<Collider> LiveColliders(int layerMask = AllLayers)
        {
            return GameObject.AllLive.ToArray().Where(g => g.activeInHierarchy && (layerMask & (1 << g.layer)) != 0)
                .SelectMany(g => g.components.OfType<Collider>()).Where(c => c.Live).ToArray();
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
        {
            return LiveColliders(layerMask).Where(c => c.OverlapsSphere(position, radius)).ToArray();
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in LiveColliders(layerMask))
            {
                if (!c.RaycastShape(ray, out float d) || d > maxDistance)
                    continue;
                hits.Add(new RaycastHit { collider = c, point = ray.GetPoint(d), distance = d });
            }
            return hits.ToArray();
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit[] hits = RaycastAll(ray, maxDistance, layerMask);
            hitInfo = hits.OrderBy(h => h.distance).FirstOrDefault();
            return hits.Length > 0;
        }
    }

    [Serializable]
    public struct LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Character" };
        /// <summary>
        /// Only names in this fixed table resolve, and other names give -1. Unity reads the layer
        /// names from the project settings instead.
        /// </summary>
        public static int NameToLayer(string layerName) { return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(names, layerName); }
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
                if (NameToLayer(n) >= 0)
                    mask |= 1 << NameToLayer(n);
            return mask;
        }
    }
}
