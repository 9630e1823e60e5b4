/*
 * Generate lets the user choose a template for appId, copies it to a free file name in the report
 * folder, and fills that copy from the measurement. CreateParser picks the parser for the
 * measurement type and loads the measurement into it. ExcelParser then replaces the template's
 * fields through the parser's replace method. A filled report is opened with the program
 * registered for its extension; a report that cannot be filled is deleted and Generate returns
 * false.
 */
using System;
using System.IO;
using System.Windows;
using EasyLink.Information;
using Measurements.Common;
using Measurements.Utilities.Xml;

namespace EasyLink.Program.Summary
{
    /// <summary>
    /// Report of a measurement file of a type without a program window: the user picks a
    /// template for the type, the template is copied to the report folder and filled, as the
    /// program windows' Report button does.
    /// </summary>
    public static class Report
    {
        public static bool Generate(Window owner, string filePath, DCF_ApplicationID appId)
        {
            string templatePath;
            // A cancelled dialog or a template path that no longer exists returns false before
            // anything is written.
            if (ChooseSummaryWindow.ShowMe(owner, out templatePath, appId) != ChooseSummaryWindow.RESULTBUTTON.OK || !File.Exists(templatePath)) return false;

            string name = Path.GetFileNameWithoutExtension(filePath);
            string extent = Path.GetExtension(templatePath);
            // The summarydir setting falls back to the measurement's own folder, both when the
            // setting is missing and when it is stored as an empty string.
            string dir = Info.get("summarydir", Path.GetDirectoryName(filePath));
            if (dir.Equals("")) dir = Path.GetDirectoryName(filePath);
            string report = Path.Combine(dir, name + extent);
            // The report never overwrites an earlier one. For example, run.xml with template
            // t.xlsx tries run.xlsx, then run(1).xlsx, then run(2).xlsx, and uses the first name
            // not taken.
            for (int i = 1; File.Exists(report); i++) report = Path.Combine(dir, name + "(" + i + ")" + extent);
            File.Copy(templatePath, report, true);

            // For types that CreateParser does not handle, parser is null, so done stays false and
            // the copied template is removed below.
            SummaryParser parser = CreateParser(filePath, appId);
            bool done = false;
            if (parser != null)
            {
                parser.SetFilePath(report);
                parser.SetTemplate(templatePath);
                // The copy is the file that gets filled, not the template. The parser still gets
                // the template path so it can look things up in it.
                done = new ExcelParser(null).readAndReplace(parser.replace, report);
            }
            if (done) System.Diagnostics.Process.Start(report);
            else
            {
                // A failed delete is ignored, so the caller still gets false rather than an
                // exception.
                try { File.Delete(report); }
                catch { }
            }
            return done;
        }

        /// <summary>The type's parser holding the measurement loaded from filePath, or null.</summary>
        public static SummaryParser CreateParser(string filePath, DCF_ApplicationID appId)
        {
            // Each case loads filePath with that type's own loader and hands the result to the
            // parser with SetRecord.
            switch (appId)
            {
                case DCF_ApplicationID.AppId_BTA:
                    BTA.BTAParser bta = new BTA.BTAParser();
                    bta.SetRecord(new BTACalculationsSaveLoad().LoadFile(filePath));
                    return bta;
                case DCF_ApplicationID.AppId_ShaftCardan:
                    Cardan.CardanParser cardan = new Cardan.CardanParser();
                    cardan.SetRecord(new CardanShaftXml().Load(filePath));
                    return cardan;
                case DCF_ApplicationID.AppId_FlangeParallellity:
                    FlangeParalellity.FlangeParalellityParser flange = new FlangeParalellity.FlangeParalellityParser();
                    flange.SetRecord(new FlangeParallellityXml().Load(filePath));
                    return flange;
                case DCF_ApplicationID.AppId_ShaftMachineTrain:
                case DCF_ApplicationID.AppId_ShaftMachineTrainSmall:
                    MachineTrain.MachineTrainParser train = new MachineTrain.MachineTrainParser();
                    train.SetRecord(TrainMeasurementXml.LoadFromFile(filePath, null));
                    return train;
                case DCF_ApplicationID.AppId_Parallelity:
                    Paralellity.ParalellityParser paralellity = new Paralellity.ParalellityParser();
                    paralellity.SetRecord(new ParalellityXml().Load(filePath));
                    return paralellity;
                case DCF_ApplicationID.AppId_Paraprism:
                case DCF_ApplicationID.AppId_Paralens:
                    // The same test picks both the parser and the mill class, so Paraprism always
                    // pairs parser A with RollingMillPrism, and Paralens always pairs parser B
                    // with RollingMillLens.
                    Paralellity.RollParallelityParserBase roll = appId == DCF_ApplicationID.AppId_Paraprism
                        ? (Paralellity.RollParallelityParserBase)new Paralellity.RollParallelityParserA() : new Paralellity.RollParallelityParserB();
                    Measurements.RollParallelity.RollingMillBase mill = appId == DCF_ApplicationID.AppId_Paraprism
                        ? (Measurements.RollParallelity.RollingMillBase)YAXLibSerializerUtils.DeserializeFromFile(filePath, typeof(Measurements.RollParallelity.RollingMillPrism))
                        : (Measurements.RollParallelity.RollingMillBase)YAXLibSerializerUtils.DeserializeFromFile(filePath, typeof(Measurements.RollParallelity.RollingMillLens));
                    // The deserialized mill is set up and given its FilePath before the parser
                    // receives it. The vibrometer case below likewise sets FilePath after loading.
                    mill.SetupAfterLoad(false);
                    mill.FilePath = filePath;
                    roll.SetRecord(mill);
                    return roll;
                case DCF_ApplicationID.AppId_SpindleDirection:
                    Spindle.SpindleParser spindle = new Spindle.SpindleParser();
                    spindle.SetRecord(new SpindleXml().Load(filePath));
                    return spindle;
                case DCF_ApplicationID.AppId_Squareness:
                    Squarness.SquarnessParser squarness = new Squarness.SquarnessParser();
                    squarness.SetRecord(new SquarnessXml().Load(filePath));
                    return squarness;
                case DCF_ApplicationID.AppId_ShaftVertical:
                    VerticalShaft.VerticalShaftParser vertical = new VerticalShaft.VerticalShaftParser();
                    vertical.SetRecord(VerticalShaftXml.Load(filePath));
                    return vertical;
                case DCF_ApplicationID.AppId_Vibrometer:
                    Measurements.Vibrometer.Vibrometer vibrometer = new Measurements.Vibrometer.Vibrometer();
                    new VibrometerXml(vibrometer).LoadFile(filePath);
                    vibrometer.FilePath = filePath;
                    Vibrometer.VibrometerParser vibro = new Vibrometer.VibrometerParser();
                    vibro.SetRecord(vibrometer);
                    return vibro;
            }
            // Any other id, including the types that open in a program window, gets no parser.
            return null;
        }
    }
}
