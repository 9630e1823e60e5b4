/*
 * Loads a flange flatness measurement file and shows it in three tabbed views: a 3D flange
 * surface, a taper plot between two chosen circles and a waviness plot of one circle. Each view is
 * drawn by its own visual object, and all three visuals share the same loaded measurement.
 * LoadData only stores the path. WindowLoaded reads the file, builds the three visuals and then
 * the UI, so the other methods assume myVisual and its siblings exist. Radio buttons, check boxes,
 * combo boxes and keys change the reference or best-fit mode or the chosen circles, ask the
 * matching visual to redraw, and then call UpdateInfo to refill the statistics labels and point
 * tables. Info tab and list view indices are positional: one entry per circle, followed by the
 * taper entry and then the waviness entry.
 */
using EasyLink.Extra;
using EasyLink.Information;
using EasyLink.Message;
using EasyLink.Program.Summary;
using EasyLink.Program.Summary.Flange;
using Measurements;
using Measurements.FlangeFlatness;
using Measurements.Utilities.Xml;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using MessageBox = EasyLink.Extra.MessageBox;

namespace EasyLink.Program.UI.FlangeFlatness
{
    /// <summary>
    /// Overrides the hooks of ProgramTop3DWindow for flange data. The drawing itself is delegated
    /// to FlangeFlatnessVisual, FlangeFlatnessTaperVisual and FlangeFlatnessWavinessVisual, while
    /// this class builds the controls and keeps them in step with the data.
    /// </summary>
    public class FlangeFlatness : ProgramTop3DWindow
    {
        #region Data

        /// <summary>
        /// Used as the left and top offset of myTabControl on the viewport canvas. It is also
        /// passed as the first argument when the two best-fit centering radio buttons are created
        /// in SetUpFlangeUI.
        /// </summary>
        private const int TABBORDER = 10;               // Border

        /// <summary>
        /// Segment count passed to FlangeFlatnessVisual when the 3D flange is built in
        /// WindowLoaded.
        /// </summary>
        public const int CIRCLESEGMENTS = 360;

        /// <summary>
        /// Read by ModelView_Exit to decide whether to prompt the user. Within this class it only
        /// changes through SetViewChanged.
        /// </summary>
        private bool viewChanged = false;

        /// <summary>
        /// The three commando grids all go into the same cell of CommandoGrid. mySelectionChanged
        /// makes only the one for the selected view visible.
        /// </summary>
        private Grid myFlangeCommandoGrid = new Grid();         // UI commando's for the flange visuals
        private Grid myTaperCommandoGrid = new Grid();          // UI commando's for the taper visuals
        private Grid myWavinessCommandoGrid = new Grid();       // UI commando's for the waviness visuals

        /// <summary>
        /// One dictionary per circle, in circle order, filled in SetUpFlangeUI with the keys Min,
        /// Max, Peak-To-Peak, Average, Average deviation, RMS and Standard deviation. UpdateInfo
        /// looks the labels up by these exact strings, so a key renamed in only one place throws
        /// KeyNotFoundException there.
        /// </summary>
        private List<Dictionary<string, Label>> _statisticsLabels = new List<Dictionary<string, Label>>();    // Stores the info for the statistics part

        /// <summary>
        /// Tab order is fixed as flange (0), taper (1), waviness (2). mySelectionChanged and
        /// UpdateInfo both branch on SelectedIndex, so changing the order means changing both
        /// methods.
        /// </summary>
        public TabControl myTabControl = new TabControl();      // Control for switching between flange / taper / waviness
        public TabItem myFlangeTabItem = null;
        public TabItem myTaperTabItem = null;
        public TabItem myWavinessTabItem = null;

        /// <summary>
        /// Shown as the content of the flange tab. WindowLoaded also hands it to the base as
        /// myViewPort3D.
        /// </summary>
        private Viewport3D my3DViewport = new Viewport3D();     // For flange drawing
        private Canvas myTaperCanvas = new Canvas();            // For Taper drawing
        private Canvas myWavinessCanvas = new Canvas();         // For Waviness drawing

        /// <summary>
        /// Null until WindowLoaded has read the file successfully. SetSizeChanged checks for null,
        /// but most other methods dereference these visuals directly.
        /// </summary>
        private FlangeFlatnessVisual myVisual = null;           // Flange visual
        private FlangeFlatnessTaperVisual myTaperVisual = null;           // Taper visual
        private FlangeFlatnessWavinessVisual myWavinessVisual = null;           // Waviness visual

        /// <summary>
        /// Filled in SetUpFlangeUI in a fixed order: one list per circle at indices 0 to Count-1,
        /// the taper table at Count and the waviness table at Count+1. UpdateInfo writes to these
        /// indices directly.
        /// </summary>
        public List<ListView> myListView = new List<ListView>();                  // The info for the flange is stored here
        /// <summary>
        /// Holds the scroll viewers in the same order as myListView. SetSizeChanged gives each of
        /// them a new height.
        /// </summary>
        public List<ScrollViewer> myScrollViewer = new List<ScrollViewer>();    // Scroll's the listview's

        /// <summary>
        /// Items are strings of the form "Id Diameter". The selection handlers take the text before
        /// the first space as the circle Id.
        /// </summary>
        private ComboBox myTaperCircleOneComboBox = new ComboBox(); // Lists the circles
        private ComboBox myTaperCircleTwoComboBox = new ComboBox(); // Lists the circles
        /// <summary>
        /// Lists the Ids of FlangeFlatnessWavinessVisual.CalcModeType. The selected string is
        /// passed straight to the visual's CalcModeID.
        /// </summary>
        private ComboBox myWavinessWavinessComboBox = new ComboBox();       // Lists the circles
        private ComboBox myWavinessCircleOneComboBox = new ComboBox();      // Lists the circles

        /// <summary>
        /// Stays null until SetUpFlangeUI creates it. ResetUI and the mouse hit-test callback
        /// dereference it, so they can run only after the UI has been built.
        /// </summary>
        RadioButton myNoRefPlaneRadioButton = null;     // Flange commado
        /// <summary>
        /// The instances created here are replaced by the buttons returned from AddRadioButtonToUI
        /// in SetUpFlangeUI. The event handlers compare the sender against the replacing instances.
        /// </summary>
        RadioButton myOneRefPoint = new RadioButton();     // Flange commado
        RadioButton myRefPlaneRadioButton = new RadioButton();     // Flange commado
        RadioButton myThreeRefPoint = new RadioButton();     // Flange commado
        RadioButton myRefGlobalRadioButton = new RadioButton();     // Flange commado
        RadioButton myRefNegativeRadioButton = new RadioButton();   // Flange commado
        RadioButton myRefPositiveRadioButton = new RadioButton();   // Flange commado
        RadioButton myBestFitRadioButton = new RadioButton();       // Flange commado
        RadioButton myBestFitPositiveRadioButton = new RadioButton();       // Flange commado
        RadioButton myBestFitAvarageCenteredRadioButton = new RadioButton();    // Flange commado
        RadioButton myBestFitZeroCenteredRadioButton = new RadioButton();       // Flange commado
        RadioButton myBestFitNegativeRadioButton = new RadioButton();       // Flange commado
        CheckBox myRefCheckBoxButton = new CheckBox();              // Flange commado
        CheckBox myLegendPointCheckBoxButton = new CheckBox();      // Flange commado
        CheckBox myScalePointCheckBoxButton = new CheckBox();       // Flange commado

        #endregion

        /// <summary>
        /// Only passes the main window to the base. The file is read later, in WindowLoaded, after
        /// LoadData has stored the path.
        /// </summary>
        public FlangeFlatness(MainWindow newmyP)
            : base(newmyP)
        {
        }

        /// <summary>
        /// 3DView : Constructor
        /// Will enable the WRZ X Y Z sliders.
        /// </summary>
        public override void Constructor()
        {
            // The Y rotation and zoom controls are configured here. SetUpFlangeUI configures the
            // X, Y, Z, scale and zoom controls again once the data has been loaded.
            SetSpaceControlY(false, 0, 360, 0);
            SetZoomSlider(false, 1, 100, 75);
        }

        /// <summary>
        /// NumberView : Resize View
        /// Resize the layout of the number view, when the windows is resized.
        /// </summary>
        public override void SetSizeChanged(Size myNewViewPortSize)
        {
            myViewPortSize = myNewViewPortSize;

            // The tab control is 20 pixels smaller than the viewport in each direction, and its
            // content is 95 percent of the tab control. For a 1000 x 700 viewport the tab control
            // becomes 980 x 680, and the 3D viewport and all three visuals get 931 x 646.
            double w = myViewPortSize.Width - 20;
            double h = myViewPortSize.Height - 20;

            myTabControl.Width = w;
            myTabControl.Height = h;
            Size viewPortSmallerSize = new Size(myTabControl.Width * 0.95, myTabControl.Height * 0.95);

            if (my3DViewport != null)
            {
                my3DViewport.Width = viewPortSmallerSize.Width;
                my3DViewport.Height = viewPortSmallerSize.Height;
            }

            // The visuals are null before WindowLoaded has read the file, and they stay null when
            // the file is missing or fails to load. Each one is therefore checked before it is
            // resized.
            if (myVisual != null)
            {
                myVisual.SetSizeChanged(viewPortSmallerSize);
            }

            if (myTaperVisual != null)
            {
                myTaperVisual.SetSizeChanged(viewPortSmallerSize);
            }

            if (myWavinessVisual != null)
            {
                myWavinessVisual.SetSizeChanged(viewPortSmallerSize);
            }

            if (myScrollViewer != null)
            {
                // Each table gets the viewport height minus ten copy-button heights, clamped at
                // zero. With a 700 pixel viewport and a 25 pixel button that is 450. On the circle
                // tabs, the MaxHeight of 550 set in SetUpFlangeUI still caps the result.
                for (int count = 0; count < myScrollViewer.Count(); count++)
                {
                    myScrollViewer[count].Height = Math.Max(0, myViewPortSize.Height - CopyButton.ActualHeight * 10);
                }
            }
        }

