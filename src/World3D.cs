using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Controls;

namespace Vector_Functions_3D
{
    // WORLD OBJECT
    public class World3D
    {
        /// <summary>
        /// Selects the winding DrawTempPolygon gives a finished polygon. Front adds the face in
        /// reversed order (2,1,0), Back in given order (0,1,2), and Double adds both faces together
        /// with a second UV set; an unlisted value falls back to Front.
        /// </summary>
        public enum FaceType
        {
            Front, Back, Double
        };

        /// <summary>
        /// Canvas the renderer draws into. Start3DWorld hands it to CanvasRenderer, the render loop
        /// writes the face, line and light counts to it, and its Dispatcher queues the per-tick
        /// snap check on the UI thread.
        /// </summary>
        public CanvasDrawer Container = null;
        /// <summary>
        /// Created in Start3DWorld. The render loop passes it the pointer's axis-relative
        /// coordinates on each tick and reads them back to fill the coordinate text boxes.
        /// </summary>
        public CanvasRenderer renderer = null;
        /// <summary>
        /// Input state read by the snap scan and the render loop. While any of its moving flags is
        /// set, DrawAutoConnect returns at once. Frames are also skipped while the camera is
        /// moving, sliding or going up or down, but not for movingVertically alone.
        /// </summary>
        public Controls3D theseControls = null;
        /// <summary>
        /// WPF colour of the three axis lines. Start3DWorld converts each 0–255 channel to a 0–1
        /// fraction, so R = 128 becomes about 0.502.
        /// </summary>
        public System.Windows.Media.Color m_axis_color;
        public Geometry m_axis_x_geometry = null;
        public Geometry m_axis_y_geometry = null;
        public Geometry m_axis_z_geometry = null;
        /// <summary>
        /// Circle of radius 0.4, traced in 26 vertices by Start3DWorld, for the plain pointer. The
        /// next two geometries hold the drawing pointer's halo pieces and its zero-length label
        /// line.
        /// </summary>
        public Geometry m_pointer_geometry = null;
        public Geometry m_drawing_pointer_geometry = null;
        public Geometry m_drawing_pointer_coordinates = null;
        // -X Axis
        private Line m_axis_x_line = null;
        public Geometry Axis_x_geometry
        {
            get { return m_axis_x_geometry; }
            set { m_axis_x_geometry = value; }
        }
        public Line Axis_x_line
        {
            get { return m_axis_x_line; }
            set { m_axis_x_line = value; }
        }
        // -Y Axis
        private Line m_axis_y_line = null;
        public Geometry Axis_y_geometry
        {
            get { return m_axis_y_geometry; }
            set { m_axis_y_geometry = value; }
        }
        public Line Axis_y_line
        {
            get { return m_axis_y_line; }
            set { m_axis_y_line = value; }
        }
        // -Z Axis
        private Line m_axis_z_line = null;
        public Geometry Axis_z_geometry
        {
            get { return m_axis_z_geometry; }
            set { m_axis_z_geometry = value; }
        }
        public Line Axis_z_line
        {
            get { return m_axis_z_line; }
            set { m_axis_z_line = value; }
        }
        // Master Axis
        public Object3D Axis_master
        {
            get { return axis_master; }
            set { axis_master = value; }
        }
        /// <summary>
        /// Parent of the three axis lines. UpdateView moves it, and every registered object by the
        /// same step, to simulate walking through the world. Its position is handed to each
        /// registry entry when a shape is committed.
        /// </summary>
        private Object3D axis_master = null;
        // Pointer
        public Line pointer = null;
        /// <summary>
        /// Ring around the drawing pointer. The render loop turns it 0.1 radians about z on every
        /// tick.
        /// </summary>
        private Object3D drawing_pointer_halo = null;
        /// <summary>
        /// Point from which each Draw method starts a shape when nothing is snapped. UpdateView
        /// keeps it direction_cons units along the view direction, and the render loop stretches
        /// every preview toward it.
        /// </summary>
        public Object3D drawing_pointer = null;
        // Camera and Scene
        public PerspectiveCamera camera = null;
        public Scene scene = null;
        // Position Control
        private Matrix4 matrix = null;
        public double scene_width = 0;
        public double scene_height = 0;
        /// <summary>
        /// Perspective settings read once in Start3DWorld: view angle 33, near plane 0.01 and far
        /// plane 9200.
        /// </summary>
        public double scene_view_angle = 33;
        public double scene_aspect = 0;
        public double scene_near = 0.01;
        public double scene_far = 9200;
        /// <summary>
        /// Camera azimuth in degrees, which UpdateView turns into camera_pos_theta. The value 90
        /// equals the camera_last_on that Start3DWorld uses, so the first UpdateView keeps the
        /// startup heading.
        /// </summary>
        public double position_x = 90;
        /// <summary>
        /// Length of the next world move. UpdateView uses it only while a direction flag is set,
        /// and flips its sign when the camera's z is positive. LockRadial and UnlockRadial set it
        /// to the horizontal size of the camera jump they cause.
        /// </summary>
        public double position_s = 0;
        /// <summary>
        /// Signed distance UpdateView uses to turn the pointer into axis-relative coordinates. Its
        /// size is offsetGap and its sign follows the sign of the negated pointer z.
        /// </summary>
        public double position_p = 0;
        /// <summary>
        /// Camera elevation in degrees. The clamp here evaluates to 0; UpdateView clamps later
        /// values to -180..180 before turning 88 minus the value into the polar angle
        /// camera_pos_epsilon.
        /// </summary>
        public double position_z = Math.Max(-20, Math.Min(20, 0));
        public double position_terr_x = 0;
        public double position_terr_z = 0;
        public double position_last_terr_x = 0;
        /// <summary>
        /// Negated axis x and z after the latest world move, which are then copied into
        /// position_trans_terr_x and _z. The starting -150 is the negation of the axes' initial z
        /// of 150.
        /// </summary>
        public double position_last_terr_z = -150;
        public double position_trans_terr_x = 0;
        public double position_trans_terr_z = -150;
        /// <summary>
        /// Pointer values worked out by UpdateView. The plain x and z start as the negated pointer
        /// position and are then rewritten with the offset step. The _trans_ fields hold the final
        /// axis-relative coordinates, which go to the renderer and the text boxes.
        /// </summary>
        public double position_pointer_x = 0;
        public double position_pointer_y = 0;
        public double position_pointer_z = 0;
        public double position_pointer_trans_x = 0;
        public double position_pointer_trans_y = 0;
        public double position_pointer_trans_z = 0;
        /// <summary>
        /// Radius at which UpdateView places camera_target, with the camera at the mirrored point.
        /// Start3DWorld replaces the initial 40 with 0.0001, which puts the camera almost at the
        /// origin in normal mode; LockRadial raises it to radialFactor.
        /// </summary>
        public double rotational_factor = 40;
        /// <summary>
        /// Size UpdateView gives position_p. It is 40 in normal mode and 0.00001 while radially
        /// locked. On the single call that follows LockRadial it is the horizontal size of the
        /// camera's jump.
        /// </summary>
        public double offsetGap = 40;
        /// <summary>
        /// Any of direction_f, direction_b or direction_v makes the next UpdateView move the world
        /// by position_s. The ±1 offset these flags choose is multiplied in twice and cancels, so
        /// the step's direction comes only from position_s and the camera heading. direction_f also
        /// flips the sign of the pointer step's intermediate values and refreshes the camera matrix
        /// afterwards.
        /// </summary>
        public bool direction_f = false;
        public bool direction_b = false;
        public bool direction_s = false;
        public bool direction_v = false;
        /// <summary>
        /// Viewer height. Each registry entry stores its y plus height_curr at creation, and
        /// UpdateView places it at that stored height minus the current height_curr. So raising
        /// height_curr by 4 lowers every object by 4. Start3DWorld sets it to 6.
        /// </summary>
        public double height_curr = 0;
        /// <summary>
        /// Ground height for the axes. UpdateView sets the axes' y to height_terr minus
        /// height_curr, which is -6 at startup.
        /// </summary>
        public double height_terr = 0;
        public object[] geometries_array = new object[] { };
        public object[] objects3d_array = new object[] { };
        public object[] objects3ds_height_arr = new object[] { };
        public object[] objects3ds_info = new object[] { };
        public int objects3ds_height_idx = 0;
        public int objects3ds_info_idx = 0;
        public int objects3d_idx = 0;
        public int geometries_idx = 0;
        /// <summary>
        /// Point the camera looks at. UpdateView puts it rotational_factor units along the view
        /// direction and the camera at its negation, so the two are mirrored through the origin.
        /// </summary>
        public Vector3 camera_target = null;
        public double camera_last_on = 0;
        public double camera_last_at = 0;
        /// <summary>
        /// Angles of the view direction in radians. Epsilon is the polar angle from +y, computed as
        /// 88 degrees minus the elevation. Theta is the azimuth in the x-z plane.
        /// </summary>
        public double camera_pos_epsilon = 0;
        public double camera_pos_theta = 0;
        /// <summary>
        /// Distance of both pointers from the origin along the view direction. Start3DWorld uses
        /// 0.01 for its first camera placement, then sets 40 for normal mode; orbit mode uses
        /// 0.0001. LockRadial and UnlockRadial compare it with these exact values to tell which
        /// mode is on.
        /// </summary>
        public double direction_cons = 0;
        /// <summary>
        /// Taken by RealTimeRenderer around the body of every tick, with a wait of at most 2000 ms.
        /// </summary>
        public Mutex renderMutex = new Mutex();
        // Entities
        /******** */
        public Line TempLine = null;
        public Geometry TempLineGeo = null;
        public Geometry ACGeo = null;
        /// <summary>
        /// Committed lines. DrawAutoConnect reads each line's start and end point as snap
        /// candidates, and UpdateView shifts every entry when the world moves.
        /// </summary>
        public List<LineRegistry> LinesRegistry = new List<LineRegistry>();
        public CylinderGeometry TempExtGeo = null;
        public Mesh TempExt = null;
        public PlaneGeometry TempPlaGeo = null;
        public Mesh TempPla = null;
        public SphereGeometry TempSphGeo = null;
        public Mesh TempSph = null;
        public bool useAC = false;
        /// <summary>
        /// True while a snap line is shown. In normal mode TestAutoConnect creates a snap only
        /// while this is false; the skip mode used by ToggleACPoint may replace an existing one.
        /// </summary>
        public bool ACOnTarget = false;
        /// <summary>
        /// Registry the current snap came from, "line" or "poly". DrawAutoConnect scans only that
        /// registry while it is set, and both registries while it is empty.
        /// </summary>
        public String ACOnTargetType = "";
        /// <summary>
        /// Vertex index of the snapped point within its shape (0 to 3), or -1 when nothing is
        /// snapped. While it is not -1, the Draw methods start or end at the snap line's first
        /// vertex instead of the pointer, and DrawAutoConnect retests only this index.
        /// </summary>
        public double ACOnTargetIdx = -1;
        public Line ACLine = null;
        public TextBox txtXAxis = null;
        public TextBox txtYAxis = null;
        public TextBox txtZAxis = null;
        public TextBox txtXAxis2 = null;
        public TextBox txtYAxis2 = null;
        public TextBox txtZAxis2 = null;
        public TextBox txtXAxis3 = null;
        public TextBox txtYAxis3 = null;
        public TextBox txtZAxis3 = null;
        public TextBox txtXAxis4 = null;
        public TextBox txtYAxis4 = null;
        public TextBox txtZAxis4 = null;
        public TextBox txtXAxis5 = null;
        public TextBox txtYAxis5 = null;
        public TextBox txtZAxis5 = null;
        public TextBox txtXAxis6 = null;
        public TextBox txtYAxis6 = null;
        public TextBox txtZAxis6 = null;
        public TextBox txtXAxis7 = null;
        public TextBox txtYAxis7 = null;
        public TextBox txtZAxis7 = null;
        public TextBox txtXAxis8 = null;
        public TextBox txtYAxis8 = null;
        public TextBox txtZAxis8 = null;
        /// <summary>
        /// Colours given to newly committed shapes. A null value leaves the colour the material was
        /// created with.
        /// </summary>
        public Color LineColor = null;
        public Color PolygonColor = null;
        public Color TextColor = null;
        public Color LightColor = null;
        public Color ExtruderColor = null;
        public Color PlaneColor = null;
        public Color SphereColor = null;
        /// <summary>
        /// Snap radius: a vertex closer than 3 units to the drawing pointer, measured as straight
        /// 3D distance, becomes a snap target. TestAutoConnect and TestAutoConnectP both read this
        /// value and ACActive.
        /// </summary>
        public double ACThreshold = 3;
        public bool ACActive = true;
        public double ACThresholdP = 3;
        public bool ACActiveP = true;
        public double CurrentLineWidth = 1;
        public double CurrentPolygonOpacity = 1;
        /// <summary>
        /// Group id stamped on the material of every committed shape, text marker and light marker.
        /// </summary>
        public int CurrentGroup = 0;
        public Color DrawPointerColor = null;
        public Geometry TempPolyGeo = null;
        public Line TempPolygon = null;
        /// <summary>
        /// Index of the polygon preview vertex that follows the pointer. 0 means no polygon is in
        /// progress. DrawTempPolygon raises it by one for each placed corner until it reaches
        /// TempPolySides - 1.
        /// </summary>
        public int TempPolyGeoIdx = 0;
        /// <summary>
        /// Corner count of the polygon being drawn. DrawTempPolygon adds a face only for 3 or 4.
        /// </summary>
        public int TempPolySides = 3;
        public FaceType TempPolFace = FaceType.Double;
        public List<TextRegistry> TextsRegistry = new List<TextRegistry>();
        public List<PolygonRegistry> PolygonsRegistry = new List<PolygonRegistry>();
        public double CurrentLightIntensity = 1;
        public List<LightRegistry> LightsRegistry = new List<LightRegistry>();
        public List<TextureRegistry> TextureRegistry = new List<TextureRegistry>();
        public List<Object3DRegistry> ObjectsRegistry = new List<Object3DRegistry>();
        /// <summary>
        /// Texture put on new polygons. 0 means none; a positive id is looked up in
        /// TextureRegistry.
        /// </summary>
        public int CurrentTextureId = 0;
        /// <summary>
        /// Stop request for the render loop. The tick that sees it does not schedule another tick
        /// and sets isRenderTerminated instead.
        /// </summary>
        public bool terminateRenderCalls = false;
        public bool isRenderTerminated = false;
        /// <summary>
        /// World points of the shape under construction. TestAutoConnect never snaps to a point in
        /// this list, so the end of a line cannot snap back onto its own start. Each Draw method
        /// starts a fresh list when it commits.
        /// </summary>
        public List<Vector3> previousACPoints = new List<Vector3>();
        /// <summary>
        /// Points already visited by snap cycling. In skip mode TestAutoConnect passes over them,
        /// so each ToggleACPoint moves to a vertex not yet visited.
        /// </summary>
        public List<Vector3> skippedACPoints = new List<Vector3>();
        public bool ShowAxis = true;
        public String CurrentText = "";
        public double CurrentTextSize = 11;
        public bool CurrentTextOverlay = false;
        public bool CurrentOpenEnd = true;
        public double CurrentRadiusTop = 5;
        public double CurrentRadiusBottom = 5;
        public int CurrentSegmentsWidth = 4;
        public int CurrentSegmentsHeight = 3;
        public int CurrentSegmentsPlaneWidth = 4;
        public int CurrentSegmentsPlaneHeight = 3;
        public int CurrentSegmentsSphereWidth = 8;
        public int CurrentSegmentsSphereHeight = 5;
        public double CurrentSphereRotation = 0;
        public double CurrentPlaneWidth = 5;
        public double CurrentPlaneHeight = 5;
        public double CurrentRotation = 0;
        public double CurrentPlaneRotation = 0;
        /// <summary>
        /// Side setting for extruded shapes; the plane and sphere fields below follow the same
        /// scheme. 0 means double-sided, 1 back and any other value front, both for the preview
        /// material and for the committed faces.
        /// </summary>
        public int CurrentExtruderFaceType = 0;
        public int CurrentPlaneFaceType = 0;
        public int CurrentSphereFaceType = 0;
        public double CurrentExtruderOpacity = 1;
        public double CurrentPlaneOpacity = 1;
        public double CurrentSphereOpacity = 1;
        /// <summary>
        /// Start points of the extruder, plane and sphere previews. The render loop measures from
        /// them to the pointer to size each preview, and the commit measures from them to a snapped
        /// vertex.
        /// </summary>
        public Vector3 CurrentExtPos = new Vector3();
        public Vector3 CurrentPlaPos = new Vector3();
        public Vector3 CurrentSphPos = new Vector3();
        /// <summary>
        /// While true, the render loop may rebuild the matching preview. The committing call sets
        /// it false first, so the loop stops rewriting the vertices being baked, and sets it back
        /// when done.
        /// </summary>
        public bool canUpdateExtruder = true;
        public bool canUpdatePlane = true;
        public bool canUpdateSphere = true;
        /// <summary>
        /// Set by TestAutoConnect when it replaces an existing snap line. In skip mode
        /// DrawAutoConnect stops scanning as soon as this is set, so one toggle moves the snap by
        /// one point.
        /// </summary>
        public bool skippedACPointFound = false;

        public bool useWireframe = false;
        /// <summary>
        /// True between LockRadial and UnlockRadial. While it is set, UpdateView keeps offsetGap at
        /// 0.00001.
        /// </summary>
        public bool lockRadial = false;
        /// <summary>
        /// Set by LockRadial for one UpdateView call. That call measures the camera's jump against
        /// posPrev and moves the world to make up for it.
        /// </summary>
        public bool keepY = false;
        public double prevCurrHeight = 0;
        /// <summary>
        /// Orbit radius while radially locked. The camera then sits this far from the origin,
        /// opposite its target, with both pointers almost at the origin.
        /// </summary>
        public double radialFactor = 20;
        public bool useFullSizeWindow = false;

        /// <summary>
        /// Camera position saved just before LockRadial switches modes.
        /// </summary>
        private Vector3 posPrev = new Vector3();
        /********* BEGIN METHODS */

