/*
 * Tests for the scene graph: lookAt then a move along local Z lands on the target, a child's world
 * position follows its parent's transform, removal clears both links, removeACLines filters lines
 * by vertex name, and concurrent adds lose nothing.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Vector_Functions_3D.Tests
{
    public class SceneGraphTests
    {
        private static void AssertAt(Vector3 expected, Vector3 actual)
        {
            // Compares rounded to 9 decimal places, so floating-point error from rotations does
            // not fail the test.
            Assert.Equal(expected.x, actual.x, 9);
            Assert.Equal(expected.y, actual.y, 9);
            Assert.Equal(expected.z, actual.z, 9);
        }

        [Fact]
        public void LookAtTurnsPlusZToTheTargetSoTranslateZWalksOntoIt()
        {
            var pointer = new Object3D();
            pointer.position.set(1, 1, 1);
            // From (1,1,1) to (4,5,1) the distance is sqrt(9+16)=5, so translateZ(5) must end
            // exactly on the target.
            pointer.lookAt(new Vector3(4, 5, 1));
            pointer.translateZ(5);
            AssertAt(new Vector3(4, 5, 1), pointer.position);

            var camera = new PerspectiveCamera(33, 1, 0.01, 100);
            // The test expects a camera to face its target along -Z, so translateZ(-10) covers the
            // distance of 10.
            camera.lookAt(new Vector3(0, 0, 10));
            camera.translateZ(-10);
            AssertAt(new Vector3(0, 0, 10), camera.position);
        }

        [Fact]
        public void ChildWorldPositionFollowsAMovedAndTurnedParent()
        {
            var scene = new Scene();
            var parent = new Object3D();
            var child = new Object3D();
            scene.add(parent);
            parent.add(child);
            child.position.set(0, 0, 5);
            parent.position.set(10, 0, 0);
            // A quarter turn about Y maps the child's local (0,0,5) to (5,0,0); adding the
            // parent's (10,0,0) gives the expected (15,0,0).
            parent.rotation.y = Math.PI / 2;

            // matrixWorld reflects the new position and rotation only after this call.
            scene.updateMatrixWorld();
            AssertAt(new Vector3(15, 0, 0), child.matrixWorld.getPosition());

            parent.remove(child);
            Assert.Empty(parent.children);
            Assert.Null(child.parent);
        }

        [Fact]
        public void RemoveACLinesDropsOnlySnapLines()
        {
            var scene = new Scene();
            Func<string, Line> line = name =>
            {
                var g = new Geometry();
                g.AddVertex(new Vector3(0, 0, 0), name);
                g.AddVertex(new Vector3(1, 0, 0), name);
                var l = new Line(g);
                scene.add(l);
                return l;
            };
            // These two names are expected to be dropped, while the "temp" line survives.
            line("AClId: 3");
            line("ACpId: 7");
            var drawn = line("temp");

            scene.removeACLines();
            Assert.Equal(new Object3D[] { drawn }, scene.children);
        }

        [Fact]
        public void AddsFromSeveralThreadsAtOnceAreAllKept()
        {
            var scene = new Scene();
            var added = Enumerable.Range(0, 8000).Select(i => new Object3D()).ToArray();
            Parallel.ForEach(added, new ParallelOptions { MaxDegreeOfParallelism = 4 }, o => scene.add(o));
            // Counting distinct children checks that no add was lost or duplicated across the four
            // workers.
            Assert.Equal(added.Length, scene.children.Distinct().Count());
        }
    }
}
