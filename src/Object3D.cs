using System;
using System.Linq;

namespace Vector_Functions_3D
{
    /// <summary>
    /// Scene graph node. rotation holds Euler angles in radians, applied in XYZ order; children is
    /// replaced by a new array on every add or remove, under one lock shared by every node, so
    /// that the snap scan's worker and the UI thread can both change the scene.
    /// </summary>
    public class Object3D
    {
        public string name = "";
        public Object3D parent = null;
        public Object3D[] children = new Object3D[0];
        public Vector3 position = new Vector3();
        public Vector3 rotation = new Vector3();
        public Vector3 scale = new Vector3(1, 1, 1);
        public Matrix4 matrix = new Matrix4();
        public Matrix4 matrixWorld = new Matrix4();
        public bool matrixWorldNeedsUpdate = true;
        public double boundRadiusScale = 1;
        public bool visible = true;
        public bool frustumCulled = true;
        public double? renderDepth = null;

        private static readonly object graphLock = new object();

        public void add(Object3D o)
        {
            lock (graphLock)
            {
                if (o.parent != null) o.parent.remove(o);
                o.parent = this;
                children = children.Concat(new[] { o }).ToArray();
            }
        }

        public void remove(Object3D o)
        {
            lock (graphLock)
            {
                if (!children.Contains(o)) return;
                children = children.Where(c => c != o).ToArray();
                o.parent = null;
            }
        }

        /// <summary>
        /// Turns the object so that its +Z axis faces v.
        /// </summary>
        public virtual void lookAt(Vector3 v)
        {
            rotateAlong(new Vector3().subVectors(v, position));
        }

        /// <summary>
        /// Sets rotation so that the local +Z axis points along z, with local +Y kept in the
        /// vertical plane (world up is +Y).
        /// </summary>
        protected void rotateAlong(Vector3 z)
        {
            z.normalize();
            Vector3 up = new Vector3(0, 1, 0);
            Vector3 x = new Vector3().cross(up, z);
            if (x.length() == 0)
            {
                z.x += 0.0001;
                x.cross(up, z.normalize());
            }
            x.normalize();
            Vector3 y = new Vector3().cross(z, x);
            rotation.y = Math.Asin(Math.Max(-1, Math.Min(1, z.x)));
            if (Math.Abs(z.x) < 0.99999)
            {
                rotation.x = Math.Atan2(-z.y, z.z);
                rotation.z = Math.Atan2(-y.x, x.x);
            }
            else
            {
                rotation.x = Math.Atan2(y.z, y.y);
                rotation.z = 0;
            }
        }

        /// <summary>
        /// Moves the object by d along its own rotated axis (column 0, 1 or 2 of its rotation).
        /// </summary>
        private void translate(int axis, double d)
        {
            Matrix4 r = new Matrix4().setRotationFromEuler(rotation, "XYZ");
            position.add(new Vector3(r.elements[axis * 4].Value, r.elements[axis * 4 + 1].Value, r.elements[axis * 4 + 2].Value).multiplyScalar(d));
        }

        public void translateX(double d) { translate(0, d); }

        public void translateY(double d) { translate(1, d); }

        public void translateZ(double d) { translate(2, d); }

        public void updateMatrix()
        {
            matrix.identity().setRotationFromEuler(rotation, "XYZ").scale(scale).setPosition(position);
            matrixWorldNeedsUpdate = true;
        }

        /// <summary>
        /// Recomputes this matrix and matrixWorld, then those of every child.
        /// </summary>
        public void updateMatrixWorld()
        {
            updateMatrix();
            matrixWorld.multiply(parent == null ? new Matrix4() : parent.matrixWorld, matrix);
            matrixWorldNeedsUpdate = false;
            foreach (Object3D child in children) child.updateMatrixWorld();
        }
    }

    public class Scene : Object3D
    {
        /// <summary>
        /// Removes every snap line: a Line whose vertices are named "AClId: …" or "ACpId: …".
        /// </summary>
        public void removeACLines()
        {
            foreach (Line line in children.OfType<Line>().ToArray())
            {
                if (line.geometry != null && line.geometry.vertices.Any(v => v.vname != null && (v.vname.StartsWith("AClId") || v.vname.StartsWith("ACpId"))))
                    remove(line);
            }
        }
    }

    public class Mesh : Object3D
    {
        public Geometry geometry = null;
        public Material material = null;
        public Matrix4 matrixRotationWorld = new Matrix4();

        public Mesh(Geometry geometry, Material material)
        {
            this.geometry = geometry;
            this.material = material;
            if (geometry.boundingSphere == null) geometry.computeBoundingSphere();
        }
    }

    public class Light : Object3D
    {
    }

    public class Particle : Object3D
    {
    }
}
