/*
 * Builds the program's single window, in which a row of text boxes sits above a canvas that shows
 * World3D's scene. The constructor lays out the controls and wires the mouse, box and close
 * events, but the world is set up only in start, once the canvas has been laid out and its pixel
 * size is known. A left click on the canvas runs the current drawing tool. OnKeyDown maps keys to
 * tool changes, world toggles and camera moves. OnKeyUp cancels each camera move when its key is
 * released. Key handling waits until world.theseControls is set.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Vector_Functions_3D
{
    /// <summary>
    /// Starts the window that hosts World3D.
    /// </summary>
    public class App : Application
    {
        /// <summary>
        /// WPF needs a single-threaded apartment on the UI thread. The command-line arguments go to
        /// the window, which uses the first one as a texture file.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            new App().Run(new MainWindow(args));
        }
    }

    /// <summary>
    /// A CanvasDrawer filling the window under the pointer boxes and the text box. Keys 1-7 choose
    /// the tool that a click calls; the other keys are listed in the README.
    /// </summary>
    public class MainWindow : Window
    {
        /// <summary>
        /// The scene model that every handler below reads and changes.
        /// </summary>
        private readonly World3D world = new World3D();
        private readonly CanvasDrawer canvas = new CanvasDrawer { Background = Brushes.White, ClipToBounds = true };
        private readonly TextBox text = new TextBox { Width = 160 };
        /// <summary>
        /// What a left click on the canvas runs; keys 1 to 7 replace it.
        /// </summary>
        private Action tool;

        public MainWindow(string[] args)
        {
            Title = "Vector_Functions_3D";
            Width = 1000;
            Height = 700;
            // The scene's size is set once at start, so the window keeps it.
            ResizeMode = ResizeMode.CanMinimize;
            // Gives every public TextBox field of World3D a new box through reflection. This must
            // run before the next lines read world.txtXAxis, world.txtYAxis and world.txtZAxis,
            // which are those fields.
            foreach (var box in typeof(World3D).GetFields().Where(f => f.FieldType == typeof(TextBox)))
                box.SetValue(world, new TextBox { Width = 60 });
            // Until a number key is pressed, a click runs DrawTempLine.
            tool = world.DrawTempLine;

            var bar = new StackPanel { Orientation = Orientation.Horizontal };
            foreach (var box in new[] { world.txtXAxis, world.txtYAxis, world.txtZAxis, text })
                bar.Children.Add(box);
            var panel = new DockPanel();
            DockPanel.SetDock(bar, Dock.Top);
            panel.Children.Add(bar);
            panel.Children.Add(canvas);
            Content = panel;

            // The world keeps its own copy of the text, refreshed on every edit of the box.
            text.TextChanged += (s, e) => world.CurrentText = text.Text;
            world.txtXAxis.KeyDown += (s, e) => reposition(e, world.txtXAxis, world.theseControls.RepositionPointerX);
            world.txtYAxis.KeyDown += (s, e) => reposition(e, world.txtYAxis, world.theseControls.RepositionPointerY);
            world.txtZAxis.KeyDown += (s, e) => reposition(e, world.txtZAxis, world.theseControls.RepositionPointerZ);
            // Passes the pointer's canvas position to the renderer and sets ChangeDrawingPointer,
            // so the drawing pointer follows the mouse.
            canvas.MouseMove += (s, e) =>
            {
                Point at = e.GetPosition(canvas);
                world.renderer.mousePosX = at.X;
                world.renderer.mousePosY = at.Y;
                world.renderer.ChangeDrawingPointer = true;
            };
            // Moving focus to the canvas takes it away from any text box, so the OnKeyDown check
            // lets later key presses through.
            canvas.MouseLeftButtonDown += (s, e) => { Keyboard.Focus(canvas); tool(); };
            canvas.Focusable = true;
            // Start waits for Loaded because ActualWidth and ActualHeight are only valid after
            // layout, and start copies them into the scene size.
            canvas.Loaded += (s, e) => start(args);
            // Sets terminateRenderCalls when the window closes, the flag the world reads to end
            // its render calls.
            Closed += (s, e) => world.terminateRenderCalls = true;
        }

        private void start(string[] args)
        {
            world.Container = canvas;
            world.scene_width = canvas.ActualWidth;
            world.scene_height = canvas.ActualHeight;
            world.m_axis_color = Colors.Gray;
            world.PolygonColor = new Color(0x2E8B57);
            world.TextColor = new Color(0x000000);
            world.LightColor = new Color(0xFF8C00);
            world.ExtruderColor = new Color(0x8B4513);
            world.PlaneColor = new Color(0x9932CC);
            world.SphereColor = new Color(0xDAA520);
            world.Start3DWorld();
            // Builds the controls object. The key handlers stay inactive until world.theseControls
            // is set.
            new Controls3D(world);
            world.drawing_pointer.visible = true;
            world.renderer.MouseAsControl = true;
            if (args.Length > 0)
            {
                // Turns the first argument into an absolute file URI and builds a texture for the
                // current number of polygon sides, which then becomes the current texture.
                var texture = new TextureRegistry(new Uri(Path.GetFullPath(args[0])).AbsoluteUri, world.TempPolySides);
                world.TextureRegistry.Add(texture);
                world.CurrentTextureId = texture.TextureId;
            }
        }

        /// <summary>
        /// Only Enter with text that parses as a double does anything. The parsed value goes to the
        /// callback together with the canvas's top-left corner in screen pixels.
        /// </summary>
        private void reposition(KeyEventArgs e, TextBox box, Action<double, double, double> call)
        {
            double value;
            if (e.Key != Key.Enter || !double.TryParse(box.Text, out value)) return;
            Point origin = canvas.PointToScreen(new Point(0, 0));
            call(value, origin.X, origin.Y);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // While a text box has focus, keys go to it, so typing digits there does not also
            // change the tool.
            if (Keyboard.FocusedElement is TextBox || world.theseControls == null) return;
            Controls3D controls = world.theseControls;
            switch (e.Key)
            {
                case Key.D1: tool = world.DrawTempLine; break;
                case Key.D2: tool = world.DrawTempPolygon; break;
                case Key.D3: tool = world.DrawPointText; break;
                case Key.D4: tool = world.DrawPointLight; break;
                case Key.D5: tool = world.DrawTempExtrudingGeometry; break;
                case Key.D6: tool = world.DrawTempPlaneGeometry; break;
                case Key.D7: tool = world.DrawTempSphereGeometry; break;
                case Key.P:
                    // P switches the polygon between 3 and 4 sides. Every registered texture takes
                    // the new count and recomputes its values to match.
                    world.TempPolySides = world.TempPolySides == 3 ? 4 : 3;
                    foreach (TextureRegistry texture in world.TextureRegistry)
                    {
                        texture.UvsSides = world.TempPolySides;
                        texture.recomputeValues();
                    }
                    break;
                // Cycles through the first three FaceType values: 0 → 1 → 2 → 0.
                case Key.F: world.TempPolFace = (World3D.FaceType)(((int)world.TempPolFace + 1) % 3); break;
                // The arrow, Page and Home/End keys start camera moves, and OnKeyUp cancels each
                // pair.
                case Key.Up: controls.DisplaceCameraI(-1, 1); break;
                case Key.Down: controls.DisplaceCameraI(1, -1); break;
                case Key.Left: controls.MoveSidewaysI(-2); break;
                case Key.Right: controls.MoveSidewaysI(2); break;
                case Key.PageUp: controls.moveUpOrDownI(1); break;
                case Key.PageDown: controls.moveUpOrDownI(-1); break;
                case Key.Home: controls.moveVerticallyI(0.5); break;
                case Key.End: controls.moveVerticallyI(-0.5); break;
                case Key.Escape: world.CancelDraw(); break;
                case Key.N: world.ToggleACPoint(); break;
                case Key.A:
                    // Turning useAC off also deletes its line.
                    world.useAC = !world.useAC;
                    if (!world.useAC) world.DeleteACLine();
                    break;
                case Key.X: world.ToggleAxisVisibility(); break;
                case Key.L: world.LockRadial(); break;
                case Key.U: world.UnlockRadial(); break;
                case Key.C: world.renderer.ShowLinesPolygonsCoordinates = !world.renderer.ShowLinesPolygonsCoordinates; break;
                // Any other key returns here, so e.Handled stays false.
                default: return;
            }
            // Handled, so that the arrow keys do not also move the focus to a box.
            e.Handled = true;
        }

        /// <summary>
        /// Runs even when a text box has focus, so a camera move always stops when its key is
        /// released.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            if (world.theseControls == null) return;
            Controls3D controls = world.theseControls;
            switch (e.Key)
            {
                case Key.Up:
                case Key.Down: controls.CancelDisplaceCamera(); break;
                case Key.Left:
                case Key.Right: controls.CancelMoveSideways(); break;
                case Key.PageUp:
                case Key.PageDown: controls.cancelMoveUpOrDown(); break;
                case Key.Home:
                case Key.End: controls.cancelMoveVertically(); break;
            }
        }
    }
}
