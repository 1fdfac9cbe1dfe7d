/*
 * Holds the per-frame records that projection fills and drawing reads. Every face, line and
 * particle shares a depth z used for sorting. Vertices carry world and screen positions plus the
 * text shown beside them. Faces and lines create their vertex records once at construction, and
 * RenderableVertex.copy overwrites such a record in place.
 */
namespace Vector_Functions_3D
{
    /// <summary>
    /// One projected item; z is its depth, on which the frame is sorted.
    /// </summary>
    public class Renderable
    {
        public double z = 0;
    }

    public class RenderableObject : Renderable
    {
        public object Object = null;
    }

    public class RenderableParticle : Renderable
    {
    }

    /// <summary>
    /// A projected vertex with the name and coordinate text that the renderer shows beside it.
    /// </summary>
    public class RenderableVertex
    {
        public Vector3 positionWorld = new Vector3();
        /// <summary>
        /// Like every Vector4, this starts with w = 1.
        /// </summary>
        public Vector4 positionScreen = new Vector4();
        public bool visible = true;
        public string vertexCoordinate = null;
        public string vertexName = null;
        public int vertexLabel = 0;

        /// <summary>
        /// Positions are copied into this vertex's own vectors rather than shared, so later changes
        /// to v's vectors don't reach this record. The strings are shared references.
        /// </summary>
        public void copy(RenderableVertex v)
        {
            positionWorld.copy(v.positionWorld);
            positionScreen.copy(v.positionScreen);
            visible = v.visible;
            vertexCoordinate = v.vertexCoordinate;
            vertexName = v.vertexName;
            vertexLabel = v.vertexLabel;
        }
    }

    public class RenderableFace3 : Renderable
    {
        public RenderableVertex v1 = new RenderableVertex(), v2 = new RenderableVertex(), v3 = new RenderableVertex();
        public Vector3 normalWorld = new Vector3();
        public Vector3 centroidWorld = new Vector3();
        public Vector3 centroidScreen = new Vector3();
        /// <summary>
        /// One normal slot for each of the three corners; the four-sided face below has four.
        /// </summary>
        public Vector3[] vertexNormalsWorld = { new Vector3(), new Vector3(), new Vector3() };
        public int vertexNormalsLength = 0;
        /// <summary>
        /// Starts with no UV sets; each entry is an object array.
        /// </summary>
        public object[][] uvs = new object[0][];
        public Material material = null;
    }

    public class RenderableFace4 : Renderable
    {
        public RenderableVertex v1 = new RenderableVertex(), v2 = new RenderableVertex(), v3 = new RenderableVertex(), v4 = new RenderableVertex();
        public Vector3 normalWorld = new Vector3();
        public Vector3 centroidWorld = new Vector3();
        public Vector3 centroidScreen = new Vector3();
        public Vector3[] vertexNormalsWorld = { new Vector3(), new Vector3(), new Vector3(), new Vector3() };
        public int vertexNormalsLength = 0;
        public object[][] uvs = new object[0][];
        public Material material = null;
    }

    public class RenderableLine : Renderable
    {
        public RenderableVertex v1 = new RenderableVertex(), v2 = new RenderableVertex();
        public Material material = null;
    }
}