        // Open a flatness file 
        public override void LoadData(string filePath)
        {
            // Only records the path. Nothing is read until WindowLoaded, so LoadData has to be
            // called before the window loads.
            FilePath = filePath;
        }

        /// <summary>
        /// 3DView : Window load event
        /// Draw the initial model and build the UI.
        /// </summary>
        public override void WindowLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The application id is set before the file is read, whether or not reading later
                // succeeds.
                myAppID = Measurements.Common.DCF_ApplicationID.AppId_FlangeFlatness;

                // Read the measurement file
                if (File.Exists(FilePath))
                {
                    // When the file does not exist, nothing in this block runs: no visuals or UI
                    // are built, and the method goes straight on to the start-up tip below.
                    DateTime Dtime = DateTime.Now;
                    FlangeFlatnessXml fileReader = new FlangeFlatnessXml();

                    LogFile.PrintToLogFile("Flange flatness: Reading the measurement file '" + FilePath + "'");
                    // A nonzero NumberOfSections marks sectioned data, which the next block
                    // converts into one unsectioned flange before any visual sees it.
                    Measurements.FlangeFlatness.FlangeFlatness file = fileReader.Load(FilePath);
                    if (file.Config.NumberOfSections != 0)
                    {
                        // temp keeps the object returned by Load, so that CopyTo can be called
                        // from it onto the converted flange after file has been reassigned.
                        Measurements.Measurement temp = file;
                        // The sectioned form is taken from the same reader after Load. It is
                        // converted to a single flange and its missing values are filled by
                        // interpolation. BestFitCircle is then set from the sectioned
                        // configuration's circle count.
                        SectionedFlangeFlatness sectFile = fileReader.GetSectionedFlangeFlatness();
                        file = sectFile.ConvertToUnsectionedFlange();
                        file.InterpolateMissingValues();
                        file.BestFitCircle = sectFile.sectConfig.CircleCount;
                        temp.CopyTo((Measurements.Measurement)file);
                    }

                    // The "ss" format prints only the seconds component of the elapsed TimeSpan,
                    // so an elapsed time of 75 seconds is logged as 15.
                    LogFile.PrintToLogFile("Flange flatness: Reading the measurement file 2: " + (DateTime.Now - Dtime).ToString("ss"));

                    // Create the visuals
                    myVisual = new FlangeFlatnessVisual(file, CIRCLESEGMENTS, my3DViewport, myViewPortSize);
                    // All three visuals receive the same measurement object and the current
                    // viewport size. The taper and waviness visuals draw on their own canvases
                    // rather than on the 3D viewport.
                    myTaperVisual = new FlangeFlatnessTaperVisual(file, myTaperCanvas, myViewPortSize);
                    myWavinessVisual = new FlangeFlatnessWavinessVisual(file, myWavinessCanvas, myViewPortSize);

                    // The base window gets the flange data's unit converter. SetUpFlangeUI then
                    // adjusts its temperature and distance units from the stored settings.
                    SetUnitSystem(myVisual.myData.UnitConverter);

                    // The UI is built only after all three visuals exist, because every setup step
                    // reads circle data from them.
                    InitUI();
                }
            }
            catch (Exception ee)
            {
                // Any exception while reading, converting or building the UI lands here. The
                // exception and the whole input file are logged, the user sees the input-file
                // error, and the window is closed.
                LogFile.PrintToLogFile("----------------- ERROR -----------------");
                LogFile.PrintToLogFile("Excpetion thrown trying to read the measurement file '" + FilePath + "'");
                LogFile.PrintToLogFile("-----------------------------------------");
                LogFile.PrintToLogFile(ee.ToString());
                LogFile.PrintToLogFile("-----------------------------------------");
                LogFile.PrintFileToLogFile(FilePath);
                LogFile.PrintToLogFile("-----------------------------------------");
                MessageBox.ShowMe(strings.ErrorInInputFile, "", null, MessageBox.TYPE.OK, MessageBox.IMAGE.NONE);
                this.Close();
            }