        public void ToggleAxisVisibility()
        {
            // Axis_master is created in Start3DWorld, so this needs Start3DWorld to have run. A
            // ShowAxis cleared before startup makes Start3DWorld hide the axes from the start.
            if (ShowAxis)
            {
                Axis_master.visible = false;
                ShowAxis = false;
            }
            else
            {
                Axis_master.visible = true;
                ShowAxis = true;
            }
        }

        /// <summary>
        /// Discards whichever preview is in progress and resets its state, so the next call of the
        /// matching Draw method starts a new shape. Committed shapes, the registries and the snap
        /// line are left as they are.
        /// </summary>
        public void CancelDraw()
        {
            if (TempLine != null)
            {
                scene.remove(TempLine);
                // Each branch also forgets the shape's own vertices, so those points can be
                // snapped to again.
                previousACPoints = new List<Vector3>();
                TempLine = null;
                TempLineGeo = null;
                skippedACPoints.Clear();
            }
            if (TempPolygon != null)
            {
                scene.remove(TempPolygon);
                previousACPoints = new List<Vector3>();
                TempPolygon = null;
                TempPolyGeo = null;
                // Back to 0 so DrawTempPolygon treats its next call as the first corner.
                TempPolyGeoIdx = 0;
                skippedACPoints.Clear();
            }
            if (TempExt != null)
            {
                scene.remove(TempExt);
                previousACPoints = new List<Vector3>();
                TempExt = null;
                TempExtGeo = null;
                // Restoring the flag lets the render loop resize the next extruder preview.
                canUpdateExtruder = true;
                skippedACPoints.Clear();
            }
            if (TempPla != null)
            {
                scene.remove(TempPla);
                previousACPoints = new List<Vector3>();
                TempPla = null;
                TempPlaGeo = null;
                canUpdatePlane = true;
                skippedACPoints.Clear();
            }
            if (TempSph != null)
            {
                scene.remove(TempSph);
                previousACPoints = new List<Vector3>();
                TempSph = null;
                TempSphGeo = null;
                canUpdateSphere = true;
                skippedACPoints.Clear();
            }
        }

