/*
 * Turns a vertical shaft alignment into a report chart. GetImage fills parallel label and value
 * lists for the chosen chart type, then draws them under a title that is the type's name.
 */
using System.Collections.Generic;
using System.Drawing;
using EasyLink.Program.Summary;
using Measurements;
using Measurements.Shaft.Vertical;

namespace EasyLink.Program.UI.VerticalShaft
{
    /// <summary>
    /// Report picture of a vertical shaft measurement: the distances, the shims per bolt, or the
    /// offset and angle of the 9-3 or 6-12 direction.
    /// </summary>
    public class VerticalShaftVisual : ProgramTopVisual
    {
        public enum CHARTYPE { DISTANCE, SHIM, COUPLING93, COUPLING612 }

        public QUABETRO_ShaftAlignmentFlangeMounted myData;

        public VerticalShaftVisual(QUABETRO_ShaftAlignmentFlangeMounted newData, int width, int height)
        {
            myData = newData;
        }

        public Bitmap GetImage(int width, int height, Color background, UnitType unitType, CHARTYPE type, double baseLength)
        {
            // Labels and values stay index-aligned, because each case adds one value per label.
            List<string> labels = new List<string>();
            List<double> values = new List<double>();
            switch (type)
            {
                case CHARTYPE.DISTANCE:
                    labels.AddRange(new[] { "SC", "SM", "D" });
                    // These values, like the coupling offsets and angles, are passed as stored;
                    // the unit type is applied only to shims.
                    values.AddRange(new[] { myData.DistanceSC, myData.DistanceSM, myData.DiameterCoupling });
                    break;
                case CHARTYPE.SHIM:
                    // Bolts are numbered from 1 to FlangeBolts, so zero bolts give empty lists.
                    for (int i = 1; i <= myData.FlangeBolts; i++)
                    {
                        labels.Add(i.ToString());
                        values.Add(myData.UnitConverter.ToOutput(unitType, myData.GetShims(i)));
                    }
                    break;
                case CHARTYPE.COUPLING93:
                    labels.AddRange(new[] { "Offset", "Angle" });
                    values.AddRange(new[] { myData.Offset3To9, myData.Angle3To9 });
                    break;
                // Covers COUPLING612 and any value outside the named cases.
                default:
                    labels.AddRange(new[] { "Offset", "Angle" });
                    values.AddRange(new[] { myData.Offset6To12, myData.Angle6To12 });
                    break;
            }
            return ReportChart.Draw(width, height, background, type.ToString(), labels, values);
        }
    }
}
