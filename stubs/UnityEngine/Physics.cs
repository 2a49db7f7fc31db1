// Part of the stand-in for the Unity engine: 2D physics.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }
    public enum CollisionDetectionMode2D { Discrete, Continuous }
    public enum RigidbodyInterpolation2D { None, Interpolate, Extrapolate }

    public class Rigidbody2D : Component
    {
        internal static readonly List<Rigidbody2D> All = new List<Rigidbody2D>();
        internal bool hasTarget;
        internal Vector2 target;

        public Rigidbody2D() { All.Add(this); Collider2D.bodyVersion++; }

        public Vector2 linearVelocity { get; set; }
        /// <summary>
        /// gravityScale, freezeRotation, collisionDetectionMode and interpolation are only stored
        /// in this stub. Physics2D.Simulate moves a dynamic body by linearVelocity alone, with no
        /// gravity and no collision response. In Unity a dynamic body also falls under gravity and
        /// is stopped by the colliders it hits.
        /// </summary>
        public float gravityScale { get; set; } = 1f;
        public bool freezeRotation { get; set; }
        public RigidbodyType2D bodyType { get; set; } = RigidbodyType2D.Dynamic;
        public CollisionDetectionMode2D collisionDetectionMode { get; set; }
        public RigidbodyInterpolation2D interpolation { get; set; }
        public bool simulated { get; set; } = true;

        /// <summary>
        /// In this stub the setter writes the transform at once and the getter reads the transform.
        /// In Unity this property is the body's own position, and the transform follows it only
        /// after the next physics step.
        /// </summary>
        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        /// <summary>
        /// The target is only stored here. The next Physics2D.Simulate jumps there without
        /// sweeping, and only for a simulated Dynamic body, so a Kinematic body never moves. In
        /// Unity, MovePosition is mainly used to move Kinematic bodies.
        /// </summary>
        public void MovePosition(Vector2 position) { target = position; hasTarget = true; }
    }

    /// <summary>
    /// This stub carries only collider, point and distance. Unity's RaycastHit2D also has normal,
    /// fraction, rigidbody and transform, and converts implicitly to bool (true when collider is
    /// set), so "if (hit)" works only against Unity.
    /// </summary>
    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point;
        public float distance;
    }

    // A collider's world shape: a circle (c, r) or an oriented box (c, axes ux/uy, half extents hx/hy),
    // with its axis-aligned bounds (c +- ex/ey).
    internal struct Shape2D
    {
        public bool box;
        public Vector2 c, ux, uy;
        public float r, hx, hy, ex, ey;
    }

    public abstract class Collider2D : Behaviour
    {
        internal static readonly List<Collider2D> All = new List<Collider2D>();
        internal static int bodyVersion;
        private static int nextId;
        internal readonly int id;
        internal bool shapeDirty = true;

        private struct Link { public Transform t; public Vector3 p; public Quaternion r; public Vector3 s; }
        private Link[] chain = new Link[0];
        private Shape2D shape;
        private Rigidbody2D body;
        private int bodyStamp = -1;
        // Broad phase bookkeeping (see Physics2D): the grid cells it sits in, and the last query that saw it.
        internal bool gridded;
        internal int cx0, cy0, cx1, cy1, seen;

        protected Collider2D() { id = ++nextId; All.Add(this); Physics2D.Added(this); }

        public bool isTrigger { get; set; }

        internal Rigidbody2D Body
        {
            get
            {
                if (bodyStamp != bodyVersion || (!ReferenceEquals(body, null) && body == null))
                {
                    body = GetComponentInParent<Rigidbody2D>();
                    bodyStamp = bodyVersion;
                }
                return body;
            }
        }

        internal abstract Shape2D Compute(Vector2 center, Vector2 right, Vector3 scale);

        // The world shape, recomputed only when the collider or a transform up its chain changed.
        internal Shape2D Shape
        {
            get
            {
                if (shapeDirty || !ChainUnchanged())
                {
                    Transform own = transform;
                    Vector3 right = own.rotation * Vector3.right;
                    shape = Compute(own.position, new Vector2(right.x, right.y), own.lossyScale);
                    int n = 0;
                    for (Transform t = own; !ReferenceEquals(t, null); t = t.parent) n++;
                    if (chain.Length != n) chain = new Link[n];
                    n = 0;
                    for (Transform t = own; !ReferenceEquals(t, null); t = t.parent)
                        chain[n++] = new Link { t = t, p = t.localPosition, r = t.localRotation, s = t.localScale };
                    shapeDirty = false;
                }
                return shape;
            }
        }

        private bool ChainUnchanged()
        {
            int i = 0;
            for (Transform t = transform; !ReferenceEquals(t, null); t = t.parent, i++)
            {
                if (i >= chain.Length) return false;
                Link l = chain[i];
                if (!ReferenceEquals(l.t, t) || !l.p.Equals(t.localPosition) || !l.r.Equals(t.localRotation) || !l.s.Equals(t.localScale))
                    return false;
            }
            return i == chain.Length;
        }

        // In the world: enabled, on an active GameObject, and its body (if any) simulated.
        internal bool InWorld
        {
            get
            {
                if (!enabled || !gameObject.activeInHierarchy) return false;
                Rigidbody2D b = Body;
                return ReferenceEquals(b, null) || b.simulated;
            }
        }
    }

    public class CircleCollider2D : Collider2D
    {
        private float radiusValue = 0.5f;
        public float radius { get => radiusValue; set { radiusValue = value; shapeDirty = true; } }

        internal override Shape2D Compute(Vector2 center, Vector2 right, Vector3 scale)
        {
            float r = Math.Abs(radiusValue) * Math.Max(Math.Abs(scale.x), Math.Abs(scale.y));
            return new Shape2D { c = center, r = r, ex = r, ey = r };
        }
    }

    public class BoxCollider2D : Collider2D
    {
        private Vector2 sizeValue = Vector2.one;
        public Vector2 size { get => sizeValue; set { sizeValue = value; shapeDirty = true; } }

        internal override Shape2D Compute(Vector2 center, Vector2 right, Vector3 scale) =>
            Physics2D.Box(center, right, Math.Abs(sizeValue.x * scale.x), Math.Abs(sizeValue.y * scale.y));
    }

    public static class Physics2D
    {
        // Broad phase. Colliders without a body (walls) sit in a grid of square cells, refreshed once
        // per epoch (each fixed step, each frame, each SyncTransforms); colliders with a body, new
        // ones and huge ones are "loose" and looked at by every query. Every candidate's shape is
        // re-validated against its transforms before the exact test.
        private const float CellSize = 4f;
        private const int MaxCells = 1024;
        private static readonly Dictionary<long, List<Collider2D>> grid = new Dictionary<long, List<Collider2D>>();
        private static readonly List<Collider2D> loose = new List<Collider2D>();
        private static readonly List<Collider2D> candidates = new List<Collider2D>();
        private static int epoch = 1, gridEpoch, lastFrame = -1, queryStamp;

        private static HashSet<long> touching = new HashSet<long>();
        private static readonly List<Collider2D> entered = new List<Collider2D>();

        // Positions live in transforms; this only starts a new broad-phase epoch.
        public static void SyncTransforms() { epoch++; }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance) =>
            Cast(origin, 0f, direction, distance);

        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance) =>
            Cast(origin, Math.Max(0f, radius), direction, distance);

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius)
        {
            Shape2D probe = Circle(point, Math.Max(0f, radius));
            var found = new List<Collider2D>();
            Gather(probe.c.x - probe.r, probe.c.y - probe.r, probe.c.x + probe.r, probe.c.y + probe.r);
            foreach (Collider2D c in candidates)
            {
                Shape2D s = c.Shape;
                if (BoundsOverlap(s, probe) && c.InWorld && Overlap(s, probe)) found.Add(c);
            }
            return found.ToArray();
        }

        private static RaycastHit2D Cast(Vector2 origin, float radius, Vector2 direction, float distance)
        {
            float length = float.IsNaN(distance) ? 0f : Math.Clamp(distance, 0f, 1e6f);
            float m = direction.magnitude;
            Vector2 d = m > 1e-9f ? direction / m : Vector2.zero;
            if (m <= 1e-9f) length = 0f;
            Vector2 end = origin + d * length;
            float minX = Math.Min(origin.x, end.x) - radius, maxX = Math.Max(origin.x, end.x) + radius;
            float minY = Math.Min(origin.y, end.y) - radius, maxY = Math.Max(origin.y, end.y) + radius;
            Gather(minX, minY, maxX, maxY);

            RaycastHit2D best = default;
            float bestT = float.PositiveInfinity;
            foreach (Collider2D c in candidates)
            {
                Shape2D s = c.Shape;
                if (s.c.x + s.ex < minX || s.c.x - s.ex > maxX || s.c.y + s.ey < minY || s.c.y - s.ey > maxY) continue;
                if (!c.InWorld) continue;
                if (!CastShape(s, origin, d, length, radius, out float t) || t >= bestT) continue;
                bestT = t;
                Vector2 centre = origin + d * t;
                best = new RaycastHit2D
                {
                    collider = c,
                    distance = t,
                    point = radius > 0f ? ClosestPoint(s, centre) : centre,
                };
            }
            return best;
        }

        // Fills candidates with the live, enabled colliders that may touch the given bounds.
        private static void Gather(float minX, float minY, float maxX, float maxY)
        {
            Refresh();
            candidates.Clear();
            int stamp = ++queryStamp;
            foreach (Collider2D c in loose) Consider(c, stamp);
            if (!CellRange(minX, minY, maxX, maxY, out int x0, out int y0, out int x1, out int y1))
            {
                foreach (Collider2D c in Collider2D.All) if (c.gridded) Consider(c, stamp);
                return;
            }
            for (int x = x0; x <= x1; x++)
                for (int y = y0; y <= y1; y++)
                    if (grid.TryGetValue(Key(x, y), out List<Collider2D> cell))
                        foreach (Collider2D c in cell) Consider(c, stamp);
        }

        private static void Consider(Collider2D c, int stamp)
        {
            if (c.seen == stamp) return;
            c.seen = stamp;
            if (c == null || ReferenceEquals(c.gameObject, null) || !c.enabled) return;
            candidates.Add(c);
        }

        private static long Key(int x, int y) => ((long)x << 32) | (uint)y;

        private static bool CellRange(float minX, float minY, float maxX, float maxY, out int x0, out int y0, out int x1, out int y1)
        {
            x0 = y0 = x1 = y1 = 0;
            if (!(Math.Abs(minX) < 1e6f && Math.Abs(minY) < 1e6f && Math.Abs(maxX) < 1e6f && Math.Abs(maxY) < 1e6f)) return false;
            x0 = (int)MathF.Floor(minX / CellSize); y0 = (int)MathF.Floor(minY / CellSize);
            x1 = (int)MathF.Floor(maxX / CellSize); y1 = (int)MathF.Floor(maxY / CellSize);
            return (long)(x1 - x0 + 1) * (y1 - y0 + 1) <= MaxCells;
        }

        // Once per epoch: drop destroyed colliders and put each body-less one in the cells of its bounds.
        private static void Refresh()
        {
            if (Host.Frame != lastFrame) { lastFrame = Host.Frame; epoch++; }
            if (gridEpoch == epoch) return;
            gridEpoch = epoch;
            loose.Clear();
            List<Collider2D> all = Collider2D.All;
            int kept = 0;
            for (int i = 0; i < all.Count; i++)
            {
                Collider2D c = all[i];
                if (c == null)
                {
                    if (c.gridded) Ungrid(c);
                    continue;
                }
                all[kept++] = c;
                bool want = !ReferenceEquals(c.gameObject, null) && ReferenceEquals(c.Body, null);
                int x0 = 0, y0 = 0, x1 = 0, y1 = 0;
                if (want)
                {
                    Shape2D s = c.Shape;
                    want = CellRange(s.c.x - s.ex, s.c.y - s.ey, s.c.x + s.ex, s.c.y + s.ey, out x0, out y0, out x1, out y1);
                }
                if (c.gridded && (!want || x0 != c.cx0 || y0 != c.cy0 || x1 != c.cx1 || y1 != c.cy1)) Ungrid(c);
                if (want && !c.gridded)
                {
                    c.gridded = true;
                    c.cx0 = x0; c.cy0 = y0; c.cx1 = x1; c.cy1 = y1;
                    for (int x = x0; x <= x1; x++)
                        for (int y = y0; y <= y1; y++)
                        {
                            long key = Key(x, y);
                            if (!grid.TryGetValue(key, out List<Collider2D> cell)) grid[key] = cell = new List<Collider2D>();
                            cell.Add(c);
                        }
                }
                if (!want) loose.Add(c);
            }
            all.RemoveRange(kept, all.Count - kept);
        }

        private static void Ungrid(Collider2D c)
        {
            c.gridded = false;
            for (int x = c.cx0; x <= c.cx1; x++)
                for (int y = c.cy0; y <= c.cy1; y++)
                    if (grid.TryGetValue(Key(x, y), out List<Collider2D> cell)) cell.Remove(c);
        }

        // Colliders made since the last refresh are looked at by every query until the next one.
        internal static void Added(Collider2D c) => loose.Add(c);

        // One fixed step: move the bodies, then report triggers that started to overlap. A pair that
        // already overlaps as the step begins (a trigger made or placed on a collider since the last
        // step) counts too, even when the move parts it.
        internal static void Simulate()
        {
            Collider2D.bodyVersion++;
            Rigidbody2D.All.RemoveAll(b => b == null);
            entered.Clear();
            epoch++;
            HashSet<long> start = Touching(touching);
            start.UnionWith(touching);
            float dt = Time.fixedDeltaTime;
            // Unlike Unity, only Dynamic bodies move here: Kinematic and Static bodies are skipped
            // even when they have a velocity or a MovePosition target.
            foreach (Rigidbody2D b in Rigidbody2D.All.ToArray())
            {
                if (b == null || ReferenceEquals(b.gameObject, null) || !b.simulated || b.bodyType != RigidbodyType2D.Dynamic || !b.gameObject.activeInHierarchy) continue;
                if (b.hasTarget)
                {
                    b.hasTarget = false;
                    b.position = b.target;
                }
                else if (b.linearVelocity.x != 0f || b.linearVelocity.y != 0f)
                {
                    b.position = b.position + b.linearVelocity * dt;
                }
            }

            epoch++;
            touching = Touching(start);

            // In this stub OnTriggerEnter2D is the only message sent, to both objects of each new
            // pair. Unity also sends OnTriggerStay2D and OnTriggerExit2D, and OnCollisionEnter2D,
            // Stay and Exit for non-trigger contacts; none of these happen here.
            Collider2D[] pairs = entered.ToArray();
            for (int k = 0; k + 1 < pairs.Length; k += 2)
            {
                Collider2D trigger = pairs[k], other = pairs[k + 1];
                if (trigger != null && other != null) Host.Send(trigger.gameObject, "OnTriggerEnter2D", other);
                if (trigger != null && other != null) Host.Send(other.gameObject, "OnTriggerEnter2D", trigger);
            }
        }

        // The overlapping trigger pairs now; those not in known are added to entered.
        private static HashSet<long> Touching(HashSet<long> known)
        {
            Refresh();
            var now = new HashSet<long>();
            foreach (Collider2D a in Collider2D.All.ToArray())
            {
                if (!a.isTrigger || ReferenceEquals(a.gameObject, null) || !a.InWorld) continue;
                Shape2D sa = a.Shape;
                Rigidbody2D ab = a.Body;
                Gather(sa.c.x - sa.ex, sa.c.y - sa.ey, sa.c.x + sa.ex, sa.c.y + sa.ey);
                foreach (Collider2D o in candidates)
                {
                    // A pair of triggers is handled once, from the one with the smaller id.
                    if (ReferenceEquals(o, a) || (o.isTrigger && o.id < a.id)) continue;
                    if (ReferenceEquals(ab, o.Body)) continue;
                    Shape2D so = o.Shape;
                    if (!BoundsOverlap(sa, so) || !o.InWorld || !Overlap(sa, so)) continue;
                    long key = a.id < o.id ? ((long)a.id << 32) | (uint)o.id : ((long)o.id << 32) | (uint)a.id;
                    now.Add(key);
                    if (!known.Contains(key)) { entered.Add(a); entered.Add(o); }
                }
            }
            return now;
        }

        // Geometry.

        internal static Shape2D Circle(Vector2 c, float r) => new Shape2D { c = c, r = r, ex = r, ey = r };

        // An oriented box of the given width and height whose x axis points along right.
        internal static Shape2D Box(Vector2 c, Vector2 right, float width, float height)
        {
            float m = right.magnitude;
            Vector2 ux = m > 1e-9f ? right / m : Vector2.right;
            Vector2 uy = new Vector2(-ux.y, ux.x);
            float hx = width * 0.5f, hy = height * 0.5f;
            return new Shape2D
            {
                box = true, c = c, ux = ux, uy = uy, hx = hx, hy = hy,
                ex = Math.Abs(ux.x) * hx + Math.Abs(uy.x) * hy,
                ey = Math.Abs(ux.y) * hx + Math.Abs(uy.y) * hy,
            };
        }

        private static bool BoundsOverlap(in Shape2D a, in Shape2D b) =>
            Math.Abs(a.c.x - b.c.x) <= a.ex + b.ex && Math.Abs(a.c.y - b.c.y) <= a.ey + b.ey;

        internal static bool Overlap(in Shape2D a, in Shape2D b)
        {
            if (!a.box && !b.box) return (a.c - b.c).sqrMagnitude <= (a.r + b.r) * (a.r + b.r);
            if (a.box && !b.box) return SqDistance(a, b.c) <= b.r * b.r;
            if (!a.box) return SqDistance(b, a.c) <= a.r * a.r;
            Vector2 d = b.c - a.c;
            return !Separated(a, b, d, a.ux) && !Separated(a, b, d, a.uy) && !Separated(a, b, d, b.ux) && !Separated(a, b, d, b.uy);
        }

        private static bool Separated(in Shape2D a, in Shape2D b, Vector2 d, Vector2 axis)
        {
            float ra = a.hx * Math.Abs(Vector2.Dot(a.ux, axis)) + a.hy * Math.Abs(Vector2.Dot(a.uy, axis));
            float rb = b.hx * Math.Abs(Vector2.Dot(b.ux, axis)) + b.hy * Math.Abs(Vector2.Dot(b.uy, axis));
            return Math.Abs(Vector2.Dot(d, axis)) > ra + rb;
        }

        // Squared distance from p to the shape (0 inside), measured in the box's own frame so that
        // points inside give exactly 0.
        internal static float SqDistance(in Shape2D s, Vector2 p)
        {
            Vector2 d = p - s.c;
            if (!s.box)
            {
                float m = d.magnitude - s.r;
                return m <= 0f ? 0f : m * m;
            }
            float x = Vector2.Dot(d, s.ux), y = Vector2.Dot(d, s.uy);
            float ox = Math.Max(Math.Abs(x) - s.hx, 0f), oy = Math.Max(Math.Abs(y) - s.hy, 0f);
            return ox * ox + oy * oy;
        }

        // The point of the shape nearest to p (p itself when inside).
        internal static Vector2 ClosestPoint(in Shape2D s, Vector2 p)
        {
            Vector2 d = p - s.c;
            if (!s.box)
            {
                float m = d.magnitude;
                return m <= s.r ? p : s.c + d * (s.r / m);
            }
            float x = Math.Clamp(Vector2.Dot(d, s.ux), -s.hx, s.hx);
            float y = Math.Clamp(Vector2.Dot(d, s.uy), -s.hy, s.hy);
            return s.c + s.ux * x + s.uy * y;
        }

        // Sweeps a circle of the given radius (0 = a ray) from o along unit d up to length; t is the
        // travelled distance at first contact (0 when it already touches the shape).
        internal static bool CastShape(in Shape2D s, Vector2 o, Vector2 d, float length, float radius, out float t)
        {
            t = 0f;
            if (SqDistance(s, o) <= radius * radius) return true;
            if (length <= 0f) return false;
            if (!s.box) return RayCircle(o - s.c, d, s.r + radius, length, out t);

            Vector2 rel = o - s.c;
            float ox = Vector2.Dot(rel, s.ux), oy = Vector2.Dot(rel, s.uy);
            float dx = Vector2.Dot(d, s.ux), dy = Vector2.Dot(d, s.uy);
            float best = float.PositiveInfinity;
            // The box grown by the radius: two crossed boxes and four corner circles.
            if (RaySlab(ox, oy, dx, dy, s.hx + radius, s.hy, length, out float u)) best = u;
            if (radius > 0f)
            {
                if (RaySlab(ox, oy, dx, dy, s.hx, s.hy + radius, length, out u) && u < best) best = u;
                for (int k = 0; k < 4; k++)
                {
                    float cx = (k & 1) == 0 ? s.hx : -s.hx, cy = (k & 2) == 0 ? s.hy : -s.hy;
                    if (RayCircle(new Vector2(ox - cx, oy - cy), new Vector2(dx, dy), radius, length, out u) && u < best) best = u;
                }
            }
            if (best > length) return false;
            t = best;
            return true;
        }

        // Ray from m (relative to the circle's centre) along unit d.
        private static bool RayCircle(Vector2 m, Vector2 d, float r, float length, out float t)
        {
            t = 0f;
            float c = m.sqrMagnitude - r * r;
            if (c <= 0f) return true;
            float b = Vector2.Dot(m, d);
            if (b >= 0f) return false;
            float disc = b * b - c;
            if (disc < 0f) return false;
            t = -b - MathF.Sqrt(disc);
            return t <= length;
        }

        // Ray against the axis-aligned box |x| <= hx, |y| <= hy.
        private static bool RaySlab(float ox, float oy, float dx, float dy, float hx, float hy, float length, out float t)
        {
            t = 0f;
            float lo = 0f, hi = length;
            if (!Slab(ox, dx, hx, ref lo, ref hi) || !Slab(oy, dy, hy, ref lo, ref hi)) return false;
            t = lo;
            return true;
        }

        private static bool Slab(float o, float d, float h, ref float lo, ref float hi)
        {
            if (Math.Abs(d) < 1e-12f) return o >= -h && o <= h;
            float t1 = (-h - o) / d, t2 = (h - o) / d;
            if (t1 > t2) (t1, t2) = (t2, t1);
            if (t1 > lo) lo = t1;
            if (t2 < hi) hi = t2;
            return lo <= hi;
        }
    }
}
