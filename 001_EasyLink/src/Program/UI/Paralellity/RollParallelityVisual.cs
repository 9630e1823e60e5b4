using System.Collections.Generic;
using System.Drawing;
using EasyLink.Program.Summary;
using Measurements;
using Measurements.RollParallelity;

namespace EasyLink.Program.UI.Paralellity
{
    /// <summary>
    /// Report picture of a roll parallelism measurement: one bar per roll, its horizontal or
    /// vertical angle (over basePoints: one length for all rolls, or one per roll).
    /// </summary>
    public class RollParallelityVisual : ProgramTopVisual
    {
        public enum CHARTYPE { HORIZONTAL, VERTICAL }

        public RollingMillBase myData;

        public RollParallelityVisual(RollingMillBase newData, int width, int height)
        {
            myData = newData;
        }

        public Bitmap GetImage(int width, int height, Color background, UnitType unitType, double[] basePoints, CHARTYPE type)
        {
            List<string> labels = new List<string>();
            List<double> values = new List<double>();
            for (int i = 0; i < myData.Rolls.Count; i++)
            {
                double angle = type == CHARTYPE.HORIZONTAL ? myData.GetHorizontalAngle(i) : myData.GetVerticalAngle(i);
                labels.Add((i + 1).ToString());
                if (basePoints == null) values.Add(myData.UnitConverter.ToOutput(unitType, angle));
                else values.Add(myData.UnitConverter.ToOutput(unitType, angle, basePoints.Length == 1 ? basePoints[0] : basePoints[i]));
            }
            return ReportChart.Draw(width, height, background, type.ToString(), labels, values);
        }
    }
}
