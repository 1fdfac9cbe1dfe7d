/*
 * Draws the frame most recently passed to draw. Each element is either a line or a filled or
 * outlined 3- or 4-corner face. Overlay lines and text follow, and the face, line and light counts
 * go last, at the top-left corner. draw only swaps the stored lists and asks WPF for a repaint, so
 * all painting happens later in OnRender on the UI thread. map converts the frame's centred, y-up
 * coordinates into the canvas's top-left, y-down pixels.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Vector_Functions_3D
{
    /// <summary>
    /// The WPF canvas that shows the last frame a CanvasRenderer handed it: the elements in their
    /// order (far to near), then the overlay lines and labels, then the face, line and light
    /// counts. Frame positions are centred pixels with y up.
    /// </summary>
    public class CanvasDrawer : Canvas
    {
        /// <summary>
        /// Set from outside and shown in the status text. OnRender only reads them.
        /// </summary>
        public int FaceCount = 0;
        public int LineCount = 0;
        public int LightCount = 0;

        /// <summary>
        /// Replaced whole by draw, never edited here.
        /// </summary>
        private List<Renderable> elements = new List<Renderable>();
        private List<Tuple<Pen, Point, Point>> overlayLines = new List<Tuple<Pen, Point, Point>>();
        private List<Tuple<FormattedText, Point>> overlayObjs = new List<Tuple<FormattedText, Point>>();

        /// <summary>
        /// Keeps the given lists themselves, not copies, and InvalidateVisual schedules OnRender.
        /// </summary>
        public void draw(List<Renderable> elements, List<Tuple<Pen, Point, Point>> overlayLines, List<Tuple<FormattedText, Point>> overlayObjs)
        {
            this.elements = elements;
            this.overlayLines = overlayLines;
            this.overlayObjs = overlayObjs;
            InvalidateVisual();
        }

        /// <summary>
        /// A frozen brush of the engine colour, so that it can be made on any thread.
        /// </summary>
        public static Brush brush(Color color, double opacity)
        {
            // Freezing makes the brush read-only, so a brush made on a worker thread can be used
            // by the UI thread.
            var brush = new SolidColorBrush(System.Windows.Media.Color.FromArgb((byte)(Math.Max(0, Math.Min(1, opacity)) * 255), (byte)color.R(), (byte)color.G(), (byte)color.B()));
            brush.Freeze();
            return brush;
        }

        public static FormattedText label(string text, double size, Color color, double opacity)
        {
            return new FormattedText(text ?? "", CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), size, brush(color, opacity), 1.0);
        }

        /// <summary>
        /// Moves the origin to the canvas centre and flips y. On a 1000 by 600 canvas, (10, 20)
        /// becomes (510, 280).
        /// </summary>
        private Point map(double x, double y)
        {
            return new Point(x + ActualWidth / 2, ActualHeight / 2 - y);
        }

        private Point map(Point p)
        {
            return map(p.X, p.Y);
        }

        private Point map(RenderableVertex v)
        {
            return map(v.positionScreen.x, v.positionScreen.y);
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            foreach (Renderable element in elements)
            {
                RenderableLine line = element as RenderableLine;
                if (line != null)
                {
                    LineBasicMaterial lineMaterial = line.material as LineBasicMaterial;
                    // A line whose material is not a LineBasicMaterial is drawn 1 pixel wide.
                    dc.DrawLine(new Pen(brush(line.material.color, line.material.opacity), lineMaterial != null ? lineMaterial.linewidth : 1), map(line.v1), map(line.v2));
                    continue;
                }
                RenderableFace3 face3 = element as RenderableFace3;
                RenderableFace4 face4 = element as RenderableFace4;
                // Any element that is not a line is taken to be a Face3 or a Face4.
                Material material = face3 != null ? face3.material : face4.material;
                RenderableVertex[] corners = face3 != null ? new[] { face3.v1, face3.v2, face3.v3 } : new[] { face4.v1, face4.v2, face4.v3, face4.v4 };
                var outline = new StreamGeometry();
                using (StreamGeometryContext sg = outline.Open())
                {
                    // The figure is filled and closed, so the last corner joins back to the first.
                    sg.BeginFigure(map(corners[0]), true, true);
                    sg.PolyLineTo(corners.Skip(1).Select(map).ToList(), true, true);
                }
                MeshBasicMaterial meshMaterial = material as MeshBasicMaterial;
                // Wireframe materials and extruded, plane or sphere meshes get only an outline.
                // Other faces are filled with their texture (the cropped image if there is one)
                // or, without one, with their colour.
                if (material.wireframe || (meshMaterial != null && (meshMaterial.isExtrudedGeometry || meshMaterial.isPlaneGeometry || meshMaterial.isSphereGeometry)))
                    dc.DrawGeometry(null, new Pen(brush(material.color, 1), material.wireframeLinewidth), outline);
                else if (material.map != null)
                    dc.DrawGeometry(new ImageBrush(material.map.cropped ?? material.map.image) { Opacity = material.opacity }, null, outline);
                else
                    dc.DrawGeometry(brush(material.color, material.opacity), null, outline);
                // A text mesh without overlay gets its label at its first corner, in depth order.
                // Overlay labels are drawn with the overlay objects instead.
                if (meshMaterial != null && meshMaterial.name == "text" && !meshMaterial.overlay)
                    dc.DrawText(label(meshMaterial.label, meshMaterial.textSize, material.color, 1), map(corners[0]));
            }
            // The overlays come after every element so they sit on top.
            foreach (var line in overlayLines)
                dc.DrawLine(line.Item1, map(line.Item2), map(line.Item3));
            foreach (var text in overlayObjs)
                dc.DrawText(text.Item1, map(text.Item2));
            // The status text uses (4,4) as it is, without map, so it stays in the top-left
            // corner.
            dc.DrawText(label("Faces: " + FaceCount + "  Lines: " + LineCount + "  Lights: " + LightCount, 11, new Color(0), 1), new Point(4, 4));
        }
    }
}
