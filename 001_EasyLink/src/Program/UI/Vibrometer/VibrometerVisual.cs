/*
 * Turns a vibrometer measurement into a report chart of its positions. Each position's label is
 * its key followed by the first letter of every shown Selected axis at that position, and its
 * value is the count of those letters. Without Selected every value is zero, and the chart type
 * only sets the title.
 */
using System.Collections.Generic;
using System.Drawing;
using EasyLink.Program.Summary;
using Measurements.Vibrometer;

namespace EasyLink.Program.UI.Vibrometer
{
    /// <summary>
    /// Report picture of a vibrometer measurement: one mark per measured position, raised where
    /// a point of Selected is shown.
    /// </summary>
    public class VibrometerVisual : ProgramTopVisual
    {
        public enum CHARTYPE { ARROW, BEARINGCONDITION, TOTALLEVEL }

        public class VisiblePoint
        {
            public int point;
            public VibrometerPointAxis axis;
            public bool show;
        }

        public Measurements.Vibrometer.Vibrometer myData;
        public List<VisiblePoint> Selected;

        public VibrometerVisual(Measurements.Vibrometer.Vibrometer newData, int width, int height)
        {
            myData = newData;
        }

        public Bitmap GetImage(int width, int height, Color background, CHARTYPE type)
        {
            List<string> labels = new List<string>();
            List<double> values = new List<double>();
            foreach (int position in myData.MeasurementPoints.Positions.Keys)
            {
                string axes = "";
                if (Selected != null)
                    foreach (VisiblePoint p in Selected)
                        if (p.show && p.point == position) axes += p.axis.ToString().Substring(0, 1);
                labels.Add(position + axes);
                values.Add(axes.Length);
            }
            return ReportChart.Draw(width, height, background, type.ToString(), labels, values);
        }
    }
}
