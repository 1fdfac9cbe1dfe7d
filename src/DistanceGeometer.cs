/*
 * Holds the frustum, line and material types of a small 3D scene model, plus a per-mesh record
 * that mirrors a mesh's shape, colour and offset as bindable properties. Frustum derives six
 * clipping planes from a combined 4×4 matrix. LightRegistry takes a Mesh and fills its own fields
 * from the mesh's material and first face, and later refreshes them through recomputeValues. Line
 * and LineBasicMaterial build on Material, which numbers each instance from a static counter and
 * copies only the optional settings a Parameter actually carries.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Vector_Functions_3D
{
    /// <summary>
    /// Six planes, each stored as (x, y, z, w) with (x, y, z) the normal part and w the offset,
    /// filled in by setFromMatrix.
    /// </summary>
    public class Frustum
    {
        // Frustum plane indexa
        public Vector4[] planes = null;

        public Frustum()
        {
            // setFromMatrix writes to indices 0 through 5 and its loop runs to 6, so the array
            // must hold exactly six entries before that call.
            planes = new Vector4[]{
					new Vector4(), new Vector4(),
					new Vector4(), new Vector4(),
					new Vector4(), new Vector4()
				};
        }

        public bool contains(Object thisObject)
        {

            Matrix4 matrix = null;
            Geometry geometry = null;

            // The comparison is on the exact runtime type, so only a Mesh or a Line itself picks a
            // branch; a subclass of either does not.
            if (thisObject.GetType() == typeof(Mesh))
            {
                Mesh meshobject = (Mesh)thisObject;
                matrix = meshobject.matrixWorld;
                geometry = meshobject.geometry;
            }
            else if (thisObject.GetType() == typeof(Line))
            {
                Line lineobject = (Line)thisObject;
                matrix = lineobject.matrixWorld;
                geometry = lineobject.geometry;
            }


            double distance;

            distance = -geometry.boundingSphere.radius * matrix.getMaxScaleOnAxis();

            return true;
        }

        /// <summary>
        /// Extracts each plane as the fourth matrix row plus or minus one of the first three rows.
        /// Reading elements as column-major (index = column × 4 + row), indices 3, 7, 11 and 15
        /// form the fourth row. Planes 0/1 use the first row, 2/3 the second and 4/5 the third.
        /// </summary>
        public void setFromMatrix(Matrix4 m)
        {
            Vector4 normal;
            this.planes[0].set(m.elements[3].Value - m.elements[0].Value, m.elements[7].Value - m.elements[4].Value, m.elements[11].Value - m.elements[8].Value, m.elements[15].Value - m.elements[12].Value);
            this.planes[1].set(m.elements[3].Value + m.elements[0].Value, m.elements[7].Value + m.elements[4].Value, m.elements[11].Value + m.elements[8].Value, m.elements[15].Value + m.elements[12].Value);
            this.planes[2].set(m.elements[3].Value + m.elements[1].Value, m.elements[7].Value + m.elements[5].Value, m.elements[11].Value + m.elements[9].Value, m.elements[15].Value + m.elements[13].Value);
            this.planes[3].set(m.elements[3].Value - m.elements[1].Value, m.elements[7].Value - m.elements[5].Value, m.elements[11].Value - m.elements[9].Value, m.elements[15].Value - m.elements[13].Value);
            this.planes[4].set(m.elements[3].Value - m.elements[2].Value, m.elements[7].Value - m.elements[6].Value, m.elements[11].Value - m.elements[10].Value, m.elements[15].Value - m.elements[14].Value);
            this.planes[5].set(m.elements[3].Value + m.elements[2].Value, m.elements[7].Value + m.elements[6].Value, m.elements[11].Value + m.elements[10].Value, m.elements[15].Value + m.elements[14].Value);

            // Divides each plane by the length of its (x, y, z) part so the normal has unit
            // length. For example, a plane (0, 0, 2, 4) has length 2 and becomes (0, 0, 1, 2).
            for (int i = 0; i < 6; i++)
            {
                normal = this.planes[i];
                normal.divideScalar(Math.Sqrt(normal.x * normal.x + normal.y * normal.y + normal.z * normal.z));
            }

        }
    }

    /// <summary>
    /// Row-style record for one Mesh: fields are filled from the mesh at construction, and Checked,
    /// Selection and Face are read live from the mesh whenever one is set.
    /// </summary>
    public class LightRegistry
    {
        private double m_height = 0;
        private Mesh m_meshObj = null;
        private int m_sides = 3;
        private string m_face = "Double";
        private string m_color = "Blue";
        private double m_opacity = 1;
        private string m_selection = "Select";
        private string m_update = "Update";
        private string m_delete = "Delete";
        private double m_posX1 = 0;
       
        private double m_posY1 = 0;
       
        private double m_posZ1 = 0;
        private double m_posX2 = 0;
        private double m_posY2 = 0;
        private double m_posZ2 = 0;
        private double m_posX3 = 0;
        private double m_posY3 = 0;
        private double m_posZ3 = 0;
        private double m_posX4 = 0;
        private double m_posY4 = 0;
        private double m_posZ4 = 0;
        private int m_lightId = 0;
        private int m_groupId = 0;
        private bool m_checked = false;
        private bool m_displayed = false;
        public Vector3 axis = null;

        /// <summary>
        /// Shared across all instances; each constructor takes the current value and then
        /// increments it, so ids run 1, 2, 3 and so on in creation order.
        /// </summary>
        public static int THREE_LightRegistryCount = 1;

        /// <summary>
        /// Option entry for the side-count list; the constructor adds 3 and 4, and SideSelected
        /// holds one of these ids.
        /// </summary>
        public class SidesClass
        {
            private int _SideId;
            private string _SideName;
            public SidesClass(int SideId, string SideName)
            {
                this.SideId = SideId;
                this.SideName = SideName;
            }

            public int SideId
            {
                get => _SideId;
                set => _SideId = value;
            }

            public string SideName
            {
                get => _SideName;
                set => _SideName = value;
            }
        }

        /// <summary>
        /// Option entry for the face list; ids 0, 1 and 2 map to Front, Back and Double and match
        /// the values getFaceSelection returns.
        /// </summary>
        public class FaceClass
        {
            private int _FaceId;
            private string _FaceName;
            public FaceClass(int FaceId, string FaceName)
            {
                this.FaceId = FaceId;
                this.FaceName = FaceName;
            }

            public int FaceId
            {
                get => _FaceId;
                set => _FaceId = value;
            }

            public string FaceName
            {
                get => _FaceName;
                set => _FaceName = value;
            }

        }

        /// <summary>
        /// Backs the <see cref="SidesList"/> property. This observable collection of type of object contains
        /// sides of mesh such as triangle:3 or rectangle:4.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<SidesClass> m_sidesList = new System.Collections.ObjectModel.ObservableCollection<SidesClass>();
        private string m_sideName = "SideName";
        private string m_sideId = "SideId";
        private int m_sideSelected = 3;

        /// <summary>
        /// Backs the <see cref="FacesList"/> property. This observable collection of type of object contains
        /// faces of mesh such as back, front and double.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<FaceClass> m_facesList = new System.Collections.ObjectModel.ObservableCollection<FaceClass>();
        private string m_faceName = "FaceName";
        private string m_faceId = "FaceId";
        private int m_faceSelected = 0;
        /// <summary>
        /// Starts as opaque blue (0, 0, 255); the constructor replaces it with the mesh material's
        /// colour.
        /// </summary>
        private System.Windows.Media.Color m_SelectedColor = System.Windows.Media.Color.FromRgb(0, 0, 255);


        /// <summary>
        /// The mesh is stored before the option lists are filled and before getSideSelection and
        /// getFaceSelection run, because both read m_meshObj. The lists are filled first so the
        /// chosen ids exist among their entries.
        /// </summary>
        public LightRegistry(double h, Mesh l, Vector3 position)
        {
            this.m_height = h;
            this.m_meshObj = l;
            m_lightId = THREE_LightRegistryCount++;

            this.SidesList.Add(new SidesClass(3, "3"));
            this.SidesList.Add(new SidesClass(4, "4"));
            this.SideSelected = this.getSideSelection();

            this.FacesList.Add(new FaceClass(0, "Front"));
            this.FacesList.Add(new FaceClass(1, "Back"));
            this.FacesList.Add(new FaceClass(2, "Double"));
            this.FaceSelected = this.getFaceSelection();


            // Each component is cast to byte; in the default unchecked context this keeps only the
            // low eight bits, so it holds the intended value only when R(), G() and B() stay
            // within 0–255.
            SelectedColor = System.Windows.Media.Color.FromArgb(255, (byte)l.material.color.R(), (byte)l.material.color.G(), (byte)l.material.color.B());

            this.Opacity = l.material.opacity;
            // Stores the x offset of position from the mesh, rounded to three decimals with
            // Math.Round's default to-even rule. For example, 5.12345 − 1 gives 4.123.
            this.PosX1 = Math.Round(position.x - l.position.x,3);
            // Unlike the x and z values, the y value is the raw height h, not an offset from the
            // mesh position.
            this.PosY1 = Math.Round(h,3);
            this.PosZ1 = Math.Round(position.z - l.position.z, 3);
            this.GroupId = l.material.groupId;
            this.axis = position;
        }

        /// <summary>
        /// Returns 3 when the mesh's first face is exactly a Face3 and 4 for any other face type;
        /// with no mesh it returns 3. It reads faces[0] only, so a mesh with an empty face array
        /// throws IndexOutOfRangeException.
        /// </summary>
        public int getSideSelection()
        {
            if (m_meshObj != null)
            {
                Object geo = m_meshObj.geometry.faces[0];
                if (geo.GetType() == typeof(Face3))
                {
                    return 3;
                }
                else
                {
                    return 4;
                }
            }
            else
            {
                return 3;
            }


        }

        /// <summary>
        /// Returns an index into FacesList. More than one face gives 2 (Double). A single face
        /// gives 1 (Back) when its a index is 0, otherwise 0 (Front). No mesh gives 0.
        /// </summary>
        public int getFaceSelection()
        {
            if (m_meshObj != null)
            {
                if (m_meshObj.geometry.faces.Length > 1)
                {
                    return 2;
                }
                else
                {
                    Object geo = m_meshObj.geometry.faces[0];
                    Face3 geo3 = null;
                    Face4 geo4 = null;
                    if (geo.GetType() == typeof(Face3))
                    {
                        geo3 = (Face3)geo;
                        return (geo3.a == 0) ? 1 : 0;
                    }
                    else
                    {
                        // Any first face that is not exactly a Face3 is cast to Face4; a face of
                        // another type makes this cast throw InvalidCastException.
                        geo4 = (Face4)geo;
                        return (geo4.a == 0) ? 1 : 0;
                    }
                }
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Refreshes the colour, opacity, group and offsets from the current mesh state; m_meshObj
        /// must be non-null here. It leaves m_height, SideSelected and FaceSelected as they were.
        /// </summary>
        public void recomputeValues(Vector3 position, double height_curr)
        {
            // Here the stored y is the mesh's own y plus height_curr. For example, a mesh at y = 2
            // with height_curr = 0.5 gives PosY1 = 2.5, whereas the constructor stores h
            // unchanged.
            var height = m_meshObj.position.y + height_curr;
            
            SelectedColor = System.Windows.Media.Color.FromArgb(255, (byte)m_meshObj.material.color.R(), (byte)m_meshObj.material.color.G(), (byte)m_meshObj.material.color.B());

            this.Opacity = m_meshObj.material.opacity;
            this.PosX1 = Math.Round(position.x - m_meshObj.position.x, 3);
            this.PosY1 = Math.Round(height, 3);
            this.PosZ1 = Math.Round(position.z - m_meshObj.position.z, 3);
            this.GroupId = m_meshObj.material.groupId;
            this.axis = position;
        }

        /// <summary>
        /// With a mesh set, the result comes from the material's isSelected flag and the setter's
        /// value is not consulted. m_checked is returned only when there is no mesh.
        /// </summary>
        public bool Checked
        {
            get
            {
                if (m_meshObj != null)
                {
                    // The as-cast gives null for any material that is not a MeshBasicMaterial, and
                    // the next line then dereferences it, so this path relies on the mesh carrying
                    // a MeshBasicMaterial.
                    MeshBasicMaterial beforeMaterial = m_meshObj.material as MeshBasicMaterial;

                    if (beforeMaterial.isSelected)
                        return true;
                    else
                        return false;
                }
                else
                {
                    return m_checked;
                }
            }
            set { m_checked = value; }
        }

        public int LightId
        {
            get { return m_lightId; }
            set { m_lightId = value; }
        }
        public int GroupId
        {
            get { return m_groupId; }
            set { m_groupId = value; }
        }
        /// <summary>
        /// Follows the same rule as Checked: with a mesh set, it reports "Selected" or "Select"
        /// from isSelected; otherwise it returns the stored string.
        /// </summary>
        public string Selection
        {
            get
            {
                if (m_meshObj != null)
                {
                    MeshBasicMaterial beforeMaterial = m_meshObj.material as MeshBasicMaterial;

                    if (beforeMaterial.isSelected)
                        return "Selected";
                    else
                        return "Select";
                }
                else
                {
                    return m_selection;
                }
            }
            set { m_selection = value; }
        }
        public string Update
        {
            get { return m_update; }
            set { m_update = value; }
        }
        public string Delete
        {
            get { return m_delete; }
            set { m_delete = value; }
        }
        public double Height
        {
            get { return m_height; }
            set { m_height = value; }
        }
        public Mesh MeshObj
        {
            get { return m_meshObj; }
            set { m_meshObj = value; }
        }
        public int Sides
        {
            get { return m_sides; }
            set { m_sides = value; }
        }
        public System.Collections.ObjectModel.ObservableCollection<SidesClass> SidesList
        {
            get { return m_sidesList; }
            set { m_sidesList = value; }
        }
        public string SideName
        {
            get { return m_sideName; }
            set { m_sideName = value; }
        }
        public string SideId
        {
            get { return m_sideId; }
            set { m_sideId = value; }
        }
        public int SideSelected
        {
            get { return m_sideSelected; }
            set { m_sideSelected = value; }
        }
        public System.Collections.ObjectModel.ObservableCollection<FaceClass> FacesList
        {
            get { return m_facesList; }
            set { m_facesList = value; }
        }
        public string FaceName
        {
            get { return m_faceName; }
            set { m_faceName = value; }
        }
        public string FaceId
        {
            get { return m_faceId; }
            set { m_faceId = value; }
        }
        public int FaceSelected
        {
            get { return m_faceSelected; }
            set { m_faceSelected = value; }
        }
        /// <summary>
        /// Gives the name form of getFaceSelection, using the same tests on face count and the
        /// first face's a index. The one difference is with no mesh, where it returns "Double"
        /// while getFaceSelection returns 0, which is Front.
        /// </summary>
        public string Face
        {
            get
            {
                if (m_meshObj != null)
                {
                    if (m_meshObj.geometry.faces.Length > 1)
                    {
                        return "Double";
                    }
                    else
                    {
                        Object geo = m_meshObj.geometry.faces[0];
                        Face3 geo3 = null;
                        Face4 geo4 = null;
                        if (geo.GetType() == typeof(Face3))
                        {
                            geo3 = (Face3)geo;
                            return (geo3.a == 0) ? "Back" : "Front";
                        }
                        else
                        {
                            geo4 = (Face4)geo;
                            return (geo4.a == 0) ? "Back" : "Front";
                        }
                            
                    }
                }
                else
                {
                    return "Double";
                }
            }
            set
            {
                m_face = value;
            }
        }

        public string Color
        {
            get { return m_color; }
            set { m_color = value; }
        }


        public System.Windows.Media.Color SelectedColor
        {
            get { return m_SelectedColor; }
            set { m_SelectedColor = value; }
        }

        public double Opacity
        {
            get { return m_opacity; }
            set { m_opacity = value; }
        }
        public double PosX1
        {
            get { return m_posX1; }
            set { m_posX1 = value; }
        }
        public double PosY1
        {
            get { return m_posY1; }
            set { m_posY1 = value; }
        }
        public double PosZ1
        {
            get { return m_posZ1; }
            set { m_posZ1 = value; }
        }
    }

    /// <summary>
    /// Every constructor chains to the three-argument one, which supplies defaults for whatever is
    /// null.
    /// </summary>
    public class Line : Object3D, ICloneable
    {
        public Line() : this(null, null, null)
        {
        }
        public Line(Geometry geometry) : this(geometry, null, null)
        {
        }
        public Line(Geometry geometry, Material material) : this(geometry, material, null)
        {
        }
        public Geometry geometry;
        public Type? type;
        public Material material;

        public Line(Geometry geometry, Material material, Type? type)
        {
            this.geometry = geometry;
            Parameter p = new Parameter();
            Random random = new Random();
            p.color = random.Next(5000) * 0xffffff;
            // The ?? operator uses the given material when it is non-null; otherwise it builds a
            // LineBasicMaterial from the random-colour Parameter built just above.
            this.material = material ?? new LineBasicMaterial(p);
            // A null type defaults to LineStrip; the nullable lets callers pass null to get this
            // default.
            this.type = type ?? Type.LineStrip;
            if (this.geometry != null)
            {
                // The bounding sphere is computed only when missing, so a sphere already set on a
                // shared geometry is kept. Frustum.contains reads geometry.boundingSphere.
                if (this.geometry.boundingSphere == null)
                {
                    this.geometry.computeBoundingSphere();
                }
            }
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, so the clone shares the same geometry and material
        /// objects with the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        public enum Type
        {
            LineStrip,
            LinePieces
        }
    }

    /// <summary>
    /// Carries render state. Each instance takes a unique id from THREE_MaterialCount, and
    /// Parameter values are copied in selectively by setValues.
    /// </summary>
    public class Material : ICloneable
    {
        public enum Side
        {
            BackSide,
            FrontSide,
            DoubleSide
        }

        public enum Shading
        {
            FlatShading,
            SmoothShading
        }

        public enum Colors
        {
            NoColors,
            FaceColors,
            VertexColors
        }

        /// <summary>
        /// Used for both blendSrc and blendDst, so the same factor list serves the source and
        /// destination sides.
        /// </summary>
        public enum BlendDestination
        {
            ZeroFactor,
            OneFactor,
            SrcColorFactor,
            OneMinusSrcColorFactor,
            SrcAlphaFactor,
            OneMinusSrcAlphaFactor,
            DstAlphaFactor,
            OneMinusDstAlphaFactor,
        }

        public enum BlendEquation
        {
            AddEquation,
            SubtractEquation,
            ReverseSubtractEquation,
            MinEquation,
            MaxEquation
        }

        public Side side;
        public int? blending;
        public BlendDestination blendSrc;
        public BlendDestination blendDst;
        public BlendEquation blendEquation;
        public int id = 0;
        public int groupId = 0;
        public string name = null;
        public double opacity;
        public bool transparent;
        public Color color = null;
        public Color emissive = null;
        public Texture map = null;
        public Texture envMap = null;
        public bool depthTest;
        public bool depthWrite;
        public bool polygonOffset;
        public int polygonOffsetFactor;
        public int polygonOffsetUnits;
        public int alphaTest = 0;
        public bool overdraw = false;
        public bool visible;
        public bool needsUpdate;

        // var defaults
        public bool wireframe = false;
        public double wireframeLinewidth = 1;
        public string wireframeLinecap = "";
        public string wireframeLinejoin = "";
        public Shading? shading = null;
        public bool vertexColors = true;
        public bool fog = false;
        public bool overlay = false;

        public double LineDashOffsetSelection = 0;

        public int blinkStep = 0;
        /// <summary>
        /// Shared across all Material instances and subclasses; each constructor call takes the
        /// current value as its id and then increments it.
        /// </summary>
        public static int THREE_MaterialCount = 1;

        /// <summary>
        /// Subclass constructors run this first, so every LineBasicMaterial also consumes one id
        /// from the shared counter before setting its own defaults.
        /// </summary>
        public Material()
        {
            this.id = THREE_MaterialCount++;
            this.side = Side.FrontSide;
            this.opacity = 1.0;
            this.transparent = false;
            this.blending = Three.NormalBlending;
            this.blendSrc = BlendDestination.SrcAlphaFactor;
            this.blendDst = BlendDestination.OneMinusSrcAlphaFactor;
            this.blendEquation = BlendEquation.AddEquation;
            this.depthTest = true;
            this.depthWrite = true;
            this.polygonOffset = false;
            this.polygonOffsetFactor = 0;
            this.polygonOffsetUnits = 0;
            this.alphaTest = 0;
            this.overdraw = false;
            this.visible = true;
            this.needsUpdate = true;
        }

        /// <summary>
        /// A null Parameter leaves everything as it is. Otherwise only the nine fields checked
        /// below with HasValue are copied; every other field keeps its current value.
        /// </summary>
        public void setValues(Parameter values)
        {
            if (values == null) return;
            if (values.blending.HasValue) this.blending = values.blending.Value;

            if (values.blendSrc.HasValue) this.blendSrc = values.blendSrc.Value;

            if (values.blendDst.HasValue) this.blendDst = values.blendDst.Value;

            if (values.blendEquation.HasValue) this.blendEquation = values.blendEquation.Value;

            if (values.opacity.HasValue) this.opacity = values.opacity.Value;

            if (values.transparent.HasValue) this.transparent = values.transparent.Value;

            if (values.visible.HasValue) this.visible = values.visible.Value;

            if (values.overlay.HasValue) this.overlay = values.overlay.Value;

            // Wraps the numeric value in a new Color object instead of changing the existing one,
            // so other holders of the old Color are not affected.
            if (values.color.HasValue) this.color = new Color(values.color.Value);
        }

        /// <summary>
        /// Shallow copy like Clone. The copy keeps the same id and shares the same color, emissive
        /// and texture objects, so changing one of those objects changes both materials.
        /// </summary>
        public Material clone()
        {
            return (Material)this.MemberwiseClone();
        }

        public object Clone()
        {
            return this.MemberwiseClone();
        }

        public void program(CanvasContext context)
        {

        }

    }

    /// <summary>
    /// Adds line drawing settings to Material; both constructors set round caps and joins, turn
    /// vertex colours off and fog on.
    /// </summary>
    public class LineBasicMaterial : Material
    {
        public double linewidth = 0;
        public string linecap = "";
        public string linejoin = "";
        public bool isSelected = false;
        public bool isDisplayed = false;

        public LineBasicMaterial()
        {
            this.color = new Color(0xffffff);
            this.linewidth = 1;
            this.linecap = "round";
            this.linejoin = "round";
            this.vertexColors = false;
            this.fog = true;
        }

        /// <summary>
        /// setValues does not handle linewidth, so it is read here directly. The defaults are set
        /// first and setValues runs last, so any colour, opacity or blending in values overrides
        /// the defaults.
        /// </summary>
        public LineBasicMaterial(Parameter values)
        {
            this.color = new Color(0xffffff);
            this.linewidth = 1;
            if (values.linewidth.HasValue) this.linewidth = values.linewidth.Value;
            this.linecap = "round";
            this.linejoin = "round";
            this.vertexColors = false;
            this.fog = true;
            this.setValues(values);
        }
    }
}
