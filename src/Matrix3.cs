/*
 * Holds small matrices as flat arrays: Matrix wraps a double array without copying it, and Matrix3
 * keeps nine floats that its methods can invert, transpose in place or transpose into a caller's
 * array.
 */
namespace Vector_Functions_3D
{
    public class Matrix
    {
         public double[] elements = new double[0];

         public Matrix(double[] elements)
         {
             this.elements = elements;
         }
    }

    public class Matrix3
    {

        private float[] elements = null;

        public Matrix3() 
        {
            this.elements = new float[9];
        }


        /// <summary>
        /// Writes the inverse of matrix into this one as the cofactors divided by the determinant.
        /// Every cofactor and the determinant are computed before any write, so passing this
        /// instance itself works. A zero determinant gives infinite or NaN entries.
        /// </summary>
        public Matrix3 getInverse(Matrix3 matrix)
        {
            var me = matrix.elements;
            var n11 = me[8] * me[4] - me[5] * me[7];
            var n21 = -me[8] * me[1] + me[2] * me[7];
            var n31 = me[5] * me[1] - me[2] * me[4];
            var n12 = -me[8] * me[3] + me[5] * me[6];
            var n22 = me[8] * me[0] - me[2] * me[6];
            var n32 = -me[5] * me[0] + me[2] * me[3];
            var n13 = me[7] * me[3] - me[4] * me[6];
            var n23 = -me[7] * me[0] + me[1] * me[6];
            var n33 = me[4] * me[0] - me[1] * me[3];

            var det = me[0] * n11 + me[1] * n12 + me[2] * n13;

            var detInv = (float)(1.0 / det);
            
            var _te = this.elements;

            _te[0] = detInv * n11;
            _te[1] = detInv * n21;
            _te[2] = detInv * n31;
            _te[3] = detInv * n12;
            _te[4] = detInv * n22;
            _te[5] = detInv * n32;
            _te[6] = detInv * n13;
            _te[7] = detInv * n23;
            _te[8] = detInv * n33;

            return this;


        }


        /// <summary>
        /// Swaps the three off-diagonal pairs in place.
        /// </summary>
        public Matrix3 transpose()
        {
            float tmp;
            var m = this.elements;

            tmp = m[1]; m[1] = m[3]; m[3] = tmp;
            tmp = m[2]; m[2] = m[6]; m[6] = tmp;
            tmp = m[5]; m[5] = m[7]; m[7] = tmp;

            return this;

        }

        /// <summary>
        /// Leaves this matrix unchanged and returns it; r needs at least nine entries.
        /// </summary>
        public Matrix3 transposeIntoArray( float[] r)
        {

            var m = this.elements;

            r[ 0 ] = m[ 0 ];
            r[ 1 ] = m[ 3 ];
            r[ 2 ] = m[ 6 ];
            r[ 3 ] = m[ 1 ];
            r[ 4 ] = m[ 4 ];
            r[ 5 ] = m[ 7 ];
            r[ 6 ] = m[ 2 ];
            r[ 7 ] = m[ 5 ];
            r[ 8 ] = m[ 8 ];

            return this;

        }
    }
}
