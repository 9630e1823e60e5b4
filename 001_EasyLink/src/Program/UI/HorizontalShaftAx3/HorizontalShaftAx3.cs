/*
 * Displays one horizontal shaft alignment measurement file in a 2D window. LoadData stores the
 * path, and WindowLoaded parses the file into a train measurement object, wrapping it with the
 * viewport canvas and size in a HorizontalShaftAx3Visual. That visual is the shared state for
 * everything afterwards. InitUI and UpdateInfo read its myData (train and unit converter) and
 * myDataCalc (coupling tolerances and computed feet values) to fill the info labels and a set of
 * tabs, and the redraw and reset overrides forward to it. UpdateInfo creates a Distance tab and
 * one tab per machine on its first run and clears and refills their grids on every run.
 * GenerateReport passes the same record to a summary parser that fills an Excel template.
 */
using System;
using System.IO;

namespace EasyLink.Program.UI.HorizontalShaftAx3
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    using Extra;

    using Message;

    using Summary;

    /// <summary>
    /// Window for one horizontal shaft file, built on ProgramTop2DWindow. Most overrides
    /// dereference myVisual, which exists only after WindowLoaded has read an existing file without
    /// an exception, so those calls must come after a successful load.
    /// </summary>
    public class HorizontalShaftAx3 : ProgramTop2DWindow
    {
        /// <summary>
        /// Application id set by the constructor. WindowLoaded compares it only with
        /// AppId_ShaftHorizontal to decide which XML loader reads the file; it does not affect
        /// myAppID.
        /// </summary>
        private Measurements.Common.DCF_ApplicationID inputAppId = Measurements.Common.DCF_ApplicationID.AppId_None;

        /// <summary>
        /// Drawing and data holder created in WindowLoaded. It stays null when the file does not
        /// exist or loading throws. UpdateInfo checks for that, but SetUpModel, ResetModel and
        /// ReDrawModel use it without a check.
        /// </summary>
        private HorizontalShaftAx3Visual myVisual = null;

        /******************************************************************
         *                                                                *
         *                           INIT                                 *
         *                                                                *
         ******************************************************************/
        #region Functions

        #region public HorizontalShaftAx3()
        public HorizontalShaftAx3(MainWindow newmyP) : base(newmyP)
        {
            // Without an explicit id the default is AppId_ShaftHorizontal_AX3. That differs from
            // AppId_ShaftHorizontal, so these files are read by the plain
            // TrainMeasurementXml.LoadFromFile path.
            this.inputAppId = Measurements.Common.DCF_ApplicationID.AppId_ShaftHorizontal_AX3;
        }

        /// <summary>
        /// Lets the caller choose the loader. Passing AppId_ShaftHorizontal routes WindowLoaded
        /// through HorizontalXmlToTrain.Load with the factory below; any other id uses
        /// TrainMeasurementXml.LoadFromFile.
        /// </summary>
        public HorizontalShaftAx3(MainWindow newmyP, Measurements.Common.DCF_ApplicationID appId)
            : base(newmyP)
        {
            this.inputAppId = appId;
        }
        #endregion
        #region public override void SetSizeChanged()
        public override void SetSizeChanged(Size myNewViewPortSize){
            // The size is stored even before a file is loaded, so WindowLoaded can give the
            // current viewport size to the new visual. Once the visual exists, it is also told
            // about every later change directly.
            myViewPortSize = myNewViewPortSize;
            if (myVisual != null){
                myVisual.SetSizeChanged( myViewPortSize );
            }
        }
        #endregion
        #region public override void LoadData()
        public override void LoadData(string filePath)
        {
            // Only records the path; nothing is read here. LoadData must therefore run before the
            // window's Loaded event, which triggers WindowLoaded to open FilePath.
            this.FilePath = filePath;
        }
        #endregion

        // Read a horizontal shaft DCF file
        #region public override void WindowLoaded()
        public override void WindowLoaded(object sender, RoutedEventArgs e)
        {
            // Any exception from reading, building the visual or filling the UI ends in the catch
            // block. There it is logged along with the file contents, reported to the user, and
            // the window is closed.
            try
            {
                // myAppID is always set to AppId_ShaftHorizontal_AX3, even when a different inputAppId picked the
                // loader.
                myAppID = Measurements.Common.DCF_ApplicationID.AppId_ShaftHorizontal_AX3;

                // A missing file is not treated as an error: nothing is logged or shown, myVisual
                // stays null, and the window stays open with no drawing.
                if (File.Exists(FilePath))
                {
                    Measurements.Utilities.Xml.TrainMeasurementXml myTemp = null;

                    LogFile.PrintToLogFile("HorizontalShaftAx3: Reading the measurement file '" + FilePath + "'");

                    // AppId_ShaftHorizontal files are read by a separate loader that needs a factory for the
                    // train measurement object; every other app id uses the plain XML load.
                    if (this.inputAppId == Measurements.Common.DCF_ApplicationID.AppId_ShaftHorizontal)
                    {
                        myTemp = Measurements.Utilities.Xml.HorizontalXmlToTrain.Load(FilePath,
                            new StupidTrainMeasurementXmlFactoryCreationWorkaroundClassImplementation());
                    }
                    else
                    {
                        myTemp = Measurements.Utilities.Xml.TrainMeasurementXml.LoadFromFile(FilePath, null);
                    }

                    // The visual receives the canvas and the size last stored by SetSizeChanged,
                    // so it draws at the current viewport size from the start.
                    myVisual = new HorizontalShaftAx3Visual(myTemp, this.myViewPortCanvas, this.myViewPortSize);

                    // InitUI must come after the visual is built, because it reads myVisual's data
                    // and calculation results and then asks the visual to draw.
                    InitUI();
                }
            }
            catch (Exception ex)
            {
                LogFile.PrintToLogFile("----------------- ERROR -----------------");
                LogFile.PrintToLogFile("Excpetion thrown trying to read the measurement file '" + FilePath + "'");
                LogFile.PrintToLogFile("-----------------------------------------");
                LogFile.PrintToLogFile(ex.ToString());
                LogFile.PrintToLogFile("-----------------------------------------");
                // The whole input file is written to the log after the exception text, so the
                // content that failed to load can be examined afterwards.
                LogFile.PrintFileToLogFile(FilePath);
                LogFile.PrintToLogFile("-----------------------------------------");
                // The user sees a single generic input file error. The details are only in the log
                // written above.
                Extra.MessageBox.ShowMe(
                    strings.ErrorInInputFile,
                    "",
                    null,
                    Extra.MessageBox.TYPE.OK,
                    Extra.MessageBox.IMAGE.NONE);

                // Closing follows the message box, so a failed load never leaves the window open
                // with a half-built or missing visual.
                Close();
            }
        }
        #endregion

        // Update the UI with the information from the file
        // And update the drawing
        #region private void InitUI()
        private class StupidTrainMeasurementXmlFactoryCreationWorkaroundClass : Measurements.Utilities.Xml.TrainMeasurementXml
        {
            /// <summary>
            /// Parameterless subclass whose only use is giving the factory below a concrete type to
            /// construct.
            /// </summary>
            public StupidTrainMeasurementXmlFactoryCreationWorkaroundClass() : base()
            {
            }
        }

        /// <summary>
        /// Factory handed to HorizontalXmlToTrain.Load for AppId_ShaftHorizontal files; each call returns a
        /// fresh empty measurement object.
        /// </summary>
        private class StupidTrainMeasurementXmlFactoryCreationWorkaroundClassImplementation : Measurements.Utilities.Xml.ITrainFactory
        {
            public Measurements.Utilities.Xml.TrainMeasurementXml CreateTrainMeasurementXml()
            {
                return new StupidTrainMeasurementXmlFactoryCreationWorkaroundClass();
            }
        }

        /// <summary>
        /// Names and shows the info rows, applies the unit system, fills the values and draws the
        /// model, in that order. Rows 1 to 4 (unit, movable feet, soft foot, mirroring) always
        /// appear. Rows 9 to 14 appear only when the first coupling has tolerances enabled; later
        /// couplings are never consulted. UpdateInfo uses the same test, so a row is filled only
        /// when it is shown.
        /// </summary>
        private void InitUI()
        {
            InfoLabel1.Content = strings.Unit;
            InfoLabel1.Visibility = Visibility.Visible;
            InfoText1.Visibility = Visibility.Visible;
            InfoLabel2.Content = strings.MovableFeets;
            InfoLabel2.Visibility = Visibility.Visible;
            InfoText2.Visibility = Visibility.Visible;
            InfoLabel3.Content = strings.SoftfootPerformed;
            InfoLabel3.Visibility = Visibility.Visible;
            InfoText3.Visibility = Visibility.Visible;
            InfoLabel4.Content = strings.MovableLeftOfStationary;
            InfoLabel4.Visibility = Visibility.Visible;
            InfoText4.Visibility = Visibility.Visible;
            if (this.myVisual.myDataCalc.Couplings[0].Tolerances.Enabled)
            {
                InfoLabel9.Content = strings.ToleranceOffset;
                InfoLabel9.Visibility = Visibility.Visible;
                InfoText9.Visibility = Visibility.Visible;
                InfoLabel10.Content = strings.ToleranceAngle;
                InfoLabel10.Visibility = Visibility.Visible;
                InfoText10.Visibility = Visibility.Visible;
                InfoLabel11.Content = strings.Vertical + " " + strings.ToleranceOffsetWithinLimit;
                InfoLabel11.Visibility = Visibility.Visible;
                InfoText11.Visibility = Visibility.Visible;
                InfoLabel12.Content = strings.Vertical + " " + strings.ToleranceAngleWithinLimit;
                InfoLabel12.Visibility = Visibility.Visible;
                InfoText12.Visibility = Visibility.Visible;
                InfoLabel13.Content = strings.Horizontal + " " + strings.ToleranceOffsetWithinLimit;
                InfoLabel13.Visibility = Visibility.Visible;
                InfoText13.Visibility = Visibility.Visible;
                InfoLabel14.Content = strings.Horizontal + " " + strings.ToleranceAngleWithinLimit;
                InfoLabel14.Visibility = Visibility.Visible;
                InfoText14.Visibility = Visibility.Visible;
            }
            // The converter is applied before UpdateInfo runs, and UpdateInfo formats every
            // displayed value through that same converter.
            SetUnitSystem(this.myVisual.myData.UnitConverter);
            UpdateInfo();
            // Drawing comes last, after all labels have been filled from the data.
            this.myVisual.ReDrawModel();
        }
        #endregion

        // Update the drawing with the current information.
        // This is called when the user changes some information in the UI
        #region public override void SetUpModel()
        public override void SetUpModel()
        {
            // Redraws first and then refreshes the info, so the drawing and the tabs both reflect
            // the values just changed in the UI.
            this.myVisual.ReDrawModel();
            UpdateInfo();
        }
        #endregion

        // Update tabInfo with the current values
        #region public override void UpdateInfo()
        public override void UpdateInfo()
        {
            // Rebuilds every displayed value from myVisual. Header texts and tolerance rows are
            // rewritten, and tabs are created only once. Each tab's grid is then cleared and
            // refilled, so repeated calls do not stack labels. Rows are placed with the running
            // ypos counter: column 0 holds the caption, columns 1 and 2 the values. The ypos++ in
            // the last call of a row moves on to the next row.
            string myTabName;
            TabItem myTabItem = null;
            Grid myGridItem = null;

            int ypos;

            // Both guards return before any label is touched, which covers calls made before, or
            // after a failed, WindowLoaded.
            if (this.myVisual == null) return;

            if (this.myVisual.myData == null) return;

            // Any unit system other than Imperial or Metric shows the Unknown text. The caption
            // code further down treats every non-Metric system as mils.
            switch (this.myVisual.myData.UnitConverter.UnitSystem)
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

            // Rows 2 and 3 describe only the first movable machine, even when the train holds more
            // than one.
            Measurements.Shaft.Train.Machine myTempMachine = this.myVisual.myData.Train.GetFirstMovableMachine();
            InfoText2.Content = myTempMachine.ActiveFeetpair;
            InfoText3.Content = myTempMachine.SoftfootIsDone ? strings.YES : strings.NO;
            InfoText4.Content = this.myVisual.myData.Train.IsMirrored ? strings.YES : strings.NO;

            if (this.myVisual.myDataCalc.Couplings[0].Tolerances.Enabled)
            {
                // The offset tolerance caption uses mm for Metric and mils for every other system,
                // including an unknown one.
                if (this.myVisual.myData.UnitConverter.UnitSystem == Measurements.UnitConverter.UnitSystems.Metric)
                {
                    this.InfoLabel9.Content = strings.ToleranceOffset + " (" + strings.mm + ")";
                }
                else
                {
                    this.InfoLabel9.Content = strings.ToleranceOffset + " (" + strings.mils + ")";
                }

                // Tolerances use full resolution formatting. Distances and feet values further
                // down use ToOutputString instead.
                this.InfoText9.Content =
                    this.myVisual.myData.UnitConverter.ToOutputStringFullResolution(
                        Measurements.UnitType.SmallDistance,
                        this.myVisual.myDataCalc.Couplings[0].Tolerances.OffsetTolerance);

                // The angle tolerance is scaled by the diameter of train index 0. That is not
                // necessarily the machine returned by GetFirstMovableMachine above.
                Measurements.Shaft.Train.Machine realFirstMachine = this.myVisual.myData.Train.Machines[0];

                // With a known positive diameter, the tolerance is shown over that diameter. A
                // missing, zero or negative diameter falls through to the unscaled branch below.
                if (realFirstMachine.HaveDiameter && realFirstMachine.Diameter > 0.0)
                {
                    if (this.myVisual.myData.UnitConverter.UnitSystem == Measurements.UnitConverter.UnitSystems.Metric)
                    {
                        // In Metric the tolerance is per 100 mm, so it is scaled by Diameter /
                        // 100. Example: a 200 mm diameter with tolerance 0.05 gives 2 × 0.05 =
                        // 0.1, captioned "/ 200 mm".
                        this.InfoLabel10.Content = strings.ToleranceAngle + " (" + strings.mm + " / " + realFirstMachine.Diameter.ToString() + " " + strings.mm + ")";
                        this.InfoText10.Content =
                            this.myVisual.myData.UnitConverter.ToOutputStringFullResolution(
                                Measurements.UnitType.AngleFractionShaftDefault,
                                realFirstMachine.Diameter / 100.0 * this.myVisual.myDataCalc.Couplings[0].Tolerances.AngularTolerance);
                    }
                    else
                    {
                        // In Imperial, Diameter is divided by 25.4, which treats it as
                        // millimetres. Example: 254 mm gives "10.0 Inches" in the caption and 10 ×
                        // tolerance as the value.
                        this.InfoLabel10.Content = strings.ToleranceAngle + " (" + strings.mils + " / " + (realFirstMachine.Diameter / 25.4).ToString("0.0") + " " + strings.Inches + ")";
                        this.InfoText10.Content =
                            this.myVisual.myData.UnitConverter.ToOutputStringFullResolution(
                                Measurements.UnitType.AngleFractionShaftDefault,
                                realFirstMachine.Diameter / 25.4 * this.myVisual.myDataCalc.Couplings[0].Tolerances.AngularTolerance);
                    }
                }
                else
                {
                    if (this.myVisual.myData.UnitConverter.UnitSystem == Measurements.UnitConverter.UnitSystems.Metric)
                    {
                        // Without a usable diameter the raw tolerance is shown unscaled, captioned
                        // per 100 mm or per inch to match the units above.
                        this.InfoLabel10.Content = strings.ToleranceAngle + " (" + strings.mm + " / 100 " + strings.mm + ")";
                        this.InfoText10.Content =
                            this.myVisual.myData.UnitConverter.ToOutputStringFullResolution(
                                Measurements.UnitType.AngleFractionShaftDefault,
                                this.myVisual.myDataCalc.Couplings[0].Tolerances.AngularTolerance);
                    }
                    else
                    {
                        this.InfoLabel10.Content = strings.ToleranceAngle + " (" + strings.mils + " / " + strings.Inch + ")";
                        this.InfoText10.Content =
                            this.myVisual.myData.UnitConverter.ToOutputStringFullResolution(
                                Measurements.UnitType.AngleFractionShaftDefault,
                                this.myVisual.myDataCalc.Couplings[0].Tolerances.AngularTolerance);
                    }
                }

                // These four rows copy the first coupling's within-tolerance flags in fixed order:
                // vertical offset, vertical angle, horizontal offset, horizontal angle.
                if (this.myVisual.myDataCalc.Couplings[0].Tolerances.VerticalOffsetWithinTolerance)
                    InfoText11.Content = strings.YES;
                else
                    InfoText11.Content = strings.NO;

                if (this.myVisual.myDataCalc.Couplings[0].Tolerances.VerticalAngleWithinTolerance)
                    InfoText12.Content = strings.YES;
                else
                    InfoText12.Content = strings.NO;

                if (this.myVisual.myDataCalc.Couplings[0].Tolerances.HorizontalOffsetWithinTolerance)
                    InfoText13.Content = strings.YES;
                else
                    InfoText13.Content = strings.NO;

                if (this.myVisual.myDataCalc.Couplings[0].Tolerances.HorizontalAngleWithinTolerance)
                    InfoText14.Content = strings.YES;
                else
                    InfoText14.Content = strings.NO;
            }

            // Tabs are added only while the control has fewer than machines + 2 items, so later
            // calls reuse them. The code later reads Distance at index 1 and machine j at index j
            // + 2. It therefore relies on exactly one tab already existing before these are added.
            if (this.InfoTabControl.Items.Count < this.myVisual.myData.Train.Count + 2)
            {
                // One-byte buffer, decoded as ASCII below to make the single-letter tab name.
                byte[] b = new byte[1];

                myTabItem = new TabItem();
                myTabItem.Name = "Distance";
                myTabItem.Header = strings.Distance;
                myGridItem = new Grid();
                myTabItem.Content = myGridItem;
                InfoTabControl.Items.Add(myTabItem);

                for (int i = 0; i < this.myVisual.myData.Train.Count; i++)
                {
                    myTabItem = new TabItem();

                    // The stationary machine's tab is named and headed "S" and every other
                    // machine's "M". Several movable machines therefore produce several tabs with
                    // the same "M" name.
                    if (this.myVisual.myData.Train.IsStationaryMachine(i))
                        b[0] = Convert.ToByte('S');
                    else
                        b[0] = Convert.ToByte('M');

                    myTabName = new System.Text.ASCIIEncoding().GetString(b);
                    myTabItem.Name = myTabName;
                    myTabItem.Header = myTabName;
                    myGridItem = new Grid();
                    myTabItem.Content = myGridItem;
                    InfoTabControl.Items.Add(myTabItem);
                }
            }

            // These two machines choose, according to IsMirrored, whose diameter, SC and SM appear
            // on the Distance tab.
            Measurements.Shaft.Train.Machine visualStationaryMachine = this.myVisual.myData.Train.GetStationaryMachine();
            Measurements.Shaft.Train.Machine visualMovableMachine = this.myVisual.myData.Train.GetFirstMovableMachine();

            myTabItem = (TabItem)this.InfoTabControl.Items[1];
            myGridItem = (Grid)myTabItem.Content;
            // Clearing before refilling keeps repeated UpdateInfo calls from stacking labels in
            // the same cells.
            myGridItem.Children.Clear();
            ypos = 0;

            // Empty header cells in row 0. Here ypos is not advanced, so the first data row
            // written below also lands in row 0.
            AddLabelToUI(
                0,
                ypos,
                myGridItem,
                "",
                Brushes.Black,
                true,
                true);

            AddLabelToUI(
                1,
                ypos,
                myGridItem,
                "",
                Brushes.Black,
                true,
                false);

            // On a mirrored train the first movable machine supplies the diameter, SC and SM;
            // otherwise the stationary machine does. Each row is written only when its Have flag
            // is set, and ypos advances only for rows actually written.
            if (this.myVisual.myData.Train.IsMirrored)
            {
                if (visualMovableMachine.HaveDiameter)
                {
                    AddLabelToUI(
                        0,
                        ypos,
                        myGridItem,
                        strings.CouplingDiameter,
                        Brushes.Black,
                        false,
                        true);

                    // SC and SM use the same LargeDistance unit type as the diameter.
                    string tempS = this.myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.LargeDistance, visualMovableMachine.Diameter);
                    AddLabelToUI(
                        1,
                        ypos++,
                        myGridItem,
                        tempS,
                        Brushes.Black,
                        false,
                        false);
                }
                if (visualMovableMachine.HaveSC)
                {
                    AddLabelToUI(
                        0,
                        ypos,
                        myGridItem,
                        "SC",
                        Brushes.Black,
                        false,
                        true);

                    string tempS = this.myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.LargeDistance, visualMovableMachine.SC);
                    AddLabelToUI(
                        1,
                        ypos++,
                        myGridItem,
                        tempS,
                        Brushes.Black,
                        false,
                        false);
                }
                if (visualMovableMachine.HaveSM)
                {
                    AddLabelToUI(
                        0,
                        ypos,
                        myGridItem,
                        "SM",
                        Brushes.Black,
                        false,
                        true);

                    string tempS = this.myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.LargeDistance, visualMovableMachine.SM);
                    AddLabelToUI(
                        1,
                        ypos++,
                        myGridItem,
                        tempS,
                        Brushes.Black,
                        false,
                        false);
                }
            }
            else
            {
                // Same three optional rows as the mirrored branch, in the same order, taken from
                // the stationary machine.
                if (visualStationaryMachine.HaveDiameter)
                {
                    AddLabelToUI(
                        0,
                        ypos,
                        myGridItem,
                        strings.CouplingDiameter,
                        Brushes.Black,
                        false,
                        true);

                    string tempS = this.myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.LargeDistance, visualStationaryMachine.Diameter);
                    AddLabelToUI(
                        1,
                        ypos++,
                        myGridItem,
                        tempS,
                        Brushes.Black,
                        false,
                        false);
                }
                if (visualStationaryMachine.HaveSC)
                {
                    AddLabelToUI(
                        0,
                        ypos,
                        myGridItem,
                        "SC",
                        Brushes.Black,
                        false,
                        true);

                    string tempS = this.myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.LargeDistance, visualStationaryMachine.SC);
                    AddLabelToUI(
                        1,
                        ypos++,
                        myGridItem,
                        tempS,
                        Brushes.Black,
                        false,
                        false);
                }
                if (visualStationaryMachine.HaveSM)
                {
                    AddLabelToUI(
                        0,
                        ypos,
                        myGridItem,
                        "SM",
                        Brushes.Black,
                        false,
                        true);

                    string tempS = this.myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.LargeDistance, visualStationaryMachine.SM);
                    AddLabelToUI(
                        1,
                        ypos++,
                        myGridItem,
                        tempS,
                        Brushes.Black,
                        false,
                        false);
                }
            }

            // Lists foot distances machine by machine in train order. Each machine contributes
            // ActiveFeetpair rows, so a machine with zero pairs adds none.
            for (int j = 0; j < this.myVisual.myData.Train.Count; j++)
            {
                Measurements.Shaft.Train.Machine myTempMachine2 = this.myVisual.myData.Train[j];

                for (int i = 0; i < myTempMachine2.ActiveFeetpair; i++)
                {
                    AddLabelToUI(
                        0,
                        ypos,
                        myGridItem,
                        this.myVisual.myData.Train.GetFeetDistanceLabel(j, i),
                        Brushes.Black,
                        false,
                        true);

                    // A null distance is shown as the literal "N/A" rather than being passed to
                    // the converter.
                    double? value = this.myVisual.myData.Train.GetFeetDistance(j, i);
                    string tempS = value != null ? this.myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.LargeDistance, value) : "N/A";
                    AddLabelToUI(
                        1,
                        ypos++,
                        myGridItem,
                        tempS,
                        Brushes.Black,
                        false,
                        false);
                }
            }

            // Feets placement
            for (int j = 0; j < this.myVisual.myData.Train.Count; j++)
            {
                string myTempS;
                Measurements.Shaft.Train.Machine myTempMachine2 = this.myVisual.myData.Train[j];
                // Prefix for the foot captions below. Example: the second foot pair of a movable
                // machine is captioned "MF2", of the stationary one "SF2".
                string preFix = this.myVisual.myData.Train.IsStationaryMachine(j) ? "S" : "M";

                // Index j + 2 matches the order in which machine tabs were created after the
                // Distance tab.
                myTabItem = (TabItem)this.InfoTabControl.Items[j + 2];
                myGridItem = (Grid)myTabItem.Content;
                myGridItem.Children.Clear();
                ypos = 0;
                AddLabelToUI(
                    0,
                    ypos,
                    myGridItem,
                    strings.Name,
                    Brushes.Black,
                    true,
                    true);

                // The name of the machine
                myTempS = myTempMachine2.GivenName;

                // Without a given name, the stationary machine is shown as Pump and any other
                // machine as Motor. The match is made by Equals against GetStationaryMachine.
                if (myTempS == null)
                    myTempS = myTempMachine2.Equals(this.myVisual.myData.Train.GetStationaryMachine()) ? strings.Pump : strings.Motor;

                AddLabelToUI(
                    1,
                    ypos++,
                    myGridItem,
                    myTempS,
                    Brushes.Black,
                    true,
                    false);

                for (int i = 0; i < myTempMachine2.ActiveFeetpair; i++)
                {
                    // The caption row (Feet, Vertical, Horizontal) is written once, before the
                    // first foot pair. A machine with no active pairs therefore shows only its
                    // name.
                    if (i == 0)
                    {
                        AddLabelToUI(
                            0,
                            ypos,
                            myGridItem,
                            strings.Feet,
                            Brushes.Black,
                            false,
                            true);

                        AddLabelToUI(
                            1,
                            ypos,
                            myGridItem,
                            strings.Vertical,
                            Brushes.Black,
                            true,
                            false);

                        AddLabelToUI(
                            2,
                            ypos++,
                            myGridItem,
                            strings.Horizontal,
                            Brushes.Black,
                            true,
                            false);
                    }

                    AddLabelToUI(
                        0,
                        ypos,
                        myGridItem,
                        preFix + "F" + (i + 1).ToString(),
                        Brushes.Black,
                        false,
                        true);

                    // Foot values come from myDataCalc.Machines, indexed by the same j and i as
                    // the train. This assumes the calculated machines and feet line up with the
                    // train's.
                    myTempS = this.myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, this.myVisual.myDataCalc.Machines[j].Feet[i].VerticalValue);
                    AddLabelToUI(
                        1,
                        ypos,
                        myGridItem,
                        myTempS,
                        Brushes.Black,
                        false,
                        false);

                    myTempS = this.myVisual.myData.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, this.myVisual.myDataCalc.Machines[j].Feet[i].HorizontalValue);
                    AddLabelToUI(
                        2,
                        ypos++,
                        myGridItem,
                        myTempS,
                        Brushes.Black,
                        false,
                        false);
                }

                // Mirroring swaps roles. Example: stationary machine at index 0 on a mirrored
                // train gives isStationary false, so it uses Mvertical and Mhorizontal, while
                // movable machines use the S kinds.
                bool isStationary = this.myVisual.myData.Train.IsStationaryMachine(j);
                isStationary = this.myVisual.myData.Train.IsMirrored ? !isStationary : isStationary;

                // Select the right compensation kinds
                Measurements.Shaft.Train.KindOFCompensation offsetComp = isStationary
                                                                            ? Measurements.Shaft.Train.KindOFCompensation.
                                                                                  Svertical
                                                                            : Measurements.Shaft.Train.
                                                                                  KindOFCompensation.
                                                                                  Mvertical;
                // The vertical kind chosen above fills column 1 of both compensation rows; this
                // horizontal kind fills column 2.
                Measurements.Shaft.Train.KindOFCompensation angularComp = isStationary
                                                                              ? Measurements.Shaft.Train.
                                                                                    KindOFCompensation.
                                                                                    Shorizontal
                                                                              : Measurements.Shaft.Train.
                                                                                    KindOFCompensation.
                                                                                    Mhorizontal;

                // An empty row separates the feet values from the thermal compensation rows.
                AddLabelToUI(
                    0,
                    ypos++,
                    myGridItem,
                    "",
                    Brushes.Black,
                    false,
                    true);

                // For every machine tab, compensation is read from the table of train index 0,
                // with only the key depending on j. When that table is empty, both compensation
                // rows are left out.
                if (this.myVisual.myData.Train.Machines[0].Compensation.Count > 0)
                {
                    // A missing key counts as 0, and any 0 is shown as NA. An entry whose offset
                    // is exactly zero therefore also reads NA.
                    double firstOffsetTemp = this.myVisual.myData.Train.Machines[0].Compensation.ContainsKey(offsetComp)
                                                 ? this.myVisual.myData.Train.Machines[0].Compensation[offsetComp].Offset
                                                 : 0;
                    string chgOffsetFront = firstOffsetTemp == 0
                                                ? strings.NA
                                                : this.myVisual.myData.UnitConverter.ToOutputString(
                                                    Measurements.UnitType.SmallDistance,
                                                    firstOffsetTemp);
                    double secondOffsetTemp = this.myVisual.myData.Train.Machines[0].Compensation.ContainsKey(angularComp)
                                                  ? this.myVisual.myData.Train.Machines[0].Compensation[angularComp].Offset
                                                  : 0;
                    string chgOffsetBack = secondOffsetTemp == 0
                                               ? strings.NA
                                               : this.myVisual.myData.UnitConverter.ToOutputString(
                                                   Measurements.UnitType.SmallDistance,
                                                   secondOffsetTemp);
                    // The caption appends OffsetUnitString, so its unit follows the converter's
                    // unit system like the values beside it.
                    AddLabelToUI(
                        0,
                        ypos,
                        myGridItem,
                        strings.ThermalCompensation + ", " + strings.Offset + " " + OffsetUnitString,
                        Brushes.Black,
                        false,
                        true);

                    AddLabelToUI(
                        1,
                        ypos,
                        myGridItem,
                        chgOffsetFront,
                        Brushes.Black,
                        false,
                        false);

                    AddLabelToUI(
                        2,
                        ypos++,
                        myGridItem,
                        chgOffsetBack,
                        Brushes.Black,
                        false,
                        false);

                    // The angle row reads the Angle field of the same two entries whose Offset
                    // fields fill the row above, with the same zero-as-NA rule.
                    double firstAngleTemp = this.myVisual.myData.Train.Machines[0].Compensation.ContainsKey(offsetComp)
                                                 ? this.myVisual.myData.Train.Machines[0].Compensation[offsetComp].Angle
                                                 : 0;
                    string chgAngleFront = firstAngleTemp == 0
                                                ? strings.NA
                                                : this.myVisual.myData.UnitConverter.ToOutputString(
                                                    Measurements.UnitType.AngleFractionShaftDefault,
                                                    firstAngleTemp);
                    double secondAngleTemp = this.myVisual.myData.Train.Machines[0].Compensation.ContainsKey(angularComp)
                                                 ? this.myVisual.myData.Train.Machines[0].Compensation[angularComp].Angle
                                                 : 0;
                    string chgAngleBack = secondAngleTemp == 0
                                               ? strings.NA
                                               : this.myVisual.myData.UnitConverter.ToOutputString(
                                                   Measurements.UnitType.AngleFractionShaftDefault,
                                                   secondAngleTemp);
                    // The caption unit comes from AngleUnitString, which uses the unscaled
                    // per-100-mm or per-inch form.
                    AddLabelToUI(
                        0,
                        ypos,
                        myGridItem,
                        strings.ThermalCompensation + ", " + strings.Angle + " " + AngleUnitString,
                        Brushes.Black,
                        false,
                        true);

                    AddLabelToUI(
                        1,
                        ypos,
                        myGridItem,
                        chgAngleFront,
                        Brushes.Black,
                        false,
                        false);

                    AddLabelToUI(
                        2,
                        ypos++,
                        myGridItem,
                        chgAngleBack,
                        Brushes.Black,
                        false,
                        false);
                }
            }

        }
        #endregion

        #region public override void ResetUI()
        public override void ResetUI()
        {
            return;
        }
        #endregion

        #region public override void ResetModel()
        public override void ResetModel()
        {
            // Forwarded to the visual. This needs a successful WindowLoaded, because myVisual is
            // not checked for null here.
            this.myVisual.ResetModel();
        }
        #endregion

        #region public override void ReDrawModel()
        public override void ReDrawModel()
        {
            // Forwarded to the visual with no null check, so it needs a loaded file just like
            // ResetModel.
            this.myVisual.ReDrawModel();
        }
        #endregion

        #region public override void ViewPortGridMouseLeftButtonDown()
        public override void ViewPortGridMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            return;
        }
        #endregion

        /// <summary>
        /// Caption suffix for offsets: " (mm)" for Metric, " (mils)" for any other system. It
        /// begins with its own space.
        /// </summary>
        private string OffsetUnitString
        {
            get
            {
                return this.myVisual.myData.UnitConverter.UnitSystem == Measurements.UnitConverter.UnitSystems.Metric
                            ? " (" + strings.mm + ")"
                            : " (" + strings.mils + ")";
            }
        }

        /// <summary>
        /// Caption suffix for angles, matching the unscaled tolerance units: per 100 mm for Metric,
        /// per inch otherwise.
        /// </summary>
        private string AngleUnitString
        {
            get
            {
                return this.myVisual.myData.UnitConverter.UnitSystem == Measurements.UnitConverter.UnitSystems.Metric
                            ? " (" + strings.mm + " / 100 " + strings.mm + ")"
                            : " (" + strings.mils + " / " + strings.Inch + ")";
            }
        }

        #endregion

        /******************************************************************
         *                                                                *
         *                   REPORT GENERATING                            *
         *                                                                *
         ******************************************************************/
        #region Functions

        #region public override void GenerateReport()
        public override bool GenerateReport(string sourceF, string templatePath)
        {
            // The Excel parser reports its progress through the window's StatusTextBox.
            ExcelParser myParser = new ExcelParser(StatusTextBox);
            Summary.HorizontalShaftAx3.HorizontalShaftAx3Parser shaftParser = new Summary.HorizontalShaftAx3.HorizontalShaftAx3Parser();
            // The created-file message is shown before the report is actually built.
            ProgramTopWindow.ShowMessageToUser(strings.CreatedFile + " " + Path.GetFileName(sourceF));

            // Set parameter
            shaftParser.SetFilePath(sourceF);
            // The parser works on the loaded record, so a report can only be made after
            // WindowLoaded has created myVisual.
            shaftParser.SetRecord(this.myVisual.myData);
            shaftParser.SetTemplate(templatePath);
            // readAndReplace calls shaftParser.replace through the delegate while processing
            // sourceF. Its result is returned unchanged as this method's success flag.
            return myParser.readAndReplace(new ExcelParser.replace(shaftParser.replace), sourceF);
        }
        #endregion

        #endregion
    }
}
