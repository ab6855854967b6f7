// Stand-in for the Unity engine's 2D physics (UnityEngine): box and circle colliders in world space
// (position and scale; rotation ignored), point and circle overlap queries with layer masks,
// rigidbodies with velocity, forces and gravity, hinge joints, and trigger enter messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
        /// <summary>
        /// Only the built-in layer names resolve here; a layer named in the project's settings
        /// gives -1 in this stub, while Unity returns its index.
        /// </summary>
        public static int NameToLayer(string name) => Array.IndexOf(names, name);
    }

    public class PhysicsMaterial2D : Object { }

    public enum RigidbodyType2D { Dynamic, Kinematic, Static }

    public class Rigidbody2D : Component
    {
        public float mass = 1f, gravityScale = 1f, drag;
        public RigidbodyType2D bodyType = RigidbodyType2D.Dynamic;
        public bool simulated = true;
        Vector2 v;
        internal Vector2 force;
        public Vector2 velocity { get => v; set => v = value; }
        public bool isKinematic { get => bodyType != RigidbodyType2D.Dynamic; set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        /// <summary>
        /// Setting position writes the transform at once in this stub; Unity moves the body and
        /// applies the change to the transform only after its next physics step.
        /// </summary>
        public Vector2 position { get => transform.position; set => transform.position = new Vector3(value.x, value.y, transform.position.z); }
        public void AddForce(Vector2 f) => force += f;
    }

    public class Joint2D : Behaviour
    {
        public Rigidbody2D connectedBody;
        public Rigidbody2D attachedRigidbody => GetComponent<Rigidbody2D>();
    }
    public class AnchoredJoint2D : Joint2D
    {
        public Vector2 anchor, connectedAnchor;
        public bool autoConfigureConnectedAnchor = true;
        internal bool configured;
    }
    /// <summary>Pins its anchor to the connected body's anchor (a world point when there is no connected body).</summary>
    public class HingeJoint2D : AnchoredJoint2D { }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>(true);
        internal Vector2 Center => transform.position;
        internal Vector2 Scale { get { Vector3 s = transform.lossyScale; return new Vector2(Math.Abs(s.x), Math.Abs(s.y)); } }
        internal virtual Rect Box => new Rect(Center, Vector2.zero);
        public virtual bool OverlapPoint(Vector2 p) => false;
        // A collider of zero width or height (or radius) touches nothing, as in Unity.
        internal bool Live => isActiveAndEnabled && Box.width > 0 && Box.height > 0;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal override Rect Box { get { Vector2 c = Center, s = new Vector2(size.x * Scale.x, size.y * Scale.y); return new Rect(c - s / 2, s); } }
        public override bool OverlapPoint(Vector2 p) => Box.Contains(p);
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        internal float WorldRadius => radius * Math.Max(Scale.x, Scale.y);
        internal override Rect Box { get { float r = WorldRadius; return new Rect(Center - new Vector2(r, r), new Vector2(2 * r, 2 * r)); } }
        public override bool OverlapPoint(Vector2 p) => (p - Center).sqrMagnitude <= WorldRadius * WorldRadius;
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = -5;
        public static Vector2 gravity = new Vector2(0, -9.81f);
        static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        static IEnumerable<Collider2D> Colliders(int layerMask) =>
            Object.FindObjectsOfType<Collider2D>().Where(c => c.Live && (layerMask & (1 << c.gameObject.layer)) != 0);

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers) => OverlapPointAll(point, layerMask).FirstOrDefault();
        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = DefaultRaycastLayers) =>
            Colliders(layerMask).Where(c => c.OverlapPoint(point)).OrderBy(c => c.transform.position.z).ToArray();
        static bool CircleBox(Vector2 c, float r, Rect box)
        {
            float x = Mathf.Clamp(c.x, box.xMin, box.xMax), y = Mathf.Clamp(c.y, box.yMin, box.yMax);
            return (c - new Vector2(x, y)).sqrMagnitude <= r * r;
        }
        static bool Overlap(Collider2D a, Collider2D b)
        {
            if (a is CircleCollider2D ca && b is CircleCollider2D cb)
            {
                float r = ca.WorldRadius + cb.WorldRadius;
                return (ca.Center - cb.Center).sqrMagnitude <= r * r;
            }
            if (a is CircleCollider2D c1) return CircleBox(c1.Center, c1.WorldRadius, b.Box);
            if (b is CircleCollider2D c2) return CircleBox(c2.Center, c2.WorldRadius, a.Box);
            Rect x = a.Box, y = b.Box;
            return x.xMin <= y.xMax && y.xMin <= x.xMax && x.yMin <= y.yMax && y.yMin <= x.yMax;
        }

        /// <summary>One physics step: integrate the bodies, hold the hinges, then send trigger messages.</summary>
        internal static void Simulate(float dt)
        {
            if (dt <= 0) return;
            var bodies = Object.FindObjectsOfType<Rigidbody2D>().Where(b => b.simulated).ToArray();
            var before = bodies.ToDictionary(b => b, b => b.position);
            foreach (Rigidbody2D b in bodies)
            {
                if (b.bodyType == RigidbodyType2D.Dynamic)
                {
                    b.velocity += (gravity * b.gravityScale + b.force / b.mass) * dt;
                    b.velocity *= 1f / (1f + b.drag * dt);
                }
                b.force = Vector2.zero;
                // A body at rest leaves its transform alone (under a zero-scale parent a write would lose its place).
                if (b.bodyType != RigidbodyType2D.Static && b.velocity != Vector2.zero) b.position += b.velocity * dt;
            }
            var hinges = Object.FindObjectsOfType<HingeJoint2D>().Where(h => h.isActiveAndEnabled && h.attachedRigidbody != null).ToArray();
            foreach (HingeJoint2D h in hinges)
                if (h.autoConfigureConnectedAnchor && !h.configured)
                {
                    Vector2 world = h.transform.TransformPoint(h.anchor);
                    h.connectedAnchor = h.connectedBody != null ? (Vector2)h.connectedBody.transform.InverseTransformPoint(world) : world;
                    h.configured = true;
                }
            // Hinges are held by moving body positions toward each other over ten passes, and
            // velocities are then rebuilt from the moves, not by Unity's joint solver; this stub
            // has no hinge motor or limits.
            for (int i = 0; i < 10 && hinges.Length > 0; i++)
                foreach (HingeJoint2D h in hinges)
                {
                    Rigidbody2D a = h.attachedRigidbody, c = h.connectedBody;
                    Vector2 pa = h.transform.TransformPoint(h.anchor);
                    Vector2 pc = c != null ? (Vector2)c.transform.TransformPoint(h.connectedAnchor) : h.connectedAnchor;
                    bool aMoves = a.bodyType == RigidbodyType2D.Dynamic, cMoves = c != null && c.bodyType == RigidbodyType2D.Dynamic;
                    Vector2 d = pc - pa;
                    if (aMoves && cMoves) { a.position += d * 0.5f; c.position -= d * 0.5f; }
                    else if (aMoves) a.position += d;
                    else if (cMoves) c.position -= d;
                }
            if (hinges.Length > 0)
                foreach (Rigidbody2D b in bodies) if (b.bodyType == RigidbodyType2D.Dynamic) b.velocity = (b.position - before[b]) / dt;
            Triggers();
        }

        static void Triggers()
        {
            var all = Object.FindObjectsOfType<Collider2D>().Where(c => c.Live).ToArray();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < all.Length; i++)
                for (int j = i + 1; j < all.Length; j++)
                {
                    Collider2D a = all[i], b = all[j];
                    if (!a.isTrigger && !b.isTrigger) continue;
                    Rigidbody2D ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                    if (ra == null && rb == null || ra == rb) continue;
                    if (Overlap(a, b)) now.Add((a, b));
                }
            // Only OnTriggerEnter2D is sent; unlike Unity, this stub never sends OnTriggerStay2D
            // or OnTriggerExit2D, and colliders that are not triggers pass through each other with
            // no collision response or collision messages.
            foreach (var p in now) if (!touching.Contains(p)) Send(p, "OnTriggerEnter2D");
            touching = now;
        }
        static void Send((Collider2D a, Collider2D b) p, string message)
        {
            foreach (MonoBehaviour mb in p.a.GetComponents<MonoBehaviour>()) if (mb.isActiveAndEnabled) Messages.Send(mb, message, p.b);
            foreach (MonoBehaviour mb in p.b.GetComponents<MonoBehaviour>()) if (mb.isActiveAndEnabled) Messages.Send(mb, message, p.a);
        }
        internal static void Reset() { touching.Clear(); gravity = new Vector2(0, -9.81f); }
    }
}
