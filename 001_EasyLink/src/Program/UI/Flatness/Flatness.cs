/*
 * Shows a loaded flatness measurement as a 3D surface and lets the user choose how the surface is
 * referenced: no reference, one point, three points, fixed reference-plane modes, or best-fit
 * variants. WindowLoaded reads the XML file, keeps its three reference points, clears the handler
 * and builds a FlatnessVisual. InitUI then builds the option grid, checks the button matching the
 * handler's mode, adds a list tab and calls UpdateInfo and the reset handler. Most radio-button
 * branches clear the ReferenceHandler of myVisual.myData, apply one reference or fit to
 * Sections[0], redraw and refresh the statistics and point list through UpdateInfo. Mouse hits on
 * the mesh go to the visual only while neither the no-reference nor the best-fit button is
 * checked.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Input;
using EasyLink.Extra;
using EasyLink.Information;
using EasyLink.Program.Summary;
using Measurements;
using Measurements.Common;
using Measurements.Utilities;
using Measurements.Flatness;
using Measurements.Utilities.Xml;
using Microsoft.Win32;
using EasyLink.Program.Summary.Flatness;
using System.Windows.Media.Media3D;
#endregion

namespace EasyLink.Program.UI.Flatness
{
    /// <summary>
    /// Window for one flatness file; the members marked override are its hooks into
    /// ProgramTop3DWindow, which supplies the viewport, sliders, info labels and command grid used
    /// here.
    /// </summary>
    public class Flatness : ProgramTop3DWindow
    {
        #region FIELDS
        /// <summary>
        /// Written only through SetViewChanged and read by GetViewChanged and ModelView_Exit.
        /// </summary>
        private bool viewChanged = false;

        /// <summary>
        /// Stays null until WindowLoaded reads an existing file; most methods below dereference it
        /// without a check, so they expect a successful load.
        /// </summary>
        public FlatnessVisual myVisual = null;

        /// <summary>
        /// Last known reference points, shared across mode switches: fp1 alone feeds the
        /// single-point mode and all three feed SetThreeReferencePoints. They are set to null when
        /// a three-point reference yields an infinite value, and refilled from the handler when
        /// best fit is unchecked.
        /// </summary>
        private FlatnessPoint fp1 = null;
        private FlatnessPoint fp2 = null;
        private FlatnessPoint fp3 = null;
        /// <summary>
        /// One entry per tab built by InitUI; its loop runs once, so index 0 is the only one read.
        /// </summary>
        public List<ListView> myListView = new List<ListView>();
        public List<ScrollViewer> myScrollViewer = new List<ScrollViewer>();
        #endregion





        /// <summary>
        /// InitUI replaces every button here except myRefGlobalRadioButton and
        /// myBestFitLeastSquaredRadioButton, which stay as the instances created on these lines;
        /// the handlers compare senders to these fields with Equals, so the fields must hold the
        /// buttons placed in the grid.
        /// </summary>
        private RadioButton myNoRefPlaneRadioButton = null;
        private RadioButton myOneRefPoint = new RadioButton();
        private RadioButton myRefPlaneRadioButton = new RadioButton();
        private RadioButton myThreeRefPoint = new RadioButton();
        private RadioButton myRefGlobalRadioButton = new RadioButton();
        private RadioButton myRefNegativeRadioButton = new RadioButton();
        private RadioButton myRefPositiveRadioButton = new RadioButton();
        private RadioButton myBestFitRadioButton = new RadioButton();
        private RadioButton myBestFitPositiveRadioButton = new RadioButton();
        private RadioButton myBestFitAvarageCenteredRadioButton = new RadioButton();
        private RadioButton myBestFitZeroCenteredRadioButton = new RadioButton();
        private RadioButton myBestFitNegativeRadioButton = new RadioButton();
        private RadioButton myBestFitLeastSquaredRadioButton = new RadioButton();
        /// <summary>
        /// The three check boxes toggle the reference plane, legend and scale overlays through
        /// CheckBoxChecked and CheckBoxUnChecked.
        /// </summary>
        private CheckBox myRefCheckBoxButton = new CheckBox();
        private CheckBox myLegendPointCheckBoxButton = new CheckBox();
        private CheckBox myScalePointCheckBoxButton = new CheckBox();

        /// <param name="newmyP"></param>
        public Flatness(MainWindow newmyP)
            : base(newmyP)
        {
            
        }

        /// <summary>
        /// Sets up the Y rotation and zoom controls before any file is read; InitUI sets up X, Z
        /// and scale once data exists.
        /// </summary>
        public override void Constructor()
        {
            SetSpaceControlY(false, 0, 360, 0);
            SetZoomSlider(false, 1, 100, 75);
        }

        /// <param name="myNewViewPortSize"></param>
        public override void SetSizeChanged(Size myNewViewPortSize)
        {
            // Stored before the calls below, since the visual and the scroll-viewer heights are
            // derived from it.
            myViewPortSize = myNewViewPortSize;

            if (myVisual != null)
            {
                myVisual.SetSizeChanged(myViewPortSize);
            }
            if (myScrollViewer != null)
            {
                for (int i = 0; i < myScrollViewer.Count(); i++)
                {
                    // Height is the viewport height less eight copy-button heights, floored at
                    // zero: a 600 px viewport with a 30 px button gives 360 px, and a 200 px
                    // viewport gives 0 instead of -40.
                    myScrollViewer[i].Height = Math.Max(0, myViewPortSize.Height - CopyButton.ActualHeight * 8);
                }
            }
        }

        /// <param name="filePath"></param>
        public override void LoadData(string filePath)
        {
            // Only records the path; the file is read in WindowLoaded, so LoadData has to run
            // before the window loads.
            FilePath = filePath;
        }

        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void WindowLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Set before the file check, so the id is in place even when no file exists.
                myAppID = DCF_ApplicationID.AppId_Flatness;

				// A missing file builds nothing and shows no message; myVisual then stays null.
				if (File.Exists(FilePath))
				{
					FlatnessXml xml = new FlatnessXml();
					Message.LogFile.PrintToLogFile("Flatness: Reading the measurement file '" + FilePath + "'");
                    // A parse failure here, or any throw in InitUI, goes to the catch block, which
                    // logs the exception and the file content and closes the window.
                    Measurements.Flatness.Flatness flatness = xml.Load(FilePath);
                    // The three points the file held are taken from the handler and kept in
                    // fp1..fp3 for later use; then the loaded reference state is cleared.
                    fp1 = flatness.ReferenceHandler.ReferencePoint1;
                    fp2 = flatness.ReferenceHandler.ReferencePoint2;
                    fp3 = flatness.ReferenceHandler.ReferencePoint3;

                    flatness.ReferenceHandler.Clear();

                    // Built before InitUI, which reads myVisual.myTopData and myVisual.myData.
                    myVisual = new FlatnessVisual(flatness, myViewPort3D, myViewPortSize);

                    InitUI();
				}
            }
            catch (Exception exception)
            {
				Message.LogFile.PrintToLogFile("----------------- ERROR -----------------");
				Message.LogFile.PrintToLogFile("Excpetion thrown trying to read the measurement file '" + FilePath + "'");
				Message.LogFile.PrintToLogFile("-----------------------------------------");
				Message.LogFile.PrintToLogFile(exception.ToString());
				Message.LogFile.PrintToLogFile("-----------------------------------------");
				// Copies the whole input file into the log after the exception text.
				Message.LogFile.PrintFileToLogFile(FilePath);
				Message.LogFile.PrintToLogFile("-----------------------------------------");

				EasyLink.Extra.MessageBox.ShowMe(strings.ErrorInInputFile, "", null, EasyLink.Extra.MessageBox.TYPE.OK, EasyLink.Extra.MessageBox.IMAGE.NONE);
                // Closes the window after the user has acknowledged the error message.
                Close();
            }
            // Runs after the try/catch, so the tip is requested on success, when the file is
            // missing and after the error path's Close call.
            EasyLink.Extra.TipWindow.ShowMe(this, "FlangeStartUpTip", strings.FlangeStartUpTip, false, true, EasyLink.Extra.TipWindow.TYPE.OK);
		}

        private void InitUI()
        {          
            // Hands the file's unit converter to the base window before any value is formatted.
            SetUnitSystem(myVisual.myTopData.UnitConverter);

            #region Parameter Controls
            // Flatness Controls ----------------------------
            #region TabItems

            // Common Info
            InfoTabCommon.Name = strings.CommonInfo;
            InfoTabCommon.Header = strings.CommonInfo;
            InfoLabel1.Content = strings.Unit;
            InfoLabel2.Content = strings.NrOfPointsX;
            InfoLabel3.Content = strings.NrOfPointsY;
            InfoLabel4.Content = strings.DistanceX;
            InfoLabel5.Content = strings.DistanceY;

            //TransformTab
            InfoLabel6.Content = strings.Avdev;
            InfoLabel7.Content = strings.Average;
            InfoLabel8.Content = strings.Max;
            InfoLabel9.Content = strings.Min;
            InfoLabel10.Content = strings.PeakToPeak;
            InfoLabel11.Content = strings.RMS;
            InfoLabel12.Content = strings.Stddev;
            #endregion


            #region DisplaylMode & ReferansPlaneMode

            // flatnessRow is post-incremented on every add, so each control gets its own row;
            // column 0 is a fixed 20 px and column 1 sizes to its content.
            int flatnessRow = 0;
            Grid flatnessGrid = new Grid();
            ColumnDefinition flatnes_column0 = new ColumnDefinition();
            flatnes_column0.Width = new GridLength(20, GridUnitType.Pixel);
            flatnessGrid.ColumnDefinitions.Add(flatnes_column0);
            ColumnDefinition flatnes_column1 = new ColumnDefinition();
            flatnes_column1.Width = new GridLength(1, GridUnitType.Auto);
            flatnessGrid.ColumnDefinitions.Add(flatnes_column1);

            #region Top Level
            // Top-tier choices sit in column 0; the string after the caption differs per tier
            // ("TopLevel", "RefPlane", "BestFit").
            myNoRefPlaneRadioButton = AddRadioButtonToUI(0, flatnessRow++, flatnessGrid, strings.NoRefPlane, "TopLevel", false, true);
            myOneRefPoint = AddRadioButtonToUI(0, flatnessRow++, flatnessGrid, strings.UseOneRefPoint, "TopLevel", false, true);
            myRefPlaneRadioButton = AddRadioButtonToUI(0, flatnessRow++, flatnessGrid, strings.UseThreeRefpoint, "TopLevel", false, true);
            #endregion

            #region 3 Ref Level
           
            // Three-point sub-options sit in column 1, under the reference-plane entry.
            myThreeRefPoint = AddRadioButtonToUI(1, flatnessRow++, flatnessGrid, strings.UserSelectPoint, "RefPlane", false, true);
            myRefPositiveRadioButton = AddRadioButtonToUI(1, flatnessRow++, flatnessGrid, strings.Positive, "RefPlane", false, true);
            myRefNegativeRadioButton = AddRadioButtonToUI(1, flatnessRow++, flatnessGrid, strings.Negative, "RefPlane", false, true);
            #endregion

            #region Top Level
            myBestFitRadioButton = AddRadioButtonToUI(0, flatnessRow++, flatnessGrid, strings.BestFit, "TopLevel", false, true);
            #endregion

            #region Best Fit Level
            // Best-fit sub-options, listed under the BestFit entry.
            myBestFitAvarageCenteredRadioButton = AddRadioButtonToUI(10, flatnessRow++, flatnessGrid, strings.AverageCentered, "BestFit", false, true);
            myBestFitZeroCenteredRadioButton = AddRadioButtonToUI(1, flatnessRow++, flatnessGrid, strings.ZeroCentered, "BestFit", false, true);
            myBestFitPositiveRadioButton = AddRadioButtonToUI(1, flatnessRow++, flatnessGrid, strings.Positive, "BestFit", false, true);
            myBestFitNegativeRadioButton = AddRadioButtonToUI(1, flatnessRow++, flatnessGrid, strings.Negative, "BestFit", false, true);
            #endregion
            // Empty label used as a spacer row.
            AddLabelToUI(0, flatnessRow++, flatnessGrid, "", Brushes.Black, false, true);

            myRefCheckBoxButton = AddCheckBoxButtonToUI(0, flatnessRow++, flatnessGrid, strings.ShowRefPlane, false, true);
            // Spans both columns so the caption is not held to the 20 px first column.
            Grid.SetColumnSpan(myRefCheckBoxButton, 2);
            myRefCheckBoxButton.IsChecked = false;

            myLegendPointCheckBoxButton = AddCheckBoxButtonToUI(0, flatnessRow++, flatnessGrid, strings.ShowLegendPoint, false, true);
            Grid.SetColumnSpan(myLegendPointCheckBoxButton, 2);
            myLegendPointCheckBoxButton.IsChecked = false;

            myScalePointCheckBoxButton = AddCheckBoxButtonToUI(0, flatnessRow++, flatnessGrid, strings.ShowLegendScale, false, true);
            myScalePointCheckBoxButton.IsChecked = false;
            // Hidden, but still in the grid and still handled by CheckBoxChecked and
            // CheckBoxUnChecked.
            myScalePointCheckBoxButton.Visibility = Visibility.Hidden;

            AddLabelToUI(0, flatnessRow++, flatnessGrid, " ", Brushes.Black, false, true);
            AddLabelToUI(0, flatnessRow++, flatnessGrid, " ", Brushes.Black, false, true);
            // The finished option grid goes into cell (0,0) of CommandoGrid.
            CommandoGrid.Children.Add(flatnessGrid);
            Grid.SetColumn(flatnessGrid, 0);
            Grid.SetRow(flatnessGrid, 0);
            #endregion
            #endregion


            // X rotation, Z rotation and scale controls are enabled only once data has been read.
            SetSpaceControlX(true, 0, 360, 0);
            SetSpaceControlZ(true, 20, 90, 60);
            SetScaleControl(true, 1, 100, 25);

            // Picks the button from the mode held by the loaded data's reference handler; modes
            // with no case here leave every button unchecked.
            switch (myVisual.myData.ReferenceHandler.Mode)
            {
                case ReferencePlaneMode.NoReference:
                    myNoRefPlaneRadioButton.IsChecked = true;
                    break;
                case ReferencePlaneMode.SingleReferencePoint:
                    myOneRefPoint.IsChecked = true;
                    break;
                case ReferencePlaneMode.ThreeReferencePoints:
                    myThreeRefPoint.IsChecked = true;
                    break;
                case ReferencePlaneMode.BestFit:

                    // Every best-fit mode except ZeroCentered maps onto the average-centered button; that
                    // button applies AverageCentered, so a file saved as LeastSquares, Negative or Positive is
                    // recomputed as AverageCentered on load.
                    switch (myVisual.myData.ReferenceHandler.BestFitMode)
                    {
                        case BestFitMode.LeastSquares:
                            myBestFitAvarageCenteredRadioButton.IsChecked = true;
                            break;
                        case BestFitMode.AverageCentered:
                            myBestFitAvarageCenteredRadioButton.IsChecked = true;
                            break;
                        case BestFitMode.Negative:
                            myBestFitAvarageCenteredRadioButton.IsChecked = true;
                            break;
                        case BestFitMode.Positive:
                            myBestFitAvarageCenteredRadioButton.IsChecked = true;
                            break;
                        case BestFitMode.ZeroCentered:
                            myBestFitZeroCenteredRadioButton.IsChecked = true;
                            break;

                    }
                    break;
            }

            #region Checking if input file is empty (M or N == 0)
            // A grid with zero rows or columns shows a message and returns before the list tab,
            // UpdateInfo and the reset run; UpdateInfo later finds myListView empty and skips the
            // list.
            if (myVisual.myData.Sections[0].M < 1 || myVisual.myData.Sections[0].N < 1)
            {               
                EasyLink.Extra.MessageBox.ShowMe(strings.MeasurementIsEmpty, "", null, EasyLink.Extra.MessageBox.TYPE.OK, EasyLink.Extra.MessageBox.IMAGE.NONE);
                return;
            }
            #endregion

            // The loop runs once (rotNr 0), creating a single value tab with its scroll viewer and
            // list view.
            for (int rotNr = 0; rotNr < 1; rotNr++)
            {

                ScrollViewer tmpSV = null;
                ListView tmpListView = new ListView();

                TabItem newTab = new TabItem();



                // The list sits in a scroll viewer so SetSizeChanged can bound its height while
                // both scroll bars appear when needed.
                tmpSV = new ScrollViewer();
                tmpSV.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                tmpSV.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;

                tmpSV.Content = tmpListView;

                myScrollViewer.Add(tmpSV);

                newTab.Content = tmpSV;
                newTab.Header = strings.Value;
                myListView.Add(tmpListView);
                // myListView[rotNr] is the list just added, since one list is added per pass.
                myListView[rotNr].Background = new ImageBrush(Directories.GetBackgroundImage());

                // Four columns, each a right-aligned TextBlock bound by name to the ValueData
                // properties X, Y, REF and V.
                GridView grid = new GridView();
                myListView[rotNr].View = grid;


                GridViewColumn gridViewColumn1_ID = new GridViewColumn();
                gridViewColumn1_ID.Header = strings.X;


                DataTemplate gridTemplate1 = new DataTemplate();

                FrameworkElementFactory factory1 = new FrameworkElementFactory(typeof(TextBlock));
                factory1.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Right);

                factory1.SetBinding(TextBlock.TextProperty, new Binding("X"));

                gridTemplate1.VisualTree = factory1;
                gridViewColumn1_ID.CellTemplate = gridTemplate1;
                grid.Columns.Add(gridViewColumn1_ID);



                GridViewColumn gridViewColumn2_Y = new GridViewColumn();
                gridViewColumn2_Y.Header = strings.Y;

                DataTemplate gridTemplate2 = new DataTemplate();

                FrameworkElementFactory factory2 = new FrameworkElementFactory(typeof(TextBlock));
                factory2.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Right);
                factory2.SetBinding(TextBlock.TextProperty, new Binding("Y"));

                gridTemplate2.VisualTree = factory2;
                gridViewColumn2_Y.CellTemplate = gridTemplate2;
                grid.Columns.Add(gridViewColumn2_Y);
                

                

                GridViewColumn gridViewColumn3_Reference = new GridViewColumn();
                gridViewColumn3_Reference.Header = strings.Reference;

                DataTemplate gridTemplate3 = new DataTemplate();

                FrameworkElementFactory factory3 = new FrameworkElementFactory(typeof(TextBlock));
                factory3.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Right);
                factory3.SetBinding(TextBlock.TextProperty, new Binding("REF"));

                gridTemplate3.VisualTree = factory3;
                gridViewColumn3_Reference.CellTemplate = gridTemplate3;
                grid.Columns.Add(gridViewColumn3_Reference);


                GridViewColumn gridViewColumn4_Value = new GridViewColumn();
                gridViewColumn4_Value.Header = strings.Value;

                DataTemplate gridTemplate4 = new DataTemplate();

                FrameworkElementFactory factory4 = new FrameworkElementFactory(typeof(TextBlock));
                factory4.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Right);
                // The value column text is drawn in the legend's black colour.
                factory4.SetValue(TextBlock.ForegroundProperty, Default.GetLegendColour(Default.LegendColour.Black));
                factory4.SetBinding(TextBlock.TextProperty, new Binding("V"));

                gridTemplate4.VisualTree = factory4;
                gridViewColumn4_Value.CellTemplate = gridTemplate4;
                grid.Columns.Add(gridViewColumn4_Value);



                // Stretching the item container lets the right alignment inside each cell take
                // effect across the column width.
                Style myStyle = new Style();
                myStyle.TargetType = typeof(ListViewItem);
                myStyle.Setters.Add(new Setter(HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch));
                myListView[rotNr].ItemContainerStyle = myStyle;



                InfoTabControl.Items.Add(newTab);

            }


            // Fills the labels and the list, then runs the base reset handler as if the reset
            // button had been clicked.
            UpdateInfo();
            ResetButtonClick(null, null);
        }

        public override void SetUpModel()
        {
            // Redraws first so UpdateInfo reads the statistics of the current reference.
            myVisual.ReDrawModel();
            UpdateInfo();
        }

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
            // The overwrite question is asked only when SetViewChanged(true) was called earlier.
            if (viewChanged)
            {
                EasyLink.Extra.MessageBox yesNoMessageBox = new EasyLink.Extra.MessageBox(this);

                if (EasyLink.Extra.MessageBox.ShowMe(strings.ChangedDataOverWriteFile, "", null, EasyLink.Extra.MessageBox.TYPE.YESNO, EasyLink.Extra.MessageBox.IMAGE.NONE) == EasyLink.Extra.MessageBox.RESULTBUTTON.YES)
                {
                }
            }
        }

        #region Reference ThreePoint
        public void AddReferenceVisual()
        {
            // The old plane is always deleted first, so it never appears twice; with the box
            // absent or unchecked the method returns and the plane stays removed.
            myVisual.DeleteReferencePlaneVisual();
            if (myRefCheckBoxButton == null) return;
            if (myRefCheckBoxButton.IsChecked == false) return;
            myVisual.showReferenceVisual = true;
            myVisual.AddReferencePlaneVisual(); 
        }
        #endregion

        #region Legend Visual
        public void AddLegendVisual()
        {
            // Same pattern as AddReferenceVisual: delete, then re-add only when the legend box is
            // checked.
            myVisual.DeleteLegendVisual();
            if (myLegendPointCheckBoxButton == null) return;
            if (myLegendPointCheckBoxButton.IsChecked == false) return;
            myVisual.showLegendPoint = true;
            myVisual.AddLegendVisual();
        }
        #endregion

        #region CameraHasNewPosition
        public override void CameraHasNewPosition(double x, double y, double z, double s, double zoom)
        {
            // Passes the camera position, scale and zoom to the visual so it can follow the view.
            myVisual.CameraHasNewPosition(x, y, z, s, zoom);
        }
        #endregion

        #region CheckBoxUnChecked
        public override void CheckBoxUnChecked(object sender, RoutedEventArgs e)
        {
            // The cast expects every sender to be a CheckBox; each matching box clears its flag on
            // the visual and removes its overlay.
            CheckBox myCheckBox = (CheckBox)sender;

            if (myCheckBox.Equals(myRefCheckBoxButton))
            {
                myVisual.showReferenceVisual = false;
                myVisual.DeleteReferencePlaneVisual();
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

        #endregion

        #region CheckBoxChecked
        public override void CheckBoxChecked(object sender, RoutedEventArgs e)
        {
            CheckBox myCheckBox = (CheckBox)sender;
            if (myCheckBox.Equals(myRefCheckBoxButton))
            {
                // After the overlay is added, TransformView is called so it takes on the current
                // view.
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
                if (myScalePointCheckBoxButton == null) return;
                if (myScalePointCheckBoxButton.IsChecked == false) return;
                // The flag is set before AddScaleVisual, matching the order used for the other two
                // overlays.
                myVisual.showScalePoint = true;
                myVisual.AddScaleVisual();
                myVisual.TransformView();
            }
        }
        #endregion

        #region RadioButtonUnChecked
        public override void RadioButtonUnChecked(object sender, RoutedEventArgs e)
        {

            // Forces the sender off; for the two parent entries it also clears their sub-options
            // so no child stays checked under an unchecked parent.
            RadioButton myRadioButton = (RadioButton)sender;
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
                myBestFitLeastSquaredRadioButton.IsChecked = false;

                // When best fit is left, any of fp1..fp3 that is null is filled from the handler
                // so a later point mode has points to use.
                if (fp1 == null) fp1 = myVisual.myData.ReferenceHandler.ReferencePoint1;
                if (fp2 == null) fp2 = myVisual.myData.ReferenceHandler.ReferencePoint2;
                if (fp3 == null) fp3 = myVisual.myData.ReferenceHandler.ReferencePoint3;
            }

        }
        #endregion

        /// <summary>
        /// Restores the three-point reference only when all three points are known, then always
        /// redraws; ResetModel relies on this.
        /// </summary>
        private void RadioButton_3RefHelp()
        {
            if (fp1 != null && fp2 != null && fp3 != null)
            {
                myVisual.myData.ReferenceHandler.Clear();
                myVisual.myData.ReferenceHandler.SetThreeReferencePoints(fp1, fp2, fp3);
            }
            ReDrawModel();
        }

        #region RadioButtonChecked
        public override void RadioButtonChecked(object sender, RoutedEventArgs e)
        {
            // Marks the routed event handled so it is not processed further up the tree.
            e.Handled = true;
            RadioButton myRadioButton = (RadioButton)sender;

            // No reference: the other top entries and the plane check box are unchecked, the
            // handler is cleared and both point modes are turned off before redrawing.
            if (myRadioButton.Equals(myNoRefPlaneRadioButton))
            {

                myRefPlaneRadioButton.IsChecked = false;
                myBestFitRadioButton.IsChecked = false;
                myOneRefPoint.IsChecked = false;
                myRefCheckBoxButton.IsChecked = false;
                myVisual.myData.ReferenceHandler.Clear();
                // Ref1Mode and Ref3Mode tell the visual which point mode is active; at most one is
                // set in each branch.
                myVisual.Ref1Mode = false;
                myVisual.Ref3Mode = false;
                myVisual.ReDrawModel();
                UpdateInfo();
                
            }
            else if (myRadioButton.Equals(myOneRefPoint))
            {

                myRefPlaneRadioButton.IsChecked = false;
                myBestFitRadioButton.IsChecked = false;

                myVisual.myData.ReferenceHandler.Clear();

                // Only fp1 is used; when it is null the handler stays cleared while Ref1Mode is
                // still set, and MouseHit keeps forwarding hits since neither the no-reference nor
                // the best-fit entry is checked.
                if (fp1 != null)
                {
                    myVisual.myData.ReferenceHandler.SetSingleReferencePoint(fp1);
                }

                myVisual.Ref1Mode = true;
                myVisual.Ref3Mode = false;
                myVisual.ReDrawModel();
                UpdateInfo();
            }
            else if (myRadioButton.Equals(myRefPlaneRadioButton))
            {

                // The parent entry changes no data itself: with no sub-option checked it unchecks
                // the other top entries and selects the user-selected-point child, whose branch
                // applies the reference.
                if (myThreeRefPoint.IsChecked == false && myRefPositiveRadioButton.IsChecked == false && myRefNegativeRadioButton.IsChecked == false && myRefGlobalRadioButton.IsChecked == false)
                {

                    myNoRefPlaneRadioButton.IsChecked = false;
                    myBestFitRadioButton.IsChecked = false;
                    myOneRefPoint.IsChecked = false;
                    myThreeRefPoint.IsChecked = true;

                }
            }
            else if (myRadioButton.Equals(myThreeRefPoint))
            {

                // Checking a child also checks its parent; the parent's branch then sees a checked
                // child and does nothing more.
                if (myRefPlaneRadioButton.IsChecked == false)
                {
                    myRefPlaneRadioButton.IsChecked = true;
                }


                myVisual.myData.ReferenceHandler.Clear();
                if (fp1 != null && fp2 != null && fp3 != null)
                {
                    // After the three points are applied, every point value in Sections[0] is
                    // scanned; one infinite value drops the reference and forgets fp1..fp3, so the
                    // redraw below shows no reference.
                    bool infinityCheck = false;
                    myVisual.myData.ReferenceHandler.Clear();
                    myVisual.myData.ReferenceHandler.SetThreeReferencePoints(fp1, fp2, fp3);
                    foreach (FlatnessPoint fp in myVisual.myData.Sections[0].Points)
                    {
                        if (Double.IsInfinity(fp.Value))
                        {
                            infinityCheck = true;
                        }
                    }
                    if (infinityCheck)
                    {
                        myVisual.myData.ReferenceHandler.Clear();
                        fp1 = null;
                        fp2 = null;
                        fp3 = null;
                    }
                }



                // Set after the check above, so the three-point mode stays on even when the
                // reference was dropped.
                myVisual.Ref1Mode = false;
                myVisual.Ref3Mode = true;
                myVisual.ReDrawModel();
                UpdateInfo();



            }
            #region RefrencePlane
            else if (myRadioButton.Equals(myRefPositiveRadioButton))
            {
                // Same child pattern as the three-point option, but the reference comes from
                // SetBestReference on Sections[0] instead of stored points.
                if (myRefPlaneRadioButton.IsChecked == false)
                {
                    myRefPlaneRadioButton.IsChecked = true;
                }
                myVisual.myData.ReferenceHandler.Clear();
                myVisual.myData.Sections[0].SetBestReference(BestReferenceMode.Positive);
                myVisual.ReDrawModel();
                UpdateInfo();
            }
            else if (myRadioButton.Equals(myRefNegativeRadioButton))
            {
                if (myRefPlaneRadioButton.IsChecked == false)
                {
                    myRefPlaneRadioButton.IsChecked = true;
                }
                myVisual.myData.ReferenceHandler.Clear();
                myVisual.myData.Sections[0].SetBestReference(BestReferenceMode.Negative);
                myVisual.ReDrawModel();
                UpdateInfo();
            }
            else if (myRadioButton.Equals(myRefGlobalRadioButton))
            {
                if (myRefPlaneRadioButton.IsChecked == false)
                {
                    myRefPlaneRadioButton.IsChecked = true;
                }
                myVisual.myData.ReferenceHandler.Clear();
                myVisual.myData.Sections[0].SetBestReference(BestReferenceMode.Global);
                myVisual.ReDrawModel();
                UpdateInfo();
            }
            #endregion

            #region BestFit
            else if (myRadioButton.Equals(myBestFitRadioButton))
            {
                // The best-fit parent mirrors the reference-plane parent, defaulting to the
                // average-centered child when none is checked.
                if (myBestFitAvarageCenteredRadioButton.IsChecked == false && myBestFitPositiveRadioButton.IsChecked == false && myBestFitNegativeRadioButton.IsChecked == false && myBestFitZeroCenteredRadioButton.IsChecked == false)
                {

                    myNoRefPlaneRadioButton.IsChecked = false;
                    myRefPlaneRadioButton.IsChecked = false;
                    myOneRefPoint.IsChecked = false;
                    myBestFitAvarageCenteredRadioButton.IsChecked = true;

                }
            }
            else if (myRadioButton.Equals(myBestFitAvarageCenteredRadioButton))
            {
                // Each best-fit child checks its parent, clears the handler and applies one
                // BestFitMode to Sections[0] before redrawing and refreshing.
                if (myBestFitRadioButton.IsChecked == false)
                {
                    myBestFitRadioButton.IsChecked = true;
                }
                myVisual.myData.ReferenceHandler.Clear();
                myVisual.myData.Sections[0].SetBestFit(BestFitMode.AverageCentered);
                myVisual.ReDrawModel();
                UpdateInfo();
            }
            else if (myRadioButton.Equals(myBestFitPositiveRadioButton))
            {
                if (myBestFitRadioButton.IsChecked == false)
                {
                    myBestFitRadioButton.IsChecked = true;
                }
                myVisual.myData.ReferenceHandler.Clear();
                myVisual.myData.Sections[0].SetBestFit(BestFitMode.Positive);
                myVisual.ReDrawModel();
                UpdateInfo();
            }
            else if (myRadioButton.Equals(myBestFitNegativeRadioButton))
            {
                if (myBestFitRadioButton.IsChecked == false)
                {
                    myBestFitRadioButton.IsChecked = true;
                }
                myVisual.myData.ReferenceHandler.Clear();
                myVisual.myData.Sections[0].SetBestFit(BestFitMode.Negative);
                myVisual.ReDrawModel();
                UpdateInfo();
            }
            else if (myRadioButton.Equals(myBestFitLeastSquaredRadioButton))
            {
                if (myBestFitRadioButton.IsChecked == false)
                {
                    myBestFitRadioButton.IsChecked = true;
                }
                myVisual.myData.ReferenceHandler.Clear();
                myVisual.myData.Sections[0].SetBestFit(BestFitMode.ZeroCentered);
                myVisual.ReDrawModel();
                UpdateInfo();
            }
            else if (myRadioButton.Equals(myBestFitZeroCenteredRadioButton))
            {
                if (myBestFitRadioButton.IsChecked == false)
                {
                    myBestFitRadioButton.IsChecked = true;
                }
                myVisual.myData.ReferenceHandler.Clear();
                myVisual.myData.Sections[0].SetBestFit(BestFitMode.ZeroCentered);
                myVisual.ReDrawModel();
                UpdateInfo();
            }
            #endregion
        }
        #endregion
        #region WindowKeyDown
        /// <summary>
        /// Keyboard shortcuts: plus, minus, B and C select reference options; the arrow keys step
        /// the X and Z sliders by 5.
        /// </summary>
        public override void WindowKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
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
                    // Stepping past one end jumps to the other end rather than wrapping by the
                    // overshoot: with Minimum 0 and Maximum 360, a value of 358 becomes 0, not 3.
                    double v = XSlider.Value + 5;
                    if (v > XSlider.Maximum) v = XSlider.Minimum;
                    XSlider.Value = v;
                }

                if (e.Key == Key.Right)
                {
                    // Stepping down below Minimum jumps to Maximum: with Minimum 0 and Maximum
                    // 360, a value of 3 becomes 360.
                    double v = XSlider.Value - 5;
                    if (v < XSlider.Minimum) v = XSlider.Maximum;
                    XSlider.Value = v;
                }

                if (e.Key == Key.Up)
                {
                    // Z uses the same jump-to-the-other-end rule as X, within ZSlider's own range.
                    double v = ZSlider.Value + 5;
                    if (v > ZSlider.Maximum) v = ZSlider.Minimum;
                    ZSlider.Value = v;
                }

                if (e.Key == Key.Down)
                {
                    double v = ZSlider.Value - 5;
                    if (v < ZSlider.Minimum) v = ZSlider.Maximum;
                    ZSlider.Value = v;
                }


            }
            catch
            {
            }
        }
        #endregion

        #region Mouse

        /// <param name="mousePos"></param>
        public override void MouseHit(Point mousePos)
        {
            // The reference plane visual is deleted before the test and is not re-added here; the
            // callback receives the results.
            PointHitTestParameters hitParams = new PointHitTestParameters(mousePos);
            myVisual.DeleteReferencePlaneVisual();
            VisualTreeHelper.HitTest(myViewPort3D, null, new HitTestResultCallback(MyMouseResultCallback), hitParams);
        }       

        /// <param name="result"></param>
        /// <returns></returns>
        public HitTestResultBehavior MyMouseResultCallback(HitTestResult result)
        {
            // Did we hit 3D?
            RayHitTestResult rayResult = result as RayHitTestResult;
            // Only ray hits on mesh geometry are acted on; any other result is ignored.
            if (rayResult != null)
            {
                // Yes we did!

                RayMeshGeometry3DHitTestResult rayMeshResult = rayResult as RayMeshGeometry3DHitTestResult;

                if (rayMeshResult != null)
                {
                    // Point picking is forwarded only while neither the no-reference nor the
                    // best-fit entry is checked, that is in the one-point and reference-plane
                    // modes.
                    if (myNoRefPlaneRadioButton.IsChecked == false && myBestFitRadioButton.IsChecked == false)
                    {
                                                

                        // The scale slider value is truncated to int; the lists and statistics are
                        // refreshed only when the visual reports a change.
                        if (myVisual.MouseHit(rayMeshResult, (int)ScaleSlider.Value)) UpdateInfo();
                    }
                }
            }
            // Stop ends the test after the first result, so later results are never seen, even
            // when the first one was not a mesh.
            return HitTestResultBehavior.Stop;
        }

        private int FindClosestMeasurePoint(int cc, double ang, double angStep)
        {
            return -1;
        }

        #endregion

        #region ResetUI
        /// <summary>
        /// Turns off all three overlay flags and unchecks their boxes, then resets the model.
        /// </summary>
        public override void ResetUI()
        {
            myVisual.showReferenceVisual = false;
            myVisual.showLegendPoint = false;
            myVisual.showScalePoint = false;
            myRefCheckBoxButton.IsChecked = false;
            myLegendPointCheckBoxButton.IsChecked = false;
            myScalePointCheckBoxButton.IsChecked = false;
             
            ResetModel();
        }
        #endregion


        public override void ResetModel()
        {
            // The handler is cleared and the stored three points are re-applied when all are
            // known, whatever reference button is checked, before the visual resets.
            myVisual.myData.ReferenceHandler.Clear();
            RadioButton_3RefHelp();
            myVisual.ResetModel();
        }

        public override void ReDrawModel()
        {
            myVisual.ReDrawModel();
        }

        public override void SetAmbientLight(bool OnOff, Color newColour)
        {
            myVisual.SetAmbientLight(OnOff, newColour);
        }

        public override void UpdateInfo()
        {
            // Recreated for every listed point below; this first instance is not added to the
            // list.
            ValueData tmpVD = new ValueData();


            // The unit label follows the converter's system, with Unknown for any other value.
            switch (myVisual.myTopData.UnitConverter.UnitSystem)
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

            // N goes to the X-count label and M to the Y-count label; Width and Height use the
            // large-distance unit, the statistics the small-distance one.
            InfoText2.Content = "" + myVisual.myData.Sections[0].N;
            InfoText3.Content = "" + myVisual.myData.Sections[0].M;
            InfoText4.Content = myVisual.myTopData.UnitConverter.ToOutputString(UnitType.LargeDistance, myVisual.myData.Sections[0].Width);
            InfoText5.Content = myVisual.myTopData.UnitConverter.ToOutputString(UnitType.LargeDistance, myVisual.myData.Sections[0].Height);
            InfoText6.Content = myVisual.myTopData.UnitConverter.ToOutputString(UnitType.SmallDistance, myVisual.myData.Sections[0].Statistics.Avdev);
            InfoText7.Content = myVisual.myTopData.UnitConverter.ToOutputString(UnitType.SmallDistance, myVisual.myData.Sections[0].Statistics.Average);
            InfoText8.Content = myVisual.myTopData.UnitConverter.ToOutputString(UnitType.SmallDistance, myVisual.myData.Sections[0].Statistics.Max);
            InfoText9.Content = myVisual.myTopData.UnitConverter.ToOutputString(UnitType.SmallDistance, myVisual.myData.Sections[0].Statistics.Min);
            InfoText10.Content = myVisual.myTopData.UnitConverter.ToOutputString(UnitType.SmallDistance, myVisual.myData.Sections[0].Statistics.PeakToPeak);
            InfoText11.Content = myVisual.myTopData.UnitConverter.ToOutputString(UnitType.SmallDistance, myVisual.myData.Sections[0].Statistics.RMS);
            InfoText12.Content = myVisual.myTopData.UnitConverter.ToOutputString(UnitType.SmallDistance, myVisual.myData.Sections[0].Statistics.Stddev);


            // No list exists when InitUI stopped at the empty-measurement check, so only the
            // labels are filled.
            if (myListView == null) return;
            if (myListView.Count < 1) return;

            for (int iKlot = 0; iKlot < 1; iKlot++)
            {
                myListView[iKlot].Items.Clear();

                // Points are listed row by row (N outer, M inner) with 1-based numbers:
                // tmpPoints[0,2] appears as X 1, Y 3.
                FlatnessPoint[,] tmpPoints = myVisual.myData.PointsArray;
                for (int N = 0; N < myVisual.myData.Sections[0].N; N++)
                {
                    for (int M = 0; M < myVisual.myData.Sections[0].M; M++)
                    {

                        string rowS = (N + 1).ToString() ?? "";
                        string colS = (M + 1).ToString() ?? "";
                        string refS;

                        string valueS = myVisual.myTopData.UnitConverter.ToOutputString(UnitType.SmallDistance, tmpPoints[N, M].Value);

                        // Points the data marks as reference get the REF text; all others get an
                        // empty cell.
                        if (tmpPoints[N, M].IsReference)
                        {
                            refS = strings.REF;
                        }
                        else {
                            refS = "";
                        }

                        tmpVD = new ValueData
                        {
                            X = rowS,                            
                            Y = colS,
                            REF = refS,
                            V = valueS
                        };

                        myListView[iKlot].Items.Add(tmpVD);

                    }
                }
            }
        }
        /// <summary>
        /// Shows the created-file message, then fills a FlatnessParser with the record, the user
        /// reference points, the file path and the template, and lets ExcelParser run the parser's
        /// replace callback on sourceF; the result of readAndReplace is returned.
        /// </summary>
        public override bool GenerateReport(String sourceF, String templatePath)
        {
            ExcelParser parser = new ExcelParser(StatusTextBox);
            FlatnessParser flatnessParser = new FlatnessParser();
            ShowMessageToUser(strings.CreatedFile + " " + Path.GetFileName(sourceF));
            flatnessParser.SetRecord(myVisual.myTopData);
            flatnessParser.SetMyUserReferencePoints(myVisual.myRefPoints);
            flatnessParser.SetFilePath(sourceF);
            flatnessParser.SetTemplate(templatePath);
            return parser.readAndReplace(new ExcelParser.replace(flatnessParser.replace), sourceF);
        }

        /// <summary>
        /// Row model for the value list; the property names must stay equal to the Binding paths X,
        /// Y, REF and V set in InitUI.
        /// </summary>
        public class ValueData
        {
            public String X { get; set; }
            public String Y { get; set; }
            public String REF { get; set; }
            public String V { get; set; }
        }

    }
}
