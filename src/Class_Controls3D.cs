using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading;
using System.Windows.Forms;


namespace Vector_Functions_3D
{
    /// <summary>
    /// Every member reads or writes through world, so it must not be null after construction.
    /// </summary>
    public class Controls3D
    {
        public World3D world = null;

        /// <summary>
        /// Class 3D controls constructor for world objects
        /// </summary>
        public Controls3D(World3D thisWorld)
        {
            world = thisWorld;
            // Links both ways, so world code can reach these controls.
            thisWorld.theseControls = this;

            // With no renderer, only the world link is made; a renderer attached later does not
            // get these controls from this constructor.
            if (world.renderer != null)
            {
                world.renderer.world_controls = this;
                world.renderer.world_3d = thisWorld;
            }
        }

        //logical flags 
        public bool movingSideWays = false;
        /// <summary>
        /// Each flag keeps its worker loop running while true. Cancel methods and exceptions inside
        /// a tick clear it.
        /// </summary>
        public bool movingCamera = false;
        public bool movingUpOrDown = false;
        public bool movingVertically = false;
        public bool movingPointer = false;

        //function constants.
        public double callingConstant = 0;
        public double currentKey = 0;

        //function movement.
        public double moveSid = 0;// side
        /// <summary>
        /// Reset to 0 when the sideways loop stops; MoveSidewaysI starts a worker only while it is
        /// 0.
        /// </summary>
        public double moveSidCall = 0;
        /// <summary>
        /// Written whole into world.position_s on every camera tick; it is not added up here.
        /// </summary>
        public double moveDis = 0;
        /// <summary>
        /// 1 means forward; any other value, including 0 or -1, means backward.
        /// </summary>
        public double moveDir = 0;
        public double moveDirUpOrDown = 0;//at its axis
        /// <summary>
        /// Added to world.height_curr on every vertical tick.
        /// </summary>
        public double moveDirVertically = 0;
        public double moveCall = 0;
        public double moveVDir = 0;
        public double moveUpDownCall = 0;
        public double moveVerticalCall = 0;

        //Pointer functions and transformation 
        public double ptnX = 0;
        public double ptnY = 0;
        public double ptnZ = 0;
        /// <summary>
        /// The B fields hold the offsets most recently applied by DisplacePointerA.
        /// </summary>
        public double position_ptnX = 0; public double position_ptnXB = 0;
        public double position_ptnZ = 0; public double position_ptnZB = 0;
        public double position_ptnY = 0; public double position_ptnYB = 0;

        //BG workers 
        BackgroundWorker DisplaceBGWorker = new BackgroundWorker();
        /// <summary>
        /// Each start replaces the worker with a new instance, so every instance gets its DoWork
        /// handler exactly once.
        /// </summary>
        BackgroundWorker MoveSidewaysBGWorker = new BackgroundWorker();
        BackgroundWorker MoveUpOrDownBGWorker = new BackgroundWorker();
        BackgroundWorker MoveVerticallyBGWorker = new BackgroundWorker();

        /// <summary>
        /// Class 3DControls function events
        /// </summary>

        public void DisplaceCamera(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                try
                {
                    // Stop branch: one last UpdateView, then the worker ends. A failing tick
                    // clears movingCamera in the catch, so the next pass lands here.
                    if (!movingCamera)
                    {
                        moveCall = 0;
                        movingCamera = false;
                        world.UpdateView();
                        return;
                    }
                    else
                    {
                        if (moveDir == 1)
                            world.direction_f = true;
                        else
                            world.direction_b = true;

                        // The same moveDis is set again on every tick; holding the key repeats the
                        // step rather than growing it.
                        world.position_s = moveDis;
                        world.UpdateView();
                        // 60 ms per tick gives about 16 view updates a second.
                        Thread.Sleep(60);
                    }

                }
                catch { movingCamera = false; }
            }
        }
        public void DisplaceCameraI(double MoveDis, double Dir)
        {
            // A new request is ignored while a move is in progress, so changing distance or
            // direction needs CancelDisplaceCamera first.
            if (movingCamera == false)
            {
                // It is also ignored while the old worker is still running its final UpdateView,
                // because IsBusy stays true until the loop returns.
                if (DisplaceBGWorker.IsBusy != true)
                {
                    movingCamera = true;
                    moveDis = MoveDis;
                    moveDir = Dir;
                    if (moveCall == 0)
                    {
                        DisplaceBGWorker = new System.ComponentModel.BackgroundWorker();
                        DisplaceBGWorker.DoWork += new DoWorkEventHandler(this.DisplaceCamera);
                        DisplaceBGWorker.RunWorkerAsync();
                    }
                }
            }
        }
        public void CancelDisplaceCamera()
        {
            movingCamera = false;
            moveCall = 0;
        }


