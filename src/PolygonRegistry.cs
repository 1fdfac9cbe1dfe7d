/*
 * Keeps the editable state of one polygon mesh for a data-bound editor. This covers list items for
 * side count, face mode and texture, a color and opacity, a height, and up to four vertex
 * positions. Most values are copied from the wrapped Mesh when a constructor or recomputeValues
 * runs. Checked, Displayed, Selection, DisplayCoordinates, Face and TextureSelected read the mesh
 * or its material again on every get. Vertex positions are stored relative to the mesh position,
 * rounded to three decimals, and each is also written back into its mesh vertex as a comma-joined
 * label. Ids come from a static counter shared by all instances, except in the constructor that
 * takes an explicit id.
 */
using System;
using System.Windows.Media;
using System.Collections.ObjectModel;

namespace Vector_Functions_3D
{
    /// <summary>
    /// Wraps one Mesh. getSideSelection and getFaceSelection fall back to defaults when there is no
    /// mesh. recomputeValues and TextureSelected need a non-null mesh because they read its
    /// position and material directly.
    /// </summary>
    public class PolygonRegistry
    {
        // Variables
        private double m_height = 0;

        /// <summary>
        /// While this is non-null, it decides what Checked, Displayed, Selection,
        /// DisplayCoordinates and Face return, and their stored fields are not consulted.
        /// </summary>
        private Mesh m_meshObj = null;
        /// <summary>
        /// No constructor assigns this. SideSelected is where the side count derived from the mesh
        /// ends up.
        /// </summary>
        private int m_sides = 3;

        /// <summary>
        /// Written by the Face setter. The Face getter builds its text from the mesh or returns
        /// Double, so a value stored here is not read back through Face.
        /// </summary>
        private String m_face = "Double";
        private String m_color = "Blue";
        private double m_opacity = 1;

        /// <summary>
        /// Returned by Selection only while there is no mesh. With a mesh, the text follows the
        /// material's isSelected flag instead.
        /// </summary>
        private String m_selection = "Select";
        private String m_displayCoordinates = "Display";
        private String m_update = "Update";
        private String m_delete = "Delete";

        /// <summary>
        /// Offset of the first vertex. Its Y holds the height rather than a vertex difference, as
        /// the constructors and recomputeValues show.
        /// </summary>
        private double m_posX1 = 0;
        private double m_posY1 = 0;
        private double m_posZ1 = 0;

        private double m_posX2 = 0;
        private double m_posY2 = 0;
        private double m_posZ2 = 0;

        private double m_posX3 = 0;
        private double m_posY3 = 0;
        private double m_posZ3 = 0;

        /// <summary>
        /// Fourth vertex offsets. They are computed only when the first face is not a Face3, which
        /// means the polygon is four-sided.
        /// </summary>
        private double m_posX4 = 0;
        private double m_posY4 = 0;
        private double m_posZ4 = 0;
        /// <summary>
        /// Comes from the lId argument or from THREE_PolygonRegistryCount, depending on the
        /// constructor.
        /// </summary>
        private int m_polygonId = 0;
        /// <summary>
        /// Copied from the material's groupId by the mesh-wrapping constructors and by
        /// recomputeValues. The explicit-id constructor sets it to 0.
        /// </summary>
        private int m_groupId = 0;
        private bool m_checked = false;
        private bool m_displayed = false;

        /// <summary>
        /// Holds the position last passed to a mesh constructor or recomputeValues. The explicit-id
        /// constructor sets it to a zero vector.
        /// </summary>
        public Vector3 axis = null;

        /// <summary>
        /// Each constructor fills this with the entries 3 and 4, and SideSelected holds the
        /// matching SideId.
        /// </summary>
        private ObservableCollection<SidesClass> m_sidesList = new ObservableCollection<SidesClass>();
        private String m_sideName = "SideName";
        private String m_sideId = "SideId";
        /// <summary>
        /// The default of 3 matches what getSideSelection returns when there is no mesh.
        /// </summary>
        private int m_sideSelected = 3;