        /// <summary>
        /// Cycles the snap to another vertex within reach of the pointer, or drops it when none is
        /// left. It clears the snap index, reruns DrawAutoConnect in skip mode and compares the
        /// size of skippedACPoints before and after. A new snap adds its point to that list, so an
        /// unchanged count means no other candidate was found.
        /// </summary>
        public void ToggleACPoint()
        {
            if (ACOnTarget)
            {
                scene.removeACLines();
                var lastCount = skippedACPoints.Count;
                skippedACPointFound = false;
                // With the index at -1, the rescan tests every vertex index rather than only the
                // one snapped so far.
                ACOnTargetIdx = -1;
                DrawAutoConnect(true);
                skippedACPointFound = false;
                // Example with two vertices in range: the first toggle snaps to the second, and
                // the list grows from 1 to 2. The next toggle finds nothing new, so the count
                // stays at 2, and the snap and list are cleared. The per-tick scan in the render
                // loop can then snap again from scratch.
                if (skippedACPoints.Count == lastCount)
                {
                    skippedACPoints.Clear();
                    if (ACOnTarget == true)
                    {
                        if (ACLine != null)
                        {
                            scene.remove(ACLine);
                            ACOnTarget = false;
                            ACGeo = null;
                            ACLine = null;
                            ACOnTargetIdx = -1;
                            ACOnTargetType = "";
                            skippedACPoints.Clear();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decides whether vertex v1 of line lineId becomes the snap target for pointer position
        /// v2, and creates or removes ACLine accordingly. idx is the vertex index within the line
        /// (0 start, 1 end) and is stored in ACOnTargetIdx. SkipACPoint selects the cycling mode
        /// used by ToggleACPoint.
        /// </summary>
        public void TestAutoConnect(Vector3 v1, Vector3 v2, double idx, int lineId, bool SkipACPoint)
        {
            //AutoConnect Manager
            double distX = v1.x - v2.x;
            double distY = v1.y - v2.y;
            double distZ = v1.z - v2.z;

            // Straight-line distance. For example, v1 (10,0,0) and pointer (11,2,0) give sqrt(1 +
            // 4) ≈ 2.24, under the default threshold of 3, so the vertex qualifies.
            double Dist3D = Math.Sqrt((distX * distX) + (distY * distY) + (distZ * distZ));
            if (Dist3D < ACThreshold && ACActive == true && !previousACPoints.Contains(v1))
            {
                // In normal mode, only the first qualifying vertex is taken, and later ones are
                // ignored while a snap exists. In skip mode, a qualifying vertex replaces the
                // current snap unless skippedACPoints already holds it.
                if ((ACOnTarget == false) || (SkipACPoint == true && !skippedACPoints.Contains(v1)))
                {
                    //Create and draw
                    if (ACLine != null)
                    {
                        scene.remove(ACLine);
                        // Tells DrawAutoConnect that this call replaced an existing snap, which
                        // ends a skip-mode scan.
                        skippedACPointFound = true;
                    }
                    // The snap line runs from the target vertex (vertex 0) to the pointer (vertex
                    // 1). The render loop keeps vertex 1 on the pointer, and the Draw methods read
                    // vertex 0 as the snapped point. Both are built as new vectors from the
                    // components of v1 and v2.
                    ACGeo = new Geometry();
                    ACGeo.AddVertex(new Vector3(v1.x, v1.y, v1.z), "AClId: " + lineId.ToString());
                    ACGeo.AddVertex(new Vector3(v2.x, v2.y, v2.z), "AClId: " + lineId.ToString());
                    LineBasicMaterial ACMaterial = new LineBasicMaterial(new Parameter { color = 0xff0000 });
                    ACLine = new Line(ACGeo, ACMaterial);
                    scene.add(ACLine);
                    // The name ties the snap line to the id of its source shape; only a test for
                    // that same id can release it through the branch below.
                    ACLine.name = lineId.ToString();
                    ACOnTarget = true;
                    ACOnTargetIdx = idx;
                    ACOnTargetType = "line";
                    // Records the snapped point so a later skip-mode scan passes over it.
                    if (!skippedACPoints.Contains(new Vector3(ACLine.geometry.vertices[0].x, ACLine.geometry.vertices[0].y, ACLine.geometry.vertices[0].z)))
                    {
                        skippedACPoints.Add(new Vector3(ACLine.geometry.vertices[0].x, ACLine.geometry.vertices[0].y, ACLine.geometry.vertices[0].z));
                    }
                }
            }
            else if (ACLine != null && ACLine.name == lineId.ToString() && SkipACPoint == false)
            {
                // Normal mode only: the snap is dropped once its owner's vertex at the snapped
                // index is out of range, belongs to the shape being drawn, or snapping is switched
                // off. Vertices of other ids never release it here.
                scene.remove(ACLine);
                ACOnTarget = false;
                ACGeo = null;
                ACLine = null;
                ACOnTargetIdx = -1;
                ACOnTargetType = "";
            }
        }

        /// <summary>
        /// Same test as TestAutoConnect, applied to a polygon corner: same threshold, same
        /// exclusion of points in previousACPoints and same skip mode. The snap is tagged "poly",
        /// the vertex labels carry the polygon id, and idx ranges from 0 to 3.
        /// </summary>
        public void TestAutoConnectP(Vector3 v1, Vector3 v2, double idx, int polygonId, bool SkipACPoint)
        {
            //AutoConnect Manager
            double distX = v1.x - v2.x;
            double distY = v1.y - v2.y;
            double distZ = v1.z - v2.z;

            double Dist3D = Math.Sqrt((distX * distX) + (distY * distY) + (distZ * distZ));
            if (Dist3D < ACThreshold && ACActive == true && !previousACPoints.Contains(v1))
            {
                if ((ACOnTarget == false) || (SkipACPoint == true && !skippedACPoints.Contains(v1)))
                {
                    //Create and draw
                    if (ACLine != null)
                    {
                        scene.remove(ACLine);
                        skippedACPointFound = true;
                    }
                    ACGeo = new Geometry();
                    ACGeo.AddVertex(new Vector3(v1.x, v1.y, v1.z), "ACpId: " + polygonId.ToString());
                    ACGeo.AddVertex(new Vector3(v2.x, v2.y, v2.z), "ACpId: " + polygonId.ToString());
                    LineBasicMaterial ACMaterial = new LineBasicMaterial(new Parameter { color = 0xff0000 });
                    ACLine = new Line(ACGeo, ACMaterial);
                    scene.add(ACLine);
                    ACLine.name = polygonId.ToString();
                    ACOnTarget = true;
                    ACOnTargetIdx = idx;
                    // The tag limits later scans to the polygon registry, except that a skip-mode
                    // scan resets it to empty right after replacing the snap.
                    ACOnTargetType = "poly";
                    if (!skippedACPoints.Contains(new Vector3(ACLine.geometry.vertices[0].x, ACLine.geometry.vertices[0].y, ACLine.geometry.vertices[0].z)))
                    {
                        skippedACPoints.Add(new Vector3(ACLine.geometry.vertices[0].x, ACLine.geometry.vertices[0].y, ACLine.geometry.vertices[0].z));
                    }
                }
            }
            else if (ACLine != null && ACLine.name == polygonId.ToString() && SkipACPoint == false)
            {
                scene.remove(ACLine);
                ACOnTarget = false;
                ACGeo = null;
                ACLine = null;
                ACOnTargetIdx = -1;
                ACOnTargetType = "";
            }
        }

        /// <summary>
        /// Removes any snap line and forgets the visited points, so the next per-tick scan may snap
        /// again from scratch.
        /// </summary>
        public void DeleteACLine()
        {
            if (ACLine != null)
            {
                scene.remove(ACLine);
                ACOnTarget = false;
                ACGeo = null;
                ACLine = null;
                ACOnTargetIdx = -1;
                skippedACPoints.Clear();
            }
        }

        /// <summary>
        /// Scans committed lines and polygons for a vertex near the drawing pointer, calling
        /// TestAutoConnect or TestAutoConnectP once per candidate vertex. With SkipACPoint false
        /// this is the normal per-tick check queued by the render loop. With true it is the cycling
        /// scan from ToggleACPoint, which stops at the first replaced snap.
        /// </summary>
        public void DrawAutoConnect(bool SkipACPoint)
        {
            // Any exception during the scan is swallowed by the empty catch at the end, leaving
            // the snap state as far as the scan got.
            try
            {
                // No snapping while auto-connect is off or any camera motion is under way; a snap
                // that already exists stays as it is.
                if (!useAC || theseControls.movingCamera || theseControls.movingSideWays || theseControls.movingUpOrDown || theseControls.movingVertically) return;

                Vector3 ACVector1, ACVector2, ACVector3;
                //AutoConnect Manager
                if (LinesRegistry.Count > 0 && (ACOnTargetType == "" || ACOnTargetType == "line"))
                {
                    // A line's start is its position and its end is position plus vertices[1];
                    // DrawTempLine keeps vertex 0 at the local origin, which makes this hold.
                    // ACVector1 is the position object itself, and TestAutoConnect only reads it.
                    foreach (LineRegistry thisLineReg in LinesRegistry)
                    {
                        ACVector1 = thisLineReg.LineObj.position;
                        ACVector2 = drawing_pointer.position.clone();
                        ACVector3 = thisLineReg.LineObj.position.clone();
                        ACVector3.add(thisLineReg.LineObj.geometry.vertices[1]);

                        //AC1
                        if (ACOnTargetIdx == -1 || ACOnTargetIdx == 0) TestAutoConnect(ACVector1, ACVector2, 0, thisLineReg.LineId, SkipACPoint);
                        // While a snap exists only the snapped index is tested, so with
                        // ACOnTargetIdx 1 every line's end is checked and the starts are skipped.
                        // In skip mode the scan ends at the first replacement and clears the type,
                        // so later scans cover both registries.
                        if (skippedACPointFound == true && SkipACPoint == true)
                        {
                            ACOnTargetType = "";
                            break;
                        }
                        //AC2
                        if (ACOnTargetIdx == -1 || ACOnTargetIdx == 1) TestAutoConnect(ACVector3, ACVector2, 1, thisLineReg.LineId, SkipACPoint);
                        if (skippedACPointFound == true && SkipACPoint == true)
                        {
                            ACOnTargetType = "";
                            break;
                        }
                    }
                }

                //AutoConnect Manager
                if (PolygonsRegistry.Count > 0 && (ACOnTargetType == "" || ACOnTargetType == "poly"))
                {
                    // Polygon corners are position plus vertices[1], [2] and [3], with vertex 0 at
                    // the local origin. That matches the layout of DrawTempPolygon's meshes and of
                    // the per-face meshes made for extruders, planes and spheres.
                    Vector3 ACVector4;
                    foreach (PolygonRegistry thisPolygonReg in PolygonsRegistry)
                    {
                        ACVector1 = thisPolygonReg.MeshObj.position;
                        ACVector2 = drawing_pointer.position.clone();
                        ACVector3 = thisPolygonReg.MeshObj.position.clone();
                        ACVector4 = thisPolygonReg.MeshObj.position.clone();
                        ACVector3.add(thisPolygonReg.MeshObj.geometry.vertices[1]);
                        ACVector4.add(thisPolygonReg.MeshObj.geometry.vertices[2]);

                        //AC1
                        if (ACOnTargetIdx == -1 || ACOnTargetIdx == 0) TestAutoConnectP(ACVector1, ACVector2, 0, thisPolygonReg.PolygonId, SkipACPoint);
                        if (skippedACPointFound == true && SkipACPoint == true)
                        {
                            ACOnTargetType = "";
                            break;
                        }
                        //AC2
                        if (ACOnTargetIdx == -1 || ACOnTargetIdx == 1) TestAutoConnectP(ACVector3, ACVector2, 1, thisPolygonReg.PolygonId, SkipACPoint);
                        if (skippedACPointFound == true && SkipACPoint == true)
                        {
                            ACOnTargetType = "";
                            break;
                        }
                        //AC3
                        if (ACOnTargetIdx == -1 || ACOnTargetIdx == 2) TestAutoConnectP(ACVector4, ACVector2, 2, thisPolygonReg.PolygonId, SkipACPoint);
                        if (skippedACPointFound == true && SkipACPoint == true)
                        {
                            ACOnTargetType = "";
                            break;
                        }
                        //AC4
                        if (thisPolygonReg.MeshObj.geometry.vertices.Length > 2)
                        {
                            // Vertex 3 is read when the array holds more than two entries. In a
                            // committed triangle and in a per-face triangle mesh, vertex 3 is a
                            // zero vector, so this candidate lands on the mesh position itself.
                            Vector3 ACVector5 = thisPolygonReg.MeshObj.position.clone();
                            ACVector5.add(thisPolygonReg.MeshObj.geometry.vertices[3]);
                            if (ACOnTargetIdx == -1 || ACOnTargetIdx == 3) TestAutoConnectP(ACVector5, ACVector2, 3, thisPolygonReg.PolygonId, SkipACPoint);
                            if (skippedACPointFound == true && SkipACPoint == true)
                            {
                                ACOnTargetType = "";
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The first call starts a line at the pointer, or at the snapped vertex, and the render
        /// loop then keeps the line's far end on the pointer. The second call commits a copy and
        /// registers it. The end is the snap target when one is active, otherwise wherever the
        /// render loop last put it.
        /// </summary>
        public void DrawTempLine()
        {
            if (TempLineGeo == null)
            {
                TempLineGeo = new Geometry();
                TempLineGeo.AddVertex(new Vector3(0, 0, 0), "temp");
                TempLineGeo.AddVertex(new Vector3(0, 0, 0), "temp");
                LineBasicMaterial TempMaterial = new LineBasicMaterial(new Parameter { color = 0xff });
                TempLine = new Line(TempLineGeo, TempMaterial);
                scene.add(TempLine);
                // With a snap active, the line starts exactly on the snapped vertex rather than on
                // the pointer, which is only within ACThreshold of it.
                if (ACOnTargetIdx == -1)
                {
                    TempLine.position = drawing_pointer.position.clone();
                }
                else
                {
                    TempLine.position = new Vector3(ACLine.geometry.vertices[0].x, ACLine.geometry.vertices[0].y, ACLine.geometry.vertices[0].z);
                }
                // The start is listed so the snap test ignores it while the end is being placed.
                previousACPoints.Add(TempLine.position.clone());
            }
            else
            {
                //Get Copy
                Line TL = (Line)TempLine.Clone();

                // Each vertex is rebuilt as a new Vector3 with the same coordinates, so the
                // rounding loop below edits these new objects.
                TL.geometry.vertices[0] = new Vector3(TL.geometry.vertices[0].x, TL.geometry.vertices[0].y, TL.geometry.vertices[0].z);
                if (ACOnTargetIdx == -1)
                {
                    TL.geometry.vertices[1] = new Vector3(TL.geometry.vertices[1].x, TL.geometry.vertices[1].y, TL.geometry.vertices[1].z);
                }
                else
                {
                    // Vertices are stored relative to the line's position, so the snapped end
                    // becomes target minus start. Start (1,2,3) and target (4,6,3) give vertex 1 =
                    // (3,4,0).
                    double distACLAX = ACLine.geometry.vertices[0].x - TempLine.position.x;
                    double distACLAY = ACLine.geometry.vertices[0].y - TempLine.position.y;
                    double distACLAZ = ACLine.geometry.vertices[0].z - TempLine.position.z;
                    TL.geometry.vertices[1] = new Vector3(distACLAX, distACLAY, distACLAZ);
                }

                if (LineColor != null)
                {
                    TL.material.color = LineColor;
                }
                // Only a LineBasicMaterial takes CurrentLineWidth; other material types keep their
                // width.
                if (TL.material.GetType() == typeof(LineBasicMaterial))
                {
                    LineBasicMaterial NewLineMaterial = (LineBasicMaterial)TL.material;
                    NewLineMaterial.linewidth = CurrentLineWidth;
                }

                foreach (Vector3 thisP in TL.geometry.vertices)
                {
                    // Two-decimal rounding, so 3.14159 becomes 3.14. It changes the vertex offsets
                    // only, not the line's position.
                    thisP.x = Math.Round(thisP.x, 2);
                    thisP.y = Math.Round(thisP.y, 2);
                    thisP.z = Math.Round(thisP.z, 2);
                }

                TL.material.groupId = CurrentGroup;

                //Draw Final Line
                scene.remove(TempLine);
                // Clearing both temp fields stops the render loop from moving vertex 1 and makes
                // the next call start a new line.
                TempLine = null;
                TempLineGeo = null;
                scene.add(TL);
                if (useWireframe)
                {
                    TL.material.wireframe = true;
                }
                previousACPoints = new List<Vector3>();
                skippedACPoints.Clear();
                // The stored height is the line's y plus the current height_curr. UpdateView turns
                // it back into y = height - height_curr, so the line keeps its place relative to
                // the axes while the viewer's height changes.
                LinesRegistry.Add(new LineRegistry(TL.position.y + height_curr, TL, this.Axis_master.position));
            }
        }

        /// <summary>
        /// Each call places one corner. The first call creates a two-vertex outline at the pointer
        /// or snapped vertex. Each later call fixes the moving vertex and appends a new one. Once
        /// TempPolyGeoIdx reaches TempPolySides - 1, the next call commits a filled mesh, so a
        /// triangle takes three calls and a quad four.
        /// </summary>
        public void DrawTempPolygon()
        {
            if (TempPolyGeoIdx < TempPolySides - 1)
            {
                if (TempPolyGeoIdx == 0)
                {
                    TempPolyGeo = new Geometry();
                    TempPolyGeo.AddVertex(new Vector3(0, 0, 0), "temp");
                    TempPolyGeo.AddVertex(new Vector3(0, 0, 0), "temp");
                    LineBasicMaterial TempMaterial = new LineBasicMaterial(new Parameter { color = 0xff4400 });
                    TempPolygon = new Line(TempPolyGeo, TempMaterial);
                    // Vertex 1 is now the one the render loop moves to the pointer.
                    TempPolyGeoIdx = 1;
                    scene.add(TempPolygon);
                    if (ACOnTargetIdx == -1)
                    {
                        TempPolygon.position = drawing_pointer.position.clone();
                    }
                    else
                    {
                        TempPolygon.position = new Vector3(ACLine.geometry.vertices[0].x, ACLine.geometry.vertices[0].y, ACLine.geometry.vertices[0].z);
                    }
                    previousACPoints.Add(TempPolygon.position.clone());
                }
                else
                {
                    // Without a snap, the moving vertex stays where the pointer left it, and a
                    // copy of it is appended to become the new moving vertex.
                    if (ACOnTargetIdx == -1)
                    {
                        TempPolyGeo.AddVertex(new Vector3(TempPolyGeo.vertices[TempPolyGeoIdx].x, TempPolyGeo.vertices[TempPolyGeoIdx].y, TempPolyGeo.vertices[TempPolyGeoIdx].z), "temp");
                    }
                    else
                    {
                        // With a snap, the moving vertex is set to the target relative to the
                        // outline's position, and a fresh vertex at the local origin takes over as
                        // the moving one.
                        double distACLAX = ACLine.geometry.vertices[0].x - TempPolygon.position.x;
                        double distACLAY = ACLine.geometry.vertices[0].y - TempPolygon.position.y;
                        double distACLAZ = ACLine.geometry.vertices[0].z - TempPolygon.position.z;
                        TempPolyGeo.vertices[TempPolyGeoIdx].x = distACLAX;
                        TempPolyGeo.vertices[TempPolyGeoIdx].y = distACLAY;
                        TempPolyGeo.vertices[TempPolyGeoIdx].z = distACLAZ;
                        TempPolyGeo.AddVertex(new Vector3(0, 0, 0), "temp");
                    }
                    Vector3 TP3CoordsFront = TempPolyGeo.vertices[TempPolyGeoIdx].clone();
                    // The corner plus the outline position is the corner's world position. It goes
                    // into previousACPoints so later corners cannot snap to it.
                    previousACPoints.Add(TP3CoordsFront.add(TempPolygon.position));
                    TempPolyGeoIdx++;
                    // Before the last corner, an extra vertex at the local origin, which is the
                    // first corner, is appended so the outline closes back to its start. Triangle
                    // trace: after call 2 the outline holds vertices 0, 1, 2 and 3, with 2
                    // following the pointer and 3 closing the loop.
                    if (TempPolyGeoIdx == TempPolySides - 1)
                    {
                        TempPolyGeo.AddVertex(new Vector3(0, 0, 0), "temp");
                    }
                }
            }
            else if (TempPolyGeoIdx > 0)
            {
                // Final call: with a snap, the last corner is pinned to the target, as in the
                // intermediate case.
                if (ACOnTargetIdx != -1)
                {
                    double distACLAX = ACLine.geometry.vertices[0].x - TempPolygon.position.x;
                    double distACLAY = ACLine.geometry.vertices[0].y - TempPolygon.position.y;
                    double distACLAZ = ACLine.geometry.vertices[0].z - TempPolygon.position.z;
                    TempPolyGeo.vertices[TempPolyGeoIdx].x = distACLAX;
                    TempPolyGeo.vertices[TempPolyGeoIdx].y = distACLAY;
                    TempPolyGeo.vertices[TempPolyGeoIdx].z = distACLAZ;
                    TempPolyGeo.AddVertex(new Vector3(0, 0, 0), "temp");
                }
                //Get Copy
                Line TL = (Line)TempPolygon.Clone();
                //Draw Final Line
                scene.remove(TempPolygon);
                // The mesh uses a clone of the outline geometry, so the closing vertex is carried
                // along, but no face refers to it.
                MeshBasicMaterial material = new MeshBasicMaterial(new Parameter { opacity = CurrentPolygonOpacity });
                if (PolygonColor != null)
                {
                    material.color = PolygonColor;
                }
                Geometry geom = (Geometry)TL.geometry.Clone();
                List<UV> uvs = new List<UV>();
                // With a texture selected, the UVs, crop and image come from the registry entry.
                // The UV list is cloned item by item, so the new texture holds its own copies.
                if (CurrentTextureId > 0)
                {
                    var _texture = this.TextureRegistry.Find(xl => xl.TextureId == CurrentTextureId);
                    uvs = _texture.Uvs;
                    Texture thisTexture = new Texture(new BitmapImage(new Uri(_texture.ImageSource)));
                    thisTexture.cropped = _texture.TextureObj.cropped.Clone();
                    thisTexture.TextureId = CurrentTextureId;
                    thisTexture.UVApply = uvs.Select(item => item.clone()).ToList();
                    material.map = thisTexture;
                }
                else
                {
                    // Without a texture, every corner gets UV (1,1).
                    if (TempPolySides == 3)
                    {
                        uvs = new List<UV> { new UV(1, 1), new UV(1, 1), new UV(1, 1) };
                    }
                    else
                    {
                        uvs = new List<UV> { new UV(1, 1), new UV(1, 1), new UV(1, 1), new UV(1, 1) };
                    }
                }
                // gtIndex selects the UV set. A Double polygon fills set 0 for the (0,1,2) face
                // and set 1 for the reversed face.
                int gtIndex = 0;
                if (TempPolySides == 3)
                {
                    // Front uses (2,1,0). Back uses (0,1,2) with the UV list rotated to start at
                    // uvs[2]. Double adds both.
                    switch (TempPolFace)
                    {
                        case FaceType.Front:
                            geom.AddFace(new Face3(2, 1, 0));
                            geom.addUv(new UV(uvs[0].u, uvs[0].v), gtIndex);
                            geom.addUv(new UV(uvs[1].u, uvs[1].v), gtIndex);
                            geom.addUv(new UV(uvs[2].u, uvs[2].v), gtIndex);
                            break;
                        case FaceType.Back:
                            geom.AddFace(new Face3(0, 1, 2));
                            geom.addUv(new UV(uvs[2].u, uvs[2].v), gtIndex);
                            geom.addUv(new UV(uvs[0].u, uvs[0].v), gtIndex);
                            geom.addUv(new UV(uvs[1].u, uvs[1].v), gtIndex);
                            break;
                        case FaceType.Double:
                            geom.AddFace(new Face3(0, 1, 2));
                            geom.AddFace(new Face3(2, 1, 0));
                            geom.addUv(new UV(uvs[2].u, uvs[2].v), gtIndex);
                            geom.addUv(new UV(uvs[0].u, uvs[0].v), gtIndex);
                            geom.addUv(new UV(uvs[1].u, uvs[1].v), gtIndex);
                            gtIndex++;
                            geom.addUv(new UV(uvs[0].u, uvs[0].v), gtIndex);
                            geom.addUv(new UV(uvs[1].u, uvs[1].v), gtIndex);
                            geom.addUv(new UV(uvs[2].u, uvs[2].v), gtIndex);
                            break;
                        default:
                            geom.AddFace(new Face3(2, 1, 0));
                            geom.addUv(new UV(uvs[0].u, uvs[0].v), gtIndex);
                            geom.addUv(new UV(uvs[1].u, uvs[1].v), gtIndex);
                            geom.addUv(new UV(uvs[2].u, uvs[2].v), gtIndex);
                            break;
                    }
                }
                // Quads follow the same pattern with four indices. A TempPolySides other than 3 or
                // 4 leaves the mesh without a face.
                if (TempPolySides == 4)
                {
                    switch (TempPolFace)
                    {
                        case FaceType.Front:
                            geom.AddFace(new Face4(3, 2, 1, 0));
                            geom.addUv(new UV(uvs[0].u, uvs[0].v), gtIndex);
                            geom.addUv(new UV(uvs[1].u, uvs[1].v), gtIndex);
                            geom.addUv(new UV(uvs[2].u, uvs[2].v), gtIndex);
                            geom.addUv(new UV(uvs[3].u, uvs[3].v), gtIndex);
                            break;
                        case FaceType.Back:
                            geom.AddFace(new Face4(0, 1, 2, 3));
                            geom.addUv(new UV(uvs[2].u, uvs[2].v), gtIndex);
                            geom.addUv(new UV(uvs[3].u, uvs[3].v), gtIndex);
                            geom.addUv(new UV(uvs[0].u, uvs[0].v), gtIndex);
                            geom.addUv(new UV(uvs[1].u, uvs[1].v), gtIndex);
                            break;
                        case FaceType.Double:
                            geom.AddFace(new Face4(0, 1, 2, 3));
                            geom.AddFace(new Face4(3, 2, 1, 0));
                            geom.addUv(new UV(uvs[2].u, uvs[2].v), gtIndex);
                            geom.addUv(new UV(uvs[3].u, uvs[3].v), gtIndex);
                            geom.addUv(new UV(uvs[0].u, uvs[0].v), gtIndex);
                            geom.addUv(new UV(uvs[1].u, uvs[1].v), gtIndex);
                            gtIndex++;
                            geom.addUv(new UV(uvs[0].u, uvs[0].v), gtIndex);
                            geom.addUv(new UV(uvs[1].u, uvs[1].v), gtIndex);
                            geom.addUv(new UV(uvs[2].u, uvs[2].v), gtIndex);
                            geom.addUv(new UV(uvs[3].u, uvs[3].v), gtIndex);
                            break;
                        default:
                            geom.AddFace(new Face4(3, 2, 1, 0));
                            geom.addUv(new UV(uvs[0].u, uvs[0].v), gtIndex);
                            geom.addUv(new UV(uvs[1].u, uvs[1].v), gtIndex);
                            geom.addUv(new UV(uvs[2].u, uvs[2].v), gtIndex);
                            geom.addUv(new UV(uvs[3].u, uvs[3].v), gtIndex);
                            break;
                    }
                }
                // Rounding comes before the centroids, normals and tangents are computed, so those
                // match the stored coordinates.
                foreach (Vector3 thisP in geom.vertices)
                {
                    thisP.x = Math.Round(thisP.x, 2);
                    thisP.y = Math.Round(thisP.y, 2);
                    thisP.z = Math.Round(thisP.z, 2);
                }
                geom.computeCentroids();
                geom.computeFaceNormals();
                geom.computeTangents();
                Mesh mesh = new Mesh(geom, material);
                // The mesh takes over the preview's position vector, so its vertices stay relative
                // to the first corner.
                mesh.position = TempPolygon.position;
                TempPolygon = null;
                TempPolyGeo = null;
                previousACPoints = new List<Vector3>();
                skippedACPoints.Clear();
                mesh.material.groupId = CurrentGroup;
                scene.add(mesh);
                if (useWireframe)
                {
                    mesh.material.wireframe = true;
                }
                // Resetting the index makes the next call start a new polygon.
                TempPolyGeoIdx = 0;
                // Registered with the same y + height_curr height scheme as lines, so UpdateView
                // moves it with the world.
                PolygonsRegistry.Add(new PolygonRegistry(mesh.position.y + height_curr, mesh, this.Axis_master.position));
            }
        }

        /// <summary>
        /// Places a text marker at the pointer or snapped vertex in a single call. It is a mesh
        /// whose only face has all three indices at 0, so the face covers no area. The text, size
        /// and overlay flag are set on its material for the renderer to use.
        /// </summary>
        public void DrawPointText()
        {
            var material = new MeshBasicMaterial(new Parameter { opacity = CurrentPolygonOpacity });
            if (TextColor != null)
            {
                material.color = TextColor;
            }
            material.name = "text";
            material.label = CurrentText;
            // The near-zero opacity replaces the CurrentPolygonOpacity given to the constructor.
            material.opacity = 0.01;
            material.textSize = CurrentTextSize;
            material.overlay = CurrentTextOverlay;
            material.side = Material.Side.BackSide;
            var face3 = new Face3(0, 0, 0);
            var uvs = new List<UV> { new UV(1, 1), new UV(1, 1), new UV(1, 1) };
            var geom = new Geometry();
            geom.AddVertex(new Vector3(0, 0, 0), "");
            geom.AddVertex(new Vector3(0, 0, 0), "");
            geom.AddVertex(new Vector3(0, 0, 0), "");
            geom.AddFace(face3);
            geom.addUv(new UV(uvs[0].u, uvs[0].v), 0);
            geom.addUv(new UV(uvs[1].u, uvs[1].v), 0);
            geom.addUv(new UV(uvs[2].u, uvs[2].v), 0);
            Mesh mesh = new Mesh(geom, material);
            if (ACOnTargetIdx == -1)
            {
                mesh.position = drawing_pointer.position.clone();
            }
            else
            {
                mesh.position = new Vector3(ACLine.geometry.vertices[0].x, ACLine.geometry.vertices[0].y, ACLine.geometry.vertices[0].z);
            }
            mesh.material.groupId = CurrentGroup;
            scene.add(mesh);
            // No shape is in progress after a single-call marker, so both point lists are emptied.
            previousACPoints = new List<Vector3>();
            skippedACPoints.Clear();
            // The registry keeps the text next to the mesh and its height in the same y +
            // height_curr form as lines and polygons.
            TextsRegistry.Add(new TextRegistry(mesh.position.y + height_curr, CurrentText, mesh, this.Axis_master.position));
        }

        /// <summary>
        /// Places a light marker in a single call: a small, low-detail, back-sided sphere at
        /// opacity 0.1, registered in LightsRegistry so UpdateView moves it with the world.
        /// </summary>
        public void DrawPointLight()
        {
            var material = new MeshBasicMaterial(new Parameter { opacity = CurrentPolygonOpacity });
            if (LightColor != null)
            {
                material.color = LightColor;
            }
            material.name = "light";
            material.opacity = 0.1;
            material.side = Material.Side.BackSide;

            // SphereGeometry (radius : Float, widthSegments : Integer, heightSegments : Integer)
            var SphGeom = new SphereGeometry(1, 6, 3);
            Mesh mesh = new Mesh(SphGeom, material);
            if (ACOnTargetIdx == -1)
            {
                mesh.position = drawing_pointer.position.clone();
            }
            else
            {
                mesh.position = new Vector3(ACLine.geometry.vertices[0].x, ACLine.geometry.vertices[0].y, ACLine.geometry.vertices[0].z);
            }
            mesh.material.groupId = CurrentGroup;
            scene.add(mesh);
            previousACPoints = new List<Vector3>();
            skippedACPoints.Clear();
            LightsRegistry.Add(new LightRegistry(mesh.position.y + height_curr, mesh, this.Axis_master.position));
        }

        /// <summary>
        /// First call: a zero-height cylinder preview is placed at the pointer or snapped vertex,
        /// its start is saved in CurrentExtPos, and the render loop stretches it to reach the
        /// pointer. Second call: the preview's placement is baked into its vertices, each face
        /// becomes its own mesh in PolygonsRegistry, and then the preview is removed.
        /// </summary>
        public void DrawTempExtrudingGeometry()
        {
            if (TempExtGeo == null)
            {
                // Height 0 for now; the render loop rebuilds the cylinder with the distance to the
                // pointer on each tick.
                TempExtGeo = new CylinderGeometry(
                    CurrentRadiusTop,
                    CurrentRadiusBottom,
                    0,
                    CurrentSegmentsWidth,
                    CurrentSegmentsHeight,
                    CurrentOpenEnd,
                    true);
                MeshBasicMaterial TempExtMaterial = new MeshBasicMaterial(new Parameter { color = 0x689A2A });
                // The preview is drawn at opacity 0 and flagged with isExtrudedGeometry; its side
                // follows the same 0/1/other mapping as the committed faces.
                TempExtMaterial.side = CurrentExtruderFaceType == 0 ? Material.Side.DoubleSide :
                    CurrentExtruderFaceType == 1 ? Material.Side.BackSide : Material.Side.FrontSide;
                TempExtMaterial.isExtrudedGeometry = true;
                TempExtMaterial.opacity = 0;
                TempExt = new Mesh(TempExtGeo, TempExtMaterial);
                // A quarter turn about X plus π + CurrentRotation about Y, applied to the geometry
                // itself. The render loop and the commit apply the same rotation to each rebuilt
                // cylinder so the rebuilt vertices line up with this one.
                this.TempExtGeo.applyMatrix(new Matrix4().setRotationFromEuler(new Vector3(Math.PI / 2, Math.PI + CurrentRotation, 0), "XYZ"));
                scene.add(TempExt);
                if (ACOnTargetIdx == -1)
                {
                    TempExt.position = drawing_pointer.position.clone();
                }
                else
                {
                    TempExt.position = new Vector3(ACLine.geometry.vertices[0].x, ACLine.geometry.vertices[0].y, ACLine.geometry.vertices[0].z);
                }
                // copy keeps the start point apart from the mesh position, which the render loop
                // moves to the midpoint.
                CurrentExtPos.copy(TempExt.position);
            }
            else
            {
                // Stops the render loop from rebuilding this preview while its vertices are baked
                // into faces.
                canUpdateExtruder = false;
                if (ACOnTargetIdx != -1)
                {
                    // With a snap, the length is the distance from the start to the snapped
                    // vertex. The midpoint, though, is placed along the start-to-pointer direction
                    // at half that distance, and the cylinder is then turned toward the target.
                    Vector3 ThisPoint = CurrentExtPos.clone();
                    Vector3 ThisPointACL = ACLine.geometry.vertices[0].clone();
                    double diffZ = ThisPoint.z - ThisPointACL.z;
                    double diffY = ThisPoint.y - ThisPointACL.y;
                    double diffX = ThisPoint.x - ThisPointACL.x;
                    double diff = Math.Sqrt((diffX * diffX) + (diffY * diffY) + (diffZ * diffZ));

                    CylinderGeometry tempExt = new CylinderGeometry(
                        CurrentRadiusTop,
                        CurrentRadiusBottom,
                        diff,
                        CurrentSegmentsWidth,
                        CurrentSegmentsHeight,
                        CurrentOpenEnd,
                        true);
                    tempExt.applyMatrix(new Matrix4().setRotationFromEuler(new Vector3(Math.PI / 2, Math.PI + CurrentRotation, 0), "XYZ"));
                    this.TempExt.geometry.vertices = tempExt.vertices;

                    Vector3 A = CurrentExtPos.clone();
                    Vector3 B = drawing_pointer.position.clone();
                    Vector3 BAUnit = new Vector3();
                    // The scale (diff/2) / |B - A| is computed after the subtraction. Example:
                    // start (0,0,0), pointer (0,0,8) and a target 10 away put the centre at
                    // (0,0,5). A pointer exactly on the start makes the length 0 and the result
                    // NaN, which the checks below catch.
                    BAUnit.subVectors(B, A).multiplyScalar(((diff / 2) / BAUnit.length()));
                    TempExt.position = CurrentExtPos.clone().addSelf(BAUnit, true);
                    TempExt.lookAt(ACLine.geometry.vertices[0]);
                }
                // Baking: the mesh matrix is applied to the vertices and then reset to identity,
                // so from here on the vertices carry the placement themselves.
                this.TempExt.updateMatrix();
                this.TempExt.geometry.applyMatrix(this.TempExt.matrix);
                this.TempExt.matrix.identity();

                // These lists record the faces already turned into meshes. IsEquiv treats faces
                // with the same vertex indices in any order as one, so a reversed copy such as
                // (2,1,0) after (0,1,2) is skipped.
                var GeometryToFace3List = new List<GeometryToFace3>();
                var GeometryToFace4List = new List<GeometryToFace4>();

                // Each face gets its own material with the current extruder opacity and colour.
                foreach (Face thisFace in TempExt.geometry.faces)
                {
                    MeshBasicMaterial material = new MeshBasicMaterial(new Parameter { opacity = CurrentExtruderOpacity });
                    if (ExtruderColor != null)
                    {
                        material.color = ExtruderColor;
                    }

                    if (thisFace.GetType() == typeof(Face3))
                    {
                        var GeometryToFace3Mp = GeometryToFace3List.Find(lst => lst.thisFace3_1 != null && lst.IsEquiv((Face3)thisFace));
                        if (GeometryToFace3Mp != null) { continue; }

                        // The face is recorded before the NaN checks. A NaN return leaves the face
                        // meshes already made in the scene and in the registry.
                        var GeometryMp3 = new GeometryToFace3(new Geometry(), (Face3)thisFace);
                        GeometryToFace3List.Add(GeometryMp3);

                        Geometry geometry = new Geometry();
                        Vector3 t1P1 = TempExt.geometry.vertices[((Face3)thisFace).a].clone();
                        Vector3 t1P2 = TempExt.geometry.vertices[((Face3)thisFace).b].clone();
                        Vector3 t1P3 = TempExt.geometry.vertices[((Face3)thisFace).c].clone();

                        //ErrorChecker
                        if (Double.IsNaN(t1P1.x) || Double.IsNaN(t1P1.y) || Double.IsNaN(t1P1.z))
                        {
                            // A NaN coordinate, as from the zero-length case above, drops the
                            // preview and ends the commit. canUpdateExtruder is restored so a new
                            // shape can begin.
                            scene.remove(TempExt);
                            TempExt = null;
                            TempExtGeo = null;
                            canUpdateExtruder = true;
                            previousACPoints = new List<Vector3>();
                            return;
                        }

                        if (Double.IsNaN(t1P2.x) || Double.IsNaN(t1P2.y) || Double.IsNaN(t1P2.z))
                        {
                            scene.remove(TempExt);
                            TempExt = null;
                            TempExtGeo = null;
                            canUpdateExtruder = true;
                            previousACPoints = new List<Vector3>();
                            return;
                        }

                        if (Double.IsNaN(t1P3.x) || Double.IsNaN(t1P3.y) || Double.IsNaN(t1P3.z))
                        {
                            scene.remove(TempExt);
                            TempExt = null;
                            TempExtGeo = null;
                            canUpdateExtruder = true;
                            previousACPoints = new List<Vector3>();
                            return;
                        }

                        Vector3 b1P1 = new Vector3();
                        b1P1.x = t1P1.x;
                        b1P1.y = t1P1.y;
                        b1P1.z = t1P1.z;

                        Vector3 b1P2 = new Vector3();
                        b1P2.x = t1P2.x;
                        b1P2.y = t1P2.y;
                        b1P2.z = t1P2.z;

                        Vector3 b1P3 = new Vector3();
                        b1P3.x = t1P3.x;
                        b1P3.y = t1P3.y;
                        b1P3.z = t1P3.z;

                        Vector3 b1P4 = new Vector3();
                        b1P4.x = 0;
                        b1P4.y = 0;
                        b1P4.z = 0;

                        // Each face mesh sits at its first corner gP1, with vertex 0 at the local
                        // origin and the other corners stored relative to it. Corners (2,0,0),
                        // (3,0,0) and (2,1,0) give gP3 = (1,0,0) and gP4 = (0,1,0).
                        Vector3 gP1 = new Vector3();
                        gP1.x = b1P1.x;
                        gP1.y = b1P1.y;
                        gP1.z = b1P1.z;

                        Vector3 gP2 = new Vector3();
                        gP2.x = 0;
                        gP2.y = 0;
                        gP2.z = 0;

                        Vector3 gP3 = new Vector3();
                        gP3.x = b1P2.x - gP1.x;
                        gP3.y = b1P2.y - gP1.y;
                        gP3.z = b1P2.z - gP1.z;

                        Vector3 gP4 = new Vector3();
                        gP4.x = b1P3.x - gP1.x;
                        gP4.y = b1P3.y - gP1.y;
                        gP4.z = b1P3.z - gP1.z;

                        // Vertices 0 to 2 are the relative corners the faces use. Vertices 3 to 7
                        // (a zero vector, the three absolute corners, then the zero vector again)
                        // come after them, and no face refers to them.
                        geometry.AddVertex(gP2);
                        geometry.AddVertex(gP3);
                        geometry.AddVertex(gP4);
                        geometry.AddVertex(b1P4);
                        geometry.AddVertex(b1P1);
                        geometry.AddVertex(b1P2);
                        geometry.AddVertex(b1P3);
                        geometry.AddVertex(b1P4);

                        var uvx = 1;
                        int gtIndex = 0;
                        // Face order follows the preview's side mapping. 2 gives (2,1,0), 1 gives
                        // (0,1,2), 0 gives both with an extra UV set, and other values give
                        // (2,1,0).
                        switch (CurrentExtruderFaceType)
                        {
                            case 2:
                                geometry.AddFace(new Face3(2, 1, 0));
                                break;
                            case 1:
                                geometry.AddFace(new Face3(0, 1, 2));
                                break;
                            case 0:
                                geometry.AddFace(new Face3(0, 1, 2));
                                geometry.AddFace(new Face3(2, 1, 0));
                                geometry.addUv(new UV(uvx, uvx), gtIndex);
                                geometry.addUv(new UV(uvx, uvx), gtIndex);
                                geometry.addUv(new UV(uvx, uvx), gtIndex);
                                gtIndex++;
                                break;
                            default:
                                geometry.AddFace(new Face3(2, 1, 0));
                                break;
                        }
                        // Adds the last, or only, UV set; every UV here is (1,1).
                        geometry.addUv(new UV(uvx, uvx), gtIndex);
                        geometry.addUv(new UV(uvx, uvx), gtIndex);
                        geometry.addUv(new UV(uvx, uvx), gtIndex);
                        geometry.computeCentroids();
                        geometry.computeFaceNormals();
                        geometry.computeTangents();

                        Mesh faceMesh = new Mesh(geometry, material);
                        faceMesh.position = gP1;
                        //reset variables
                        previousACPoints = new List<Vector3>();
                        faceMesh.material.groupId = CurrentGroup;
                        if (useWireframe)
                        {
                            faceMesh.material.wireframe = true;
                        }
                        //Draw Final Line
                        scene.add(faceMesh);
                        // The per-face meshes pass a trailing true to PolygonRegistry, which
                        // DrawTempPolygon's polygons leave out.
                        PolygonsRegistry.Add(new PolygonRegistry(faceMesh.position.y + height_curr, faceMesh, this.Axis_master.position, true));
                    }
                    else
                    {
                        // Quad faces go through the same steps with four corners. Vertices 0 to 3
                        // are the relative corners and vertex 4 is a zero vector.
                        var GeometryToFace4Mp = GeometryToFace4List.Find(lst => lst.thisFace4_1 != null && lst.IsEquiv((Face4)thisFace));
                        if (GeometryToFace4Mp != null) { continue; }

                        var GeometryMp4 = new GeometryToFace4(new Geometry(), (Face4)thisFace);
                        GeometryToFace4List.Add(GeometryMp4);

                        Geometry geometry = new Geometry();
                        Vector3 t1P1 = TempExt.geometry.vertices[((Face4)thisFace).a].clone();
                        Vector3 t1P2 = TempExt.geometry.vertices[((Face4)thisFace).b].clone();
                        Vector3 t1P3 = TempExt.geometry.vertices[((Face4)thisFace).c].clone();
                        Vector3 t1P4 = TempExt.geometry.vertices[((Face4)thisFace).d].clone();
                        //ErrorChecker
                        if (Double.IsNaN(t1P1.x) || Double.IsNaN(t1P1.y) || Double.IsNaN(t1P1.z))
                        {
                            scene.remove(TempExt);
                            TempExt = null;
                            TempExtGeo = null;
                            canUpdateExtruder = true;
                            previousACPoints = new List<Vector3>();
                            return;
                        }

                        if (Double.IsNaN(t1P2.x) || Double.IsNaN(t1P2.y) || Double.IsNaN(t1P2.z))
                        {
                            scene.remove(TempExt);
                            TempExt = null;
                            TempExtGeo = null;
                            canUpdateExtruder = true;
                            previousACPoints = new List<Vector3>();
                            return;
                        }
                        if (Double.IsNaN(t1P3.x) || Double.IsNaN(t1P3.y) || Double.IsNaN(t1P3.z))
                        {
                            scene.remove(TempExt);
                            TempExt = null;
                            TempExtGeo = null;
                            canUpdateExtruder = true;
                            previousACPoints = new List<Vector3>();
                            return;
                        }
                        if (Double.IsNaN(t1P4.x) || Double.IsNaN(t1P4.y) || Double.IsNaN(t1P4.z))
                        {
                            scene.remove(TempExt);
                            TempExt = null;
                            TempExtGeo = null;
                            canUpdateExtruder = true;
                            previousACPoints = new List<Vector3>();
                            return;
                        }
                        Vector3 b1P1 = new Vector3();
                        b1P1.x = t1P1.x;
                        b1P1.y = t1P1.y;
                        b1P1.z = t1P1.z;

                        Vector3 b1P2 = new Vector3();
                        b1P2.x = t1P2.x;
                        b1P2.y = t1P2.y;
                        b1P2.z = t1P2.z;

                        Vector3 b1P3 = new Vector3();
                        b1P3.x = t1P3.x;
                        b1P3.y = t1P3.y;
                        b1P3.z = t1P3.z;

                        Vector3 b1P4 = new Vector3();
                        b1P4.x = t1P4.x;
                        b1P4.y = t1P4.y;
                        b1P4.z = t1P4.z;

                        Vector3 b1P5 = new Vector3();
                        b1P5.x = 0;
                        b1P5.y = 0;
                        b1P5.z = 0;

                        Vector3 gP1 = new Vector3();
                        gP1.x = b1P1.x;
                        gP1.y = b1P1.y;
                        gP1.z = b1P1.z;

                        Vector3 gP2 = new Vector3();
                        gP2.x = 0;
                        gP2.y = 0;
                        gP2.z = 0;

                        Vector3 gP3 = new Vector3();
                        gP3.x = b1P2.x - gP1.x;
                        gP3.y = b1P2.y - gP1.y;
                        gP3.z = b1P2.z - gP1.z;

                        Vector3 gP4 = new Vector3();
                        gP4.x = b1P3.x - gP1.x;
                        gP4.y = b1P3.y - gP1.y;
                        gP4.z = b1P3.z - gP1.z;

                        Vector3 gP5 = new Vector3();
                        gP5.x = b1P4.x - gP1.x;
                        gP5.y = b1P4.y - gP1.y;
                        gP5.z = b1P4.z - gP1.z;

                        geometry.AddVertex(gP2);
                        geometry.AddVertex(gP3);
                        geometry.AddVertex(gP4);
                        geometry.AddVertex(gP5);
                        geometry.AddVertex(b1P5);

                        var uvx = 1;
                        int gtIndex = 0;
                        switch (CurrentExtruderFaceType)
                        {
                            case 2:
                                geometry.AddFace(new Face4(3, 2, 1, 0));
                                break;
                            case 1:
                                geometry.AddFace(new Face4(0, 1, 2, 3));
                                break;
                            case 0:
                                geometry.AddFace(new Face4(0, 1, 2, 3));
                                geometry.AddFace(new Face4(3, 2, 1, 0));
                                geometry.addUv(new UV(uvx, uvx), gtIndex);
                                geometry.addUv(new UV(uvx, uvx), gtIndex);
                                geometry.addUv(new UV(uvx, uvx), gtIndex);
                                geometry.addUv(new UV(uvx, uvx), gtIndex);
                                gtIndex++;
                                break;
                            default:
                                geometry.AddFace(new Face4(3, 2, 1, 0));
                                break;
                        }
                        geometry.addUv(new UV(uvx, uvx), gtIndex);
                        geometry.addUv(new UV(uvx, uvx), gtIndex);
                        geometry.addUv(new UV(uvx, uvx), gtIndex);
                        geometry.addUv(new UV(uvx, uvx), gtIndex);
                        geometry.computeCentroids();
                        geometry.computeFaceNormals();
                        geometry.computeTangents();

                        Mesh faceMesh = new Mesh(geometry, material);
                        faceMesh.position = gP1;
                        //reset variables
                        previousACPoints = new List<Vector3>();
                        faceMesh.material.groupId = CurrentGroup;
                        scene.add(faceMesh);
                        if (useWireframe)
                        {
                            faceMesh.material.wireframe = true;
                        }
                        PolygonsRegistry.Add(new PolygonRegistry(faceMesh.position.y + height_curr, faceMesh, this.Axis_master.position, true));
                    }
                }

                // Every face has been turned into a mesh. The preview is dropped and the state
                // reset, so the next call starts a new extruder.
                scene.remove(TempExt);
                TempExt = null;
                TempExtGeo = null;
                canUpdateExtruder = true;
                previousACPoints = new List<Vector3>();
            }
        }

        /// <summary>
        /// Same two-call flow as the extruder, applied to a flat strip. Its width is
        /// CurrentPlaneWidth and its length the distance from CurrentPlaPos to the pointer or
        /// snapped vertex, split into CurrentSegmentsPlaneWidth by CurrentSegmentsPlaneHeight
        /// segments. The commit adds it face by face to PolygonsRegistry.
        /// </summary>
        public void DrawTempPlaneGeometry()
        {
            if (TempPlaGeo == null)
            {
                // Zero length until the render loop measures the distance to the pointer.
                TempPlaGeo = new PlaneGeometry(
                    CurrentPlaneWidth,
                    0,
                    CurrentSegmentsPlaneWidth,
                    CurrentSegmentsPlaneHeight);
                // Drawn at opacity 0 and flagged with isPlaneGeometry. Its side comes from
                // CurrentPlaneFaceType: 0 double, 1 back, other values front.
                MeshBasicMaterial TempPlaMaterial = new MeshBasicMaterial(new Parameter { color = 0x343A7E });
                TempPlaMaterial.side = CurrentPlaneFaceType == 0 ? Material.Side.DoubleSide :
                    CurrentPlaneFaceType == 1 ? Material.Side.BackSide : Material.Side.FrontSide;
                TempPlaMaterial.isPlaneGeometry = true;
                TempPlaMaterial.opacity = 0;
                TempPla = new Mesh(TempPlaGeo, TempPlaMaterial);
                // Same quarter turn about X, with CurrentPlaneRotation about Y. Every rebuilt
                // plane gets this rotation too.
                this.TempPlaGeo.applyMatrix(new Matrix4().setRotationFromEuler(new Vector3(Math.PI / 2, Math.PI + CurrentPlaneRotation, 0), "XYZ"));
                scene.add(TempPla);
                if (ACOnTargetIdx == -1)
                {
                    TempPla.position = drawing_pointer.position.clone();
                }
                else
                {
                    TempPla.position = new Vector3(ACLine.geometry.vertices[0].x, ACLine.geometry.vertices[0].y, ACLine.geometry.vertices[0].z);
                }
                // Start point kept apart from the mesh position, which moves to the midpoint.
                CurrentPlaPos.copy(TempPla.position);
            }
            else
            {
                // Freezes the render loop's resizing while the plane is baked.
                canUpdatePlane = false;
                if (ACOnTargetIdx != -1)
                {
                    Vector3 ThisPoint = CurrentPlaPos.clone();
                    Vector3 ThisPointACL = ACLine.geometry.vertices[0].clone();
                    double diffZ = ThisPoint.z - ThisPointACL.z;
                    double diffY = ThisPoint.y - ThisPointACL.y;
                    double diffX = ThisPoint.x - ThisPointACL.x;
                    // Example: start (0,0,0) and snapped vertex (0,3,4) give a plane length of 5.
                    double diff = Math.Sqrt((diffX * diffX) + (diffY * diffY) + (diffZ * diffZ));

                    PlaneGeometry tempPla = new PlaneGeometry(
                        CurrentPlaneWidth,
                        diff,
                        CurrentSegmentsPlaneWidth,
                        CurrentSegmentsPlaneHeight);
                    tempPla.applyMatrix(new Matrix4().setRotationFromEuler(new Vector3(Math.PI / 2, Math.PI + CurrentPlaneRotation, 0), "XYZ"));
                    // Only the vertex array is replaced. The mesh keeps its existing face list,
                    // which indexes into the new array.
                    this.TempPla.geometry.vertices = tempPla.vertices;

                    Vector3 A = CurrentPlaPos.clone();
                    Vector3 B = drawing_pointer.position.clone();
                    Vector3 BAUnit = new Vector3();
                    BAUnit.subVectors(B, A).multiplyScalar(((diff / 2) / BAUnit.length()));
                    // Half the snap distance along the start-to-pointer direction, then turned
                    // toward the target, as for the extruder.
                    TempPla.position = CurrentPlaPos.clone().addSelf(BAUnit, true);
                    TempPla.lookAt(ACLine.geometry.vertices[0]);
                }
                // Position and orientation are baked into the vertices before the plane is split
                // into faces.
                this.TempPla.updateMatrix();
                this.TempPla.geometry.applyMatrix(this.TempPla.matrix);
                this.TempPla.matrix.identity();

                var GeometryToFace3List = new List<GeometryToFace3>();
                var GeometryToFace4List = new List<GeometryToFace4>();

                // Each face gets its own material with CurrentPlaneOpacity and PlaneColor.
                foreach (Face thisFace in TempPla.geometry.faces)
                {
                    MeshBasicMaterial material = new MeshBasicMaterial(new Parameter { opacity = CurrentPlaneOpacity });
                    if (PlaneColor != null)
                    {
                        material.color = PlaneColor;
                    }

                    if (thisFace.GetType() == typeof(Face3))
                    {
                        // A face with the same vertex set as one already handled is skipped.
                        var GeometryToFace3Mp = GeometryToFace3List.Find(lst => lst.thisFace3_1 != null && lst.IsEquiv((Face3)thisFace));
                        if (GeometryToFace3Mp != null) { continue; }

                        var GeometryMp3 = new GeometryToFace3(new Geometry(), (Face3)thisFace);
                        GeometryToFace3List.Add(GeometryMp3);

                        Geometry geometry = new Geometry();
                        Vector3 t1P1 = TempPla.geometry.vertices[((Face3)thisFace).a].clone();
                        Vector3 t1P2 = TempPla.geometry.vertices[((Face3)thisFace).b].clone();
                        Vector3 t1P3 = TempPla.geometry.vertices[((Face3)thisFace).c].clone();
                        //ErrorChecker
                        if (Double.IsNaN(t1P1.x) || Double.IsNaN(t1P1.y) || Double.IsNaN(t1P1.z))
                        {
                            // A NaN corner drops the preview and ends the commit; the faces
                            // already made stay in the scene and the registry.
                            scene.remove(TempPla);
                            TempPla = null;
                            TempPlaGeo = null;
                            canUpdatePlane = true;
                            previousACPoints = new List<Vector3>();
                            return;
                        }

                        if (Double.IsNaN(t1P2.x) || Double.IsNaN(t1P2.y) || Double.IsNaN(t1P2.z))
                        {
                            scene.remove(TempPla);
                            TempPla = null;
                            TempPlaGeo = null;
                            canUpdatePlane = true;
                            previousACPoints = new List<Vector3>();
                            return;
                        }

                        if (Double.IsNaN(t1P3.x) || Double.IsNaN(t1P3.y) || Double.IsNaN(t1P3.z))
                        {
                            scene.remove(TempPla);
                            TempPla = null;
                            TempPlaGeo = null;
                            canUpdatePlane = true;
                            previousACPoints = new List<Vector3>();
                            return;
                        }

                        Vector3 b1P1 = new Vector3();
                        b1P1.x = t1P1.x;
                        b1P1.y = t1P1.y;
                        b1P1.z = t1P1.z;

                        Vector3 b1P2 = new Vector3();
                        b1P2.x = t1P2.x;
                        b1P2.y = t1P2.y;
                        b1P2.z = t1P2.z;

                        Vector3 b1P3 = new Vector3();
                        b1P3.x = t1P3.x;
                        b1P3.y = t1P3.y;
                        b1P3.z = t1P3.z;

                        Vector3 b1P4 = new Vector3();
                        b1P4.x = 0;
                        b1P4.y = 0;
                        b1P4.z = 0;

                        // The first corner becomes the face mesh's position, and the other corners
                        // are stored relative to it.
                        Vector3 gP1 = new Vector3();
                        gP1.x = b1P1.x;
                        gP1.y = b1P1.y;
                        gP1.z = b1P1.z;

                        Vector3 gP2 = new Vector3();
                        gP2.x = 0;
                        gP2.y = 0;
                        gP2.z = 0;

                        Vector3 gP3 = new Vector3();
                        gP3.x = b1P2.x - gP1.x;
                        gP3.y = b1P2.y - gP1.y;
                        gP3.z = b1P2.z - gP1.z;

                        Vector3 gP4 = new Vector3();
                        gP4.x = b1P3.x - gP1.x;
                        gP4.y = b1P3.y - gP1.y;
                        gP4.z = b1P3.z - gP1.z;

                        // Only vertices 0 to 2 are used by the faces below; the rest follow them
                        // unused by any face.
                        geometry.AddVertex(gP2);
                        geometry.AddVertex(gP3);
                        geometry.AddVertex(gP4);
                        geometry.AddVertex(b1P4);
                        geometry.AddVertex(b1P1);
                        geometry.AddVertex(b1P2);
                        geometry.AddVertex(b1P3);
                        geometry.AddVertex(b1P4);

                        var uvx = 1;
                        int gtIndex = 0;
                        // Face order by CurrentPlaneFaceType. 2 gives (2,1,0), 1 gives (0,1,2), 0
                        // gives both with a second UV set, other values (2,1,0).
                        switch (CurrentPlaneFaceType)
                        {
                            case 2:
                                geometry.AddFace(new Face3(2, 1, 0));
                                break;
                            case 1:
                                geometry.AddFace(new Face3(0, 1, 2));
                                break;
                            case 0:
                                geometry.AddFace(new Face3(0, 1, 2));
                                geometry.AddFace(new Face3(2, 1, 0));
                                geometry.addUv(new UV(uvx, uvx), gtIndex);
                                geometry.addUv(new UV(uvx, uvx), gtIndex);
                                geometry.addUv(new UV(uvx, uvx), gtIndex);
                                gtIndex++;
                                break;
                            default:
                                geometry.AddFace(new Face3(2, 1, 0));
                                break;
                        }
                        geometry.addUv(new UV(uvx, uvx), gtIndex);
                        geometry.addUv(new UV(uvx, uvx), gtIndex);
                        geometry.addUv(new UV(uvx, uvx), gtIndex);
                        geometry.computeCentroids();
                        geometry.computeFaceNormals();
                        geometry.computeTangents();

                        Mesh faceMesh = new Mesh(geometry, material);
                        faceMesh.position = gP1;
                        //reset variables
                        previousACPoints = new List<Vector3>();
                        faceMesh.material.groupId = CurrentGroup;
                        if (useWireframe)
                        {
                            faceMesh.material.wireframe = true;
                        }
                        //Draw Final Line
                        scene.add(faceMesh);
                        // Each plane face is registered on its own, with its y + height_curr
                        // height.
                        PolygonsRegistry.Add(new PolygonRegistry(faceMesh.position.y + height_curr, faceMesh, this.Axis_master.position, true));
                    }
                    else
                    {
                        // Quads: four relative corners followed by a zero vertex.
                        var GeometryToFace4Mp = GeometryToFace4List.Find(lst => lst.thisFace4_1 != null && lst.IsEquiv((Face4)thisFace));
                        if (GeometryToFace4Mp != null) { continue; }

                        var GeometryMp4 = new GeometryToFace4(new Geometry(), (Face4)thisFace);
                        GeometryToFace4List.Add(GeometryMp4);

                        Geometry geometry = new Geometry();
                        Vector3 t1P1 = TempPla.geometry.vertices[((Face4)thisFace).a].clone();
                        Vector3 t1P2 = TempPla.geometry.vertices[((Face4)thisFace).b].clone();
                        Vector3 t1P3 = TempPla.geometry.vertices[((Face4)thisFace).c].clone();
                        Vector3 t1P4 = TempPla.geometry.vertices[((Face4)thisFace).d].clone();
                        //ErrorChecker
                        if (Double.IsNaN(t1P1.x) || Double.IsNaN(t1P1.y) || Double.IsNaN(t1P1.z))
                        {
                            // Same NaN exit as for triangles.
                            scene.remove(TempPla);
                            TempPla = null;
                            TempPlaGeo = null;
                            canUpdatePlane = true;
                            previousACPoints = new List<Vector3>();
                            return;
                        }

                        if (Double.IsNaN(t1P2.x) || Double.IsNaN(t1P2.y) || Double.IsNaN(t1P2.z))
                        {
                            scene.remove(TempPla);
                            TempPla = null;
                            TempPlaGeo = null;
                            canUpdatePlane = true;
                            previousACPoints = new List<Vector3>();
                            return;
                        }
                        if (Double.IsNaN(t1P3.x) || Double.IsNaN(t1P3.y) || Double.IsNaN(t1P3.z))
                        {
                            scene.remove(TempPla);
                            TempPla = null;
                            TempPlaGeo = null;
                            canUpdatePlane = true;
                            previousACPoints = new List<Vector3>();
                            return;
                        }
                        if (Double.IsNaN(t1P4.x) || Double.IsNaN(t1P4.y) || Double.IsNaN(t1P4.z))
                        {
                            scene.remove(TempPla);
                            TempPla = null;
                            TempPlaGeo = null;
                            canUpdatePlane = true;
                            previousACPoints = new List<Vector3>();
                            return;
                        }
                        Vector3 b1P1 = new Vector3();
                        b1P1.x = t1P1.x;
                        b1P1.y = t1P1.y;
                        b1P1.z = t1P1.z;

                        Vector3 b1P2 = new Vector3();
                        b1P2.x = t1P2.x;
                        b1P2.y = t1P2.y;
                        b1P2.z = t1P2.z;

                        Vector3 b1P3 = new Vector3();
                        b1P3.x = t1P3.x;
                        b1P3.y = t1P3.y;
                        b1P3.z = t1P3.z;

                        Vector3 b1P4 = new Vector3();
                        b1P4.x = t1P4.x;
                        b1P4.y = t1P4.y;
                        b1P4.z = t1P4.z;

                        Vector3 b1P5 = new Vector3();
                        b1P5.x = 0;
                        b1P5.y = 0;
                        b1P5.z = 0;

                        Vector3 gP1 = new Vector3();
                        gP1.x = b1P1.x;
                        gP1.y = b1P1.y;
                        gP1.z = b1P1.z;

                        Vector3 gP2 = new Vector3();
                        gP2.x = 0;
                        gP2.y = 0;
                        gP2.z = 0;

                        Vector3 gP3 = new Vector3();
                        gP3.x = b1P2.x - gP1.x;
                        gP3.y = b1P2.y - gP1.y;
                        gP3.z = b1P2.z - gP1.z;

                        Vector3 gP4 = new Vector3();
                        gP4.x = b1P3.x - gP1.x;
                        gP4.y = b1P3.y - gP1.y;
                        gP4.z = b1P3.z - gP1.z;

                        Vector3 gP5 = new Vector3();
                        gP5.x = b1P4.x - gP1.x;
                        gP5.y = b1P4.y - gP1.y;
                        gP5.z = b1P4.z - gP1.z;

                        // Vertices 0 to 3 are the relative corners that Face4 indexes; vertex 4 is
                        // a zero vector.
                        geometry.AddVertex(gP2);
                        geometry.AddVertex(gP3);
                        geometry.AddVertex(gP4);
                        geometry.AddVertex(gP5);
                        geometry.AddVertex(b1P5);

                        var uvx = 1;
                        int gtIndex = 0;
                        switch (CurrentPlaneFaceType)
                        {
                            case 2:
                                geometry.AddFace(new Face4(3, 2, 1, 0));
                                break;
                            case 1:
                                geometry.AddFace(new Face4(0, 1, 2, 3));
                                break;
                            case 0:
                                geometry.AddFace(new Face4(0, 1, 2, 3));
                                geometry.AddFace(new Face4(3, 2, 1, 0));
                                geometry.addUv(new UV(uvx, uvx), gtIndex);
                                geometry.addUv(new UV(uvx, uvx), gtIndex);
                                geometry.addUv(new UV(uvx, uvx), gtIndex);
                                geometry.addUv(new UV(uvx, uvx), gtIndex);
                                gtIndex++;
                                break;
                            default:
                                geometry.AddFace(new Face4(3, 2, 1, 0));
                                break;
                        }
                        geometry.addUv(new UV(uvx, uvx), gtIndex);
                        geometry.addUv(new UV(uvx, uvx), gtIndex);
                        geometry.addUv(new UV(uvx, uvx), gtIndex);
                        geometry.addUv(new UV(uvx, uvx), gtIndex);
                        geometry.computeCentroids();
                        geometry.computeFaceNormals();
                        geometry.computeTangents();

                        Mesh faceMesh = new Mesh(geometry, material);
                        faceMesh.position = gP1;
                        //reset variables
                        previousACPoints = new List<Vector3>();
                        faceMesh.material.groupId = CurrentGroup;
                        scene.add(faceMesh);
                        if (useWireframe)
                        {
                            faceMesh.material.wireframe = true;
                        }
                        PolygonsRegistry.Add(new PolygonRegistry(faceMesh.position.y + height_curr, faceMesh, this.Axis_master.position, true));
                    }
                }

                // The plane has been split into meshes, so the preview is dropped and the state
                // reset.
                scene.remove(TempPla);
                TempPla = null;
                TempPlaGeo = null;
                canUpdatePlane = true;
                previousACPoints = new List<Vector3>();
            }
        }

        /// <summary>
        /// Same two-call flow for a sphere whose diameter runs from CurrentSphPos to the pointer or
        /// snapped vertex. The radius is half the distance and the centre is the midpoint, so start
        /// (0,0,0) and pointer (6,8,0) give radius 5 centred at (3,4,0). The commit splits the
        /// sphere into per-face meshes.
        /// </summary>
        public void DrawTempSphereGeometry()
        {
            if (TempSphGeo == null)
            {
                // Radius 0 until the render loop measures the pointer distance. The two segment
                // counts set the sphere's detail.
                TempSphGeo = new SphereGeometry(
                    0,
                    CurrentSegmentsSphereWidth,
                    CurrentSegmentsSphereHeight);
                // Drawn at opacity 0 and flagged with isSphereGeometry. Its side comes from
                // CurrentSphereFaceType with the same 0/1/other mapping.
                MeshBasicMaterial TempSphMaterial = new MeshBasicMaterial(new Parameter { color = 0x17B7A6 });
                TempSphMaterial.side = CurrentSphereFaceType == 0 ? Material.Side.DoubleSide :
                    CurrentSphereFaceType == 1 ? Material.Side.BackSide : Material.Side.FrontSide;
                TempSphMaterial.isSphereGeometry = true;
                TempSphMaterial.opacity = 0;
                TempSph = new Mesh(TempSphGeo, TempSphMaterial);
                // Same quarter turn about X, with CurrentSphereRotation about Y. Every rebuilt
                // sphere gets this rotation too.
                this.TempSphGeo.applyMatrix(new Matrix4().setRotationFromEuler(new Vector3(Math.PI / 2, Math.PI + CurrentSphereRotation, 0), "XYZ"));
                scene.add(TempSph);
                if (ACOnTargetIdx == -1)
                {
                    TempSph.position = drawing_pointer.position.clone();
                }
                else
                {
                    TempSph.position = new Vector3(ACLine.geometry.vertices[0].x, ACLine.geometry.vertices[0].y, ACLine.geometry.vertices[0].z);
                }
                // Start point kept apart from the mesh position, which moves to the centre.
                CurrentSphPos.copy(TempSph.position);
            }
            else
            {
                // Freezes the render loop's resizing while the sphere is baked.
                canUpdateSphere = false;
                if (ACOnTargetIdx != -1)
                {
                    Vector3 ThisPoint = CurrentSphPos.clone();
                    Vector3 ThisPointACL = ACLine.geometry.vertices[0].clone();
                    double diffZ = ThisPoint.z - ThisPointACL.z;
                    double diffY = ThisPoint.y - ThisPointACL.y;
                    double diffX = ThisPoint.x - ThisPointACL.x;
                    double diff = Math.Sqrt((diffX * diffX) + (diffY * diffY) + (diffZ * diffZ));

                    // With a snap, the diameter is the start-to-target distance, so the radius is
                    // half of it.
                    SphereGeometry tempSph = new SphereGeometry(
                        diff / 2,
                        CurrentSegmentsSphereWidth,
                        CurrentSegmentsSphereHeight);
                    tempSph.applyMatrix(new Matrix4().setRotationFromEuler(new Vector3(Math.PI / 2, Math.PI + CurrentSphereRotation, 0), "XYZ"));
                    this.TempSph.geometry.vertices = tempSph.vertices;

                    Vector3 A = CurrentSphPos.clone();
                    Vector3 B = drawing_pointer.position.clone();
                    Vector3 BAUnit = new Vector3();
                    // Moves the centre half the snap distance along the start-to-pointer
                    // direction.
                    BAUnit.subVectors(B, A).multiplyScalar(((diff / 2) / BAUnit.length()));
                    TempSph.position = CurrentSphPos.clone().addSelf(BAUnit, true);
                    TempSph.lookAt(ACLine.geometry.vertices[0]);
                }
                // Position and orientation are baked into the vertices before splitting.
                this.TempSph.updateMatrix();
                this.TempSph.geometry.applyMatrix(this.TempSph.matrix);
                this.TempSph.matrix.identity();

                var GeometryToFace3List = new List<GeometryToFace3>();
                var GeometryToFace4List = new List<GeometryToFace4>();

                // Each face gets its own material with CurrentSphereOpacity and SphereColor.
                foreach (Face thisFace in TempSph.geometry.faces)
                {
                    MeshBasicMaterial material = new MeshBasicMaterial(new Parameter { opacity = CurrentSphereOpacity });
                    if (SphereColor != null)
                    {
                        material.color = SphereColor;
                    }

                    if (thisFace.GetType() == typeof(Face3))
                    {
                        // A face with the same vertex set as one already handled is skipped.
                        var GeometryToFace3Mp = GeometryToFace3List.Find(lst => lst.thisFace3_1 != null && lst.IsEquiv((Face3)thisFace));
                        if (GeometryToFace3Mp != null) { continue; }

                        var GeometryMp3 = new GeometryToFace3(new Geometry(), (Face3)thisFace);
                        GeometryToFace3List.Add(GeometryMp3);

                        Geometry geometry = new Geometry();
                        Vector3 t1P1 = TempSph.geometry.vertices[((Face3)thisFace).a].clone();
                        Vector3 t1P2 = TempSph.geometry.vertices[((Face3)thisFace).b].clone();
                        Vector3 t1P3 = TempSph.geometry.vertices[((Face3)thisFace).c].clone();
                        //ErrorChecker
                        if (Double.IsNaN(t1P1.x) || Double.IsNaN(t1P1.y) || Double.IsNaN(t1P1.z))
                        {
                            // A NaN corner, as when the pointer sits on the start, drops the
                            // preview; the faces already made remain.
                            scene.remove(TempSph);
                            TempSph = null;
                            TempSphGeo = null;
                            canUpdateSphere = true;
                            previousACPoints = new List<Vector3>();
                            return;
                        }

                        if (Double.IsNaN(t1P2.x) || Double.IsNaN(t1P2.y) || Double.IsNaN(t1P2.z))
                        {
                            scene.remove(TempSph);
                            TempSph = null;
                            TempSphGeo = null;
                            canUpdateSphere = true;
                            previousACPoints = new List<Vector3>();
                            return;
                        }

                        if (Double.IsNaN(t1P3.x) || Double.IsNaN(t1P3.y) || Double.IsNaN(t1P3.z))
                        {
                            scene.remove(TempSph);
                            TempSph = null;
                            TempSphGeo = null;
                            canUpdateSphere = true;
                            previousACPoints = new List<Vector3>();
                            return;
                        }

                        Vector3 b1P1 = new Vector3();
                        b1P1.x = t1P1.x;
                        b1P1.y = t1P1.y;
                        b1P1.z = t1P1.z;

                        Vector3 b1P2 = new Vector3();
                        b1P2.x = t1P2.x;
                        b1P2.y = t1P2.y;
                        b1P2.z = t1P2.z;

                        Vector3 b1P3 = new Vector3();
                        b1P3.x = t1P3.x;
                        b1P3.y = t1P3.y;
                        b1P3.z = t1P3.z;

                        Vector3 b1P4 = new Vector3();
                        b1P4.x = 0;
                        b1P4.y = 0;
                        b1P4.z = 0;

                        // The first corner becomes the face mesh's position, with the other
                        // corners relative to it.
                        Vector3 gP1 = new Vector3();
                        gP1.x = b1P1.x;
                        gP1.y = b1P1.y;
                        gP1.z = b1P1.z;

                        Vector3 gP2 = new Vector3();
                        gP2.x = 0;
                        gP2.y = 0;
                        gP2.z = 0;

                        Vector3 gP3 = new Vector3();
                        gP3.x = b1P2.x - gP1.x;
                        gP3.y = b1P2.y - gP1.y;
                        gP3.z = b1P2.z - gP1.z;

                        Vector3 gP4 = new Vector3();
                        gP4.x = b1P3.x - gP1.x;
                        gP4.y = b1P3.y - gP1.y;
                        gP4.z = b1P3.z - gP1.z;

                        // Faces use vertices 0 to 2; the remaining five follow them unused by any
                        // face.
                        geometry.AddVertex(gP2);
                        geometry.AddVertex(gP3);
                        geometry.AddVertex(gP4);
                        geometry.AddVertex(b1P4);
                        geometry.AddVertex(b1P1);
                        geometry.AddVertex(b1P2);
                        geometry.AddVertex(b1P3);
                        geometry.AddVertex(b1P4);

                        var uvx = 1;
                        int gtIndex = 0;
                        // Face order by CurrentSphereFaceType, mapped as for the extruder and
                        // plane.
                        switch (CurrentSphereFaceType)
                        {
                            case 2:
                                geometry.AddFace(new Face3(2, 1, 0));
                                break;
                            case 1:
                                geometry.AddFace(new Face3(0, 1, 2));
                                break;
                            case 0:
                                geometry.AddFace(new Face3(0, 1, 2));
                                geometry.AddFace(new Face3(2, 1, 0));
                                geometry.addUv(new UV(uvx, uvx), gtIndex);
                                geometry.addUv(new UV(uvx, uvx), gtIndex);
                                geometry.addUv(new UV(uvx, uvx), gtIndex);
                                gtIndex++;
                                break;
                            default:
                                geometry.AddFace(new Face3(2, 1, 0));
                                break;
                        }
                        geometry.addUv(new UV(uvx, uvx), gtIndex);
                        geometry.addUv(new UV(uvx, uvx), gtIndex);
                        geometry.addUv(new UV(uvx, uvx), gtIndex);
                        geometry.computeCentroids();
                        geometry.computeFaceNormals();
                        geometry.computeTangents();

                        Mesh faceMesh = new Mesh(geometry, material);
                        faceMesh.position = gP1;
                        //reset variables
                        previousACPoints = new List<Vector3>();
                        faceMesh.material.groupId = CurrentGroup;
                        if (useWireframe)
                        {
                            faceMesh.material.wireframe = true;
                        }
                        //Draw Final Line
                        scene.add(faceMesh);
                        // Each sphere face is registered separately, so snapping can reach its
                        // corners.
                        PolygonsRegistry.Add(new PolygonRegistry(faceMesh.position.y + height_curr, faceMesh, this.Axis_master.position, true));
                    }
                    else
                    {
                        // Quad faces: four relative corners and a zero vertex.
                        var GeometryToFace4Mp = GeometryToFace4List.Find(lst => lst.thisFace4_1 != null && lst.IsEquiv((Face4)thisFace));
                        if (GeometryToFace4Mp != null) { continue; }

                        var GeometryMp4 = new GeometryToFace4(new Geometry(), (Face4)thisFace);
                        GeometryToFace4List.Add(GeometryMp4);

                        Geometry geometry = new Geometry();
                        Vector3 t1P1 = TempSph.geometry.vertices[((Face4)thisFace).a].clone();
                        Vector3 t1P2 = TempSph.geometry.vertices[((Face4)thisFace).b].clone();
                        Vector3 t1P3 = TempSph.geometry.vertices[((Face4)thisFace).c].clone();
                        Vector3 t1P4 = TempSph.geometry.vertices[((Face4)thisFace).d].clone();
                        //ErrorChecker
                        if (Double.IsNaN(t1P1.x) || Double.IsNaN(t1P1.y) || Double.IsNaN(t1P1.z))
                        {
                            // Same NaN exit for quad faces.
                            scene.remove(TempSph);
                            TempSph = null;
                            TempSphGeo = null;
                            canUpdateSphere = true;
                            previousACPoints = new List<Vector3>();
                            return;
                        }

                        if (Double.IsNaN(t1P2.x) || Double.IsNaN(t1P2.y) || Double.IsNaN(t1P2.z))
                        {
                            scene.remove(TempSph);
                            TempSph = null;
                            TempSphGeo = null;
                            canUpdateSphere = true;
                            previousACPoints = new List<Vector3>();
                            return;
                        }
                        if (Double.IsNaN(t1P3.x) || Double.IsNaN(t1P3.y) || Double.IsNaN(t1P3.z))
                        {
                            scene.remove(TempSph);
                            TempSph = null;
                            TempSphGeo = null;
                            canUpdateSphere = true;
                            previousACPoints = new List<Vector3>();
                            return;
                        }
                        if (Double.IsNaN(t1P4.x) || Double.IsNaN(t1P4.y) || Double.IsNaN(t1P4.z))
                        {
                            scene.remove(TempSph);
                            TempSph = null;
                            TempSphGeo = null;
                            canUpdateSphere = true;
                            previousACPoints = new List<Vector3>();
                            return;
                        }
                        Vector3 b1P1 = new Vector3();
                        b1P1.x = t1P1.x;
                        b1P1.y = t1P1.y;
                        b1P1.z = t1P1.z;

                        Vector3 b1P2 = new Vector3();
                        b1P2.x = t1P2.x;
                        b1P2.y = t1P2.y;
                        b1P2.z = t1P2.z;

                        Vector3 b1P3 = new Vector3();
                        b1P3.x = t1P3.x;
                        b1P3.y = t1P3.y;
                        b1P3.z = t1P3.z;

                        Vector3 b1P4 = new Vector3();
                        b1P4.x = t1P4.x;
                        b1P4.y = t1P4.y;
                        b1P4.z = t1P4.z;

                        Vector3 b1P5 = new Vector3();
                        b1P5.x = 0;
                        b1P5.y = 0;
                        b1P5.z = 0;

                        Vector3 gP1 = new Vector3();
                        gP1.x = b1P1.x;
                        gP1.y = b1P1.y;
                        gP1.z = b1P1.z;

                        Vector3 gP2 = new Vector3();
                        gP2.x = 0;
                        gP2.y = 0;
                        gP2.z = 0;

                        Vector3 gP3 = new Vector3();
                        gP3.x = b1P2.x - gP1.x;
                        gP3.y = b1P2.y - gP1.y;
                        gP3.z = b1P2.z - gP1.z;

                        Vector3 gP4 = new Vector3();
                        gP4.x = b1P3.x - gP1.x;
                        gP4.y = b1P3.y - gP1.y;
                        gP4.z = b1P3.z - gP1.z;

                        Vector3 gP5 = new Vector3();
                        gP5.x = b1P4.x - gP1.x;
                        gP5.y = b1P4.y - gP1.y;
                        gP5.z = b1P4.z - gP1.z;

                        // Vertices 0 to 3 are the relative corners; vertex 4 is a zero vector.
                        geometry.AddVertex(gP2);
                        geometry.AddVertex(gP3);
                        geometry.AddVertex(gP4);
                        geometry.AddVertex(gP5);
                        geometry.AddVertex(b1P5);

                        var uvx = 1;
                        int gtIndex = 0;
                        switch (CurrentSphereFaceType)
                        {
                            case 2:
                                geometry.AddFace(new Face4(3, 2, 1, 0));
                                break;
                            case 1:
                                geometry.AddFace(new Face4(0, 1, 2, 3));
                                break;
                            case 0:
                                geometry.AddFace(new Face4(0, 1, 2, 3));
                                geometry.AddFace(new Face4(3, 2, 1, 0));
                                geometry.addUv(new UV(uvx, uvx), gtIndex);
                                geometry.addUv(new UV(uvx, uvx), gtIndex);
                                geometry.addUv(new UV(uvx, uvx), gtIndex);
                                geometry.addUv(new UV(uvx, uvx), gtIndex);
                                gtIndex++;
                                break;
                            default:
                                geometry.AddFace(new Face4(3, 2, 1, 0));
                                break;
                        }
                        geometry.addUv(new UV(uvx, uvx), gtIndex);
                        geometry.addUv(new UV(uvx, uvx), gtIndex);
                        geometry.addUv(new UV(uvx, uvx), gtIndex);
                        geometry.addUv(new UV(uvx, uvx), gtIndex);
                        geometry.computeCentroids();
                        geometry.computeFaceNormals();
                        geometry.computeTangents();

                        Mesh faceMesh = new Mesh(geometry, material);
                        faceMesh.position = gP1;
                        //reset variables
                        previousACPoints = new List<Vector3>();
                        faceMesh.material.groupId = CurrentGroup;
                        scene.add(faceMesh);
                        if (useWireframe)
                        {
                            faceMesh.material.wireframe = true;
                        }
                        PolygonsRegistry.Add(new PolygonRegistry(faceMesh.position.y + height_curr, faceMesh, this.Axis_master.position, true));
                    }
                }
                // The sphere has been split into meshes; the preview is removed and the state
                // reset for the next sphere.
                scene.remove(TempSph);
                TempSph = null;
                TempSphGeo = null;
                canUpdateSphere = true;
                previousACPoints = new List<Vector3>();
            }
        }

        /// <summary>
        /// Builds the world once: camera and scene, axis cross, pointer and drawing pointer, and
        /// the renderer, followed by one UpdateView and the first render-loop tick.
        /// </summary>
        public void Start3DWorld()
        {
            // scene_width and scene_height must be set beforehand. A zero height makes the aspect
            // ratio infinite or NaN.
            scene_aspect = scene_width / scene_height;
            camera = new PerspectiveCamera(
                scene_view_angle,
                scene_aspect,
                scene_near,
                scene_far);
            scene = new Scene();
            camera_target = new Vector3();
            // Startup view: azimuth 90 degrees and elevation 0, so epsilon is 88 degrees (about
            // 1.536 rad) and theta is π/2. With direction_cons 0.01, the target comes out near (0,
            // 0.00035, 0.00999) and the camera at its negation, so the camera looks along +z,
            // tilted slightly up.
            camera_last_on = 90;
            camera_last_at = Math.Max(-20, Math.Min(20, 0));
            camera_pos_epsilon = ((88 - camera_last_at) * Math.PI) / 180;
            camera_pos_theta = (camera_last_on * Math.PI) / 180;
            direction_cons = 0.01;
            camera_target.x = direction_cons * Math.Sin(camera_pos_epsilon);
            camera_target.x = camera_target.x * Math.Cos(camera_pos_theta);
            camera_target.y = direction_cons * Math.Cos(camera_pos_epsilon);
            camera_target.z = direction_cons * Math.Sin(camera_pos_epsilon);
            camera_target.z = camera_target.z * Math.Sin(camera_pos_theta);
            camera.position.x = -camera_target.x;
            camera.position.y = -camera_target.y;
            camera.position.z = -camera_target.z;
            camera.lookAt(camera_target);
            scene.add(camera);
            // Some Vars
            matrix = new Matrix4();
            // The three axis lines are grouped under one object, each 80 units long from -40 to
            // 40, so they move and hide together.
            Axis_master = new Object3D();
            var axisColor = new Color();
            // Converts the WPF byte channels to fractions.
            axisColor.r = m_axis_color.R/255d;
            axisColor.g = m_axis_color.G/255d;
            axisColor.b = m_axis_color.B/255d;
            axisColor.a = m_axis_color.A/255d;
            // X Axis
            // - Geometry
            Axis_x_geometry = new Geometry();
            Axis_x_geometry.AddVertex(new Vector3(-40, 0, 0), "x");
            Axis_x_geometry.AddVertex(new Vector3(40, 0, 0), "-x");
            LineBasicMaterial axisXMaterial = new LineBasicMaterial(new Parameter());
            axisXMaterial.color = axisColor;
            Axis_x_line = new Line(
                Axis_x_geometry,
                axisXMaterial);
            Axis_master.add(Axis_x_line);
            // Y Axis
            // - Geometry
            Axis_y_geometry = new Geometry();
            Axis_y_geometry.AddVertex(new Vector3(0, -40, 0), "-y");
            Axis_y_geometry.AddVertex(new Vector3(0, 40, 0), "y");
            LineBasicMaterial axisYMaterial = new LineBasicMaterial(new Parameter());
            axisYMaterial.color = axisColor;
            Axis_y_line = new Line(
                Axis_y_geometry,
                axisYMaterial);
            Axis_master.add(Axis_y_line);
            // Z Axis
            Axis_z_geometry = new Geometry();
            Axis_z_geometry.AddVertex(new Vector3(0, 0, -40), "z");
            Axis_z_geometry.AddVertex(new Vector3(0, 0, 40), "-z");
            LineBasicMaterial axisZMaterial = new LineBasicMaterial(new Parameter());
            axisZMaterial.color = axisColor;
            Axis_z_line = new Line(
                Axis_z_geometry,
                axisZMaterial);
            Axis_master.add(Axis_z_line);
            // The axes start 150 units out along z and 6 units down. height_curr 6 is the viewer
            // height UpdateView subtracts, so height_terr 0 minus 6 reproduces the -6.
            Axis_master.position.set(0, -6, 150);
            height_curr = 6;
            scene.add(Axis_master);
            // A ShowAxis cleared before startup keeps the axes hidden from the first frame.
            if (!ShowAxis)
            {
                Axis_master.visible = false;
            }
            // Setup Draw Pointer
            m_pointer_geometry = new Geometry();
            // Samples x from 0.4 down to -0.4. Each upper-half point is (a, sqrt(0.16 - a²), 0); a
            // = 0.3, for example, gives y ≈ 0.265. The loop below walks back with negative y,
            // closing the circle of radius 0.4.
            var a_arr = new double[] { 0.4, 0.38, 0.35, 0.3, 0.2, 0.1, 0, -0.1, -0.2, -0.3, -0.35, -0.38, -0.4 };
            foreach (var a in a_arr)
            {
                m_pointer_geometry.AddVertex(new Vector3((a), Math.Sqrt((Math.Pow(0.4, 2))-(Math.Pow(a, 2))), 0));
            }
            for (int i = (a_arr.Length-1); i > -1; i--)
            {
                // The point (-0.4, 0) on the return pass carries a label string; the other points
                // carry none.
                if(a_arr[i] == -0.4)
                {
                    m_pointer_geometry.AddVertex(new Vector3(a_arr[i], -1 * Math.Sqrt((Math.Pow(0.4, 2)) - (Math.Pow(a_arr[i], 2))), 0), "    coordinates");
                }
                else
                {
                    m_pointer_geometry.AddVertex(new Vector3(a_arr[i], -1 * Math.Sqrt((Math.Pow(0.4, 2)) - (Math.Pow(a_arr[i], 2))), 0));
                }
            }
            {
                var dpA_Q1_arr = new double[] { 0.4, 0.38, 0.35, 0.3, 0.2, 0.1, 0, -0.1, -0.2, -0.3, -0.35, -0.38, -0.4 };
                var dpA_Q2_arr = new double[] { 0.4, 0.38, 0.35, 0.3, 0.2, 0.1, 0, -0.1, -0.2, -0.3, -0.35, -0.38, -0.4 };

                // The drawing pointer groups a rotating halo made of two half-circle pieces and a
                // zero-length line at (-0.4, 0) that carries a label. The renderer gets a
                // reference to it below.
                drawing_pointer = new Object3D();
                drawing_pointer_halo = new Object3D();

                LineBasicMaterial haloMaterial = new LineBasicMaterial(new Parameter { color = 0x0000ff });
                haloMaterial.name = "";

                LineBasicMaterial coordinatesMaterial = new LineBasicMaterial(new Parameter { color = 0x0000ff });
                coordinatesMaterial.name = "pd";

                m_drawing_pointer_geometry = new Geometry();
                m_drawing_pointer_coordinates = new Geometry();
                // Takes x values in pairs on the upper half: (0.4, 0.38), (0.35, 0.3), … (-0.35,
                // -0.38). The last sample, -0.4, is not used here.
                for (int i = 0; i < 12; i += 2)
                {
                    m_drawing_pointer_geometry.AddVertex(new Vector3((dpA_Q1_arr[i]), Math.Sqrt((Math.Pow(0.4, 2)) - (Math.Pow(dpA_Q1_arr[i], 2))), 0));
                    m_drawing_pointer_geometry.AddVertex(new Vector3((dpA_Q1_arr[i + 1]), Math.Sqrt((Math.Pow(0.4, 2)) - (Math.Pow(dpA_Q1_arr[i + 1], 2))), 0));
                }

                var thisQ1Line = new Line(m_drawing_pointer_geometry, haloMaterial);
                drawing_pointer_halo.add(thisQ1Line);

                m_drawing_pointer_geometry = new Geometry();
                // The lower half walks from the end of the array in pairs: (-0.4, -0.38), (-0.35,
                // -0.3), … (0.35, 0.38). The first sample, 0.4, is left out.
                for (int i = (dpA_Q2_arr.Length - 1); i > 0; i -= 2)
                {
                    m_drawing_pointer_geometry.AddVertex(new Vector3((dpA_Q2_arr[i]), -1 * Math.Sqrt((Math.Pow(0.4, 2)) - (Math.Pow(dpA_Q2_arr[i], 2))), 0));
                    m_drawing_pointer_geometry.AddVertex(new Vector3((dpA_Q2_arr[i - 1]), -1 * Math.Sqrt((Math.Pow(0.4, 2)) - (Math.Pow(dpA_Q2_arr[i - 1], 2))), 0));
                }

                var thisQ2Line = new Line(m_drawing_pointer_geometry, haloMaterial);
                drawing_pointer_halo.add(thisQ2Line);

                // Both vertices sit at (-0.4, 0), so the line has no length; only the second
                // vertex carries the label.
                m_drawing_pointer_coordinates.AddVertex(new Vector3(-0.4, -1 * Math.Sqrt((Math.Pow(0.4, 2)) - (Math.Pow(-0.4, 2))), 0));
                m_drawing_pointer_coordinates.AddVertex(new Vector3(-0.4, -1 * Math.Sqrt((Math.Pow(0.4, 2)) - (Math.Pow(-0.4, 2))), 0), "    coordinates");
                drawing_pointer.add(drawing_pointer_halo);

                Line QLine = new Line(m_drawing_pointer_coordinates, coordinatesMaterial);
                drawing_pointer.add(QLine);
                // These starting values are replaced a few lines below by the 40-unit position
                // along the view direction.
                drawing_pointer.position.z = 40;
                drawing_pointer.position.x = 0;
                drawing_pointer.position.y = 0;
                scene.add(drawing_pointer);
                // Hidden at startup; the render loop still turns its halo on every tick.
                drawing_pointer.visible = false;
            }

            pointer = new Line(
                m_pointer_geometry,
                new LineBasicMaterial(new Parameter { color = 0x000000 }));
            
            // Both pointers start 40 units along the view direction, about (0, 1.40, 39.98) for
            // the startup angles.
            pointer.position.x = 40 * (Math.Sin(camera_pos_epsilon)) * (Math.Cos(camera_pos_theta));
            pointer.position.y = 40 * (Math.Cos(camera_pos_epsilon));
            pointer.position.z = 40 * (Math.Sin(camera_pos_epsilon)) * (Math.Sin(camera_pos_theta));
            drawing_pointer.position.x = 40 * (Math.Sin(camera_pos_epsilon)) * (Math.Cos(camera_pos_theta));
            drawing_pointer.position.y = 40 * (Math.Cos(camera_pos_epsilon));
            drawing_pointer.position.z = 40 * (Math.Sin(camera_pos_epsilon)) * (Math.Sin(camera_pos_theta));
            
            // Heading of the camera in the x-z plane, from atan(x/z). The two tests together
            // reduce to Za <= 0, which adds π, and values above 6.28 have 6.28 taken off. At
            // startup Za ≈ -0.01 and Ya ≈ 0, so Theta ends near π.
            double Ya = camera.position.x;
            double Za = camera.position.z;
            double Tana = Ya / Za;
            double Theta = Math.Atan(Tana);

            if ((Za <= 0 && Ya > 0) || (Za <= 0 && Ya <= 0))
            {
                Theta += Math.PI;
                Theta = Theta > 6.28 ? Theta - 6.28 : Theta;
            }

            // Normal mode from here on: the pointers sit 40 units out and the camera target 0.0001
            // units out.
            direction_cons = 40;
            rotational_factor = 0.0001;

            pointer.rotation.y = Theta;
            scene.add(pointer);

            // The renderer draws into Container and receives the drawing pointer and the canvas
            // size.
            renderer = new CanvasRenderer(new Parameter { wpfCanvas = Container });
            renderer.drawing_pointer = drawing_pointer;
            renderer.setSize(scene_width, scene_height);

            // UpdateView renders one frame synchronously; after that, the loop runs on the thread
            // pool.
            UpdateView();
            Task.Run(() => RealTimeRenderer());
        }

        /// <summary>
        /// One tick of the render loop, run on a thread-pool task. It updates the previews and the
        /// snap line from the pointer, writes the pointer coordinates into the text boxes and
        /// renders a frame. It then schedules the next tick unless terminateRenderCalls is set. An
        /// exception inside a tick is swallowed, so a failing tick still releases the mutex and
        /// schedules its successor.
        /// </summary>
        public void RealTimeRenderer()
        {
            // Waits up to 2 seconds for renderMutex; the result is not checked, so the tick goes
            // on either way.
            renderMutex.WaitOne(2000);
            try
            {
                // Paces the loop: each tick lasts at least 22 ms plus its own work.
                System.Threading.Thread.Sleep(22);

                renderer.pointerX = position_pointer_trans_x;
                renderer.pointerY = position_pointer_trans_y;
                renderer.pointerZ = position_pointer_trans_z;
                // Turns the halo by 0.1 radians on each tick.
                drawing_pointer_halo.rotation.z += 0.1;

                // Snap detection runs on the UI thread, after the clicks and keys that draw or
                // cancel shapes and before this tick's frame, so no two of them touch the snap
                // state at once.
                Container.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    DrawAutoConnect(false);
                }));

                // Registry sizes handed to the canvas for display.
                Container.FaceCount = PolygonsRegistry.Count;
                Container.LineCount = LinesRegistry.Count;
                Container.LightCount = LightsRegistry.Count;

                // Preview line: vertex 1 is set to the pointer relative to the line's start, so
                // the line ends on the pointer on every tick.
                if (TempLineGeo != null)
                {
                    TempLineGeo.vertices[1].x = drawing_pointer.position.x - TempLine.position.x;
                    TempLineGeo.vertices[1].y = drawing_pointer.position.y - TempLine.position.y;
                    TempLineGeo.vertices[1].z = drawing_pointer.position.z - TempLine.position.z;
                }
                // Polygon outline: only the vertex at TempPolyGeoIdx follows the pointer; fixed
                // corners keep their values.
                if (TempPolyGeo != null)
                {
                    TempPolyGeo.vertices[TempPolyGeoIdx].x = drawing_pointer.position.x - TempPolygon.position.x;
                    TempPolyGeo.vertices[TempPolyGeoIdx].y = drawing_pointer.position.y - TempPolygon.position.y;
                    TempPolyGeo.vertices[TempPolyGeoIdx].z = drawing_pointer.position.z - TempPolygon.position.z;
                }
                // Extruder preview: rebuilt on each tick with its height equal to the
                // start-to-pointer distance, centred at the midpoint and turned toward the
                // pointer. Start (0,0,0) and pointer (0,0,10) give height 10 centred at (0,0,5).
                // Skipped while a commit has canUpdateExtruder set to false.
                if (TempExtGeo != null && canUpdateExtruder == true)
                {
                    Vector3 A = CurrentExtPos.clone();
                    Vector3 B = drawing_pointer.position.clone();
                    double diffZ = A.z - B.z;
                    double diffY = A.y - B.y;
                    double diffX = A.x - B.x;
                    double diff = Math.Sqrt((diffX * diffX) + (diffY * diffY) + (diffZ * diffZ));
                    CylinderGeometry tempExt = new CylinderGeometry(
                        CurrentRadiusTop,
                        CurrentRadiusBottom,
                        diff,
                        CurrentSegmentsWidth,
                        CurrentSegmentsHeight,
                        CurrentOpenEnd,
                        true);
                    tempExt.applyMatrix(new Matrix4().setRotationFromEuler(new Vector3(Math.PI / 2, Math.PI + CurrentRotation, 0), "XYZ"));
                    this.TempExt.geometry.vertices = tempExt.vertices;

                    Vector3 C = CurrentExtPos.clone();
                    Vector3 D = drawing_pointer.position.clone();
                    Vector3 DCUnit = new Vector3();
                    // The scale (diff/2) / |D - C| is 0.5, since diff is that same length; a
                    // pointer exactly on the start makes it 0/0, which is NaN.
                    DCUnit.subVectors(D, C).multiplyScalar(((diff / 2) / DCUnit.length()));
                    TempExt.position = CurrentExtPos.clone().addSelf(DCUnit, true);
                    TempExt.lookAt(drawing_pointer.position);
                }
                // Plane preview: its length is the start-to-pointer distance, and it is centred
                // and turned the same way as the extruder.
                if (TempPlaGeo != null && canUpdatePlane == true)
                {
                    Vector3 A = CurrentPlaPos.clone();
                    Vector3 B = drawing_pointer.position.clone();
                    double diffZ = A.z - B.z;
                    double diffY = A.y - B.y;
                    double diffX = A.x - B.x;
                    double diff = Math.Sqrt((diffX * diffX) + (diffY * diffY) + (diffZ * diffZ));
                    PlaneGeometry tempPla = new PlaneGeometry(CurrentPlaneWidth, diff, CurrentSegmentsPlaneWidth, CurrentSegmentsPlaneHeight);
                    tempPla.applyMatrix(new Matrix4().setRotationFromEuler(new Vector3(Math.PI / 2, Math.PI + CurrentPlaneRotation, 0), "XYZ"));
                    this.TempPla.geometry.vertices = tempPla.vertices;

                    Vector3 C = CurrentPlaPos.clone();
                    Vector3 D = drawing_pointer.position.clone();
                    Vector3 DCUnit = new Vector3();
                    DCUnit.subVectors(D, C).multiplyScalar(((diff / 2) / DCUnit.length()));
                    TempPla.position = CurrentPlaPos.clone().addSelf(DCUnit, true);
                    TempPla.lookAt(drawing_pointer.position);
                }
                // Sphere preview: its radius is half the start-to-pointer distance, centred at the
                // midpoint.
                if (TempSphGeo != null && canUpdateSphere == true)
                {
                    Vector3 A = CurrentSphPos.clone();
                    Vector3 B = drawing_pointer.position.clone();
                    double diffZ = A.z - B.z;
                    double diffY = A.y - B.y;
                    double diffX = A.x - B.x;
                    double diff = Math.Sqrt((diffX * diffX) + (diffY * diffY) + (diffZ * diffZ));
                    SphereGeometry tempSph = new SphereGeometry(diff / 2, CurrentSegmentsSphereWidth, CurrentSegmentsSphereHeight);
                    tempSph.applyMatrix(new Matrix4().setRotationFromEuler(new Vector3(Math.PI / 2, Math.PI + CurrentSphereRotation, 0), "XYZ"));
                    this.TempSph.geometry.vertices = tempSph.vertices;

                    Vector3 C = CurrentSphPos.clone();
                    Vector3 D = drawing_pointer.position.clone();
                    Vector3 DCUnit = new Vector3();
                    DCUnit.subVectors(D, C).multiplyScalar(((diff / 2) / DCUnit.length()));
                    TempSph.position = CurrentSphPos.clone().addSelf(DCUnit, true);
                    TempSph.lookAt(drawing_pointer.position);
                }
                // The snap line's second vertex follows the pointer, so the line joins the snapped
                // vertex to the pointer.
                if (ACGeo != null)
                {
                    ACGeo.vertices[1].x = drawing_pointer.position.x - ACLine.position.x;
                    ACGeo.vertices[1].y = drawing_pointer.position.y - ACLine.position.y;
                    ACGeo.vertices[1].z = drawing_pointer.position.z - ACLine.position.z;
                }

                // Synchronous call on the UI thread. Each box shows a pointer coordinate rounded
                // to one decimal, so 109.96 shows as 110. A focused box is left alone so what the
                // user is typing is not overwritten.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(
                delegate ()
                {
                    if (!txtXAxis.IsFocused)
                    {
                        txtXAxis.Text = Math.Round(renderer.pointerX, 1).ToString();
                    }
                    if (!txtYAxis.IsFocused)
                    {
                        txtYAxis.Text = Math.Round(renderer.pointerY, 1).ToString();
                    }
                    if (!txtZAxis.IsFocused)
                    {
                        txtZAxis.Text = Math.Round(renderer.pointerZ, 1).ToString();
                    }
                    if (!txtXAxis2.IsFocused)
                    {
                        txtXAxis2.Text = Math.Round(renderer.pointerX, 1).ToString();
                    }
                    if (!txtYAxis2.IsFocused)
                    {
                        txtYAxis2.Text = Math.Round(renderer.pointerY, 1).ToString();
                    }
                    if (!txtZAxis2.IsFocused)
                    {
                        txtZAxis2.Text = Math.Round(renderer.pointerZ, 1).ToString();
                    }
                    if (!txtXAxis3.IsFocused)
                    {
                        txtXAxis3.Text = Math.Round(renderer.pointerX, 1).ToString();
                    }
                    if (!txtYAxis3.IsFocused)
                    {
                        txtYAxis3.Text = Math.Round(renderer.pointerY, 1).ToString();
                    }
                    if (!txtZAxis3.IsFocused)
                    {
                        txtZAxis3.Text = Math.Round(renderer.pointerZ, 1).ToString();
                    }
                    if (!txtXAxis4.IsFocused)
                    {
                        txtXAxis4.Text = Math.Round(renderer.pointerX, 1).ToString();
                    }
                    if (!txtYAxis4.IsFocused)
                    {
                        txtYAxis4.Text = Math.Round(renderer.pointerY, 1).ToString();
                    }
                    if (!txtZAxis4.IsFocused)
                    {
                        txtZAxis4.Text = Math.Round(renderer.pointerZ, 1).ToString();
                    }
                    //drawing extruder
                    if (!txtXAxis6.IsFocused)
                    {
                        txtXAxis6.Text = Math.Round(renderer.pointerX, 1).ToString();
                    }
                    if (!txtYAxis6.IsFocused)
                    {
                        txtYAxis6.Text = Math.Round(renderer.pointerY, 1).ToString();
                    }
                    if (!txtZAxis6.IsFocused)
                    {
                        txtZAxis6.Text = Math.Round(renderer.pointerZ, 1).ToString();
                    }

                    //drawing plane
                    if (!txtXAxis7.IsFocused)
                    {
                        txtXAxis7.Text = Math.Round(renderer.pointerX, 1).ToString();
                    }
                    if (!txtYAxis7.IsFocused)
                    {
                        txtYAxis7.Text = Math.Round(renderer.pointerY, 1).ToString();
                    }
                    if (!txtZAxis7.IsFocused)
                    {
                        txtZAxis7.Text = Math.Round(renderer.pointerZ, 1).ToString();
                    }

                    //drawing sphere
                    if (!txtXAxis8.IsFocused)
                    {
                        txtXAxis8.Text = Math.Round(renderer.pointerX, 1).ToString();
                    }
                    if (!txtYAxis8.IsFocused)
                    {
                        txtYAxis8.Text = Math.Round(renderer.pointerY, 1).ToString();
                    }
                    if (!txtZAxis8.IsFocused)
                    {
                        txtZAxis8.Text = Math.Round(renderer.pointerZ, 1).ToString();
                    }
                } ));

                // The frame is rendered on the canvas thread and skipped while the camera is
                // moving, sliding or going up or down. UpdateView renders on its own whenever it
                // is called.
                renderer._wpfCanvas.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(
                delegate ()
                {
                    if (!theseControls.movingCamera && !theseControls.movingSideWays && !theseControls.movingUpOrDown)
                    {
                        renderer.render(scene, camera);
                    }
                } ));


            }
            catch (Exception) { }
            // Released before the next tick is scheduled, so that tick can take it.
            renderMutex.ReleaseMutex();
            // Each tick queues the next only at its end, so ticks follow one another rather than
            // overlap. Once stopped, isRenderTerminated tells waiting code the loop has ended.
            if (!terminateRenderCalls) Task.Run(() => RealTimeRenderer());
            else isRenderTerminated = true;
        }

        /// <summary>
        /// Switches to orbit mode. It saves the camera position, swaps the two radii (pointers to
        /// 0.0001, camera target to radialFactor) and sets keepY, so the following UpdateView moves
        /// the world to make up for the camera's jump. It acts only in normal mode, detected by
        /// direction_cons being exactly 40.
        /// </summary>
        public void LockRadial()
        {
            if (direction_cons == 40)
            {
                posPrev = camera.position.clone();
                keepY = true;
                direction_cons = 0.0001;
                rotational_factor = radialFactor;
                lockRadial = true;
                // At the startup angles, the camera jumps from near the origin to about (0, -0.70,
                // -19.99). UpdateView then sets position_s to about -19.99 and raises height_curr
                // by about 0.70.
                UpdateView();
            }
        }

        /// <summary>
        /// Leaves orbit mode. It measures the camera's height relative to the pointer, moves
        /// height_curr by that amount and requests a move by the horizontal remainder of
        /// radialFactor. It then restores the normal radii and updates the view. It acts only when
        /// direction_cons is exactly 0.0001.
        /// </summary>
        public void UnlockRadial()
        {
            if (direction_cons == 0.0001)
            {
                double diffYPointer = camera.position.y - pointer.position.y;
                // Example: camera y -0.70 and pointer y about 0 give diffYPointer -0.70 and
                // sideOffset sqrt(|400 - 0.49|) ≈ 19.99. height_curr drops by 0.70, undoing the
                // lock's rise at the same angles.
                double sideOffset = Math.Sqrt(Math.Abs((Math.Pow(radialFactor, 2) - Math.Pow(diffYPointer, 2))));
                height_curr += diffYPointer;
                position_s = sideOffset;
                direction_b = true;
                direction_cons = 40;
                rotational_factor = 0.0001;
                lockRadial = false;
                UpdateView();
            }
        }

        /// <summary>
        /// Recomputes the camera, its target and both pointers from position_x and position_z, and
        /// converts the pointer to axis-relative coordinates. When a direction flag is set, it also
        /// shifts the axes and every registered object by position_s and sets their heights from
        /// height_curr. It ends with a synchronous render. An exception is swallowed by the empty
        /// catch, leaving whatever was updated so far.
        /// </summary>
        public void UpdateView()
        {
            try
            {
                // Elevation clamp: a position_z of 200 is treated as 180.
                camera_last_at = Math.Max(-180, Math.Min(180, position_z));
                camera_pos_epsilon = ((88 - camera_last_at) * Math.PI) / 180;
                camera_pos_theta = (position_x * Math.PI) / 180;

                // The target lies on a sphere of radius r = rotational_factor: x = r·sin ε·cos θ,
                // y = r·cos ε, z = r·sin ε·sin θ. The pointers below use the same formula with
                // direction_cons.
                camera_target.x = rotational_factor * Math.Sin(camera_pos_epsilon);
                camera_target.x = camera_target.x * Math.Cos(camera_pos_theta);
                camera_target.y = rotational_factor * Math.Cos(camera_pos_epsilon);
                camera_target.z = rotational_factor * Math.Sin(camera_pos_epsilon);
                camera_target.z = camera_target.z * Math.Sin(camera_pos_theta);

                pointer.position.x = direction_cons * (Math.Sin(camera_pos_epsilon)) * (Math.Cos(camera_pos_theta));
                pointer.position.y = direction_cons * (Math.Cos(camera_pos_epsilon));
                pointer.position.z = direction_cons * (Math.Sin(camera_pos_epsilon)) * (Math.Sin(camera_pos_theta));

                drawing_pointer.position.x = direction_cons * (Math.Sin(camera_pos_epsilon)) * (Math.Cos(camera_pos_theta));
                drawing_pointer.position.y = direction_cons * (Math.Cos(camera_pos_epsilon));
                drawing_pointer.position.z = direction_cons * (Math.Sin(camera_pos_epsilon)) * (Math.Sin(camera_pos_theta));

                // Camera opposite the target, through the origin.
                camera.position.x = -camera_target.x;
                camera.position.y = -camera_target.y;
                camera.position.z = -camera_target.z;

                // First view after LockRadial: the camera's displacement from posPrev is split
                // into a vertical part, taken off height_curr, and a horizontal part, used as a
                // move of -sideOffset, so the world shifts to match the jump.
                if (keepY)
                {
                    Vector3 currPos = camera.position.clone();
                    double diffZ = currPos.z - posPrev.z;
                    double diffY = currPos.y - posPrev.y;
                    double diffX = currPos.x - posPrev.x;
                    double diff = Math.Sqrt((diffX * diffX) + (diffY * diffY) + (diffZ * diffZ));

                    double diffYCurr = currPos.y - posPrev.y;
                    double sideOffset = Math.Sqrt(Math.Abs((Math.Pow(diff, 2) - Math.Pow(diffYCurr, 2))));

                    offsetGap = sideOffset;

                    direction_f = true;
                    position_s = -sideOffset;
                    height_curr -= diffYCurr;
                }

                camera.lookAt(camera_target);
                // The pointers copy the camera's rotation so they face the viewer.
                drawing_pointer.rotation.x = pointer.rotation.x = camera.rotation.x;
                drawing_pointer.rotation.y = pointer.rotation.y = camera.rotation.y;
                drawing_pointer.rotation.z = pointer.rotation.z = camera.rotation.z;
                camera.updateMatrix();

                position_pointer_x = -1 * pointer.position.x;
                position_pointer_z = -1 * pointer.position.z;
                
                // keepY lasts for one call, and on that call offsetGap keeps the jump size it was
                // just given. Otherwise offsetGap goes back to 0.00001 in orbit mode or 40 in
                // normal mode.
                if (keepY)
                {
                    keepY = false;
                }
                else if (lockRadial)
                {
                    offsetGap = 0.00001;
                }
                else
                {
                    offsetGap = 40;
                }

                if (position_pointer_z > 0)
                {
                    position_p = offsetGap;
                }
                else
                {
                    position_p = offsetGap * -1;
                }

                // atan(x/z) gives the pointer's heading, and position_p is laid out along it.
                // offsetD is multiplied in twice below, so it cancels in ox and oz.
                double thWT = position_pointer_x / position_pointer_z;
                double tpT = Math.Atan(thWT);

                int offsetD = direction_f ? 1 : -1;
                position_pointer_z = position_p * offsetD * Math.Cos(tpT);
                position_pointer_x = position_p * offsetD * Math.Sin(tpT);

                double ox = Axis_master.position.x + (position_pointer_x * offsetD);
                double oz = Axis_master.position.z + (position_pointer_z * offsetD);

                // Example at startup: pointer near (0, 1.40, 39.98), axes at (0, -6, 150) and
                // height_curr 6. position_p is -40 and the heading 0, so trans comes out as (0,
                // 7.40, 110), which the text boxes show as 0, 7.4 and 110.
                position_pointer_trans_x = ox;
                position_pointer_trans_z = oz;
                position_pointer_trans_y = height_curr + pointer.position.y;

                // World move: the axes and every registry entry shift horizontally by position_s
                // along the camera's heading in the x-z plane, and each y becomes its stored
                // height minus height_curr.
                if (direction_f || direction_b || direction_v)
                {
                    position_terr_x = camera.position.x;
                    position_terr_z = camera.position.z;

                    // A positive camera z flips the sign of the step.
                    if (position_terr_z > 0)
                    {
                        position_s *= -1;
                    }

                    // Example: with the camera near (0, 0, -0.0001) and position_s 5, the heading
                    // is 0, so every object's z grows by 5 and x stays put. Because offset is
                    // multiplied in twice, direction_f and direction_b give the same step.
                    double thW = position_terr_x / position_terr_z;
                    double tp = Math.Atan(thW);

                    int offset = direction_f ? 1 : -1;
                    position_terr_z = position_s * offset * Math.Cos(tp);
                    position_terr_x = position_s * offset * Math.Sin(tp);

                    double x = Axis_master.position.x + (position_terr_x * offset);
                    double z = Axis_master.position.z + (position_terr_z * offset);

                    position_last_terr_x = x * -1;
                    position_last_terr_z = z * -1;

                    Axis_master.position.set(x, height_terr - height_curr, z);
                    // Each entry moves by the same step as the axes and takes height - height_curr
                    // as its y, so objects keep their places relative to the axes.
                    foreach (LineRegistry thisObj in LinesRegistry)
                    {
                        double thisX = thisObj.LineObj.position.x + (position_terr_x * offset);
                        double thisZ = thisObj.LineObj.position.z + (position_terr_z * offset);
                        thisObj.LineObj.position.set(thisX, thisObj.Height - height_curr, thisZ);
                    }
                    foreach (PolygonRegistry thisObj in PolygonsRegistry)
                    {
                        double thisX = thisObj.MeshObj.position.x + (position_terr_x * offset);
                        double thisZ = thisObj.MeshObj.position.z + (position_terr_z * offset);
                        thisObj.MeshObj.position.set(thisX, thisObj.Height - height_curr, thisZ);
                    }
                    foreach (TextRegistry thisObj in TextsRegistry)
                    {
                        double thisX = thisObj.MeshObj.position.x + (position_terr_x * offset);
                        double thisZ = thisObj.MeshObj.position.z + (position_terr_z * offset);
                        thisObj.MeshObj.position.set(thisX, thisObj.Height - height_curr, thisZ);
                    }
                    foreach (LightRegistry thisObj in LightsRegistry)
                    {
                        double thisX = thisObj.MeshObj.position.x + (position_terr_x * offset);
                        double thisZ = thisObj.MeshObj.position.z + (position_terr_z * offset);
                        thisObj.MeshObj.position.set(thisX, thisObj.Height - height_curr, thisZ);
                    }

                    position_trans_terr_x = position_last_terr_x;
                    position_trans_terr_z = position_last_terr_z;
                }

                if (direction_f) camera.updateMatrix();

                // One-shot flags, cleared here whether or not a move happened.
                direction_f = false;
                direction_b = false;
                direction_s = false;
                direction_v = false;
                // Synchronous render on the canvas thread, so the frame is drawn before UpdateView
                // returns.
                renderer._wpfCanvas.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(
                delegate ()
                {
                    renderer.render(scene, camera);
                } ));
            }
            catch { }
        }

        /// <summary>
        /// Bookkeeping for the face-splitting loops. It holds one processed Face3 in thisFace3_1 so
        /// later faces can be compared with it; the geometry passed in is stored as given.
        /// </summary>
        public class GeometryToFace3
        {
            public Geometry thisGeo = null;
            public Face3 thisFace3_1 = null;
            public Face3 thisFace3_2 = null;

            public GeometryToFace3(Geometry thisGeo, Face3 thisFace3)
            {
                this.thisGeo = thisGeo;
                thisFace3_1 = thisFace3;
            }

            /// <summary>
            /// True when each of the three indices of the given face appears among the stored
            /// face's indices, in any order. So (2,1,0) matches (0,1,2), while (0,1,3) does not.
            /// Each Face3Comparer carries one of the given indices and leaves its other two fields
            /// at -1.
            /// </summary>
            public bool IsEquiv(Face3 thisFace3)
            {
                var newL = new List<Face3Comparer>();
                newL.Add(new Face3Comparer() { a = thisFace3.a });
                newL.Add(new Face3Comparer() { b = thisFace3.b });
                newL.Add(new Face3Comparer() { c = thisFace3.c });
                foreach (var cm in newL)
                {
                    // The -1 placeholders are compared as well. The Find calls below ignore any
                    // comparer whose field is -1, so only the index a comparer carries decides the
                    // result.
                    if (thisFace3_1.a == cm.a && !cm.foundA)
                    {
                        cm.foundA = true;
                    }
                    if (thisFace3_1.b == cm.a && !cm.foundA)
                    {
                        cm.foundA = true;
                    }
                    if (thisFace3_1.c == cm.a && !cm.foundA)
                    {
                        cm.foundA = true;
                    }
                    if (thisFace3_1.a == cm.b && !cm.foundB)
                    {
                        cm.foundB = true;
                    }
                    if (thisFace3_1.b == cm.b && !cm.foundB)
                    {
                        cm.foundB = true;
                    }
                    if (thisFace3_1.c == cm.b && !cm.foundB)
                    {
                        cm.foundB = true;
                    }
                    if (thisFace3_1.a == cm.c && !cm.foundC)
                    {
                        cm.foundC = true; 
                    }
                    if (thisFace3_1.b == cm.c && !cm.foundC)
                    {
                        cm.foundC = true;
                    }
                    if (thisFace3_1.c == cm.c && !cm.foundC)
                    {
                        cm.foundC = true;
                    }
                }
                // Each Find picks the comparer that carries that index and saw it in the stored
                // face; a match needs all three.
                var ctA = newL.Find(lst => lst.a > -1 && lst.foundA);
                var ctB = newL.Find(lst => lst.b > -1 && lst.foundB);
                var ctC = newL.Find(lst => lst.c > -1 && lst.foundC);
                return ctA != null && ctB != null && ctC != null;
            }

            public void addDouble(Face3 thisFace3)
            {
                thisFace3_2 = thisFace3;
            }
        }

        /// <summary>
        /// Same bookkeeping for four-sided faces.
        /// </summary>
        public class GeometryToFace4
        {
            public Geometry thisGeo = null;
            public Face4 thisFace4_1 = null;
            public Face4 thisFace4_2 = null;

            public GeometryToFace4(Geometry thisGeo, Face4 thisFace4)
            {
                this.thisGeo = thisGeo;
                thisFace4_1 = thisFace4;
            }

            /// <summary>
            /// True when all four given indices appear in the stored face in any order, so
            /// (3,2,1,0) matches (0,1,2,3).
            /// </summary>
            public bool IsEquiv(Face4 thisFace4)
            {
                var newL = new List<Face4Comparer>();
                newL.Add(new Face4Comparer() { a = thisFace4.a });
                newL.Add(new Face4Comparer() { b = thisFace4.b });
                newL.Add(new Face4Comparer() { c = thisFace4.c });
                newL.Add(new Face4Comparer() { d = thisFace4.d });
                foreach (var cm in newL)
                {
                    if (thisFace4_1.a == cm.a && !cm.foundA)
                    {
                        cm.foundA = true;
                    }
                    if (thisFace4_1.b == cm.a && !cm.foundA)
                    {
                        cm.foundA = true;
                    }
                    if (thisFace4_1.c == cm.a && !cm.foundA)
                    {
                        cm.foundA = true;
                    }
                    if (thisFace4_1.d == cm.a && !cm.foundA)
                    {
                        cm.foundA = true;
                    }
                    if (thisFace4_1.a == cm.b && !cm.foundB)
                    {
                        cm.foundB = true;
                    }
                    if (thisFace4_1.b == cm.b && !cm.foundB)
                    {
                        cm.foundB = true;
                    }
                    if (thisFace4_1.c == cm.b && !cm.foundB)
                    {
                        cm.foundB = true;
                    }
                    if (thisFace4_1.d == cm.b && !cm.foundB)
                    {
                        cm.foundB = true;
                    }
                    if (thisFace4_1.a == cm.c && !cm.foundC)
                    {
                        cm.foundC = true;
                    }
                    if (thisFace4_1.b == cm.c && !cm.foundC)
                    {
                        cm.foundC = true;
                    }
                    if (thisFace4_1.c == cm.c && !cm.foundC)
                    {
                        cm.foundC = true;
                    }
                    if (thisFace4_1.d == cm.c && !cm.foundC)
                    {
                        cm.foundC = true;
                    }
                    if (thisFace4_1.a == cm.d && !cm.foundD)
                    {
                        cm.foundD = true;
                    }
                    if (thisFace4_1.b == cm.d && !cm.foundD)
                    {
                        cm.foundD = true;
                    }
                    if (thisFace4_1.c == cm.d && !cm.foundD)
                    {
                        cm.foundD = true;
                    }
                    if (thisFace4_1.d == cm.d && !cm.foundD)
                    {
                        cm.foundD = true;
                    }
                }
                // A match needs all four carried indices to have been seen.
                var ctA = newL.Find(lst => lst.a > -1 && lst.foundA);
                var ctB = newL.Find(lst => lst.b > -1 && lst.foundB);
                var ctC = newL.Find(lst => lst.c > -1 && lst.foundC);
                var ctD = newL.Find(lst => lst.d > -1 && lst.foundD);
                return ctA != null && ctB != null && ctC != null && ctD != null;
            }

            public void addDouble(Face4 thisFace4)
            {
                thisFace4_2 = thisFace4;
            }
        }

        // iFace3 comparator
        public class Face3Comparer
        {
            // Variables
            public bool foundA = false;
            public bool foundB = false;
            public bool foundC = false;
            /// <summary>
            /// -1 marks an index this comparer does not carry; IsEquiv fills exactly one of a, b
            /// and c.
            /// </summary>
            public int a = -1;
            public int b = -1;
            public int c = -1;
        }
        // iFace4 comparator
        public class Face4Comparer
        {
            // Variables
            public bool foundA = false;
            public bool foundB = false;
            public bool foundC = false;
            public bool foundD = false;
            /// <summary>
            /// -1 marks an index this comparer does not carry; IsEquiv fills exactly one of a, b, c
            /// and d.
            /// </summary>
            public int a = -1;
            public int b = -1;
            public int c = -1;
            public int d = -1;
        }
    }
}
