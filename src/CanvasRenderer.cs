using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Vector_Functions_3D
{
    /// <summary>
    /// What one render range collects: the elements to draw, the labels and lines drawn above
    /// them, and the values that the labels show.
    /// </summary>
    public class CanvasContext
    {
        public string ACPoint = "";
        public bool ShowLinesPolygonsCoordinates = false;
        public double pointerX = 0, pointerY = 0, pointerZ = 0;
        public List<Renderable> Renderables = new List<Renderable>();
        public List<Tuple<Pen, Point, Point>> overlayLines = new List<Tuple<Pen, Point, Point>>();
        public List<Tuple<FormattedText, Point>> overlayObjs = new List<Tuple<FormattedText, Point>>();
    }

    /// <summary>
    /// Projects the scene and hands the frame to a CanvasDrawer. Screen positions are in centred
    /// pixels with y up. renderFace3, renderFace4 and renderLine run on the projector's worker
    /// threads, so every brush made there is frozen.
    /// </summary>
    public class CanvasRenderer : Projector
    {
        public CanvasDrawer _wpfCanvas = null;
        public CanvasContext _context = new CanvasContext();
        public Rectangle _clipRect = new Rectangle();
        public Rectangle _bboxRect = new Rectangle();
        public RenderableVertex _v1 = new RenderableVertex(), _v2 = new RenderableVertex(), _v3 = new RenderableVertex(),
            _v4 = new RenderableVertex(), _v5 = new RenderableVertex(), _v6 = new RenderableVertex();

        public CanvasRenderer(Parameter parameters)
        {
            _wpfCanvas = (CanvasDrawer)parameters.wpfCanvas;
        }

        public void setSize(double width, double height)
        {
            _canvasWidthHalf = width / 2;
            _canvasHeightHalf = height / 2;
            _clipRect.set(-_canvasWidthHalf, -_canvasHeightHalf, _canvasWidthHalf, _canvasHeightHalf);
        }

        public void render(Scene scene, Camera camera)
        {
            RenderData frame = projectRenderImmediate(scene, camera, true, true);
            _wpfCanvas.Dispatcher.Invoke(() => _wpfCanvas.draw(frame.elements, frame.overlayLines, frame.overlayObjs));
        }

        /// <summary>
        /// Pushes a and b one pixel apart along their line, so that neighbouring faces leave no gap.
        /// </summary>
        public void expand(Vector4 a, Vector4 b)
        {
            double x = b.x - a.x, y = b.y - a.y, length = Math.Sqrt(x * x + y * y);
            if (length == 0) return;
            x /= length;
            y /= length;
            b.x += x;
            b.y += y;
            a.x -= x;
            a.y -= y;
        }

        public void renderFace3(RenderableVertex v1, RenderableVertex v2, RenderableVertex v3, int uv1, int uv2, int uv3, RenderableFace3 element, Material material, Scene scene)
        {
            renderFace(element, material, v1, v2, v3);
        }

        public void renderFace4(RenderableVertex v1, RenderableVertex v2, RenderableVertex v3, RenderableVertex v4, RenderableVertex v5, RenderableVertex v6, RenderableFace4 element, Material material, Scene scene)
        {
            renderFace(element, material, v1, v2, v3, v4);
        }

        public void renderLine(RenderableVertex v1, RenderableVertex v2, RenderableLine element, Material material, Scene scene)
        {
            _context.Renderables.Add(element);
            addLabels(material, v1, v2);
        }

        /// <summary>
        /// A text mesh with overlay set puts its label here, above every shape; one without
        /// overlay is labelled by the drawer at its place in the depth order.
        /// </summary>
        private void renderFace(Renderable element, Material material, params RenderableVertex[] vertices)
        {
            _context.Renderables.Add(element);
            MeshBasicMaterial text = material as MeshBasicMaterial;
            if (text != null && text.name == "text" && text.overlay)
                _context.overlayObjs.Add(Tuple.Create(CanvasDrawer.label(text.label, text.textSize, material.color, 1), new Point(vertices[0].positionScreen.x, vertices[0].positionScreen.y)));
            addLabels(material, vertices);
        }

        /// <summary>
        /// Names the axis ends, shows the pointer's coordinates beside its "    coordinates" vertex
        /// and the snap target's (ACPoint) at the first vertex of a snap line, and each vertex's
        /// coordinate text when coordinates are shown. Unnamed, "temp" and "" vertices get no name.
        /// </summary>
        private void addLabels(Material material, params RenderableVertex[] vertices)
        {
            bool showCoordinates = _context.ShowLinesPolygonsCoordinates
                || (material is LineBasicMaterial && ((LineBasicMaterial)material).isDisplayed)
                || (material is MeshBasicMaterial && ((MeshBasicMaterial)material).isDisplayed);
            foreach (RenderableVertex v in vertices)
            {
                string name = v.vertexName;
                if (name == "    coordinates")
                    name = "    " + Math.Round(_context.pointerX, 1) + "," + Math.Round(_context.pointerY, 1) + "," + Math.Round(_context.pointerZ, 1);
                else if (name != null && (name.StartsWith("AClId") || name.StartsWith("ACpId")))
                    name = v.vertexLabel == 0 ? _context.ACPoint : null;
                else if (name == "temp")
                    name = null;
                Point at = new Point(v.positionScreen.x, v.positionScreen.y);
                if (!string.IsNullOrEmpty(name))
                    _context.overlayObjs.Add(Tuple.Create(CanvasDrawer.label(name, 11, material.color, 1), at));
                if (showCoordinates && !string.IsNullOrEmpty(v.vertexCoordinate))
                    _context.overlayObjs.Add(Tuple.Create(CanvasDrawer.label(v.vertexCoordinate, 11, material.color, 1), at));
            }
        }
    }
    /// <summary>
    /// Screen box in centred pixels. An empty box takes the first point added as its extent.
    /// </summary>
    public class Rectangle
    {
        public double left = 0, top = 0, right = 0, bottom = 0;
        public bool isEmpty = true;

        public void set(double left, double top, double right, double bottom)
        {
            this.left = left;
            this.top = top;
            this.right = right;
            this.bottom = bottom;
            isEmpty = false;
        }

        public void addPoint(double x, double y)
        {
            if (isEmpty)
                set(x, y, x, y);
            else
                set(System.Math.Min(left, x), System.Math.Min(top, y), System.Math.Max(right, x), System.Math.Max(bottom, y));
        }

        public void add3Points(double x1, double y1, double x2, double y2, double x3, double y3)
        {
            addPoint(x1, y1);
            addPoint(x2, y2);
            addPoint(x3, y3);
        }

        public void empty()
        {
            isEmpty = true;
        }

        public bool intersects(Rectangle r)
        {
            return !isEmpty && !r.isEmpty && right >= r.left && left <= r.right && bottom >= r.top && top <= r.bottom;
        }
    }
}
