// Stand-in for Unity's physics: rigid bodies, box and sphere colliders, ray and overlap queries, triggers and collisions.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezeAll = 126
    }

    public class Rigidbody : Component
    {
        [SerializeField]
        private float bodyMass = 1f;
        [SerializeField]
        private RigidbodyConstraints bodyConstraints;
        internal Vector3 force;
        internal Vector3 torque;
        private Vector3 inertia;

        public float mass
        {
            get { return bodyMass; }
            set { bodyMass = value; }
        }

        public RigidbodyConstraints constraints
        {
            get { return bodyConstraints; }
            set { bodyConstraints = value; }
        }

        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        /// <summary>
        /// Stays zero, the transform's origin, until a script sets it. Unity works it out from the
        /// colliders.
        /// </summary>
        public Vector3 centerOfMass { get; set; }

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        internal Vector3 WorldCenterOfMass => transform.position + transform.rotation * centerOfMass;

        internal bool Frozen => (bodyConstraints & RigidbodyConstraints.FreezeAll) == RigidbodyConstraints.FreezeAll;

        public void AddForceAtPosition(Vector3 addedForce, Vector3 at)
        {
            force += addedForce;
            torque += Vector3.Cross(at - WorldCenterOfMass, addedForce);
        }

        public void AddTorque(Vector3 addedTorque)
        {
            torque += addedTorque;
        }

        public void AddRelativeTorque(Vector3 addedTorque)
        {
            torque += rotation * addedTorque;
        }

        /// <summary>The inverse inertia applied to a world vector, from a box around the colliders.</summary>
        internal Vector3 InverseInertia(Vector3 worldVector)
        {
            // The box inertia is computed once, on first use, and kept even if mass or colliders
            // change later. Unity derives the inertia tensor from the collider shapes and
            // recomputes it when they change.
            if (inertia == Vector3.zero)
                inertia = BoxInertia();
            Vector3 local = Quaternion.Inverse(rotation) * worldVector;
            return rotation * new Vector3(local.x / inertia.x, local.y / inertia.y, local.z / inertia.z);
        }

        private Vector3 BoxInertia()
        {
            Vector3 min = Vector3.one * -0.5f;
            Vector3 max = Vector3.one * 0.5f;
            foreach (Collider c in GetComponentsInChildren<Collider>())
            {
                if (c.isTrigger)
                    continue;
                Shape s = c.WorldShape();
                Vector3 local = Quaternion.Inverse(rotation) * (s.center - position);
                Vector3 extent = s.sphere ? Vector3.one * s.radius : s.half;
                min = new Vector3(Math.Min(min.x, local.x - extent.x), Math.Min(min.y, local.y - extent.y), Math.Min(min.z, local.z - extent.z));
                max = new Vector3(Math.Max(max.x, local.x + extent.x), Math.Max(max.y, local.y + extent.y), Math.Max(max.z, local.z + extent.z));
            }
            Vector3 size = max - min;
            float m = bodyMass / 12f;
            return new Vector3(m * (size.y * size.y + size.z * size.z), m * (size.x * size.x + size.z * size.z), m * (size.x * size.x + size.y * size.y));
        }

        internal Vector3 PointVelocity(Vector3 point) => velocity + Vector3.Cross(angularVelocity, point - WorldCenterOfMass);
    }

    internal struct Shape
    {
        public bool sphere;
        public Vector3 center;
        public Quaternion rotation;
        public Vector3 half;
        public float radius;
        public float bound;
    }

    public class Collider : Component
    {
        [SerializeField]
        private bool colliderEnabled = true;

        public bool isTrigger;

        public bool enabled
        {
            get { return colliderEnabled; }
            set { colliderEnabled = value; }
        }

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody rb = t.gameObject.GetComponent<Rigidbody>();
                    if (rb != null)
                        return rb;
                }
                return null;
            }
        }

        internal bool Live => colliderEnabled && gameObject.InScene && gameObject.activeInHierarchy;

        internal virtual Shape WorldShape() => default(Shape);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override Shape WorldShape()
        {
            Vector3 scale = transform.lossyScale;
            Vector3 half = Vector3.Scale(size, scale) * 0.5f;
            half = new Vector3(Math.Abs(half.x), Math.Abs(half.y), Math.Abs(half.z));
            return new Shape { center = transform.TransformPoint(center), rotation = transform.rotation, half = half, bound = half.magnitude };
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override Shape WorldShape()
        {
            Vector3 scale = transform.lossyScale;
            float r = radius * Math.Max(Math.Abs(scale.x), Math.Max(Math.Abs(scale.y), Math.Abs(scale.z)));
            return new Shape { sphere = true, center = transform.TransformPoint(center), rotation = Quaternion.identity, radius = r, bound = r };
        }
    }

    /// <summary>
    /// Has no collider, rigidbody or transform field, unlike Unity's RaycastHit.
    /// </summary>
    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
    }

    public struct ContactPoint
    {
        public Vector3 point;
        public Vector3 normal;
        public Collider thisCollider;
    }

    public class Collision
    {
        public Collider collider;
        public ContactPoint[] contacts;
        public Vector3 impulse;
        public Vector3 relativeVelocity;
    }

    /// <summary>Unity's built-in layers, and the project's own from its ProjectSettings/Layers.txt.</summary>
    public struct LayerMask
    {
        private static Dictionary<string, int> layers;

        public static int NameToLayer(string layerName)
        {
            if (layers == null)
            {
                layers = new Dictionary<string, int> { { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 } };
                string file = Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "Layers.txt");
                foreach (string line in File.Exists(file) ? File.ReadAllLines(file) : new string[0])
                {
                    string[] words = line.Trim().Split(' ', 2);
                    if (words.Length == 2 && int.TryParse(words[0], out int number))
                        layers[words[1]] = number;
                }
            }
            return layers.TryGetValue(layerName, out int layer) ? layer : -1;
        }
    }

    public static class Physics
    {
        /// <summary>
        /// Gravity is fixed here. Unity's Physics.gravity can be read and set by scripts.
        /// </summary>
        private static readonly Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        private static HashSet<(Rigidbody, Collider)> touchingTriggers = new HashSet<(Rigidbody, Collider)>();

        internal static void Clear()
        {
            touchingTriggers.Clear();
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            return Raycast(origin, direction, out RaycastHit hit, maxDistance, layerMask);
        }

        /// <summary>The nearest hit of the mask within maxDistance; rays that start inside a collider miss it.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask)
        {
            hit = default(RaycastHit);
            Vector3 d = direction.normalized;
            if (d == Vector3.zero)
                return false;
            bool found = false;
            float best = maxDistance;
            foreach (Collider c in Host.colliders)
            {
                if (!c.Live || (layerMask & (1 << c.gameObject.layer)) == 0)
                    continue;
                Shape s = c.WorldShape();
                Vector3 toCenter = s.center - origin;
                float along = Vector3.Dot(toCenter, d);
                if (along + s.bound < 0f || along - s.bound > best || (toCenter - d * along).sqrMagnitude > s.bound * s.bound)
                    continue;
                if (RayShape(origin, d, s, out float distance, out Vector3 normal) && distance <= best)
                {
                    best = distance;
                    found = true;
                    hit = new RaycastHit { point = origin + d * distance, normal = normal, distance = distance };
                }
            }
            return found;
        }

        private static bool RayShape(Vector3 origin, Vector3 d, Shape s, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.up;
            if (s.sphere)
            {
                Vector3 m = origin - s.center;
                float b = Vector3.Dot(m, d);
                float c = m.sqrMagnitude - s.radius * s.radius;
                if (c <= 0f)
                    return false;
                float disc = b * b - c;
                if (b > 0f || disc < 0f)
                    return false;
                distance = -b - (float)Math.Sqrt(disc);
                normal = (origin + d * distance - s.center).normalized;
                return true;
            }
            Quaternion inverse = Quaternion.Inverse(s.rotation);
            Vector3 o = inverse * (origin - s.center);
            Vector3 dir = inverse * d;
            float enter = float.NegativeInfinity;
            float exit = float.PositiveInfinity;
            Vector3 enterNormal = Vector3.zero;
            for (int axis = 0; axis < 3; axis++)
            {
                float oa = Get(o, axis), da = Get(dir, axis), h = Get(s.half, axis);
                if (Math.Abs(da) < 1e-9f)
                {
                    if (Math.Abs(oa) > h)
                        return false;
                    continue;
                }
                float t1 = (-h - oa) / da;
                float t2 = (h - oa) / da;
                if (t1 > t2)
                    (t1, t2) = (t2, t1);
                if (t1 > enter)
                {
                    enter = t1;
                    enterNormal = Axis(axis) * (da > 0f ? -1f : 1f);
                }
                exit = Math.Min(exit, t2);
                if (enter > exit)
                    return false;
            }
            if (enter < 0f)
                return false;
            distance = enter;
            normal = s.rotation * enterNormal;
            return true;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            Shape probe = new Shape { sphere = true, center = position, rotation = Quaternion.identity, radius = radius, bound = radius };
            return Overlapping(probe, layerMask);
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation)
        {
            Shape probe = new Shape { center = center, rotation = orientation, half = halfExtents, bound = halfExtents.magnitude };
            // With no mask, every layer is searched, Ignore Raycast included. Unity's default mask
            // for OverlapBox leaves that layer out.
            return Overlapping(probe, -1);
        }

        private static Collider[] Overlapping(Shape probe, int layerMask)
        {
            List<Collider> found = new List<Collider>();
            foreach (Collider c in Host.colliders)
            {
                if (c.Live && (layerMask & (1 << c.gameObject.layer)) != 0 && Contact(probe, c.WorldShape(), out _, out _, out _))
                    found.Add(c);
            }
            return found.ToArray();
        }

        private static float Get(Vector3 v, int axis) => axis == 0 ? v.x : axis == 1 ? v.y : v.z;

        private static Vector3 Axis(int axis) => axis == 0 ? Vector3.right : axis == 1 ? Vector3.up : Vector3.forward;

        private static Vector3[] Axes(Shape s) => new[] { s.rotation * Vector3.right, s.rotation * Vector3.up, s.rotation * Vector3.forward };

        private static Vector3 ClosestPointOnBox(Shape box, Vector3 point, out bool inside)
        {
            Vector3 local = Quaternion.Inverse(box.rotation) * (point - box.center);
            Vector3 clamped = new Vector3(Mathf.Clamp(local.x, -box.half.x, box.half.x), Mathf.Clamp(local.y, -box.half.y, box.half.y), Mathf.Clamp(local.z, -box.half.z, box.half.z));
            inside = clamped == local;
            return box.center + box.rotation * clamped;
        }

        private static List<Vector3> CornersInside(Shape from, Shape into)
        {
            List<Vector3> inside = new List<Vector3>();
            for (int i = 0; i < 8; i++)
            {
                Vector3 local = new Vector3((i & 1) == 0 ? -from.half.x : from.half.x, (i & 2) == 0 ? -from.half.y : from.half.y, (i & 4) == 0 ? -from.half.z : from.half.z);
                Vector3 corner = from.center + from.rotation * local;
                ClosestPointOnBox(into, corner, out bool isInside);
                if (isInside)
                    inside.Add(corner);
            }
            return inside;
        }

        /// <summary>
        /// Whether a and b overlap; if so, the normal that pushes a out of b, the depth and the
        /// contact points.
        /// </summary>
        private static bool Contact(Shape a, Shape b, out Vector3 normal, out float depth, out List<Vector3> points)
        {
            normal = Vector3.up;
            depth = 0f;
            points = null;
            Vector3 between = a.center - b.center;
            if (between.sqrMagnitude > (a.bound + b.bound) * (a.bound + b.bound))
                return false;
            if (a.sphere && b.sphere)
            {
                float distance = between.magnitude;
                if (distance >= a.radius + b.radius)
                    return false;
                normal = distance > 1e-6f ? between / distance : Vector3.up;
                depth = a.radius + b.radius - distance;
                points = new List<Vector3> { b.center + normal * b.radius };
                return true;
            }
            if (a.sphere || b.sphere)
            {
                Shape sphere = a.sphere ? a : b;
                Shape box = a.sphere ? b : a;
                Vector3 closest = ClosestPointOnBox(box, sphere.center, out bool inside);
                Vector3 outward;
                if (inside)
                {
                    Vector3 local = Quaternion.Inverse(box.rotation) * (sphere.center - box.center);
                    int axis = 0;
                    float least = float.MaxValue;
                    for (int i = 0; i < 3; i++)
                    {
                        float gap = Get(box.half, i) - Math.Abs(Get(local, i));
                        if (gap < least)
                        {
                            least = gap;
                            axis = i;
                        }
                    }
                    outward = box.rotation * Axis(axis) * Math.Sign(Get(local, axis) == 0f ? 1f : Get(local, axis));
                    depth = sphere.radius + least;
                }
                else
                {
                    Vector3 offset = sphere.center - closest;
                    float distance = offset.magnitude;
                    if (distance >= sphere.radius)
                        return false;
                    outward = offset / distance;
                    depth = sphere.radius - distance;
                }
                normal = a.sphere ? outward : -outward;
                points = new List<Vector3> { closest };
                return true;
            }
            // Two boxes: separating axis test over the 15 axes.
            Vector3[] axesA = Axes(a);
            Vector3[] axesB = Axes(b);
            List<Vector3> candidates = new List<Vector3>(axesA);
            candidates.AddRange(axesB);
            foreach (Vector3 u in axesA)
            {
                foreach (Vector3 v in axesB)
                {
                    Vector3 cross = Vector3.Cross(u, v);
                    if (cross.sqrMagnitude > 1e-6f)
                        candidates.Add(cross.normalized);
                }
            }
            depth = float.MaxValue;
            foreach (Vector3 axis in candidates)
            {
                float ra = Projected(a, axesA, axis);
                float rb = Projected(b, axesB, axis);
                float gap = ra + rb - Math.Abs(Vector3.Dot(between, axis));
                if (gap <= 0f)
                    return false;
                if (gap < depth)
                {
                    depth = gap;
                    normal = Vector3.Dot(between, axis) >= 0f ? axis : -axis;
                }
            }
            points = CornersInside(a, b);
            points.AddRange(CornersInside(b, a));
            if (points.Count == 0)
                points.Add((a.center + b.center) * 0.5f);
            return true;
        }

        private static float Projected(Shape box, Vector3[] axes, Vector3 axis)
        {
            return box.half.x * Math.Abs(Vector3.Dot(axes[0], axis)) + box.half.y * Math.Abs(Vector3.Dot(axes[1], axis)) + box.half.z * Math.Abs(Vector3.Dot(axes[2], axis));
        }

        /// <summary>
        /// One step: forces and gravity, motion, contacts pushed apart with OnCollisionStay, then
        /// OnTriggerEnter for triggers that a body has started to overlap.
        /// </summary>
        internal static void Simulate(float dt)
        {
            List<Rigidbody> bodies = new List<Rigidbody>();
            foreach (Rigidbody rb in Host.bodies)
            {
                if (rb.gameObject.InScene && rb.gameObject.activeInHierarchy)
                    bodies.Add(rb);
            }
            foreach (Rigidbody rb in bodies)
                Integrate(rb, dt);

            List<(Collider collider, Shape shape, Rigidbody body)> shapes = new List<(Collider, Shape, Rigidbody)>();
            foreach (Collider c in Host.colliders)
            {
                if (c.Live)
                    shapes.Add((c, c.WorldShape(), c.attachedRigidbody));
            }
            List<(Rigidbody, Collision)> events = new List<(Rigidbody, Collision)>();
            HashSet<(Rigidbody, Collider)> triggers = new HashSet<(Rigidbody, Collider)>();
            for (int i = 0; i < shapes.Count; i++)
            {
                var a = shapes[i];
                if (a.body == null)
                    continue;
                for (int j = 0; j < shapes.Count; j++)
                {
                    var b = shapes[j];
                    if (ReferenceEquals(a.body, b.body) || (b.body != null && j < i && !b.collider.isTrigger && !a.collider.isTrigger))
                        continue;
                    if (a.collider.isTrigger || b.collider.isTrigger)
                    {
                        if (b.collider.isTrigger && !a.collider.isTrigger && !triggers.Contains((a.body, b.collider)) && Contact(a.shape, b.shape, out _, out _, out _))
                            triggers.Add((a.body, b.collider));
                        continue;
                    }
                    if (Contact(a.shape, b.shape, out Vector3 normal, out float depth, out List<Vector3> points))
                        Resolve(a.collider, a.body, b.collider, b.body, normal, depth, points, events);
                }
            }
            foreach ((Rigidbody body, Collision collision) in events)
            {
                // Only OnCollisionStay is sent, and only to scripts on the GameObject that holds
                // the Rigidbody, so a collider without a body gets nothing. Unity also sends
                // OnCollisionEnter and OnCollisionExit, and a static collider hit by a body
                // receives them too.
                foreach (MonoBehaviour script in body.gameObject.GetComponents<MonoBehaviour>())
                    Host.Send(script, "OnCollisionStay", collision);
            }
            foreach ((Rigidbody body, Collider trigger) in triggers)
            {
                if (touchingTriggers.Contains((body, trigger)) || body.destroyed)
                    continue;
                // Only OnTriggerEnter is sent, and only to the body's GameObject, never to the
                // trigger's. Unity also calls it on the trigger's side and sends OnTriggerStay and
                // OnTriggerExit.
                foreach (MonoBehaviour script in body.gameObject.GetComponents<MonoBehaviour>())
                    Host.Send(script, "OnTriggerEnter", trigger);
            }
            touchingTriggers = triggers;
        }

        private static void Integrate(Rigidbody rb, float dt)
        {
            if (rb.Frozen)
            {
                rb.velocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
            }
            else
            {
                // Gravity always applies and there is no drag. In Unity, useGravity can switch
                // gravity off, and drag and angularDrag slow the body.
                rb.velocity += (rb.force / rb.mass + gravity) * dt;
                rb.angularVelocity += rb.InverseInertia(rb.torque) * dt;
                RigidbodyConstraints c = rb.constraints;
                Vector3 v = rb.velocity;
                Vector3 w = rb.angularVelocity;
                rb.velocity = new Vector3((c & RigidbodyConstraints.FreezePositionX) != 0 ? 0f : v.x, (c & RigidbodyConstraints.FreezePositionY) != 0 ? 0f : v.y, (c & RigidbodyConstraints.FreezePositionZ) != 0 ? 0f : v.z);
                rb.angularVelocity = new Vector3((c & RigidbodyConstraints.FreezeRotationX) != 0 ? 0f : w.x, (c & RigidbodyConstraints.FreezeRotationY) != 0 ? 0f : w.y, (c & RigidbodyConstraints.FreezeRotationZ) != 0 ? 0f : w.z);
                // The body turns about its centre of mass.
                Vector3 center = rb.WorldCenterOfMass + rb.velocity * dt;
                float angle = rb.angularVelocity.magnitude * dt * Mathf.Rad2Deg;
                if (angle > 0f)
                    rb.rotation = (Quaternion.AngleAxis(angle, rb.angularVelocity) * rb.rotation).Normalized();
                rb.position = center - rb.rotation * rb.centerOfMass;
            }
            rb.force = Vector3.zero;
            rb.torque = Vector3.zero;
        }

        private static void Resolve(Collider ca, Rigidbody a, Collider cb, Rigidbody b, Vector3 normal, float depth, List<Vector3> points, List<(Rigidbody, Collision)> events)
        {
            bool moveA = !a.Frozen;
            bool moveB = b != null && !b.Frozen;
            Vector3 relative = (b != null ? b.velocity : Vector3.zero) - a.velocity;
            Vector3 total = Vector3.zero;
            if (moveA || moveB)
            {
                float inverseA = moveA ? 1f / a.mass : 0f;
                float inverseB = moveB ? 1f / b.mass : 0f;
                float push = Math.Max(depth - 0.005f, 0f) * 0.8f / (inverseA + inverseB);
                // A single frozen position axis does not stop this push; only FreezeAll does. In
                // Unity, a frozen position axis also holds during contacts.
                if (moveA)
                    a.position += normal * push * inverseA;
                if (moveB)
                    b.position -= normal * push * inverseB;
                foreach (Vector3 p in points)
                {
                    Vector3 va = a.PointVelocity(p);
                    Vector3 vb = b != null ? b.PointVelocity(p) : Vector3.zero;
                    float closing = Vector3.Dot(va - vb, normal);
                    if (closing >= 0f)
                        continue;
                    float k = inverseA + inverseB + (moveA ? TurnResistance(a, p, normal) : 0f) + (moveB ? TurnResistance(b, p, normal) : 0f);
                    // The impulse acts only along the normal, with no friction and no bounce.
                    // Unity's default physics material has friction.
                    Vector3 impulse = normal * (-closing / k / points.Count);
                    if (moveA)
                        ApplyImpulse(a, impulse, p);
                    if (moveB)
                        ApplyImpulse(b, -impulse, p);
                    total += impulse;
                }
            }
            ContactPoint[] contacts = points.ConvertAll(p => new ContactPoint { point = p, normal = normal, thisCollider = ca }).ToArray();
            events.Add((a, new Collision { collider = cb, contacts = contacts, impulse = total, relativeVelocity = relative }));
            if (b != null)
            {
                ContactPoint[] mirrored = points.ConvertAll(p => new ContactPoint { point = p, normal = -normal, thisCollider = cb }).ToArray();
                events.Add((b, new Collision { collider = ca, contacts = mirrored, impulse = -total, relativeVelocity = -relative }));
            }
        }

        /// <summary>How much a body's turning adds to its response to an impulse along the normal at p.</summary>
        private static float TurnResistance(Rigidbody rb, Vector3 p, Vector3 normal)
        {
            Vector3 arm = p - rb.WorldCenterOfMass;
            return Vector3.Dot(normal, Vector3.Cross(rb.InverseInertia(Vector3.Cross(arm, normal)), arm));
        }

        private static void ApplyImpulse(Rigidbody rb, Vector3 impulse, Vector3 at)
        {
            rb.velocity += impulse / rb.mass;
            rb.angularVelocity += rb.InverseInertia(Vector3.Cross(at - rb.WorldCenterOfMass, impulse));
        }
    }
}
