using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;

namespace EasyLink.Program.UI
{
    /// <summary>
    /// A 3D viewer's drawing: what the 3D window and the report call on it (camera, light,
    /// redraw on resize or on a legend or scale toggle, the image) goes to its Scene3D.
    /// </summary>
    public abstract class Scene3DVisual : ProgramTopVisual
    {
        public bool showLegendPoint = false;
        public bool showReferenceVisual = false;
        public bool showScalePoint = false;

        private protected Scene3D myScene;

        public abstract void ReDrawModel();

        /// <summary>
        /// The reference plane and the scale plane, when they are switched on.
        /// </summary>
        private protected void AddPlanes()
        {
            if (showReferenceVisual) myScene.AddPlane(1.1, 0, Colors.Gray);
            if (showScalePoint) myScene.AddPlane(1.1, -0.5, Colors.LightGray);
        }

        public void SetSizeChanged(Size size)
        {
            ReDrawModel();
        }

        public void AddLegendVisual() { ReDrawModel(); }
        public void DeleteLegendVisual() { ReDrawModel(); }
        public void AddScaleVisual() { ReDrawModel(); }
        public void DeleteScaleVisual() { ReDrawModel(); }

        public void CameraHasNewPosition(double x, double y, double z, double s, double zoom)
        {
            myScene.SetView(x, y, z, s, zoom);
        }

        public void TransformView()
        {
            myScene.SetView();
        }

        public void TransformView(double x, double y, double z, double s, double zoom)
        {
            myScene.SetView(x, y, z, s, zoom);
        }

        public void SetCameraDistance()
        {
            myScene.SetCameraDistance();
        }

        public void SetAmbientLight(bool onOff, Color colour)
        {
            myScene.SetAmbientLight(onOff, colour);
        }

        public BitmapSource GetImage(int width, int height)
        {
            return myScene.GetImage(width, height);
        }
    }

    /// <summary>
    /// Plain 3D scene for the 3D viewers: one small box per measured point, coloured from blue
    /// (lowest) to red (highest), seen by a perspective camera that the view sliders turn and zoom.
    /// Each box carries a tag (the measured point) for mouse hits.
    /// </summary>
    class Scene3D
    {
        public Viewport3D ViewPort;
        private Model3DGroup myGroup = new Model3DGroup();
        private AmbientLight myAmbient = new AmbientLight(Color.FromRgb(96, 96, 96));
        private PerspectiveCamera myCamera = new PerspectiveCamera() { FieldOfView = 45, UpDirection = new Vector3D(0, 0, 1) };
        private Dictionary<Geometry3D, object> myTags = new Dictionary<Geometry3D, object>();
        private double ax, ay, az, zScale = 1, zoom = 1;

        public Scene3D(Viewport3D viewPort)
        {
            ViewPort = viewPort;
            ViewPort.Children.Clear();
            ViewPort.Camera = myCamera;
            ViewPort.Children.Add(new ModelVisual3D() { Content = myGroup });
            SetView(0, 0, 0, 1, 1);
        }

        public void Clear()
        {
            myGroup.Children.Clear();
            myTags.Clear();
            myGroup.Children.Add(myAmbient);
            myGroup.Children.Add(new DirectionalLight(Colors.White, new Vector3D(-1, 1, -2)));
        }

        /// <summary>Colour of v between min (blue) and max (red).</summary>
        public static Color GetColour(double v, double min, double max)
        {
            double t = max > min ? Math.Max(0, Math.Min(1, (v - min) / (max - min))) : 0.5;
            return Color.FromRgb((byte)(255 * t), (byte)(255 * (1 - Math.Abs(2 * t - 1))), (byte)(255 * (1 - t)));
        }

        public void AddBox(Point3D c, double size, Color colour, object tag)
        {
            double d = size / 2;
            MeshGeometry3D mesh = new MeshGeometry3D();
            for (int i = 0; i < 8; i++)
                mesh.Positions.Add(new Point3D(c.X + ((i & 1) == 0 ? -d : d), c.Y + ((i & 2) == 0 ? -d : d), c.Z + ((i & 4) == 0 ? -d : d)));
            int[] faces = { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
            foreach (int f in faces) mesh.TriangleIndices.Add(f);
            myGroup.Children.Add(new GeometryModel3D(mesh, new DiffuseMaterial(new SolidColorBrush(colour))) { BackMaterial = new DiffuseMaterial(new SolidColorBrush(colour)) });
            myTags[mesh] = tag;
        }

        /// <summary>
        /// A flat square of the given half width at height z (the reference plane).
        /// </summary>
        public void AddPlane(double half, double z, Color colour)
        {
            MeshGeometry3D mesh = new MeshGeometry3D();
            mesh.Positions = new Point3DCollection(new[] { new Point3D(-half, -half, z), new Point3D(half, -half, z), new Point3D(half, half, z), new Point3D(-half, half, z) });
            mesh.TriangleIndices = new Int32Collection(new[] { 0, 1, 2, 0, 2, 3 });
            Material m = new DiffuseMaterial(new SolidColorBrush(colour) { Opacity = 0.4 });
            myGroup.Children.Add(new GeometryModel3D(mesh, m) { BackMaterial = m });
        }

        /// <summary>The tag of the box that was hit, or null.</summary>
        public object GetTag(RayMeshGeometry3DHitTestResult hit)
        {
            object tag;
            return (hit != null && myTags.TryGetValue(hit.MeshHit, out tag)) ? tag : null;
        }

        /// <summary>
        /// Turns the model by the angles (degrees) about x, y and z, stretches the heights by s and
        /// moves the camera closer by zoom.
        /// </summary>
        public void SetView(double x, double y, double z, double s, double newZoom)
        {
            ax = x; ay = y; az = z; zScale = s > 0 ? s : 1; zoom = newZoom > 0 ? newZoom : 1;
            Transform3DGroup t = new Transform3DGroup();
            t.Children.Add(new ScaleTransform3D(1, 1, zScale));
            t.Children.Add(new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(1, 0, 0), ax)));
            t.Children.Add(new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(0, 1, 0), ay)));
            t.Children.Add(new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(0, 0, 1), az)));
            myGroup.Transform = t;
            SetCameraDistance();
        }

        public void SetView()
        {
            SetView(ax, ay, az, zScale, zoom);
        }

        public void SetCameraDistance()
        {
            myCamera.Position = new Point3D(0, -3 / zoom, 3 / zoom);
            myCamera.LookDirection = new Vector3D(0, 3 / zoom, -3 / zoom);
        }

        public void SetAmbientLight(bool on, Color colour)
        {
            myAmbient.Color = on ? colour : Color.FromRgb(96, 96, 96);
        }

        public BitmapSource GetImage(int width, int height)
        {
            ViewPort.Width = width;
            ViewPort.Height = height;
            return VisualPlot.Render(ViewPort, width, height);
        }
    }
}
