/*
 * Wraps a text mesh and exposes its state as properties: position, color, opacity, side count,
 * face mode and overlay flag, plus ObservableCollection option lists for side, face and overlay
 * choices. One constructor builds a placeholder mesh with a single degenerate triangle. The other
 * reads an existing mesh, takes the next id from a static counter and derives each selection from
 * the mesh's geometry and MeshBasicMaterial. Checked, Selection and Face read the mesh live and
 * use stored fields only when no mesh is set. recomputeValues refreshes the cached color, opacity
 * and position after the mesh changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

namespace Vector_Functions_3D
{
    public class TextRegistry
    { 
        public class SidesClass
        {
            private int m_sideId;
            private string m_sideName;

            public SidesClass(int SideId, string SideName)
            {
                this.SideId = SideId;
                this.SideName = SideName;
            }

            public int SideId { get => m_sideId; set => m_sideId = value; }
            public string SideName { get => m_sideName; set => m_sideName = value; }
        }

        public class FaceClass
        {
            private int m_faceId;
            private string m_faceName;

            public FaceClass(int FaceId, string FaceName)
            {
                this.FaceId = FaceId;
                this.FaceName = FaceName;
            }

            public int FaceId { get => m_faceId; set => m_faceId = value; }
            public string FaceName { get => m_faceName; set => m_faceName = value; }
        }

        public class OverlayTextClass
        {
            private int m_overlayId;
            private string m_overlayName;

            public OverlayTextClass(int OverlayId, string OverlayName)
            {
                this.OverlayId = OverlayId;
                this.OverlayName = OverlayName;
            }

            public int OverlayId { get => m_overlayId; set => m_overlayId = value; }
            public string OverlayName { get => m_overlayName; set => m_overlayName = value; }
        }
        
        private double m_height = 0;
        private Mesh m_meshObj = null;
        /// <summary>
        /// Returned by Sides. Neither constructor changes it; they set SideSelected instead.
        /// </summary>
        private int m_sides = 3;
        private string m_face = "Double";
        private string m_color = "Blue";
        private string m_overlay = "No";
        private double m_opacity = 1;
        private string m_text = "";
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
        private int m_textId = 0;
        private int m_groupId = 0;
        private double m_textSize = 11;
        private bool m_checked = false;
        /// <summary>
        /// Shared by all instances. The mesh-based constructor takes the current value and then
        /// increments it, so the first such instance gets 1. The placeholder constructor uses the
        /// supplied id and leaves the counter alone.
        /// </summary>
        public static int THREE_TextRegistryCount = 1;
        private bool m_displayed = false;
        public Vector3 axis = null;
        private ObservableCollection<OverlayTextClass> m_overlayTextList = new ObservableCollection<OverlayTextClass>();
        /// <summary>
        /// The default values are the property names of OverlayTextClass, and the matching side and
        /// face fields below follow the same pattern.
        /// </summary>
        private string m_overlayName = "OverlayName";
        private string m_overlayId = "OverlayId";
        private int m_overlaySelected = 0;
        private ObservableCollection<SidesClass> m_sidesList = new ObservableCollection<SidesClass>();
        private string m_sideName = "SideName";
        private string m_sideId = "SideId";
        /// <summary>
        /// Holds an option id, not a list index. 3 is the SideId of the "3" entry.
        /// </summary>
        private int m_sideSelected = 3;
        private ObservableCollection<FaceClass> m_facesList = new ObservableCollection<FaceClass>();
        private string m_faceName = "FaceName";
        private string m_faceId = "FaceId";
        private int m_faceSelected = 0;
        /// <summary>
        /// Opaque blue until a constructor overwrites it from the mesh material.
        /// </summary>
        private System.Windows.Media.Color m_SelectedColor = System.Windows.Media.Color.FromRgb(0, 0, 255);

        /// <summary>
        /// Only OverlayTextList is filled here, so SidesList and FacesList stay empty for
        /// placeholder entries. The material renders the back side.
        /// </summary>
        public TextRegistry(bool IsAdd, int tId)
        {
            m_height = 0;

            MeshBasicMaterial single_text_material = new MeshBasicMaterial(new Parameter() { color = 255 });
            single_text_material.name = "text";
            single_text_material.label = "";
            single_text_material.opacity = 1;
            single_text_material.textSize = 11;
            single_text_material.side = Material.Side.BackSide;

            OverlayTextList.Add(new OverlayTextClass(0, "No"));
            OverlayTextList.Add(new OverlayTextClass(1, "Yes"));

            OverlaySelected = 0;

            // All three indices point to vertex 0, and all vertices are at the origin, so the face
            // has zero area.
            Face3 face = new Face3(0, 0, 0);
            List<UV> uvs_1 = new List<UV>() { new UV(0, 1), new UV(0, 1), new UV(0, 1) };

            Geometry single_text_geometry = new Geometry();
            single_text_geometry.AddVertex(new Vector3(0, 0, 0), "");
            single_text_geometry.AddVertex(new Vector3(0, 0, 0), "");
            single_text_geometry.AddVertex(new Vector3(0, 0, 0), "");
            single_text_geometry.AddFace(face);
            // Adds three identical (0, 1) UVs, one per face corner.
            single_text_geometry.addUv(new UV(uvs_1[0].u, uvs_1[0].v), 0);
            single_text_geometry.addUv(new UV(uvs_1[1].u, uvs_1[1].v), 0);
            single_text_geometry.addUv(new UV(uvs_1[2].u, uvs_1[2].v), 0);

            m_meshObj = new Mesh(single_text_geometry, single_text_material);

            m_textId = tId;
            PosX1 = 0;
            PosY1 = 0;
            PosZ1 = 0;
            GroupId = 0;
            // Alpha is fixed at 255 and each channel is cast to byte from the material color.
            SelectedColor = System.Windows.Media.Color.FromArgb(255, (byte)m_meshObj.material.color.R(), (byte)m_meshObj.material.color.G(), (byte)m_meshObj.material.color.B());
        }

        /// <summary>
        /// The mesh is assigned before the selection helpers run, because they read m_meshObj. The
        /// explicit cast throws if the material is not a MeshBasicMaterial.
        /// </summary>
        public TextRegistry(double h, string text, Mesh l, Vector3 position)
        {
            m_text = text;
            m_height = h;
            m_meshObj = l;
            m_textId = THREE_TextRegistryCount++;

            MeshBasicMaterial material = (MeshBasicMaterial)l.material;
            m_textSize = material.textSize;

            // Option ids 3 and 4 match the values getSideSelection returns.
            SidesList.Add(new SidesClass(3, "3"));
            SidesList.Add(new SidesClass(4, "4"));

            SideSelected = getSideSelection();

            // Ids 0, 1 and 2 match the values getFaceSelection returns.
            FacesList.Add(new FaceClass(0, "Front"));
            FacesList.Add(new FaceClass(1, "Back"));
            FacesList.Add(new FaceClass(2, "Double"));

            FaceSelected = getFaceSelection();

            OverlayTextList.Add(new OverlayTextClass(0, "No"));
            OverlayTextList.Add(new OverlayTextClass(1, "Yes"));

            OverlaySelected = getOverlayTextSelection();

            SelectedColor = System.Windows.Media.Color.FromArgb(255, (byte)l.material.color.R(), (byte)l.material.color.G(), (byte)l.material.color.B());
            Opacity = l.material.opacity;

            // X and Z are stored relative to the mesh and rounded to three decimals, while Y is
            // the height h itself. Example: position.x 5.12345 with a mesh x of 2 stores 3.123.
            PosX1 = Math.Round(position.x - l.position.x, 3);
            PosY1 = Math.Round(h, 3);
            PosZ1 = Math.Round(position.z - l.position.z, 3);
            GroupId = l.material.groupId;
            // Keeps the caller's vector reference.
            axis = position;
        }

        /// <summary>
        /// Only an exact Face3 runtime type gives 3. Any other face type, including a Face3
        /// subclass, gives 4. An empty faces array makes faces[0] throw.
        /// </summary>
        public int getSideSelection()
        {
            if (m_meshObj != null)
            {
                Object object_c = m_meshObj.geometry.faces[0];

                if (object_c.GetType() == typeof(Face3))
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
        /// More than one face means "Double" (2). A single face with a nonzero first index means
        /// Front (0), and a zero index means Back (1). Example: a lone Face3(0, 1, 2) returns 1. A
        /// first face that is neither Face3 nor Face4 makes the cast throw.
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
                    Object object_c = m_meshObj.geometry.faces[0];
                    Face3 face_3 = null;
                    Face4 face_4 = null;

                    if (object_c.GetType() == typeof(Face3))
                    {
                        face_3 = (Face3)(object_c);
                        return (face_3.a != 0) ? 0 : 1;
                    }
                    else
                    {
                        face_4 = (Face4)(object_c);
                        return (face_4.a != 0) ? 0 : 1;
                    }
                }
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Uses an as-cast, so a material that is not a MeshBasicMaterial becomes null and reading
        /// overlay throws. Return values match the OverlayTextList ids.
        /// </summary>
        public int getOverlayTextSelection()
        {
            if (m_meshObj != null)
            {
                MeshBasicMaterial material = m_meshObj.material as MeshBasicMaterial;
                if (material.overlay)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Unlike the constructor, the stored Y here is the mesh's y plus height_curr. Example:
        /// mesh y 10 and height_curr 2 give PosY1 12. Height itself is left unchanged. m_meshObj
        /// must be set.
        /// </summary>
        public void recomputeValues(Vector3 position, double height_curr)
        {
            double height = m_meshObj.position.y + height_curr;

            SelectedColor = System.Windows.Media.Color.FromArgb(255, (byte)m_meshObj.material.color.R(), (byte)m_meshObj.material.color.G(), (byte)m_meshObj.material.color.B());
            Opacity = m_meshObj.material.opacity;

            PosX1 = Math.Round(position.x - m_meshObj.position.x, 3);
            PosY1 = Math.Round(height, 3);
            PosZ1 = Math.Round(position.z - m_meshObj.position.z, 3);
            GroupId = m_meshObj.material.groupId;
            axis = position;
        }

        public int TextId { get => m_textId; set => m_textId = value; }
        public int GroupId { get => m_groupId; set => m_groupId = value; }
        public double TextSize { get => m_textSize; set => m_textSize = value; }

        /// <summary>
        /// While a mesh exists, the getter reports the material's isSelected flag and the setter's
        /// stored value is not read.
        /// </summary>
        public bool Checked
        {
            get
            {
                if (m_meshObj != null)
                {
                    MeshBasicMaterial basic_material = m_meshObj.material as MeshBasicMaterial;
                    if (basic_material.isSelected)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return m_checked;
                }
            }
            set
            {
                m_checked = value;
            }
        }

        /// <summary>
        /// Maps the material's selection state to "Selected" or "Select". The stored m_selection is
        /// used only when no mesh is set.
        /// </summary>
        public string Selection
        {
            get
            {
                if (m_meshObj != null)
                {
                    MeshBasicMaterial basic_material = m_meshObj.material as MeshBasicMaterial;
                    if (basic_material.isSelected)
                    {
                        return "Selected";
                    }
                    else
                    {
                        return "Select";
                    }
                }
                else
                {
                    return m_selection;
                }
            }
            set
            {
                m_selection = value;
            }
        }
        public string Update { get => m_update; set => m_update = value; }
        public string Delete { get => m_delete; set => m_delete = value; }
        public double Height { get => m_height; set => m_height = value; }
        public Mesh MeshObj { get => m_meshObj; set => m_meshObj = value; }
        public int Sides { get => m_sides; set => m_sides = value; }
        public ObservableCollection<SidesClass> SidesList { get => m_sidesList; set => m_sidesList = value; }
        public ObservableCollection<OverlayTextClass> OverlayTextList { get => m_overlayTextList; set => m_overlayTextList = value; }
        public string SideName { get => m_sideName; set => m_sideName = value; }
        public string SideId { get => m_sideId; set => m_sideId = value; }
        public int SideSelected { get => m_sideSelected; set => m_sideSelected = value; }
        public ObservableCollection<FaceClass> FacesList { get => m_facesList; set => m_facesList = value; }
        public string FaceName { get => m_faceName; set => m_faceName = value; }
        public string FaceId { get => m_faceId; set => m_faceId = value; }
        public int FaceSelected { get => m_faceSelected; set => m_faceSelected = value; }

        /// <summary>
        /// Follows the same rules as getFaceSelection but returns option names. It returns "Double"
        /// when no mesh is set, and the getter never reads m_face.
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
                        Object object_c = m_meshObj.geometry.faces[0];
                        Face3 face_3 = null;
                        Face4 face_4 = null;

                        if (object_c.GetType() == typeof(Face3))
                        {
                            face_3 = (Face3)(object_c);
                            return (face_3.a == 0) ? "Back" : "Front";
                        }
                        else
                        {
                            face_4 = (Face4)(object_c);
                            return (face_4.a == 0) ? "Back" : "Front";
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

        public string OverlayName { get => m_overlayName; set => m_overlayName = value; }
        public string OverlayId { get => m_overlayId; set => m_overlayId = value; }
        public int OverlaySelected { get => m_overlaySelected; set => m_overlaySelected = value; }
        /// <summary>
        /// A plain text value that defaults to "Blue". Neither constructor syncs it with
        /// SelectedColor.
        /// </summary>
        public string Color { get => m_color; set => m_color = value; }
        public System.Windows.Media.Color SelectedColor { get => m_SelectedColor; set => m_SelectedColor = value; }
        public double Opacity { get => m_opacity; set => m_opacity = value; }
        public string Text { get => m_text; set => m_text = value; }
        public double PosX1 { get => m_posX1; set => m_posX1 = value; }
        public double PosY1 { get => m_posY1; set => m_posY1 = value; }
        public double PosZ1 { get => m_posZ1; set => m_posZ1 = value; }
    }
}
