/*
 * Builds a report bar chart of coupling gaps for a machine train with ReportChart.Draw, titled
 * with the selected machine's given name.
 */
using System.Collections.Generic;
using System.Drawing;
using EasyLink.Program.Summary;
using Measurements;
using Measurements.Utilities.Xml;

namespace EasyLink.Program.UI.MachineTrain
{
    /// <summary>
    /// Report picture of a machine train: one bar per coupling gap, titled with the selected
    /// machine's name.
    /// </summary>
    public class MachineTrainVisual : ProgramTopVisual
    {
        public enum CHARTYPE { ALL }

        public TrainMeasurementXml myData;

        public MachineTrainVisual(TrainMeasurementXml newData, int width, int height)
        {
            myData = newData;
        }

        /// <summary>The machine's given name, or "" when it has none.</summary>
        public static string GetMachineName(TrainMeasurementXml data, int machine)
        {
            // Missing data, a missing train or an index outside the machine list gives an empty
            // title instead of an exception.
            if (data == null || data.Train == null || machine < 0 || machine >= data.Train.Machines.Count) return "";
            return data.Train.Machines[machine].GivenName ?? "";
        }

        public Bitmap GetImage(int width, int height, Color background, UnitType unitType, double[] gaps, CHARTYPE type, int selected)
        {
            List<string> labels = new List<string>();
            List<double> values = new List<double>();
            // A null gaps array draws a chart with no bars. Otherwise gap i is labelled C(i+1), so
            // three gaps give C1, C2 and C3, each converted to unitType.
            if (gaps != null)
                for (int i = 0; i < gaps.Length; i++)
                {
                    labels.Add("C" + (i + 1));
                    values.Add(myData.UnitConverter.ToOutput(unitType, gaps[i]));
                }
            return ReportChart.Draw(width, height, background, GetMachineName(myData, selected), labels, values);
        }
    }
}
