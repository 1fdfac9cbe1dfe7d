/*
 * Builds a latitude-longitude sphere mesh. It samples a (width+1) by (height+1) grid of points on
 * the sphere from two angle ranges and records the vertex indices and texture coordinates row by
 * row. Each grid cell is then joined into a four-corner face, with per-corner normals taken from
 * the normalized positions. Afterwards the base Geometry computes centroids and face normals, and
 * a bounding sphere of the given radius is set at the origin. Any parameter left null gets a
 * default.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Vector_Functions_3D
{
    public class SphereGeometry : Geometry
    {
        public SphereGeometry(double? radius, double? segmentsWidth, double? segmentsHeight) : this(radius, segmentsWidth, segmentsHeight, null, null, null, null)
        {
        }

        public SphereGeometry(double? radius, double? segmentsWidth, double? segmentsHeight, double? phiStart, double? phiLength, double? thetaStart, double? thetaLength)
        {
            // These defaults give a full sphere: radius 50, a full turn around the vertical axis
            // and a half turn from top to bottom.
            radius = radius.HasValue ? radius : 50.0;
            phiStart = phiStart.HasValue ? phiStart : 0.0;
            phiLength = phiLength.HasValue ? phiLength : 2.0 * Math.PI;
            thetaStart = thetaStart.HasValue ? thetaStart : 0.0;
            thetaLength = thetaLength.HasValue ? thetaLength : Math.PI;

            // Segment counts are floored and clamped to at least 3 around and 2 down, with
            // defaults 8 and 6. Example: segmentsWidth 2.7 floors to 2 and is raised to 3.
            double width = Math.Max(3.0, segmentsWidth.HasValue ? Math.Floor((double)segmentsWidth) : 8.0);
            double height = Math.Max(2.0, segmentsHeight.HasValue ? Math.Floor((double)segmentsHeight) : 6.0);

            int[][] grid = new int[0][];
            UV[][] uvs = new UV[0][];

            int x;
            // Both loops use <=, so there are height+1 rows of width+1 vertices, for example 7 × 9
            // = 63 with the defaults. The last column repeats the first column's position for a
            // full turn but has u = 1, so the texture can span the seam. Every vertex in a pole
            // row has the same position.
            for (int y = 0; y <= height; y++)
            {

                int[] verticesRow = new int[0];
                UV[] uvsRow = new UV[0];

                for (x = 0; x <= width; x++)
                {
                    // width and height are doubles, so u and v are fractions from 0 to 1.
                    double u = x / width;
                    double v = y / height;

                    Vector3 vertex = new Vector3();

                    vertex.x = (-(double)radius) * Math.Cos((double)phiStart + u * (double)phiLength) * Math.Sin((double)thetaStart + v * (double)thetaLength);
                    // The polar angle is measured from +y, so with thetaStart 0 the first row sits
                    // at the top (0, radius, 0).
                    vertex.y = (double)radius * Math.Cos((double)thetaStart + v * (double)thetaLength);
                    vertex.z = (double)radius * Math.Sin((double)phiStart + u * (double)phiLength) * Math.Sin((double)thetaStart + v * (double)thetaLength);

                    // Each append copies into a new array, and the new vertex's index is the last
                    // position in that array.
                    this.vertices = new List<Vector3>(this.vertices) { vertex }.ToArray();
                    verticesRow = new List<int>(verticesRow) { this.vertices.Length - 1 }.ToArray();
                    // v is flipped so the top row gets texture v = 1.
                    uvsRow = new List<UV>(uvsRow) { new UV(u, 1.0 - v) }.ToArray();
                }
                grid = new List<int[]>(grid) { new int[0] }.ToArray();
                grid[grid.Count() - 1] = verticesRow;
                uvs = new List<UV[]>(uvs) { new UV[0] }.ToArray();
                uvs[uvs.Count() - 1] = uvsRow;
            }

            // Each cell becomes one face: width × height faces in all, 48 with the defaults.
            for (int iy = 0; iy < height; iy++)
            {
                for (int ix = 0; ix < width; ix++)
                {
                    // The corners go around the cell from the upper row's right index to its left,
                    // then the lower row's left to right, so a, b, c, d trace one winding.
                    int a = grid[iy][ix + 1];
                    int b = grid[iy][ix];
                    int c = grid[iy + 1][ix];
                    int d = grid[iy + 1][ix + 1];

                    // For a sphere centered at the origin, the unit normal is the normalized
                    // position. The clone keeps the stored vertices unchanged.
                    Vector3 n1 = vertices[a].clone().normalize();
                    Vector3 n2 = vertices[b].clone().normalize();
                    Vector3 n3 = vertices[c].clone().normalize();
                    Vector3 n4 = vertices[d].clone().normalize();

                    UV uv1 = uvs[iy][ix + 1].clone();
                    UV uv2 = uvs[iy][ix].clone();
                    UV uv3 = uvs[iy + 1][ix].clone();
                    UV uv4 = uvs[iy + 1][ix + 1].clone();

                    faces = new List<Face>(faces) { new Face4(a, b, c, d, new Vector3[] { n1, n2, n3, n4 }) }.ToArray();

                    // UV layer 0 is created when the first face is added.
                    if (faceVertexUvs.Count() == 0)
                    {
                        faceVertexUvs = new List<object[][]>(faceVertexUvs) { new object[0][] }.ToArray();
                    }

                    // Adds one UV set per face in the same order as faces are appended, with
                    // corners in a, b, c, d order.
                    faceVertexUvs[0] = new List<object[]>(faceVertexUvs[0]) { new object[0] }.ToArray();
                    faceVertexUvs[0][faceVertexUvs[0].Count() - 1] = new object[] { uv1, uv2, uv3, uv4 };
                }
            }

            this.computeCentroids();
            this.computeFaceNormals();

            // Every vertex lies exactly radius from the origin, so this sphere encloses partial
            // angle ranges as well.
            this.boundingSphere = new Sphere((double)radius);
        }
    }
}