        /// <summary>
        /// Filled with Front = 0, Back = 1 and Double = 2, the same numbers getFaceSelection
        /// returns, so FaceSelected can index it by id.
        /// </summary>
        private ObservableCollection<FaceClass> m_facesList = new ObservableCollection<FaceClass>();
        private String m_faceName = "FaceName";
        private String m_faceId = "FaceId";
        private int m_faceSelected = 0;

        /// <summary>
        /// Starts fully blue. Every constructor replaces it with the mesh material's color at alpha
        /// 255.
        /// </summary>
        private System.Windows.Media.Color m_SelectedColor = System.Windows.Media.Color.FromRgb(0x00, 0x00, 0xFF);

        /// <summary>
        /// Items offered for texture choice. TextureSelected reads the id from the material's map,
        /// not from this list.
        /// </summary>
        private ObservableCollection<TextureClass> m_textureList = new ObservableCollection<TextureClass>();
        private String m_textureName = "TextureName";
        private String m_textureId = "TextureId";
        private int m_textureSelected = 0;

        private String m_configure = "Configure";
        /// <summary>
        /// No constructor sets this, so it stays null until assigned through Prospect.
        /// </summary>
        private TextureRegistry m_prospect = null;

        /// <summary>
        /// Shared across all instances and starts at 1. Each mesh-wrapping constructor and clone
        /// takes the current value and then increments it. So the first two such registries get ids
        /// 1 and 2 and the counter ends at 3.
        /// </summary>
        public static int THREE_PolygonRegistryCount = 1;
        /// <summary>
        /// With a mesh, this returns the material's isSelected flag and ignores m_checked. The
        /// setter only affects the result while there is no mesh.
        /// </summary>
        public Boolean Checked
        {
            get
            {
                if (m_meshObj != null)
                {
                    var material = m_meshObj.material as MeshBasicMaterial;
                    if (material.isSelected)
                    {
                        return true;
                    }
                    else 
                    {
                        return false;
                    }
                }
                else
                    return m_checked;
            }
            set { m_checked = value; }
        }

