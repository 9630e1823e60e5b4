/*
 * Turns one spindle measurement into a report chart. GetImage picks the horizontal or vertical
 * angle by chart type, converts it with the measurement's unit converter and the base length, and
 * draws it as a single unlabelled value titled with the chart type's name.
 */
using System.Drawing;
using EasyLink.Program.Summary;
using Measurements;

namespace EasyLink.Program.UI.Spindle
{
    /// <summary>
    /// Report picture of a spindle measurement: the horizontal or vertical angle over the given
    /// length.
    /// </summary>
    public class SpindleVisual : ProgramTopVisual
    {
        public enum CHARTYPE { HORIZONTAL, VERTICAL }

        public Measurements.Spindle.Spindle myData;

        public SpindleVisual(Measurements.Spindle.Spindle newData, int width, int height)
        {
            myData = newData;
        }

        public Bitmap GetImage(int width, int height, Color background, UnitType unitType, double baseLength, CHARTYPE type)
        {
            // Any chart type other than HORIZONTAL reads the vertical angle.
            double angle = type == CHARTYPE.HORIZONTAL ? myData.HorizontalAngle : myData.VerticalAngle;
            return ReportChart.Draw(width, height, background, type.ToString(), new[] { "" }, new[] { myData.UnitConverter.ToOutput(unitType, angle, baseLength) });
        }
    }
}
