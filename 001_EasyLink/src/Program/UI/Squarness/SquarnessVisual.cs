/*
 * Turns one squareness measurement into a report chart. GetImage converts the stored angle with
 * the measurement's unit converter and the base length, and draws it as one unlabelled value.
 */
using System.Drawing;
using EasyLink.Program.Summary;
using Measurements;

namespace EasyLink.Program.UI.Squarness
{
    /// <summary>
    /// Report picture of a squareness measurement: the angle over the given length.
    /// </summary>
    public class SquarnessVisual : ProgramTopVisual
    {
        public enum CHARTYPE { ALL }

        public Measurements.Squarness.Squarness myData;

        public SquarnessVisual(Measurements.Squarness.Squarness newData, int width, int height)
        {
            myData = newData;
        }

        public Bitmap GetImage(int width, int height, Color background, UnitType unitType, double baseLength, CHARTYPE type)
        {
            // The chart title is the type's name, and ALL is the only type.
            return ReportChart.Draw(width, height, background, type.ToString(), new[] { "" },
                new[] { myData.UnitConverter.ToOutput(unitType, myData.Angle, baseLength) });
        }
    }
}
