// Stand-in for the Unity engine's physics: plain colliders (axis-aligned box, sphere, upright
// capsule), queries by sphere tracing their distance fields, and rigid bodies that fall, spin
// and rest on static colliders. Written for this project; not the engine's solver.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public enum ForceMode { Force, Impulse }

    public struct ContactPoint {
        public Vector3 normal;
    }

    public class Collision {
        public ContactPoint[] contacts;
    }

    public abstract class Collider : Component {
        int measuredAt = -1;
        Vector3 worldCenter, worldHalf;

        /// <summary>World centre and half size, measured again only after a transform changed.</summary>
        internal void World(out Vector3 center, out Vector3 half) {
            if (measuredAt != Transform.changes) {
                Measure(out worldCenter, out worldHalf);
                measuredAt = Transform.changes;
            }
            center = worldCenter;
            half = worldHalf;
        }

        protected abstract void Measure(out Vector3 center, out Vector3 half);
        internal virtual float BoundRadius(Vector3 half) { return half.magnitude; }
        /// <summary>Signed distance from a world point to the surface, below zero inside.</summary>
        internal abstract float Distance(Vector3 p);

        internal Vector3 Normal(Vector3 p) {
            const float h = 1e-3f;
            return new Vector3(
                Distance(p + Vector3.right * h) - Distance(p - Vector3.right * h),
                Distance(p + Vector3.up * h) - Distance(p - Vector3.up * h),
                Distance(p + Vector3.forward * h) - Distance(p - Vector3.forward * h)).normalized;
        }

        /// <summary>Distance to the segment a-b; the distance is convex along it, so a ternary
        /// search finds the nearest point.</summary>
        internal float Distance(Vector3 a, Vector3 b, out Vector3 nearest) {
            float lo = 0, hi = 1;
            for (int i = 0; i < 24 && (a - b).sqrMagnitude > 1e-8f; i++) {
                float m1 = lo + (hi - lo) / 3, m2 = hi - (hi - lo) / 3;
                if (Distance(a + (b - a) * m1) < Distance(a + (b - a) * m2))
                    hi = m2;
                else
                    lo = m1;
            }
            nearest = a + (b - a) * lo;
            return Distance(nearest);
        }
    }

    public class SphereCollider : Collider {
        public Vector3 center;
        public float radius = 0.5f;

        protected override void Measure(out Vector3 c, out Vector3 half) {
            var s = transform.lossyScale;
            float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            c = transform.TransformPoint(center);
            half = new Vector3(r, r, r);
        }

        internal override float BoundRadius(Vector3 half) { return half.x; }

        internal override float Distance(Vector3 p) {
            World(out var c, out var half);
            return (p - c).magnitude - half.x;
        }
    }

    /// <summary>Axis-aligned: the object's rotation is not applied.</summary>
    public class BoxCollider : Collider {
        public Vector3 center;
        public Vector3 size = new Vector3(1, 1, 1);

        protected override void Measure(out Vector3 c, out Vector3 half) {
            var s = Vector3.Scale(size, transform.lossyScale) / 2;
            c = transform.TransformPoint(center);
            half = new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
        }

        internal override float Distance(Vector3 p) {
            World(out var c, out var h);
            var q = new Vector3(Mathf.Abs(p.x - c.x) - h.x, Mathf.Abs(p.y - c.y) - h.y, Mathf.Abs(p.z - c.z) - h.z);
            var outside = new Vector3(Mathf.Max(q.x, 0), Mathf.Max(q.y, 0), Mathf.Max(q.z, 0)).magnitude;
            return outside + Mathf.Min(Mathf.Max(q.x, Mathf.Max(q.y, q.z)), 0);
        }
    }

    /// <summary>An upright capsule that Move stands on static colliders below it; nothing blocks
    /// it sideways.</summary>
    public class CharacterController : Collider {
        const float Skin = 0.01f;
        public Vector3 center;
        public float height = 2, radius = 0.5f;
        bool grounded;

        public bool isGrounded { get { return grounded; } }

        protected override void Measure(out Vector3 c, out Vector3 half) {
            c = transform.position + center;
            half = new Vector3(radius, Mathf.Max(height / 2, radius), radius);
        }

        internal override float BoundRadius(Vector3 half) { return half.y; }

        internal override float Distance(Vector3 p) {
            World(out var c, out var half);
            float y = Mathf.Max(c.y - half.y + half.x, Mathf.Min(c.y + half.y - half.x, p.y));
            return (new Vector3(c.x, y, c.z) - p).magnitude - half.x;
        }

        /// <summary>Moves by motion, then stands a small skin above a static collider that the
        /// bottom of the capsule reaches.</summary>
        public void Move(Vector3 motion) {
            // Unlike Unity's Move, which sweeps the capsule and returns CollisionFlags, this
            // returns nothing. It applies the whole motion first and only afterwards lifts the
            // capsule out of anything below.
            transform.position += motion;
            grounded = false;
            foreach (var c in Physics.Statics()) {
                if (c == this)
                    continue;
                var foot = transform.position + center + Vector3.down * (Mathf.Max(height / 2, radius) - radius);
                float d = c.Distance(foot) - radius;
                var n = c.Normal(foot);
                if (d > 2 * Skin || n.y < 0.5f)
                    continue;
                grounded = true;
                transform.position += n * (Skin - d);
            }
        }
    }

    public class Rigidbody : Component {
        const float Friction = 5;
        public float mass = 1;
        public bool isKinematic;
        public Vector3 velocity;
        Vector3 force, torque, spin;

        public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force) {
            if (mode == ForceMode.Impulse)
                velocity += f / mass;
            else
                force += f;
        }

        public void AddForceAtPosition(Vector3 f, Vector3 position) {
            force += f;
            torque += Vector3.Cross(position - transform.position, f);
        }

        public void AddRelativeForce(Vector3 f) { AddForce(transform.rotation * f); }
        public void AddRelativeTorque(Vector3 t) { torque += transform.rotation * t; }

        /// <summary>Gravity, forces and spin; then rests on any static collider below it.</summary>
        internal void Step(float dt, List<Collider> statics) {
            var f = force;
            var t = torque;
            force = torque = Vector3.zero;
            if (isKinematic)
                return;
            velocity += (Physics.gravity + f / mass) * dt;
            // Spin changes by torque over mass rather than through an inertia tensor as in Unity.
            // It has no angular drag and is cleared only on contact.
            spin += t / mass * dt;
            transform.position += velocity * dt;
            if (spin.sqrMagnitude > 0)
                transform.rotation = Quaternion.AngleAxis(spin.magnitude * dt * 180 / Mathf.PI, spin) * transform.rotation;

            var own = GetComponentInChildren<Collider>();
            var at = transform.position;
            float r = 0;
            if (own != null) {
                own.World(out at, out _);
                r = -own.Distance(at);
            }
            foreach (var c in statics) {
                float d = c.Distance(at) - r;
                var n = c.Normal(at);
                // Only static colliders whose normal points upward push the body. Walls and other
                // rigid bodies never do, unlike Unity, where bodies collide with all of these.
                if (d > 1e-3f || n.y <= 0)
                    continue;
                transform.position += n * -d;
                at += n * -d;
                float into = Vector3.Dot(velocity, n);
                var along = velocity - n * into;
                // Speed into the surface is dropped, and sliding speed is cut by a fixed factor
                // each step: 1 - 5/60 = 11/12 at the 1/60 s frame. Unity instead uses physic
                // material friction.
                velocity = n * Mathf.Max(into, 0) + along * Mathf.Max(0, 1 - Friction * dt);
                spin = Vector3.zero;
                // Each step in contact calls OnCollisionStay once per static collider touched.
                // OnCollisionEnter and OnCollisionExit are never called, unlike Unity, which calls
                // Enter on first contact.
                var collision = new Collision { contacts = new[] { new ContactPoint { normal = n } } };
                foreach (var b in gameObject.components.OfType<MonoBehaviour>().ToArray())
                    Host.Call(b, "OnCollisionStay", collision);
            }
        }
    }

    public static class Physics {
        internal static readonly Vector3 gravity = new Vector3(0, -9.81f, 0);

        internal static List<Collider> Statics() {
            return Host.Colliders().Where(c => c.GetComponentInParent<Rigidbody>() == null).ToList();
        }

        internal static void Step(float dt) {
            var statics = Statics();
            foreach (var body in Host.scene.SelectMany(go => go.components).OfType<Rigidbody>().ToList())
                body.Step(dt, statics);
        }

        /// <summary>The nearest masked collider, skipping one the ray starts inside.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) {
            var hits = Cast(ray.origin, ray.origin, 0, ray.direction, maxDistance, layerMask, true);
            hitInfo = hits.OrderBy(h => h.distance).FirstOrDefault();
            return hits.Count > 0;
        }

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask) {
            return Cast(origin, origin, radius, direction, maxDistance, layerMask, false).ToArray();
        }

        public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance, int layerMask) {
            return Cast(point1, point2, radius, direction, maxDistance, layerMask, false).ToArray();
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) {
            return Host.Colliders().Where(c => (layerMask & 1 << c.gameObject.layer) != 0 && c.Distance(position) <= radius).ToArray();
        }

        /// <summary>Sweeps the capsule a-b of the given radius (a sphere when a is b, a ray at
        /// radius 0) and reports each masked collider it touches, sphere tracing each one.</summary>
        static List<RaycastHit> Cast(Vector3 a, Vector3 b, float radius, Vector3 direction, float maxDistance, int layerMask, bool skipInside) {
            var dir = direction.normalized;
            var mid = (a + b) / 2;
            float reach = (a - b).magnitude / 2 + radius;
            var hits = new List<RaycastHit>();
            foreach (var c in Host.Colliders()) {
                if ((layerMask & 1 << c.gameObject.layer) == 0)
                    continue;
                c.World(out var center, out var half);
                float along = Mathf.Max(0, Mathf.Min(maxDistance, Vector3.Dot(center - mid, dir)));
                if ((mid + dir * along - center).magnitude > c.BoundRadius(half) + reach || skipInside && c.Distance(a) < 0)
                    continue;
                float t = 0;
                for (int i = 0; i < 64 && t <= maxDistance; i++) {
                    float d = c.Distance(a + dir * t, b + dir * t, out var nearest) - radius;
                    if (d < 1e-4f) {
                        var n = c.Normal(nearest);
                        hits.Add(new RaycastHit { collider = c, distance = t, normal = n, point = nearest - n * c.Distance(nearest) });
                        break;
                    }
                    t += d;
                }
            }
            return hits;
        }
    }
}
