/*
 * Checks the Geometry base class and the shape builders with xUnit. It covers vertex names,
 * per-face UV lists, face normals, applyMatrix, deep cloning, and the vertex and face counts each
 * builder produces. The shared DoubleTriangle fixture adds the same triangle twice with opposite
 * winding, so both normal directions can be checked.
 */
using System;
using Xunit;

namespace Vector_Functions_3D.Tests
{
    public class GeometryTests
    {
        private static Geometry DoubleTriangle()
        {
            var g = new Geometry();
            g.AddVertex(new Vector3(0, 0, 0), "x");
            // This vertex gets no name; the test expects its vname to be null.
            g.AddVertex(new Vector3(1, 0, 0));
            g.AddVertex(new Vector3(0, 1, 0), "temp");
            g.AddFace(new Face3(0, 1, 2));
            // The same three vertices in reverse order, so this face's normal points along -Z
            // instead of +Z.
            g.AddFace(new Face3(2, 1, 0));
            for (int face = 0; face < 2; face++)
                for (int corner = 0; corner < 3; corner++)
                    g.addUv(new UV(face, corner), face);
            g.computeCentroids();
            g.computeFaceNormals();
            return g;
        }

        [Fact]
        public void VerticesCarryTheirNamesAndEachFaceGetsItsOwnUvsAndNormal()
        {
            var g = DoubleTriangle();
            Assert.Equal(new[] { "x", null, "temp" }, Array.ConvertAll(g.vertices, v => v.vname));
            Assert.Equal(2, g.faceVertexUvs[0].Length);
            Assert.Equal(1.0, ((UV)g.faceVertexUvs[0][1][2]).u);
            Assert.Equal(2.0, ((UV)g.faceVertexUvs[0][1][2]).v);
            Assert.True(g.faces[0].normal.equals(new Vector3(0, 0, 1)));
            Assert.True(g.faces[1].normal.equals(new Vector3(0, 0, -1)));

            // A face added after the UVs still gets its (empty) list in the layer.
            g.AddFace(new Face3(0, 0, 0));
            Assert.Empty(g.faceVertexUvs[0][2]);
        }

        [Fact]
        public void ApplyMatrixMovesVerticesAndTurnsNormals()
        {
            var g = DoubleTriangle();
            // A quarter turn about X sends (0,1,0) to (0,0,1), and the +3 shift along z then gives
            // (0,0,4). The normal (0,0,1) turns to (0,-1,0) and is not shifted.
            g.applyMatrix(new Matrix4().setRotationFromEuler(new Vector3(Math.PI / 2, 0, 0), "XYZ").setPosition(new Vector3(0, 0, 3)));
            Assert.Equal(4, g.vertices[2].z, 9);
            Assert.Equal(0, g.vertices[2].y, 9);
            Assert.Equal(-1, g.faces[0].normal.y, 9);
            Assert.Equal(0, g.faces[0].normal.z, 9);
        }

        [Fact]
        public void CloneIsDeepAndLeavesTheOriginalAlone()
        {
            var g = DoubleTriangle();
            var copy = (Geometry)g.Clone();
            // The copy is changed in its vertex, normal and UV and then grows by one vertex. The
            // original must keep all its old values and its 3 vertices.
            copy.vertices[1].x = 9;
            copy.faces[0].normal.z = 9;
            ((UV)copy.faceVertexUvs[0][0][0]).u = 9;
            copy.AddVertex(new Vector3());

            Assert.Equal(1, g.vertices[1].x);
            Assert.Equal(1, g.faces[0].normal.z);
            Assert.Equal(0, ((UV)g.faceVertexUvs[0][0][0]).u);
            Assert.Equal(3, g.vertices.Length);
            Assert.Equal("temp", copy.vertices[2].vname);
        }

        [Fact]
        public void ShapesHaveTheirVertexAndFaceCounts()
        {
            var closed = new CylinderGeometry(5, 3, 10, 4, 3, false, true);
            // heightSegments 3 gives 4 rings of 4 points, plus the two cap centres, for 18
            // vertices. The faces are 12 side quads plus two fans of 4 triangles.
            Assert.Equal(4 * 4 + 2, closed.vertices.Length);
            Assert.Equal(4 * 3 + 2 * 4, closed.faces.Length);
            Assert.Equal(5, closed.vertices[0].y);
            // Index 12 is the first point of the bottom ring (row 3 times 4 points per ring), so
            // its distance from the axis is radiusBottom, 3.
            Assert.Equal(3, Math.Sqrt(closed.vertices[12].x * closed.vertices[12].x + closed.vertices[12].z * closed.vertices[12].z), 9);

            var open = new CylinderGeometry(5, 5, 10, 4, 3, true, true);
            Assert.Equal(16, open.vertices.Length);
            Assert.Equal(12, open.faces.Length);
            Assert.All(open.faces, f => Assert.IsType<Face4>(f));

            var plane = new PlaneGeometry(5, 5, 4, 3);
            // A 4 by 3 plane has 5 by 4 grid points and 12 quads, each with its own UV list.
            Assert.Equal(20, plane.vertices.Length);
            Assert.Equal(12, plane.faces.Length);
            Assert.Equal(12, plane.faceVertexUvs[0].Length);
            Assert.True(plane.faces[0].normal.equals(new Vector3(0, 0, 1)));

            var sphere = new SphereGeometry(1, 6, 3);
            Assert.Equal(7 * 4, sphere.vertices.Length);
            Assert.Equal(6 * 3, sphere.faces.Length);
        }
    }
}
