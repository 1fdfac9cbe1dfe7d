/*
 * Checks the math types numerically. It covers camera aiming and projection, Matrix4 inversion and
 * Euler order, Matrix3 inversion, Vector2 cloning, colour conversion and culture-independent
 * formatting, Vector3 value equality, frustum planes built from a view-projection matrix, and
 * bounding spheres. The viewProjection helper refreshes the camera's world matrix before inverting
 * it, because position and rotation reach matrixWorld only through updateMatrixWorld.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Threading;
using Xunit;

namespace Vector_Functions_3D.Tests
{
    public class MathTests
    {
        private static Matrix4 viewProjection(Camera camera)
        {
            // Without this step the inverse below would be computed from a stale world matrix, and
            // lookAt or a new position would have no effect.
            camera.updateMatrixWorld();
            camera.matrixWorldInverse.getInverse(camera.matrixWorld);
            // Projection times view: applied to a world point, the view transform acts first.
            return new Matrix4().multiply(camera.projectionMatrix, camera.matrixWorldInverse);
        }

        [Fact]
        public void CameraLookingAtAPointProjectsItToTheScreenCentre()
        {
            var camera = new PerspectiveCamera(33, 4.0 / 3, 0.01, 9200);
            camera.position.set(1, 2, 3);
            var target = new Vector3(10, 5, 20);
            camera.lookAt(target);
            var vp = viewProjection(camera);

            var centre = vp.multiplyVector3(target.clone());
            Assert.Equal(0, centre.x, 9);
            Assert.Equal(0, centre.y, 9);
            Assert.InRange(centre.z, -1, 1);
            // A point straight above the target lands above the centre.
            Assert.True(vp.multiplyVector3(new Vector3(10, 6, 20)).y > 0);
        }

        [Fact]
        public void Matrix4InverseUndoesATransformAndEulerRotatesInXYZOrder()
        {
            var m = new Matrix4().setRotationFromEuler(new Vector3(0.3, -1.1, 2.0), "XYZ").scale(new Vector3(2, 3, 4)).setPosition(new Vector3(5, -6, 7));
            var product = new Matrix4().multiply(m, new Matrix4().getInverse(m));
            // i % 5 == 0 picks indices 0, 5, 10 and 15, the diagonal of the 4 by 4 matrix stored
            // as 16 entries.
            for (int i = 0; i < 16; i++)
                Assert.Equal(i % 5 == 0 ? 1 : 0, product.elements[i].Value, 9);

            // The test expects a null order to act as XYZ. The matrix is then Rx times Ry, so Y
            // first turns (1,0,0) to (0,0,-1) and X then turns that to (0,1,0).
            var turned = new Matrix4().setRotationFromEuler(new Vector3(Math.PI / 2, Math.PI / 2, 0), null).multiplyVector3(new Vector3(1, 0, 0));
            Assert.Equal(0, turned.x, 9);
            Assert.Equal(1, turned.y, 9);
            Assert.Equal(0, turned.z, 9);
        }

        [Fact]
        public void Matrix3InverseTimesTheMatrixIsTheIdentity()
        {
            float[] a = { 2, 1, 0, 0, 3, 1, 1, 0, 4 };
            var m = new Matrix3();
            // elements is private, so it is set by reflection. Read column-major, a holds the
            // columns (2,1,0), (0,3,1) and (1,0,4).
            typeof(Matrix3).GetField("elements", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(m, a);
            var inverse = new float[9];
            new Matrix3().getInverse(m).transposeIntoArray(inverse);
            // The entries are column-major; transposeIntoArray gives them row by row.
            for (int row = 0; row < 3; row++)
                for (int col = 0; col < 3; col++)
                {
                    double sum = 0;
                    for (int k = 0; k < 3; k++)
                        sum += inverse[row * 3 + k] * a[col * 3 + k];
                    // Only 5 decimals are required because the entries are floats.
                    Assert.Equal(row == col ? 1 : 0, sum, 5);
                }
        }

        [Fact]
        public void Vector2CloneIsAnIndependentVector2()
        {
            var v = new Vector2(1, 2);
            var copy = v.clone();
            copy.x = 5;
            Assert.Equal(1, v.x);
            Assert.Equal(2, copy.y);
        }

        [Fact]
        public void ColorOfAFullHueIsRedAndItsStyleKeepsDecimalPoints()
        {
            var c = new Color(0xffffff).setHSV(1, 1, 1);
            Assert.Equal(new[] { 1.0, 0, 0 }, new[] { c.r, c.g, c.b });

            var culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes decimals with a comma, so the expected "127.5" (0.5 times 255) shows
            // that getContextStyle ignores the current culture. The finally block restores the
            // culture so later tests on this thread are unaffected.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal("rgb(127.5,0,255)", new Color().setRGB(0.5, 0, 1).getContextStyle());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void Vector3ComparesByValueInAList()
        {
            var used = new List<Vector3> { new Vector3(1.25, 2, -3) };
            Assert.Contains(new Vector3(1.25, 2, -3), used);
            // The clone has the same coordinates, so Contains finds it through the overridden
            // Equals.
            Assert.Contains(used[0].clone(), used);
            Assert.DoesNotContain(new Vector3(1.25, 2, -3.01), used);
        }

        [Fact]
        public void FrustumFromTheViewProjectionKeepsPointsAheadAndDropsPointsBehind()
        {
            var camera = new PerspectiveCamera(45, 1, 1, 100);
            camera.lookAt(new Vector3(0, 0, -1));
            var frustum = new Frustum();
            frustum.setFromMatrix(viewProjection(camera));

            // A point counts as inside when it lies on the non-negative side of every plane.
            Func<Vector3, bool> inside = p => Array.TrueForAll(frustum.planes, n => n.x * p.x + n.y * p.y + n.z * p.z + n.w >= 0);
            // z -50 lies between near 1 and far 100. z 5 is behind the camera, and z -200 is
            // beyond the far plane. x 60 at depth 50 is outside the view, because a 45 degree view
            // with aspect 1 reaches only about 20.7 sideways at that depth.
            Assert.True(inside(new Vector3(0, 0, -50)));
            Assert.False(inside(new Vector3(0, 0, 5)));
            Assert.False(inside(new Vector3(0, 0, -200)));
            Assert.False(inside(new Vector3(60, 0, -50)));
            foreach (var plane in frustum.planes)
                Assert.Equal(1, Math.Sqrt(plane.x * plane.x + plane.y * plane.y + plane.z * plane.z), 9);
        }

        [Fact]
        public void SphereFromPointsIsCentredOnTheirBoxAndMeetsBoxes()
        {
            var sphere = new Sphere().setFromPoints(new[] { new Vector3(0, 0, 0), new Vector3(2, 0, 0), new Vector3(1, 1, 0) }, null);
            // The centre is the middle of the points' box (x 0 to 2, y 0 to 1), and the radius
            // reaches the farthest point: (0,0,0) is sqrt(1 + 0.25) away.
            Assert.True(sphere.center.equals(new Vector3(1, 0.5, 0)));
            Assert.Equal(Math.Sqrt(1.25), sphere.radius, 9);

            // The first box's corner (2,0,0) is exactly sqrt(1.25) from the centre, so a box
            // touching the sphere counts as meeting it.
            Assert.True(sphere.intersectsBox(new Box3().set(new Vector3(2, 0, 0), new Vector3(3, 1, 1))));
            Assert.False(sphere.intersectsBox(new Box3().set(new Vector3(3, 3, 3), new Vector3(4, 4, 4))));
        }
    }
}
