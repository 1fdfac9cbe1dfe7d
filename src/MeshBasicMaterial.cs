namespace Vector_Functions_3D
{
    /// <summary>
    /// Flat-coloured face material. Starts white, then takes the values given in the parameter.
    /// The flags mark what the registries select and what the renderer shows for the mesh.
    /// </summary>
    public class MeshBasicMaterial : Material
    {
        public bool isSelected = false;
        public bool isDisplayed = false;
        public string label = null;
        public double textSize = 0;
        public bool isExtrudedGeometry = false;
        public bool isPlaneGeometry = false;
        public bool isSphereGeometry = false;

        public MeshBasicMaterial(Parameter parameters)
        {
            this.color = new Color(0xffffff);
            this.setValues(parameters);
        }
    }

    public class MeshFaceMaterial : Material
    {
    }

    public static class Three
    {
        public const int NormalBlending = 1;
    }

    /// <summary>
    /// Options for materials, sprites and the renderer; an option left null keeps its default.
    /// wpfCanvas is the CanvasDrawer that a CanvasRenderer paints on.
    /// </summary>
    public class Parameter
    {
        public int? color;
        public double? opacity;
        public double? linewidth;
        public int? blending;
        public Material.BlendDestination? blendSrc;
        public Material.BlendDestination? blendDst;
        public Material.BlendEquation? blendEquation;
        public bool? transparent;
        public bool? visible;
        public bool? overlay;
        public Texture map;
        public bool? useScreenCoordinates;
        public bool? mergeWith3D;
        public bool? affectedByDistance;
        public bool? scaleByViewport;
        public Vector2 alignment;
        public object wpfCanvas;
    }

    public class Object3DRegistry
    {
    }
}
