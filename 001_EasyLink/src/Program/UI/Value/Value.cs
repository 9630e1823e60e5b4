/*
 * Shows a loaded values measurement as a drawn model plus one table per detector sample, and lets
 * the user choose how the readings are referenced before they are shown. LoadData only stores the
 * path; WindowLoaded reads that file into a ValueVisual, and InitUI then builds the option
 * buttons, the per-sample tables and the scale slider. Each mode or visibility change edits the
 * sample data shared through myVisual (reference flags, best fits, the raw flag), after which
 * UpdateInfo rebuilds every table row from that data and ReDrawModel repaints. Reference points
 * can also be picked by clicking the drawing or double-clicking a table row. The Convert button
 * writes the data out as a flatness or straightness file and imports it, and the public getters
 * read the table rows for report generation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Linq;
using System.ComponentModel;

using Measurements;

namespace EasyLink.Program.UI.Value
{
    class Value : ProgramTop2DWindow
    {
        #region Fields
        /// <summary>
        /// Row model for the per-sample tables: each property is already a display string, and the
        /// column bindings built in InitUI refer to these property names as plain strings, so
        /// renaming a property leaves its column empty without any compile error.
        /// </summary>
        public class ValueData
        {
            public string Point { get; set; }
            public string REF { get; set; }
            public string A { get; set; }
            public string V { get; set; }
            public string H { get; set; }
            public string T { get; set; }
        }

        /// <summary>
        /// Last viewport size received; it is kept so that the visual created later in WindowLoaded
        /// starts at the current size.
        /// </summary>
        private Size myPortSize;
        private ValueVisual myVisual = null;
        /// <summary>
        /// Index of the most recently chosen reference point, or -1 when none is set;
        /// HandleNewReference moves it into OldReference2 before storing a new pick.
        /// </summary>
        private int OldReference1 = -1;
        /// <summary>
        /// Index of the previous reference point, or -1; it only marks a point in two-reference
        /// mode, so that the two latest picks are the references.
        /// </summary>
        private int OldReference2 = -1;

        /// <summary>
        /// This window's own table per sample, filled by UpdateInfo and read by the getters; it is
        /// separate from myVisual.myListView, which supplies the double-click selections.
        /// </summary>
        public List<ListView> myListView = new List<ListView>();
        /// <summary>
        /// One scroll container per sample table, kept so SetSizeChanged can resize them all
        /// together.
        /// </summary>
        public List<ScrollViewer> myScrollViewer = new List<ScrollViewer>();

        CheckBox ShowAngle = null;
        CheckBox ShowVertical = null;
        CheckBox ShowHorizontal = null;
        CheckBox ShowSampleWindow = null;
        RadioButton displayValues = null;
        RadioButton allRaw = null;
        RadioButton SingleReference = null;
        RadioButton TwoReference = null;
        RadioButton allNegative = null;
        RadioButton allPositive = null;
        RadioButton allAverageCenter = null;
        RadioButton allZeroCentered = null;
        RadioButton allHorizontalTotal = null;
        RadioButton allHorizontalPositive = null;
        RadioButton allHorizontalNegative = null;
        RadioButton allVerticalTotal = null;
        RadioButton allVerticalPositive = null;
        RadioButton allVerticalNegative = null;

        /// <summary>
        /// Floating readout window that follows the mouse over the drawing; it is created hidden,
        /// shown from ViewPortGridMouseMove and closed along with this window.
        /// </summary>
        WindowValue mySampleWindow = null;

        /// <summary>
        /// Maps a slider index to a drawing scale factor: index 0 gives 1 and index 10 gives 10,
        /// and ScaleSliderValueChanged clamps any larger index to 10.
        /// </summary>
        double[] ScaleFactorTabel = {1, 1.2, 1.5, 1.8, 2, 3, 4, 5, 6, 8, 10 };
        #endregion

        public Value(MainWindow newmyP) : base(newmyP)
        {}

        /// <summary>
        /// May be called before WindowLoaded, so the size is always stored and passed on only when
        /// a visual already exists.
        /// </summary>
        public override void SetSizeChanged(Size myNewViewPortSize)
        {
            this.myPortSize = myNewViewPortSize;

            if (myVisual != null)
            {
                myVisual.SetSizeChanged(myPortSize);
            }

            if (myScrollViewer != null)
            {
                for (int c = 0; c < myScrollViewer.Count(); c++)
                {
                    // Each table fills the height left after eight button heights and never goes
                    // negative; for example a 600 high viewport with 25 high buttons gives 600 -
                    // 200 = 400.
                    myScrollViewer[c].Height = Math.Max(0, myPortSize.Height - CopyButton.ActualHeight * 8);
                }
            }
        }

        /// <summary>
        /// Only records the path; nothing is read until WindowLoaded, so the path must be set
        /// before the window loads.
        /// </summary>
        public override void LoadData(String filePath)
        {
            this.FilePath = filePath;
        }


        /// <summary>
        /// Builds the whole view from FilePath; if the file does not exist nothing is created and
        /// myVisual stays null.
        /// </summary>
        public override void WindowLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                myAppID = Measurements.Common.DCF_ApplicationID.AppId_Values;

                if (File.Exists(FilePath))
                {
                    Measurements.Values.ValuesAligment newAlig = null;

                    Measurements.Utilities.Xml.ValuesXml myTempRead = new Measurements.Utilities.Xml.ValuesXml();
                    Message.LogFile.PrintToLogFile("Value: Reading the measurement file '" + FilePath + "'");
                    newAlig = myTempRead.Load(FilePath);
                    // The visual owns the parsed data (myVisual.myData) that every later handler
                    // reads and edits, and it draws on the shared viewport canvas at the size
                    // stored so far.
                    myVisual = new ValueVisual(newAlig, myViewPortCanvas, myPortSize);

                    // The readout window is prepared once with its header labels and two labels
                    // collapsed; only the label21 to label23 values change later, in
                    // ViewPortGridMouseMove.
                    mySampleWindow = new WindowValue();
                    mySampleWindow.Visibility = Visibility.Hidden;
                    mySampleWindow.label11.Content = strings.Line;
                    mySampleWindow.label12.Content = strings.Point;
                    mySampleWindow.label13.Content = strings.Value;
                    mySampleWindow.label14.Visibility = Visibility.Collapsed;
                    mySampleWindow.label24.Visibility = Visibility.Collapsed;

                    // InitUI needs myVisual, so it must run after the visual is constructed.
                    InitUI();
                }
            }
            catch (System.Exception ex)
            {
                // Any failure while reading or building the UI logs the exception and dumps the
                // input file's contents to the log, tells the user the input file is faulty and
                // closes this window.
                Message.LogFile.PrintToLogFile("----------------- ERROR -----------------");
                Message.LogFile.PrintToLogFile("Excpetion thrown trying to read the measurement file '" + FilePath + "'");
                Message.LogFile.PrintToLogFile("-----------------------------------------");
                Message.LogFile.PrintToLogFile(ex.ToString());
                Message.LogFile.PrintToLogFile("-----------------------------------------");
                Message.LogFile.PrintFileToLogFile(FilePath);
                Message.LogFile.PrintToLogFile("-----------------------------------------");
                EasyLink.Extra.MessageBox.ShowMe(strings.ErrorInInputFile);

                this.Close();
            }
        }


        public override void WindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The readout is a separate window, so it has to be closed explicitly or it would
            // outlive this one.
            if (mySampleWindow != null)
            {
                mySampleWindow.Close();
            }
        }


        /// <summary>
        /// Initializes UI, with the captured data
        /// </summary>
        private void InitUI()
        {
            // Hooks double-click on each of the visual's tables to reference picking; this assumes
            // myVisual.myListView has at least one entry per sample.
            for (int c = 0; c < myVisual.myData.samples.Count; c++)
            {
                myVisual.myListView[c].AddHandler(Control.MouseDoubleClickEvent, new RoutedEventHandler(myListViewHandleDoubleClick));
            }

            // The single info line shows the unit system; its text is set again on every
            // UpdateInfo call from the data's UnitConverter.
            InfoLabel1.Visibility = Visibility.Visible;
            InfoLabel1.Content = strings.Unit;
            InfoText1.Visibility = Visibility.Visible;
            SetUnitSystem(myVisual.myData.UnitConverter);

            #region Create UI Buttons

            // Every control goes in column 0 of one grid, each on the next row through newRow++,
            // so the on-screen order is the order of these calls and adding a control shifts all
            // the rows below it.
            Grid leftButtonGrid = new Grid();
            int newRow = 0;

            // Each visibility checkbox uses the same legend colour as its table column and
            // drawing, and the visual's flag is copied from the box's initial state straight away.
            ShowAngle = AddCheckBoxButtonToUI(0, newRow++, leftButtonGrid, strings.Angle, false, true);
            ShowAngle.Foreground = Information.Default.GetLegendColour(Information.Default.LegendColour.Angle);
            myVisual.ShowAngle = ShowAngle.IsChecked.Value;

            ShowVertical = AddCheckBoxButtonToUI(0, newRow++, leftButtonGrid, strings.Vertical, false, true);
            ShowVertical.Foreground = Information.Default.GetLegendColour(Information.Default.LegendColour.Vertical);
            myVisual.ShowVertical = ShowVertical.IsChecked.Value;

            ShowHorizontal = AddCheckBoxButtonToUI(0, newRow++, leftButtonGrid, strings.Horizontal, false, true);
            ShowHorizontal.Foreground = Information.Default.GetLegendColour(Information.Default.LegendColour.Horizontal);
            myVisual.ShowHorizontal = ShowHorizontal.IsChecked.Value;

            // Empty labels serve only as spacer rows between groups.
            AddLabelToUI(0, newRow++, leftButtonGrid, "", Brushes.Black, false, true);

            ShowSampleWindow = AddCheckBoxButtonToUI(0, newRow++, leftButtonGrid, strings.ShowFloatingWindow, false, true);

            AddLabelToUI(0, newRow++, leftButtonGrid, "", Brushes.Black, false, true);

            // The twelve mode radio buttons are the ones RadioButtonChecked and
            // GetSelectedDataMode compare against, so any new mode button needs a branch in both.
            displayValues = AddRadioButtonToUI(0, newRow++, leftButtonGrid, strings.DisplayValues, "", false, true);
            allRaw = AddRadioButtonToUI(0, newRow++, leftButtonGrid, strings.Raw, "", false, true);
            SingleReference = AddRadioButtonToUI(0, newRow++, leftButtonGrid, strings.UseOneRefPoint, "", false, true);
            TwoReference = AddRadioButtonToUI(0, newRow++, leftButtonGrid, strings.UseTwoRefPoint, "", false, true);
            allNegative = AddRadioButtonToUI(0, newRow++, leftButtonGrid, strings.Negative, "", false, true);
            allPositive = AddRadioButtonToUI(0, newRow++, leftButtonGrid, strings.Positive, "", false, true);
            allAverageCenter = AddRadioButtonToUI(0, newRow++, leftButtonGrid, strings.AverageCentered, "", false, true);
            allZeroCentered = AddRadioButtonToUI(0, newRow++, leftButtonGrid, strings.ZeroCentered, "", false, true);

            AddLabelToUI(0, newRow++, leftButtonGrid, "", Brushes.Black, false, true);

            // Header row for the horizontal-only group; GetSelectedDataMode prefixes the same
            // string to the modes below it, which share their captions with the general Negative
            // and Positive buttons.
            AddLabelToUI(0, newRow++, leftButtonGrid, strings.OnlyHorizontalReference, Brushes.Black, false, true);
            allHorizontalNegative = AddRadioButtonToUI(0, newRow++, leftButtonGrid, strings.Negative, "", false, true);
            allHorizontalPositive = AddRadioButtonToUI(0, newRow++, leftButtonGrid, strings.Positive, "", false, true);
            allHorizontalTotal = AddRadioButtonToUI(0, newRow++, leftButtonGrid, strings.Total, "", false, true);

            AddLabelToUI(0, newRow++, leftButtonGrid, "", Brushes.Black, false, true);

            AddLabelToUI(0, newRow++, leftButtonGrid, strings.OnlyVerticalReference, Brushes.Black, false, true);
            allVerticalNegative = AddRadioButtonToUI(0, newRow++, leftButtonGrid, strings.Negative, "", false, true);
            allVerticalPositive = AddRadioButtonToUI(0, newRow++, leftButtonGrid, strings.Positive, "", false, true);
            allVerticalTotal = AddRadioButtonToUI(0, newRow++, leftButtonGrid, strings.Total, "", false, true);

            AddLabelToUI(0, newRow++, leftButtonGrid, " ", Brushes.Black, false, true);
            // The only plain button in this window, so ButtonClicked handles it without checking
            // which button was pressed.
            AddButtonToUI(0, newRow++, leftButtonGrid, strings.Convert, false, true);

            this.CommandoGrid.Children.Add(leftButtonGrid);
            Grid.SetColumn(leftButtonGrid, 0);
            Grid.SetRow(leftButtonGrid, 0);

            #endregion

            // Builds one tab per sample, in sample order, so tab, table and scroll viewer index c
            // all refer to samples[c].
            for (int c = 0; c < myVisual.myData.samples.Count; c++)
            {
                ListView newListView = new ListView();

                TabItem newTab = new TabItem();
                ScrollViewer newScrollViewer = new ScrollViewer();
                newScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                newScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                newScrollViewer.Content = newListView;
                myScrollViewer.Add(newScrollViewer);
                newTab.Content = newScrollViewer;
                // The tab header shows the detector serial so samples can be told apart.
                newTab.Header = strings.DetectorSerial + ": " + myVisual.myData.samples[c].DetectorSerialNumber;

                myListView.Add(newListView);

                // The table's background is an image brush loaded from the application's
                // background image.
                myListView[c].Background = new ImageBrush(Information.Directories.GetBackgroundImage());

                // Set UI table with the captured data
                GridView newGridView = new GridView();
                myListView[c].View = newGridView;

                // Each column uses a cell template of a right-aligned TextBlock bound to one
                // ValueData property; the angle, vertical and horizontal columns also set the
                // matching legend colour.
                GridViewColumn column = new GridViewColumn();
                column.Header = strings.Point;

                DataTemplate dataTemplate = new DataTemplate();
                FrameworkElementFactory textBlockFactory = new FrameworkElementFactory(typeof(TextBlock));
                textBlockFactory.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Right);
                textBlockFactory.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("Point"));
                dataTemplate.VisualTree = textBlockFactory;
                column.CellTemplate = dataTemplate;
                newGridView.Columns.Add(column);

                column = new GridViewColumn();
                column.Header = strings.Reference;

                dataTemplate = new DataTemplate();
                textBlockFactory = new FrameworkElementFactory(typeof(TextBlock));
                textBlockFactory.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Right);
                textBlockFactory.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("REF"));
                dataTemplate.VisualTree = textBlockFactory;
                column.CellTemplate = dataTemplate;
                newGridView.Columns.Add(column);

                column = new GridViewColumn();
                column.Header = strings.Angle;

                dataTemplate = new DataTemplate();
                textBlockFactory = new FrameworkElementFactory(typeof(TextBlock));
                textBlockFactory.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Right);
                textBlockFactory.SetValue(TextBlock.ForegroundProperty, Information.Default.GetLegendColour(Information.Default.LegendColour.Angle));
                textBlockFactory.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("A"));
                dataTemplate.VisualTree = textBlockFactory;
                column.CellTemplate = dataTemplate;
                newGridView.Columns.Add(column);

                column = new GridViewColumn();
                column.Header = strings.Vertical;

                dataTemplate = new DataTemplate();
                textBlockFactory = new FrameworkElementFactory(typeof(TextBlock));
                textBlockFactory.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Right);
                textBlockFactory.SetValue(TextBlock.ForegroundProperty, Information.Default.GetLegendColour(Information.Default.LegendColour.Vertical));
                textBlockFactory.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("V"));
                dataTemplate.VisualTree = textBlockFactory;
                column.CellTemplate = dataTemplate;
                newGridView.Columns.Add(column);

                column = new GridViewColumn();
                column.Header = strings.Horizontal;

                dataTemplate = new DataTemplate();
                textBlockFactory = new FrameworkElementFactory(typeof(TextBlock));
                textBlockFactory.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Right);
                textBlockFactory.SetValue(TextBlock.ForegroundProperty, Information.Default.GetLegendColour(Information.Default.LegendColour.Horizontal));
                textBlockFactory.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("H"));
                dataTemplate.VisualTree = textBlockFactory;
                column.CellTemplate = dataTemplate;
                newGridView.Columns.Add(column);

                column = new GridViewColumn();
                column.Header = strings.MeasureDate;
                // The date column binds through DisplayMemberBinding with no template, so it keeps
                // the default alignment and colour.
                column.DisplayMemberBinding = new System.Windows.Data.Binding("T");
                newGridView.Columns.Add(column);

                // Tabs are appended after any tabs InfoTabControl already holds, so the first
                // sample tab is not at index 0.
                InfoTabControl.Items.Add(newTab);
            }

            // Keeps the info tabs in step with the visual's tab selection; see
            // myVisualTabSelectionChanged.
            myVisual.myTabControl.SelectionChanged += myVisualTabSelectionChanged;

            // Init the ScaleSlider
            SlideBarGrid.Visibility = Visibility.Visible;
            // The slider runs from 0 to 11 and is read as an index into ScaleFactorTabel, starting
            // at a factor of 1.
            ScaleSliderText.Visibility = Visibility.Visible;
            ScaleSlider.Visibility = Visibility.Visible;
            ScaleSlider.Minimum = 0;
            ScaleSlider.Maximum = 11;
            ScaleSlider.Value = 0;

            // Horizontal and vertical curves start visible and the display-values mode is
            // selected; UpdateInfo then fills the tables before the first tab is selected and the
            // model drawn.
            ShowHorizontal.IsChecked = true;
            ShowVertical.IsChecked = true;
            displayValues.IsChecked = true;
            UpdateInfo();

            myVisual.myTabControl.SelectedIndex = 0;
            myVisual.ReDrawModel();
        }


        private void myVisualTabSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            // Visual tab 0 selects info tab 1 and any other visual tab selects info tab 2, so only
            // two info tabs are ever chosen from here.
            if( myVisual.myTabControl.SelectedIndex == 0 )
            {
                InfoTabControl.SelectedIndex = 1;
            }
            else
            {
                InfoTabControl.SelectedIndex = 2;
            }
        }

        /// <summary>
        /// Unchecking needs no work: the Checked event of the newly chosen button does all the mode
        /// switching.
        /// </summary>
        public override void RadioButtonUnChecked(object sender, RoutedEventArgs e)
        {
            RadioButton newRB = (RadioButton)sender;
        }

        /// <summary>
        /// Switches the data mode: every sample's stored references and every point's reference
        /// flag are cleared first, so no state from the previous mode is carried over, and then the
        /// chosen mode is applied to all samples.
        /// </summary>
        public override void RadioButtonChecked(object sender, RoutedEventArgs e)
        {
            RadioButton newRB = (RadioButton)sender;

            for (int c = 0; c < myVisual.myData.samples.Count; c++)
            {
                myVisual.myData.samples[c].ReferenceHandler.ClearReferences();
            }

            // Clears the flags on all points so that only the references set below for the new
            // mode stay marked.
            for (int c = 0; c < myVisual.myData.samples.Count; c++)
            {
                for (int c2 = 0; c2 < myVisual.myData.samples[c].MeasurementPoints.Count; c2++)
                {
                    myVisual.myData.samples[c].MeasurementPoints[c2].IsReferencePoint = false;
                }
            }

            // Display values: no references, and IsRawData false makes UpdateInfo subtract each
            // original sample's offsets.
            if (newRB.Equals(displayValues))
            {
                for (int c = 0; c < myVisual.myData.samples.Count; c++)
                {
                    for (int c2 = 0; c2 < myVisual.myData.samples[c].MeasurementPoints.Count; c2++)
                    {
                        myVisual.myData.samples[c].MeasurementPoints[c2].IsReferencePoint = false;
                    }
                }
                myVisual.IsRawData = false;
                ReDrawModel();
                UpdateInfo();
            }
            else if (newRB.Equals(allRaw))
            {
                // Raw: no references, and values are shown without the offset subtraction.
                for (int c = 0; c < myVisual.myData.samples.Count; c++)
                {
                    for (int c2 = 0; c2 < myVisual.myData.samples[c].MeasurementPoints.Count; c2++)
                    {
                        myVisual.myData.samples[c].MeasurementPoints[c2].IsReferencePoint = false;
                    }
                }

                myVisual.IsRawData = true;
                ReDrawModel();
                UpdateInfo();
            }
            else
            {
                // All remaining modes work on raw values; references or best fits alone decide
                // what is shown.
                myVisual.IsRawData = true;

                if ( newRB.Equals(SingleReference) )
                {
                    // One reference mode starts with the first point of every sample as the
                    // reference; later picks go through HandleNewReference.
                    OldReference1 = 0;
                    OldReference2 = -1;
                    for (int c = 0; c < myVisual.myData.samples.Count; c++)
                    {
                        myVisual.myData.samples[c].MeasurementPoints[OldReference1].IsReferencePoint = true;
                    }
                    ReDrawModel();
                    UpdateInfo();
                }
                else if (newRB.Equals(TwoReference))
                {
                    // Two reference mode starts with the first point and the last index valid in
                    // every sample.
                    OldReference1 = 0;
                    OldReference2 = int.MaxValue;

                    for (int c = 0; c < myVisual.myData.samples.Count; c++)
                    {
                        // Takes the smallest last index across samples so the second index exists
                        // everywhere; with 10 and 7 points it ends at 6.
                        if (myVisual.myData.samples[c].MeasurementPoints.Count - 1 < OldReference2)
                            OldReference2 = myVisual.myData.samples[c].MeasurementPoints.Count - 1;
                    }

                    for (int c = 0; c < myVisual.myData.samples.Count; c++)
                    {
                        // Assumes every sample has at least one point, since index 0 is used
                        // without a bounds check.
                        myVisual.myData.samples[c].MeasurementPoints[OldReference1].IsReferencePoint = true;
                        myVisual.myData.samples[c].MeasurementPoints[OldReference2].IsReferencePoint = true;
                    }
                    ReDrawModel();
                    UpdateInfo();
                }
                else
                {
                    #region Recalc using best fits...
                    // Best-fit modes hand the reference choice to each sample's BestFit; the
                    // horizontal and vertical groups pass Total, AllPositive or AllNegative to
                    // pick the variant.
                    if (newRB.Equals(allNegative))
                    {
                        for (int c = 0; c < myVisual.myData.samples.Count; c++)
                        {
                            myVisual.myData.samples[c].BestFit.BestFitAllNegative();
                        }
                    }
                    else if (newRB.Equals(allPositive))
                    {
                        for (int c = 0; c < myVisual.myData.samples.Count; c++)
                        {
                            myVisual.myData.samples[c].BestFit.BestFitAllPositive();
                        }
                    }
                    else if (newRB.Equals(allAverageCenter))
                    {
                        for (int c = 0; c < myVisual.myData.samples.Count; c++)
                        {
                            myVisual.myData.samples[c].BestFit.BestFitAroundAverage();
                        }
                    }
                    else if (newRB.Equals(allZeroCentered))
                    {
                        for (int c = 0; c < myVisual.myData.samples.Count; c++)
                        {
                            myVisual.myData.samples[c].BestFit.BestFitAroundZero();
                        }
                    }
                    else if (newRB.Equals(allHorizontalTotal))
                    {
                        for (int c = 0; c < myVisual.myData.samples.Count; c++)
                        {
                            myVisual.myData.samples[c].BestFit.BestHorizontalReference(Measurements.Straightness.StraightnessBestReferenceType.Total);
                        }
                    }
                    else if (newRB.Equals(allHorizontalPositive))
                    {
                        for (int c = 0; c < myVisual.myData.samples.Count; c++)
                        {
                            myVisual.myData.samples[c].BestFit.BestHorizontalReference(Measurements.Straightness.StraightnessBestReferenceType.AllPositive);
                        }
                    }
                    else if (newRB.Equals(allHorizontalNegative))
                    {
                        for (int c = 0; c < myVisual.myData.samples.Count; c++)
                        {
                            myVisual.myData.samples[c].BestFit.BestHorizontalReference(Measurements.Straightness.StraightnessBestReferenceType.AllNegative);
                        }
                    }
                    else if (newRB.Equals(allVerticalTotal))
                    {
                        for (int c = 0; c < myVisual.myData.samples.Count; c++)
                        {
                            myVisual.myData.samples[c].BestFit.BestVerticalReferences(Measurements.Straightness.StraightnessBestReferenceType.Total);
                        }
                    }
                    else if (newRB.Equals(allVerticalPositive))
                    {
                        for (int c = 0; c < myVisual.myData.samples.Count; c++)
                        {
                            myVisual.myData.samples[c].BestFit.BestVerticalReferences(Measurements.Straightness.StraightnessBestReferenceType.AllPositive);
                        }
                    }
                    else if (newRB.Equals(allVerticalNegative))
                    {
                        for (int c = 0; c < myVisual.myData.samples.Count; c++)
                        {
                            myVisual.myData.samples[c].BestFit.BestVerticalReferences(Measurements.Straightness.StraightnessBestReferenceType.AllNegative);
                        }
                    }
                    #endregion

                    // Unlike the other branches, the tables are refreshed before the redraw here.
                    UpdateInfo();
                    ReDrawModel();
                }
            }
        }

        /// <summary>
        /// Shared with CheckBoxChecked: the floating-window box is ignored because only its current
        /// state matters, and it is read in ViewPortGridMouseMove.
        /// </summary>
        public override void CheckBoxUnChecked(object sender, RoutedEventArgs e)
        {
            CheckBox newCB = (CheckBox)sender;

            if (sender.Equals(ShowSampleWindow)) return;

            // All three flags are copied from the boxes, so it does not matter which box raised
            // the event.
            myVisual.ShowAngle = ShowAngle.IsChecked.Value;
            myVisual.ShowVertical = ShowVertical.IsChecked.Value;
            myVisual.ShowHorizontal = ShowHorizontal.IsChecked.Value;
            UpdateInfo();
            ReDrawModel();
        }

        public override void CheckBoxChecked(object sender, RoutedEventArgs e)
        {
            CheckBox newCB = (CheckBox)sender;

            if (sender.Equals(ShowSampleWindow)) return;
            
            myVisual.ShowAngle = ShowAngle.IsChecked.Value;
            myVisual.ShowVertical = ShowVertical.IsChecked.Value;
            myVisual.ShowHorizontal = ShowHorizontal.IsChecked.Value;
            UpdateInfo();
            ReDrawModel();
        }

        /// <summary>
        /// Converts the data into a flatness or straightness file in the temporary data folder and
        /// imports it, after two dialogs: one to choose the target type and one for that type's
        /// parameters.
        /// </summary>
        public override void ButtonClicked(object sender, RoutedEventArgs e)
        {
            string DestinationFileName = "";
            try
            {
                Extra.ConvertXml.ConvertIntoWindow newW = new Extra.ConvertXml.ConvertIntoWindow();

                // Marked handled before any dialog opens so the click is not processed again by
                // other handlers.
                e.Handled = true;
                Button newButton = (Button)sender;

                newW.ConvertComboBox.Items.Add(strings.Flatness);
                newW.ConvertComboBox.Items.Add(strings.Straightness);
                newW.ConvertComboBox.SelectedIndex = 0;

                // Cancelling the first dialog does nothing; the type string chosen is later
                // compared against the same localised strings that were added to the combo box.
                if (newW.ShowMe(this) == Extra.ConvertXml.ConvertIntoWindow.RESULTBUTTON.CONVERT)
                {
                    String newType = (String)newW.ConvertComboBox.SelectedValue;

                    // The file name is built as name_type_timestamp.appId[.user].xml, for example
                    // M_<type>_<stamp>.<flatness id>.<user>.xml; the numeric application ID suffix
                    // depends on the chosen type.
                    DestinationFileName = myVisual.myData.MeasurementName + "_";
                    DestinationFileName = DestinationFileName + newType + "_";
                    // The timestamp comes from the current time through XmlUtils, in its DATA
                    // format.
                    DestinationFileName += Measurements.Utilities.Xml.XmlUtils.CreateDateTime(System.DateTime.Now, Measurements.Utilities.Xml.XmlUtils.DATETYPE.DATA);
                    if (newType.Equals(strings.Flatness))
                    {
                        DestinationFileName = DestinationFileName + "." + ((int)Measurements.Common.DCF_ApplicationID.AppId_Flatness).ToString();
                    }
                    else
                    {
                        DestinationFileName = DestinationFileName + "." + ((int)Measurements.Common.DCF_ApplicationID.AppId_Straightness).ToString();
                    }
                    // The user part falls back from the measurement's operator, to the configured
                    // username, to nothing; null is turned into an empty string first so that
                    // Length can be read.
                    String UserName = myVisual.myData.Operator;
                    if (UserName == null) UserName = "";
                    if (UserName.Length < 1) UserName = Information.Info.get("username", "");
                    // The dot is added only when a name exists, so no stray dot appears before
                    // .xml.
                    if (UserName.Length > 0) UserName = "." + UserName;

                    DestinationFileName = DestinationFileName + UserName + ".xml";
                    // Characters that cannot appear in a file name are replaced by underscores
                    // before the folder is prepended, so the directory separator itself is not
                    // replaced.
                    DestinationFileName = Information.Directories.GetCleanFilename(DestinationFileName, '_');
                    // Places the file in the configured datatempdir; if that setting is empty the
                    // path starts with a bare separator.
                    DestinationFileName = Information.Info.get("datatempdir", "") + System.IO.Path.DirectorySeparatorChar + DestinationFileName;

                    if (newType.Equals(strings.Flatness))
                    {
                        Extra.ConvertXml.FromValue.ConvertToFlatnessWindow FlatnessW = null;
                        FlatnessW = new Extra.ConvertXml.FromValue.ConvertToFlatnessWindow();
                        // The file is written and imported only when the parameter dialog returns
                        // CONVERT; cancelling leaves no file behind.
                        if (FlatnessW.ShowMe(this, myVisual.myData) == Extra.ConvertXml.FromValue.ConvertToFlatnessWindow.RESULTBUTTON.CONVERT)
                        {
                            Measurements.Utilities.Xml.FlatnessXml newResult = new Measurements.Utilities.Xml.FlatnessXml();
                            // The chosen line, direction, offset, distances and point counts from
                            // the dialog are passed through unchanged to the writer.
                            newResult.SaveFromValue(myVisual.myData, FlatnessW.ChosenLine, FlatnessW.ChosenDirection, FlatnessW.Offset, FlatnessW.XDistance, FlatnessW.YDistance, FlatnessW.XPoint, FlatnessW.YPoint, DestinationFileName);
                            // The written file is handed to the main window to import as a
                            // temporary measurement.
                            myP.EasyLink_ImportFileToTemporary(DestinationFileName, true);
                        }
                    }
                    else
                    {
                        // The straightness path works the same way with its own dialog, taking a
                        // line, an offset, a point count and a distance.
                        Extra.ConvertXml.FromValue.ConvertToStraightnessWindow StraightnessW = new Extra.ConvertXml.FromValue.ConvertToStraightnessWindow();
                        if (StraightnessW.ShowMe(this, myVisual.myData) == Extra.ConvertXml.FromValue.ConvertToStraightnessWindow.RESULTBUTTON.CONVERT)
                        {
                            Measurements.Utilities.Xml.StraightnessMeasurementPointSingleXml newResult = new Measurements.Utilities.Xml.StraightnessMeasurementPointSingleXml();
                            newResult.SaveFromValue(myVisual.myData, StraightnessW.ChosenLine, StraightnessW.Offset, StraightnessW.NrOfPoint, StraightnessW.Distance, DestinationFileName);

                            myP.EasyLink_ImportFileToTemporary(DestinationFileName, true);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any failure is logged with the target file's contents; the log text names
                // flatness even when straightness was chosen.
                Message.LogFile.PrintToLogFile("----------------- ERROR -----------------");
                Message.LogFile.PrintToLogFile("Excpetion thrown trying to convert a Value into " + strings.Flatness);
                Message.LogFile.PrintToLogFile("-----------------------------------------");
                Message.LogFile.PrintToLogFile(ex.ToString());
                Message.LogFile.PrintToLogFile("-----------------------------------------");
                Message.LogFile.PrintFileToLogFile(DestinationFileName);
                Message.LogFile.PrintToLogFile("-----------------------------------------");
                EasyLink.Extra.MessageBox.ShowMe(strings.ErrorInInputFile);
            }
        }

        /// <summary>
        /// Sets up the correct model to be shown.
        /// </summary>		
        public override void SetUpModel()
        {
            // Redraws and then refreshes the tables; HandleNewReference calls this after changing
            // reference flags.
            myVisual.ReDrawModel();

            UpdateInfo();
        }

        /// <summary>
        /// Update the info window of the UI with the data captured.
        /// </summary>		
        public override void UpdateInfo()
        {
            ValueData newData = null;
            int c = 0;
            // Returns without touching the tables when there is no data, so it has no effect
            // before a file is loaded.
            if (myVisual.myData == null) return;

            // The unit label follows the converter; unit systems other than imperial or metric
            // show Unknown.
            switch (myVisual.myData.UnitConverter.UnitSystem)
            {
                case UnitConverter.UnitSystems.Imperial:
                    InfoText1.Content = strings.Imperial;
                    break;
                case UnitConverter.UnitSystems.Metric:
                    InfoText1.Content = strings.Metric;
                    break;
                default:
                    InfoText1.Content = strings.Unknown;
                    break;
            }

            c = 0;
            // Rebuilds each sample's table from scratch, so rows always match the current points,
            // flags and mode; row c2 corresponds to MeasurementPoints[c2] and OriginalSamples[c2].
            while (c < myVisual.myData.samples.Count())
            {
                myListView[c].Items.Clear();
                Measurements.Values.ValuesCalculations tempValues = myVisual.myData.samples[c];
                for (int c2 = 0; c2 < tempValues.MeasurementPoints.Count; c2++)
                {
                    Measurements.Straightness.IStraightnessMeasurementPoint newPoint = tempValues.MeasurementPoints[c2];
                    // The detector type comes from the point's first record, so each point needs
                    // at least one record or First throws.
                    string newDetector = newPoint.MeasurementRecords.First().DetectorType;

                    // Point numbers are shown one-based: point index 0 is row "1".
                    string newPointStr = (c2 + 1).ToString() ?? "";
                    string newREF = "";
                    if (newPoint.IsReferencePoint)
                        newREF = strings.REF;

                    String Vs, Hs;
                    // Raw mode shows the point values as they are; the other branch subtracts the
                    // original sample's OffsetY from vertical and OffsetX from horizontal. For
                    // example a vertical of 0.05 with OffsetY 0.02 shows 0.03 in display-values
                    // mode.
                    if (myVisual.IsRawData)
                    {
                        // The e290 detector type has no horizontal value, so its horizontal column
                        // stays empty. The e2 type and every other type use the same SmallDistance
                        // unit.
                        if (newDetector == "e290")
                        {
                            Vs = myVisual.myData.UnitConverter.ToOutputString(UnitType.SmallDistance, newPoint.VerticalValue) ?? "";
                            Hs = "";
                        }
                        else if (newDetector == "e2")
                        {
                            Vs = myVisual.myData.UnitConverter.ToOutputString(UnitType.SmallDistance, newPoint.VerticalValue) ?? "";
                            Hs = myVisual.myData.UnitConverter.ToOutputString(UnitType.SmallDistance, newPoint.HorizontalValue) ?? "";
                        }
                        else
                        {
                            Vs = myVisual.myData.UnitConverter.ToOutputString(UnitType.SmallDistance, newPoint.VerticalValue) ?? "";
                            Hs = myVisual.myData.UnitConverter.ToOutputString(UnitType.SmallDistance, newPoint.HorizontalValue) ?? "";
                        }
                    }
                    else
                    {
                        // Offsets are read from OriginalSamples at the same index as the point, so
                        // both lists must stay aligned and of the same length.
                        if (newDetector == "e290")
                        {
                            Vs = myVisual.myData.UnitConverter.ToOutputString(UnitType.SmallDistance, newPoint.VerticalValue - tempValues.OriginalSamples[c2].OffsetY) ?? "";
                            Hs = "";
                        }
                        else if (newDetector == "e2")
                        {
                            Vs = myVisual.myData.UnitConverter.ToOutputString(UnitType.SmallDistance, newPoint.VerticalValue - tempValues.OriginalSamples[c2].OffsetY) ?? "";
                            Hs = myVisual.myData.UnitConverter.ToOutputString(UnitType.SmallDistance, newPoint.HorizontalValue - tempValues.OriginalSamples[c2].OffsetX) ?? "";
                        }
                        else
                        {
                            Vs = myVisual.myData.UnitConverter.ToOutputString(UnitType.SmallDistance, newPoint.VerticalValue - tempValues.OriginalSamples[c2].OffsetY) ?? "";
                            Hs = myVisual.myData.UnitConverter.ToOutputString(UnitType.SmallDistance, newPoint.HorizontalValue - tempValues.OriginalSamples[c2].OffsetX) ?? "";
                        }
                    }

                    // The angle is converted the same way in every mode and for every detector
                    // type.
                    String As = myVisual.myData.UnitConverter.ToOutputString(UnitType.AngleDegreesInclinometer, newPoint.Angle) ?? "";

                    String cT;
                    try
                    {
                        // The stamp is expected as 14 digits from year to second; if it parses, it
                        // is shown in the current culture's general date and time format, and
                        // otherwise the raw text is shown.
                        DateTime UTCTime = DateTime.ParseExact(tempValues.OriginalSamples[c2].TimeStamp, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
                        cT = UTCTime.ToString("G");
                    }
                    catch
                    {
                        cT = tempValues.OriginalSamples[c2].TimeStamp;
                    }

                    // Each row holds formatted strings only, so the getters return what is on
                    // screen rather than numbers.
                    newData = new ValueData() { Point = newPointStr, REF = newREF, A = As, V = Vs, H = Hs, T = cT };
                    myListView[c].Items.Add(newData);
                }
                c++;
            }
        }
        #region Public functions -------------------------------------------------
        /// <summary>
        /// Determines whether the referenced point is set in model or not
        /// </summary>
        /// <param name="detector">which detector data to use</param>
        /// <param name="point">which point, starting at zero</param>
        /// <returns>true if this is a reference value</returns>
        public bool IsReferencePoint(int detector, int point)
        {
            // Reads the live flag from the data, so it reflects references set by the current mode
            // and by any later picks.
            return myVisual.myData.samples[detector].MeasurementPoints[point].IsReferencePoint;
        }

        /// <summary>
        /// Get the angle from the given point in the model
        /// </summary>
        /// <param name="detector">which detector data to use</param>
        /// <param name="point">which point, starting at zero</param>
        /// <returns>angle of measurement</returns>
        public string GetAngle(int detector, int point)
        {
            // Reads the formatted table row, so the result depends on the last UpdateInfo and on
            // the current unit system; point indexes are zero-based as rows are added in point
            // order.
            ValueData newData = (ValueData)myListView[detector].Items[point];
            return newData.A;
        }

        /// <summary>
        /// Get the vertical deviation from the given point in the model
        /// </summary>
        /// <param name="detector">which detector data to use</param>
        /// <param name="point">which point, starting at zero</param>
        /// <returns>vertical deviation</returns>
        public string GetVertical(int detector, int point)
        {
            ValueData newData = (ValueData)myListView[detector].Items[point];
            return newData.V;
        }

        /// <summary>
        /// Get the horizontal deviation from the given point in the model
        /// </summary>
        /// <param name="detector">which detector data to use</param>
        /// <param name="point">which point, starting at zero</param>
        /// <returns>horizontal deviation</returns>
        public string GetHorizontal(int detector, int point)
        {
            ValueData newData = (ValueData)myListView[detector].Items[point];
            // An empty horizontal cell, as for e290 detector rows, is returned as "0".
            return (String.IsNullOrEmpty(newData.H)) ? "0" : newData.H;
        }

        /// <summary>
        /// Get the timestamp of the given point in the model
        /// </summary>
        /// <param name="detector">which detector data to use</param>
        /// <param name="point">which point, starting at zero</param>
        /// <returns>timestamp at point</returns>
        public DateTime GetTimestamp(int detector, int point)
        {
            // Parses the stored stamp directly with no fallback, unlike UpdateInfo, so a stamp
            // that is not 14 digits makes ParseExact throw.
            return DateTime.ParseExact(myVisual.myData.samples[detector].OriginalSamples[point].TimeStamp, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns the current selected "mode" the data is examined by
        /// </summary>
        /// <returns>the data mode as string</returns>
        public string GetSelectedDataMode()
        {
            // Returns the first checked mode in a fixed order; the horizontal-only and
            // vertical-only modes are prefixed with their group label because their captions
            // repeat the general ones, and NA is returned when none is checked.
            if (displayValues.IsChecked.Value)
                return displayValues.Content.ToString();
            else if (allRaw.IsChecked.Value)
                return allRaw.Content.ToString();
            else if (SingleReference.IsChecked.Value)
                return SingleReference.Content.ToString();
            else if (TwoReference.IsChecked.Value)
                return TwoReference.Content.ToString();
            else if (allNegative.IsChecked.Value)
                return allNegative.Content.ToString();
            else if (allPositive.IsChecked.Value)
                return allPositive.Content.ToString();
            else if (allAverageCenter.IsChecked.Value)
                return allAverageCenter.Content.ToString();
            else if (allZeroCentered.IsChecked.Value)
                return allZeroCentered.Content.ToString();
            else if (allHorizontalNegative.IsChecked.Value)
                return strings.OnlyHorizontalReference + ", " + allHorizontalNegative.Content.ToString();
            else if (allHorizontalPositive.IsChecked.Value)
                return strings.OnlyHorizontalReference + ", " + allHorizontalPositive.Content.ToString();
            else if (allHorizontalTotal.IsChecked.Value)
                return strings.OnlyHorizontalReference + ", " + allHorizontalTotal.Content.ToString();
            else if (allVerticalNegative.IsChecked.Value)
                return strings.OnlyVerticalReference + ", " + allVerticalNegative.Content.ToString();
            else if (allVerticalPositive.IsChecked.Value)
                return strings.OnlyVerticalReference + ", " + allVerticalPositive.Content.ToString();
            else if (allVerticalTotal.IsChecked.Value)
                return strings.OnlyVerticalReference + ", " + allVerticalTotal.Content.ToString();
            else  
                return strings.NA;
        }
        #endregion -------------------------------------------------------------------------------

        /// <summary>
        /// Resets UIs properties
        /// </summary>
        public override void ResetUI()
        {
            // Nothing to reset here; the UI state is rebuilt only by InitUI.
            return;
        }

        /// <summary>
        /// Reset Model displayed
        /// </summary>	
        public override void ResetModel()
        {
            // Reloads the file that the current data came from, which discards every change made
            // by references or best fits.
            Measurements.Utilities.Xml.ValuesXml myTempRead = new Measurements.Utilities.Xml.ValuesXml();
            myVisual.myData = myTempRead.Load(myVisual.myData.FilePath);

            // The visual is told to reset after its data has been replaced.
            myVisual.ResetModel();
        }

        /// <summary>
        /// Redraw Model displayed
        /// </summary>	
        public override void ReDrawModel()
        {
            myVisual.ReDrawModel();
        }


        /// <summary>
        /// Clicks pick a reference only in the one or two reference modes; other modes ignore them.
        /// </summary>
        public override void ViewPortGridMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int newReference = -1;

            if (TwoReference.IsChecked == false && SingleReference.IsChecked == false) return;

            // The visual maps the current mouse position to a point index, and a negative result
            // means no point was hit.
            newReference = myVisual.GetReferenceOfPosition();

            if (newReference < 0) return;

            // Clicking a point that is already a reference in the first sample is ignored, so the
            // reference pair is not shifted onto itself; an index outside that sample skips this
            // check.
            if (newReference < myVisual.myData.samples[0].MeasurementPoints.Count && myVisual.myData.samples[0].MeasurementPoints[newReference].IsReferencePoint) return;

            HandleNewReference(newReference);
        }

        /// <summary>
        /// Uses the selection of the first of the visual's tables that has one; with no selection
        /// the index stays -1 and HandleNewReference ignores it.
        /// </summary>
        protected void myListViewHandleDoubleClick(object sender, RoutedEventArgs e)
        {
            int newReference = -1;

            foreach( ListView newLV in myVisual.myListView )
            {
                if (newLV.SelectedIndex > -1)
                {
                    newReference = newLV.SelectedIndex;
                    break;
                }
            }

            HandleNewReference(newReference);
        }


        /// <summary>
        /// A new fixed reference - we remove the old, hard coded reference into the measurement...
        /// </summary>
        /// <param name="refNumber">The selected reference</param>
        private void HandleNewReference(int refNumber)
        {
            // Makes the new point the latest reference and the former latest one the previous
            // reference; all flags are cleared and then set again, skipping samples that have too
            // few points.
            if (refNumber < 0) return;

            // The shift means the two latest picks are the references: with references 0 and 9,
            // picking 4 gives 4 and 0.
            OldReference2 = OldReference1;
            OldReference1 = refNumber;

            for (int c = 0; c < myVisual.myData.samples.Count; c++)
            {
                for (int c2 = 0; c2 < myVisual.myData.samples[c].MeasurementPoints.Count; c2++)
                {
                    myVisual.myData.samples[c].MeasurementPoints[c2].IsReferencePoint = false;
                }
            }

            // Marks the new reference in every sample that has that many points; shorter samples
            // are left without it.
            if( OldReference1 > -1 )
            {
                for (int c = 0; c < myVisual.myData.samples.Count; c++)
                {
                    if (OldReference1 < myVisual.myData.samples[c].MeasurementPoints.Count)
                        myVisual.myData.samples[c].MeasurementPoints[OldReference1].IsReferencePoint = true;
                }
            }

            // In one reference mode only the latest pick is marked; otherwise the previous pick is
            // marked too when one exists.
            if (SingleReference.IsChecked == true)
            {
                SetUpModel();
            }
            else
            {
                if (OldReference2 > -1)
                {
                    for (int c = 0; c < myVisual.myData.samples.Count; c++)
                    {
                        if (OldReference2 < myVisual.myData.samples[c].MeasurementPoints.Count)
                            myVisual.myData.samples[c].MeasurementPoints[OldReference2].IsReferencePoint = true;
                    }
                }
                SetUpModel();
            }

        }

        /// <summary>
        /// Turns the slider position into a table index by truncation and clamping, for example 2.7
        /// gives index 2 and factor 1.5, while 11 is clamped to index 10 and factor 10.
        /// </summary>
        public override void ScaleSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            int newValue = (int)e.NewValue;

            if (newValue < 0) newValue = 0;
            if (newValue > ScaleFactorTabel.Count() - 1) newValue = ScaleFactorTabel.Count() - 1;

            myVisual.ScaleFactor = ScaleFactorTabel[newValue];

            ReDrawModel();
        }

        /// <summary>
        /// Scrolling down moves the slider up by a tenth of its range, scrolling up moves it down,
        /// always staying within the slider's limits; with the range 0 to 11 each notch is 1.1, so
        /// from 0 one notch down reaches 1.1, which is index 1 and factor 1.2.
        /// </summary>
        public override void ViewPortGridMouseWheel(object sender, MouseWheelEventArgs e)
        {
            double newScale = ScaleSlider.Value;
            if (e.Delta < 0)
            {
                newScale = ScaleSlider.Value + (ScaleSlider.Maximum - ScaleSlider.Minimum) / 10;
                if (newScale > ScaleSlider.Maximum) newScale = ScaleSlider.Maximum;
            }
            else if (e.Delta > 0)
            {
                newScale = ScaleSlider.Value - (ScaleSlider.Maximum - ScaleSlider.Minimum) / 10;
                if (newScale < ScaleSlider.Minimum) newScale = ScaleSlider.Minimum;
            }

            // Only the slider value is changed here; the scale factor itself is set in
            // ScaleSliderValueChanged.
            ScaleSlider.Value = newScale;
        }

        /// <summary>
        /// Fills the report template through a callback: ExcelParser calls valueParser.replace,
        /// which reads this window's data and getters, so the file path, record and template have
        /// to be set on the parser before readAndReplace runs.
        /// </summary>
        public override bool GenerateReport(string sourceF, string templatePath)
        {
            Summary.ExcelParser excelParser = new Summary.ExcelParser(StatusTextBox);
            Summary.Value.ValueParser valueParser = new Summary.Value.ValueParser(this);

            ShowMessageToUser(strings.CreatedFile + " " + Path.GetFileName(sourceF));

            valueParser.SetFilePath(sourceF);
            valueParser.SetRecord(myVisual.myData);
            valueParser.SetTemplate(templatePath);

            // Returns whatever readAndReplace reports as the outcome for the source file.
            return excelParser.readAndReplace(new Summary.ExcelParser.replace(valueParser.replace), sourceF);
        }

        /// <summary>
        /// Updates the floating readout while the matching checkbox is on; it needs both the canvas
        /// and the visual, which exist only after a file has loaded.
        /// </summary>
        public override void ViewPortGridMouseMove(object sender, MouseEventArgs e)
        {
            if (myViewPortCanvas != null && myVisual != null)
            {
                if (ShowSampleWindow.IsChecked == true)
                {
                    Point mousepos = Mouse.GetPosition(this);

                    Information.Default.LegendColour newType;
                    int newReference;
                    double value;
                    double distance;
                    // GetDistance supplies the nearest curve's type, point index, value and
                    // distance; the readout updates only when that distance is under three times
                    // the visual's myHorVerOrigoDX.
                    if (myVisual.GetDistance(out newType, out newReference, out value, out distance))
                    {
                        if (Math.Abs(distance) < 3 * myVisual.myHorVerOrigoDX)
                        {
                            switch (newType)
                            {
                                case Information.Default.LegendColour.Angle:
                                    mySampleWindow.label21.Content = strings.Angle;
                                    break;
                                case Information.Default.LegendColour.Vertical:
                                    mySampleWindow.label21.Content = strings.Vertical;
                                    break;
                                case Information.Default.LegendColour.Horizontal:
                                    mySampleWindow.label21.Content = strings.Horizontal;
                                    break;

                            }
                            mySampleWindow.label21.Foreground = Information.Default.GetLegendColour(newType);
                            // The point number is shown one-based and the value as a converted
                            // small distance, as in the tables.
                            mySampleWindow.label22.Content = (newReference + 1).ToString() ?? "";
                            mySampleWindow.label23.Content = myVisual.myData.UnitConverter.ToOutputString(UnitType.SmallDistance, value);

                            // The window is placed 10 to the right of and 30 below the pointer;
                            // when this window is not maximized its own Left and Top are added.
                            if (this.WindowState == System.Windows.WindowState.Maximized)
                            {
                                mousepos = Mouse.GetPosition(null);
                                mySampleWindow.Left = mousepos.X + 10;
                                mySampleWindow.Top = mousepos.Y + 30;
                            }
                            else
                            {
                                mousepos = Mouse.GetPosition(null);
                                mySampleWindow.Left = mousepos.X + this.Left + 10;
                                mySampleWindow.Top = mousepos.Y + this.Top + 30;
                            }
                            // Once shown, the readout stays visible until the mouse leaves the
                            // viewport, even when later moves are too far from any curve.
                            if (mySampleWindow.Visibility != Visibility.Visible) mySampleWindow.Visibility = Visibility.Visible;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Hides the readout whenever the pointer leaves the viewport; the window is kept for reuse
        /// rather than closed.
        /// </summary>
        public override void ViewPortGridMouseLeave(object sender, MouseEventArgs e)
        {
            if (mySampleWindow != null)
            {
                mySampleWindow.Visibility = Visibility.Hidden;
            }
        }
    }
}
