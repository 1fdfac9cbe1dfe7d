/*
 * Three-component double vector with in-place arithmetic, plus two optional text fields for a
 * vertex name and a coordinate label. Almost every operation goes through set, which overwrites x,
 * y and z and returns this, so calls chain and the receiver is changed. Equals and GetHashCode are
 * overridden together over the coordinates alone, so list and hash lookups match on x, y and z,
 * and vname and vcoordinate play no part.
 */
using System;

namespace Vector_Functions_3D
{
    /// <summary>
    /// Vectors compare by value, so List&lt;Vector3&gt;.Contains finds a fresh vector with the same
    /// coordinates. Mutating methods change this instance and return it for chaining.
    /// </summary>
    public class Vector3
    {
        public double x = 0, y = 0, z = 0;
        public string vname = null;
        public string vcoordinate = null;

        public Vector3() : this(0, 0, 0)
        {
        }

        public Vector3(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public Vector3 set(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            return this;
        }

        public Vector3 copy(Vector3 v)
        {
            return set(v.x, v.y, v.z);
        }

        public Vector3 clone()
        {
            // MemberwiseClone copies the three doubles and both string references, so a clone
            // keeps vname and vcoordinate.
            return (Vector3)this.MemberwiseClone();
        }

        public Vector3 add(Vector3 v)
        {
            return set(x + v.x, y + v.y, z + v.z);
        }

        /// <summary>
        /// flag is ignored; this behaves exactly like add.
        /// </summary>
        public Vector3 addSelf(Vector3 v, bool flag)
        {
            return add(v);
        }

        public Vector3 sub(Vector3 v)
        {
            return set(x - v.x, y - v.y, z - v.z);
        }

        public Vector3 subSelf(Vector3 v)
        {
            return sub(v);
        }

        public Vector3 subVectors(Vector3 a, Vector3 b)
        {
            // Writes a - b into this, whatever this held before. For example, a (10,5,20) and b
            // (1,2,3) give (9,3,17).
            return set(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public Vector3 multiplyScalar(double s)
        {
            return set(x * s, y * s, z * s);
        }

        public Vector3 negate()
        {
            return multiplyScalar(-1);
        }

        public double length()
        {
            return Math.Sqrt(x * x + y * y + z * z);
        }

        /// <summary>
        /// A zero vector stays zero.
        /// </summary>
        public Vector3 normalize()
        {
            double l = length();
            // A zero-length vector is returned unchanged, which avoids dividing by zero and
            // producing NaN.
            return l > 0 ? multiplyScalar(1 / l) : this;
        }

        public double distanceToSquared(Vector3 v)
        {
            double dx = x - v.x, dy = y - v.y, dz = z - v.z;
            return dx * dx + dy * dy + dz * dz;
        }

        public double distanceTo(Vector3 v)
        {
            return Math.Sqrt(distanceToSquared(v));
        }

        public Vector3 cross(Vector3 a, Vector3 b)
        {
            // All three components are evaluated before set writes, so this may safely be a or b.
            // For example, (0,1,0) cross (0,0,1) gives (1,0,0).
            return set(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }

        public Vector3 applyMatrix4(Matrix4 m)
        {
            // Returns this whatever multiplyVector3 returns, so the call chains like the other
            // mutators.
            m.multiplyVector3(this);
            return this;
        }

        public bool equals(Vector3 v)
        {
            // The comparison is exact: -3 and -3.01 differ, and null is never equal.
            return v != null && v.x == x && v.y == y && v.z == z;
        }

        public override bool Equals(object obj)
        {
            return equals(obj as Vector3);
        }

        public override int GetHashCode()
        {
            // The hash uses the same three coordinates as equals, so vectors that compare equal by
            // value also land in the same hash bucket.
            return x.GetHashCode() ^ (y.GetHashCode() * 397) ^ (z.GetHashCode() * 7919);
        }
    }
}
