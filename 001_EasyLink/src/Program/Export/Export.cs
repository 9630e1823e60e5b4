/*
 * Checks the input and output paths taken from the command line, works out one CSV output path for
 * each input file, and passes each pair to ExportCSV.Save. A single input file goes to a single
 * output file. An input directory produces one output per top-level XML file, placed inside the
 * output directory. The chosen format is held in _ExportType while Save runs and selects the
 * exporter for each file at the end. Any failed check prints a critical message and returns an
 * ERRORTYPE code before any file is written.
 */
using System;
using System.IO;
using System.Linq;
using EasyLink.Message;
using EasyLink.CommandLine;
using EasyLink.Program.Export.ExportCSV;

namespace EasyLink.Program.Export
{
    class Export
    {
        /// <summary>
        /// Result codes. Save returns OK, NO_INPUT_GIVEN, INPUT_DOES_NOT_EXIST, NO_OUTPUT_GIVEN,
        /// OUTPUT_DOES_NOT_EXIST or EXPORT_TYPE_NOT_SUPPORTED; ExportCSV.Save returns OK or one of
        /// the two program-type codes.
        /// </summary>
        public enum ERRORTYPE
        {
            UNKNOWN = 0,
            OK,
            NO_INPUT_GIVEN,
            INPUT_DOES_NOT_EXIST,
            NO_OUTPUT_GIVEN,
            OUTPUT_DOES_NOT_EXIST,
            EXPORT_TYPE_NOT_SUPPORTED,
            PROGRAM_TYPE_NOT_FOND_IN_INPUTFILE,
            PROGRAM_TYPE_NOT_SUPPORTED
        }

        public enum EXPORTYYPE
        {
            UNKNOWN = 0,
            CSV
        }

        /// <summary>
        /// Starts as UNKNOWN. Save sets it to CSV, or to UNKNOWN when the exporttype option names
        /// any other format.
        /// </summary>
        public EXPORTYYPE _ExportType = EXPORTYYPE.UNKNOWN;
        EXPORTYYPE ExportType
        {
            get
            {
                return _ExportType;
            }
        }

        /// <summary>
        /// Save
        /// </summary>
        /// <returns></returns>
        private ERRORTYPE Save()
        {
            // Input and output must both already exist, each as a file or a directory; the two
            // IsDirectory flags decide below how paths are paired.
            string inFilename = "";
            bool inIsDirectory = false;
            string outFilename = "";
            bool outIsDirectory = false;
            string expType;

            exportfilename[] myExportfilename = null;

            inFilename = CL.get("input");
            if (inFilename == null)
            {
                Stdout.PrintCritical(strings.NoInputFileGiven, CHANNEL.STDOUTGUI);
                return ERRORTYPE.NO_INPUT_GIVEN;
            }
            if (System.IO.Directory.Exists(inFilename))
            {
                inIsDirectory = true;
            }
            else if (System.IO.File.Exists(inFilename))
            {
                inIsDirectory = false;
            }
            else
            {
                Stdout.PrintCritical(strings.ErrorInputFile + "'" + inFilename + "' " + strings.DoesNotExist, CHANNEL.STDOUTGUI);
                return ERRORTYPE.INPUT_DOES_NOT_EXIST;
            }

            outFilename = CL.get("output");
            if (outFilename == null)
            {
                Stdout.PrintCritical(strings.NoInputFileGiven, CHANNEL.STDOUTGUI);
                return ERRORTYPE.NO_OUTPUT_GIVEN;
            }
            if (System.IO.Directory.Exists(outFilename))
            {
                outIsDirectory = true;
            }
            else if (System.IO.File.Exists(outFilename))
            {
                outIsDirectory = false;
            }
            else
            {
                Stdout.PrintCritical(strings.ErrorInputFile + "'" + outFilename + "' " + strings.DoesNotExist, CHANNEL.STDOUTGUI);
                return ERRORTYPE.OUTPUT_DOES_NOT_EXIST;
            }

            // A directory of inputs cannot be written into one file, so this combination is
            // rejected.
            if (inIsDirectory && !outIsDirectory)
            {
                Stdout.PrintCritical("Can not have input as directory and output as a filename", CHANNEL.STDOUTGUI);
                return ERRORTYPE.OUTPUT_DOES_NOT_EXIST;
            }
            // A file input with an output directory becomes a file in that directory named after
            // the input, e.g. m1.xml with folder out gives out/m1.csv. Clearing outIsDirectory
            // makes the next block treat it as a file.
            if (!inIsDirectory && outIsDirectory)
            {
                outIsDirectory = false;
                outFilename += (Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(inFilename) + ".csv");
            }
            if (!outIsDirectory)
            {
                outIsDirectory = false;
                // Every file output gets a .csv extension in its own directory, e.g. report.txt
                // becomes report.csv.
                outFilename = Path.Combine(Path.GetDirectoryName(outFilename), Path.GetFileNameWithoutExtension(outFilename) + ".csv");
            }

            // CSV is the default when no exporttype option is given.
            _ExportType = EXPORTYYPE.CSV;
            expType = CL.get("exporttype");
            if (expType != null)
            {
                // Trimming and lower-casing let ' CSV ' match csv.
                expType = expType.Trim().ToLower();
                switch(expType)
                {
                    default:
                        _ExportType = EXPORTYYPE.UNKNOWN;
                        break;
                    case "csv":
                        _ExportType = EXPORTYYPE.CSV;
                        break;
                }
                if (ExportType != EXPORTYYPE.CSV)
                {
                    Stdout.PrintCritical(strings.Error + " export type '" + expType + "' is not supported", CHANNEL.STDOUTGUI);
                    return ERRORTYPE.EXPORT_TYPE_NOT_SUPPORTED;
                }
            }

            if (inIsDirectory)
            {
                string[] inFilenames = null;
                // Only .xml files directly inside the directory are taken. An empty directory
                // gives no pairs, so nothing is exported and OK is still returned.
                inFilenames = System.IO.Directory.GetFiles(inFilename, "*.xml", SearchOption.TopDirectoryOnly);

                myExportfilename = new exportfilename[inFilenames.Count()];
                for (int i = 0; i < myExportfilename.Count(); i++)
                {
                    myExportfilename[i] = new exportfilename();
                    myExportfilename[i].infile = inFilenames[i];
                    // Each output is the input's base name plus .csv, inside the output directory.
                    myExportfilename[i].outfile = outFilename + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(inFilenames[i]) + ".csv";
                }
            }
            else
            {
                myExportfilename = new exportfilename[1];
                myExportfilename[0] = new exportfilename();
                myExportfilename[0].infile = inFilename;
                myExportfilename[0].outfile = outFilename;
            }

            // Each pair gets a new ExportCSV instance, so its PrgName belongs to that file only.
            foreach (exportfilename e in myExportfilename)
            {
                switch (ExportType)
                {
                    case EXPORTYYPE.CSV:
                        {
                            ExportCSV.ExportCSV myCsv = new ExportCSV.ExportCSV();
                            myCsv.Save(e.infile, e.outfile);
                        }
                        break;
                }
            }
            return ERRORTYPE.OK;
        }

        /// <summary>
        /// Pairs one input path with the output path it is exported to.
        /// </summary>
        class exportfilename
        {
            public string infile;
            public string outfile;
        }
    }
}
