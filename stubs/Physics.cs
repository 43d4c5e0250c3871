// Stand-in for Unity's physics (Rigidbody, BoxCollider, PhysicsMaterial, Collision, Physics): plain
// axis-aligned boxes, no joints; written from what the game calls; no part of the game.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    /// <summary>In order of priority: of two materials, the higher mode wins.</summary>
    public enum PhysicsMaterialCombine { Average, Minimum, Multiply, Maximum }

    public class PhysicsMaterial : Object
    {
        public PhysicsMaterial(string name) { this.name = name; }

        public float bounciness;
        public float dynamicFriction = 0.6f;
        public float staticFriction = 0.6f;
        public PhysicsMaterialCombine bounceCombine;
        public PhysicsMaterialCombine frictionCombine;
    }

    public class Rigidbody : Component
    {
        public float mass = 1f;
        public Vector3 linearVelocity;
        public Vector3 angularVelocity;
        public bool isKinematic;
        public bool useGravity = true;
        public float linearDamping;
        public float angularDamping = 0.05f;
        public float maxAngularVelocity = 7f;
        public RigidbodyInterpolation interpolation;
        public CollisionDetectionMode collisionDetectionMode;
        internal Vector3 acceleration;

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Vector3 worldCenterOfMass => transform.position;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: acceleration += force / mass; break;
                case ForceMode.Acceleration: acceleration += force; break;
                case ForceMode.Impulse: linearVelocity += force / mass; break;
                default: linearVelocity += force; break;
            }
        }
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public PhysicsMaterial sharedMaterial;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        public abstract Bounds bounds { get; }
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        /// <summary>The world box around the turned collider.</summary>
        public override Bounds bounds
        {
            get
            {
                Vector3 lo = Vector3.one * float.MaxValue, hi = -lo;
                for (int i = 0; i < 8; i++)
                {
                    var corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
                    Vector3 p = transform.TransformPoint(center + Vector3.Scale(corner, size));
                    lo = Vector3.Min(lo, p);
                    hi = Vector3.Max(hi, p);
                }
                return new Bounds((lo + hi) * 0.5f, hi - lo);
            }
        }
    }

    public struct ContactPoint
    {
        public Vector3 point;
        public Vector3 normal;
    }

    /// <summary>One contact, seen from the side that receives it.</summary>
    public sealed class Collision
    {
        readonly ContactPoint contact;

        internal Collision(Collider other, Vector3 relativeVelocity, ContactPoint contact)
        {
            collider = other;
            rigidbody = other.attachedRigidbody;
            this.relativeVelocity = relativeVelocity;
            this.contact = contact;
        }

        public Collider collider { get; }
        public Rigidbody rigidbody { get; }
        public Vector3 relativeVelocity { get; }
        public int contactCount => 1;
        public ContactPoint GetContact(int index) => contact;
    }

    public static class Physics
    {
        /// <summary>Gap within which two boxes still touch, so a body at rest is no new contact.</summary>
        const float Skin = 0.01f;
        /// <summary>Approach speed below which nothing bounces.</summary>
        const float BounceThreshold = 2f;

        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        public static Vector3 gravity { get; set; }

        internal static void Reset()
        {
            gravity = new Vector3(0f, -9.81f, 0f);
            touching.Clear();
        }

        static IEnumerable<Collider> Colliders(int layerMask, QueryTriggerInteraction triggers) =>
            StandIn.Find<Collider>().Where(c => c.enabled && (!c.isTrigger || triggers != QueryTriggerInteraction.Ignore)
                                                && ((1 << c.gameObject.layer) & layerMask) != 0);

        /// <summary>A collider that holds the ray's origin is not hit.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            direction = direction.normalized;
            foreach (Collider c in Colliders(layerMask, queryTriggerInteraction))
            {
                Bounds b = c.bounds;
                if (b.Contains(origin)) continue;
                float near = 0f, far = maxDistance;
                for (int i = 0; i < 3 && near <= far; i++)
                {
                    if (Mathf.Abs(direction[i]) < 1e-8f)
                    {
                        if (origin[i] < b.min[i] || origin[i] > b.max[i]) far = -1f;
                        continue;
                    }
                    float t1 = (b.min[i] - origin[i]) / direction[i], t2 = (b.max[i] - origin[i]) / direction[i];
                    near = Mathf.Max(near, Mathf.Min(t1, t2));
                    far = Mathf.Min(far, Mathf.Max(t1, t2));
                }
                if (near <= far) return true;
            }
            return false;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = ~0,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Colliders(layerMask, queryTriggerInteraction)
                .Where(c => (c.bounds.ClosestPoint(position) - position).sqrMagnitude <= radius * radius).ToArray();

        /// <summary>
        /// One fixed step: moves every dynamic body, keeps it out of static and kinematic
        /// colliders, and sends OnCollisionEnter to both sides of each new contact.
        /// </summary>
        internal static void Step(float dt)
        {
            var moves = new List<(Rigidbody body, Vector3 position, Quaternion rotation)>();
            foreach (Rigidbody rb in StandIn.Find<Rigidbody>().Where(rb => !rb.isKinematic))
            {
                Vector3 a = rb.acceleration + (rb.useGravity ? gravity : Vector3.zero);
                rb.acceleration = Vector3.zero;
                rb.linearVelocity = (rb.linearVelocity + a * dt) / (1f + rb.linearDamping * dt);
                rb.angularVelocity = Vector3.ClampMagnitude(rb.angularVelocity / (1f + rb.angularDamping * dt), rb.maxAngularVelocity);
                Quaternion spin = Quaternion.AngleAxis(rb.angularVelocity.magnitude * dt * Mathf.Rad2Deg, rb.angularVelocity);
                moves.Add((rb, rb.position + rb.linearVelocity * dt, spin * rb.transform.rotation));
            }
            // Parents first, so placing a parent does not carry an already placed child.
            foreach (var m in moves.OrderBy(m => m.body.transform.Depth))
            {
                m.body.transform.position = m.position;
                m.body.transform.rotation = m.rotation;
            }

            var colliders = Colliders(~0, QueryTriggerInteraction.Ignore).ToList();
            var now = new HashSet<(Collider, Collider)>();
            var messages = new List<(Collider receiver, Collision collision)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                    if (ra != null && ra == rb) continue;
                    bool dynamicA = ra != null && !ra.isKinematic, dynamicB = rb != null && !rb.isKinematic;
                    if (!dynamicA && !dynamicB) continue;

                    Bounds boxA = a.bounds, boxB = b.bounds;
                    if (!new Bounds(boxA.center, boxA.size + Vector3.one * (2f * Skin)).Intersects(boxB)) continue;
                    now.Add((a, b));

                    // The normal points from b toward a along the axis of least overlap.
                    float depth = float.MaxValue;
                    var normal = Vector3.zero;
                    for (int k = 0; k < 3; k++)
                    {
                        float overlap = Mathf.Min(boxA.max[k], boxB.max[k]) - Mathf.Max(boxA.min[k], boxB.min[k]);
                        if (overlap >= depth) continue;
                        depth = overlap;
                        normal = Vector3.zero;
                        normal[k] = boxA.center[k] >= boxB.center[k] ? 1f : -1f;
                    }
                    Vector3 va = ra != null ? ra.linearVelocity : Vector3.zero, vb = rb != null ? rb.linearVelocity : Vector3.zero;

                    if (!touching.Contains((a, b)))
                    {
                        Vector3 point = (Vector3.Max(boxA.min, boxB.min) + Vector3.Min(boxA.max, boxB.max)) * 0.5f;
                        messages.Add((a, new Collision(b, va - vb, new ContactPoint { point = point, normal = normal })));
                        messages.Add((b, new Collision(a, vb - va, new ContactPoint { point = point, normal = -normal })));
                    }
                    if (dynamicA && !dynamicB) Resolve(ra, normal, depth, vb, a.sharedMaterial, b.sharedMaterial);
                    else if (dynamicB && !dynamicA) Resolve(rb, -normal, depth, va, b.sharedMaterial, a.sharedMaterial);
                }
            touching = now;

            foreach (var (receiver, collision) in messages)
            {
                if (receiver.destroyed) continue;
                Deliver(receiver.gameObject, collision);
                Rigidbody own = receiver.attachedRigidbody;
                if (own != null && own.gameObject != receiver.gameObject) Deliver(own.gameObject, collision);
            }
        }

        static void Deliver(GameObject go, Collision collision)
        {
            foreach (MonoBehaviour m in go.GetComponents<MonoBehaviour>())
                if (m.live) StandIn.Send(m, "OnCollisionEnter", collision);
        }

        /// <summary>Pushes the body out along the normal and bounces or stops its approach.</summary>
        static void Resolve(Rigidbody body, Vector3 normal, float depth, Vector3 otherVelocity, PhysicsMaterial own, PhysicsMaterial other)
        {
            if (depth > 0f) body.position += normal * depth;
            Vector3 relative = body.linearVelocity - otherVelocity;
            float approach = Vector3.Dot(relative, normal);
            if (approach >= 0f) return;

            float bounce = Combine(own?.bounciness ?? 0f, other?.bounciness ?? 0f, own?.bounceCombine, other?.bounceCombine);
            float friction = Combine(own?.dynamicFriction ?? 0.6f, other?.dynamicFriction ?? 0.6f, own?.frictionCombine, other?.frictionCombine);
            float away = -approach > BounceThreshold ? -approach * bounce : 0f;
            Vector3 tangent = relative - normal * approach;
            body.linearVelocity = otherVelocity + tangent * Mathf.Clamp01(1f - friction) + normal * away;
            body.angularVelocity *= Mathf.Clamp01(1f - friction);
        }

        static float Combine(float a, float b, PhysicsMaterialCombine? modeA, PhysicsMaterialCombine? modeB)
        {
            var mode = (PhysicsMaterialCombine)Mathf.Max((int)(modeA ?? 0), (int)(modeB ?? 0));
            switch (mode)
            {
                case PhysicsMaterialCombine.Minimum: return Mathf.Min(a, b);
                case PhysicsMaterialCombine.Multiply: return a * b;
                case PhysicsMaterialCombine.Maximum: return Mathf.Max(a, b);
                default: return (a + b) * 0.5f;
            }
        }
    }
}
