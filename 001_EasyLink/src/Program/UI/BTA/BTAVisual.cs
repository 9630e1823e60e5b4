/*
 * Turns a BTA measurement into a report bitmap with ReportChart.Draw. GetImage picks the data by
 * chart type and titles the chart with the type's name.
 */
using System.Drawing;
using EasyLink.Program.Summary;

namespace EasyLink.Program.UI.BTA
{
    /// <summary>
    /// Report picture of a BTA measurement: the distance and disc thicknesses, or the coupling
    /// angle of the chosen direction.
    /// </summary>
    public class BTAVisual : ProgramTopVisual
    {
        public enum CHARTYPE { DISTANCE, COUPLINGHORIZONTAL, COUPLINGVERTICAL }

        public Measurements.BTA.BTA myData;

        public BTAVisual(Measurements.BTA.BTA newData, int width, int height)
        {
            myData = newData;
        }

        public Bitmap GetImage(int width, int height, Color background, CHARTYPE type)
        {
            // DISTANCE charts three bars: the distance in feet, labelled D, and the two disc
            // thicknesses that GetDiscThickness returns, labelled A and B.
            if (type == CHARTYPE.DISTANCE)
            {
                double offsetA, offsetB;
                myData.GetDiscThickness(out offsetA, out offsetB);
                return ReportChart.Draw(width, height, background, type.ToString(), new[] { "D", "A", "B" }, new[] { myData.DistanceFeets, offsetA, offsetB });
            }
            // Both coupling types chart one bar in degrees. Any type other than COUPLINGHORIZONTAL
            // reaches here as COUPLINGVERTICAL and gets the vertical angle.
            double angle = type == CHARTYPE.COUPLINGHORIZONTAL ? myData.HorizontalAngleDegrees : myData.VerticalAngleDegrees;
            return ReportChart.Draw(width, height, background, type.ToString(), new[] { "°" }, new[] { angle });
        }
    }
}
