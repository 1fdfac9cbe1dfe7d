using System;
using System.Collections.Generic;
using System.Linq;

namespace Vector_Functions_3D
{
    /// <summary>
    /// Vertices and faces of a shape. faceVertexUvs is indexed [layer][face][corner]; a layer that
    /// exists holds a list for every face.
    /// </summary>
    public class Geometry : ICloneable
    {
        public Vector3[] vertices = new Vector3[0];
        public Face[] faces = new Face[0];
        public object[][][] faceVertexUvs = new object[0][][];
        public Material[] materials = new Material[0];
        public Sphere boundingSphere = null;

        /// <summary>
        /// name becomes the vertex's vname, the label the renderer shows beside it.
        /// </summary>
        public void AddVertex(Vector3 v, string name = null)
        {
            v.vname = name;
            vertices = vertices.Concat(new[] { v }).ToArray();
        }

        public void AddFace(Face f)
        {
            faces = faces.Concat(new[] { f }).ToArray();
            for (int c = 0; c < faceVertexUvs.Length; c++)
                faceVertexUvs[c] = faceVertexUvs[c].Concat(new[] { new object[0] }).ToArray();
        }

        /// <summary>
        /// Appends uv to the list of face faceIndex in layer 0, creating the layer when missing.
        /// </summary>
        public void addUv(UV uv, int faceIndex)
        {
            if (faceVertexUvs.Length == 0) faceVertexUvs = new object[][][] { new object[0][] };
            var layer = faceVertexUvs[0].ToList();
            while (layer.Count < Math.Max(faces.Length, faceIndex + 1)) layer.Add(new object[0]);
            layer[faceIndex] = layer[faceIndex].Concat(new object[] { uv }).ToArray();
            faceVertexUvs[0] = layer.ToArray();
        }

        public void computeCentroids()
        {
            foreach (Face f in faces)
            {
                int[] corners = f.corners();
                f.centroid = new Vector3();
                foreach (int i in corners) f.centroid.add(vertices[i]);
                f.centroid.multiplyScalar(1.0 / corners.Length);
            }
        }

        /// <summary>
        /// The normal of corners a, b, c: (c - b) x (a - b), so a counter-clockwise face faces the
        /// viewer.
        /// </summary>
        public void computeFaceNormals()
        {
            foreach (Face f in faces)
            {
                Vector3 cb = new Vector3().subVectors(vertices[f.c], vertices[f.b]);
                Vector3 ab = new Vector3().subVectors(vertices[f.a], vertices[f.b]);
                f.normal = new Vector3().cross(cb, ab).normalize();
            }
        }

        /// <summary>
        /// The tangent of each face from corners a, b, c and their layer-0 UVs; a face without
        /// three UVs or with degenerate UVs keeps a null tangent.
        /// </summary>
        public void computeTangents()
        {
            for (int i = 0; i < faces.Length; i++)
            {
                Face f = faces[i];
                f.tangent = null;
                object[] uvs = faceVertexUvs.Length > 0 && i < faceVertexUvs[0].Length ? faceVertexUvs[0][i] : null;
                if (uvs == null || uvs.Length < 3) continue;
                UV w1 = (UV)uvs[0], w2 = (UV)uvs[1], w3 = (UV)uvs[2];
                double s1 = w2.u - w1.u, s2 = w3.u - w1.u, t1 = w2.v - w1.v, t2 = w3.v - w1.v;
                double det = s1 * t2 - s2 * t1;
                if (det == 0) continue;
                Vector3 e1 = new Vector3().subVectors(vertices[f.b], vertices[f.a]);
                Vector3 e2 = new Vector3().subVectors(vertices[f.c], vertices[f.a]);
                f.tangent = e1.multiplyScalar(t2).sub(e2.multiplyScalar(t1)).multiplyScalar(1 / det).normalize();
            }
        }

        public void computeBoundingSphere()
        {
            boundingSphere = new Sphere().setFromPoints(vertices, null);
        }

        /// <summary>
        /// Moves the vertices and centroids by m, and turns the normals by its rotation.
        /// </summary>
        public void applyMatrix(Matrix4 m)
        {
            Matrix4 rotation = new Matrix4().extractRotation(m);
            foreach (Vector3 v in vertices) m.multiplyVector3(v);
            foreach (Face f in faces)
            {
                if (f.centroid != null) m.multiplyVector3(f.centroid);
                if (f.normal != null) rotation.multiplyVector3(f.normal);
                foreach (Vector3 n in f.vertexNormals) rotation.multiplyVector3(n);
            }
        }

        /// <summary>
        /// Deep copy: vertices, faces and UVs are new objects, so the copy can change alone.
        /// </summary>
        public object Clone()
        {
            Geometry g = (Geometry)MemberwiseClone();
            g.vertices = vertices.Select(v => v.clone()).ToArray();
            g.faces = faces.Select(f => f.clone()).ToArray();
            g.faceVertexUvs = faceVertexUvs.Select(layer => layer.Select(uvs => uvs.Select(uv => (object)((UV)uv).clone()).ToArray()).ToArray()).ToArray();
            g.materials = (Material[])materials.Clone();
            g.boundingSphere = boundingSphere == null ? null : boundingSphere.clone();
            return g;
        }
    }

    public abstract class Face
    {
        public int a, b, c;
        public int materialIndex = 0;
        public Vector3 normal = new Vector3();
        public Vector3 centroid = new Vector3();
        public Vector3[] vertexNormals = new Vector3[0];
        public Vector3 tangent = null;

        public abstract int[] corners();

        public Face clone()
        {
            Face f = (Face)MemberwiseClone();
            f.normal = normal == null ? null : normal.clone();
            f.centroid = centroid == null ? null : centroid.clone();
            f.vertexNormals = vertexNormals.Select(n => n.clone()).ToArray();
            f.tangent = tangent == null ? null : tangent.clone();
            return f;
        }
    }

    public class Face3 : Face
    {
        public Face3(int a, int b, int c)
        {
            this.a = a;
            this.b = b;
            this.c = c;
        }

        public override int[] corners()
        {
            return new[] { a, b, c };
        }
    }

    public class Face4 : Face
    {
        public int d;

        public Face4(int a, int b, int c, int d) : this(a, b, c, d, new Vector3[0])
        {
        }

        public Face4(int a, int b, int c, int d, Vector3[] vertexNormals)
        {
            this.a = a;
            this.b = b;
            this.c = c;
            this.d = d;
            this.vertexNormals = vertexNormals;
        }

        public override int[] corners()
        {
            return new[] { a, b, c, d };
        }
    }
}
