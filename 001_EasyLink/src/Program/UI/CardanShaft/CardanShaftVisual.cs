using System.Drawing;
using EasyLink.Program.Summary;
using Measurements;
using Measurements.Shaft.Cardan;

namespace EasyLink.Program.UI.CardanShaft
{
    /// <summary>
    /// Report picture of a cardan shaft measurement: the distances, or the angle of the chosen
    /// direction (as a gap over baseLength when one is given).
    /// </summary>
    public class CardanShaftVisual : ProgramTopVisual
    {
        public enum CHARTYPE { DISTANCE, COUPLINGHORIZONTAL, COUPLINGVERTICAL }

        public ShaftAlignmentCardan myData;

        public CardanShaftVisual(ShaftAlignmentCardan newData, int width, int height)
        {
            myData = newData;
        }

        public Bitmap GetImage(int width, int height, Color background, UnitType unitType, CHARTYPE type, double baseLength)
        {
            if (type == CHARTYPE.DISTANCE)
                return ReportChart.Draw(width, height, background, type.ToString(), new[] { "SM", "F1F2", "D" },
                    new[] { myData.DistanceSM, myData.DistanceF1F2, myData.ShaftDiameterM });
            double angle = type == CHARTYPE.COUPLINGHORIZONTAL ? myData.HorizontalAngle : myData.VerticalAngle;
            return ReportChart.Draw(width, height, background, type.ToString(), new[] { "" },
                new[] { myData.UnitConverter.ToOutput(unitType, angle, baseLength) });
        }
    }
}
