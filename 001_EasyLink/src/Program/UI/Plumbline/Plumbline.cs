/*
 * Shows a plumb-line measurement in a 2D window and lets the user choose how many reference points
 * each of its two lines, 9-3 and 6-12, is measured against. LoadData only records the path;
 * WindowLoaded reads the file into a PlumblineVisual, remembers each line's stored reference
 * points, builds the controls and selects two-reference mode. Radio buttons and clicks on the
 * drawing then rewrite the reference points of the data held by myVisual, and each change ends by
 * rebuilding the per-point tables and statistics (UpdateInfo) and redrawing. The scale slider and
 * mouse wheel pick a zoom factor from a fixed table, and GenerateReport fills a report template
 * from the same data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Input;

using Measurements;
using Measurements.Common;
using Measurements.Plumbline;
using Measurements.Utilities.Xml;
using EasyLink.Extra;
using EasyLink.Message;
using EasyLink.Program.Summary;
using EasyLink.Program.Summary.Plumbline;
using EasyLink.Information;

namespace EasyLink.Program.UI.Plumbline
{
    /// <summary>
    /// Window for one plumb-line file; every handler below works on myVisual.myData, so myVisual
    /// must exist before any of them run.
    /// </summary>
    class Plumbline : ProgramTop2DWindow
    {
        /// <summary>
        /// Holds the loaded measurement and draws it on the viewport canvas; it stays null when the
        /// file path does not exist.
        /// </summary>
        public PlumblineVisual myVisual = null;

        /// <summary>
        /// The three reference-mode buttons are created in InitUI and compared by reference in
        /// RadioButtonChecked to tell which mode was chosen.
        /// </summary>
        private RadioButton NoReference = null;
        private RadioButton OneReference = null;
        private RadioButton TwoReference = null;

        /// <summary>
        /// Tabs whose Grid content UpdateInfo clears and refills with one row per point.
        /// </summary>
        private TabItem my93Tab = null;
        private TabItem my612Tab = null;

        /// <summary>
        /// Reference-point lists kept per line so that switching mode can restore them; clicks in
        /// one- or two-reference mode replace them with the line's new list.
        /// </summary>
        private List<int> OldReferencePoints93 = null;
        private List<int> OldReferencePoints612 = null;

        /// <summary>
        /// Point number clicked last in two-reference mode, paired with the next click; -1 means
        /// none yet, and the guard in the click handler only uses it when it is greater than 0.
        /// </summary>
        private int LastClickReference93 = -1;
        private int LastClickReference612 = -1;

        /// <summary>
        /// Zoom factors indexed by the truncated slider value, 0 to 10; the slider runs 0 to 11, so
        /// both 10 and 11 give 10.0.
        /// </summary>
        double[] ScaleFactorTabel = new double[] { 1.0, 1.2, 1.5, 1.8, 2.0, 3.0, 4.0, 5.0, 6.0, 8.0, 10.0 };

        public Plumbline(MainWindow newmyP) : base(newmyP) { }

        public override void SetSizeChanged(Size myNewViewPortSize)
        {
            // The size is stored even before myVisual exists, so that WindowLoaded can pass the
            // latest size to the new PlumblineVisual.
            myViewPortSize = myNewViewPortSize;
            if (myVisual != null)
            {
                myVisual.SetSizeChanged(myViewPortSize);
            }
        }

        public override void LoadData(String filePath)
        {
            // Only the path is kept here; the file is read in WindowLoaded.
            FilePath = filePath;
        }

        public override void WindowLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                myAppID = Measurements.Common.DCF_ApplicationID.AppId_Plumbline;

                // A missing file leaves myVisual null and builds no controls.
                if (System.IO.File.Exists(FilePath))
                {
                    PlumblineXml myPlumblineXml = new PlumblineXml();
                    Measurements.Plumbline.Plumbline myData = new Measurements.Plumbline.Plumbline();

                    LogFile.PrintToLogFile("Plumbline: Reading the measurement file '" + FilePath + "'");

                    myData = myPlumblineXml.Load(FilePath);

                    myVisual = new PlumblineVisual(myData, myViewPortCanvas, myViewPortSize);

                    // The lists are taken as loaded, before any mode change, so OneReference and
                    // TwoReference have something to restore.
                    OldReferencePoints93 = myVisual.myData.Line93.ReferencePoint;
                    OldReferencePoints612 = myVisual.myData.Line612.ReferencePoint;

                    // Seeding the last click with the first stored reference means the first click
                    // in two-reference mode is paired with that point.
                    if (OldReferencePoints93.Count > 0) LastClickReference93 = OldReferencePoints93[0];
                    if (OldReferencePoints612.Count > 0) LastClickReference612 = OldReferencePoints612[0];

                    // InitUI must run before the next line because it creates TwoReference and the
                    // tabs that UpdateInfo fills.
                    InitUI();

                    // myVisual is already set, so if this raises RadioButtonChecked its null guard
                    // passes and both lines get their full stored reference lists.
                    TwoReference.IsChecked = true;
                }
            }
            catch (System.Exception E)
            {
                // Any failure while reading or building the view is logged together with the file
                // contents, reported to the user, and the window is closed.
                LogFile.PrintToLogFile("----------------- ERROR -----------------");
                LogFile.PrintToLogFile("Excpetion thrown trying to read the measurement file '" + FilePath + "'");
                LogFile.PrintToLogFile("-----------------------------------------");
                LogFile.PrintToLogFile(E.ToString());
                LogFile.PrintToLogFile("-----------------------------------------");
                LogFile.PrintFileToLogFile(FilePath);
                LogFile.PrintToLogFile("-----------------------------------------");
                EasyLink.Extra.MessageBox.ShowMe(strings.ErrorInInputFile, "", null, EasyLink.Extra.MessageBox.TYPE.OK, EasyLink.Extra.MessageBox.IMAGE.NONE);
                Close();
            }
        }

        private void InitUI()
        {
            // InfoLabel1–7 and InfoText1–7 form pairs: unit system, then minimum, maximum and
            // peak-to-peak for 9-3, then the same three for 6-12.
            this.InfoLabel1.Visibility = Visibility.Visible;
            this.InfoLabel1.Content = strings.Unit;

            this.InfoLabel2.Visibility = Visibility.Visible;
            this.InfoLabel2.Content = "9-3 " + strings.Min;
            this.InfoLabel2.Foreground = EasyLink.Information.Default.GetLegendColour(EasyLink.Information.Default.LegendColour.Vertical);

            this.InfoLabel3.Visibility = Visibility.Visible;
            this.InfoLabel3.Content = "9-3 " + strings.Max;
            this.InfoLabel3.Foreground = EasyLink.Information.Default.GetLegendColour(EasyLink.Information.Default.LegendColour.Vertical);

            this.InfoLabel4.Visibility = Visibility.Visible;
            this.InfoLabel4.Content = "9-3 " + strings.PeakToPeak;
            this.InfoLabel4.Foreground = EasyLink.Information.Default.GetLegendColour(EasyLink.Information.Default.LegendColour.Vertical);

            this.InfoLabel5.Visibility = Visibility.Visible;
            this.InfoLabel5.Content = "6-12 " + strings.Min;
            this.InfoLabel5.Foreground = EasyLink.Information.Default.GetLegendColour(EasyLink.Information.Default.LegendColour.Horizontal);

            this.InfoLabel6.Visibility = Visibility.Visible;
            this.InfoLabel6.Content = "6-12 " + strings.Max;
            this.InfoLabel6.Foreground = EasyLink.Information.Default.GetLegendColour(EasyLink.Information.Default.LegendColour.Horizontal);

            this.InfoLabel7.Visibility = Visibility.Visible;
            this.InfoLabel7.Content = "6-12 " + strings.PeakToPeak;
            this.InfoLabel7.Foreground = EasyLink.Information.Default.GetLegendColour(EasyLink.Information.Default.LegendColour.Horizontal);

            this.InfoText1.Visibility = Visibility.Visible;
            this.InfoText2.Visibility = Visibility.Visible;
            this.InfoText3.Visibility = Visibility.Visible;
            this.InfoText4.Visibility = Visibility.Visible;
            this.InfoText5.Visibility = Visibility.Visible;
            this.InfoText6.Visibility = Visibility.Visible;
            this.InfoText7.Visibility = Visibility.Visible;

            this.SetUnitSystem(myVisual.myData.UnitConverter);

            int cIndex = 0;
            ColumnDefinition myColumnDefinition;
            RowDefinition myRowDefinition;

            // One auto-sized row with three auto-sized columns, one column for each reference-mode
            // button.
            Grid CommandGrid = new Grid();

            myRowDefinition = new RowDefinition();
            myRowDefinition.Height = new GridLength(1, GridUnitType.Auto);
            CommandGrid.RowDefinitions.Add(myRowDefinition);

            myColumnDefinition = new ColumnDefinition();
            myColumnDefinition.Width = new GridLength(1, GridUnitType.Auto);
            CommandGrid.ColumnDefinitions.Add(myColumnDefinition);

            myColumnDefinition = new ColumnDefinition();
            myColumnDefinition.Width = new GridLength(1, GridUnitType.Auto);
            CommandGrid.ColumnDefinitions.Add(myColumnDefinition);

            myColumnDefinition = new ColumnDefinition();
            myColumnDefinition.Width = new GridLength(1, GridUnitType.Auto);
            CommandGrid.ColumnDefinitions.Add(myColumnDefinition);

            my93Tab = getTabItem("Line93",strings.Line + " 9-3", EasyLink.Information.Default.GetLegendColour(EasyLink.Information.Default.LegendColour.Vertical));
            my612Tab = getTabItem("Line612",strings.Line + " 6-12",EasyLink.Information.Default.GetLegendColour(EasyLink.Information.Default.LegendColour.Horizontal));

            InfoTabControl.Items.Add(my93Tab);
            InfoTabControl.Items.Add(my612Tab);

            cIndex = 0;

            // cIndex counts up so the buttons land in columns 0, 1 and 2.
            NoReference = AddRadioButtonToUI(0, cIndex++, CommandGrid, strings.NoReference, "", false, true);
            OneReference = AddRadioButtonToUI(0, cIndex++, CommandGrid, strings.UseOneRefPoint, "", false, true);
            TwoReference = AddRadioButtonToUI(0, cIndex++, CommandGrid, strings.UseTwoRefPoint, "", false, true);

            // The button strip goes into row 1, column 0 of the window's CommandoGrid.
            Grid.SetColumn(CommandGrid, 0);
            Grid.SetRow(CommandGrid, 1);

            CommandoGrid.Children.Add(CommandGrid);

            SlideBarGrid.Visibility = Visibility.Visible;
            ScaleSliderText.Visibility = Visibility.Visible;
            ScaleSlider.Visibility = Visibility.Visible;

            // Slider value 0 selects the first table entry, 1.0, so the drawing starts unzoomed.
            ScaleSlider.Minimum = 0.0;
            ScaleSlider.Maximum = 11.0;
            ScaleSlider.Value = 0.0;

            // Needs my93Tab and my612Tab, which are created above.
            UpdateInfo();

            myVisual.ReDrawModel();
        }

        /// <summary>
        /// Builds a tab whose content is an empty Grid; UpdateInfo casts Content back to Grid, so
        /// the content must stay a Grid.
        /// </summary>
        private TabItem getTabItem(string Name, string Header, Brush mb)
        {
            TabItem myTab = new TabItem();
            Grid myGrid = new Grid();

            myTab.Name = Name;
            myTab.Header = Header;
            myTab.Foreground = mb;
            myTab.Content = myGrid;

            return myTab;
        }

        public override void RadioButtonUnChecked(object sender, RoutedEventArgs e)
        {
            // Nothing is done on uncheck; the button that becomes checked does the work in
            // RadioButtonChecked.
            RadioButton myRadioButton = (RadioButton)sender;
        }

        public override void RadioButtonChecked(object sender, RoutedEventArgs e)
        {
            RadioButton myRadioButton = (RadioButton)sender;

            // Buttons can be checked before any data is loaded; without data there is nothing to
            // change.
            if (myVisual == null) return;

            // No-reference mode clears the reference points of both lines.
            if (myRadioButton.Equals(NoReference))
            {
                myVisual.myData.Line93.RemoveAllReference();
                myVisual.myData.Line612.RemoveAllReference();
            }

            // One-reference mode keeps only the first stored reference point of each line,
            // skipping a line whose stored list is empty.
            if (myRadioButton.Equals(OneReference))
            {
                myVisual.myData.Line93.RemoveAllReference();
                myVisual.myData.Line612.RemoveAllReference();

                if (OldReferencePoints93.Count > 0)
                {
                    myVisual.myData.Line93.AddReference(OldReferencePoints93[0]);
                }

                if (OldReferencePoints612.Count > 0)
                {
                    myVisual.myData.Line612.AddReference(OldReferencePoints612[0]);
                }
            }

            // Two-reference mode puts each line's stored list back in place, whatever its length.
            if (myRadioButton.Equals(TwoReference))
            {
                myVisual.myData.Line93.RemoveAllReference();
                myVisual.myData.Line612.RemoveAllReference();

                myVisual.myData.Line93.ReferencePoint = OldReferencePoints93;
                myVisual.myData.Line612.ReferencePoint = OldReferencePoints612;
            }

            UpdateInfo();
            ReDrawModel();
        }


        /// <summary>
        /// Redraws first and then refreshes the tables and statistics; the click handler calls this
        /// after changing references.
        /// </summary>
        public override void SetUpModel()
        {
            myVisual.ReDrawModel();
            UpdateInfo();
        }

        public override void UpdateInfo()
        {
            double[] pData = null;

            Grid CommandoGrid_93 = null;
            Grid CommandoGrid_612 = null;

            Label myLabel = new Label();

            // Both tabs are rebuilt from scratch on every call, so this works after any reference
            // change.
            if (myVisual.myData == null) return;

            // Unit systems other than metric and imperial are shown as unknown.
            switch (myVisual.myData.UnitConverter.UnitSystem)
            {
                case Measurements.UnitConverter.UnitSystems.Metric: InfoText1.Content = strings.Metric; break;
                case Measurements.UnitConverter.UnitSystems.Imperial: InfoText1.Content = strings.Imperial; break;
                default: InfoText1.Content = strings.Unknown; break;
            }

            InfoText2.Content = myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myVisual.myData.Line93.Statistics.Min);
            InfoText3.Content = myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myVisual.myData.Line93.Statistics.Max);
            InfoText4.Content = myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myVisual.myData.Line93.Statistics.PeakToPeak);

            InfoText5.Content = myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myVisual.myData.Line612.Statistics.Min);
            InfoText6.Content = myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myVisual.myData.Line612.Statistics.Max);
            InfoText7.Content = myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myVisual.myData.Line612.Statistics.PeakToPeak);

            // Clearing the grid first keeps repeated calls from stacking labels on top of the old
            // rows.
            CommandoGrid_93 = (Grid)my93Tab.Content;
            CommandoGrid_93.Children.Clear();

            // One plumb-line value per point, read by index i in column 5 below.
            pData = myVisual.myData.Line93.Plumbline();

            // Row 0 is the header; columns are point number, distance, reference marker, the 9 and
            // 3 readings, and the 9-3 value.
            AddLabelToUI(0, 0, CommandoGrid_93, strings.Point, Brushes.Black, true, true);
            AddLabelToUI(1, 0, CommandoGrid_93, strings.Distance, Brushes.Black, true, false);
            AddLabelToUI(2, 0, CommandoGrid_93, strings.REF, Brushes.Black, true, false);
            AddLabelToUI(3, 0, CommandoGrid_93, "9           ", Brushes.Black, true, false);
            AddLabelToUI(4, 0, CommandoGrid_93, "3           ", Brushes.Black, true, false);
            AddLabelToUI(5, 0, CommandoGrid_93, "9-3         ", Brushes.Black, true, false);

            // Points are numbered from 1, so row i + 1 shows point i + 1, and IsReferencePoint is
            // asked with that 1-based number.
            for (int i = 0; i < myVisual.myData.Line93.Count; i++)
            {
                AddLabelToUI(0, i + 1, CommandoGrid_93, (i + 1).ToString(), EasyLink.Information.Default.GetLegendColour(EasyLink.Information.Default.LegendColour.Vertical), false, true);
                AddLabelToUI(1, i + 1, CommandoGrid_93, myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.LargeDistance, myVisual.myData.Line9[i].Distance), EasyLink.Information.Default.GetLegendColour(EasyLink.Information.Default.LegendColour.Vertical), false, false);

                // The REF column gets a label only on reference rows and stays empty elsewhere.
                if (myVisual.myData.Line93.IsReferencePoint(i + 1))
                {
                    AddLabelToUI(2, i + 1, CommandoGrid_93, strings.REF, EasyLink.Information.Default.GetLegendColour(EasyLink.Information.Default.LegendColour.Vertical), false, false);
                }

                AddLabelToUI(3, i + 1, CommandoGrid_93, myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myVisual.myData.Line9[i].Y), EasyLink.Information.Default.GetLegendColour(EasyLink.Information.Default.LegendColour.Vertical), false, false);
                AddLabelToUI(4, i + 1, CommandoGrid_93, myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myVisual.myData.Line3[i].Y), EasyLink.Information.Default.GetLegendColour(EasyLink.Information.Default.LegendColour.Vertical), false, false);
                AddLabelToUI(5, i + 1, CommandoGrid_93, myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, pData[i]), EasyLink.Information.Default.GetLegendColour(EasyLink.Information.Default.LegendColour.Vertical), false, false);
            }

            // Same layout for the 6-12 line, using the 6 and 12 readings and that line's
            // plumb-line values.
            CommandoGrid_612 = (Grid)my612Tab.Content;
            CommandoGrid_612.Children.Clear();

            pData = myVisual.myData.Line612.Plumbline();

            AddLabelToUI(0, 0, CommandoGrid_612, strings.Point, Brushes.Black, true, true);
            AddLabelToUI(1, 0, CommandoGrid_612, strings.Distance, Brushes.Black, true, false);
            AddLabelToUI(2, 0, CommandoGrid_612, strings.REF, Brushes.Black, true, false);
            AddLabelToUI(3, 0, CommandoGrid_612, "6            ", Brushes.Black, true, false);
            AddLabelToUI(4, 0, CommandoGrid_612, "12           ", Brushes.Black, true, false);
            AddLabelToUI(5, 0, CommandoGrid_612, "6-12         ", Brushes.Black, true, false);

            for (int i = 0; i < myVisual.myData.Line612.Count; i++)
            {
                AddLabelToUI(0, i + 1, CommandoGrid_612, (i + 1).ToString(), EasyLink.Information.Default.GetLegendColour(EasyLink.Information.Default.LegendColour.Horizontal), false, true);
                AddLabelToUI(1, i + 1, CommandoGrid_612, myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.LargeDistance, myVisual.myData.Line6[i].Distance), EasyLink.Information.Default.GetLegendColour(EasyLink.Information.Default.LegendColour.Horizontal), false, false);

                // Same 1-based check as for 9-3.
                if (myVisual.myData.Line612.IsReferencePoint(i + 1))
                {
                    AddLabelToUI(2, i + 1, CommandoGrid_612, strings.REF, EasyLink.Information.Default.GetLegendColour(EasyLink.Information.Default.LegendColour.Horizontal), false, false);
                }

                AddLabelToUI(3, i + 1, CommandoGrid_612, myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myVisual.myData.Line6[i].Y), EasyLink.Information.Default.GetLegendColour(EasyLink.Information.Default.LegendColour.Horizontal), false, false);
                AddLabelToUI(4, i + 1, CommandoGrid_612, myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myVisual.myData.Line12[i].Y), EasyLink.Information.Default.GetLegendColour(EasyLink.Information.Default.LegendColour.Horizontal), false, false);
                AddLabelToUI(5, i + 1, CommandoGrid_612, myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, pData[i]), EasyLink.Information.Default.GetLegendColour(EasyLink.Information.Default.LegendColour.Horizontal), false, false);
            }
        }

        public override void ResetUI()
        {
        }

        /// <summary>
        /// Reloads the file from the path stored in the data, dropping all in-memory reference
        /// changes, then lets the visual reset itself.
        /// </summary>
        public override void ResetModel()
        {
            PlumblineXml myPlumblineXml = new PlumblineXml();
            myVisual.myData = myPlumblineXml.Load(myVisual.myData.FilePath); ;
            myVisual.ResetModel();
        }

        public override void ReDrawModel()
        {
            myVisual.ReDrawModel();
        }

        public override void ViewPortGridMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int index = -1;
            string Lstr;

            // The mouse position is converted into ViewPortGrid coordinates, and the visual
            // reports which line and which point number lie there.
            myVisual.GetReferenceOfPosition(this.TranslatePoint(Mouse.GetPosition(this), ViewPortGrid), out Lstr, out index);

            // Point numbers start at 1, so an index below 1 means no point was hit and the click
            // is ignored.
            if (index < 1) return;

            // The line name is trimmed and lowercased before comparison, so padding or case
            // differences still match.
            if (Lstr.Trim().ToLower().Equals("9-3"))
            {
                // The tab at position 1 of InfoTabControl is brought forward even if the click
                // then changes nothing.
                TabItem t93 = (TabItem)InfoTabControl.Items[1];
                t93.IsSelected = true;

                // Clicking a point that is already a reference leaves everything unchanged.
                if (myVisual.myData.Line93.IsReferencePoint(index)) return;

                // In no-reference mode this clear is the only effect, so the line keeps no
                // reference points.
                myVisual.myData.Line93.RemoveAllReference();

                // One-reference mode makes the clicked point the only reference and saves the list
                // so a mode switch can restore it.
                if (OneReference.IsChecked == true)
                {
                    myVisual.myData.Line93.AddReference(index);
                    OldReferencePoints93 = myVisual.myData.Line93.ReferencePoint;
                }
                else if (TwoReference.IsChecked == true)
                {
                    // Two-reference mode pairs the clicked point with the previous click; for
                    // example, clicking 3 and then 7 leaves references 7 and 3, and the last click
                    // becomes 7.
                    myVisual.myData.Line93.AddReference(index);

                    if (LastClickReference93 > 0)
                    {
                        myVisual.myData.Line93.AddReference(LastClickReference93);
                    }

                    // The last click is recorded only in two-reference mode.
                    LastClickReference93 = index;
                    OldReferencePoints93 = myVisual.myData.Line93.ReferencePoint;
                }
                // Tables, statistics and drawing are refreshed only when the clicked line matched.
                SetUpModel();
            }
            else if (Lstr.Trim().ToLower().Equals("6-12"))
            {
                // The tab at position 2 is brought forward for a 6-12 click.
                TabItem t612 = (TabItem)InfoTabControl.Items[2];
                t612.IsSelected = true;

                if (myVisual.myData.Line612.IsReferencePoint(index)) return;

                myVisual.myData.Line612.RemoveAllReference();

                // Same one- and two-reference handling as for 9-3, using the 6-12 fields.
                if (OneReference.IsChecked == true)
                {
                    myVisual.myData.Line612.AddReference(index);
                    OldReferencePoints612 = myVisual.myData.Line612.ReferencePoint;
                }
                else if (TwoReference.IsChecked == true)
                {
                    myVisual.myData.Line612.AddReference(index);

                    if (LastClickReference612 > 0)
                    {
                        myVisual.myData.Line612.AddReference(LastClickReference612);
                    }

                    LastClickReference612 = index;
                    OldReferencePoints612 = myVisual.myData.Line612.ReferencePoint;
                }
                SetUpModel();
            }
        }

        public override void ScaleSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The cast truncates, so for example 4.7 becomes index 4, a factor of 2.0.
            int pos = (int)e.NewValue;

            if (pos < 0) pos = 0;

            // Slider value 11 would fall outside the 11-entry table, so it is clamped to index 10.
            if(pos > ScaleFactorTabel.Count()-1)
            {
                 pos = ScaleFactorTabel.Count()-1;
            }

            myVisual.ScaleFactor = ScaleFactorTabel[pos];

            ReDrawModel();
        }

        public override void ViewPortGridMouseWheel(object sender, MouseWheelEventArgs e)
        {
            double d = ScaleSlider.Value;
            
            // Scrolling toward the user (negative Delta) zooms in and the other way zooms out,
            // each by a tenth of the slider range, which is 1.1 for 0 to 11; from 0 one step down
            // gives 1.1, index 1, factor 1.2. A Delta of 0 leaves the value as it is.
            if (e.Delta < 0)
            {
                d = ScaleSlider.Value + ((ScaleSlider.Maximum - ScaleSlider.Minimum) / 10.0);
                if (d > ScaleSlider.Maximum) d = ScaleSlider.Maximum;
            }
            else if (e.Delta > 0)
            {
                d = ScaleSlider.Value - ((ScaleSlider.Maximum - ScaleSlider.Minimum) / 10.0);
                if (d < ScaleSlider.Minimum) d = ScaleSlider.Minimum; 
            }

            // Only the slider value changes here; the zoom factor is applied in
            // ScaleSliderValueChanged.
            ScaleSlider.Value = d;
        }

        /// <summary>
        /// The user is told the file name before the report is written; the result is whatever
        /// readAndReplace returns.
        /// </summary>
        public override bool GenerateReport(string sourceF, string templatePath)
        {
            ExcelParser myParser = new ExcelParser(StatusTextBox);
            PlumblineParser myPlumblineParser = new PlumblineParser();

            ProgramTopWindow.ShowMessageToUser(strings.CreatedFile + " " + System.IO.Path.GetFileName(sourceF));

            // The plumb-line parser gets the output path, the current data (including any
            // reference changes) and the template, and its replace method is then passed to the
            // Excel parser to use on sourceF.
            myPlumblineParser.SetFilePath(sourceF);
            myPlumblineParser.SetRecord(myVisual.myData);
            myPlumblineParser.SetTemplate(templatePath);

            return myParser.readAndReplace(myPlumblineParser.replace, sourceF);
        }
    }
}
