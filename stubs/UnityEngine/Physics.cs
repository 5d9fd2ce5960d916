// Stand-in for the Unity engine's 2D physics queries (UnityEngine): axis-aligned box colliders,
// point overlaps and ray casts over the enabled colliders of active objects. Not Unity's code.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
    }

    /// <summary>
    /// 1 by 1 unless sized, centred on its transform.
    /// </summary>
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
    }

    /// <summary>
    /// MovePosition moves the body at once.
    /// </summary>
    public class Rigidbody2D : Component
    {
        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        public void MovePosition(Vector2 position)
        {
            this.position = position;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        internal float distance;

        public static implicit operator bool(RaycastHit2D hit)
        {
            return hit.collider != null;
        }
    }

    public static class Physics2D
    {
        static IEnumerable<BoxCollider2D> Colliders()
        {
            return Engine.Active<BoxCollider2D>().Where(c => c.enabled);
        }

        public static Collider2D OverlapPoint(Vector2 point)
        {
            return Colliders().FirstOrDefault(c => Enter(c, point, new Vector2(1, 0), 0) == 0);
        }

        /// <summary>
        /// Hits sorted by distance; a ray that starts inside a box hits it at 0.
        /// </summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity)
        {
            direction = direction * (1 / (float)System.Math.Sqrt(direction.sqrMagnitude));
            return Colliders().Select(c => new RaycastHit2D { collider = c, distance = Enter(c, origin, direction, distance) })
                .Where(h => h.distance >= 0).OrderBy(h => h.distance).ToArray();
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity)
        {
            return RaycastAll(origin, direction, distance).FirstOrDefault();
        }

        /// <summary>
        /// Where along the ray it enters the box, edges included: 0 from inside, -1 for a miss.
        /// </summary>
        static float Enter(BoxCollider2D box, Vector2 origin, Vector2 direction, float distance)
        {
            Vector2 centre = box.transform.position;
            float near = 0, far = distance;
            var axes = new[] { (origin.x, direction.x, centre.x, box.size.x), (origin.y, direction.y, centre.y, box.size.y) };
            foreach (var (start, step, middle, size) in axes)
            {
                float low = middle - size / 2, high = middle + size / 2;
                if (step == 0)
                {
                    if (start < low || start > high)
                        return -1;
                    continue;
                }
                float t1 = (low - start) / step, t2 = (high - start) / step;
                near = System.Math.Max(near, System.Math.Min(t1, t2));
                far = System.Math.Min(far, System.Math.Max(t1, t2));
            }
            return near <= far ? near : -1;
        }
    }
}
