// Stand-in for Unity's colliders and CharacterController (Unity engine not available here): axis-aligned shapes, rotation ignored.
using System;

namespace UnityEngine
{
    public enum CollisionFlags { None = 0, Below = 4 }

    public class Collider : Behaviour
    {
        public bool isTrigger;

        internal virtual Bounds LocalBounds => default;

        // World box: position plus the scaled local box.
        public Bounds bounds
        {
            get
            {
                Bounds local = LocalBounds;
                Vector3 s = transform.lossyScale;
                return new Bounds(transform.position + Vector3.Scale(local.center, s),
                    Vector3.Scale(local.size, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z))));
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;
        internal override Bounds LocalBounds => new Bounds(center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        internal override Bounds LocalBounds => new Bounds(center, Vector3.one * (radius * 2));
        internal float WorldRadius { get { Vector3 e = bounds.extents; return Mathf.Max(e.x, Mathf.Max(e.y, e.z)); } }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        internal override Bounds LocalBounds => sharedMesh != null ? sharedMesh.bounds : default;
    }

    public class CharacterController : Collider
    {
        private const float StepOffset = 0.3f;
        public Vector3 center = Vector3.zero;
        public float height = 2f;
        public float radius = 0.5f;
        [field: NonSerialized] public bool isGrounded { get; private set; }

        internal override Bounds LocalBounds => new Bounds(center, new Vector3(radius * 2, Mathf.Max(height, radius * 2), radius * 2));

        // Moves by motion and stands on the highest solid top under the footprint that the feet reach or pass,
        // stepping up at most StepOffset; with nothing there it just moves (falls). A solid side rising higher than
        // StepOffset above the feet stops the move along x or z there, so the character slides along it.
        public CollisionFlags Move(Vector3 motion)
        {
            if (!enabled)
            {
                return CollisionFlags.None;
            }
            Bounds body = bounds;
            float feet = body.min.y;
            motion.x = Physics.Blocked(gameObject, this, body, 0, motion.x, feet + StepOffset);
            body.center += new Vector3(motion.x, 0, 0);
            motion.z = Physics.Blocked(gameObject, this, body, 2, motion.z, feet + StepOffset);
            body.center += new Vector3(0, motion.y, motion.z);
            float top = Physics.GroundTop(gameObject, this, body, feet + StepOffset);
            // Grounded when the move pressed down onto a top (float dust allowed) or sank into one: a Move(zero) ungrounds.
            isGrounded = body.min.y <= top + (motion.y < 0 ? 1e-4f : -1e-4f);
            if (isGrounded)
            {
                motion.y += top - body.min.y;
            }
            transform.position += motion;
            return isGrounded ? CollisionFlags.Below : CollisionFlags.None;
        }
    }
}
