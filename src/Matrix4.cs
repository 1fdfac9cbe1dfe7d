/*
 * Holds a 4×4 transform as 16 values in column-major order and gives the math the engine needs:
 * products, point and 4-vector transforms, cofactor inversion, translation, rotation from angles,
 * scaling, and pulling out the rotation and largest scale. Methods that change the matrix return
 * this, so calls can chain, as in new Matrix4().extractRotation(m). Every read goes through e(),
 * which requires a value in that slot.
 */
using System;

namespace Vector_Functions_3D
{
    /// <summary>
    /// 4x4 matrix, column-major: elements[col * 4 + row]. Mutating methods change this instance and
    /// return it for chaining.
    /// </summary>
    public class Matrix4
    {
        /// <summary>
        /// Holds nullable values, so a slot set to null makes e() throw when it is read.
        /// </summary>
        public double?[] elements = null;

        public Matrix4()
        {
            elements = new double?[16];
            identity();
        }

        private double e(int i)
        {
            // Reading a null slot through .Value throws InvalidOperationException.
            return elements[i].Value;
        }

        public Matrix4 identity()
        {
            // i % 5 == 0 picks slots 0, 5, 10 and 15, the diagonal.
            for (int i = 0; i < 16; i++) elements[i] = i % 5 == 0 ? 1 : 0;
            return this;
        }

        /// <summary>
        /// this = a * b; a or b may be this.
        /// </summary>
        public Matrix4 multiply(Matrix4 a, Matrix4 b)
        {
            // Results go into a scratch array and are copied at the end, so a or b can be this
            // without being overwritten mid-product.
            double[] r = new double[16];
            for (int col = 0; col < 4; col++)
                for (int row = 0; row < 4; row++)
                    for (int k = 0; k < 4; k++)
                        r[col * 4 + row] += a.e(k * 4 + row) * b.e(col * 4 + k);
            for (int i = 0; i < 16; i++) elements[i] = r[i];
            return this;
        }

        /// <summary>
        /// Transforms v in place as a point and divides by the resulting w.
        /// </summary>
        public Vector3 multiplyVector3(Vector3 v)
        {
            double x = v.x, y = v.y, z = v.z;
            // For a matrix whose last row is 0,0,0,1, w is 1 and this is a plain affine transform.
            // A projection matrix gives the perspective divide.
            double w = 1 / (e(3) * x + e(7) * y + e(11) * z + e(15));
            v.x = (e(0) * x + e(4) * y + e(8) * z + e(12)) * w;
            v.y = (e(1) * x + e(5) * y + e(9) * z + e(13)) * w;
            v.z = (e(2) * x + e(6) * y + e(10) * z + e(14)) * w;
            return v;
        }

        public Vector4 multiplyVector4(Vector4 v)
        {
            double x = v.x, y = v.y, z = v.z, w = v.w;
            // Keeps w as its own output, with no division, unlike multiplyVector3.
            return v.set(e(0) * x + e(4) * y + e(8) * z + e(12) * w,
                e(1) * x + e(5) * y + e(9) * z + e(13) * w,
                e(2) * x + e(6) * y + e(10) * z + e(14) * w,
                e(3) * x + e(7) * y + e(11) * z + e(15) * w);
        }

