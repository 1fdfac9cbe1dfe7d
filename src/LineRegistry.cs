/*
 * Wraps a drawable Line with the editable values shown for it: two endpoint positions, thickness,
 * colour, group id and status labels. The second constructor and recomputeValues derive the
 * endpoint values from the line's position, its second vertex and a reference position, then write
 * rounded copies back onto the vertices as text. While a line is attached, selection and display
 * state are read from its LineBasicMaterial, and the backing fields are used only when no line is
 * attached. The second constructor and both clone methods take new ids from a shared static
 * counter and advance it.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;


namespace Vector_Functions_3D
{
    public class LineRegistry : ICloneable
    {

        #region Private objects

        /// <summary>
        /// Height passed to the second constructor; recomputeValues takes its own height argument
        /// and leaves this field unchanged.
        /// </summary>
        private double m_height = 0;
        private Line m_lineObj = null;
        private String m_selection = "Select";
        private String m_displayCoordinates = "Display";
        private String m_update = "Update";
        private String m_delete = "Delete";
        private String m_color = "Blue";
        private double m_thickness = 0;
        private double m_posX1 = 0;
        private double m_posY1 = 0;
        private double m_posZ1 = 0;
        private double m_posX2 = 0;
        private double m_posY2 = 0;
        private double m_posZ2 = 0;
        private int m_lineId = 0;
        private int m_groupId = 0;
        private Boolean m_checked = false;
        private Boolean m_displayed = false;
        /// <summary>
        /// Reference position from the last derivation, stored by reference, so a clone shares the
        /// same Vector3 as the original.
        /// </summary>
        public Vector3 axis = null;
        System.Windows.Media.Color m_SelectedColor = System.Windows.Media.Color.FromRgb(0, 0, 255);

        #endregion

        public Boolean Checked
        {
            get {
                // With a line attached, the material decides the result and the value set through
                // this property is ignored. The cast gives null for any material that is not a
                // LineBasicMaterial, and reading isSelected then throws.
                if (m_lineObj != null)
                {
                    LineBasicMaterial lineMaterial = m_lineObj.material as LineBasicMaterial;

                    if (lineMaterial.isSelected)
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
            set
            {
                m_checked = value;
            }
        }


        public Boolean Displayed
        {
            get
            {
                // Same rule as Checked, driven by the material's isDisplayed flag.
                if (m_lineObj != null)
                {
                    LineBasicMaterial lineMaterial = m_lineObj.material as LineBasicMaterial;
                    if (lineMaterial.isDisplayed)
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
            set
            {
                m_displayed = value;
            }
        }



        public int LineId
        {
            get { return m_lineId; }
            set { m_lineId = value; }
        }

        public int GroupId
        {
            get { return m_groupId; }
            set { m_groupId = value; }
        }

        public String Selection
        {
            get
            {
                // While a line exists, the label comes from the material's isSelected flag, so the
                // setter only has an effect when LineObj is null.
                if (m_lineObj != null)
                {
                    LineBasicMaterial lineMaterial = m_lineObj.material as LineBasicMaterial;
                    if (lineMaterial.isSelected)
                    {
                        return "Selected";
                    } else {
                        return "Select";
                    }
                }
                else
                    return m_selection;
            }
           set { m_selection = value; }
           
        }

        public String DisplayCoordinates
        {
            get
            {
                // Mirrors Selection, using isDisplayed to choose between Displayed and Display.
                if (m_lineObj != null)
                {
                    LineBasicMaterial lineMaterial = m_lineObj.material as LineBasicMaterial;
                    if (lineMaterial.isDisplayed)
                    {
                        return "Displayed";
                    } else {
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

        public Line LineObj
        {
            get { return m_lineObj; }
            set { m_lineObj = value; }
        }

        public String Color
        {
            get { return m_color; }
            set { m_color = value; }
        }

        public System.Windows.Media.Color SelectedColor
        {
            get { return m_SelectedColor; }
            set { m_SelectedColor = value; }
        }

        public double Thickness
        {
            get { return m_thickness; }
            set { m_thickness = value; }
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

        /// <summary>
        /// Shared id counter: each use takes the current value and then increments it, so the first
        /// registry built from a line gets id 1 and leaves 2 for the next.
        /// </summary>
        public static int THREE_LineRegistryCount = 1;
        
        /// <summary>
        /// Builds a placeholder line with both vertices at the origin and takes its id from the
        /// caller without touching the shared counter; SelectedColor is then read back from the new
        /// material's colour channels.
        /// </summary>
        public LineRegistry(Boolean IsAdd, int lId)
        {
            m_height = 0;

            Geometry geometry = new Geometry();
            geometry.AddVertex(new Vector3(0, 0, 0));
            geometry.AddVertex(new Vector3(0, 0, 0));

            Parameter parameter = new Parameter();
            parameter.color = 0xFF;

            LineBasicMaterial materialColor = new LineBasicMaterial(parameter);
            m_lineObj = new Line(geometry, materialColor);
            m_lineId = lId;
            PosX1 = 0;
            PosY1 = 0;
            PosZ1 = 0;
            PosX2 = 0;
            PosY2 = 0;
            PosZ2 = 0;
            Thickness = 1;
            GroupId = 0;
            SelectedColor = System.Windows.Media.Color.FromArgb(255, (byte)m_lineObj.material.color.R(), (byte)m_lineObj.material.color.G(), (byte)m_lineObj.material.color.B());
        }

        /// <summary>
        /// Derives the endpoint values from the line relative to position. For position (5,2,3),
        /// line position (1,0,1) and second vertex (2,-4,1), this gives PosX1=4, PosZ1=2,
        /// PosX2=4-2=2, PosY2=-((2-0)-(-4))=-6 and PosZ2=2-1=1, while PosY1 is h itself. The
        /// material must be a LineBasicMaterial, and the geometry needs at least two vertices.
        /// </summary>
        public LineRegistry(double h, Line l, Vector3 position)
        {
            m_height = h;
            m_lineObj = l;
            m_lineId = THREE_LineRegistryCount++;

            SelectedColor = System.Windows.Media.Color.FromArgb(255, (byte)l.material.color.R(), (byte)l.material.color.G(), (byte)l.material.color.B());
            // A linewidth of zero is reported as thickness 1.
            Thickness = ((LineBasicMaterial)l.material).linewidth == 0 ? 1 :((LineBasicMaterial)l.material).linewidth;
            PosX1 = Math.Round((position.x - l.position.x), 3);
            PosY1 = Math.Round(h, 3);
            PosZ1 = Math.Round((position.z - l.position.z), 3);
            PosX2 = Math.Round((position.x - l.position.x) - l.geometry.vertices[1].x, 3);
            PosY2 = Math.Round(((position.y - l.position.y) - l.geometry.vertices[1].y) * (-1), 3);
            PosZ2 = Math.Round((position.z - l.position.z) - l.geometry.vertices[1].z, 3);
            GroupId = l.material.groupId;
            // Vertex coordinate text is rounded to one decimal and formatted with the current
            // culture, so under a culture whose decimal separator is a comma the separators
            // between values become ambiguous.
            m_lineObj.geometry.vertices[0].vcoordinate = Math.Round(PosX1, 1) + "," + Math.Round(PosY1, 1) + "," + Math.Round(PosZ1, 1);
            m_lineObj.geometry.vertices[1].vcoordinate = Math.Round(PosX2, 1) + "," + Math.Round(PosY2, 1) + "," + Math.Round(PosZ2, 1);
            axis = position;
            
        }



        /// <summary>
        /// Repeats the second constructor's derivation after the line or the reference point has
        /// moved. The only difference is PosY1, which is the line's own y plus height_curr; for
        /// example, y 0.5 with height 2 gives 2.5. No new id is assigned.
        /// </summary>
        public void recomputeValues(Vector3 position, double height_curr)
        {
            double y = LineObj.position.y + height_curr;
            SelectedColor = System.Windows.Media.Color.FromArgb(255, (byte)LineObj.material.color.R(), (byte)LineObj.material.color.G(), (byte)LineObj.material.color.B());
            Thickness = ((LineBasicMaterial)LineObj.material).linewidth == 0 ? 1 : ((LineBasicMaterial)LineObj.material).linewidth;
            PosX1 = Math.Round((position.x - LineObj.position.x), 3);
            PosY1 = Math.Round(y, 3);
            PosZ1 = Math.Round((position.z - LineObj.position.z), 3);
            PosX2 = Math.Round((position.x - LineObj.position.x) - LineObj.geometry.vertices[1].x, 3);
            PosY2 = Math.Round(((position.y - LineObj.position.y) - LineObj.geometry.vertices[1].y) * (-1), 3);
            PosZ2 = Math.Round((position.z - LineObj.position.z) - LineObj.geometry.vertices[1].z, 3);
            m_lineObj.geometry.vertices[0].vcoordinate = Math.Round(PosX1, 1) + "," + Math.Round(PosY1, 1) + "," + Math.Round(PosZ1, 1);
            m_lineObj.geometry.vertices[1].vcoordinate = Math.Round(PosX2, 1) + "," + Math.Round(PosY2, 1) + "," + Math.Round(PosZ2, 1);
            GroupId = LineObj.material.groupId;
            axis = position;
        }


        /// <summary>
        /// Copies all fields shallowly, then gives the copy a new id from the counter and its own
        /// Line, material and geometry, so edits to the copy's vertices or material leave this
        /// instance alone. The material and geometry cloned here are the ones held by the already
        /// cloned Line.
        /// </summary>
        public LineRegistry clone()
        {

            LineRegistry clonedObject = (LineRegistry)this.MemberwiseClone();
            clonedObject.LineId = LineRegistry.THREE_LineRegistryCount++;
            clonedObject.LineObj = (Line)LineObj.Clone();
            clonedObject.LineObj.material = (LineBasicMaterial)clonedObject.LineObj.material.Clone();
            clonedObject.LineObj.geometry = (Geometry)clonedObject.LineObj.geometry.Clone();
            return clonedObject;
        }

        /// <summary>
        /// ICloneable version of clone. It differs only in cloning the material and geometry of
        /// this instance's Line rather than those of the copied Line; like clone, it advances the
        /// shared id counter.
        /// </summary>
        public object Clone()
        {

            LineRegistry clonedObject = (LineRegistry)this.MemberwiseClone();
            clonedObject.LineId = LineRegistry.THREE_LineRegistryCount++;
            clonedObject.LineObj = (Line)LineObj.Clone();
            clonedObject.LineObj.material = (LineBasicMaterial)LineObj.material.Clone();
            clonedObject.LineObj.geometry = (Geometry)LineObj.geometry.Clone();
            return clonedObject;
        }

    }
}
