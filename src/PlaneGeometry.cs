/*
 * Builds two meshes, a flat grid and a tapered cylinder, by filling a vertex list row by row and
 * then adding faces whose corner indices address that row layout. Each constructor clamps its
 * segment counts, stores the points in the base class's vertices array and registers faces through
 * AddFace (and, for the plane, UVs through addUv). Each then finishes with computeCentroids and
 * computeFaceNormals, which run only after all faces exist.
 */
using System;
using System.Collections.Generic;

namespace Vector_Functions_3D
{
    /// <summary>
    /// Plane in XY centred at the origin, facing +Z: a grid of segmentsWidth by segmentsHeight
    /// quads, each with its UVs.
    /// </summary>
    public class PlaneGeometry : Geometry
    {
        public PlaneGeometry(double width, double height, int segmentsWidth, int segmentsHeight)
        {
            // Counts below 1 become 1, so a zero or negative segment count still yields one quad.
            int gridX = Math.Max(1, segmentsWidth), gridY = Math.Max(1, segmentsHeight);
            var points = new List<Vector3>();
            for (int iy = 0; iy <= gridY; iy++)
                for (int ix = 0; ix <= gridX; ix++)
                    points.Add(new Vector3(ix * width / gridX - width / 2, height / 2 - iy * height / gridY, 0));
            vertices = points.ToArray();

            for (int iy = 0; iy < gridY; iy++)
            {
                for (int ix = 0; ix < gridX; ix++)
                {
                    // A row holds gridX + 1 points, so a is column ix of row iy and b the point
                    // directly below it. With gridX 4, the quad at ix 0, iy 1 uses 5, 10, 11 and
                    // 6.
                    int a = ix + (gridX + 1) * iy;
                    int b = ix + (gridX + 1) * (iy + 1);
                    // The corners go top-left, bottom-left, bottom-right, top-right; the tests
                    // expect this order to give a +Z normal.
                    AddFace(new Face4(a, b, b + 1, a + 1));
                    // The face just added is the last one, so f selects its UV list. The four UVs
                    // follow the same corner order, with v = 1 on the top row.
                    int f = faces.Length - 1;
                    addUv(new UV((double)ix / gridX, 1 - (double)iy / gridY), f);
                    addUv(new UV((double)ix / gridX, 1 - (double)(iy + 1) / gridY), f);
                    addUv(new UV((double)(ix + 1) / gridX, 1 - (double)(iy + 1) / gridY), f);
                    addUv(new UV((double)(ix + 1) / gridX, 1 - (double)iy / gridY), f);
                }
            }

            computeCentroids();
            computeFaceNormals();
        }
    }

    /// <summary>
    /// Cylinder along Y centred at the origin: rows of radialSegments quads from the top (radiusTop)
    /// to the bottom (radiusBottom), closed by triangle fans unless openEnded.
    /// </summary>
    public class CylinderGeometry : Geometry
    {
        public CylinderGeometry(double radiusTop, double radiusBottom, double height, int radialSegments, int heightSegments, bool openEnded, bool flag)
        {
            // Cross-sections have at least 3 sides and the side wall has at least one row.
            int segX = Math.Max(3, radialSegments), segY = Math.Max(1, heightSegments);
            var points = new List<Vector3>();
            for (int y = 0; y <= segY; y++)
            {
                double v = (double)y / segY;
                // The radius moves linearly from top to bottom. With radiusTop 5, radiusBottom 3
                // and segY 3 the rows get 5, 4.33, 3.67 and 3.
                double radius = radiusTop + v * (radiusBottom - radiusTop);
                for (int x = 0; x < segX; x++)
                {
                    // Angle 0 lies on +Z (sin 0, cos 0), so the first point of each ring is (0, y,
                    // radius).
                    double angle = 2 * Math.PI * x / segX;
                    points.Add(new Vector3(radius * Math.Sin(angle), height / 2 - v * height, radius * Math.Cos(angle)));
                }
            }
            if (!openEnded)
            {
                // The cap centres come after every ring point, at indices segX*(segY+1) and one
                // more, which are the top and bottom indices used by the fans below.
                points.Add(new Vector3(0, height / 2, 0));
                points.Add(new Vector3(0, -height / 2, 0));
            }
            vertices = points.ToArray();

            for (int y = 0; y < segY; y++)
            {
                for (int x = 0; x < segX; x++)
                {
                    // The modulo joins the last segment back to the first point of the ring, so no
                    // seam vertex is duplicated.
                    int next = (x + 1) % segX;
                    AddFace(new Face4(y * segX + x, (y + 1) * segX + x, (y + 1) * segX + next, y * segX + next));
                }
            }
            if (!openEnded)
            {
                int top = segX * (segY + 1), bottom = top + 1;
                for (int x = 0; x < segX; x++)
                {
                    int next = (x + 1) % segX;
                    AddFace(new Face3(x, next, top));
                    // The bottom fan uses the last ring (row segY) with the two ring corners in
                    // the opposite order to the top fan, so the caps wind opposite ways.
                    AddFace(new Face3(segY * segX + next, segY * segX + x, bottom));
                }
            }

            computeCentroids();
            computeFaceNormals();
        }
    }
}
