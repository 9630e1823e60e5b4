/*
 * Shows a twist measurement as a plate picture with a height at each of its four corners, and
 * exports it to Excel. LoadData only stores the path; WindowLoaded reads the file and builds a
 * TwistVisual that draws into the window's viewport canvas, and size changes are forwarded to it
 * for a redraw. TwistVisual turns the single twist result into a 2×2 flatness section, sets a
 * global best reference and labels the four corner values on the picture. GetImage renders the
 * visual into a System.Drawing bitmap.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Imaging;
using EasyLink.Extra;

namespace EasyLink.Program.UI.Twist
{
    class Twist : ProgramTop2DWindow
    {
        /// <summary>
        /// Null until WindowLoaded has read a file; SetSizeChanged checks for this.
        /// </summary>
        public TwistVisual myVisual = null;
        
        public Twist(MainWindow newmyP) : base(newmyP)
        {
        }

        public override void SetSizeChanged(Size myNewViewPortSize)
        {
            myViewPortSize = myNewViewPortSize;
            if (myVisual != null)
            {
                myVisual.SetSizeChanged(myViewPortSize);
            }
        }

        public override void LoadData(string filePath)
        {
            // Nothing is read here; the file is parsed once the window has loaded.
            FilePath = filePath;
        }

        public override void WindowLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                myAppID = Measurements.Common.DCF_ApplicationID.AppId_Twist;
                // A missing file leaves myVisual null and the window empty. Any exception while
                // reading or drawing is logged with the file's content, reported to the user, and
                // closes the window.
                if (File.Exists(FilePath))
                {
                    Message.LogFile.PrintToLogFile("Twist: Reading the measurement file '" + FilePath + "'");
                    Measurements.Twist.Twist measurementRecord = Measurements.Utilities.Xml.TwistXml.LoadFromFile(FilePath);
                    // The record's own UnitConverter is configured before drawing, because the
                    // corner labels and the unit info are formatted through it.
                    SetUnitSystem(measurementRecord.UnitConverter);

                    myVisual = new TwistVisual(measurementRecord, myViewPortCanvas, myViewPortSize);

                    InitUI();
                }
            }
            catch (Exception ee)
            {
                EasyLink.Message.LogFile.PrintToLogFile("----------------- ERROR -----------------");
                EasyLink.Message.LogFile.PrintToLogFile("Excpetion thrown trying to read the measurement file '" + FilePath + "'");
                EasyLink.Message.LogFile.PrintToLogFile("-----------------------------------------");
                EasyLink.Message.LogFile.PrintToLogFile(ee.ToString());
                EasyLink.Message.LogFile.PrintToLogFile("-----------------------------------------");
                EasyLink.Message.LogFile.PrintFileToLogFile(FilePath);
                EasyLink.Message.LogFile.PrintToLogFile("-----------------------------------------");
                EasyLink.Extra.MessageBox.ShowMe(EasyLink.strings.ErrorInInputFile, "", null, EasyLink.Extra.MessageBox.TYPE.OK, EasyLink.Extra.MessageBox.IMAGE.NONE);
                Close();
            }
        }

        private void InitUI()
        {
            InfoLabel1.Content = strings.Unit;
            InfoLabel1.Visibility = System.Windows.Visibility.Visible;
            InfoText1.Visibility = System.Windows.Visibility.Visible;
            UpdateInfo();
        }

        public override void UpdateInfo()
        {
            // Reads the unit system from the loaded record's converter, so this must run only
            // after WindowLoaded has built myVisual.
            switch (myVisual.myData.UnitConverter.UnitSystem)
            {
                case Measurements.UnitConverter.UnitSystems.Imperial:
                    InfoText1.Content = strings.Imperial;
                    break;
                case Measurements.UnitConverter.UnitSystems.Metric:
                    InfoText1.Content = strings.Metric;
                    break;
                default:
                    InfoText1.Content = strings.Unknown;
                    break;
            }
        }

        public override bool GenerateReport(string sourceF, string templatePath)
        {
            EasyLink.Program.Summary.ExcelParser excelParser;
            Summary.Twist.TwistParser parser;

            // The parser gets the output file, the loaded record and the template before its
            // replace method is handed to the Excel parser, whose result is returned.
            excelParser = new EasyLink.Program.Summary.ExcelParser(StatusTextBox);
            parser = new EasyLink.Program.Summary.Twist.TwistParser();

            ProgramTopWindow.ShowMessageToUser(strings.CreatedFile + " " + System.IO.Path.GetFileName(sourceF));
            parser.SetFilePath(sourceF);
            parser.SetRecord(myVisual.myData);
            parser.SetTemplate(templatePath);
            return excelParser.readAndReplace(parser.replace, sourceF);
        }
    }

    class TwistVisual : ProgramTopVisual
    {
        private System.Windows.Controls.Canvas myViewPort = null;
        public Measurements.Twist.Twist myData;

        /// <summary>
        /// A two-by-two grid whose indexes [0..1, 0..1] are the four plate corners.
        /// </summary>
        private Measurements.Flatness.FlatnessSection f = new Measurements.Flatness.FlatnessSection(2, 2, 1.0, 1.0);

        private BitmapImage platta;

        private Size myViewPortSize;

        internal TwistVisual(Measurements.Twist.Twist newData, int width, int height)
            : base()
        {
            Canvas newCanvas = new Canvas();
            newCanvas.Width = width;
            newCanvas.Height = height;
            Init(newData, newCanvas, new Size(width, height));
        }

        internal TwistVisual(Measurements.Twist.Twist newData, Canvas newCanvas, Size myNewPortSize)
            : base()
        {
            Init(newData, newCanvas, myNewPortSize);
        }

        internal void Init(Measurements.Twist.Twist newData, Canvas newCanvas, Size myNewPortSize)
        {
            myData = newData;
            // Three corners are fixed at 0 and only [1,1] gets the twist result, so the whole
            // twist starts on one corner.
            double result = myData.Result;

            f.PointsArray[0, 0].CurrentValue = new Measurements.Common.GeoDetectorValue() { vertical = 0.0 };
            f.PointsArray[0, 1].CurrentValue = new Measurements.Common.GeoDetectorValue() { vertical = 0.0 };
            f.PointsArray[1, 0].CurrentValue = new Measurements.Common.GeoDetectorValue() { vertical = 0.0 };
            f.PointsArray[1, 1].CurrentValue = new Measurements.Common.GeoDetectorValue() { vertical = result };

            // A–D read each point's Value after this call, not the CurrentValue assigned above.
            f.SetBestReference(Measurements.Flatness.BestReferenceMode.Global);

            myViewPort = newCanvas;
            myViewPortSize = myNewPortSize;

            // The plate picture is loaded from the folder named by the enginepartimagedir setting.
            string imgOri = Information.Info.get("enginepartimagedir");

            platta = LoadImage(imgOri,"platta_twist_pdf.png");

            Update();            
            // Measure and Arrange lay the canvas out at the given size at once, so it has a layout
            // even without a window, as with the width/height constructor.
            myViewPort.Measure(myNewPortSize);
            myViewPort.Arrange(new Rect(0, 0, myNewPortSize.Width, myNewPortSize.Height));
        }

        // methods to get the height points for the 4 measurement points

        private double A
        {
            get
            {
                // A is corner [0,0], B is [1,0], C is [0,1] and D is [1,1], the corner that
                // received the twist result.
                return f.PointsArray[0, 0].Value;
            }
        }

        private double B
        {
            get
            {
                return f.PointsArray[1, 0].Value;
            }
        }

        private double C
        {
            get
            {
                return f.PointsArray[0, 1].Value;
            }
        }

        private double D
        {
            get
            {
                return f.PointsArray[1, 1].Value;
            }
        }

        private void Update()
        {
            // Clearing first makes every call, including on resize, redraw from scratch instead of
            // stacking copies.
            myViewPort.Children.Clear();

            // Twist graph
            Canvas twistGraph = GetImage((myViewPortSize.Width - platta.Width) / 2, (myViewPortSize.Height - platta.Height) / 2,
                platta.Width, platta.Height, platta, 0, true, false);
            // The picture is centered in the viewport: an 800-wide viewport and a 420-wide image
            // put its left edge at (800 − 420) / 2 = 190.
            myViewPort.Children.Add(twistGraph);

            // values
            
            twistGraph.Children.Add(GetBox(myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, A),
                13, 15, 156, 68)); // this is measure point 1 A

            // Box coordinates are fixed pixels on the picture canvas, not the viewport, so the
            // labels move with the centered picture; values are formatted as SmallDistance.
            twistGraph.Children.Add(GetBox(myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, B),
                260, 15, 402, 68)); // measure point 2 B

            twistGraph.Children.Add(GetBox(myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, C),
                13, 289, 156, 340));  // measure point 3 C

            twistGraph.Children.Add(GetBox(myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, D),
                260, 289, 402, 340)); // measure point 4 D
        }

        private UIElement GetBox(string p, int x1, int y1, int x2, int y2)
        {
            double height;
            double width;            
            // The two corners become a size and position: (13, 15)–(156, 68) gives a 143 × 53 box
            // at (13, 15). The measured width and height outputs are discarded.
            return GetTextBox(p, System.Windows.Media.Brushes.Black, x2 - x1, y2 - y1, x1, y1, out width,out height,-1,0);
        }

        internal void SetSizeChanged(Size myViewPortSize)
        {
            this.myViewPortSize = myViewPortSize;
            Update();
        }

        public System.Drawing.Bitmap GetImage(int width, int height, System.Drawing.Color BKGC)
        {
            RenderTargetBitmap renderTargetBitmap = null;
            // 96 DPI makes one device-independent unit equal one bitmap pixel.
            renderTargetBitmap = new RenderTargetBitmap(width, height, 96, 96, System.Windows.Media.PixelFormats.Default);

            System.Windows.Media.Imaging.BitmapEncoder encoder = new PngBitmapEncoder();
            System.IO.MemoryStream memoryStream = new MemoryStream();

            Canvas tempP = new Canvas();
            tempP.Width = width;
            tempP.Height = height;
            tempP.Children.Add(myViewPort);
            renderTargetBitmap.Render(tempP);

            encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(renderTargetBitmap));
            encoder.Save(memoryStream);
            // Rewinds the stream so Image.FromStream reads the PNG from its start.
            memoryStream.Position = 0;

            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(width, height);
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap))
            {
                // The background is filled first and the rendered PNG drawn over it, so
                // transparent parts show BKGC.
                g.FillRectangle(new System.Drawing.SolidBrush(BKGC), 0, 0, width, height);
                using (System.Drawing.Image image = System.Drawing.Image.FromStream(memoryStream))
                {
                    g.DrawImage(image, 0, 0, width, height);
                }
            }
            return bitmap;
        }
    }
}
