// Part of the stand-in of the Unity engine: rigid bodies, axis-aligned box colliders, raycasts, triggers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }

    public class Rigidbody : Component
    {
        public float mass = 1, drag, angularDrag = 0.05f;
        public Vector3 velocity, angularVelocity, centerOfMass;
        public bool isKinematic, useGravity = true;
        public RigidbodyInterpolation interpolation;
        public CollisionDetectionMode collisionDetectionMode;
        internal Vector3 force, torque;
        public void AddForce(Vector3 f) { force += f; }
        public void AddTorque(Vector3 t) { torque += t; }
        public void AddForceAtPosition(Vector3 f, Vector3 p) { force += f; torque += Vector3.Cross(p - transform.TransformPoint(centerOfMass), f); }
    }

    public class Collider : Component
    {
        public bool enabled = true, isTrigger;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        internal virtual void Local(out Vector3 c, out Vector3 e) { c = e = Vector3.zero; }
        /// <summary>
        /// Every collider, capsules and meshes included, is reduced to the world axis-aligned box
        /// around its eight transformed local corners. Overlaps, raycasts and sphere checks are
        /// therefore box tests, unlike Unity's exact shapes.
        /// </summary>
        internal void Box(out Vector3 lo, out Vector3 hi)
        {
            Local(out var c, out var e);
            lo = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue); hi = -lo;
            for (int i = 0; i < 8; i++)
            {
                var p = transform.TransformPoint(c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z));
                lo = new Vector3(Math.Min(lo.x, p.x), Math.Min(lo.y, p.y), Math.Min(lo.z, p.z));
                hi = new Vector3(Math.Max(hi.x, p.x), Math.Max(hi.y, p.y), Math.Max(hi.z, p.z));
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = new Vector3(1, 1, 1);
        internal override void Local(out Vector3 c, out Vector3 e) { c = center; e = size * 0.5f; }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f, height = 2;
        public int direction = 1;
        internal override void Local(out Vector3 c, out Vector3 e)
        {
            float h = Math.Max(height * 0.5f, radius);
            c = center; e = new Vector3(direction == 0 ? h : radius, direction == 1 ? h : radius, direction == 2 ? h : radius);
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        internal override void Local(out Vector3 c, out Vector3 e)
        {
            if (sharedMesh == null) { base.Local(out c, out e); return; }
            c = sharedMesh.bounds.center; e = sharedMesh.bounds.extents;
        }
    }

    public struct ContactPoint { public Vector3 point, normal; }

    public class Collision
    {
        public Vector3 impulse, relativeVelocity;
        public ContactPoint[] contacts;
        public Collider collider;
        public Rigidbody rigidbody;
        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider.gameObject;
        public Transform transform => gameObject.transform;
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        public Transform transform => collider?.transform;
        public Rigidbody rigidbody => collider?.attachedRigidbody;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        /// <summary>
        /// Gravity is fixed and read-only here, while Unity's Physics.gravity can be set.
        /// </summary>
        public static Vector3 gravity => new Vector3(0, -9.81f, 0);
        const float Friction = 0.4f;
        static HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>(), triggers = new HashSet<(Collider, Collider)>();

        internal static void Reset() { contacts.Clear(); triggers.Clear(); }

        static float A(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;
        static Vector3 U(int i, float s) => new Vector3(i == 0 ? s : 0, i == 1 ? s : 0, i == 2 ? s : 0);

        static void Send(Collider c, string m, object arg)
        {
            c.gameObject.Send(m, arg);
            var r = c.attachedRigidbody;
            if (r != null && r.gameObject != c.gameObject) r.gameObject.Send(m, arg);
        }

        static bool Overlap(Collider a, Collider b)
        {
            a.Box(out var al, out var ah); b.Box(out var bl, out var bh);
            return al.x < bh.x && bl.x < ah.x && al.y < bh.y && bl.y < ah.y && al.z < bh.z && bl.z < ah.z;
        }

        internal static void Step(float dt)
        {
            var all = new List<(Collider c, Rigidbody r)>();
            foreach (var c in Object.Live<Collider>()) all.Add((c, c.attachedRigidbody));
            var nc = new HashSet<(Collider, Collider)>(); var nt = new HashSet<(Collider, Collider)>();
            foreach (var rb in Object.Live<Rigidbody>())
            {
                var t = rb.transform;
                if (!rb.isKinematic)
                {
                    rb.velocity += (rb.force / rb.mass + (rb.useGravity ? gravity : Vector3.zero)) * dt;
                    rb.velocity *= Mathf.Clamp01(1 - rb.drag * dt);
                    // Angular acceleration is torque divided by mass, with no inertia tensor,
                    // unlike Unity.
                    rb.angularVelocity += rb.torque / rb.mass * dt;
                    rb.angularVelocity *= Mathf.Clamp01(1 - rb.angularDrag * dt);
                    t.position += rb.velocity * dt;
                    float w = rb.angularVelocity.magnitude;
                    if (w > 0) t.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, rb.angularVelocity / w) * t.rotation;
                }
                rb.force = rb.torque = Vector3.zero;
                foreach (var (c, cr) in all)
                {
                    if (!c.enabled || c.isTrigger || cr != rb) continue;
                    foreach (var (s, sr) in all)
                    {
                        if (!s.enabled || sr == rb || !Overlap(c, s)) continue;
                        if (s.isTrigger)
                        {
                            if (nt.Add((c, s)) && !triggers.Contains((c, s))) { Send(s, "OnTriggerEnter", c); Send(c, "OnTriggerEnter", s); }
                            continue;
                        }
                        // Contacts are resolved only between a dynamic body and a static or
                        // kinematic collider. Two dynamic bodies pass through each other and get
                        // no collision messages, unlike Unity.
                        if (rb.isKinematic || sr != null && !sr.isKinematic) continue;
                        c.Box(out var cl, out var ch); s.Box(out var sl, out var sh);
                        int ax = 0; float pen = float.MaxValue, sign = 1;
                        for (int i = 0; i < 3; i++)
                        {
                            float up = A(sh, i) - A(cl, i), down = A(ch, i) - A(sl, i);
                            if (up < pen) { pen = up; ax = i; sign = 1; }
                            if (down < pen) { pen = down; ax = i; sign = -1; }
                        }
                        var n = U(ax, sign);
                        var point = (new Vector3(Math.Max(cl.x, sl.x), Math.Max(cl.y, sl.y), Math.Max(cl.z, sl.z)) + new Vector3(Math.Min(ch.x, sh.x), Math.Min(ch.y, sh.y), Math.Min(ch.z, sh.z))) * 0.5f;
                        t.position += n * pen;
                        var v0 = rb.velocity;
                        float vn = Vector3.Dot(v0, n);
                        var imp = Vector3.zero;
                        if (vn < 0)
                        {
                            if (ax == 1 && sign > 0) rb.angularVelocity = new Vector3(0, rb.angularVelocity.y, 0);
                            rb.velocity -= n * vn;
                            imp = n * (-vn * rb.mass);
                            var slide = rb.velocity - n * Vector3.Dot(rb.velocity, n);
                            rb.velocity -= slide.magnitude > -vn * Friction ? slide.normalized * (-vn * Friction) : slide;
                        }
                        string m = contacts.Contains((c, s)) ? "OnCollisionStay" : "OnCollisionEnter";
                        nc.Add((c, s));
                        Send(c, m, new Collision { impulse = imp, relativeVelocity = -v0, collider = s, rigidbody = sr, contacts = new[] { new ContactPoint { point = point, normal = n } } });
                        Send(s, m, new Collision { impulse = imp, relativeVelocity = v0, collider = c, rigidbody = rb, contacts = new[] { new ContactPoint { point = point, normal = -n } } });
                    }
                }
            }
            // OnCollisionExit and OnTriggerExit are never sent; pairs that stop touching are
            // simply dropped from the sets.
            contacts = nc; triggers = nt;
        }

        public static bool Raycast(Ray ray, out RaycastHit hit) => Raycast(ray.origin, ray.direction, out hit);

        public static bool Raycast(Vector3 o, Vector3 d, out RaycastHit hit, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hit = default; d = d.normalized; bool any = false;
            foreach (var c in Object.Live<Collider>())
            {
                if (!c.enabled || (layerMask & 1 << c.gameObject.layer) == 0) continue;
                c.Box(out var lo, out var hi);
                float tn = float.NegativeInfinity, tf = float.PositiveInfinity; int ax = -1;
                for (int i = 0; i < 3; i++)
                {
                    float oi = A(o, i), di = A(d, i), l = A(lo, i), h = A(hi, i);
                    if (di == 0) { if (oi < l || oi > h) tf = -1; continue; }
                    float t1 = (l - oi) / di, t2 = (h - oi) / di;
                    if (t1 > t2) { var x = t1; t1 = t2; t2 = x; }
                    if (t1 > tn) { tn = t1; ax = i; }
                    tf = Math.Min(tf, t2);
                }
                if (tn < 0 || tn > tf || tn > maxDistance || any && tn >= hit.distance) continue;
                hit = new RaycastHit { point = o + d * tn, normal = U(ax, -Math.Sign(A(d, ax))), distance = tn, collider = c };
                any = true;
            }
            return any;
        }

        public static bool CheckSphere(Vector3 p, float radius, int layerMask = DefaultRaycastLayers)
        {
            if (radius < 0) return false;
            foreach (var c in Object.Live<Collider>())
            {
                if (!c.enabled || (layerMask & 1 << c.gameObject.layer) == 0) continue;
                c.Box(out var lo, out var hi);
                var q = new Vector3(Mathf.Clamp(p.x, lo.x, hi.x), Mathf.Clamp(p.y, lo.y, hi.y), Mathf.Clamp(p.z, lo.z, hi.z));
                if ((q - p).sqrMagnitude <= radius * radius) return true;
            }
            return false;
        }
    }
}
