// Stand-in for the Unity engine: rigidbodies, colliders, layers and physics queries.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }
    [Flags]
    public enum RigidbodyConstraints { None = 0, FreezePosition = 14, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezeRotation = 112, FreezeAll = 126 }
    public enum PhysicsMaterialCombine { Average, Minimum, Multiply, Maximum }

    public class PhysicsMaterial : Object
    {
        public float dynamicFriction = 0.6f, staticFriction = 0.6f, bounciness;
        public PhysicsMaterialCombine frictionCombine;
        public PhysicsMaterial(string name) { this.name = name; }
    }

    public struct LayerMask
    {
        private static readonly string[] names = new string[32];
        static LayerMask()
        {
            // These layer names are fixed in the stub; in Unity the user layers are named in the
            // project's settings, so any layer name not listed here gives -1 from NameToLayer and
            // adds no bit in GetMask.
            string[] known = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Terrain", "Prop", "Player", "Interactable", "Item" };
            Array.Copy(known, names, known.Length);
            names[29] = "LocalHidden";
        }

        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };

        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? names[layer] ?? "" : "";
        public static int NameToLayer(string name) => string.IsNullOrEmpty(name) ? -1 : Array.IndexOf(names, name);
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames)
            {
                int l = NameToLayer(n);
                if (l >= 0) mask |= 1 << l;
            }
            return mask;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
    }

    public struct ContactPoint
    {
        public Vector3 normal;
    }

    public class Collision
    {
        internal ContactPoint contact;
        public Vector3 relativeVelocity { get; internal set; }
        public Collider collider { get; internal set; }
        /// <summary>
        /// The index is ignored and the single stored contact is always returned, unlike Unity,
        /// which returns the contact at that index out of all the collision's contacts.
        /// </summary>
        public ContactPoint GetContact(int index) => contact;
    }

    public class Rigidbody : Component
    {
        internal Vector3 force, accel;
        private Vector3 vel, angVel;

        public Vector3 linearVelocity { get { return vel; } set { vel = value; } }
        public Vector3 angularVelocity { get { return angVel; } set { angVel = value; } }
        public float mass { get; set; } = 1f;
        public float angularDrag { get; set; } = 0.05f;
        public float maxAngularVelocity { get; set; } = 7f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public bool detectCollisions { get; set; } = true;
        /// <summary>
        /// Any one frozen rotation axis makes this true, and through Integrate and AddTorque that
        /// stops all rotation; Unity freezes only the flagged axes. Setting it false clears all
        /// three rotation bits.
        /// </summary>
        public bool freezeRotation { get { return (constraints & RigidbodyConstraints.FreezeRotation) != 0; } set { constraints = value ? constraints | RigidbodyConstraints.FreezeRotation : constraints & ~RigidbodyConstraints.FreezeRotation; } }
        public RigidbodyConstraints constraints { get; set; }
        /// <summary>
        /// Both are stored only: Integrate and Simulate never read them, whereas Unity uses them
        /// for smoothing between steps and for continuous collision detection.
        /// </summary>
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }

        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

        public void AddForce(Vector3 f, ForceMode mode)
        {
            if (isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: force += f; break;
                case ForceMode.Acceleration: accel += f; break;
                case ForceMode.Impulse: vel += f / Mathf.Max(mass, 1e-4f); break;
                case ForceMode.VelocityChange: vel += f; break;
            }
        }
        public void AddTorque(Vector3 t, ForceMode mode)
        {
            if (isKinematic || freezeRotation) return;
            // Torque is divided by mass as if every body had unit inertia, and Force and
            // Acceleration are spread over one fixed step; Unity divides by the body's inertia
            // tensor. Example: mass 2, fixedDeltaTime 0.02, Force mode, torque (0, 10, 0) adds 10
            // × 0.02 / 2 = (0, 0.1, 0) rad/s.
            float k = mode == ForceMode.Force ? Time.fixedDeltaTime / Mathf.Max(mass, 1e-4f)
                : mode == ForceMode.Impulse ? 1f / Mathf.Max(mass, 1e-4f)
                : mode == ForceMode.Acceleration ? Time.fixedDeltaTime : 1f;
            angVel += t * k;
        }
        // One integration step: forces, gravity and drag, then the move.
        internal void Integrate(float dt)
        {
            if (isKinematic) { force = accel = Vector3.zero; return; }
            vel += (force / Mathf.Max(mass, 1e-4f) + accel + (useGravity ? Physics.gravity : Vector3.zero)) * dt;
            force = accel = Vector3.zero;
            // Any frozen position bit zeroes the whole velocity, so freezing X alone also stops
            // movement along Y and Z; Unity freezes each flagged axis on its own.
            if ((constraints & RigidbodyConstraints.FreezePosition) != 0) vel = Vector3.zero;
            transform.position += vel * dt;
            if (freezeRotation) { angVel = Vector3.zero; return; }
            angVel *= Mathf.Clamp01(1f - angularDrag * dt);
            angVel = Vector3.ClampMagnitude(angVel, maxAngularVelocity);
            float w = angVel.magnitude;
            if (w > 1e-5f) transform.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angVel / w) * transform.rotation;
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public PhysicsMaterial sharedMaterial { get; set; }
        public Rigidbody attachedRigidbody => gameObject.GetComponentInParent<Rigidbody>(true);
        public Bounds bounds => Shape.Of(this).Bounds();
        public Vector3 ClosestPoint(Vector3 position) => Shape.Of(this).Closest(position);
        public Vector3 ClosestPointOnBounds(Vector3 position) => bounds.ClosestPoint(position);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    /// <summary>
    /// Sphere and capsule colliders here have no center and always sit at the transform's position,
    /// unlike Unity's, which can be offset by a center property.
    /// </summary>
    public class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
    }

    public class CapsuleCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
    }

    // Treated as the box around its mesh.
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }
    }

    // A collider in world space: a core (point, segment or box) grown by a radius.
    internal struct Shape
    {
        public int kind; // 0 point/segment, 1 box
        public Vector3 a, b; // segment ends (a == b for a point); box centre in a
        public Quaternion rot;
        public Vector3 half;
        public float radius;

        public static Shape Point(Vector3 p, float r) => new Shape { a = p, b = p, radius = r, rot = Quaternion.identity };
        public static Shape Segment(Vector3 p0, Vector3 p1, float r) => new Shape { a = p0, b = p1, radius = r, rot = Quaternion.identity };
        public static Shape Box(Vector3 c, Vector3 half, Quaternion rot) => new Shape { kind = 1, a = c, b = c, half = half, rot = rot };

        public static Shape Of(Collider c)
        {
            var t = c.transform;
            var s = t.lossyScale;
            s = new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
            switch (c)
            {
                case BoxCollider box:
                    return Box(t.TransformPoint(box.center), Vector3.Scale(box.size, s) * 0.5f, t.rotation);
                case SphereCollider sph:
                    return Point(t.position, sph.radius * Mathf.Max(s.x, Mathf.Max(s.y, s.z)));
                case CapsuleCollider cap:
                {
                    int d = Mathf.Clamp(cap.direction, 0, 2);
                    float along = d == 0 ? s.x : d == 1 ? s.y : s.z;
                    float across = d == 0 ? Mathf.Max(s.y, s.z) : d == 1 ? Mathf.Max(s.x, s.z) : Mathf.Max(s.x, s.y);
                    float r = cap.radius * across;
                    float halfLen = Mathf.Max(0f, cap.height * along * 0.5f - r);
                    var axis = t.rotation * (d == 0 ? Vector3.right : d == 1 ? Vector3.up : Vector3.forward);
                    var centre = t.position;
                    return Segment(centre - axis * halfLen, centre + axis * halfLen, r);
                }
                case MeshCollider mc:
                {
                    var mb = mc.sharedMesh != null ? mc.sharedMesh.bounds : new Bounds(Vector3.zero, new Vector3(1f, 0.01f, 1f));
                    return Box(t.TransformPoint(mb.center), Vector3.Max(Vector3.Scale(mb.size, s) * 0.5f, Vector3.one * 0.005f), t.rotation);
                }
            }
            return Point(t.position, 0f);
        }

        public Vector3 Support(Vector3 d)
        {
            if (kind == 1)
            {
                var l = Quaternion.Inverse(rot) * d;
                return a + rot * new Vector3(l.x >= 0 ? half.x : -half.x, l.y >= 0 ? half.y : -half.y, l.z >= 0 ? half.z : -half.z);
            }
            return Vector3.Dot(b - a, d) > 0f ? b : a;
        }

        public Bounds Bounds()
        {
            if (kind == 1)
            {
                var ex = Vector3.zero;
                for (int i = 0; i < 3; i++)
                {
                    var axis = rot * (i == 0 ? Vector3.right : i == 1 ? Vector3.up : Vector3.forward) * half[i];
                    ex += new Vector3(Mathf.Abs(axis.x), Mathf.Abs(axis.y), Mathf.Abs(axis.z));
                }
                return new Bounds(a, ex * 2f);
            }
            var bb = new Bounds(a, Vector3.one * radius * 2f);
            bb.Encapsulate(new Bounds(b, Vector3.one * radius * 2f));
            return bb;
        }

        public Vector3 Closest(Vector3 p)
        {
            if (kind == 1)
            {
                var l = Quaternion.Inverse(rot) * (p - a);
                var c = new Vector3(Mathf.Clamp(l.x, -half.x, half.x), Mathf.Clamp(l.y, -half.y, half.y), Mathf.Clamp(l.z, -half.z, half.z));
                return a + rot * c;
            }
            var q = Geometry.ClosestOnSegment(a, b, p);
            var d = p - q;
            return d.magnitude <= radius ? p : q + d.normalized * radius;
        }

        // Ray against the shape; a ray that starts inside does not hit, as in Unity.
        public bool Ray(Vector3 o, Vector3 d, float max, out float dist, out Vector3 normal)
        {
            dist = 0f;
            normal = Vector3.zero;
            if (kind == 1)
            {
                var inv = Quaternion.Inverse(rot);
                var lo = inv * (o - a);
                var ld = inv * d;
                float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
                int axis = -1;
                float sign = 0f;
                for (int i = 0; i < 3; i++)
                {
                    if (Mathf.Abs(ld[i]) < 1e-9f)
                    {
                        if (lo[i] < -half[i] || lo[i] > half[i]) return false;
                        continue;
                    }
                    float t1 = (-half[i] - lo[i]) / ld[i], t2 = (half[i] - lo[i]) / ld[i];
                    float s = -1f;
                    if (t1 > t2) { var tmp = t1; t1 = t2; t2 = tmp; s = 1f; }
                    if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
                    if (t2 < tmax) tmax = t2;
                    if (tmin > tmax) return false;
                }
                if (axis < 0 || tmin < 0f || tmin > max) return false;
                var n = Vector3.zero;
                n[axis] = sign;
                dist = tmin;
                normal = rot * n;
                return true;
            }
            // Segment core: the nearest of the cylinder and the two end spheres.
            float best = float.PositiveInfinity;
            if (SphereRay(a, o, d, out float ts)) best = ts;
            if (SphereRay(b, o, d, out ts) && ts < best) best = ts;
            var axisV = b - a;
            float len = axisV.magnitude;
            if (len > 1e-6f)
            {
                var u = axisV / len;
                var dp = d - u * Vector3.Dot(d, u);
                var op = (o - a) - u * Vector3.Dot(o - a, u);
                float qa = Vector3.Dot(dp, dp), qb = 2f * Vector3.Dot(dp, op), qc = Vector3.Dot(op, op) - radius * radius;
                float disc = qb * qb - 4f * qa * qc;
                if (qa > 1e-9f && disc >= 0f && qc > 0f)
                {
                    float t = (-qb - Mathf.Sqrt(disc)) / (2f * qa);
                    float along = Vector3.Dot(o + d * t - a, u);
                    if (t >= 0f && along >= 0f && along <= len && t < best) best = t;
                }
            }
            if (best > max || float.IsInfinity(best)) return false;
            if ((Closest(o) - o).sqrMagnitude < 1e-10f) return false;
            dist = best;
            var hp = o + d * best;
            normal = (hp - Geometry.ClosestOnSegment(a, b, hp)).normalized;
            return true;
        }

        private bool SphereRay(Vector3 c, Vector3 o, Vector3 d, out float t)
        {
            t = 0f;
            var m = o - c;
            float bq = Vector3.Dot(m, d), cq = Vector3.Dot(m, m) - radius * radius;
            if (cq <= 0f) return false;
            float disc = bq * bq - cq;
            if (disc < 0f || bq > 0f) return false;
            t = -bq - Mathf.Sqrt(disc);
            return t >= 0f;
        }

        public Shape Moved(Vector3 offset)
        {
            var s = this;
            s.a += offset;
            s.b += offset;
            return s;
        }
    }

    internal static class Geometry
    {
        public static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            var ab = b - a;
            float l = ab.sqrMagnitude;
            if (l < 1e-12f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l);
        }

        // Distance between the cores of two shapes (radii left out), with the closest points.
        public static float CoreDistance(Shape s1, Shape s2, out Vector3 p1, out Vector3 p2)
        {
            if (s1.kind == 1 && s2.kind == 1) return Gjk(s1, s2, out p1, out p2);
            if (s2.kind == 1) return SegmentBox(s1.a, s1.b, s2, out p1, out p2);
            if (s1.kind == 1) return SegmentBox(s2.a, s2.b, s1, out p2, out p1);
            SegmentSegment(s1.a, s1.b, s2.a, s2.b, out p1, out p2);
            return (p1 - p2).magnitude;
        }

        // The distance to a box along a segment is convex, so a ternary search finds its minimum.
        private static float SegmentBox(Vector3 a, Vector3 b, Shape box, out Vector3 p1, out Vector3 p2)
        {
            float lo = 0f, hi = 1f;
            if ((b - a).sqrMagnitude > 1e-10f)
                for (int i = 0; i < 40; i++)
                {
                    float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
                    var q1 = Vector3.Lerp(a, b, m1);
                    var q2 = Vector3.Lerp(a, b, m2);
                    if ((box.Closest(q1) - q1).sqrMagnitude <= (box.Closest(q2) - q2).sqrMagnitude) hi = m2; else lo = m1;
                }
            p1 = Vector3.Lerp(a, b, (lo + hi) * 0.5f);
            p2 = box.Closest(p1);
            return (p1 - p2).magnitude;
        }

        private static void SegmentSegment(Vector3 p, Vector3 q, Vector3 r, Vector3 t, out Vector3 c1, out Vector3 c2)
        {
            Vector3 d1 = q - p, d2 = t - r, w = p - r;
            float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, w);
            float s, u;
            if (a <= 1e-10f && e <= 1e-10f) { c1 = p; c2 = r; return; }
            if (a <= 1e-10f) { s = 0f; u = Mathf.Clamp01(f / e); }
            else
            {
                float c = Vector3.Dot(d1, w);
                if (e <= 1e-10f) { u = 0f; s = Mathf.Clamp01(-c / a); }
                else
                {
                    float bb = Vector3.Dot(d1, d2), denom = a * e - bb * bb;
                    s = denom > 1e-10f ? Mathf.Clamp01((bb * f - c * e) / denom) : 0f;
                    u = (bb * s + f) / e;
                    if (u < 0f) { u = 0f; s = Mathf.Clamp01(-c / a); }
                    else if (u > 1f) { u = 1f; s = Mathf.Clamp01((bb - c) / a); }
                }
            }
            c1 = p + d1 * s;
            c2 = r + d2 * u;
        }

        // Two boxes: GJK on their Minkowski difference.
        private static float Gjk(Shape s1, Shape s2, out Vector3 p1, out Vector3 p2)
        {
            var w = new Vector3[4];
            var wa = new Vector3[4];
            var wb = new Vector3[4];
            int n = 0;
            var v = s1.a - s2.a;
            if (v.sqrMagnitude < 1e-12f) v = Vector3.up;
            p1 = s1.a;
            p2 = s2.a;
            var lambda = new float[4];
            for (int iter = 0; iter < 40; iter++)
            {
                var sa = s1.Support(-v);
                var sb = s2.Support(v);
                var sw = sa - sb;
                float vv = v.sqrMagnitude;
                if (n > 0 && vv - Vector3.Dot(v, sw) <= 1e-6f * Mathf.Max(vv, 1e-6f)) break;
                bool dup = false;
                for (int i = 0; i < n; i++) if ((w[i] - sw).sqrMagnitude < 1e-12f) dup = true;
                if (dup) break;
                w[n] = sw; wa[n] = sa; wb[n] = sb; n++;
                v = Closest(w, wa, wb, ref n, lambda);
                if (n == 4 || v.sqrMagnitude < 1e-12f) { n = 4; break; }
            }
            if (n == 4) { ComputePoints(wa, wb, lambda, 4, out p1, out p2); p1 = p2; return 0f; }
            ComputePoints(wa, wb, lambda, n, out p1, out p2);
            return (p1 - p2).magnitude;
        }

        private static void ComputePoints(Vector3[] wa, Vector3[] wb, float[] lambda, int n, out Vector3 p1, out Vector3 p2)
        {
            p1 = p2 = Vector3.zero;
            for (int i = 0; i < n; i++) { p1 += wa[i] * lambda[i]; p2 += wb[i] * lambda[i]; }
        }

        // The point of the simplex nearest the origin; the simplex is cut down to the vertices that carry it.
        private static Vector3 Closest(Vector3[] w, Vector3[] wa, Vector3[] wb, ref int n, float[] lambda)
        {
            if (n == 1) { lambda[0] = 1f; return w[0]; }
            if (n == 2)
            {
                var ab = w[1] - w[0];
                float t = Mathf.Clamp01(-Vector3.Dot(w[0], ab) / Mathf.Max(ab.sqrMagnitude, 1e-12f));
                if (t <= 0f) { n = 1; lambda[0] = 1f; return w[0]; }
                if (t >= 1f) { Keep(w, wa, wb, ref n, lambda, 1); lambda[0] = 1f; return w[0]; }
                lambda[0] = 1f - t; lambda[1] = t;
                return w[0] + ab * t;
            }
            if (n == 3) return Triangle(w, wa, wb, ref n, lambda, 0, 1, 2);
            // Tetrahedron: the origin inside means overlap, otherwise the nearest face outside.
            int[][] faces = { new[] { 0, 1, 2, 3 }, new[] { 0, 1, 3, 2 }, new[] { 0, 2, 3, 1 }, new[] { 1, 2, 3, 0 } };
            float best = float.PositiveInfinity;
            Vector3 bestV = Vector3.zero;
            int[] bestF = null;
            bool inside = true;
            foreach (var f in faces)
            {
                var nrm = Vector3.Cross(w[f[1]] - w[f[0]], w[f[2]] - w[f[0]]);
                float so = Vector3.Dot(-w[f[0]], nrm), sd = Vector3.Dot(w[f[3]] - w[f[0]], nrm);
                // A flat tetrahedron holds nothing: every face then counts as facing the origin.
                if (so * sd > 0f && Mathf.Abs(sd) > 1e-9f) continue;
                inside = false;
                var tw = new[] { w[f[0]], w[f[1]], w[f[2]] };
                var ta = new[] { wa[f[0]], wa[f[1]], wa[f[2]] };
                var tb = new[] { wb[f[0]], wb[f[1]], wb[f[2]] };
                int tn = 3;
                var tl = new float[4];
                var pv = Triangle(tw, ta, tb, ref tn, tl, 0, 1, 2);
                if (pv.sqrMagnitude < best) { best = pv.sqrMagnitude; bestV = pv; bestF = f; }
            }
            if (inside) { for (int i = 0; i < 4; i++) lambda[i] = 0.25f; return Vector3.zero; }
            var nw = new[] { w[bestF[0]], w[bestF[1]], w[bestF[2]], Vector3.zero };
            var na = new[] { wa[bestF[0]], wa[bestF[1]], wa[bestF[2]], Vector3.zero };
            var nb = new[] { wb[bestF[0]], wb[bestF[1]], wb[bestF[2]], Vector3.zero };
            Array.Copy(nw, w, 4); Array.Copy(na, wa, 4); Array.Copy(nb, wb, 4);
            n = 3;
            return Triangle(w, wa, wb, ref n, lambda, 0, 1, 2);
        }

        private static void Keep(Vector3[] w, Vector3[] wa, Vector3[] wb, ref int n, float[] lambda, params int[] idx)
        {
            var tw = new Vector3[idx.Length]; var ta = new Vector3[idx.Length]; var tb = new Vector3[idx.Length];
            for (int i = 0; i < idx.Length; i++) { tw[i] = w[idx[i]]; ta[i] = wa[idx[i]]; tb[i] = wb[idx[i]]; }
            for (int i = 0; i < idx.Length; i++) { w[i] = tw[i]; wa[i] = ta[i]; wb[i] = tb[i]; }
            n = idx.Length;
        }

        // Nearest point of triangle (i0, i1, i2) to the origin by Voronoi regions.
        private static Vector3 Triangle(Vector3[] w, Vector3[] wa, Vector3[] wb, ref int n, float[] lambda, int i0, int i1, int i2)
        {
            Vector3 a = w[i0], b = w[i1], c = w[i2], p = Vector3.zero;
            var ab = b - a; var ac = c - a; var ap = p - a;
            float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0f && d2 <= 0f) { Keep(w, wa, wb, ref n, lambda, i0); lambda[0] = 1f; return a; }
            var bp = p - b;
            float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0f && d4 <= d3) { Keep(w, wa, wb, ref n, lambda, i1); lambda[0] = 1f; return b; }
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0f && d1 >= 0f && d3 <= 0f)
            {
                float t = d1 / (d1 - d3);
                Keep(w, wa, wb, ref n, lambda, i0, i1); lambda[0] = 1f - t; lambda[1] = t;
                return a + ab * t;
            }
            var cp = p - c;
            float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0f && d5 <= d6) { Keep(w, wa, wb, ref n, lambda, i2); lambda[0] = 1f; return c; }
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0f && d2 >= 0f && d6 <= 0f)
            {
                float t = d2 / (d2 - d6);
                Keep(w, wa, wb, ref n, lambda, i0, i2); lambda[0] = 1f - t; lambda[1] = t;
                return a + ac * t;
            }
            float va = d3 * d6 - d5 * d4;
            if (va <= 0f && d4 - d3 >= 0f && d5 - d6 >= 0f)
            {
                float t = (d4 - d3) / ((d4 - d3) + (d5 - d6));
                Keep(w, wa, wb, ref n, lambda, i1, i2); lambda[0] = 1f - t; lambda[1] = t;
                return b + (c - b) * t;
            }
            float denom = 1f / (va + vb + vc);
            float v = vb * denom, u = vc * denom;
            Keep(w, wa, wb, ref n, lambda, i0, i1, i2);
            lambda[0] = 1f - v - u; lambda[1] = v; lambda[2] = u;
            return a + ab * v + ac * u;
        }

        // How far two shapes overlap and along which normal (pointing from s2 to s1); false when apart.
        public static bool Penetration(Shape s1, Shape s2, out Vector3 normal, out float depth)
        {
            normal = Vector3.up;
            depth = 0f;
            if (s1.kind == 1 && s2.kind == 1) return BoxBox(s1, s2, out normal, out depth);
            float d = CoreDistance(s1, s2, out var p1, out var p2);
            float r = s1.radius + s2.radius;
            if (d > 1e-5f)
            {
                if (d >= r) return false;
                normal = (p1 - p2) / d;
                depth = r - d;
                return true;
            }
            // The cores cross: push out of the box along its shallowest axis.
            bool flip = s1.kind == 1;
            var box = flip ? s1 : s2;
            var other = flip ? s2 : s1;
            if (box.kind != 1) { depth = r; return true; }
            var centre = (other.a + other.b) * 0.5f;
            var l = Quaternion.Inverse(box.rot) * (centre - box.a);
            var ext = Quaternion.Inverse(box.rot) * (other.b - other.a) * 0.5f;
            int axis = 0;
            float best = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float pen = box.half[i] - Mathf.Abs(l[i]) + Mathf.Abs(ext[i]);
                if (pen < best) { best = pen; axis = i; }
            }
            if (best <= 0f) return false;
            var nl = Vector3.zero;
            nl[axis] = l[axis] >= 0f ? 1f : -1f;
            normal = box.rot * nl * (flip ? -1f : 1f);
            depth = best + other.radius;
            return true;
        }

        private static bool BoxBox(Shape s1, Shape s2, out Vector3 normal, out float depth)
        {
            normal = Vector3.up;
            depth = float.PositiveInfinity;
            var axes = new List<Vector3>(15);
            var u1 = new[] { s1.rot * Vector3.right, s1.rot * Vector3.up, s1.rot * Vector3.forward };
            var u2 = new[] { s2.rot * Vector3.right, s2.rot * Vector3.up, s2.rot * Vector3.forward };
            axes.AddRange(u1);
            axes.AddRange(u2);
            foreach (var x in u1) foreach (var y in u2) { var c = Vector3.Cross(x, y); if (c.sqrMagnitude > 1e-6f) axes.Add(c.normalized); }
            var between = s1.a - s2.a;
            foreach (var ax in axes)
            {
                float r1 = 0f, r2 = 0f;
                for (int i = 0; i < 3; i++) { r1 += Mathf.Abs(Vector3.Dot(u1[i], ax)) * s1.half[i]; r2 += Mathf.Abs(Vector3.Dot(u2[i], ax)) * s2.half[i]; }
                float dist = Vector3.Dot(between, ax);
                float overlap = r1 + r2 - Mathf.Abs(dist);
                if (overlap <= 0f) return false;
                if (overlap < depth) { depth = overlap; normal = dist >= 0f ? ax : -ax; }
            }
            return true;
        }

        // Moves s1 along dir until it touches s2 (conservative advancement).
        public static bool Sweep(Shape s1, Vector3 dir, float max, Shape s2, out float dist, out Vector3 normal, out Vector3 point)
        {
            dist = 0f;
            normal = -dir;
            point = s1.a;
            float t = 0f;
            float r = s1.radius + s2.radius;
            for (int i = 0; i < 100; i++)
            {
                var moved = s1.Moved(dir * t);
                float d = CoreDistance(moved, s2, out var p1, out var p2) - r;
                if (d <= 1e-3f)
                {
                    // A sweep that starts overlapping reports distance 0 and the other shape's
                    // nearest core point as its point, with the normal opposite the sweep; Unity
                    // gives the same distance and normal but reports the zero vector as the point.
                    if (i == 0 && d <= 0f) { dist = 0f; point = p2; return true; }
                    dist = t;
                    float core = (p1 - p2).magnitude;
                    normal = core > 1e-6f ? (p1 - p2) / core : -dir;
                    // Two shapes with no radius (boxes) touch at a core distance too small to give
                    // a direction: the face comes from the overlap just past the touch.
                    if (r < 1e-4f && Penetration(s1.Moved(dir * (t + 2e-3f)), s2, out var face, out _)) normal = face;
                    point = p2 + normal * s2.radius;
                    return true;
                }
                // The distance along a line is convex: once it stops shrinking it never will.
                if (Vector3.Dot(dir, p2 - p1) <= 0f) return false;
                t += d;
                if (t > max) return false;
            }
            return false;
        }
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public const int DefaultRaycastLayers = ~(1 << 2);
        public const int AllLayers = ~0;

        private static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        /// <summary>
        /// The QueryTriggerInteraction argument is ignored and colliders have no trigger flag, so
        /// every query sees every enabled collider on an active object whose layer is in the mask;
        /// Unity uses the argument to include or skip triggers.
        /// </summary>
        private static IEnumerable<Collider> Colliders(int mask, QueryTriggerInteraction q)
        {
            foreach (var g in GameObject.All())
            {
                if (!g.activeInHierarchy || (mask & (1 << g.layer)) == 0) continue;
                foreach (var c in g.components)
                    if (c is Collider col && col.enabled && !col.destroyed)
                        yield return col;
            }
        }

        private static int Fill<T>(List<T> found, T[] results)
        {
            int n = Mathf.Min(found.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = found[i];
            return n;
        }

        private static List<RaycastHit> RayAll(Vector3 origin, Vector3 dir, float max, int mask, QueryTriggerInteraction q)
        {
            var hits = new List<RaycastHit>();
            dir = dir.normalized;
            foreach (var c in Colliders(mask, q))
                if (Shape.Of(c).Ray(origin, dir, max, out float d, out Vector3 n))
                    hits.Add(new RaycastHit { point = origin + dir * d, normal = n, distance = d, collider = c });
            return hits;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Raycast(origin, direction, out _, maxDistance, layerMask, q);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            var hits = RayAll(origin, direction, maxDistance, layerMask, q);
            if (hits.Count == 0) return false;
            hits.Sort((x, y) => x.distance.CompareTo(y.distance));
            hitInfo = hits[0];
            return true;
        }
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            RayAll(origin, direction, maxDistance, layerMask, q).ToArray();
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Fill(RayAll(origin, direction, maxDistance, layerMask, q), results);

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask, q);

        private static List<Collider> Overlap(Shape s, int mask, QueryTriggerInteraction q)
        {
            var found = new List<Collider>();
            foreach (var c in Colliders(mask, q))
            {
                var other = Shape.Of(c);
                if (Geometry.CoreDistance(s, other, out _, out _) <= s.radius + other.radius) found.Add(c);
            }
            return found;
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Fill(Overlap(Shape.Point(position, radius), layerMask, q), results);
        public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Fill(Overlap(Shape.Segment(point0, point1, radius), layerMask, q), results);

        private static List<RaycastHit> Cast(Shape s, Vector3 dir, float max, int mask, QueryTriggerInteraction q)
        {
            var hits = new List<RaycastHit>();
            dir = dir.normalized;
            foreach (var c in Colliders(mask, q))
                if (Geometry.Sweep(s, dir, max, Shape.Of(c), out float d, out Vector3 n, out Vector3 p))
                    hits.Add(new RaycastHit { point = p, normal = n, distance = d, collider = c });
            return hits;
        }

        public static int CapsuleCastNonAlloc(Vector3 point1, Vector3 point2, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Fill(Cast(Shape.Segment(point1, point2, radius), direction, maxDistance, layerMask, q), results);
        public static int BoxCastNonAlloc(Vector3 center, Vector3 halfExtents, Vector3 direction, RaycastHit[] results, Quaternion orientation, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Fill(Cast(Shape.Box(center, halfExtents, orientation), direction, maxDistance, layerMask, q), results);

        // One physics step: integrate every body, keep it out of static colliders, report new contacts.
        public static void Simulate(float dt)
        {
            // Only dynamic bodies against static or kinematic colliders are resolved, so two
            // dynamic bodies pass through each other, and only OnCollisionEnter is ever sent,
            // never OnCollisionStay or OnCollisionExit as Unity does.
            var statics = new List<(Collider, Shape)>();
            var bodies = new List<Rigidbody>();
            foreach (var g in GameObject.All())
            {
                if (!g.activeInHierarchy) continue;
                foreach (var c in g.components)
                {
                    if (c is Rigidbody rb && !rb.destroyed) bodies.Add(rb);
                    else if (c is Collider col && col.enabled)
                    {
                        var owner = col.attachedRigidbody;
                        if (owner == null || owner.isKinematic) statics.Add((col, Shape.Of(col)));
                    }
                }
            }
            var now = new HashSet<(Collider, Collider)>();
            foreach (var rb in bodies)
            {
                rb.Integrate(dt);
                if (rb.isKinematic || !rb.detectCollisions) continue;
                foreach (var own in rb.GetComponentsInChildren<Collider>())
                {
                    if (!own.enabled || own.attachedRigidbody != rb) continue;
                    foreach (var (col, shape) in statics)
                    {
                        if (col.transform.IsChildOf(rb.transform)) continue;
                        if (!Geometry.Penetration(Shape.Of(own), shape, out var n, out float depth)) continue;
                        rb.transform.position += n * depth;
                        var v = rb.linearVelocity;
                        float vn = Vector3.Dot(v, n);
                        if (!touching.Contains((own, col)) && !now.Contains((own, col)))
                        {
                            var collision = new Collision { collider = col, relativeVelocity = -v, contact = new ContactPoint { normal = n } };
                            EngineLoop.SendToObject(rb.gameObject, "OnCollisionEnter", collision);
                            var back = new Collision { collider = own, relativeVelocity = v, contact = new ContactPoint { normal = -n } };
                            EngineLoop.SendToObject(col.gameObject, "OnCollisionEnter", back);
                        }
                        now.Add((own, col));
                        if (vn >= 0f) continue;
                        // Only one material is used, the static collider's if it has one, with its
                        // values taken as they are, and frictionCombine is ignored; Unity combines
                        // both materials by their combine modes. Example: friction 0.2 on the
                        // static collider and 0.8 on the body gives 0.2 here, where Unity's
                        // Average gives 0.5.
                        var mat = col.sharedMaterial ?? own.sharedMaterial;
                        float friction = mat != null ? mat.dynamicFriction : 0.6f, bounce = mat != null ? mat.bounciness : 0f;
                        var vt = v - n * vn;
                        float slow = friction * -vn;
                        vt = vt.magnitude <= slow ? Vector3.zero : vt - vt.normalized * slow;
                        rb.linearVelocity = vt - n * vn * bounce;
                        rb.angularVelocity *= 0.9f;
                    }
                }
            }
            touching.Clear();
            touching.UnionWith(now);
        }
    }
}
