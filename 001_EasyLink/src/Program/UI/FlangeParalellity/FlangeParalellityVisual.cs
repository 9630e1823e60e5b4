/*
 * Builds a report bar chart of a flange parallelism measurement with ReportChart.Draw, titled with
 * the chart type's name.
 */
using System.Drawing;
using System.Linq;
using EasyLink.Program.Summary;
using Measurements.FlangeParallelity;

namespace EasyLink.Program.UI.FlangeParalellity
{
    /// <summary>
    /// Report picture of a flange parallelism measurement: one bar per record (its Y value).
    /// </summary>
    public class FlangeParalellityVisual : ProgramTopVisual
    {
        public enum CHARTYPE { ALL }

        public FlangeParallellityMeasurement myData;

        public FlangeParalellityVisual(FlangeParallellityMeasurement newData, int width, int height)
        {
            myData = newData;
        }

        public Bitmap GetImage(int width, int height, Color background, CHARTYPE type)
        {
            // Each record's Y value becomes one bar, converted with
            // UnitType.AngleFractionShaftDefault rather than a unit the caller chooses. Bars are
            // labelled by position from 1, so three records give 1, 2 and 3.
            double[] values = myData.Records.Select(r => myData.UnitConverter.ToOutput(Measurements.UnitType.AngleFractionShaftDefault, r.ValueY)).ToArray();
            return ReportChart.Draw(width, height, background, type.ToString(), Enumerable.Range(1, values.Length).Select(i => i.ToString()).ToArray(), values);
        }
    }
}