            // These two lines run on every path: after success, when the file is missing, and
            // after the catch block has closed the window.
            myViewPort3D = my3DViewport;
            TipWindow.ShowMe(this, "FlangeStartUpTip", strings.FlangeStartUpTip, false, true, TipWindow.TYPE.OK);
        }

        private void InitUI()
        {
            // Order matters. SetUpFlangeUI fills myListView and _statisticsLabels and selects the
            // flange tab. The taper and waviness setups then select combo items, which fires their
            // handlers, and those handlers call UpdateInfo on those lists. The final UpdateInfo
            // fills the tables for the initial state.
            SetUpFlangeUI();
            SetUpTaperUI();
            SetUpWavinessUI();

            ResetButtonClick(null, null);

            UpdateInfo();
        }



        // FLANGE


        /// <summary>
        /// Object managment:
        ///  Flatness 3D tabpage layout 
        /// </summary>
        /// <param name="">none</param> 
        private void SetUpFlangeUI()
        {
            ColumnDefinition myColumn;
            RowDefinition myRow;
            GridView myGridView = new GridView();
            GridViewColumn myGridViewColumn = null;
            DataTemplate myItemModelTemplate = new DataTemplate();
            FrameworkElementFactory myLabelFactory = null;
            TabItem myTabItem = null;

            int ListViewID = 0;

            // Info.get is queried with an empty default. When the stored value matches neither
            // localized name, the converter keeps the temperature unit it was loaded with. The
            // distance check below works the same way.
            if (Info.get("temperature", "", null).Equals(strings.Celsius))
                myVisual.myData.UnitConverter.TemperatureUnit = Measurements.UnitConverter.TemperatureUnits.Celsius;
            else if (Info.get("temperature", "", null).Equals(strings.Fahrenheit))
                myVisual.myData.UnitConverter.TemperatureUnit = Measurements.UnitConverter.TemperatureUnits.Fahrenheit;

            if (Info.get("distance", "", null).Equals(strings.Metric))
                myVisual.myData.UnitConverter.UnitSystem = Measurements.UnitConverter.UnitSystems.Metric;
            else if (Info.get("distance", "", null).Equals(strings.Imperial))
                myVisual.myData.UnitConverter.UnitSystem = Measurements.UnitConverter.UnitSystems.Imperial;

            // Fill Info Tab

            InfoTabCommon.Name = strings.CommonInfo;
            InfoTabCommon.Header = strings.CommonInfo;

            // The eight common captions are set once here. Their values go into InfoText1 to
            // InfoText8 in UpdateInfo.
            InfoLabel1.Content = strings.NrOfCircles;
            InfoLabel2.Content = strings.NrOfPoints;
            InfoLabel3.Content = strings.Unit;
            InfoLabel4.Content = strings.OuterCircleDiameter;
            InfoLabel5.Content = strings.Min;
            InfoLabel6.Content = strings.Max;
            InfoLabel7.Content = strings.PeakToPeak;
            InfoLabel8.Content = strings.Average;

            // Builds one info tab per circle, holding the circle diameter and seven statistics
            // above a point table. The labels that hold values are stored in dictLables, so
            // UpdateInfo can refresh them without rebuilding the grid.
            for (int circleNo = 0; circleNo < myVisual.myData.Circles.Count(); circleNo++)
            {
                var dictLables = new Dictionary<string, Label>();
                _statisticsLabels.Add(dictLables);

                ScrollViewer myScrollView = null;
                ListView myListViewCircle = new ListView();

                myTabItem = new TabItem();

                Byte[] circleID = new Byte[1];

                // Init the statistics screen

                myScrollView = new ScrollViewer();
                myScrollView.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                myScrollView.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                myScrollView.Content = myListViewCircle;

                myScrollViewer.Add(myScrollView);

                Grid myGrid = new Grid();

                AddLabelToUI(0, 0, myGrid, strings.CircleDiameter, Brushes.Black, true, true);
                // The diameter uses the LargeDistance unit type, while the statistics below use
                // SmallDistance. Both are formatted in the converter's current unit system.
                string result = myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.LargeDistance, myVisual.myData.Circles[circleNo].Diameter);
                AddLabelToUI(1, 0, myGrid, result, Brushes.Black, true, false);

                AddLabelToUI(0, 1, myGrid, strings.Min, Brushes.Black, true, true);
                dictLables.Add("Min", AddLabelToUI(1, 1, myGrid, myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myVisual.myData.Circles[circleNo].Statistics.Min), Brushes.Black, true, true));

                AddLabelToUI(0, 2, myGrid, strings.Max, Brushes.Black, true, true);
                dictLables.Add("Max", AddLabelToUI(1, 2, myGrid, myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myVisual.myData.Circles[circleNo].Statistics.Max), Brushes.Black, true, true));

                AddLabelToUI(0, 3, myGrid, strings.PeakToPeak, Brushes.Black, true, true);
                dictLables.Add("Peak-To-Peak", AddLabelToUI(1, 3, myGrid, myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myVisual.myData.Circles[circleNo].Statistics.PeakToPeak), Brushes.Black, true, true));

                AddLabelToUI(0, 4, myGrid, strings.Average, Brushes.Black, true, true);
                dictLables.Add("Average", AddLabelToUI(1, 4, myGrid, myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myVisual.myData.Circles[circleNo].Statistics.Average), Brushes.Black, true, true));

                AddLabelToUI(0, 5, myGrid, strings.Avdev, Brushes.Black, true, true);
                dictLables.Add("Average deviation", AddLabelToUI(1, 5, myGrid, myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myVisual.myData.Circles[circleNo].Statistics.Avdev), Brushes.Black, true, true));

                AddLabelToUI(0, 6, myGrid, strings.RMS, Brushes.Black, true, true);
                dictLables.Add("RMS", AddLabelToUI(1, 6, myGrid, myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myVisual.myData.Circles[circleNo].Statistics.RMS), Brushes.Black, true, true));

                AddLabelToUI(0, 7, myGrid, strings.Stddev, Brushes.Black, true, true);
                dictLables.Add("Standard deviation", AddLabelToUI(1, 7, myGrid, myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myVisual.myData.Circles[circleNo].Statistics.Stddev), Brushes.Black, true, true));

                myRow = new RowDefinition();
                myRow.Height = new GridLength(1, GridUnitType.Auto);
                myGrid.RowDefinitions.Add(myRow);

                Grid.SetColumn(myScrollView, 0);
                Grid.SetRow(myScrollView, 15);
                Grid.SetColumnSpan(myScrollView, 2);
                // Caps the point table at 550 pixels, whatever height SetSizeChanged assigns.
                myScrollView.MaxHeight = 550;
                myGrid.Children.Add(myScrollView);

                myTabItem.Content = myGrid;
                ASCIIEncoding encoding = new ASCIIEncoding();
                // Tab names are letters derived from the circle index. 65 is the ASCII code of
                // 'A', so circle 0 becomes tab A, circle 1 tab B, and so on.
                circleID[0] = System.Convert.ToByte((circleNo + 65));
                myTabItem.Name = encoding.GetString(circleID);
                myTabItem.Header = encoding.GetString(circleID);

                myListView.Add(myListViewCircle);

                // ListViewID counts the list views added so far, so myListView[ListViewID] is
                // always the list just added in this iteration.
                myListView[ListViewID].Background = new ImageBrush(Directories.GetBackgroundImage());

                // Create the new Grid View
                myGridView = new GridView();
                // The columns bind to Point, REF and V, which are the properties of ValueData.
                // UpdateInfo adds ValueData objects as the rows.
                myListView[ListViewID].View = myGridView;

                // Add column with the points, auto numbering
                myGridViewColumn = new GridViewColumn();
                myGridViewColumn.Header = strings.Point;
                myItemModelTemplate = new DataTemplate();
                myLabelFactory = new FrameworkElementFactory(typeof(TextBlock));
                myLabelFactory.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Right);
                myLabelFactory.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("Point"));
                myItemModelTemplate.VisualTree = myLabelFactory;
                myGridViewColumn.CellTemplate = myItemModelTemplate;
                myGridView.Columns.Add(myGridViewColumn);

                // Add column with the value REF or ""
                myGridViewColumn = new GridViewColumn();
                myGridViewColumn.Header = strings.Reference;
                myItemModelTemplate = new DataTemplate();
                myLabelFactory = new FrameworkElementFactory(typeof(TextBlock));
                myLabelFactory.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Right);
                myLabelFactory.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("REF"));
                myItemModelTemplate.VisualTree = myLabelFactory;
                myGridViewColumn.CellTemplate = myItemModelTemplate;
                myGridView.Columns.Add(myGridViewColumn);

                // Add column with the value
                myGridViewColumn = new GridViewColumn();
                myGridViewColumn.Header = strings.Value;
                myItemModelTemplate = new DataTemplate();
                myLabelFactory = new FrameworkElementFactory(typeof(TextBlock));
                myLabelFactory.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Right);
                myLabelFactory.SetValue(TextBlock.ForegroundProperty, Brushes.Black);
                myLabelFactory.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("V"));
                myItemModelTemplate.VisualTree = myLabelFactory;
                myGridViewColumn.CellTemplate = myItemModelTemplate;
                myGridView.Columns.Add(myGridViewColumn);
                InfoTabControl.Items.Add(myTabItem);
                ListViewID++;
            }

            // Taper statistics
            {
                // The taper table tab has only a point column and a value column. It is added
                // hidden, and mySelectionChanged shows it when the taper view is chosen. Its list
                // sits at myListView[Count].
                ScrollViewer myScrollView = null;
                ListView myListViewCircle = new ListView();

                myTabItem = new TabItem();

                Byte[] circleID = new Byte[1];

                // Init the statistics screen

                myScrollView = new ScrollViewer();
                myScrollView.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                myScrollView.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                myScrollView.Content = myListViewCircle;

                myScrollViewer.Add(myScrollView);

                Grid myGrid = new Grid();

                myRow = new RowDefinition();
                myRow.Height = new GridLength(1, GridUnitType.Auto);
                myGrid.RowDefinitions.Add(myRow);

                Grid.SetColumn(myScrollView, 0);
                Grid.SetRow(myScrollView, 1);
                Grid.SetColumnSpan(myScrollView, 2);
                myGrid.Children.Add(myScrollView);

                myTabItem.Content = myGrid;
                // Unlike the circle tabs, this tab has a fixed name and a localized header.
                myTabItem.Name = "TaperTable";
                myTabItem.Header = strings.TaperTable;

                myListView.Add(myListViewCircle);

                myListView[ListViewID].Background = new ImageBrush(Directories.GetBackgroundImage());

                // Create the new Grid View
                myGridView = new GridView();
                myListView[ListViewID].View = myGridView;

                // Add column with the points, auto numbering
                myGridViewColumn = new GridViewColumn();
                myGridViewColumn.Header = strings.Point;
                myItemModelTemplate = new DataTemplate();
                myLabelFactory = new FrameworkElementFactory(typeof(TextBlock));
                myLabelFactory.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Right);
                myLabelFactory.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("Point"));
                myItemModelTemplate.VisualTree = myLabelFactory;
                myGridViewColumn.CellTemplate = myItemModelTemplate;
                myGridView.Columns.Add(myGridViewColumn);

                // Add column with the value
                myGridViewColumn = new GridViewColumn();
                myGridViewColumn.Header = strings.Value;
                myItemModelTemplate = new DataTemplate();
                myLabelFactory = new FrameworkElementFactory(typeof(TextBlock));
                myLabelFactory.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Right);
                myLabelFactory.SetValue(TextBlock.ForegroundProperty, Brushes.Black);
                myLabelFactory.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("V"));
                myItemModelTemplate.VisualTree = myLabelFactory;
                myGridViewColumn.CellTemplate = myItemModelTemplate;
                myGridView.Columns.Add(myGridViewColumn);

                myTabItem.Visibility = System.Windows.Visibility.Hidden;

                InfoTabControl.Items.Add(myTabItem);
                ListViewID++;
            }

            // Waviness statistics
            {
                // The waviness table is built like the taper table, is also added hidden, and its
                // list sits at myListView[Count+1].
                ScrollViewer myScrollView = null;
                ListView myListViewCircle = new ListView();

                myTabItem = new TabItem();

                Byte[] circleID = new Byte[1];

                // Init the statistics screen

                myScrollView = new ScrollViewer();
                myScrollView.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                myScrollView.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                myScrollView.Content = myListViewCircle;

                myScrollViewer.Add(myScrollView);

                Grid myGrid = new Grid();

                myRow = new RowDefinition();
                myRow.Height = new GridLength(1, GridUnitType.Auto);
                myGrid.RowDefinitions.Add(myRow);

                Grid.SetColumn(myScrollView, 0);
                Grid.SetRow(myScrollView, 1);
                Grid.SetColumnSpan(myScrollView, 2);
                myGrid.Children.Add(myScrollView);

                myTabItem.Content = myGrid;
                myTabItem.Name = "Waviness";
                myTabItem.Header = strings.WavinessC;

                myListView.Add(myListViewCircle);

                myListView[ListViewID].Background = new ImageBrush(Directories.GetBackgroundImage());

                // Create the new Grid View
                myGridView = new GridView();
                myListView[ListViewID].View = myGridView;

                // Add column with the points, auto numbering
                myGridViewColumn = new GridViewColumn();
                myGridViewColumn.Header = strings.Point;
                myItemModelTemplate = new DataTemplate();
                myLabelFactory = new FrameworkElementFactory(typeof(TextBlock));
                myLabelFactory.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Right);
                myLabelFactory.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("Point"));
                myItemModelTemplate.VisualTree = myLabelFactory;
                myGridViewColumn.CellTemplate = myItemModelTemplate;
                myGridView.Columns.Add(myGridViewColumn);

                // Add column with the value
                myGridViewColumn = new GridViewColumn();
                myGridViewColumn.Header = strings.Value;
                myItemModelTemplate = new DataTemplate();
                myLabelFactory = new FrameworkElementFactory(typeof(TextBlock));
                myLabelFactory.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Right);
                myLabelFactory.SetValue(TextBlock.ForegroundProperty, Brushes.Black);
                myLabelFactory.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("V"));
                myItemModelTemplate.VisualTree = myLabelFactory;
                myGridViewColumn.CellTemplate = myItemModelTemplate;
                myGridView.Columns.Add(myGridViewColumn);

                myTabItem.Visibility = System.Windows.Visibility.Hidden;

                InfoTabControl.Items.Add(myTabItem);
                ListViewID++;
            }

            // Set up the flange commando bar to the right

            int commandoY = 0;

            // The flange commando grid has a fixed 20 pixel first column and an auto-sized second
            // column. Radio buttons and check boxes are stacked one per row, using commandoY as
            // the running row counter.
            myColumn = new ColumnDefinition();
            myColumn.Width = new GridLength(20, GridUnitType.Pixel);

            myFlangeCommandoGrid.ColumnDefinitions.Add(myColumn);
            myColumn = new ColumnDefinition();
            myColumn.Width = new GridLength(1, GridUnitType.Auto);
            myFlangeCommandoGrid.ColumnDefinitions.Add(myColumn);

            // Group names control exclusivity. TopLevel chooses between no reference, one point,
            // reference plane and best fit, while RefPlane and BestFit each hold their own
            // sub-options. WPF keeps only one button checked per group name.
            myNoRefPlaneRadioButton = AddRadioButtonToUI(0, commandoY++, myFlangeCommandoGrid, strings.NoRefPlane, "TopLevel", false, true);
            // No reference is the starting mode, and ResetUI returns to it.
            myNoRefPlaneRadioButton.IsChecked = true;
            myOneRefPoint = AddRadioButtonToUI(0, commandoY++, myFlangeCommandoGrid, strings.UseOneRefPoint, "TopLevel", false, true);
            myRefPlaneRadioButton = AddRadioButtonToUI(0, commandoY++, myFlangeCommandoGrid, strings.UseThreeRefpoint, "TopLevel", false, true);
            myThreeRefPoint = AddRadioButtonToUI(1, commandoY++, myFlangeCommandoGrid, strings.UserSelectPoint, "RefPlane", false, true);
            myRefPositiveRadioButton = AddRadioButtonToUI(1, commandoY++, myFlangeCommandoGrid, strings.Positive, "RefPlane", false, true);
            myRefNegativeRadioButton = AddRadioButtonToUI(1, commandoY++, myFlangeCommandoGrid, strings.Negative, "RefPlane", false, true);
            myRefGlobalRadioButton = AddRadioButtonToUI(1, commandoY++, myFlangeCommandoGrid, strings.Global, "RefPlane", false, true);
            myBestFitRadioButton = AddRadioButtonToUI(0, commandoY++, myFlangeCommandoGrid, strings.BestFit, "TopLevel", false, true);
            myBestFitAvarageCenteredRadioButton = AddRadioButtonToUI(TABBORDER, commandoY++, myFlangeCommandoGrid, strings.AverageCentered, "BestFit", false, true);
            myBestFitZeroCenteredRadioButton = AddRadioButtonToUI(TABBORDER, commandoY++, myFlangeCommandoGrid, strings.ZeroCentered, "BestFit", false, true);
            myBestFitPositiveRadioButton = AddRadioButtonToUI(1, commandoY++, myFlangeCommandoGrid, strings.Positive, "BestFit", false, true);
            myBestFitNegativeRadioButton = AddRadioButtonToUI(1, commandoY++, myFlangeCommandoGrid, strings.Negative, "BestFit", false, true);

            AddLabelToUI(0, commandoY++, myFlangeCommandoGrid, "", Brushes.Black, false, true);

            // The three check boxes span both columns and start unchecked, matching the visual's
            // show flags that ResetUI clears.
            myRefCheckBoxButton = AddCheckBoxButtonToUI(0, commandoY++, myFlangeCommandoGrid, strings.ShowRefPlane, false, true);
            Grid.SetColumnSpan(myRefCheckBoxButton, 2);
            myRefCheckBoxButton.IsChecked = false;

            myLegendPointCheckBoxButton = AddCheckBoxButtonToUI(0, commandoY++, myFlangeCommandoGrid, strings.ShowLegendPoint, false, true);
            Grid.SetColumnSpan(myLegendPointCheckBoxButton, 2);
            myLegendPointCheckBoxButton.IsChecked = false;

            myScalePointCheckBoxButton = AddCheckBoxButtonToUI(0, commandoY++, myFlangeCommandoGrid, strings.ShowLegendScale, false, true);
            Grid.SetColumnSpan(myScalePointCheckBoxButton, 2);
            myScalePointCheckBoxButton.IsChecked = false;

            AddLabelToUI(0, commandoY++, myFlangeCommandoGrid, "", Brushes.Black, false, true);
            AddLabelToUI(0, commandoY++, myFlangeCommandoGrid, "", Brushes.Black, false, true);

            // All three commando grids share cell 0,0 of CommandoGrid. Only the flange grid is
            // left visible after setup.
            CommandoGrid.Children.Add(myFlangeCommandoGrid);
            Grid.SetColumn(myFlangeCommandoGrid, 0);
            Grid.SetRow(myFlangeCommandoGrid, 0);

            // Create the TabControl, and fill in with Flange
            myFlangeTabItem = new TabItem();
            myFlangeTabItem.Content = my3DViewport;
            myFlangeTabItem.Header = strings.Flange;
            myTabControl.Items.Add(myFlangeTabItem);

            myTaperTabItem = new TabItem();
            myTaperTabItem.Content = myTaperCanvas;
            myTaperTabItem.Header = strings.TaperTable;
            myTabControl.Items.Add(myTaperTabItem);

            myWavinessTabItem = new TabItem();
            myWavinessTabItem.Content = myWavinessCanvas;
            myWavinessTabItem.Header = strings.WavinessC;
            myTabControl.Items.Add(myWavinessTabItem);

            myTabControl.Background = Brushes.LightGray;

            // SelectedIndex is set before the handler is attached, so this first selection raises
            // no mySelectionChanged.
            myTabControl.SelectedIndex = 0;
            myTabControl.SelectionChanged += new SelectionChangedEventHandler(mySelectionChanged);

            // The tab control is placed TABBORDER pixels in from the left and top of the viewport
            // canvas.
            Canvas.SetLeft(myTabControl, TABBORDER);
            Canvas.SetTop(myTabControl, TABBORDER);
            myViewPortCanvas.Children.Add(myTabControl);

            SetSpaceControlX(true, 0, 360, 0);
            SetSpaceControlY(false, 0, 360, 0);
            SetSpaceControlZ(true, 20, 90, 75);
            SetScaleControl(true, 1, 100, 25);
            SetZoomSlider(false, 1, 100, 75);
        }


        // TAPER


        /// <summary>
        /// Object managment:
        /// Taper tab layout 
        /// </summary>
        /// <param name="">none</param> 
        private void SetUpTaperUI()
        {
            ColumnDefinition myColumn;
            int commandoY = 0;

            // Two auto-sized columns. The labels and combo boxes stack down column 0 using
            // commandoY.
            myColumn = new ColumnDefinition();
            myColumn.Width = new GridLength(1, GridUnitType.Auto);
            myTaperCommandoGrid.ColumnDefinitions.Add(myColumn);
            myColumn = new ColumnDefinition();
            myColumn.Width = new GridLength(1, GridUnitType.Auto);
            myTaperCommandoGrid.ColumnDefinitions.Add(myColumn);

            AddLabelToUI(0, commandoY++, myTaperCommandoGrid, strings.Circle, Brushes.Black, false, true);
            myTaperCircleOneComboBox = AddComboToUI(0, commandoY++, myTaperCommandoGrid, false, true);
            // Handlers are attached before any item is selected, so setting SelectedIndex below
            // already runs them. That redraws the taper visual and calls UpdateInfo while the
            // flange tab is still selected.
            myTaperCircleOneComboBox.SelectionChanged += new SelectionChangedEventHandler(TaperCircleIOneSelectionChanged);

            AddLabelToUI(0, commandoY++, myTaperCommandoGrid, "-", Brushes.Black, false, true);
            myTaperCircleTwoComboBox = AddComboToUI(0, commandoY++, myTaperCommandoGrid, false, true);
            myTaperCircleTwoComboBox.SelectionChanged += new SelectionChangedEventHandler(TaperCircleITwoSelectionChanged);
            AddLabelToUI(0, commandoY++, myTaperCommandoGrid, "", Brushes.Black, false, true);

            foreach (FlangeCircle Circle in myTaperVisual.myData.Circles)
            {
                // Both combos list every circle as "Id Diameter". The diameter is the raw value,
                // not passed through the unit converter.
                myTaperCircleOneComboBox.Items.Add(Circle.Id + " " + Circle.Diameter.ToString());
                myTaperCircleTwoComboBox.Items.Add(Circle.Id + " " + Circle.Diameter.ToString());
            }

            // The default pair is the first and the last circle. With a single circle both combos
            // land on index 0, and the handlers leave them there because the index they compute
            // equals the current one.
            myTaperCircleOneComboBox.SelectedIndex = 0;

            if (myTaperCircleTwoComboBox.Items.Count > 0)
            {
                myTaperCircleTwoComboBox.SelectedIndex = myTaperCircleTwoComboBox.Items.Count - 1;
            }

            CommandoGrid.Children.Add(myTaperCommandoGrid);
            Grid.SetColumn(myTaperCommandoGrid, 0);
            Grid.SetRow(myTaperCommandoGrid, 0);

            // Hidden until the taper tab is chosen in mySelectionChanged.
            myTaperCommandoGrid.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Object managment:
        /// Waviness tab layout 
        /// </summary>
        /// <param name="">none</param> 
        private void SetUpWavinessUI()
        {
            ColumnDefinition myColumn;
            int commandoY = 0;

            myColumn = new ColumnDefinition();
            myColumn.Width = new GridLength(1, GridUnitType.Auto);
            myWavinessCommandoGrid.ColumnDefinitions.Add(myColumn);
            myColumn = new ColumnDefinition();
            myColumn.Width = new GridLength(1, GridUnitType.Auto);
            myWavinessCommandoGrid.ColumnDefinitions.Add(myColumn);

            // The mode combo sits alone in row 0, above the circle caption and the circle combo.
            myWavinessWavinessComboBox = AddComboToUI(0, commandoY++, myWavinessCommandoGrid, false, true);
            myWavinessWavinessComboBox.SelectionChanged += new SelectionChangedEventHandler(WavinessWavinessSelectionChanged);
            AddLabelToUI(0, commandoY++, myWavinessCommandoGrid, strings.Circle, Brushes.Black, false, true);
            myWavinessCircleOneComboBox = AddComboToUI(0, commandoY++, myWavinessCommandoGrid, false, true);
            myWavinessCircleOneComboBox.SelectionChanged += new SelectionChangedEventHandler(WavinessCircleIOneSelectionChanged);
            AddLabelToUI(0, commandoY++, myWavinessCommandoGrid, "", Brushes.Black, false, true);

            foreach (FlangeCircle myCircle in myWavinessVisual.myData.Circles)
            {
                myWavinessCircleOneComboBox.Items.Add(myCircle.Id + " " + myCircle.Diameter.ToString());
            }

            if (myWavinessCircleOneComboBox.Items.Count > 0)
            {
                // The waviness view starts on the last circle, which is also the circle
                // mySelectionChanged chooses each time the waviness tab is opened.
                myWavinessCircleOneComboBox.SelectedIndex = myWavinessCircleOneComboBox.Items.Count - 1;
            }

            // Selecting index 0 afterwards fires WavinessWavinessSelectionChanged, so the first
            // calculation mode is applied during setup.
            foreach (FlangeFlatnessWavinessVisual.CalcModeType_t type in FlangeFlatnessWavinessVisual.CalcModeType)
            {
                myWavinessWavinessComboBox.Items.Add(type.Id);
            }

            if (myWavinessWavinessComboBox.Items.Count > 0)
            {
                myWavinessWavinessComboBox.SelectedIndex = 0;
            }

            CommandoGrid.Children.Add(myWavinessCommandoGrid);
            Grid.SetColumn(myWavinessCommandoGrid, 0);
            Grid.SetRow(myWavinessCommandoGrid, 0);

            myWavinessCommandoGrid.Visibility = System.Windows.Visibility.Hidden;

        }

        /// <summary>
        /// Handle UI events:
        /// Taper Tab
        /// </summary>
        /// <param name="">none</param> 
        void TaperCircleIOneSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            // SelectedItem is null when the selection has been cleared. In that case nothing is
            // changed or redrawn.
            string comboSelectionString = (string)myTaperCircleOneComboBox.SelectedItem;

            if (comboSelectionString != null)
            {
                // Inside this handler, "strings" is the local array and hides the resource class
                // of the same name. Items read "Id Diameter", so token 0 is the circle Id as long
                // as the Id contains no space.
                string[] strings = comboSelectionString.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                if (strings[0].Length > 0)
                {
                    myTaperVisual.CircleOne = strings[0];

                    // The two circles are kept different. If the new first circle equals the
                    // second, combo two moves to its last item, or to index 0 when combo one is
                    // itself on the last item. With three circles, choosing the last circle in
                    // combo one while combo two also shows it moves combo two to index 0. That
                    // change runs the other handler, which finds the circles now differ and stops.
                    if (myTaperVisual.CircleOne.Equals(myTaperVisual.CircleTwo))
                    {
                        int NewCircleTwoComboBoxIndex;

                        if (myTaperCircleOneComboBox.SelectedIndex == (myTaperCircleOneComboBox.Items.Count - 1))
                            NewCircleTwoComboBoxIndex = 0;
                        else
                            NewCircleTwoComboBoxIndex = myTaperCircleTwoComboBox.Items.Count - 1;

                        if (NewCircleTwoComboBoxIndex != myTaperCircleTwoComboBox.SelectedIndex)
                            myTaperCircleTwoComboBox.SelectedIndex = NewCircleTwoComboBoxIndex;
                    }
                }

                // UpdateInfo refreshes the taper table only while the taper tab is selected. On
                // another tab it refreshes that tab's information instead.
                myTaperVisual.ReDrawModel();
                UpdateInfo();
            }
        }

        /// <summary>
        /// Handle UI events:
        /// Taper Tab
        /// </summary>
        /// <param name="">none</param> 
        void TaperCircleITwoSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            // Mirrors the circle one handler with the roles swapped, so both combos enforce the
            // same distinct-circle rule.
            string comboSelectionString = (string)myTaperCircleTwoComboBox.SelectedItem;

            if (comboSelectionString != null)
            {
                string[] strings = comboSelectionString.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                if (strings[0].Length > 0)
                {
                    myTaperVisual.CircleTwo = strings[0];

                    if (myTaperVisual.CircleTwo.Equals(myTaperVisual.CircleOne))
                    {
                        int NewCircleOneComboBoxIndex;

                        // If combo two is on its last item, combo one moves to index 0; otherwise
                        // combo one moves to its last item. Combo one is only changed when the
                        // computed index differs from its current one.
                        if (myTaperCircleTwoComboBox.SelectedIndex == (myTaperCircleTwoComboBox.Items.Count - 1))
                            NewCircleOneComboBoxIndex = 0;
                        else
                            NewCircleOneComboBoxIndex = myTaperCircleOneComboBox.Items.Count - 1;

                        if (NewCircleOneComboBoxIndex != myTaperCircleOneComboBox.SelectedIndex)
                            myTaperCircleOneComboBox.SelectedIndex = NewCircleOneComboBoxIndex;
                    }
                }

                myTaperVisual.ReDrawModel();
                UpdateInfo();
            }
        }

        /// <summary>
        /// Handle UI events:
        /// Waviness Tab
        /// </summary>
        /// <param name="">none</param> 
        void WavinessWavinessSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            // The mode Id string from the combo is handed to the visual unchanged and the waviness
            // plot is redrawn.
            myWavinessVisual.CalcModeID = (string)myWavinessWavinessComboBox.SelectedItem;
            myWavinessVisual.ReDrawModel();
            UpdateInfo();
        }

        /// <summary>
        /// Handle UI events:
        /// Waviness Tab
        /// </summary>
        /// <param name="">none</param> 
        void WavinessCircleIOneSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            // Uses the same Id parsing as the taper handlers. Only one circle is chosen here, so
            // no distinct-circle rule applies.
            string comboSelectionString = (string)myWavinessCircleOneComboBox.SelectedItem;

            if (comboSelectionString != null)
            {
                string[] strings = comboSelectionString.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                if (strings[0].Length > 0)
                {
                    myWavinessVisual.CircleOne = strings[0];
                }

                myWavinessVisual.ReDrawModel();
                UpdateInfo();
            }
        }

        /// <summary>
        /// Handle UI events:
        /// Selection of value page 
        /// </summary>
        /// <param name="">none</param> 
        private void mySelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            // Every commando grid, the slide bar grid and the reset button are hidden first. Only
            // the controls for the newly selected view are shown again, so at most one commando
            // grid is visible at a time.
            myFlangeCommandoGrid.Visibility = System.Windows.Visibility.Hidden;
            SlideBarGrid.Visibility = System.Windows.Visibility.Hidden;
            ResetButton.Visibility = System.Windows.Visibility.Hidden;
            myTaperCommandoGrid.Visibility = System.Windows.Visibility.Hidden;
            myWavinessCommandoGrid.Visibility = System.Windows.Visibility.Hidden;

            if (myTabControl.SelectedIndex == 0)
            {
                myFlangeCommandoGrid.Visibility = System.Windows.Visibility.Visible;
                SlideBarGrid.Visibility = System.Windows.Visibility.Visible;
                ResetButton.Visibility = System.Windows.Visibility.Visible;
                ((TabItem)InfoTabControl.Items[myVisual.myData.Circles.Count + 1]).Visibility = System.Windows.Visibility.Hidden;
                ((TabItem)InfoTabControl.Items[myVisual.myData.Circles.Count + 2]).Visibility = System.Windows.Visibility.Hidden;

                // Info tab indices are one higher than the matching myListView indices: circle
                // tabs at 1 to Count, the taper table at Count+1 and the waviness table at
                // Count+2. One item therefore sits before the circle tabs in InfoTabControl.
                for (int circle = 0; circle < myVisual.myData.Circles.Count; circle++)
                {
                    ((TabItem)InfoTabControl.Items[circle + 1]).Visibility = System.Windows.Visibility.Visible;
                }

                ((TabItem)InfoTabControl.Items[1]).IsSelected = true;
                UpdateInfo();
            }
            else if (myTabControl.SelectedIndex == 1)
            {
                myTaperCommandoGrid.Visibility = System.Windows.Visibility.Visible;
                // The taper view needs at least two circles. With only one circle, the commando
                // grid is shown but the visual, info tabs and tables are left as they were. Each
                // time the tab is opened, the pair is reset to the first and last circle; the
                // combo selections are not changed.
                if (myTaperVisual.myData.Circles.Count > 1)
                {
                    myTaperVisual.CircleOne = myTaperVisual.myData.Circles[0].Id;
                    myTaperVisual.CircleTwo = myTaperVisual.myData.Circles[myTaperVisual.myData.Circles.Count - 1].Id;
                    myTaperVisual.ReDrawModel();

                    for (int circle = 0; circle < myVisual.myData.Circles.Count; circle++)
                    {
                        ((TabItem)InfoTabControl.Items[circle + 1]).Visibility = System.Windows.Visibility.Hidden;
                    }

                    ((TabItem)InfoTabControl.Items[myVisual.myData.Circles.Count + 1]).Visibility = System.Windows.Visibility.Visible;
                    ((TabItem)InfoTabControl.Items[myVisual.myData.Circles.Count + 2]).Visibility = System.Windows.Visibility.Hidden;
                    ((TabItem)InfoTabControl.Items[myVisual.myData.Circles.Count + 1]).IsSelected = true;
                    UpdateInfo();
                }
            }
            else if (myTabControl.SelectedIndex == 2)
            {
                myWavinessCommandoGrid.Visibility = System.Windows.Visibility.Visible;
                // The waviness view needs at least one circle. On every visit it is reset to the
                // last circle before redrawing.
                if (myWavinessVisual.myData.Circles.Count > 0)
                {
                    myWavinessVisual.CircleOne = myWavinessVisual.myData.Circles[myWavinessVisual.myData.Circles.Count - 1].Id;
                    myWavinessVisual.ReDrawModel();

                    for (int circle = 0; circle < myVisual.myData.Circles.Count; circle++)
                    {
                        ((TabItem)InfoTabControl.Items[circle + 1]).Visibility = System.Windows.Visibility.Hidden;
                    }

                    ((TabItem)InfoTabControl.Items[myVisual.myData.Circles.Count + 1]).Visibility = System.Windows.Visibility.Hidden;
                    ((TabItem)InfoTabControl.Items[myVisual.myData.Circles.Count + 2]).Visibility = System.Windows.Visibility.Visible;
                    ((TabItem)InfoTabControl.Items[myVisual.myData.Circles.Count + 2]).IsSelected = true;
                    UpdateInfo();

                }
            }
        }

        /// <summary>
        /// Handle UI events:
        /// The visual model need a new draw.
        /// </summary>
        /// <param name="">none</param> 
        public override void SetUpModel()
        {
            // Redraws only the flange visual. The taper and waviness visuals redraw from their own
            // handlers.
            myVisual.ReDrawModel();
            UpdateInfo();
        }

        /// <summary>
        /// Sets the flag that ModelView_Exit checks before prompting the user.
        /// </summary>
        public void SetViewChanged(bool newVal)
        {
            viewChanged = newVal;
        }

        public bool GetViewChanged()
        {
            return viewChanged;
        }

        public override void ModelView_Exit()
        {
            // The overwrite prompt appears only when viewChanged has been set to true through
            // SetViewChanged.
            if (viewChanged)
            {
                // > Optionally save overwrite the original data
                MessageBox userMessageBox = new MessageBox(this);

                if (MessageBox.ShowMe(strings.ChangedDataOverWriteFile, "", null, MessageBox.TYPE.YESNO, MessageBox.IMAGE.NONE) == MessageBox.RESULTBUTTON.YES)
                {
                }
            }
        }

        /// <summary>
        /// General help function: It will update the flange, taper and waviness based UI to the latest found information 
        /// </summary>
        /// <param name="">none</param> 
        public override void UpdateInfo()
        {
            // A single ValueData variable is reassigned for each row added to any of the tables
            // below.
            ValueData tmpRecord = null;

            // The header shows the circle count and the point count of circle 0. These reads, and
            // the outer diameter below, need at least one circle.
            InfoText1.Content = myVisual.myData.Circles.Count.ToString() ?? "";
            InfoText2.Content = myVisual.myData.Circles[0].Points.Count.ToString() ?? "";

            // The unit system caption follows the converter. Any value other than Imperial or
            // Metric is shown as Unknown.
            switch (myVisual.myData.UnitConverter.UnitSystem)
            {
                case Measurements.UnitConverter.UnitSystems.Imperial:
                    InfoText3.Content = strings.Imperial;
                    break;

                case Measurements.UnitConverter.UnitSystems.Metric:
                    InfoText3.Content = strings.Metric;
                    break;

                default:
                    InfoText3.Content = strings.Unknown;
                    break;
            }

            // The diameter of the last circle in the list is shown as the outer circle diameter.
            InfoText4.Content = myVisual.myData.UnitConverter.ToOutputString(UnitType.LargeDistance, myVisual.myData.Circles[myVisual.myData.Circles.Count() - 1].Diameter);

            if (myTabControl.SelectedIndex == 0) // Flange
            {
                InfoLabel9.Content = strings.Avdev;
                InfoLabel10.Content = strings.RMS;
                InfoLabel11.Content = strings.Stddev;
                // Label 12 and its value are written only for sectioned measurements, showing OK
                // or Warning from SplicingOK. For unsectioned data they are not touched here.
                if (myVisual.myData.Config.NumberOfSections != 0)
                    InfoLabel12.Content = strings.MergePointQuality;

                InfoText5.Content = myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myVisual.myData.Statistics.Min);
                InfoText6.Content = myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myVisual.myData.Statistics.Max);
                InfoText7.Content = myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myVisual.myData.Statistics.PeakToPeak);
                InfoText8.Content = myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myVisual.myData.Statistics.Average);
                InfoText9.Content = myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myVisual.myData.Statistics.Avdev);
                InfoText10.Content = myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myVisual.myData.Statistics.RMS);
                InfoText11.Content = myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myVisual.myData.Statistics.Stddev);
                if (myVisual.myData.Config.NumberOfSections != 0)
                    InfoText12.Content = (myVisual.myData.SplicingOK ? strings.OK : strings.Warning);

                // Each circle's table is cleared and rebuilt on every call. Rows are numbered from
                // 1.
                for (int circle = 0; circle < myVisual.myData.Circles.Count(); circle++)
                {
                    myListView[circle].Items.Clear();

                    for (int count = 0; count < myVisual.myData.Circles[circle].Points.Count(); count++)
                    {
                        bool isREF = false;
                        string point;
                        string pointIsREF = "";

                        point = (count + 1).ToString() ?? "";

                        string resultValue;
                        // Points that are neither measured nor interpolated get an empty value
                        // cell instead of a number.
                        if (myVisual.myData.Circles[circle].Points[count].IsMeasured || myVisual.myData.Circles[circle].Points[count].IsInterpolated)
                            resultValue = myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myVisual.myData.Circles[circle].Points[count].Value);
                        else
                            resultValue = "";

                        // A point is marked REF only when it is the reference point itself, so
                        // the same point number on another circle is not marked.
                        if (myVisual.myData.ReferenceHandler.ReferencePoint1 != null)
                        {
                            if (myVisual.myData.ReferenceHandler.ReferencePoint1 == myVisual.myData.Circles[circle].Points[count])
                                isREF = true;
                        }

                        if (myVisual.myData.ReferenceHandler.ReferencePoint2 != null)
                        {
                            if (myVisual.myData.ReferenceHandler.ReferencePoint2 == myVisual.myData.Circles[circle].Points[count])
                                isREF = true;
                        }

                        if (myVisual.myData.ReferenceHandler.ReferencePoint3 != null)
                        {
                            if (myVisual.myData.ReferenceHandler.ReferencePoint3 == myVisual.myData.Circles[circle].Points[count])
                                isREF = true;
                        }

                        pointIsREF = "";
                        if (isREF)
                        {
                            pointIsREF = strings.REF;
                        }

                        tmpRecord = new ValueData
                        {
                            Point = point,
                            REF = pointIsREF,
                            V = resultValue,
                        };

                        myListView[circle].Items.Add(tmpRecord);



                        // The seven labels are refreshed from the circle's current statistics,
                        // which change with the reference or best-fit mode. This sits inside the
                        // point loop, so a circle with no points does not have its labels
                        // refreshed.
                        Dictionary<string, Label> labels = _statisticsLabels[circle];
                        labels["Min"].Content = myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myVisual.myData.Circles[circle].Statistics.Min);
                        labels["Max"].Content = myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myVisual.myData.Circles[circle].Statistics.Max);
                        labels["Peak-To-Peak"].Content = myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myVisual.myData.Circles[circle].Statistics.PeakToPeak);
                        labels["Average"].Content = myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myVisual.myData.Circles[circle].Statistics.Average);
                        labels["Average deviation"].Content = myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myVisual.myData.Circles[circle].Statistics.Avdev);
                        labels["RMS"].Content = myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myVisual.myData.Circles[circle].Statistics.RMS);
                        labels["Standard deviation"].Content = myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myVisual.myData.Circles[circle].Statistics.Stddev);
                    }
                }
            }
            else
            {
                // The taper and waviness views take Min, Max, peak-to-peak and average from their
                // own visual, formatted with the flange data's converter. Labels 9 to 11 are
                // blanked after either branch.
                if (myTabControl.SelectedIndex == 1) // Taper
                {
                    double[] taperArray = null;

                    InfoText5.Content = myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myTaperVisual.Min);
                    InfoText6.Content = myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myTaperVisual.Max);
                    InfoText7.Content = myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myTaperVisual.PeakToPeak);
                    InfoText8.Content = myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myTaperVisual.AVG);

                    taperArray = myTaperVisual.Taper;

                    // The taper table is myListView[Count]. It is cleared even when the visual
                    // returns no taper array, which leaves it empty.
                    myListView[myVisual.myData.Circles.Count + 0].Items.Clear();

                    if (taperArray != null)
                    {
                        if (taperArray.Count() > 0)
                        {
                            // Fill in the info-list

                            for (int actPoint = 0; actPoint < taperArray.Count(); actPoint++)
                            {
                                string point;
                                string pointIsREF = "";

                                point = (actPoint + 1).ToString() ?? "";

                                string resultValue;
                                // NaN taper entries appear as empty value cells.
                                if (!double.IsNaN(taperArray[actPoint]))
                                    resultValue = myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, taperArray[actPoint]);
                                else
                                    resultValue = "";

                                tmpRecord = new ValueData
                                {
                                    Point = point,
                                    REF = pointIsREF,
                                    V = resultValue,
                                };

                                myListView[myVisual.myData.Circles.Count + 0].Items.Add(tmpRecord);
                            }
                        }
                    }
                }
                else if (myTabControl.SelectedIndex == 2) // Waviness
                {
                    double[] wavinessArray = null;

                    InfoText5.Content = myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myWavinessVisual.Min);
                    InfoText6.Content = myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myWavinessVisual.Max);
                    InfoText7.Content = myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myWavinessVisual.PeakToPeak);
                    InfoText8.Content = myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myWavinessVisual.AVG);

                    wavinessArray = myWavinessVisual.Waviness;

                    // The waviness table is myListView[Count+1]. Every entry is formatted through
                    // the converter without a NaN check.
                    myListView[myVisual.myData.Circles.Count + 1].Items.Clear();

                    if (wavinessArray != null)
                    {
                        if (wavinessArray.Count() > 0)
                        {
                            // Fill in the info-list

                            for (int actPoint = 0; actPoint < wavinessArray.Count(); actPoint++)
                            {
                                string point;
                                string pointIsREF = "";

                                point = (actPoint + 1).ToString() ?? "";

                                string resultValue = myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, wavinessArray[actPoint]);

                                tmpRecord = new ValueData
                                {
                                    Point = point,
                                    REF = pointIsREF,
                                    V = resultValue,
                                };

                                myListView[myVisual.myData.Circles.Count + 1].Items.Add(tmpRecord);
                            }
                        }
                    }
                }

                // These rows have no meaning outside the flange view, so captions and values are
                // cleared.
                InfoLabel9.Content = "";
                InfoLabel10.Content = "";
                InfoLabel11.Content = "";

                InfoText9.Content = "";
                InfoText10.Content = "";
                InfoText11.Content = "";
            }
        }

        // if circle have more point (depends of sampling), find closet measured point, angStep is iteration "360/point/2"
        private int FindClosestMeasurePoint(int cc, double ang, double angStep)
        {
            // Returns the index of the first point of circle cc that is measured or interpolated
            // and whose angle, normalized to 0 to 360, lies strictly within angStep of ang.
            // Returns -1 if no such point exists. With 36 points the caller's step is 360 / 36 / 2
            // = 5, so for ang 120 a point at 116 matches but 115 and 125 do not. The window does
            // not wrap around 0, so for ang 2 a point at 359 is not matched.
            for (int cp = 0; cp < myVisual.myData.Circles[cc].Points.Count(); cp++)
            {
                double ap = myVisual.myData.Circles[cc].Points[cp].Angle;

                // A point at -10 degrees becomes 350. The modulo then maps 360 and above back into
                // the 0 to 360 range.
                if (ap < 0)
                {
                    ap += 360;
                }
                ap = ap % 360;

                if (ap > (ang - angStep) && ap < (ang + angStep))
                {
                    if (myVisual.myData.Circles[cc].Points[cp].IsMeasured || myVisual.myData.Circles[cc].Points[cp].IsInterpolated)
                    {
                        return cp;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Reset all UI element back to "normal". Then unckecked checkboxes and radiobuttons.
        /// </summary>
        /// <param name="">none</param> 
        public override void ResetUI()
        {
            // CheckBox RadioButton reset
            myVisual.showReferenceVisual = false;
            myVisual.showLegendPoint = false;
            myVisual.showScalePoint = false;

            // Returns the mode to no reference and unchecks the three display boxes. The visual's
            // show flags are cleared directly above as well.
            myNoRefPlaneRadioButton.IsChecked = true;

            myRefCheckBoxButton.IsChecked = false;
            myLegendPointCheckBoxButton.IsChecked = false;
            myScalePointCheckBoxButton.IsChecked = false;

            myNoRefPlaneRadioButton.IsChecked = true;
        }

        public override void ResetModel()
        {
            // Clears the reference points after the visual reset. The three-point branch of
            // RadioButtonChecked depends on this clearing before it sets new points.
            myVisual.ResetModel();
            myVisual.myData.ReferenceHandler.Clear();
        }

        public override void ReDrawModel()
        {
            myVisual.ReDrawModel();
        }

        public override void SetAmbientLight(bool OnOff, Color newColour)
        {
            myVisual.SetAmbientLight(OnOff, newColour);
        }

        public override double AngleOppositeToHighestValue()
        {
            return myVisual.AngleOppositeToHighestValue();
        }

        public void AddReferenceVisual()
        {
            // Always deletes the reference visual first, so when the box is missing or unchecked
            // the method ends with no reference visual shown.
            myVisual.DeleteReferenceVisual();

            if (myRefCheckBoxButton == null)
                return;

            if (myRefCheckBoxButton.IsChecked == false)
                return;

            myVisual.showReferenceVisual = true;
            myVisual.AddReferenceVisual();
        }

        public void AddLegendVisual()
        {
            // Same pattern as AddReferenceVisual: delete first, then add again only when the
            // legend box is checked.
            myVisual.DeleteLegendVisual();

            if (myLegendPointCheckBoxButton == null)
                return;

            if (myLegendPointCheckBoxButton.IsChecked == false)
                return;

            myVisual.showLegendPoint = true;
            myVisual.AddLegendVisual();
        }

        public override void CameraHasNewPosition(double x, double y, double z, double s, double zoom)
        {
            myVisual.CameraHasNewPosition(x, y, z, s, zoom);
        }

        public override void CheckBoxUnChecked(object sender, RoutedEventArgs e)
        {
            // The sender is compared against the three boxes. For each one, the matching show flag
            // is cleared and that layer is deleted from the visual.
            CheckBox myCheckBox = (CheckBox)sender;

            if (myCheckBox.Equals(myRefCheckBoxButton))
            {
                myVisual.showReferenceVisual = false;
                myVisual.DeleteReferenceVisual();
            }

            if (myCheckBox.Equals(myLegendPointCheckBoxButton))
            {
                myVisual.showLegendPoint = false;
                myVisual.DeleteLegendVisual();
            }

            if (myCheckBox.Equals(myScalePointCheckBoxButton))
            {
                myVisual.showScalePoint = false;
                myVisual.DeleteScaleVisual();
            }
        }

        public override void CheckBoxChecked(object sender, RoutedEventArgs e)
        {
            CheckBox myCheckBox = (CheckBox)sender;

            // Each checked box adds its layer and then calls TransformView, as the radio handlers
            // do after a redraw.
            if (myCheckBox.Equals(myRefCheckBoxButton))
            {
                AddReferenceVisual();
                myVisual.TransformView();
            }

            if (myCheckBox.Equals(myLegendPointCheckBoxButton))
            {
                AddLegendVisual();
                myVisual.TransformView();
            }

            if (myCheckBox.Equals(myScalePointCheckBoxButton))
            {
                // Repeats the null and IsChecked guards that AddReferenceVisual and
                // AddLegendVisual use, before the scale layer is shown.
                if (myScalePointCheckBoxButton == null)
                {
                    return;
                }

                if (myScalePointCheckBoxButton.IsChecked == false)
                {
                    return;
                }

                myVisual.showScalePoint = true;
                myVisual.AddScaleVisual();
                myVisual.TransformView();
            }
        }

        public override void RadioButtonUnChecked(object sender, RoutedEventArgs e)
        {
            RadioButton myRadioButton = (RadioButton)sender;

            // Unchecking a parent mode also unchecks all of its sub-options, so leaving reference
            // plane or best fit clears the sub-choice. The next time that parent is checked, its
            // branch in RadioButtonChecked picks a default sub-option.
            myRadioButton.IsChecked = false;

            if (myRadioButton.Equals(myRefPlaneRadioButton))
            {
                myThreeRefPoint.IsChecked = false;

                myRefPositiveRadioButton.IsChecked = false;
                myRefNegativeRadioButton.IsChecked = false;
                myRefGlobalRadioButton.IsChecked = false;
            }

            if (myRadioButton.Equals(myBestFitRadioButton))
            {
                myBestFitAvarageCenteredRadioButton.IsChecked = false;
                myBestFitPositiveRadioButton.IsChecked = false;
                myBestFitNegativeRadioButton.IsChecked = false;
                myBestFitZeroCenteredRadioButton.IsChecked = false;
            }
        }

        public override void RadioButtonChecked(object sender, RoutedEventArgs e)
        {
            // Marking the event handled stops the routed Checked event from being processed
            // further up the element tree.
            e.Handled = true;

            RadioButton myRadioButton = (RadioButton)sender;

            // Every mode change turns off the legend and scale check boxes.
            myLegendPointCheckBoxButton.IsChecked = false;
            myScalePointCheckBoxButton.IsChecked = false;

            if (myRadioButton.Equals(myNoRefPlaneRadioButton))
            {
                ResetButtonClick(null, null);
                UpdateInfo();
            }
            else if (myRadioButton.Equals(myOneRefPoint))
            {
                // The default reference point is the first point of the last circle. An existing
                // ReferencePoint1 is kept instead, so switching back to one-point mode reuses it.
                FlangePoint point = myVisual.myData.Circles[myVisual.myData.Circles.Count() - 1].Points[0];

                myVisual.refMode = FlangeFlatnessVisual.REFERENCEMODE.ONEPOINT;
                if (myVisual.myData.ReferenceHandler.ReferencePoint1 != null)
                    point = myVisual.myData.ReferenceHandler.ReferencePoint1;
                myVisual.myData.ReferenceHandler.SetSingleReferencePoint(point);

                myVisual.ReDrawModel();
                myVisual.TransformView();
                UpdateInfo();
            }
            else if (myRadioButton.Equals(myRefPlaneRadioButton))
            {
                // Checking the parent with no sub-option checked selects user-selected points by
                // default. Setting IsChecked raises Checked for that button; when its Checked
                // event is handled here, its own branch does the work. If a sub-option is already
                // checked, nothing is recomputed.
                if ((myThreeRefPoint.IsChecked == false) && (myRefPositiveRadioButton.IsChecked == false) && (myRefNegativeRadioButton.IsChecked == false) && (myRefGlobalRadioButton.IsChecked == false))
                {
                    myThreeRefPoint.IsChecked = true;
                }
            }
            else if (myRadioButton.Equals(myThreeRefPoint))
            {
                // A sub-option checks its parent if needed. The parent branch then finds a
                // sub-option already checked and does nothing more.
                if (myRefPlaneRadioButton.IsChecked == false)
                {
                    myRefPlaneRadioButton.IsChecked = true;
                }

                myVisual.refMode = FlangeFlatnessVisual.REFERENCEMODE.THREEPOINT;

                double myControlAngle = 0, myAngleStep;
                int myPoint1 = -1, myPoint2 = -1, myPoint3 = -1;
                int lastCircle = myVisual.myData.Circles.Count() - 1;

                // Three reference points are searched on the last circle, near the first point's
                // angle and at +120 and +240 degrees, each within half a point spacing. With 36
                // points and a first angle of -30, the targets are 330, 90 and 210, each with a
                // step of 5.
                myControlAngle = myVisual.myData.Circles[lastCircle].Points[0].Angle;
                myAngleStep = 360.0 / myVisual.myData.Circles[lastCircle].Points.Count() / 2;

                if (myControlAngle < 0)
                    myControlAngle += 360;

                myPoint1 = FindClosestMeasurePoint(lastCircle, myControlAngle, myAngleStep);
                if (myPoint1 > -1)
                {
                    // Each step wraps around the circle: 330 + 120 = 450, and 450 % 360 = 90. The
                    // search stops as soon as one target has no usable point.
                    myControlAngle = (myControlAngle + 120) % 360;
                    myPoint2 = FindClosestMeasurePoint(lastCircle, myControlAngle, myAngleStep);

                    if (myPoint2 > -1)
                    {
                        myControlAngle = (myControlAngle + 120) % 360;
                        myPoint3 = FindClosestMeasurePoint(lastCircle, myControlAngle, myAngleStep);
                    }
                }

                // The model is reset and the references are cleared even when fewer than three
                // points were found. In that case no three-point reference is set before the
                // redraw.
                ResetModel();
                if (myPoint1 > -1 && myPoint2 > -1 && myPoint3 > -1)
                {
                    myVisual.myData.ReferenceHandler.SetThreeReferencePoints(
                        myVisual.myData.Circles[lastCircle].Points[myPoint1],
                        myVisual.myData.Circles[lastCircle].Points[myPoint2],
                        myVisual.myData.Circles[lastCircle].Points[myPoint3]
                        );
                }

                myVisual.ReDrawModel();
                myVisual.TransformView();
                UpdateInfo();
            }
            else if (myRadioButton.Equals(myRefPositiveRadioButton))
            {
                if (myRefPlaneRadioButton.IsChecked == false)
                {
                    myRefPlaneRadioButton.IsChecked = true;
                }

                // The reference-plane sub-modes choose a best reference mode in the data. Unlike
                // the best-fit branches, they do not clear the reference handler first.
                myVisual.myData.SetBestReference(Measurements.Flatness.BestReferenceMode.Positive);
                myVisual.ReDrawModel();
                myVisual.TransformView();
                UpdateInfo();
            }
            else if (myRadioButton.Equals(myRefNegativeRadioButton))
            {
                if (myRefPlaneRadioButton.IsChecked == false)
                {
                    myRefPlaneRadioButton.IsChecked = true;
                }

                myVisual.myData.SetBestReference(Measurements.Flatness.BestReferenceMode.Negative);
                myVisual.ReDrawModel();
                myVisual.TransformView();
                UpdateInfo();
            }
            else if (myRadioButton.Equals(myRefGlobalRadioButton))
            {
                if (myRefPlaneRadioButton.IsChecked == false)
                {
                    myRefPlaneRadioButton.IsChecked = true;
                }

                myVisual.myData.SetBestReference(Measurements.Flatness.BestReferenceMode.Global);
                myVisual.ReDrawModel();
                myVisual.TransformView();
                UpdateInfo();
            }
            else if (myRadioButton.Equals(myBestFitRadioButton))
            {
                // Checking best fit with no sub-option checked defaults to average centered. As
                // with the reference-plane parent, that sub-option's own branch does the work.
                if ((myBestFitAvarageCenteredRadioButton.IsChecked == false) && (myBestFitPositiveRadioButton.IsChecked == false) && (myBestFitNegativeRadioButton.IsChecked == false) && (myBestFitZeroCenteredRadioButton.IsChecked == false))
                {
                    myBestFitAvarageCenteredRadioButton.IsChecked = true;
                }
            }
            else if (myRadioButton.Equals(myBestFitAvarageCenteredRadioButton))
            {
                if (myBestFitRadioButton.IsChecked == false)
                {
                    myBestFitRadioButton.IsChecked = true;
                }

                // Best-fit modes first clear any reference points, so afterwards the REF column in
                // the circle tables is empty.
                myVisual.myData.ReferenceHandler.Clear();
                myVisual.myData.SetBestFit(Measurements.Flatness.BestFitMode.AverageCentered);
                myVisual.ReDrawModel();
                myVisual.TransformView();
                UpdateInfo();
            }
            else if (myRadioButton.Equals(myBestFitPositiveRadioButton))
            {
                if (myBestFitRadioButton.IsChecked == false)
                {
                    myBestFitRadioButton.IsChecked = true;
                }

                myVisual.myData.ReferenceHandler.Clear();
                myVisual.myData.SetBestFit(Measurements.Flatness.BestFitMode.Positive);
                myVisual.ReDrawModel();
                myVisual.TransformView();
                UpdateInfo();
            }
            else if (myRadioButton.Equals(myBestFitNegativeRadioButton))
            {
                if (myBestFitRadioButton.IsChecked == false)
                {
                    myBestFitRadioButton.IsChecked = true;
                }

                myVisual.myData.ReferenceHandler.Clear();
                myVisual.myData.SetBestFit(Measurements.Flatness.BestFitMode.Negative);
                myVisual.ReDrawModel();
                myVisual.TransformView();
                UpdateInfo();
            }
            else if (myRadioButton.Equals(myBestFitZeroCenteredRadioButton))
            {
                if (myBestFitRadioButton.IsChecked == false)
                {
                    myBestFitRadioButton.IsChecked = true;
                }

                myVisual.myData.ReferenceHandler.Clear();
                myVisual.myData.SetBestFit(Measurements.Flatness.BestFitMode.ZeroCentered);
                myVisual.ReDrawModel();
                myVisual.TransformView();
                UpdateInfo();
            }
        }

        public override void WindowKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Shortcut keys check a radio button, which then follows the same path as a click:
                // + and - choose positive and negative best fit, B chooses average centered, and C
                // chooses the global reference.
                if (e.Key == Key.OemPlus)
                {
                    myBestFitPositiveRadioButton.IsChecked = true;
                }

                if (e.Key == Key.OemMinus)
                {
                    myBestFitNegativeRadioButton.IsChecked = true;
                }

                if (e.Key == Key.B)
                {
                    myBestFitAvarageCenteredRadioButton.IsChecked = true;
                }

                if (e.Key == Key.C)
                {
                    myRefGlobalRadioButton.IsChecked = true;
                }

                if (e.Key == Key.Left)
                {
                    // Arrow keys step the X or Z slider by 5 and wrap at the ends. With a range of
                    // 0 to 360, Left at 358 gives 363, which is above the maximum and so becomes
                    // the minimum, 0.
                    double value = XSlider.Value + 5;
                    if (value > XSlider.Maximum)
                        value = XSlider.Minimum;
                    XSlider.Value = value;
                }

                if (e.Key == Key.Right)
                {
                    // Right steps the other way. Going below the minimum jumps to the maximum, so
                    // with a 0 to 360 range, 3 - 5 = -2 becomes 360.
                    double value = XSlider.Value - 5;
                    if (value < XSlider.Minimum)
                        value = XSlider.Maximum;
                    XSlider.Value = value;
                }

                if (e.Key == Key.Up)
                {
                    double value = ZSlider.Value + 5;
                    if (value > ZSlider.Maximum)
                        value = ZSlider.Minimum;
                    ZSlider.Value = value;
                }

                if (e.Key == Key.Down)
                {
                    double value = ZSlider.Value - 5;
                    if (value < ZSlider.Minimum)
                        value = ZSlider.Maximum;
                    ZSlider.Value = value;
                }
            }
            catch { } // Do not care about this exception
        }

        public override void WindowLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
        }

        // Do hit testing to find where the mouse cursor is
        public override void MouseHit(Point mousePos)
        {
            // Hit testing is done at the mouse position in the flange viewport. Results are passed
            // to MyMouseResultCallback.
            PointHitTestParameters myHitPointParam = new PointHitTestParameters(mousePos);

            // Delete the ref points and check if the mouse is hovering on an data point
            myVisual.DeleteReferenceVisual();
            // The callback returns Stop, so only the first hit reported is handled.
            VisualTreeHelper.HitTest(myVisual.myViewPort, null, MyMouseResultCallback, myHitPointParam);

            // Put the ref points back if they where there to begin with (delete create issue...)
            if (myRefCheckBoxButton.IsChecked == true)
                myVisual.AddReferenceVisual();
        }

        public HitTestResultBehavior MyMouseResultCallback(HitTestResult result)
        {
            // Only ray hits on mesh geometry are considered. Any other result ends the hit test
            // without a change.
            RayHitTestResult rayResult = result as RayHitTestResult;

            if (rayResult != null)
            {
                RayMeshGeometry3DHitTestResult rayMeshResult = rayResult as RayMeshGeometry3DHitTestResult;

                if (rayMeshResult != null)
                {
                    // Mouse picks change the data only in one-point or reference-plane mode. With
                    // no reference or best fit, the hit is ignored. The scale slider value is
                    // passed to the visual as an int, and the info is refreshed only when the
                    // visual reports a change.
                    if ((myNoRefPlaneRadioButton.IsChecked == false) && (myBestFitRadioButton.IsChecked == false))
                    {
                        if (myVisual.MouseHit(rayMeshResult, (int)ScaleSlider.Value))
                            UpdateInfo();
                    }
                }
            }
            return HitTestResultBehavior.Stop;
        }
        public override bool GenerateReport(string sourceF, string templatePath)
        {
            // The Excel parser reports status to StatusTextBox. The flatness parser receives the
            // data, the output path and the template, and its replace method is passed as the
            // ExcelParser.replace delegate. The result of readAndReplace is what this method
            // returns.
            ExcelParser excelparser = new ExcelParser(StatusTextBox);

            FlangeFlatnessParser parser = new FlangeFlatnessParser();
            // The created-file message is shown before the report is generated, so it appears
            // whatever readAndReplace later returns.
            ShowMessageToUser(strings.CreatedFile + " " + Path.GetFileName(sourceF));

            parser.SetRecord(myVisual.myData);
            parser.SetFilePath(sourceF);
            parser.SetTemplate(templatePath);
            return excelparser.readAndReplace(new ExcelParser.replace(parser.replace), sourceF);
        }
        /// <summary>
        /// Row model for every list view. The property names have to match the Point, REF and V
        /// bindings created in SetUpFlangeUI, or the cells stay empty.
        /// </summary>
        public class ValueData
        {
            public string Point { get; set; }
            public string REF { get; set; }
            public string V { get; set; }
        }
    }
}
