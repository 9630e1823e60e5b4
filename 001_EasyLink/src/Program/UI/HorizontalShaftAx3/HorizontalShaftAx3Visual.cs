/*
 * Plots the foot values of a machine train on a Canvas. Each Draw rebuilds the TrainCalc from the
 * train, stores it in myDataCalc and plots the vertical and horizontal foot values as separate
 * series against foot distance. The screen redraw shows both series, and GetImage shows the subset
 * that the chart type asks for.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EasyLink.Information;
using Measurements.Shaft.Train;
using Measurements.Utilities.Xml;

namespace EasyLink.Program.UI.HorizontalShaftAx3
{
    /// <summary>
    /// Draws the vertical and horizontal foot values of the machine train against the foot
    /// distances.
    /// </summary>
    public class HorizontalShaftAx3Visual : ProgramTopVisual
    {
        public enum CHARTYPE { DISTANCE, COUPLINGHORIZONTAL, COUPLINGVERTICAL }

        public TrainMeasurementXml myData;
        public TrainCalc myDataCalc;

        private Canvas myViewPort;
        private Size myViewPortSize;

        public HorizontalShaftAx3Visual(TrainMeasurementXml newData, int width, int height)
            : this(newData, new Canvas() { Width = width, Height = height }, new Size(width, height))
        {
        }

        public HorizontalShaftAx3Visual(TrainMeasurementXml newData, Canvas newCanvas, Size newSize)
        {
            myData = newData;
            myViewPort = newCanvas;
            myViewPortSize = newSize;
            ReDrawModel();
        }

        private void Draw(Size size, bool vertical, bool horizontal)
        {
            // More than two machines: split couplings are taken into account, as in the report.
            myDataCalc = myData.Train.PopulateCalcObject(myData.Train.Machines.Count > 2);
            // Feet of all machines are joined in machine order, so both series share one X array
            // of foot distances.
            TrainFoot[] feet = myDataCalc.Machines.SelectMany(m => m.Feet).ToArray();
            double[] x = feet.Select(f => f.Distance).ToArray();
            VisualPlot plot = new VisualPlot();
            if (vertical)
                plot.AddSeries(Default.LegendColour.Vertical, x, feet.Select(f => f.VerticalValue).ToArray());
            if (horizontal)
                plot.AddSeries(Default.LegendColour.Horizontal, x, feet.Select(f => f.HorizontalValue).ToArray());
            // Old shapes are removed first, so each call replaces what the canvas showed.
            myViewPort.Children.Clear();
            plot.Draw(this, myViewPort, size);
        }

        public void ReDrawModel()
        {
            Draw(myViewPortSize, true, true);
        }

        public void ResetModel()
        {
            ReDrawModel();
        }

        public void SetSizeChanged(Size newSize)
        {
            myViewPortSize = newSize;
            ReDrawModel();
        }

        public System.Drawing.Bitmap GetImage(int width, int height, System.Drawing.Color background, Measurements.UnitType unit, CHARTYPE type, double angleBase)
        {
            // DISTANCE shows both series, COUPLINGHORIZONTAL only the horizontal one and
            // COUPLINGVERTICAL only the vertical one. The image is drawn on the screen canvas,
            // which keeps it until the next ReDrawModel.
            Draw(new Size(width, height), type != CHARTYPE.COUPLINGHORIZONTAL, type != CHARTYPE.COUPLINGVERTICAL);
            return VisualPlot.ToBitmap(myViewPort, width, height, background);
        }
    }
}
