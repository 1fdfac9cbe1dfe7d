/*
 * Homogeneous four-component vector that defaults to w = 1. Like Vector3, every operation writes
 * through set and returns the same instance.
 */
namespace Vector_Functions_3D
{
    public class Vector4
    {
        public double x = 0, y = 0, z = 0, w = 1;

        public Vector4 set(double x, double y, double z, double w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
            return this;
        }

        /// <summary>
        /// A point: w becomes 1.
        /// </summary>
        public Vector4 copy(Vector3 v)
        {
            // Turning a Vector3 into a Vector4 always sets w to 1, whatever this held before.
            return set(v.x, v.y, v.z, 1);
        }

        public Vector4 copy(Vector4 v)
        {
            return set(v.x, v.y, v.z, v.w);
        }

        public Vector4 multiplyScalar(double s)
        {
            return set(x * s, y * s, z * s, w * s);
        }

        public Vector4 divideScalar(double s)
        {
            // Divides by multiplying with 1/s, so an s of zero gives infinite or NaN components.
            return multiplyScalar(1 / s);
        }

        public Vector4 lerpSelf(Vector4 v, double alpha)
        {
            // Moves each component, w included, a fraction alpha of the way toward v: alpha 0
            // keeps this, 1 gives v, and 0.5 gives the midpoint.
            return set(x + (v.x - x) * alpha, y + (v.y - y) * alpha, z + (v.z - z) * alpha, w + (v.w - w) * alpha);
        }
    }
}