        /// <summary>
        /// Mirrors Checked, but reads the material's isDisplayed flag. m_displayed is used only
        /// when there is no mesh.
        /// </summary>
        public Boolean Displayed
        {
            get
            {
                if (m_meshObj != null)
                {
                    var material = m_meshObj.material as MeshBasicMaterial;
                    if (material.isDisplayed)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                    return m_displayed;
            }
            set { m_displayed = value; }
        }

        public int PolygonId
        {
            get { return m_polygonId; }
            set { m_polygonId = value; }
        }

        public int GroupId
        {
            get { return m_groupId; }
            set { m_groupId = value; }
        }

        /// <summary>
        /// Turns isSelected into the text Selected or Select, so the label stays in step with
        /// Checked. The stored string is reached only when there is no mesh.
        /// </summary>
        public String Selection
        {
            get
            {
                if (m_meshObj != null)
                {
                    var material = m_meshObj.material as MeshBasicMaterial;
                    if (material.isSelected)
                    {                        
                        return "Selected";
                    }
                    else
                    {
                        return "Select";
                    }
                }
                else
                    return m_selection;
            }
            set { m_selection = value; }
        }

        /// <summary>
        /// Turns isDisplayed into Displayed or Display, in step with the Displayed flag. The stored
        /// string is used only when there is no mesh.
        /// </summary>
        public String DisplayCoordinates
        {
            get
            {
                if (m_meshObj != null)
                {
                    var material = m_meshObj.material as MeshBasicMaterial;
                    if (material.isDisplayed)
                    {
                        return "Displayed";
                    }
                    else
                    {
                        return "Display";
                    }
                }
                else
                    return m_displayCoordinates;
            }
            set { m_displayCoordinates = value; }
        }

        public String Update
        {
            get { return m_update; }
            set { m_update = value; }
        }

        public String Delete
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

        public ObservableCollection<SidesClass> SidesList
        {
            get { return m_sidesList; }
            set { m_sidesList = value; }
        }


        public String SideName
        {
            get { return m_sideName; }
            set { m_sideName = value; }
        }
        public String SideId
        {
            get { return m_sideId; }
            set { m_sideId = value; }
        }

        public int SideSelected
        {
            get { return m_sideSelected; }
            set { m_sideSelected = value; }
        }

        public ObservableCollection<FaceClass> FacesList
        {
            get { return m_facesList; }
            set { m_facesList = value; }
        }

        public String FaceName
        {
            get { return m_faceName; }
            set { m_faceName = value; }
        }
        public String FaceId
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
        /// Gives the same answer as getFaceSelection, but as a word. More than one face is Double,
        /// and a single face whose first index a is 0 is Back, while any other a is Front. For
        /// example, the default Face3(2, 1, 0) has a = 2, so it reads Front. With no mesh the
        /// result is Double.
        /// </summary>
        public String Face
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
                        // Only faces[0] is inspected, and any face that is not exactly a Face3 is
                        // cast to Face4.
                        Face gFace = m_meshObj.geometry.faces[0];
                        Face3 f3 = null;
                        Face4 f4 = null;
                        if (gFace.GetType() == typeof(Face3))
                        {
                            f3 = (Face3)gFace;
                            return (f3.a == 0) ? "Back" : "Front";
                        }
                        else
                        {
                            f4 = (Face4)gFace;
                            return (f4.a == 0) ? "Back" : "Front";
                        }
                    }
                }
                else
                    return "Double";                    
            }
            set { m_face = value; }
        }

        public String Color
        {
            get { return m_color; }
            set { m_color = value; }
        }

        public System.Windows.Media.Color SelectedColor
        {
            get { return m_SelectedColor;     }
            set { m_SelectedColor = value;  }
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

        public double PosX2
        {
            get { return m_posX2; }
            set { m_posX2 = value; }
        }

        public double PosY2
        {
            get { return m_posY2; }
            set { m_posY2 = value; }
        }

        public double PosZ2
        {
            get { return m_posZ2; }
            set { m_posZ2 = value; }
        }

        public double PosX3
        {
            get { return m_posX3; }
            set { m_posX3 = value; }
        }

        public double PosY3
        {
            get { return m_posY3; }
            set { m_posY3 = value; }
        }

        public double PosZ3
        {
            get { return m_posZ3; }
            set { m_posZ3 = value; }
        }

        public double PosX4
        {
            get { return m_posX4; }
            set { m_posX4 = value; }
        }

        public double PosY4
        {
            get { return m_posY4; }
            set { m_posY4 = value; }
        }

        public double PosZ4
        {
            get { return m_posZ4; }
            set { m_posZ4 = value; }
        }

        public ObservableCollection<TextureClass> TextureList
        {
            get { return m_textureList; }
            set { m_textureList = value; }
        }

        public String TextureName
        {
            get { return m_textureName; }
            set { m_textureName = value; }
        }
        public String TextureId
        {
            get { return m_textureId; }
            set { m_textureId = value; }
        }

        /// <summary>
        /// Reads and writes the TextureId of the mesh material's map rather than m_textureSelected.
        /// Without a map, get returns 0 and set discards the value.
        /// </summary>
        public int TextureSelected
        {
            get
            {
                if (m_meshObj.material.map != null)
                {
                    return m_meshObj.material.map.TextureId;
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                if (m_meshObj.material.map != null)
                {
                    m_meshObj.material.map.TextureId = value;
                }
            }
        }

        public String Configure
        {
            get { return m_configure; }
            set { m_configure = value; }
        }

        public TextureRegistry Prospect
        {
            get { return m_prospect; }
            set { m_prospect = value; }
        }

        /// <summary>
        /// Id and label pair for the side-count list, where the id is the number of sides.
        /// </summary>
        public class SidesClass
        {
            public SidesClass(int SideId, String SideName)
            {
                this.SideId = SideId;
                this.SideName = SideName;
            }

            private int m_sideId;
            public int SideId
            {
                get { return m_sideId; }
                set { m_sideId = value; }
            }

            private String m_sideName;

            public String SideName
            {
                get { return m_sideName; }
                set { m_sideName = value; }
            }
        }


        /// <summary>
        /// Id and label pair for the face list. Ids follow the 0, 1, 2 that getFaceSelection
        /// returns.
        /// </summary>
        public class FaceClass
        {
            public FaceClass(int FaceId, String FaceName)
            {
                this.FaceId = FaceId;
                this.FaceName = FaceName;
            }

            private int m_faceId;
            public int FaceId
            {
                get { return m_faceId; }
                set { m_faceId = value; }
            }

            private String m_faceName;

            public String FaceName
            {
                get { return m_faceName; }
                set { m_faceName = value; }
            }
        }

        /// <summary>
        /// Id and label pair for the texture list.
        /// </summary>
        public class TextureClass
        {
            /// <summary>
            /// Without a name, the id's text becomes the label, so TextureClass(7) is named 7.
            /// </summary>
            public TextureClass(int TextureId)
            {
                this.TextureId = TextureId;
                TextureName = TextureId.ToString();
            }
            public TextureClass(int TextureId, String TextureName)
            {
                this.TextureId = TextureId;
                this.TextureName = TextureName;
            }
            private int m_textureId;
            public int TextureId
            {
                get { return m_textureId; }
                set { m_textureId = value; }
            }

            private String m_textureName;

            public String TextureName
            {
                get { return m_textureName; }
                set { m_textureName = value; }
            }
        }
        /// <summary>
        /// Builds a placeholder polygon with its own new mesh: four vertices at the origin, one
        /// triangle and three zero UVs. So getSideSelection gives 3 and getFaceSelection gives 0
        /// (Front). The id comes from lId, and THREE_PolygonRegistryCount is left unchanged.
        /// </summary>
        public PolygonRegistry(bool IsAdd, int lId)
        {
            m_height = 0;
            Geometry geo = new Geometry();
            geo.AddVertex(new Vector3(0.0, 0.0, 0.0));
            geo.AddVertex(new Vector3(0.0, 0.0, 0.0));
            geo.AddVertex(new Vector3(0.0, 0.0, 0.0));
            geo.AddVertex(new Vector3(0.0, 0.0, 0.0));
            // The first index a is 2, not 0, which is why Face and getFaceSelection report this
            // face as Front rather than Back.
            geo.AddFace(new Face3(2, 1, 0));
            var uva = new UV(0.0, 0.0);
            geo.addUv(uva, 0);
            geo.addUv(new UV(0.0, 0.0), 0);
            geo.addUv(new UV(0.0, 0.0), 0);

            Parameter mp = new Parameter();
            // The two parts do not share any hex digits, so the sum is 0xff3300.
            mp.color = (0xff0000 + 0x003300);
            var mb = new MeshBasicMaterial(mp);
            Mesh sq = new Mesh(geo, mb);
            m_meshObj = sq;
            m_polygonId = lId;

            // m_meshObj is assigned above, so getSideSelection and getFaceSelection read this
            // mesh's faces rather than returning their no-mesh defaults.
            SidesList.Add(new PolygonRegistry.SidesClass(3, "3"));
            SidesList.Add(new PolygonRegistry.SidesClass(4, "4"));
            SideSelected = getSideSelection();

            FacesList.Add(new PolygonRegistry.FaceClass(0, "Front"));
            FacesList.Add(new PolygonRegistry.FaceClass(1, "Back"));
            FacesList.Add(new PolygonRegistry.FaceClass(2, "Double"));
            FaceSelected = getFaceSelection();

            // Alpha is fixed at 255. Transparency is carried separately in Opacity, which comes
            // from the same material.
            this.SelectedColor =  System.Windows.Media.Color.FromArgb(255, (byte) sq.material.color.R(),
                                     (byte)sq.material.color.G(), (byte)sq.material.color.B());
            this.Opacity = sq.material.opacity;
            // All offsets start at zero because every vertex of the new geometry sits at the
            // origin.
            PosX1 = 0;
            PosY1 = 0;
            PosZ1 = 0;

            PosX2 = 0;
            PosY2 = 0;
            PosZ2 = 0;

            PosX3 = 0;
            PosY3 = 0;
            PosZ3 = 0;

            PosX4 = 0;
            PosY4 = 0;
            PosZ4 = 0;
            GroupId = 0;
            axis = new Vector3(0, 0, 0);
        }
        /// <summary>
        /// Wraps an existing mesh and derives every field from it. position is the point the
        /// offsets are measured from, and h becomes the first vertex's Y. The mesh needs at least
        /// four vertices, because both branches below write vertices[3].vcoordinate.
        /// </summary>
        public PolygonRegistry(double h, Mesh l, Vector3 position)
        {
            m_height = h;
            m_meshObj = l;
            // Takes the counter's current value and then increments it, so the next registry gets
            // the following number.
            m_polygonId = THREE_PolygonRegistryCount++;

            SidesList.Add(new PolygonRegistry.SidesClass(3, "3"));
            SidesList.Add(new PolygonRegistry.SidesClass(4, "4"));
            // Must run before the branch below, because that branch reads SideSelected to decide
            // whether a fourth offset is computed.
            SideSelected = getSideSelection();

            FacesList.Add(new PolygonRegistry.FaceClass(0, "Front"));
            FacesList.Add(new PolygonRegistry.FaceClass(1, "Back"));
            FacesList.Add(new PolygonRegistry.FaceClass(2, "Double"));
            FaceSelected = getFaceSelection();

            this.SelectedColor = System.Windows.Media.Color.FromArgb(255, (byte) l.material.color.R(),
                                     (byte)l.material.color.G(), (byte)l.material.color.B());
            this.Opacity = l.material.opacity;
            // The first offset does not use vertices[0]: it is position minus the mesh position in
            // X and Z, with h as Y.
            PosX1 = Math.Round(position.x - l.position.x, 3);
            PosY1 = Math.Round(h, 3);
            PosZ1 = Math.Round(position.z - l.position.z, 3);

            // Each further vertex offset is position minus mesh position minus the vertex, with Y
            // negated. Example: position (5, 2, 1), mesh at (1, 0, 0) and vertex (2, 1, 0) give X
            // 5-1-2 = 2, Y (2-0-1)*-1 = -1 and Z 1-0-0 = 1.
            PosX2 = Math.Round(position.x - l.position.x - l.geometry.vertices[1].x, 3);
            PosY2 = Math.Round((position.y - l.position.y - l.geometry.vertices[1].y) * -1, 3);
            PosZ2 = Math.Round(position.z - l.position.z - l.geometry.vertices[1].z, 3);

            PosX3 = Math.Round(position.x - l.position.x - l.geometry.vertices[2].x, 3);
            PosY3 = Math.Round((position.y - l.position.y - l.geometry.vertices[2].y) * -1, 3);
            PosZ3 = Math.Round(position.z - l.position.z - l.geometry.vertices[2].z, 3);

            if (SideSelected == 4)
            {
                PosX4 = Math.Round(position.x - l.position.x - l.geometry.vertices[3].x, 3);
                PosY4 = Math.Round((position.y - l.position.y - l.geometry.vertices[3].y) * -1, 3);
                PosZ4 = Math.Round(position.z - l.position.z - l.geometry.vertices[3].z, 3);
                // Labels are rounded to one decimal and joined by commas, so the example above
                // becomes 2,-1,1. Math.Round rounds halves to even, so 0.25 shows as 0.2. ToString
                // uses the current culture's decimal separator.
                m_meshObj.geometry.vertices[0].vcoordinate = Math.Round(PosX1, 1).ToString() + "," + Math.Round(PosY1, 1).ToString() + "," + Math.Round(PosZ1, 1).ToString();
                m_meshObj.geometry.vertices[1].vcoordinate = Math.Round(PosX2, 1).ToString() + "," + Math.Round(PosY2, 1).ToString() + "," + Math.Round(PosZ2, 1).ToString();
                m_meshObj.geometry.vertices[2].vcoordinate = Math.Round(PosX3, 1).ToString() + "," + Math.Round(PosY3, 1).ToString() + "," + Math.Round(PosZ3, 1).ToString();
                m_meshObj.geometry.vertices[3].vcoordinate = Math.Round(PosX4, 1).ToString() + "," + Math.Round(PosY4, 1).ToString() + "," + Math.Round(PosZ4, 1).ToString();
            }
            else
            {
                m_meshObj.geometry.vertices[0].vcoordinate = Math.Round(PosX1, 1).ToString() + "," + Math.Round(PosY1, 1).ToString() + "," + Math.Round(PosZ1, 1).ToString();
                m_meshObj.geometry.vertices[1].vcoordinate = Math.Round(PosX2, 1).ToString() + "," + Math.Round(PosY2, 1).ToString() + "," + Math.Round(PosZ2, 1).ToString();
                m_meshObj.geometry.vertices[2].vcoordinate = Math.Round(PosX3, 1).ToString() + "," + Math.Round(PosY3, 1).ToString() + "," + Math.Round(PosZ3, 1).ToString();
                // For triangles the fourth label is cleared, while PosX4 to PosZ4 keep the values
                // they already had.
                m_meshObj.geometry.vertices[3].vcoordinate = "";
            }
            // The group id comes from the material, and axis keeps the position the offsets were
            // measured from.
            GroupId = m_meshObj.material.groupId;
            axis = position;
        }

        /// <summary>
        /// Performs the same steps as the three-argument constructor. It takes the next counter id
        /// and derives the color, selections, offsets and labels from position and the mesh.
        /// </summary>
        public PolygonRegistry(double h, Mesh l, Vector3 position, Boolean IsExtruded)
        {
            m_height = h;
            m_meshObj = l;
            m_polygonId = THREE_PolygonRegistryCount++;

            SidesList.Add(new PolygonRegistry.SidesClass(3, "3"));
            SidesList.Add(new PolygonRegistry.SidesClass(4, "4"));
            SideSelected = getSideSelection();

            FacesList.Add(new PolygonRegistry.FaceClass(0, "Front"));
            FacesList.Add(new PolygonRegistry.FaceClass(1, "Back"));
            FacesList.Add(new PolygonRegistry.FaceClass(2, "Double"));
            FaceSelected = getFaceSelection();

            this.SelectedColor = System.Windows.Media.Color.FromArgb(255, (byte) l.material.color.R(),
                                     (byte)l.material.color.G(), (byte)l.material.color.B());
            this.Opacity = l.material.opacity;
            PosX1 = Math.Round(position.x - l.position.x, 3);
            PosY1 = Math.Round(h, 3);
            PosZ1 = Math.Round(position.z - l.position.z, 3);

            PosX2 = Math.Round(position.x - l.position.x - l.geometry.vertices[1].x, 3);
            PosY2 = Math.Round((position.y - l.position.y - l.geometry.vertices[1].y) * -1, 3);
            PosZ2 = Math.Round(position.z - l.position.z - l.geometry.vertices[1].z, 3);

            PosX3 = Math.Round(position.x - l.position.x - l.geometry.vertices[2].x, 3);
            PosY3 = Math.Round((position.y - l.position.y - l.geometry.vertices[2].y) * -1, 3);
            PosZ3 = Math.Round(position.z - l.position.z - l.geometry.vertices[2].z, 3);

            if (SideSelected == 4)
            {
                PosX4 = Math.Round(position.x - l.position.x - l.geometry.vertices[3].x, 3);
                PosY4 = Math.Round((position.y - l.position.y - l.geometry.vertices[3].y) * -1, 3);
                PosZ4 = Math.Round(position.z - l.position.z - l.geometry.vertices[3].z, 3);
                m_meshObj.geometry.vertices[0].vcoordinate = Math.Round(PosX1, 1).ToString() + "," + Math.Round(PosY1, 1).ToString() + "," + Math.Round(PosZ1, 1).ToString();
                m_meshObj.geometry.vertices[1].vcoordinate = Math.Round(PosX2, 1).ToString() + "," + Math.Round(PosY2, 1).ToString() + "," + Math.Round(PosZ2, 1).ToString();
                m_meshObj.geometry.vertices[2].vcoordinate = Math.Round(PosX3, 1).ToString() + "," + Math.Round(PosY3, 1).ToString() + "," + Math.Round(PosZ3, 1).ToString();
                m_meshObj.geometry.vertices[3].vcoordinate = Math.Round(PosX4, 1).ToString() + "," + Math.Round(PosY4, 1).ToString() + "," + Math.Round(PosZ4, 1).ToString();
            }
            else
            {
                m_meshObj.geometry.vertices[0].vcoordinate = Math.Round(PosX1, 1).ToString() + "," + Math.Round(PosY1, 1).ToString() + "," + Math.Round(PosZ1, 1).ToString();
                m_meshObj.geometry.vertices[1].vcoordinate = Math.Round(PosX2, 1).ToString() + "," + Math.Round(PosY2, 1).ToString() + "," + Math.Round(PosZ2, 1).ToString();
                m_meshObj.geometry.vertices[2].vcoordinate = Math.Round(PosX3, 1).ToString() + "," + Math.Round(PosY3, 1).ToString() + "," + Math.Round(PosZ3, 1).ToString();
                m_meshObj.geometry.vertices[3].vcoordinate = "";
            }
            GroupId = m_meshObj.material.groupId;
            axis = position;
        }

        /// <summary>
        /// Returns 3 when the first face is a Face3 and 4 for any other face type. With no mesh it
        /// returns 3. Only faces[0] is read, so a mesh must have at least one face.
        /// </summary>
        public int getSideSelection()
        {
            if (m_meshObj != null)
            {
                {
                    Face gFace = m_meshObj.geometry.faces[0];
                    if (gFace.GetType() == typeof(Face3))
                    {
                        return 3;
                    }
                    else
                    {
                        return 4;
                    }
                }
            }
            else
            {
                return 3;
            }
        }

        /// <summary>
        /// Returns the FacesList id. More than one face gives 2 (Double). A single face gives 1
        /// (Back) when its a index is 0 and 0 (Front) for any other a. No mesh also gives 0.
        /// Example: Face3(0, 1, 2) gives 1, and Face3(2, 1, 0) gives 0.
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
                    Face gFace = m_meshObj.geometry.faces[0];
                    Face3 f3 = null;
                    Face4 f4 = null;
                    if (gFace.GetType() == typeof(Face3))
                    {
                        f3 = (Face3)gFace;
                        return (f3.a == 0) ? 1 : 0;
                    }
                    else
                    {
                        f4 = (Face4)gFace;
                        return (f4.a == 0) ? 1 : 0;
                    }
                }
            }
            else
            {
                return 0;
            }
        }
        
        /// <summary>
        /// Refreshes every derived field from the current mesh after it has moved or been edited.
        /// Unlike the constructors, the first vertex Y here is the mesh's Y plus height_curr. For
        /// example, height_curr 2 with mesh Y 3 gives PosY1 5. m_height itself is left unchanged.
        /// </summary>
        public void recomputeValues(Vector3 position, double height_curr)
        {
            double height = m_meshObj.position.y + height_curr;
            this.SelectedColor = System.Windows.Media.Color.FromArgb(255, (byte) m_meshObj.material.color.R(),
                                     (byte)m_meshObj.material.color.G(), (byte)m_meshObj.material.color.B());
            // Side and face modes are read again before the branch below, so a mesh whose first
            // face changed from Face3 to another type gets its fourth offset and label.
            this.SideSelected = getSideSelection();
            this.FaceSelected = getFaceSelection();
            this.Opacity = m_meshObj.material.opacity;
            PosX1 = Math.Round(position.x - m_meshObj.position.x, 3);
            PosY1 = Math.Round(height, 3);
            PosZ1 = Math.Round(position.z - m_meshObj.position.z, 3);

            PosX2 = Math.Round(position.x - m_meshObj.position.x - m_meshObj.geometry.vertices[1].x, 3);
            PosY2 = Math.Round((position.y - m_meshObj.position.y - m_meshObj.geometry.vertices[1].y) * -1, 3);
            PosZ2 = Math.Round(position.z - m_meshObj.position.z - m_meshObj.geometry.vertices[1].z, 3);

            PosX3 = Math.Round(position.x - m_meshObj.position.x - m_meshObj.geometry.vertices[2].x, 3);
            PosY3 = Math.Round((position.y - m_meshObj.position.y - m_meshObj.geometry.vertices[2].y) * -1, 3);
            PosZ3 = Math.Round(position.z - m_meshObj.position.z - m_meshObj.geometry.vertices[2].z, 3);

            if (SideSelected == 4)
            {
                PosX4 = Math.Round(position.x - m_meshObj.position.x - m_meshObj.geometry.vertices[3].x, 3);
                PosY4 = Math.Round((position.y - m_meshObj.position.y - m_meshObj.geometry.vertices[3].y) * -1, 3);
                PosZ4 = Math.Round(position.z - m_meshObj.position.z - m_meshObj.geometry.vertices[3].z, 3);
                m_meshObj.geometry.vertices[0].vcoordinate = Math.Round(PosX1, 1).ToString() + "," + Math.Round(PosY1, 1).ToString() + "," + Math.Round(PosZ1, 1).ToString();
                m_meshObj.geometry.vertices[1].vcoordinate = Math.Round(PosX2, 1).ToString() + "," + Math.Round(PosY2, 1).ToString() + "," + Math.Round(PosZ2, 1).ToString();
                m_meshObj.geometry.vertices[2].vcoordinate = Math.Round(PosX3, 1).ToString() + "," + Math.Round(PosY3, 1).ToString() + "," + Math.Round(PosZ3, 1).ToString();
                m_meshObj.geometry.vertices[3].vcoordinate = Math.Round(PosX4, 1).ToString() + "," + Math.Round(PosY4, 1).ToString() + "," + Math.Round(PosZ4, 1).ToString();
            }
            else
            {
                // Triangles zero the fourth offsets here, so values left from an earlier
                // four-sided state do not remain.
                PosX4 = 0;
                PosY4 = 0;
                PosZ4 = 0;
                m_meshObj.geometry.vertices[0].vcoordinate = Math.Round(PosX1, 1).ToString() + "," + Math.Round(PosY1, 1).ToString() + "," + Math.Round(PosZ1, 1).ToString();
                m_meshObj.geometry.vertices[1].vcoordinate = Math.Round(PosX2, 1).ToString() + "," + Math.Round(PosY2, 1).ToString() + "," + Math.Round(PosZ2, 1).ToString();
                m_meshObj.geometry.vertices[2].vcoordinate = Math.Round(PosX3, 1).ToString() + "," + Math.Round(PosY3, 1).ToString() + "," + Math.Round(PosZ3, 1).ToString();
                m_meshObj.geometry.vertices[3].vcoordinate = "";
            }
            // The group id and axis are refreshed the same way as in the constructors.
            GroupId = m_meshObj.material.groupId;
            axis = position;
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy. The copy shares the same Mesh, axis vector, list
        /// collections and Prospect, so changes to the mesh show through both registries. Only
        /// PolygonId is new, taken from the shared counter, which is then incremented.
        /// </summary>
        public PolygonRegistry clone()
        {
            var registry = (PolygonRegistry)this.MemberwiseClone();
            registry.PolygonId = THREE_PolygonRegistryCount++;
            return registry;
        }
    }
}
