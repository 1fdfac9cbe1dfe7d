/*
 * Models a sphere as a center vector plus a radius, with chainable methods that change the
 * instance in place and return it. Fitting to points takes the center either from a supplied
 * vector or from the middle of the points' bounding box, then uses the distance to the farthest
 * point as the radius. Containment and intersection tests compare squared distances against
 * squared radii, so no square root is needed. The three-argument constructor stores the caller's
 * vector itself, so later in-place edits such as set, translate or applyMatrix4 also change that
 * caller's vector.
 */
using System;
using System.Linq;

namespace Vector_Functions_3D
{
    public class Sphere
    {
        public Vector3 center = null;
        public double radius = 0;

        public Sphere()
        {
            this.center = new Vector3();
            this.radius = 0;
        }

        public Sphere(double radius)
        {
            this.center = new Vector3();
            this.radius = radius;
        }

        public Sphere(Vector3 center, double radius)
        {
            // A null center falls back to the origin. Otherwise the reference is kept, not copied.
            this.center = center != null ? center : new Vector3();
            this.radius = radius;
        }

        public Sphere set(Vector3 center, double radius)
        {
            this.center.copy(center);
            this.radius = radius;

            return this;
        }

        /// <summary>
        /// Overwrites this.center through the local alias. With an empty points array the radius
        /// becomes 0. Example: points (0,0,0) and (2,0,0) with no optional center give center
        /// (1,0,0), a largest squared distance of 1, and radius 1.
        /// </summary>
        public Sphere setFromPoints(Vector3[] points, Vector3 optionalCenter)
        {
            Box3 box = new Box3();
            Vector3 center = this.center;

            if (optionalCenter != null)
            {
                center.copy(optionalCenter);
            }
            else
            {
                box.setFromPoints(points).center(center);
            }

            // Squared distances are compared and a single Math.Sqrt runs at the end, which gives
            // the same maximum because squaring is monotonic for non-negative values.
            double maxRadiusSq = 0;

            for (int i = 0, il = points.Length; i < il; i++)
            {
                maxRadiusSq = Math.Max(maxRadiusSq, center.distanceToSquared(points[i]));
            }

            this.radius = Math.Sqrt(maxRadiusSq);
            return this;
        }

        public Sphere clone()
        {
            Sphere tempSphere = new Sphere();
            tempSphere.copy(this);

            return tempSphere;
        }

        public Sphere copy(Sphere sphere)
        {
            this.center.copy(sphere.center);
            this.radius = sphere.radius;

            return this;
        }

        /// <summary>
        /// A radius of exactly zero counts as empty, as does any negative radius.
        /// </summary>
        public bool empty()
        {
            return (this.radius <= 0);
        }

        public bool containsPoint(Vector3 point)
        {
            return (point.distanceToSquared(this.center) <= (this.radius * this.radius));
        }

        /// <summary>
        /// Signed result: negative inside, zero on the surface, positive outside. Example: center
        /// at the origin, radius 2 and point (1,0,0) give -1.
        /// </summary>
        public double distanceToPoint(Vector3 point)
        {
            return (point.distanceTo(this.center) - this.radius);
        }

        /// <summary>
        /// Touching spheres count as intersecting because the test uses &lt;=. Example: radii 1 and
        /// 2 with centers 3 apart give 9 &lt;= 9, so the result is true.
        /// </summary>
        public bool intersectsSphere(Sphere sphere)
        {
            double radiusSum = this.radius + sphere.radius;
            return (sphere.center.distanceToSquared(this.center) <= (radiusSum * radiusSum));
        }

        public bool intersectsBox(Box3 box)
        {
            return box.intersectsSphere(null, this);
        }

        /// <summary>
        /// A point inside or on the sphere comes back as an unchanged copy. A point outside is
        /// moved along the direction from the center and placed on the surface. If optionalTarget
        /// is given, it is overwritten and returned.
        /// </summary>
        public Vector3 clampPoint(Vector3 point, Vector3 optionalTarget)
        {
            double deltaLengthSq = this.center.distanceToSquared(point);
            Vector3 result = new Vector3();
            if (optionalTarget != null) { result = optionalTarget; }

            result.copy(point);

            if (deltaLengthSq > (this.radius * this.radius))
            {
                result.sub(this.center).normalize();
                result.multiplyScalar(this.radius).add(this.center);
            }

            return result;
        }

        /// <summary>
        /// The box is the center point grown by the radius on every axis, so its edges are 2 *
        /// radius long.
        /// </summary>
        public Box3 getBoundingBox(Box3 optionalTarget)
        {
            Box3 box = new Box3();
            if (optionalTarget != null) {  box = optionalTarget; }

            box.set(this.center, this.center);
            box.expandByScalar(this.radius);

            return box;
        }

        /// <summary>
        /// The radius is multiplied by the single largest axis scale, so non-uniform scaling does
        /// not give an ellipsoid.
        /// </summary>
        public Sphere applyMatrix4(Matrix4 matrix)
        {
            this.center.applyMatrix4(matrix);
            this.radius = this.radius * matrix.getMaxScaleOnAxis();

            return this;
        }

        public Sphere translate(Vector3 offset)
        {
            this.center.add(offset);
            return this;
        }

        /// <summary>
        /// Radii are compared with exact double equality.
        /// </summary>
        public bool equals(Sphere sphere)
        {
            return sphere.center.equals(this.center) && (sphere.radius == this.radius);
        }
    }
}