        /// <summary>
        /// this = inverse of m, by cofactors; a singular m gives the identity.
        /// </summary>
        public Matrix4 getInverse(Matrix4 m)
        {
            double[] a = new double[16], r = new double[16];
            for (int i = 0; i < 16; i++) a[i] = m.e(i);
            // Each r entry is a cofactor of the transposed layout, so r divided by the determinant
            // is the inverse.
            r[0] = a[5] * a[10] * a[15] - a[5] * a[11] * a[14] - a[9] * a[6] * a[15] + a[9] * a[7] * a[14] + a[13] * a[6] * a[11] - a[13] * a[7] * a[10];
            r[4] = -a[4] * a[10] * a[15] + a[4] * a[11] * a[14] + a[8] * a[6] * a[15] - a[8] * a[7] * a[14] - a[12] * a[6] * a[11] + a[12] * a[7] * a[10];
            r[8] = a[4] * a[9] * a[15] - a[4] * a[11] * a[13] - a[8] * a[5] * a[15] + a[8] * a[7] * a[13] + a[12] * a[5] * a[11] - a[12] * a[7] * a[9];
            r[12] = -a[4] * a[9] * a[14] + a[4] * a[10] * a[13] + a[8] * a[5] * a[14] - a[8] * a[6] * a[13] - a[12] * a[5] * a[10] + a[12] * a[6] * a[9];
            r[1] = -a[1] * a[10] * a[15] + a[1] * a[11] * a[14] + a[9] * a[2] * a[15] - a[9] * a[3] * a[14] - a[13] * a[2] * a[11] + a[13] * a[3] * a[10];
            r[5] = a[0] * a[10] * a[15] - a[0] * a[11] * a[14] - a[8] * a[2] * a[15] + a[8] * a[3] * a[14] + a[12] * a[2] * a[11] - a[12] * a[3] * a[10];
            r[9] = -a[0] * a[9] * a[15] + a[0] * a[11] * a[13] + a[8] * a[1] * a[15] - a[8] * a[3] * a[13] - a[12] * a[1] * a[11] + a[12] * a[3] * a[9];
            r[13] = a[0] * a[9] * a[14] - a[0] * a[10] * a[13] - a[8] * a[1] * a[14] + a[8] * a[2] * a[13] + a[12] * a[1] * a[10] - a[12] * a[2] * a[9];
            r[2] = a[1] * a[6] * a[15] - a[1] * a[7] * a[14] - a[5] * a[2] * a[15] + a[5] * a[3] * a[14] + a[13] * a[2] * a[7] - a[13] * a[3] * a[6];
            r[6] = -a[0] * a[6] * a[15] + a[0] * a[7] * a[14] + a[4] * a[2] * a[15] - a[4] * a[3] * a[14] - a[12] * a[2] * a[7] + a[12] * a[3] * a[6];
            r[10] = a[0] * a[5] * a[15] - a[0] * a[7] * a[13] - a[4] * a[1] * a[15] + a[4] * a[3] * a[13] + a[12] * a[1] * a[7] - a[12] * a[3] * a[5];
            r[14] = -a[0] * a[5] * a[14] + a[0] * a[6] * a[13] + a[4] * a[1] * a[14] - a[4] * a[2] * a[13] - a[12] * a[1] * a[6] + a[12] * a[2] * a[5];
            r[3] = -a[1] * a[6] * a[11] + a[1] * a[7] * a[10] + a[5] * a[2] * a[11] - a[5] * a[3] * a[10] - a[9] * a[2] * a[7] + a[9] * a[3] * a[6];
            r[7] = a[0] * a[6] * a[11] - a[0] * a[7] * a[10] - a[4] * a[2] * a[11] + a[4] * a[3] * a[10] + a[8] * a[2] * a[7] - a[8] * a[3] * a[6];
            r[11] = -a[0] * a[5] * a[11] + a[0] * a[7] * a[9] + a[4] * a[1] * a[11] - a[4] * a[3] * a[9] - a[8] * a[1] * a[7] + a[8] * a[3] * a[5];
            r[15] = a[0] * a[5] * a[10] - a[0] * a[6] * a[9] - a[4] * a[1] * a[10] + a[4] * a[2] * a[9] + a[8] * a[1] * a[6] - a[8] * a[2] * a[5];
            // The determinant comes from expanding along the first column with cofactors already
            // computed.
            double det = a[0] * r[0] + a[1] * r[4] + a[2] * r[8] + a[3] * r[12];
            // A zero determinant leaves this as the identity, not an error.
            if (det == 0) return identity();
            for (int i = 0; i < 16; i++) elements[i] = r[i] / det;
            return this;
        }

        public Vector3 getPosition()
        {
            return new Vector3(e(12), e(13), e(14));
        }

        public Matrix4 setPosition(Vector3 v)
        {
            // Writes only the fourth column. The rotation and scale parts stay as they are.
            elements[12] = v.x;
            elements[13] = v.y;
            elements[14] = v.z;
            return this;
        }

        /// <summary>
        /// The rotation part of m, its columns divided by the scale; no translation.
        /// </summary>
        public Matrix4 extractRotation(Matrix4 m)
        {
            identity();
            for (int col = 0; col < 3; col++)
            {
                // Length of column col. A column (0,3,4) has length 5 and becomes (0,0.6,0.8).
                double l = Math.Sqrt(m.e(col * 4) * m.e(col * 4) + m.e(col * 4 + 1) * m.e(col * 4 + 1) + m.e(col * 4 + 2) * m.e(col * 4 + 2));
                // A zero-length column becomes all zeros.
                for (int row = 0; row < 3; row++) elements[col * 4 + row] = l > 0 ? m.e(col * 4 + row) / l : 0;
            }
            return this;
        }

        /// <summary>
        /// Sets the rotation part to Rx * Ry * Rz of the angles in v (radians); translation is kept.
        /// Only the order "XYZ" is used, and null means it.
        /// </summary>
        public Matrix4 setRotationFromEuler(Vector3 v, string order)
        {
            double a = Math.Cos(v.x), b = Math.Sin(v.x);
            double c = Math.Cos(v.y), d = Math.Sin(v.y);
            double ce = Math.Cos(v.z), f = Math.Sin(v.z);
            double ae = a * ce, af = a * f, be = b * ce, bf = b * f;
            // Only the upper 3×3 is written. The translation in slots 12 to 14 and the bottom row
            // are left untouched.
            elements[0] = c * ce; elements[4] = -c * f; elements[8] = d;
            elements[1] = af + be * d; elements[5] = ae - bf * d; elements[9] = -b * c;
            elements[2] = bf - ae * d; elements[6] = be + af * d; elements[10] = a * c;
            return this;
        }

        public Matrix4 scale(Vector3 v)
        {
            // Multiplies each of the first three columns, including its bottom-row entry, by its
            // factor. Scaling by (2,1,1) doubles slots 0 to 3.
            double[] s = { v.x, v.y, v.z };
            for (int col = 0; col < 3; col++)
                for (int row = 0; row < 4; row++)
                    elements[col * 4 + row] = e(col * 4 + row) * s[col];
            return this;
        }

        public double getMaxScaleOnAxis()
        {
            // Compares squared column lengths and takes one square root at the end. Columns of
            // length 2, 3 and 1 give 3.
            double max = 0;
            for (int col = 0; col < 3; col++)
                max = Math.Max(max, e(col * 4) * e(col * 4) + e(col * 4 + 1) * e(col * 4 + 1) + e(col * 4 + 2) * e(col * 4 + 2));
            return Math.Sqrt(max);
        }
    }
}
