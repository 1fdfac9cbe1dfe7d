/*
 * Keeps an axis-aligned box as two corner vectors and tests it against a sphere. A new box starts
 * empty, with min at +∞ and max at −∞, so the first point added sets both corners. The mutating
 * methods change this box and return it for chaining. Ray only bundles an origin and a direction.
 */
using System;

namespace Vector_Functions_3D
{
    /// <summary>
    /// Axis-aligned box. A new box is empty: min above max.
    /// </summary>
    public class Box3
    {
        public Vector3 min = new Vector3(double.PositiveInfinity, double.PositiveInfinity, double.PositiveInfinity);
        public Vector3 max = new Vector3(double.NegativeInfinity, double.NegativeInfinity, double.NegativeInfinity);

        /// <summary>
        /// Copies the values into the existing corner vectors, so the arguments can change
        /// afterwards without affecting the box.
        /// </summary>
        public Box3 set(Vector3 min, Vector3 max)
        {
            this.min.copy(min);
            this.max.copy(max);
            return this;
        }

        /// <summary>
        /// Grows the current bounds and does not reset them first. An empty array leaves the box
        /// unchanged.
        /// </summary>
        public Box3 setFromPoints(Vector3[] points)
        {
            foreach (Vector3 p in points)
            {
                min.set(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
                max.set(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
            }
            return this;
        }

        /// <summary>
        /// Example: min (0,0,0) and max (2,4,6) give (1,2,3). An empty box gives NaN, because +∞
        /// plus −∞ is NaN.
        /// </summary>
        public Vector3 center(Vector3 optionalTarget)
        {
            Vector3 result = optionalTarget ?? new Vector3();
            return result.set((min.x + max.x) / 2, (min.y + max.y) / 2, (min.z + max.z) / 2);
        }

        /// <summary>
        /// A negative s shrinks the box.
        /// </summary>
        public Box3 expandByScalar(double s)
        {
            min.set(min.x - s, min.y - s, min.z - s);
            max.set(max.x + s, max.y + s, max.z + s);
            return this;
        }

        /// <summary>
        /// True when the box point nearest to the sphere's centre lies within its radius. The first
        /// argument is not used.
        /// </summary>
        public bool intersectsSphere(object unused, Sphere sphere)
        {
            Vector3 c = sphere.center;
            // Clamps the centre into the box on each axis. Example: box (0,0,0) to (1,1,1) with
            // centre (3,0.5,0.5) gives nearest (1,0.5,0.5), a squared distance of 4, which hits
            // when the radius is 2 or more.
            Vector3 nearest = new Vector3(Math.Max(min.x, Math.Min(max.x, c.x)), Math.Max(min.y, Math.Min(max.y, c.y)), Math.Max(min.z, Math.Min(max.z, c.z)));
            return nearest.distanceToSquared(c) <= sphere.radius * sphere.radius;
        }
    }

    /// <summary>
    /// The constructor stores the given vectors themselves, not copies.
    /// </summary>
    public class Ray
    {
        public Vector3 origin = null;
        public Vector3 direction = null;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction;
        }
    }
}
