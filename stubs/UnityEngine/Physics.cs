// Stand-in for the engine's 2D physics: colliders hold their shape, and Physics2D's queries test those shapes
// geometrically against the enabled colliders in the scene. Nothing moves or collides on its own.
using System.Collections.Generic;

namespace UnityEngine
{
    // A circle (half = 0) or a box rotated by angle degrees, in world space.
    struct Shape2D
    {
        public Vector2 center, half;
        public float radius, angle;
        Vector2 Axis(int i) { float a = angle * Mathf.Deg2Rad; return i == 0 ? new Vector2(Mathf.Cos(a), Mathf.Sin(a)) : new Vector2(-Mathf.Sin(a), Mathf.Cos(a)); }
        float Reach(Vector2 axis) => radius + Mathf.Abs(half.x * Vector2.Dot(Axis(0), axis)) + Mathf.Abs(half.y * Vector2.Dot(Axis(1), axis));
        Vector2 Closest(Vector2 p)
        {
            Vector2 d = p - center;
            return center + Axis(0) * Mathf.Clamp(Vector2.Dot(d, Axis(0)), -half.x, half.x) + Axis(1) * Mathf.Clamp(Vector2.Dot(d, Axis(1)), -half.y, half.y);
        }
        // Boxes are compared on their own axes; a circle also on the line from the box's nearest point.
        public bool Overlaps(Shape2D o)
        {
            var axes = new List<Vector2> { Axis(0), Axis(1), o.Axis(0), o.Axis(1) };
            Vector2 gap = o.center - center;
            if (half == Vector2.zero) axes.Add(o.Closest(center) - center);
            if (o.half == Vector2.zero) axes.Add(Closest(o.center) - o.center);
            foreach (Vector2 axis in axes)
                if (axis.sqrMagnitude > 1e-12f && Mathf.Abs(Vector2.Dot(gap, axis.normalized)) > Reach(axis.normalized) + o.Reach(axis.normalized)) return false;
            return true;
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        /// <summary>
        /// The collider's centre is always its transform position: unlike Unity's Collider2D, no
        /// offset can shift it.
        /// </summary>
        internal virtual Shape2D Shape => new Shape2D { center = transform.position, angle = transform.eulerAngles.z };
        protected Vector2 Scale => transform.lossyScale;
        public Bounds bounds
        {
            get
            {
                Shape2D s = Shape;
                float a = s.angle * Mathf.Deg2Rad, c = Mathf.Abs(Mathf.Cos(a)), n = Mathf.Abs(Mathf.Sin(a));
                return new Bounds(s.center, 2 * new Vector2(c * s.half.x + n * s.half.y + s.radius, n * s.half.x + c * s.half.y + s.radius));
            }
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = .5f;
        internal override Shape2D Shape
        {
            get { Shape2D s = base.Shape; s.radius = radius * Mathf.Max(Mathf.Abs(Scale.x), Mathf.Abs(Scale.y)); return s; }
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        internal override Shape2D Shape
        {
            get { Shape2D s = base.Shape; s.half = Vector2.Scale(size, new Vector2(Mathf.Abs(Scale.x), Mathf.Abs(Scale.y))) / 2; return s; }
        }
    }

    public struct ContactFilter2D
    {
        public bool useTriggers;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public float distance;
        public Vector2 centroid;
    }

    public static class Physics2D
    {
        static List<Collider2D> Overlap(Shape2D query, bool triggers)
        {
            var hits = new List<Collider2D>();
            foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
                if (c.isActiveAndEnabled && (triggers || !c.isTrigger) && query.Overlaps(c.Shape)) hits.Add(c);
            return hits;
        }
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) => Overlap(new Shape2D { center = point, radius = radius }, true).ToArray();
        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle) => Overlap(new Shape2D { center = point, half = size / 2, angle = angle }, true).ToArray();
        public static int OverlapCircle(Vector2 point, float radius, ContactFilter2D filter, List<Collider2D> results)
        {
            results.Clear();
            results.AddRange(Overlap(new Shape2D { center = point, radius = radius }, filter.useTriggers));
            return results.Count;
        }
        // The circle is moved along the path in steps of half its radius; each collider reports the first step that touches it.
        public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance)
        {
            var hits = new List<RaycastHit2D>();
            var seen = new HashSet<Collider2D>();
            // Unlike Unity, whose cast gives the exact distance at first contact, a hit here
            // carries the sampled step's distance and centre; with distance 10 and radius 1, steps
            // = ceil(10 / 0.5) = 20, so hits fall on multiples of 0.5. The 1000-step cap lets long
            // casts step farther than half the radius.
            int steps = Mathf.Clamp(Mathf.CeilToInt(distance / Mathf.Max(radius * .5f, .005f)), 1, 1000);
            for (int i = 0; i <= steps; i++)
            {
                float along = distance * i / steps;
                Vector2 at = origin + direction.normalized * along;
                foreach (Collider2D c in Overlap(new Shape2D { center = at, radius = radius }, true))
                    if (seen.Add(c)) hits.Add(new RaycastHit2D { collider = c, distance = along, centroid = at });
            }
            return hits.ToArray();
        }
    }
}
