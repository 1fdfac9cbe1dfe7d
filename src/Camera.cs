using System;

namespace Vector_Functions_3D
{
    public class Camera : Object3D
    {
        public double near = 0.1;
        public double far = 2000;
        public Matrix4 matrixWorldInverse = new Matrix4();
        public Matrix4 projectionMatrix = new Matrix4();
        public Matrix4 projectionMatrixInverse = new Matrix4();

        /// <summary>
        /// A camera looks down its -Z axis, so -Z is turned to face v.
        /// </summary>
        public override void lookAt(Vector3 v)
        {
            rotateAlong(new Vector3().subVectors(position, v));
        }
    }

    public class PerspectiveCamera : Camera
    {
        /// <summary>
        /// fov is the vertical field of view in degrees.
        /// </summary>
        public PerspectiveCamera(double fov, double aspect, double near, double far)
        {
            this.near = near;
            this.far = far;
            double f = 1 / Math.Tan(fov * Math.PI / 360);
            double?[] e = projectionMatrix.elements;
            e[0] = f / aspect;
            e[5] = f;
            e[10] = -(far + near) / (far - near);
            e[11] = -1;
            e[14] = -2 * far * near / (far - near);
            e[15] = 0;
        }
    }
}