        /// <summary>
        /// Class 3DControls side movement
        /// </summary>

        public void MoveSideways(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                try
                {
                    if (!movingSideWays)
                    {
                        moveSidCall = 0;
                        world.UpdateView();
                        // A request made since the check above keeps this loop going.
                        if (!movingSideWays) return;
                    }
                    else
                    {
                        world.direction_s = true;
                        // position_x accumulates: a step of 0.5 held for 10 ticks, about 0.6 s,
                        // adds 5.
                        world.position_x = world.position_x + moveSid;
                        world.UpdateView();
                        Thread.Sleep(60);
                    }

                }
                catch { movingSideWays = false; }
            }
        }
        public void MoveSidewaysI(double MoveDir)
        {
            // The flag and step are set before the busy check, so a running worker uses the new
            // direction on its next tick instead of dropping the request.
            movingSideWays = true;
            moveSid = MoveDir;
            if (MoveSidewaysBGWorker.IsBusy != true)
            {
                if (moveSidCall == 0)
                {
                    MoveSidewaysBGWorker = new System.ComponentModel.BackgroundWorker();
                    MoveSidewaysBGWorker.DoWork += new DoWorkEventHandler(this.MoveSideways);
                    MoveSidewaysBGWorker.RunWorkerAsync();
                }
            }
        }
        public void CancelMoveSideways()
        {
            movingSideWays = false;
            moveSidCall = 0;
        }


        /// <summary>
        /// Class 3DControls up or down movement
        /// </summary>

        public void moveUpOrDownI(double movDir)
        {
            movingUpOrDown = true;
            moveDirUpOrDown = movDir;
            if (MoveUpOrDownBGWorker.IsBusy != true)
            {
                // There is no call-counter check here; only IsBusy decides whether a new worker
                // starts.
                MoveUpOrDownBGWorker = new System.ComponentModel.BackgroundWorker();
                MoveUpOrDownBGWorker.DoWork += new DoWorkEventHandler(this.moveUpOrDown);
                MoveUpOrDownBGWorker.RunWorkerAsync();
            }

        }
        public void moveUpOrDown(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                try
                {
                    if (!movingUpOrDown)
                    {
                        world.UpdateView();
                        moveUpDownCall = 0;
                        if (!movingUpOrDown) return;
                    }
                    else
                    {
                        //rotate camera
                        world.position_z = Math.Max(-180, Math.Min(180, world.position_z + moveDirUpOrDown));
                        // The position_z written just above is held to -180..180: at 175 with a
                        // step of 10 it becomes 180 and stays there while the key is held.
                        world.UpdateView();

                        Thread.Sleep(60);
                    }

                }
                catch { movingUpOrDown = false; }
            }
        }
        public void cancelMoveUpOrDown()
        {
            movingUpOrDown = false;
            moveUpDownCall = 0;
        }

        /// <summary>
        /// Class 3DControls vertical movement
        /// </summary>
        public void moveVerticallyI(double movVDir)
        {
            movingVertically = true;
            moveDirVertically = movVDir;
            if (MoveVerticallyBGWorker.IsBusy != true)
            {
                MoveVerticallyBGWorker = new System.ComponentModel.BackgroundWorker();
                MoveVerticallyBGWorker.DoWork += new DoWorkEventHandler(this.moveVertically);
                MoveVerticallyBGWorker.RunWorkerAsync();
            }
        }
        public void moveVertically(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                try
                {
                    if (!movingVertically)
                    {
                        world.UpdateView();
                        moveVerticalCall = 0;
                        if (!movingVertically) return;
                    }
                    else
                    {
                        // Clears the forward/back displacement shared with DisplaceCamera before
                        // each height step, so position_s is 0 while the height changes.
                        moveDis = 0;
                        moveDir = 0;
                        world.position_s = 0;
                        world.direction_v = true;
                        // Height accumulates by moveDirVertically per tick, with no bound.
                        world.height_curr = world.height_curr + moveDirVertically;

                        world.UpdateView();
                        Thread.Sleep(60);
                    }

                }
                catch { movingVertically = false; }
            }
        }
        public void cancelMoveVertically()
        {
            movingVertically = false;
            moveVerticalCall = 0;
        }

        /// <summary>
        /// Class 3DControls Pointer Displacement
        /// </summary>
        public double currZ = 0;
        /// <summary>
        /// When true, the next DisplacePointerIA* call stores reset values and clears it.
        /// </summary>
        public bool ResetPointerPos = false;
        public double prevDir = 0;
        public double accum = 0;
        /// <summary>
        /// 1 after a RepositionPointer call. The next DisplacePointer turns reconcileX/Y/Z into an
        /// offset and sets it to 2. At 2, every later DisplacePointer adds that offset. Nothing in
        /// this class sets it back.
        /// </summary>
        public double reconcile = 0;
        /// <summary>
        /// Holds a stored drawing_pointer coordinate after a reposition. After the first
        /// DisplacePointer it holds the offset from the new position to that stored one.
        /// </summary>
        public double reconcileX = 0;
        public double reconcileY = 0;
        public double reconcileZ = 0;
        public double reconcileXPrev = 0;
        public double reconcileYPrev = 0;
        public double reconcileZPrev = 0;

        /// <summary>
        /// Sets the drawing pointer's height to Y1 and finds the point on the pointer's line of
        /// sight closest to it. It moves world.pointer there, puts the mouse cursor over the
        /// target's projection and stores the result in the world's position_pointer_trans fields.
        /// </summary>
        public void RepositionPointerY(double Y1, double CanvasX, double CanvasY) {
            // The camera position is copied before anything moves, so every lookAt below faces the
            // same point.
            var camPosOld = world.camera.position.clone();
            // mix is not cloned. Vector3 is a reference type, so writing to mix moves
            // drawing_pointer itself.
            var mix = world.drawing_pointer.position ;

            mix.y = Y1 - world.height_curr;

            var pointer = world.pointer.position.clone();

            var pc = world.camera.position.clone();
            var CamDis3 = mix.z - pc.z;
            var CamDis2 = mix.y - pc.y;
            var CamDis1 = mix.x - pc.x;
            var assSide2PrevIntersect = Math.Sqrt(CamDis1 * CamDis1 + CamDis2 * CamDis2 + CamDis3 * CamDis3);

            var pcP0 = pointer.z - pc.z;
            var pcP1 = pointer.y - pc.y;
            var pcP2 = pointer.x - pc.x;
            var assSide2CURRIntersect = Math.Sqrt(pcP2 * pcP2 + pcP1 * pcP1 + pcP0 * pcP0);
            // Gap between the camera-to-target and camera-to-pointer distances. For example, 12
            // and 10 give 2.
            var assSidePrevCamDefOP = assSide2PrevIntersect - assSide2CURRIntersect;


            //reset pointer
            world.pointer.lookAt(camPosOld);
            // As a first estimate, the pointer is shifted along its own z axis, now facing the
            // camera, by minus the gap.
            world.pointer.translateZ(-assSidePrevCamDefOP);

            var pointerNear = world.pointer.position.clone();
            // The sign of the search step follows the sign of the gap; a gap of exactly 0 steps by
            // +0.01.
            var TRC = assSidePrevCamDefOP < 0 ? -0.01 : 0.01;

            var inc = 0.0;
            var boxPlacement = new List<ApproximationPoint>();

            Object3D posPla = new Object3D();
            posPla.position = pointerNear.clone();
            posPla.lookAt(camPosOld);
            // About 300 samples of 0.01, covering 3 units from the estimate. The loop runs at
            // least once, so the list is never empty.
            while (inc < 3)
            {
                posPla.translateZ(TRC);

                var pd3 = mix.z - posPla.position.z;
                var pd2 = mix.y - posPla.position.y;
                var pd1 = mix.x - posPla.position.x;
                var assd = Math.Sqrt(pd1 * pd1 + pd2 * pd2 + pd3 * pd3);


                boxPlacement.Add(new ApproximationPoint(posPla.position.clone(), assd));
                inc += 0.01;
            }
            // OrderBy is stable, so when two samples tie, the one found first wins.
            boxPlacement = boxPlacement.OrderBy(lst => lst.Distance).ToList<ApproximationPoint>();
            // The pointer lands on the closest sample, which can differ from the target by up to
            // half a step off the line, or more if the target lies beyond the 3-unit range.
            world.pointer.position = boxPlacement[0].Point;



            //RECONCILE
            this.reconcile = 1;
            // The drawing pointer's new position (mix was written into it) is kept for the next
            // DisplacePointer to reconcile against.
            this.reconcileX = world.drawing_pointer.position.x;
            this.reconcileY = world.drawing_pointer.position.y;
            this.reconcileZ = world.drawing_pointer.position.z;

            //2d positioning.
            Vector3 drawingPoint1 = mix.clone();
            var projection2d = new Matrix4();
            projection2d.multiply(world.camera.projectionMatrix, world.camera.matrixWorldInverse);
            // Transforms the target by the camera's projection times its inverse world matrix,
            // giving x and y that span -1..1 across the view.
            projection2d.multiplyVector3(drawingPoint1);

            // Maps -1..1 to pixels with y flipped. With an 800×600 scene, x = 0.5 gives 400 + 200
            // = 600, and y = 0.5 gives 300 - 150 = 150.
            var cursorX1 = world.scene_width / 2 + (drawingPoint1.x * (world.scene_width / 2));
            var cursorY1 = world.scene_height / 2 + ((drawingPoint1.y * (world.scene_height / 2)) * -1);
            // Cursor.Position takes screen coordinates, so CanvasX and CanvasY must be the canvas
            // origin on screen.
            Cursor.Position = new Point(cursorCoordinate(CanvasX + cursorX1), cursorCoordinate(CanvasY + cursorY1));

            // Stores the pointer position relative to Axis_master, as DisplacePointer, UpdateView
            // and the registries do: Axis_master minus the pointer for x and z.
            world.position_pointer_trans_x = (world.Axis_master.position.x - mix.x);
            world.position_pointer_trans_z = (world.Axis_master.position.z - mix.z);
            world.position_pointer_trans_y = world.height_curr + world.drawing_pointer.position.y;
        }
        /// <summary>
        /// A point near or behind the camera plane projects far off the screen: its coordinate is
        /// held to the 16-bit range, and the cursor then stops at the screen's edge.
        /// </summary>
        private static short cursorCoordinate(double coordinate)
        {
            // Clamping first keeps Convert.ToInt16 from throwing OverflowException. It rounds
            // halves to even, so 10.5 becomes 10 and 11.5 becomes 12.
            return Convert.ToInt16(Math.Max(short.MinValue, Math.Min(short.MaxValue, coordinate)));
        }
        /// <summary>
        /// Same steps as RepositionPointerY, for the x coordinate and with a 5-unit search.
        /// </summary>
        public void RepositionPointerX(double X1, double CanvasX, double CanvasY)
        {
            var camPosOld = world.camera.position.clone();
            var mix = world.drawing_pointer.position ;

            mix.x = world.Axis_master.position.x - X1;

            var pointer = world.pointer.position.clone();

            var pc = world.camera.position.clone();
            var CamDis3 = mix.z - pc.z;
            var CamDis2 = mix.y - pc.y;
            var CamDis1 = mix.x - pc.x;
            var assSide2PrevIntersect = Math.Sqrt(CamDis1 * CamDis1 + CamDis2 * CamDis2 + CamDis3 * CamDis3);

            var pc2c = pointer.z - pc.z;
            var pc1c = pointer.y - pc.y;
            var pc0c = pointer.x - pc.x;
            var assSide2CURRIntersect = Math.Sqrt(pc0c * pc0c + pc1c * pc1c + pc2c * pc2c);
            var assSidePrevCamDefOP = assSide2PrevIntersect - assSide2CURRIntersect;


            //reset pointer
            world.pointer.lookAt(camPosOld);

            world.pointer.translateZ(-assSidePrevCamDefOP);

            var pointerNear = world.pointer.position.clone();
            var TRC = assSidePrevCamDefOP < 0 ? -0.01 : 0.01;

            var inc = 0.0;
            var boxPlacement = new List<ApproximationPoint>();

            Object3D posPla = new Object3D();
            posPla.position = pointerNear.clone();
            posPla.lookAt(camPosOld);
            // About 500 samples, covering 5 units, against 3 units for the y version.
            while (inc < 5)
            {
                posPla.translateZ(TRC);

                var pd3 = mix.z - posPla.position.z;
                var pd2 = mix.y - posPla.position.y;
                var pd1 = mix.x - posPla.position.x;
                var assd = Math.Sqrt(pd1 * pd1 + pd2 * pd2 + pd3 * pd3);


                boxPlacement.Add(new ApproximationPoint(posPla.position.clone(), assd));
                inc += 0.01;

            }
            boxPlacement = boxPlacement.OrderBy(lst => lst.Distance).ToList<ApproximationPoint>();
            world.pointer.position = boxPlacement[0].Point;

            this.reconcile = 1;
            this.reconcileX = world.drawing_pointer.position.x;
            this.reconcileY = world.drawing_pointer.position.y;
            this.reconcileZ = world.drawing_pointer.position.z;

            //2d positioning.
            Vector3 drawingPoint1 = mix.clone();
            var projection2d = new Matrix4();
            projection2d.multiply(world.camera.projectionMatrix, world.camera.matrixWorldInverse);
            projection2d.multiplyVector3(drawingPoint1);

            var cursorX1 = world.scene_width / 2 + (drawingPoint1.x * (world.scene_width / 2));
            var cursorY1 = world.scene_height / 2 + ((drawingPoint1.y * (world.scene_height / 2)) * -1);
            Cursor.Position = new Point(cursorCoordinate(CanvasX + cursorX1), cursorCoordinate(CanvasY + cursorY1));

            world.position_pointer_trans_x = (world.Axis_master.position.x - mix.x);
            world.position_pointer_trans_z = (world.Axis_master.position.z - mix.z);
            world.position_pointer_trans_y = world.height_curr + world.drawing_pointer.position.y;
        }
        /// <summary>
        /// Same steps as RepositionPointerX, for the z coordinate.
        /// </summary>
        public void RepositionPointerZ(double Z1, double CanvasX, double CanvasY)
        {
            var camPosOld = world.camera.position.clone();
            var mix = world.drawing_pointer.position ;

            mix.z = world.Axis_master.position.z - Z1;

            var pointer = world.pointer.position.clone();

            var pc = world.camera.position.clone();
            var CamDis3 = mix.z - pc.z;
            var CamDis2 = mix.y - pc.y;
            var CamDis1 = mix.x - pc.x;
            var assSide2PrevIntersect = Math.Sqrt(CamDis1 * CamDis1 + CamDis2 * CamDis2 + CamDis3 * CamDis3);

            var PtoC1 = pointer.z - pc.z;
            var PtoC2 = pointer.y - pc.y;
            var PtoC3 = pointer.x - pc.x;
            var assSide2CURRIntersect = Math.Sqrt(PtoC3 * PtoC3 + PtoC2 * PtoC2 + PtoC1 * PtoC1);
            var assSidePrevCamDefOP = assSide2PrevIntersect - assSide2CURRIntersect;


            //reset pointer
            world.pointer.lookAt(camPosOld);
            world.pointer.translateZ(-assSidePrevCamDefOP);

            var pointerNear = world.pointer.position.clone();
            var TRC = assSidePrevCamDefOP < 0 ? -0.01 : 0.01;

            var inc = 0.0;
            var boxPlacement = new List<ApproximationPoint>();

            Object3D posPla = new Object3D();
            posPla.position = pointerNear.clone();
            posPla.lookAt(camPosOld);
            while (inc < 5)
            {
                posPla.translateZ(TRC);

                var pd3 = mix.z - posPla.position.z;
                var pd2 = mix.y - posPla.position.y;
                var pd1 = mix.x - posPla.position.x;
                var assd = Math.Sqrt(pd1 * pd1 + pd2 * pd2 + pd3 * pd3);


                boxPlacement.Add(new ApproximationPoint(posPla.position.clone(), assd));
                inc += 0.01;

            }
            boxPlacement = boxPlacement.OrderBy(lst => lst.Distance).ToList<ApproximationPoint>();
            world.pointer.position = boxPlacement[0].Point;

            this.reconcile = 1;
            this.reconcileX = world.drawing_pointer.position.x;
            this.reconcileY = world.drawing_pointer.position.y;
            this.reconcileZ = world.drawing_pointer.position.z;

            //2d positioning.
            Vector3 drawingPoint1 = mix.clone();
            var projection2d = new Matrix4();
            projection2d.multiply(world.camera.projectionMatrix, world.camera.matrixWorldInverse);
            projection2d.multiplyVector3(drawingPoint1);

            var cursorX1 = world.scene_width / 2 + (drawingPoint1.x * (world.scene_width / 2));
            var cursorY1 = world.scene_height / 2 + ((drawingPoint1.y * (world.scene_height / 2)) * -1);
            Cursor.Position = new Point(cursorCoordinate(CanvasX + cursorX1), cursorCoordinate(CanvasY + cursorY1));

            world.position_pointer_trans_x = (world.Axis_master.position.x - mix.x);
            world.position_pointer_trans_z = (world.Axis_master.position.z - mix.z);
            world.position_pointer_trans_y = world.height_curr + world.drawing_pointer.position.y;
        }

        /// <summary>
        /// Moves the drawing pointer from wherever it is now, so offsets add up across calls. It
        /// moves x by ptnX and y by -ptnY along its local axes, then turns to face the camera and
        /// moves by -ptnZ along its local z. Without a pending request it does nothing.
        /// </summary>
        public void DisplacePointerA()
        {
            if (movingPointer == false)
            {
            }
            else
            {
                var camPosOld = world.camera.position.clone();

                position_ptnXB = ptnX;
                position_ptnYB = ptnY * -1;
                position_ptnZB = ptnZ * -1;

                world.drawing_pointer.translateX(position_ptnXB);
                world.drawing_pointer.translateY(position_ptnYB);

                // lookAt comes after the x and y moves, so the z move follows the line toward the
                // camera from the shifted point.
                world.drawing_pointer.lookAt(camPosOld);
                world.drawing_pointer.translateZ(position_ptnZB);

                //ensure proper pointer rotation, at all time.
                world.drawing_pointer.rotation.x = world.camera.rotation.x;
                world.drawing_pointer.rotation.y = world.camera.rotation.y;
                world.drawing_pointer.rotation.z = world.camera.rotation.z;

                // The rotation copied from the camera just above replaces the lookAt result. The
                // pointer keeps the camera's orientation, and only its position reflects the
                // facing step.
                world.position_pointer_trans_x = (world.Axis_master.position.x - world.drawing_pointer.position.x);
                world.position_pointer_trans_z = (world.Axis_master.position.z - world.drawing_pointer.position.z);
                world.position_pointer_trans_y = world.height_curr + world.drawing_pointer.position.y;

                // Clearing the flag makes each request apply once.
                movingPointer = false;
            }
        }
        /// <summary>
        /// Rebuilds the drawing pointer from world.pointer on every call, so the offsets are
        /// measured from the pointer, not added to the last result. It then applies the reconcile
        /// offset armed by RepositionPointerX/Y/Z.
        /// </summary>
        public void DisplacePointer()
        {
            if (movingPointer == false)
            {
            }
            else
            {
                world.drawing_pointer.position = world.pointer.position.clone();

                //X BLOCK
                // The sign of ptnX is flipped. A positive ptnX moves along local negative x.
                var xax = ptnX > 0 ? -1 : 1;
                // Net move is translateX(-ptnX): ptnX = 3 moves -3, and ptnX = -2 moves +2.
                world.drawing_pointer.translateX(Math.Abs(ptnX) * xax);

                //Y BLOCK
                var yax = ptnY > 0 ? -1 : 1;
                // The two sign flips cancel, so the net move is translateY(ptnY): 3 moves +3, and
                // -2 moves -2.
                world.drawing_pointer.translateY(Math.Abs(ptnY) * yax * -1);

                //POSITIONS 
                position_ptnZB = ptnZ * -1;

                //Z BLOCK
                var camPos = world.camera.position.clone();
                world.drawing_pointer.lookAt(camPos);
                world.drawing_pointer.translateZ(position_ptnZB);

                // world.pointer itself is pushed along its z by -ptnZ, so unlike x and y, nonzero
                // ptnZ values build up on the pointer across calls.
                world.pointer.lookAt(camPos);
                world.pointer.translateZ(position_ptnZB);

                //CHECK CURRENT POSITION 
                if (reconcile == 1)
                {
                    // The first call after a reposition turns the stored position into an offset.
                    // For example, a stored x of 5 with a new x of 3 gives reconcileX = 2.
                    reconcileX -= world.drawing_pointer.position.x;
                    reconcileY -= world.drawing_pointer.position.y;
                    reconcileZ -= world.drawing_pointer.position.z;
                    reconcile = 2;
                }

                if (reconcile == 2)
                {
                    // Adds the same offset on this and every later call: in the example above, x 3
                    // becomes 5.
                    world.drawing_pointer.position.x += reconcileX;
                    world.drawing_pointer.position.y += reconcileY;
                    world.drawing_pointer.position.z += reconcileZ;
                }

                //ensure proper pointer rotation, at all time.
                world.drawing_pointer.rotation.x = world.camera.rotation.x;
                world.drawing_pointer.rotation.y = world.camera.rotation.y;
                world.drawing_pointer.rotation.z = world.camera.rotation.z;

                // Same relative encoding as the other pointer methods: Axis_master minus the
                // pointer for x and z, and height_curr plus the pointer for y.
                world.position_pointer_trans_x = (world.Axis_master.position.x - world.drawing_pointer.position.x);
                world.position_pointer_trans_z = (world.Axis_master.position.z - world.drawing_pointer.position.z);
                world.position_pointer_trans_y = world.height_curr + world.drawing_pointer.position.y;

                movingPointer = false;
            }
        }
        /// <summary>
        /// Stores the requested offsets and applies them at once, through DisplacePointerA, on the
        /// calling thread. When ResetPointerPos is set, it first stores reset values and clears the
        /// flag.
        /// </summary>
        public void DisplacePointerIAWorking(double x, double y, double z)
        {
            if (ResetPointerPos)
            {
                position_ptnX = this.world.position_x;
                position_ptnZ = 40;
                position_ptnY = 0;

                ResetPointerPos = false;
            }
            movingPointer = true;
            ptnX = x;
            ptnY = y;
            ptnZ = z;
            DisplacePointerA();
        }
        /// <summary>
        /// Same steps as DisplacePointerIAWorking.
        /// </summary>
        public void DisplacePointerIAPrototype(double x, double y, double z)
        {
            if (ResetPointerPos)
            {
                position_ptnX = this.world.position_x;
                position_ptnZ = 40;
                position_ptnY = 0;

                ResetPointerPos = false;
            }
            movingPointer = true;
            ptnX = x;
            ptnY = y;
            ptnZ = z;
            DisplacePointerA();
        }
        /// <summary>
        /// Like DisplacePointerIAWorking, and the reset also zeroes the B fields. DisplacePointerA
        /// then overwrites XB, YB and ZB with the new offsets.
        /// </summary>
        public void DisplacePointerIA(double x, double y, double z)
        {
            if (ResetPointerPos)
            {
                position_ptnX = this.world.position_x;
                position_ptnXB = 0;
                position_ptnZ = 40;
                position_ptnZB = 40;
                position_ptnY = 0;
                position_ptnYB = 0;

                ResetPointerPos = false;
            }
            movingPointer = true;
            ptnX = x;
            ptnY = y;
            ptnZ = z;
            DisplacePointerA();
        }
        public void DisplacePointerIWorking(double x, double y, double z)
        {
            position_ptnX = this.world.position_x;
            position_ptnXB = 0;
            // A z of 0 is replaced by 40; any other stored z is kept.
            position_ptnZ = position_ptnZ == 0 ? 40 : position_ptnZ;
            position_ptnY = 0;

            movingPointer = true;
            ptnX = x;
            ptnY = y;
            ptnZ = z;
            DisplacePointer();
        }
        /// <summary>
        /// Applies the offsets through DisplacePointer, measured from world.pointer, and clears
        /// only position_ptnXB first.
        /// </summary>
        public void DisplacePointerI(double x, double y, double z)
        {
            position_ptnXB = 0;
            movingPointer = true;
            ptnX = x;
            ptnY = y;
            ptnZ = z;
            DisplacePointer();
        }
        /// <summary>
        /// Only clears the flag; any positions already applied stay where they are.
        /// </summary>
        public void CancelDisplacePointer()
        {
            movingPointer = false;
        }
    }

    /// <summary>
    /// Pairs a sampled pointer position with its distance to the target, so the RepositionPointer
    /// searches can sort samples by distance.
    /// </summary>
    public class ApproximationPoint {
        public double Distance { get { return m_distance; } set { m_distance = value; } }
        public Vector3 Point { get { return m_point; } set { m_point = value; } }
        Vector3 m_point = null;
        double m_distance = 0;
        public ApproximationPoint(Vector3 point, double distance) {
            this.Point = point;
            this.Distance = distance;
        }
    }
}
