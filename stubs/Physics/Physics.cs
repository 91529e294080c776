// Stand-in for Unity's physics (Unity engine not available here): Rigidbody gravity and landing, overlaps, trigger events.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Only Impulse exists in this stub; Unity's ForceMode also has Force, Acceleration and
    /// VelocityChange.
    /// </summary>
    public enum ForceMode { Impulse = 1 }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public bool useGravity = true;
        [field: NonSerialized] public Vector3 velocity { get; set; }

        // Mass is 1, so an impulse is a change of velocity.
        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (!isKinematic)
            {
                velocity += force;
            }
        }

        /// <summary>
        /// The position changes at once in this stub, whereas Unity moves the body during the next
        /// physics step.
        /// </summary>
        public void MovePosition(Vector3 position) => transform.position = position;

        // Falls, and stops on the top of a solid collider that its bottom reaches.
        internal void Step(float dt)
        {
            if (isKinematic)
            {
                return;
            }
            if (useGravity)
            {
                velocity += Vector3.up * (Physics.Gravity * dt);
            }
            Collider own = GetComponent<Collider>();
            Bounds body = own != null && own.enabled && !own.isTrigger ? own.bounds : new Bounds(transform.position, Vector3.zero);
            float bottom = body.min.y;
            Vector3 motion = velocity * dt;
            body.center += motion;
            float top = Physics.GroundTop(gameObject, own, body, bottom + 0.01f);
            if (body.min.y <= top)
            {
                motion.y += top - body.min.y;
                // Landing zeroes the whole velocity, the horizontal part too; there is no side
                // collision, friction or bounce as in Unity.
                velocity = Vector3.zero;
            }
            transform.position += motion;
        }
    }

    public static class Physics
    {
        /// <summary>
        /// Gravity is fixed here, while Unity's Physics.gravity can be set.
        /// </summary>
        internal const float Gravity = -9.81f;
        private static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();
        private static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        /// <summary>
        /// No layer mask or trigger query option is taken, unlike Unity's overloads.
        /// </summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius) =>
            Live().Where(c => Touches(c, position, radius)).ToArray();

        public static void IgnoreCollision(Collider a, Collider b, bool ignore)
        {
            if (ignore)
            {
                ignored.Add((a, b));
                ignored.Add((b, a));
            }
            else
            {
                ignored.Remove((a, b));
                ignored.Remove((b, a));
            }
        }

        // Called by the player loop after each FixedUpdate step.
        internal static void Simulate(float dt)
        {
            foreach (Rigidbody body in Object.FindObjectsByType<Rigidbody>(FindObjectsSortMode.None))
            {
                body.Step(dt);
            }

            // A pair with a trigger that overlaps now and did not last step enters.
            Collider[] live = Live().ToArray();
            // Only OnTriggerEnter is sent, never OnTriggerStay, OnTriggerExit or collision
            // messages, and unlike Unity no Rigidbody is needed on either collider.
            var now = new HashSet<(Collider, Collider)>();
            var entered = new List<(Collider, Collider)>();
            for (int i = 0; i < live.Length; i++)
            {
                for (int j = i + 1; j < live.Length; j++)
                {
                    Collider a = live[i], b = live[j];
                    if (!(a.isTrigger || b.isTrigger) || a.gameObject == b.gameObject || ignored.Contains((a, b)) || !Touches(a, b))
                    {
                        continue;
                    }
                    now.Add((a, b));
                    if (!touching.Contains((a, b)) && !touching.Contains((b, a)))
                    {
                        entered.Add((a, b));
                    }
                }
            }
            touching = now;
            foreach ((Collider a, Collider b) in entered)
            {
                SendTriggerEnter(a, b);
                SendTriggerEnter(b, a);
            }
        }

        // Highest top of a solid collider (not self's, not a character's) under body's footprint, at most maxTop.
        internal static float GroundTop(GameObject self, Collider selfCollider, Bounds body, float maxTop)
        {
            float best = float.NegativeInfinity;
            foreach (Collider c in Solids(self, selfCollider))
            {
                Bounds b = c.bounds;
                if (b.min.x < body.max.x && b.max.x > body.min.x && b.min.z < body.max.z && b.max.z > body.min.z
                    && b.max.y <= maxTop && b.max.y > best)
                {
                    best = b.max.y;
                }
            }
            return best;
        }

        // move along axis (0 x, 2 z) cut short where body would enter the side of a solid collider whose top is above
        // stepTop; a collider body already overlaps along axis does not stop it (so it can get out).
        internal static float Blocked(GameObject self, Collider selfCollider, Bounds body, int axis, float move, float stepTop)
        {
            int across = 2 - axis;
            foreach (Collider c in Solids(self, selfCollider))
            {
                Bounds b = c.bounds;
                if (b.max.y <= stepTop || b.min.y >= body.max.y || b.min[across] >= body.max[across] || b.max[across] <= body.min[across])
                {
                    continue;
                }
                if (move > 0 && body.max[axis] <= b.min[axis] + 1e-4f)
                {
                    move = Math.Min(move, b.min[axis] - body.max[axis]);
                }
                else if (move < 0 && body.min[axis] >= b.max[axis] - 1e-4f)
                {
                    move = Math.Max(move, b.max[axis] - body.min[axis]);
                }
            }
            return move;
        }

        // Solid colliders that can hold self up or stop it: not self's, not triggers, not characters, not ignored.
        private static IEnumerable<Collider> Solids(GameObject self, Collider selfCollider) =>
            Live().Where(c => c.gameObject != self && !c.isTrigger && !(c is CharacterController) && !ignored.Contains((selfCollider, c)));

        private static IEnumerable<Collider> Live() =>
            Object.FindObjectsByType<Collider>(FindObjectsSortMode.None).Where(c => c.enabled && c.gameObject.activeInHierarchy);

        private static bool Touches(Collider a, Collider b)
        {
            if (a is SphereCollider s)
            {
                return Touches(b, s.bounds.center, s.WorldRadius);
            }
            if (b is SphereCollider t)
            {
                return Touches(a, t.bounds.center, t.WorldRadius);
            }
            Bounds x = a.bounds, y = b.bounds;
            return x.min.x < y.max.x && x.max.x > y.min.x && x.min.y < y.max.y && x.max.y > y.min.y
                && x.min.z < y.max.z && x.max.z > y.min.z;
        }

        private static bool Touches(Collider c, Vector3 point, float radius)
        {
            if (c is SphereCollider s)
            {
                return Vector3.Distance(s.bounds.center, point) < radius + s.WorldRadius;
            }
            Bounds b = c.bounds;
            Vector3 closest = Vector3.Max(b.min, Vector3.Min(b.max, point));
            return (closest - point).sqrMagnitude < radius * radius;
        }

        private static void SendTriggerEnter(Collider to, Collider other)
        {
            if (to == null || other == null)
            {
                return;
            }
            foreach (MonoBehaviour m in to.GetComponents<MonoBehaviour>())
            {
                Engine.Call(m, "OnTriggerEnter", other);
            }
        }
    }
}
