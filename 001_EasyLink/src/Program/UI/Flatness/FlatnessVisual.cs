/*
 * Shows a flatness measurement as boxes in a Scene3D, one per measured point at its X, Y and
 * value, and turns mouse hits into the data's reference. MouseHit updates the reference handler
 * and myRefPoints. ReDrawModel then rebuilds the scene so that picked and reference points show as
 * larger boxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using Measurements.Flatness;

namespace EasyLink.Program.UI.Flatness
{
    /// <summary>
    /// Draws the measured flatness points in 3D (one box per point at its x, y and value) and
    /// picks reference points with the mouse.
    /// </summary>
    public class FlatnessVisual : Scene3DVisual
    {
        public Measurements.Flatness.Flatness myData;
        public Measurements.Flatness.Flatness myTopData;
        public MP[] myRefPoints = new MP[0];
        public bool Ref1Mode = false;
        public bool Ref3Mode = false;

        private List<FlatnessPoint> myPicked = new List<FlatnessPoint>();

        public FlatnessVisual(Measurements.Flatness.Flatness newData, int width, int height)
            : this(newData, new Viewport3D() { Width = width, Height = height }, new Size(width, height))
        {
        }

        public FlatnessVisual(Measurements.Flatness.Flatness newData, Viewport3D viewPort, Size size)
        {
            myData = newData;
            myTopData = newData;
            myScene = new Scene3D(viewPort);
            ReDrawModel();
        }

        private IEnumerable<FlatnessPoint> MeasuredPoints
        {
            // Null entries and unmeasured points are skipped.
            get { return myData.PointsArray.Cast<FlatnessPoint>().Where(p => p != null && p.IsMeasured); }
        }

        public override void ReDrawModel()
        {
            myScene.Clear();
            FlatnessPoint[] points = MeasuredPoints.ToArray();
            if (points.Length == 0) return;
            double minX = points.Min(p => p.X), maxX = points.Max(p => p.X), minY = points.Min(p => p.Y), maxY = points.Max(p => p.Y);
            // Both axes are divided by the larger span so the shape keeps its proportions: X from
            // 0 to 400 maps to -1..1 and Y from 0 to 200 maps to -1..0. The 1e-9 floor covers a
            // single point or points that all sit on one spot.
            double size = Math.Max(Math.Max(maxX - minX, maxY - minY), 1e-9);
            double min = points.Min(p => p.Value), max = points.Max(p => p.Value);
            // The largest value magnitude reaches z = ±0.5, and all-zero values use 1.
            double height = Math.Max(Math.Abs(min), Math.Abs(max));
            if (height <= 0) height = 1;
            foreach (FlatnessPoint p in points)
            {
                Point3D c = new Point3D(2 * (p.X - minX) / size - 1, 2 * (p.Y - minY) / size - 1, 0.5 * p.Value / height);
                // A picked point is enlarged at once, but it turns black only when the point
                // reports IsReference.
                myScene.AddBox(c, myPicked.Contains(p) || p.IsReference ? 0.1 : 0.06, p.IsReference ? Colors.Black : Scene3D.GetColour(p.Value, min, max), p);
            }
            AddPlanes();
        }

        public void ResetModel()
        {
            myPicked.Clear();
            myRefPoints = new MP[0];
            ReDrawModel();
        }

        public void AddReferencePlaneVisual() { ReDrawModel(); }
        public void DeleteReferencePlaneVisual() { ReDrawModel(); }

        /// <summary>
        /// A hit point becomes the single reference (Ref1Mode) or one of three (Ref3Mode; the plane
        /// is set when the third is picked). Returns true when the reference changed.
        /// </summary>
        public bool MouseHit(RayMeshGeometry3DHitTestResult hit, int scale)
        {
            FlatnessPoint p = myScene.GetTag(hit) as FlatnessPoint;
            // When both flags are set, Ref1Mode wins.
            if (p == null || (!Ref1Mode && !Ref3Mode)) return false;
            if (Ref1Mode)
            {
                myPicked.Clear();
                myPicked.Add(p);
                myData.ReferenceHandler.SetSingleReferencePoint(p);
            }
            else
            {
                // A fourth pick, or a repeat of a picked point, starts a new set with this point.
                if (myPicked.Count == 3 || myPicked.Contains(p)) myPicked.Clear();
                myPicked.Add(p);
                if (myPicked.Count < 3) { ReDrawModel(); return false; }
                myData.ReferenceHandler.SetThreeReferencePoints(myPicked[0], myPicked[1], myPicked[2]);
            }
            // Copies the picked points, one in Ref1Mode and three in Ref3Mode, into MP entries
            // with their indices, coordinates and the point itself as Parent.
            myRefPoints = myPicked.Select(f => new MP() { OrigXIndex = f.XIndex, OrigYIndex = f.YIndex, X = f.X, Y = f.Y, Z = f.Z, isref = true, Parent = f }).ToArray();
            ReDrawModel();
            return true;
        }
    }
}
