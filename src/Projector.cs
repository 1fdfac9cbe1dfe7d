/*
 * Turns a scene graph into screen-space drawing on a WPF container. projectRenderImmediate is the
 * entry point: it refreshes world matrices, builds the camera's view-projection matrix and
 * frustum, and calls projectGraph. projectGraph walks the tree through projectObject and collects
 * visible lights, sprites and depth-tagged objects into one reused RenderData. The collected
 * objects are then split into ranges that run in parallel. Each range transforms mesh faces and
 * line segments into screen space, culls and clips them, draws them through its own
 * CanvasRenderer, and merges that renderer's output into RenderData under a mutex. The shared
 * _viewProjectionMatrix must hold the camera's matrix before projectObject runs, because each
 * object's depth is taken through it.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace Vector_Functions_3D
{
    public class Projector
    {
        /// <summary>
        /// Scratch vector that projectObject reuses for each object's world position while
        /// computing that object's depth; its contents only mean something right after that step.
        /// </summary>
        public Vector3 _vector3 = null;
        public Vector4 _vector4 = null;
        /// <summary>
        /// Rebuilt from the view-projection matrix at the start of each projectRenderImmediate;
        /// projectObject tests meshes and lines against it unless they opt out of culling.
        /// </summary>
        public Frustum _frustum = null;
        /// <summary>
        /// Shared view-projection matrix. projectRenderImmediate sets it to projection times
        /// inverse camera world before the scene walk, and projectObject and every render range
        /// read it. projectVector and unprojectVector overwrite it, so calling them during a render
        /// pass changes the matrix that pass uses.
        /// </summary>
        public Matrix4 _viewProjectionMatrix = new Matrix4();
        #region fields
        public int _objectPoolLength = 0;
        public int _vertexPoolLength = 0;
        public int _face3PoolLength = 0;
        public int _face4PoolLength = 0;
        public int _linePoolLength = 0;
        public int _particlePoolLength = 0;

        public int _objectCount = 0;
        public int _face3Count = 0;
        public int _face4Count = 0;
        public int _lineCount = 0;
        public int _particleCount = 0;

        public List<RenderableObject> _objectPool = null;
        public List<RenderableFace3> _face3Pool = null;
        public List<RenderableFace4> _face4Pool = null;
        public List<RenderableLine> _linePool = null;
        public List<RenderableParticle> _particlePool = null;

        /// <summary>
        /// The one RenderData instance that projectGraph and projectRenderImmediate clear, fill and
        /// return. Callers get this same object back each time, so a result held across calls is
        /// reset by the next call.
        /// </summary>
        public RenderData _renderData = null;
        /// <summary>
        /// Holds the RenderableObject that projectObject built last. Every recorded entry is a
        /// fresh instance, so overwriting this field does not disturb entries already stored.
        /// </summary>
        public RenderableObject _object = null;
        public RenderableParticle _particle = null;
        public Object[] _face3VertexNormals = null;

        /// <summary>
        /// When set, the render pass converts the mouse position into the local coordinates of any
        /// line whose material is named "pd".
        /// </summary>
        public Boolean MouseAsControl = false;
        /// <summary>
        /// One-shot request: the render pass that handles a "pd" line with MouseAsControl set moves
        /// the drawing pointer once, then clears this flag and currZ.
        /// </summary>
        public Boolean ChangeDrawingPointer = false;
        /// <summary>
        /// Handed to every CanvasRenderer created for a render range.
        /// </summary>
        public Object3D drawing_pointer = null;
        /// <summary>
        /// Mouse position in canvas pixels. The render pass turns it into an offset in normalized
        /// units against _canvasWidthHalf and _canvasHeightHalf.
        /// </summary>
        public Double mousePosX = 0;
        public Double mousePosY = 0;
        /// <summary>
        /// Depth passed along with the pointer displacement and reset to 0 once it has been used.
        /// </summary>
        public Double currZ = 0;
        /// <summary>
        /// Half canvas size used only to convert the mouse position; face and line vertices are
        /// scaled with each CanvasRenderer's own half sizes instead.
        /// </summary>
        public Double _canvasWidthHalf = 0;
        public Double _canvasHeightHalf = 0;
        /// <summary>
        /// Receives the pointer displacement computed from the mouse on a "pd" line.
        /// </summary>
        public Controls3D world_controls = null;
        /// <summary>
        /// Supplies the WPF container and scene size for every CanvasRenderer, and the values for
        /// the start point label.
        /// </summary>
        public World3D world_3d = null;

        public Double concileX = 0;
        public Double concileY = 0;
        public Double concileZ = 0;

        public Int32 SubChildrenCalls = 0;
        /// <summary>
        /// Serializes the appends from parallel render ranges into the shared RenderData lists.
        /// </summary>
        Mutex mergeMutex = new Mutex();

        /// <summary>
        /// Together with world_3d.ACOnTarget, decides whether each canvas context receives the
        /// rounded start point text or an empty string.
        /// </summary>
        public Boolean ShowACStartPoint = true;

        public Boolean ShowLinesPolygonsCoordinates = false;

        /// <summary>
        /// Mouse pointer position in 3D, copied into every canvas context at the start of each
        /// render range.
        /// </summary>
        public double pointerX = 0;
        public double pointerY = 0;
        public double pointerZ = 0;
        #endregion

        /// <summary>
        /// Allocates the scratch objects, pools and the reused RenderData so that the projection
        /// methods start with no null fields. world_3d and world_controls are not set here; without
        /// world_3d each render range fails in its setup and draws nothing.
        /// </summary>
        public Projector()
        {
            _vector3 = new Vector3();
            _vector4 = new Vector4();

            _frustum = new Frustum();
            _viewProjectionMatrix = new Matrix4();

            _objectPool = new List<RenderableObject>();
            _face3Pool = new List<RenderableFace3>();
            _face4Pool = new List<RenderableFace4>();

            _linePool = new List<RenderableLine>();

            _particlePool = new List<RenderableParticle>();

            _renderData = new RenderData();
            _object = new RenderableObject();
            _particle = new RenderableParticle();
            _face3VertexNormals = new Object[0];
        }
        #region projection
        /// <summary>
        /// Transforms vector in place by projection × inverse camera world and returns the same
        /// instance. It refreshes camera.matrixWorldInverse from camera.matrixWorld but does not
        /// update matrixWorld itself, so that matrix must already be current. The product is left
        /// in _viewProjectionMatrix, replacing what a render pass put there.
        /// </summary>
        public Vector3 projectVector(Vector3 vector, Camera camera)
        {
            camera.matrixWorldInverse.getInverse(camera.matrixWorld);
            _viewProjectionMatrix.multiply(camera.projectionMatrix, camera.matrixWorldInverse);
            _viewProjectionMatrix.multiplyVector3(vector);

            return vector;
        }

        /// <summary>
        /// Reverse of projectVector: maps vector in place by camera world × inverse projection and
        /// returns the same instance. It recomputes camera.projectionMatrixInverse on every call
        /// and also overwrites _viewProjectionMatrix with this product.
        /// </summary>
        public Vector3 unprojectVector(Vector3 vector, Camera camera)
        {
            camera.projectionMatrixInverse.getInverse(camera.projectionMatrix);
            _viewProjectionMatrix.multiply(camera.matrixWorld, camera.projectionMatrixInverse);
            _viewProjectionMatrix.multiplyVector3(vector);

            return vector;
        }

        public Ray pickingRay(Vector3 vector, Camera camera)
        {
            // this function takes a vector in world space and returns a ray from the camera
            // to that vector in world in world coordinates
            // -1 and +1 are the near and far planes in projected z.
            vector.z = -1;

            // The far point takes the screen x and y before the unproject calls below, because
            // unprojecting vector rewrites its x and y in place.
            Vector3 end = new Vector3(vector.x, vector.y, 1);

            unprojectVector(vector, camera);
            unprojectVector(end, camera);

            // subSelf and normalize both change end in place, turning it into the unit direction
            // from the near point to the far point; vector stays as the ray origin.
            end.subSelf(vector).normalize();

            return new Ray(vector, end);
        }

        /// <summary>
        /// Walks parent's children depth first and records each visible one in _renderData by exact
        /// runtime type; GetType equality means subclasses of Light, Mesh, Line, Sprite or Particle
        /// fall into the last branch. Lights go to lights, meshes and lines that pass or skip the
        /// frustum test go to objects, sprites and particles go to sprites with no frustum test,
        /// and other nodes go to objects. parent itself is never recorded, only its descendants.
        /// </summary>
        public void projectObject(Object3D parent)
        {


            // Each child has its own try. An exception skips only that node and its subtree, and
            // the loop carries on with its siblings.
            #region Skip loop
            for (int i = 0; i < parent.children.Length; i++)
            {
                try
                {
                    var object_loop = parent.children[i];

                    if (object_loop.GetType() == typeof(Light))
                    {
                        Light light = (Light)object_loop;

                        if (light.visible == false)
                            continue;
                        else
                        {
                            // lights is a fixed array, so each light copies it into a list,
                            // appends and converts back; n lights cost n copies.
                            var lights = new List<Light>(this._renderData.lights);
                            lights.Add(light);
                            this._renderData.lights = lights.ToArray();
                        }
                    }
                    else if (object_loop.GetType() == typeof(Mesh) || object_loop.GetType() == typeof(Line))
                    {
                        // lines whose material is named "pd" are always projected
                        Material material_test = new LineBasicMaterial();
                        // The temporary material only carries a marker. A Mesh always keeps "np"
                        // and so always faces the frustum test below.
                        material_test.name = "np";
                        if (object_loop.GetType() == typeof(Line))
                        {
                            Line line_object = (Line)object_loop;
                            if (line_object.material.name != null && line_object.material.name == "pd")
                                material_test.name = "pd";
                        }

                        // continue also skips the child recursion at the end of the loop body, so
                        // an invisible node hides its whole subtree even when children are
                        // visible.
                        if (object_loop.visible == false)
                            continue;
                        else if (object_loop.frustumCulled == false || _frustum.contains(object_loop) || material_test.name == "pd")
                        {
                            this._object = new RenderableObject();
                            this._object.Object = object_loop;
                            // renderDepth, when set, replaces the computed depth. Otherwise the
                            // world position goes through _viewProjectionMatrix, and its projected
                            // z becomes the key that projectGraph sorts on.
                            if (object_loop.renderDepth.HasValue)
                                this._object.z = (double)object_loop.renderDepth;
                            else
                            {
                                this._vector3.copy(object_loop.matrixWorld.getPosition());
                                this._viewProjectionMatrix.multiplyVector3(this._vector3);
                                this._object.z = this._vector3.z;
                            }
                            this._renderData.objects.Add(this._object);
                        }
                    }
                    else if (object_loop.GetType() == typeof(Sprite) || object_loop.GetType() == typeof(Particle))
                    {
                        // Sprites and particles skip the frustum test. They are appended to the
                        // sprites array, which is copied on each addition like lights.
                        if (object_loop.visible == false)
                            continue;
                        else
                        {
                            this._object = new RenderableObject();
                            this._object.Object = object_loop;
                            if (object_loop.renderDepth.HasValue)
                                this._object.z = (double)object_loop.renderDepth;
                            else
                            {
                                this._vector3.copy(object_loop.matrixWorld.getPosition());
                                this._viewProjectionMatrix.multiplyVector3(this._vector3);
                                this._object.z = this._vector3.z;
                            }

                            var sprites = new List<Object>(_renderData.sprites);
                            sprites.Add(this._object);
                            this._renderData.sprites = sprites.ToArray();
                        }
                    }
                    else
                    {
                        // Any other visible node, including subclasses of the types above, is
                        // recorded in objects. The render pass draws only exact Mesh and Line
                        // types, so these entries are sorted but produce no drawing.
                        if (object_loop.visible == false)
                            continue;
                        else
                        {
                            this._object = new RenderableObject();
                            this._object.Object = object_loop;
                            if (object_loop.renderDepth.HasValue)
                                this._object.z = (double)object_loop.renderDepth;
                            else
                            {
                                this._vector3.copy(object_loop.matrixWorld.getPosition());
                                this._viewProjectionMatrix.multiplyVector3(this._vector3);
                                this._object.z = this._vector3.z;
                            }
                            this._renderData.objects.Add(this._object);
                        }
                    }

                    // project the children as well
                    if (object_loop.children.Length > 0)
                    {
                        // The recursion fills the same _renderData. An exception deeper in the
                        // subtree stops only that subtree; entries added before the failure stay
                        // recorded.
                        this.projectObject(object_loop);
                    }


                }
                catch (Exception)
                {
                }
            }
            #endregion
            

            

        }
        #endregion

        #region project
        /// <summary>
        /// Clears objects, sprites and lights, then walks root's descendants through projectObject.
        /// When sortObjects is true it orders objects by ascending z: z 0.9, 0.2, 0.5 come out as
        /// 0.2, 0.5, 0.9. OrderBy is stable, so ties keep walk order. The cast to Renderable means
        /// each recorded entry must be one. elements and overlays are not reset here, and the
        /// shared _renderData is returned rather than a copy.
        /// </summary>
        public RenderData projectGraph(Object3D root, Boolean sortObjects)
        {
            this._objectCount = 0;

            this._renderData.objects = new List<Object>();
            this._renderData.sprites = new Object[0];
            this._renderData.lights = new Light[0];

            projectObject(root);

            if (sortObjects == true)
                this._renderData.objects = this._renderData.objects.OrderBy(o => ((Renderable)o).z).ToList();

            return _renderData;
        }

        /// <summary>
        /// Full render pass. It clears the element and overlay lists, refreshes world matrices, and
        /// rebuilds _viewProjectionMatrix and _frustum from the camera. It then collects objects
        /// with projectGraph, draws them in parallel ranges and merges each range's output.
        /// sortElements orders the merged elements by descending z, and the same _renderData
        /// instance is returned.
        /// </summary>
        public RenderData projectRenderImmediate(Scene scene, Camera camera, Boolean sortObjects, Boolean sortElements)
        {
            this._renderData.elements = new List<Renderable>();
            this._renderData.overlayObjs = new List<Tuple<FormattedText, Point>>();
            this._renderData.overlayLines = new List<Tuple<System.Windows.Media.Pen, Point, Point>>();

            // Read once, then compared with each mesh vertex's projected z to decide that vertex's
            // visibility.
            var near = camera.near;
            var far = camera.far;
            scene.updateMatrixWorld();

            // Only a camera without a parent is updated here; for a camera with a parent this
            // method does not update its world matrix.
            if (camera.parent == null)
                camera.updateMatrixWorld();

            // Order matters: the inverse is refreshed before the product, and the frustum is built
            // from the product before projectGraph reads both.
            camera.matrixWorldInverse.getInverse(camera.matrixWorld);
            _viewProjectionMatrix.multiply(camera.projectionMatrix, camera.matrixWorldInverse);
            _frustum.setFromMatrix(_viewProjectionMatrix);

            // projectGraph returns this same instance, so the assignment keeps the element and
            // overlay lists that were just cleared.
            _renderData = projectGraph(scene, sortObjects);

            // Objects are projected and drawn in parallel, in ranges of 250 items per call.
            if (this._renderData.objects.Count > 0)
            {
                // Each range of up to 250 objects runs on its own task with its own CanvasRenderer
                // and local scratch, and reads _renderData.objects only. The per-task results are
                // merged under mergeMutex afterwards.
                Parallel.ForEach(Partitioner.Create(0, this._renderData.objects.Count, 250), range =>
                {
                    // An exception while projecting or drawing an object drops only that object
                    // (the try on the loop below); one in the setup or the merge drops the range.
                    try
                    {

                        // These counters and SubChildrenCalls are Projector fields shared by every
                        // range; each range sets them to 0 when it starts.
                        this._face3Count = 0;
                        this._face4Count = 0;
                        this._lineCount = 0;
                        this._particleCount = 0;

                        this.SubChildrenCalls = 0;

                        // Scratch for one object at a time, declared inside the task so ranges
                        // never share it.
                        Matrix4 objectMatrixWorld = null;
                        Matrix4 _objectMatrixNormal = null;

                        Geometry geometry = null;
                        Material[] geometryMaterials = null;
                        Vector3[] geometryVertices = null;
                        object[] geometryFaces = null;
                        object[][][] geometryFaceVertexUvs = null;

                        object[] uvs = null;
                        // Starts as the mesh material's side and is replaced by each face's own
                        // material side before that face is tested.
                        Material.Side? materialSide;

                        RenderableVertex v1 = null;

                        Material objectMaterial = null;
                        bool isFaceMaterial = false;

                        // winding of the current face on screen; decides whether the face is drawn
                        // and whether its normals are flipped
                        bool _winding = false;

                        Vector3[] _vn = null;
                        Vector4 _clipA = new Vector4();
                        Vector4 _clipB = new Vector4();

                        int _faceCount = 0;
                        // Cleared for each object, so index i holds the transformed copy of
                        // geometry vertex i. Face indices a, b, c, d and the line loop's
                        // _faceCount - 2 rely on this.
                        List<RenderableVertex> vertexPool = new List<RenderableVertex>();

                        // face currently built (RenderableFace3 or RenderableFace4)
                        object renderableFace = new object();

                        RenderableLine renderLine = new RenderableLine();
                        // Holds view-projection × line world matrix for the current line; its
                        // inverse is used for the mouse conversion.
                        Matrix4 lineMatrixWorld = new Matrix4();

                        // Each range draws into its own CanvasRenderer on world_3d.Container, so
                        // ranges share no drawing state. An exception here drops the whole range.
                        CanvasRenderer _canvas = new CanvasRenderer(new Parameter { 
                        wpfCanvas = world_3d.Container});

                        _canvas.drawing_pointer = drawing_pointer;

                        _canvas.setSize(world_3d.scene_width, world_3d.scene_height);
                        

                        // [INFO] 2014.17.04 - display coordinates of starting AC point in 3D mode
                        if (this.world_3d != null && this.world_3d.ACOnTarget && this.ShowACStartPoint)
                        {
                            // x and z are Axis_master's position minus the ACLine's first vertex;
                            // y is that vertex's y plus height_curr. Each value is rounded to one
                            // decimal and joined with commas. Example: 12.34, 5.06 and -3.25 give
                            // "12.3,5.1,-3.2", since Math.Round rounds halves to even.
                            var x_coord = this.world_3d.Axis_master.position.x - this.world_3d.ACLine.geometry.vertices[0].x;
                            var y_coord = this.world_3d.ACLine.geometry.vertices[0].y + this.world_3d.height_curr;
                            var z_coord = this.world_3d.Axis_master.position.z - this.world_3d.ACLine.geometry.vertices[0].z;

                            _canvas._context.ACPoint = Math.Round(x_coord, 1) + "," + Math.Round(y_coord, 1) + "," + Math.Round(z_coord, 1);
                        }
                        else
                            _canvas._context.ACPoint = "";

                        // [INFO] 2014.17.04 - show or hide lines-polygons coordinates board
                        if (this.ShowLinesPolygonsCoordinates == true)
                            _canvas._context.ShowLinesPolygonsCoordinates = true;
                        else
                            _canvas._context.ShowLinesPolygonsCoordinates = false;

                        // [INFO] 2014.17.04 - pass 3d mouse pointer coordinates for render zoom context
                        _canvas._context.pointerX = this.pointerX;
                        _canvas._context.pointerY = this.pointerY;
                        _canvas._context.pointerZ = this.pointerZ;

                        // range.Item1 is inclusive and Item2 exclusive. For 600 objects the
                        // partitioner yields 0–250, 250–500 and 500–600.
                        for (var v = range.Item1; v < range.Item2; v++) try
                        {
                            // Objects are only read here. The cast fails for any entry that is not
                            // a RenderableObject, and the per-object try absorbs that.
                            RenderableObject renderObject = (RenderableObject)_renderData.objects[v]; // 3D obj to 2D point drawing structure.
                            Object3D @object = (Object3D)renderObject.Object;// joint members of the drawing collection (including: container, primary shape, and shapes introduced on "show").

                            // [INFO] 2014.11.01 - fill the matrix with information of the coordinates of the object collection
                            objectMatrixWorld = @object.matrixWorld;

                            // _faceCount counts vertices pushed into vertexPool for this object,
                            // not faces; the line branch uses it to find the previous vertex.
                            _faceCount = 0;
                            vertexPool.Clear();

                            if (@object.GetType() == typeof(Mesh))
                            {

                                Mesh _mesh = (Mesh)(@object); // Deixa object com todos os metodos e propriedades de Mesh

                                geometry = _mesh.geometry;
                                geometryMaterials = _mesh.geometry.materials;
                                geometryVertices = geometry.vertices;

                                geometryFaces = geometry.faces;
                                geometryFaceVertexUvs = geometry.faceVertexUvs;

                                // mesh rotation matrix in the world scene
                                _objectMatrixNormal = _mesh.matrixRotationWorld.extractRotation(objectMatrixWorld);

                                // An exact MeshFaceMaterial makes each face pick its material from
                                // geometry.materials by its materialIndex.
                                if (_mesh.material.GetType() == typeof(MeshFaceMaterial))
                                    isFaceMaterial = true;
                                else
                                    isFaceMaterial = false;

                                materialSide = _mesh.material.side;

                                // Each vertex goes from local space to world space through the
                                // world matrix, then to clip space through multiplyVector4 with
                                // the view-projection.
                                for (int u = 0, uv1 = geometryVertices.Length; u < uv1; u++)
                                {
                                    // [INFO] 2014.11.01 - instances the object structure to handle the Vertices points
                                    v1 = new RenderableVertex();

                                    // [INFO] 2014.11.01 - insert the vertex instance created in the structure
                                    vertexPool.Add(v1);

                                    _faceCount++;
                                    v1.positionWorld.copy(geometryVertices[u]);
                                    objectMatrixWorld.multiplyVector3(v1.positionWorld); // assign now appointed object to actual position, rotation and size

                                    v1.positionScreen.copy(v1.positionWorld);
                                    _viewProjectionMatrix.multiplyVector4(v1.positionScreen);

                                    // The perspective divide applies to x and y only: clip (2, -1,
                                    // z, 4) becomes (0.5, -0.25). z keeps its undivided value for
                                    // the visibility test.
                                    v1.positionScreen.x /= v1.positionScreen.w;
                                    v1.positionScreen.y /= v1.positionScreen.w;

                                    // A vertex is visible only when its z lies strictly between
                                    // camera near and far, and a face is drawn only if all its
                                    // vertices pass.
                                    v1.visible = (v1.positionScreen.z > near) && (v1.positionScreen.z < far);
                                }

                                // presumeble based on the face type is_Face3 or is_Face4 (cube, cylinder, pyramid, sphere)
                                for (int f = 0, f1 = geometryFaces.Length; f < f1; f++)
                                {
                                    // A face that is neither exactly Face3 nor Face4 enters
                                    // neither branch below.
                                    Object geometryFace = geometryFaces[f]; // facing data portion sort of the mesh

                                    if (geometryFace.GetType() == typeof(Face3))
                                    {
                                        var geometryFace_ = (Face3)geometryFace;

                                        if (isFaceMaterial == true)
                                            objectMaterial = geometryMaterials[geometryFace_.materialIndex];
                                        else
                                            objectMaterial = _mesh.material;

                                        // A face whose material resolves to null is skipped.
                                        if (objectMaterial == null) continue;

                                        materialSide = objectMaterial.side;

                                        // The pool entry for a vertex index is shared by every
                                        // face that uses that index, so its vertexCoordinate is
                                        // set again for each face.
                                        v1 = vertexPool[geometryFace_.a];
                                        RenderableVertex v2 = vertexPool[geometryFace_.b];
                                        RenderableVertex v3 = vertexPool[geometryFace_.c];

                                        // [INFO] 2014.11.01 - get vertex coordinate from in order in the mesh created
                                        v1.vertexCoordinate = _mesh.geometry.vertices[geometryFace_.a].vcoordinate;
                                        v2.vertexCoordinate = _mesh.geometry.vertices[geometryFace_.b].vcoordinate;
                                        v3.vertexCoordinate = _mesh.geometry.vertices[geometryFace_.c].vcoordinate;
                                        // [/INFO]
                                        if (v1.visible == true && v2.visible == true && v3.visible == true)
                                        {
                                            // Sign of the 2D cross product of (v3 − v1) and (v2 −
                                            // v1). Example: v1 (0,0), v2 (1,0), v3 (0,1) gives 0·0
                                            // − 1·1 = −1 < 0, so _winding is true for that order.
                                            _winding = (v3.positionScreen.x - v1.positionScreen.x) * (v2.positionScreen.y - v1.positionScreen.y) -
                                                (v3.positionScreen.y - v1.positionScreen.y) * (v2.positionScreen.x - v1.positionScreen.x) < 0;

                                            // DoubleSide draws every face, FrontSide draws when
                                            // _winding is true and BackSide when it is false. A
                                            // rejected face leaves before any normal or uv work.
                                            if (materialSide == Material.Side.DoubleSide || _winding == (materialSide == Material.Side.FrontSide))
                                            {
                                                renderableFace = new RenderableFace3();
                                                var face3 = (RenderableFace3)renderableFace;

                                                face3.v1.copy(v1);
                                                face3.v2.copy(v2);
                                                face3.v3.copy(v3);
                                            }
                                            else
                                            {
                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            continue;
                                        }
                                    }
                                    else if (geometryFace.GetType() == typeof(Face4))
                                    {
                                        var geometryFace_ = (Face4)geometryFace;

                                        if (isFaceMaterial == true)
                                            objectMaterial = geometryMaterials[geometryFace_.materialIndex];
                                        else
                                            objectMaterial = _mesh.material;

                                        if (objectMaterial == null) continue;

                                        materialSide = objectMaterial.side;

                                        v1 = vertexPool[geometryFace_.a];
                                        RenderableVertex v2 = vertexPool[geometryFace_.b];
                                        RenderableVertex v3 = vertexPool[geometryFace_.c];
                                        RenderableVertex v4 = vertexPool[geometryFace_.d];

                                        // [INFO] 2014.11.01 - get vertex coordinate from in order in the mesh created
                                        v1.vertexCoordinate = _mesh.geometry.vertices[geometryFace_.a].vcoordinate;
                                        v2.vertexCoordinate = _mesh.geometry.vertices[geometryFace_.b].vcoordinate;
                                        v3.vertexCoordinate = _mesh.geometry.vertices[geometryFace_.c].vcoordinate;
                                        v4.vertexCoordinate = _mesh.geometry.vertices[geometryFace_.d].vcoordinate;
                                        // [/INFO]
                                        if (v1.visible == true && v2.visible && v3.visible && v4.visible)
                                        {
                                            // A quad counts as wound when either triangle (v1, v2,
                                            // v4) or (v3, v4, v2) has a negative cross product, so
                                            // one flipped triangle is enough.
                                            _winding = (v4.positionScreen.x - v1.positionScreen.x) * (v2.positionScreen.y - v1.positionScreen.y) -
                                                (v4.positionScreen.y - v1.positionScreen.y) * (v2.positionScreen.x - v1.positionScreen.x) < 0 ||
                                                (v2.positionScreen.x - v3.positionScreen.x) * (v4.positionScreen.y - v3.positionScreen.y) -
                                                (v2.positionScreen.y - v3.positionScreen.y) * (v4.positionScreen.x - v3.positionScreen.x) < 0;

                                            if (materialSide == Material.Side.DoubleSide || _winding == (materialSide == Material.Side.FrontSide))
                                            {
                                                renderableFace = new RenderableFace4();
                                                var face4 = (RenderableFace4)renderableFace;

                                                face4.v1.copy(v1);
                                                face4.v2.copy(v2);
                                                face4.v3.copy(v3);
                                                face4.v4.copy(v4);
                                            }
                                            else
                                            {
                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            continue;
                                        }
                                    }


                                    // renderableFace holds whichever face was built just
                                    // above; its runtime type selects the branch.
                                    if (renderableFace.GetType() == typeof(RenderableFace3))
                                    {
                                        // Reaching here means this loop pass just built
                                        // renderableFace from a Face3, because each face that is
                                        // not drawn leaves through continue.
                                        var geometryFace_ = (Face3)geometryFace;
                                        var face = (RenderableFace3)renderableFace;

                                        face.normalWorld.copy(geometryFace_.normal);

                                        // A face reaches this point with _winding false only
                                        // when it is back-sided or double-sided and seen from
                                        // behind; its normals are flipped to face the viewer.
                                        if (_winding == false && (materialSide == Material.Side.BackSide ||
                                            materialSide == Material.Side.DoubleSide))
                                            face.normalWorld.negate();

                                        // The normal is turned by the rotation-only matrix. The
                                        // centroid below goes through the full world matrix and
                                        // then the view-projection.
                                        _objectMatrixNormal.multiplyVector3(face.normalWorld);

                                        face.centroidWorld.copy(geometryFace_.centroid);
                                        objectMatrixWorld.multiplyVector3(face.centroidWorld);

                                        face.centroidScreen.copy(face.centroidWorld);

                                        // centroid in screen space
                                        _viewProjectionMatrix.multiplyVector3(face.centroidScreen);

                                        _vn = geometryFace_.vertexNormals;

                                        // face.vertexNormalsWorld must already hold at least as
                                        // many vectors as the source face has vertex normals. They
                                        // are filled in place, and vertexNormalsLength records how
                                        // many are valid.
                                        for (int n = 0, n3 = _vn.Length; n < n3; n++)
                                        {
                                            var normalWorld = face.vertexNormalsWorld[n];
                                            normalWorld.copy(_vn[n]);
                                            if (_winding == false && (materialSide == Material.Side.BackSide ||
                                                materialSide == Material.Side.DoubleSide))
                                                normalWorld.negate();

                                            _objectMatrixNormal.multiplyVector3(normalWorld);
                                        }

                                        face.vertexNormalsLength = _vn.Length;

                                        // geometryFaceVertexUvs[c][f] is layer c's uv list for
                                        // face f, and a null list skips that layer. Each uv
                                        // rebuilds the arrays: for layer 0 with uvs a, b, c, the
                                        // slot is created as [null], then becomes [a], [a, b] and
                                        // [a, b, c].
                                        for (int c = 0, c1 = geometryFaceVertexUvs.Length; c < c1; c++)
                                        {
                                            uvs = geometryFaceVertexUvs[c][f];

                                            if (uvs == null) continue;

                                            for (int u = 0, u1 = uvs.Length; u < u1; u++)
                                            {
                                                var current_structure = new List<object[]>(face.uvs);
                                                List<object> current_structure_part = null;

                                                // add a slot for this uv layer when it is missing
                                                if (current_structure.Count == c)
                                                {
                                                    current_structure.Add(new object[1]);
                                                }

                                                // A slot whose first entry is null is the
                                                // placeholder just added, so it starts empty instead
                                                // of keeping the null.
                                                if (current_structure[c][0] == null)
                                                    current_structure_part = new List<object>();
                                                else
                                                    current_structure_part = new List<object>(current_structure[c]);

                                                current_structure_part.Add(uvs[u]);

                                                current_structure[c] = current_structure_part.ToArray();
                                                face.uvs = current_structure.ToArray();
                                            }
                                        }

                                        face.material = objectMaterial;
                                        // The face's sort key is its projected centroid z, which
                                        // the final descending sort of elements uses.
                                        face.z = face.centroidScreen.z;

                                        // [INFO] 2014.18.12 - Optimization - direct method access for 3d vertex visualization
                                        _canvas._v1 = face.v1;
                                        _canvas._v2 = face.v2;
                                        _canvas._v3 = face.v3;

                                        // Turns normalized coordinates into pixel offsets from the
                                        // canvas centre: x 0.5 on a half-width of 400 becomes 200.
                                        _canvas._v1.positionScreen.x *= _canvas._canvasWidthHalf;
                                        _canvas._v1.positionScreen.y *= _canvas._canvasHeightHalf;
                                        _canvas._v2.positionScreen.x *= _canvas._canvasWidthHalf;
                                        _canvas._v2.positionScreen.y *= _canvas._canvasHeightHalf;
                                        _canvas._v3.positionScreen.x *= _canvas._canvasWidthHalf;
                                        _canvas._v3.positionScreen.y *= _canvas._canvasHeightHalf;

                                        // With overdraw, each edge pair is passed to expand before
                                        // the bounding box is built, so the box is built from the
                                        // expanded points.
                                        if (objectMaterial.overdraw == true)
                                        {
                                            // [INFO] 2014.18.12 - Optimization - direct method access for 3D drawning
                                            _canvas.expand(_canvas._v1.positionScreen, _canvas._v2.positionScreen);
                                            _canvas.expand(_canvas._v2.positionScreen, _canvas._v3.positionScreen);
                                            _canvas.expand(_canvas._v3.positionScreen, _canvas._v1.positionScreen);
                                        }

                                        // [INFO] 2014.18.12 - Optimization - direct method access for UI display on 3d object
                                        _canvas._bboxRect.empty();
                                        _canvas._bboxRect.add3Points(_canvas._v1.positionScreen.x, _canvas._v1.positionScreen.y,
                                            _canvas._v2.positionScreen.x, _canvas._v2.positionScreen.y,
                                            _canvas._v3.positionScreen.x, _canvas._v3.positionScreen.y);

                                        if (_canvas._clipRect.intersects(_canvas._bboxRect))
                                        {
                                            // [INFO] 2014.18.12 - Optimization - direct method access for render 3d object
                                            _canvas.renderFace3(_canvas._v1, _canvas._v2, _canvas._v3, 0, 1, 2, face, objectMaterial, scene);
                                        }
                                    }
                                    else if (renderableFace.GetType() == typeof(RenderableFace4))
                                    {
                                        // The quad follows the same normal, centroid, uv and
                                        // scaling steps as the triangle branch.
                                        var geometryFace_ = (Face4)geometryFace;
                                        var face = (RenderableFace4)renderableFace;

                                        face.normalWorld.copy(geometryFace_.normal);

                                        if (_winding == false && (materialSide == Material.Side.BackSide ||
                                            materialSide == Material.Side.DoubleSide))
                                            face.normalWorld.negate();

                                        _objectMatrixNormal.multiplyVector3(face.normalWorld);

                                        face.centroidWorld.copy(geometryFace_.centroid);
                                        objectMatrixWorld.multiplyVector3(face.centroidWorld);

                                        face.centroidScreen.copy(face.centroidWorld);

                                        // centroid in screen space
                                        _viewProjectionMatrix.multiplyVector3(face.centroidScreen);

                                        _vn = geometryFace_.vertexNormals;

                                        for (int n = 0, n3 = _vn.Length; n < n3; n++)
                                        {
                                            var normalWorld = face.vertexNormalsWorld[n];
                                            normalWorld.copy(_vn[n]);
                                            if (_winding == false && (materialSide == Material.Side.BackSide ||
                                                materialSide == Material.Side.DoubleSide))
                                                normalWorld.negate();

                                            _objectMatrixNormal.multiplyVector3(normalWorld);
                                        }

                                        face.vertexNormalsLength = _vn.Length;

                                        for (int c = 0, c1 = geometryFaceVertexUvs.Length; c < c1; c++)
                                        {
                                            uvs = geometryFaceVertexUvs[c][f];

                                            if (uvs == null) continue;

                                            for (int u = 0, u1 = uvs.Length; u < u1; u++)
                                            {
                                                var current_structure = new List<object[]>(face.uvs);
                                                List<object> current_structure_part = null;

                                                // add a slot for this uv layer when it is missing
                                                if (current_structure.Count == c)
                                                {
                                                    current_structure.Add(new object[1]);
                                                }

                                                if (current_structure[c][0] == null)
                                                    current_structure_part = new List<object>();
                                                else
                                                    current_structure_part = new List<object>(current_structure[c]);

                                                current_structure_part.Add(uvs[u]);

                                                current_structure[c] = current_structure_part.ToArray();
                                                face.uvs = current_structure.ToArray();
                                            }
                                        }

                                        face.material = objectMaterial;
                                        face.z = face.centroidScreen.z;

                                        // [INFO] 2014.18.12 - Optimization - direct method access for 3d vertex visualization
                                        _canvas._v1 = face.v1;
                                        _canvas._v2 = face.v2;
                                        _canvas._v3 = face.v3;
                                        _canvas._v4 = face.v4;

                                        _canvas._v1.positionScreen.x *= _canvas._canvasWidthHalf;
                                        _canvas._v1.positionScreen.y *= _canvas._canvasHeightHalf;
                                        _canvas._v2.positionScreen.x *= _canvas._canvasWidthHalf;
                                        _canvas._v2.positionScreen.y *= _canvas._canvasHeightHalf;
                                        _canvas._v3.positionScreen.x *= _canvas._canvasWidthHalf;
                                        _canvas._v3.positionScreen.y *= _canvas._canvasHeightHalf;
                                        _canvas._v4.positionScreen.x *= _canvas._canvasWidthHalf;
                                        _canvas._v4.positionScreen.y *= _canvas._canvasHeightHalf;

                                        // _v5 and _v6 copy the scaled v2 and v4 before overdraw.
                                        // The expand calls on the v3 side use these copies instead
                                        // of v2 and v4.
                                        _canvas._v5.positionScreen.copy(_canvas._v2.positionScreen);
                                        _canvas._v6.positionScreen.copy(_canvas._v4.positionScreen);

                                        if (objectMaterial.overdraw == true)
                                        {
                                            _canvas.expand(_canvas._v1.positionScreen, _canvas._v2.positionScreen);
                                            _canvas.expand(_canvas._v2.positionScreen, _canvas._v4.positionScreen);
                                            _canvas.expand(_canvas._v4.positionScreen, _canvas._v1.positionScreen);
                                            _canvas.expand(_canvas._v3.positionScreen, _canvas._v5.positionScreen);
                                            _canvas.expand(_canvas._v3.positionScreen, _canvas._v6.positionScreen);

                                        }

                                        // [INFO] 2014.18.12 - Optimization - direct method access for UI display on 3d object
                                        _canvas._bboxRect.empty();
                                        // The quad's box is built from four single points rather
                                        // than the three-point call used for triangles.
                                        _canvas._bboxRect.addPoint(_canvas._v1.positionScreen.x, _canvas._v1.positionScreen.y);
                                        _canvas._bboxRect.addPoint(_canvas._v2.positionScreen.x, _canvas._v2.positionScreen.y);
                                        _canvas._bboxRect.addPoint(_canvas._v3.positionScreen.x, _canvas._v3.positionScreen.y);
                                        _canvas._bboxRect.addPoint(_canvas._v4.positionScreen.x, _canvas._v4.positionScreen.y);

                                        if (_canvas._clipRect.intersects(_canvas._bboxRect))
                                        {
                                            // renderFace4 also receives the two copies, and runs
                                            // only when the quad's box meets the clip rectangle.
                                            _canvas.renderFace4(_canvas._v1, _canvas._v2,
                                                _canvas._v3, _canvas._v4, _canvas._v5, _canvas._v6, face, objectMaterial, scene);
                                        }
                                    }
                                }
                            }
                            else if (@object.GetType() == typeof(Line))
                            {
                                Line _line = (Line)@object;

                                // Lines go from local space to clip space with one combined
                                // matrix. Unlike mesh vertices they get no near/far visibility
                                // flag, and the divide by w waits until after clipping.
                                lineMatrixWorld.multiply(_viewProjectionMatrix, objectMatrixWorld);

                                geometryVertices = _line.geometry.vertices;

                                v1 = new RenderableVertex();
                                vertexPool.Add(v1);
                                _faceCount++;
                                // The first vertex seeds the pool; each later vertex can then
                                // close a segment with the one before it.
                                v1.positionScreen.copy(geometryVertices[0]); // * insert vertex coordinates in the container for renderization.

                                // [INFO] 2014.11.01 - get vertex coordinate from in order in the mesh created
                                v1.vertexName = geometryVertices[0].vname;
                                v1.vertexCoordinate = geometryVertices[0].vcoordinate;
                                lineMatrixWorld.multiplyVector4(v1.positionScreen); // * reposition vertex according to the 3D operation.

                                // lineType 1 makes a strip, joining each vertex to the previous
                                // one; 2, for LinePieces, makes separate pairs.
                                int lineType = 1;

                                if (_line.type == Line.Type.LinePieces)
                                    lineType = 2;
                                else
                                    lineType = 1;

                                var vertexLabel = 1;

                                // [INFO] 2014.11.01 - routine to render each line segment of the object
                                for (int vi = 1, vi2 = geometryVertices.Length; vi < vi2; vi++)
                                {
                                    v1 = new RenderableVertex();

                                    vertexPool.Add(v1);
                                    _faceCount++;

                                    v1.positionScreen.copy(geometryVertices[vi]); // * insert vertex coordinates in the container for renderization.

                                    // [INFO] 2014.11.01 - get vertex coordinate from in order in the mesh created
                                    v1.vertexName = geometryVertices[vi].vname;
                                    v1.vertexCoordinate = geometryVertices[vi].vcoordinate;

                                    lineMatrixWorld.multiplyVector4(v1.positionScreen); // * reposition vertex according to the 3D operation.

                                    // For lineType 2, vi 1 gives 2 % 2 = 0 and draws 0–1, vi 2
                                    // gives 1 and is skipped, and vi 3 draws 2–3. For lineType 1
                                    // the remainder is always 0.
                                    if ((vi + 1) % lineType > 0)
                                        continue;

                                    // _faceCount equals the pool size, so index _faceCount − 2 is
                                    // the vertex added just before v1.
                                    RenderableVertex v2 = vertexPool[_faceCount - 2];

                                    // Clipping works on copies, so the pool vertices keep their
                                    // unclipped clip-space values.
                                    _clipA.copy(v1.positionScreen);
                                    _clipB.copy(v2.positionScreen);

                                    // clipLine trims the copies to the near and far planes. A "pd"
                                    // line is drawn even when clipLine rejects it, and then keeps
                                    // its unclipped ends.
                                    if (clipLine(_clipA, _clipB) == true || _line.material.name == "pd")
                                    {
                                        Vector4 _clipA_ = new Vector4();
                                        Vector4 _clipB_ = new Vector4();

                                        // Clip-space copies taken before the divide; _clipA_.w is
                                        // used below to take the mouse point back into clip space.
                                        _clipA_.copy(_clipA);
                                        _clipB_.copy(_clipB);

                                        // Divide by w into normalized coordinates: (2, 1, 0.5, 2)
                                        // becomes (1, 0.5, 0.25, 1).
                                        _clipA.multiplyScalar(1 / _clipA.w);
                                        _clipB.multiplyScalar(1 / _clipB.w);

                                        renderLine = new RenderableLine();

                                        renderLine.v1.positionScreen.copy(_clipA);
                                        renderLine.v2.positionScreen.copy(_clipB);

                                        // Labels count segments that pass the clip test. The first
                                        // such segment labels its ends 1 and 0, the next 2 and 1,
                                        // because vertexLabel grows only inside this branch.
                                        renderLine.v1.vertexLabel = vertexLabel;
                                        renderLine.v2.vertexLabel = vertexLabel - 1;

                                        // [INFO] 2014.11.01 - get vertex coordinate from in order in the mesh created
                                        renderLine.v1.vertexName = v1.vertexName;
                                        renderLine.v2.vertexName = v2.vertexName;
                                        renderLine.v1.vertexCoordinate = v1.vertexCoordinate;
                                        renderLine.v2.vertexCoordinate = v2.vertexCoordinate;
                                        // [/INFO]

                                        // [INFO] 2014.14.03 - 3D Vertex and Pointer mouse coordinate acquirement
                                        if (_line.material.name == "pd" && this.MouseAsControl == true)
                                        {
                                            Vector4 _clipA_1_ = new Vector4();
                                            _clipA_1_.copy(renderLine.v1.positionScreen);
                                            // Mouse pixels become a normalized offset, with y
                                            // flipped because screen y grows downward. Half-width
                                            // 400 and mouse x 600 give +0.5; half-height 300 and
                                            // mouse y 150 give +0.5.
                                            _clipA_1_.x += (mousePosX - _canvasWidthHalf) / _canvasWidthHalf;
                                            _clipA_1_.y += (mousePosY - _canvasHeightHalf) * -1.0 / _canvasHeightHalf;

                                            Vector4 _clipB_1_ = new Vector4();
                                            _clipB_1_.copy(renderLine.v2.positionScreen);
                                            _clipB_1_.x += (mousePosX - _canvasWidthHalf) / _canvasWidthHalf;
                                            _clipB_1_.y += (mousePosY - _canvasHeightHalf) * -1.0 / _canvasHeightHalf;

                                            // After the divide w is 1, so multiplying by the
                                            // original w restores clip space. The inverse of
                                            // lineMatrixWorld then brings the point back to the
                                            // line's local coordinates.
                                            _clipA_1_.multiplyScalar(_clipA_.w);

                                            Matrix4 _inversedMatrix = new Matrix4().getInverse(lineMatrixWorld);
                                            _inversedMatrix.multiplyVector4(_clipA_1_);

                                            if (this.ChangeDrawingPointer == true)
                                            {
                                                // Offsets from the line's first vertex, with x
                                                // negated and y not. The pointer moves once with
                                                // these and currZ, then the request flag and currZ
                                                // are cleared.
                                                double new_x = (_clipA_1_.x - geometryVertices[0].x) * -1.0;
                                                double new_y = (_clipA_1_.y - geometryVertices[0].y);

                                                this.world_controls.DisplacePointerI(new_x, new_y, currZ);
                                                this.ChangeDrawingPointer = false;
                                                currZ = 0;
                                            }
                                        }
                                        // [/INFO]

                                        vertexLabel++;
                                        // The segment's sort key is the larger of its two ends'
                                        // normalized z.
                                        renderLine.z = Math.Max(_clipA.z, _clipB.z);

                                        renderLine.material = _line.material;
                                        var lineMaterial = renderLine.material; // Line material check

                                        // A null or invisible material skips drawing, but
                                        // vertexLabel has already advanced for this segment.
                                        if (lineMaterial != null && lineMaterial.visible == true) // invisible material check
                                        {
                                            // [INFO] 2014.17.12 - Optimization - bbox rect clear repititions
                                            _canvas._bboxRect.empty();

                                            // [INFO] 2014.18.12 - Optimization - direct method access for 3D drawning RenderableLine
                                            RenderableVertex _v1 = renderLine.v1;
                                            RenderableVertex _v2 = renderLine.v2;
                                            // Scales normalized x and y into pixel offsets from
                                            // the centre, as for faces; this changes renderLine's
                                            // own vertices.
                                            _v1.positionScreen.x *= _canvas._canvasWidthHalf;
                                            _v1.positionScreen.y *= _canvas._canvasHeightHalf;
                                            _v2.positionScreen.x *= _canvas._canvasWidthHalf;
                                            _v2.positionScreen.y *= _canvas._canvasHeightHalf;

                                            _canvas._v1 = _v1;
                                            _canvas._v2 = _v2;

                                            // [INFO] 2014.18.12 - Optimization - direct method access for UI display on 3d object
                                            _canvas._bboxRect.addPoint(_v1.positionScreen.x, _v1.positionScreen.y);
                                            _canvas._bboxRect.addPoint(_v2.positionScreen.x, _v2.positionScreen.y);

                                            if (_canvas._clipRect.intersects(_canvas._bboxRect) == true)
                                            {
                                                // Drawn only when the segment's box meets the canvas
                                                // clip rectangle; the output joins this range's
                                                // canvas context.
                                                _canvas.renderLine(_v1, _v2, renderLine, lineMaterial, scene);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }

                        // List is not safe for concurrent writers, so every range appends its
                        // results only while holding mergeMutex.
                        mergeMutex.WaitOne();
                        // Ranges finish in any order, so the merged order of elements depends on
                        // scheduling until the optional sort below.
                        _renderData.elements.AddRange(_canvas._context.Renderables);

                        _renderData.overlayLines.AddRange(_canvas._context.overlayLines);
                        _renderData.overlayObjs.AddRange(_canvas._context.overlayObjs);

                        // Mutex ownership is per thread. The release runs on the thread that
                        // waited, because the lambda body is synchronous.
                        mergeMutex.ReleaseMutex();

                    }
                    catch (Exception)
                    {
                    }

                }); // Parallel
            }

            // Descending z puts the largest z first: 0.2, 0.9, 0.5 become 0.9, 0.5, 0.2. Without
            // sortElements the order is whatever the parallel merge produced.
            if (sortElements == true)
            {
                _renderData.elements = _renderData.elements.OrderByDescending(o => o.z).ToList();
            }


            return _renderData;
        }
        #endregion

        #region clip line
        // [INFO] 2014.01.25 - Copy from Three.JS - incorporated for required action
        public Boolean clipLine(Vector4 s1, Vector4 s2)
        {
            // alpha1 and alpha2 bound the kept part as fractions from s1 toward s2; 0 and 1 keep
            // the whole segment.
            double alpha1 = 0;
            double alpha2 = 1;
            // Calculate the boundary coordinate of each vertex for the near and far clip planes,
            // Z = -1 and Z = +1, respectively.
            var bc1near = s1.z + s1.w;
            var bc2near = s2.z + s2.w;
            var bc1far = -s1.z + s1.w;
            var bc2far = -s2.z + s2.w;

            // Near example: s1 (z −3, w 1) and s2 (z 0, w 1) give bc1near −2 and bc2near 1, so
            // alpha1 = −2 / (−2 − 1) = 2/3. Moving s1 two thirds toward s2 puts its z at −1, on
            // the near plane.
            if (bc1near >= 0 && bc2near >= 0 && bc1far >= 0 && bc2far >= 0)
                return true; // Both vertices lie entirely within all clip planes.
            else if ((bc1near < 0 && bc2near < 0) || (bc1far < 0 && bc2far < 0))
                return false; // Both vertices lie entirely outside one of the clip planes.
            else
            {
                // The line segment spans at least one clip plane.
                if (bc1near < 0)
                    // v1 lies outside the near plane, v2 inside
                    alpha1 = Math.Max(alpha1, bc1near / (bc1near - bc2near));
                else if (bc2near < 0)
                    // v2 lies outside the near plane, v1 inside
                    alpha2 = Math.Min(alpha2, bc1near / (bc1near - bc2near));

                // Far example: s1 (z 0, w 1) and s2 (z 3, w 1) give bc1far 1 and bc2far −2, so
                // alpha2 = 1 / (1 + 2) = 1/3.
                if (bc1far < 0)
                    // v1 lies outside the far plane, v2 inside
                    alpha1 = Math.Max(alpha1, bc1far / (bc1far - bc2far));
                else if (bc2far < 0)
                    // v2 lies outside the far plane, v1 inside
                    alpha2 = Math.Min(alpha2, bc1far / (bc1far - bc2far));

                if (alpha2 < alpha1)
                    // The line segment spans two boundaries, but is outside both of them.
                    // (This can't happen when we're only clipping against just near/far but good
                    //  to leave the check here for future usage if other clip planes are added.)
                    return false;
                else
                {
                    // Update the s1 and s2 vertices to match the clipped line segment
                    s1.lerpSelf(s2, alpha1);
                    // s1 is moved first, then s2 is moved toward s1 by 1 − alpha2. In the far
                    // example s1 is unmoved, and 2/3 takes s2 from z 3 to z 1. With alpha2 = 1
                    // this call leaves s2 as it was.
                    s2.lerpSelf(s1, 1 - alpha2);

                    return true;
                }
            }
        }
        #endregion

        /// <summary>
        /// Compares y's z with x's, so sorting with it puts larger z first. Example: z 5 against z 2
        /// returns -1, placing 5 first.
        /// </summary>
        public class PainterSort : IComparer
        {
            // the porpouse of this method is to show all
            // objects in a orderly fashion of properties declared from one object to another.
            // In this case only the Z axis is handled.
            public int Compare(object x, object y)
            {
                // Both arguments must be Renderable, or the cast throws.
                Renderable y_obj = (Renderable)y;
                Renderable x_obj = (Renderable)x;

                var result = 0;
                // Only the sign of y.z − x.z matters. If either z is NaN, both tests are false and
                // the pair counts as equal.
                if (y_obj.z - x_obj.z > 0)
                    result = 1;
                else if (y_obj.z - x_obj.z < 0) // object defined: BACK, perceived in the back of the screen
                    result = -1;
                else
                    result = 0;


                return result;

            }
        }

        /// <summary>
        /// Output of a projection pass. objects and sprites hold RenderableObject entries from the
        /// scene walk and lights the visible lights. elements, overlayObjs and overlayLines hold
        /// what the canvas renderers produced. The constructor leaves every collection empty rather
        /// than null.
        /// </summary>
        public class RenderData
        {
            public List<Object> objects;
            /// <summary>
            /// Arrays that projectObject grows by copying on each addition.
            /// </summary>
            public Object[] sprites;
            public Light[] lights;
            public List<Renderable> elements;

            public List<Tuple<FormattedText, Point>> overlayObjs;
            public List<Tuple<System.Windows.Media.Pen, Point, Point>> overlayLines;

            public RenderData()
            {
                this.objects = new List<object>();
                this.sprites = new Object[0];
                this.lights = new Light[0];
                this.elements = new List<Renderable>();

                this.overlayObjs = new List<Tuple<FormattedText, Point>>();
                this.overlayLines = new List<Tuple<System.Windows.Media.Pen, Point, Point>>();
            }
        }
    }
}
