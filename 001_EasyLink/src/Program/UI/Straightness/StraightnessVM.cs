/*
 * Loads a straightness or roundness measurement file and turns it into bindable state for the
 * straightness window: table rows, formatted statistics, a line chart and a polar chart. LoadData
 * reads the file, then builds the line chart, statistics and rows. Later GUI input re-runs parts
 * of that same pipeline on the shared Data object: fit choice, reference changes, axis toggles and
 * selected circles or records. Plots is the collection the view shows, and its getter adds or
 * removes charts to match the current flags. The static helpers render chart models to GDI+
 * bitmaps for reports.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Measurements.Straightness;
using Measurements.Meta;
using Measurements.Utilities.Xml;
using System.IO;
using EasyLink.Program.Summary;
using OxyPlot;
using OxyPlot.Series;
using System.Linq;
using System.Collections.ObjectModel;
using OxyPlot.Wpf;
using System.Collections.Specialized;
using Measurements;
using EasyLink.Message;
using System.Windows;
using EasyLink.Extra;
using System.Drawing;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Interop;

namespace EasyLink.Program.UI.Straightness
{
    /// <summary>
    /// View model bound as DataContext of the straightness window; nearly every member reads Data,
    /// so LoadData must succeed before the GUI touches them.
    /// </summary>
    class StraightnessVM : ViewModelBase
    {
        //Line series
        private OxyPlot.Series.LineSeries _verticalLineSeries;
        private OxyPlot.Series.LineSeries _horizontalLineSeries;
        
        //Properties and flags
        private bool _showVertical = true;
        private bool _showHorizontal = true;
        private bool _showRoundness = false;

        //Plots
        private PlotModel _roundnessPlotModel;
        private PlotModel _linePlotModel;

        //Data
        private ObservableCollection<IStraightnessMeasurementPoint> _dataPoints;
        private Dictionary<string, string> _statistics;

        private StraightnessMeasurementPointSingleAligment Data { get; set; }
        public string FilePath { get; set; }
        private IEnumerable _selectedCircles;
        /// <summary>
        /// Static, so the static GetRoundnessChartImage renders with the record selection most
        /// recently made in any instance.
        /// </summary>
        private static IEnumerable<MeasurementRecordMetaContainer> _selectedMeasurementPoints;

        private Fit _selectedFit;

        /// <summary>
        /// Backing list for Plots; charts are only added to it by the Plots getter, which the
        /// property change notifications trigger.
        /// </summary>
        private ObservableCollection<PlotModel> _plots = new ObservableCollection<PlotModel>();

        public PlotModel RoundnessPlotModel
        {
            get
            {
                return _roundnessPlotModel;
            }
            set
            {
                // The old model is dropped from the displayed list before replacement; the Plots
                // notification then makes the getter decide whether the new model belongs there.
                if (_plots.Contains(_roundnessPlotModel))
                    _plots.Remove(_roundnessPlotModel);
                
                _roundnessPlotModel = value;
               
                NotifyPropertyChanged("RoundnessPlotModel");
                NotifyPropertyChanged("Plots");
            }
        }

        public PlotModel LinePlotModel
        {
            get
            {
                return _linePlotModel;
            }
            set
            {
                // Same swap pattern as RoundnessPlotModel; the getter re-inserts the new model at
                // index 0 when there is more than one measurement point.
                if (_plots.Contains(_linePlotModel))
                    _plots.Remove(_linePlotModel);
                _linePlotModel = value;
                
                NotifyPropertyChanged("LinePlotModel");
                NotifyPropertyChanged("Plots");
            }
        }

        public ObservableCollection<IStraightnessMeasurementPoint> DataPoints
        {
            get
            {
                return _dataPoints;
            }
            set
            {
                _dataPoints = value;
                NotifyPropertyChanged("DataPoints");
            }
        }

        public Dictionary<string, string> Statistics
        {
            get
            {
                return _statistics;
            }
            set
            {
                _statistics = value;
                NotifyPropertyChanged("Statistics");
            }
        }

        public bool ShowVertical
        {
            get { return _showVertical; }
            set 
            {
                // Early return keeps a repeated binding write from rebuilding annotations and
                // statistics; the setter needs LinePlotModel and the series from a loaded file.
                if (value == _showVertical)
                    return;
                _showVertical = value;
                _verticalLineSeries.IsVisible = _showVertical;
                StraightnessChartBuilder.UpdateStraightnessChartAnnotations(Data, LinePlotModel);
                UpdateStatistics();
                // Passing true makes OxyPlot recompute the series data, not just redraw, so the
                // hidden series and changed annotations take effect.
                LinePlotModel.InvalidatePlot(true);
                NotifyPropertyChanged("ShowVertical"); 
            }
        }

        public bool ShowHorizontal
        {
            get { return _showHorizontal; }
            set
            {
                if (value == _showHorizontal)
                    return;
                _showHorizontal = value;
                _horizontalLineSeries.IsVisible = _showHorizontal;
                StraightnessChartBuilder.UpdateStraightnessChartAnnotations(Data, LinePlotModel);
                UpdateStatistics();
                LinePlotModel.InvalidatePlot(true);
                NotifyPropertyChanged("ShowHorizontal");
            }
        }



        public bool ShowRoundnessVisible
        {
            get 
            {
                return
                    Data.AppId == Measurements.Common.DCF_ApplicationID.AppId_Roundness ||
                     Data.AppId == Measurements.Common.DCF_ApplicationID.AppId_RoundnessXY;
            }
        }

        public bool ShowRoundness
        {
            get
            {
                return _showRoundness;
            }
            set
            {
                if (_showRoundness == value)
                    return;

                // The flag is stored before the new model is assigned, because that assignment
                // raises Plots and the getter reads ShowRoundness to add or remove the polar
                // chart.
                _showRoundness = value;

                // With exactly one measurement point the builder is told so by the last argument;
                // with several it gets false.
                int numberOfCircles = this.Data.samples.MeasurementPoints.Count;

                RoundnessPlotModel = StraightnessChartBuilder.ComposePolarChartModel
                    (Data, _selectedMeasurementPoints, _selectedCircles, (numberOfCircles == 1));
                NotifyPropertyChanged("ShowRoundness"); 
            }
        }

        /// <summary>
        /// Set from the GUI with the selected circles. The getter always returns null.
        /// </summary>
        public IEnumerable SelectedCircles
        {
            get
            {
                return null;
            }
            // Set from GUI
            set
            {
                if (value == null)
                    return;
                _selectedCircles = value;

                ObservableCollection<MeasurementRecordMetaContainer> selPoints = new ObservableCollection<MeasurementRecordMetaContainer>();

                // Each selected multi point is flattened into one container per record, tagged
                // with the point's index in the sample list; other item types are ignored.
                foreach (object item in value)
                {
                    if (item is StraightnessMeasurementPointMulti)
                    {
                        StraightnessMeasurementPointMulti mp = item as StraightnessMeasurementPointMulti;

                        IEnumerable<MeasurementRecordMetaContainer> recList =
                            mp.MeasurementRecords.Select(rec => new MeasurementRecordMetaContainer() 
                            { 
                                Circle = Data.samples.MeasurementPoints.GetMeasurementPointIndex(mp),
                                MeasurementRecord=rec, 
                                Point=mp}
                         );

                        // Enumerating recList here runs the Select immediately, so the containers
                        // are built while Data is the current data.
                        AddRange(selPoints, recList);
                    }
                }

                // Keeps the first list and replaces only the trailing selection list: [DataPoints,
                // oldSelection] becomes [DataPoints] and then [DataPoints, newSelection]; with one
                // point, UpdateDataPoints has cleared the lists, so only the selection list is
                // present.
                if (DataPointLists.Count > 1)
                    DataPointLists.Remove(DataPointLists.Last());

                if (selPoints.Count > 0)
                    DataPointLists.Add((INotifyCollectionChanged)selPoints);

                int numberOfCircles = this.Data.samples.MeasurementPoints.Count;

                RoundnessPlotModel = StraightnessChartBuilder.ComposePolarChartModel
                    (Data, _selectedMeasurementPoints, _selectedCircles, (numberOfCircles == 1));
            }
        
        }

        /// <summary>
        /// Write-only binding target; the GUI pushes its current record selection here and the
        /// polar chart is rebuilt from it.
        /// </summary>
        public IEnumerable SelectedMeasurementPoints
        {
            // Set from GUI
            set
            {
                if (value == null)
                    return;

                // Cast throws if the GUI passes anything other than MeasurementRecordMetaContainer
                // items.
                _selectedMeasurementPoints = value.Cast<MeasurementRecordMetaContainer>();
                int numberOfCircles = this.Data.samples.MeasurementPoints.Count;

                RoundnessPlotModel = StraightnessChartBuilder.ComposePolarChartModel
                    (Data, _selectedMeasurementPoints, _selectedCircles, (numberOfCircles == 1));
            }

        }

        /// <summary>
        /// Appends through IList.Add one item at a time, so an ObservableCollection target raises
        /// one change event per item.
        /// </summary>
        public void AddRange(IList collection, IEnumerable items)
        {
            foreach (var item in items)
                collection.Add(item);
        }

        public Fit SelectedFit
        {
            get { return _selectedFit; }
            set 
            { 
                // Order matters: the fit changes the sample references first, and the rows, line
                // chart, statistics and polar chart are all rebuilt afterwards from the adjusted
                // data.
                _selectedFit = value;

                SetBestFit(_selectedFit);
                UpdateDataPoints();

                // The ref arguments replace both series fields with those of the new chart,
                // keeping the axis toggles working on it.
                LinePlotModel = StraightnessChartBuilder.ComposeStraightnessChartModel(Data, ref _verticalLineSeries, ref _horizontalLineSeries);
                UpdateStatistics();

                int numberOfCircles = this.Data.samples.MeasurementPoints.Count;

                RoundnessPlotModel = StraightnessChartBuilder.ComposePolarChartModel
                    (Data, _selectedMeasurementPoints,_selectedCircles, (numberOfCircles == 1));

                NotifyPropertyChanged("SelectedFit");
            }
        }

        public ObservableCollection <PlotModel> Plots
        {
            get
            {
                // The line chart is shown only for more than one measurement point; a single point
                // shows just the polar chart.
                if (!_plots.Contains(LinePlotModel) 
                    && Data.samples.MeasurementPoints.Count > 1)
                    _plots.Insert(0, LinePlotModel);
               
                if (RoundnessPlotModel == null)
                    return _plots;

                // The polar chart is added only when it is switched on and has at least one
                // series, and it is removed when switched off.
                if (ShowRoundness && RoundnessPlotModel.Series.Count > 0 && !_plots.Contains(_roundnessPlotModel))
                    _plots.Add(RoundnessPlotModel);
                else if(!ShowRoundness && _plots.Contains(RoundnessPlotModel))
                    _plots.Remove(_roundnessPlotModel);
               
                return _plots; 
               

            }
            // Any assigned value is ignored; callers write Plots = null only to make the view
            // re-read the getter.
            set 
            {
               
                NotifyPropertyChanged("Plots");
            }
        }

        public ObservableCollection<INotifyCollectionChanged> DataPointLists { get; set; }

        public RelayCommand ChangeReferenceCommand { get; set; }

        public StraightnessVM()
        {
            ChangeReferenceCommand = new RelayCommand(OnReferenceChanged);
            DataPointLists = new ObservableCollection<INotifyCollectionChanged>();
            // Sets the shared status box on the base class that GenerateExcelReport later hands to
            // the ExcelParser.
            ViewModelBase.StatusTextBox = new System.Windows.Controls.TextBox();
        }

        /// <summary>
        /// Command handler after the reference changes: rebuilds the rows, the line chart and the
        /// statistics, but not the polar chart.
        /// </summary>
        private void OnReferenceChanged(object obj)
        {
           UpdateDataPoints();

           LinePlotModel = StraightnessChartBuilder.ComposeStraightnessChartModel(Data, ref _verticalLineSeries, ref _horizontalLineSeries);
           Plots = null;
           UpdateStatistics();
        }

        private void SetBestFit(Fit selectedFit)
        {
            // Raw removes all references; each other case asks BestFit to set references with the
            // named rule. A Fit value with no case leaves the references unchanged.
            switch (selectedFit)
            {
                case Fit.Raw:
                    Data.samples.ReferenceHandler.ClearReferences();
                    break;
                case Fit.AverageCentered:
                    Data.samples.BestFit.BestFitAroundAverage();
                    break;
                case Fit.ZeroCentered:
                    Data.samples.BestFit.BestFitAroundZero();
                    break;
                case Fit.Negative:
                    Data.samples.BestFit.BestFitAllNegative();
                    break;
                case Fit.Positive:
                    Data.samples.BestFit.BestFitAllPositive();
                    break;
                case Fit.VerticalNegative:
                    Data.samples.BestFit.BestVerticalReferences(StraightnessBestReferenceType.AllNegative);
                    break;
                case Fit.VerticalPositive:
                    Data.samples.BestFit.BestVerticalReferences(StraightnessBestReferenceType.AllPositive);
                    break;
                case Fit.VerticalTotal:
                    Data.samples.BestFit.BestVerticalReferences(StraightnessBestReferenceType.Total);
                    break;
                case Fit.HorizontalNegative:
                    Data.samples.BestFit.BestHorizontalReference(StraightnessBestReferenceType.AllNegative);
                    break;
                case Fit.HorizontalPositive:
                    Data.samples.BestFit.BestHorizontalReference(StraightnessBestReferenceType.AllPositive);
                    break;
                case Fit.HorizontalTotal:
                    Data.samples.BestFit.BestHorizontalReference(StraightnessBestReferenceType.Total);
                    break;

            }
        }

        public void LoadData(string path)
        {
            try
            {
                // A missing file is silently ignored: nothing is loaded or logged and FilePath
                // keeps its previous value.
                if (File.Exists(path))
                {
                    StraightnessMeasurementPointSingleXml reader = new StraightnessMeasurementPointSingleXml();
                    LogFile.PrintToLogFile("Straightness: Reading the measurement file '" + path + "'");
                    Data = reader.Load(path);
                    // The converter is replaced by the global instance and then configured from
                    // user settings by SetUnitSystem after the try block.
                    Data.UnitConverter = UnitConverter.GlobalInstance;
                    // Roundness starts on only for a single measurement point with more than three
                    // records, e.g. one circle of 4 records gives true, 3 records or two points
                    // give false.
                    ShowRoundness = (Data.samples.MeasurementPoints.Count == 1 && Data.samples.MeasurementPoints.MeasurementPointsList.First().MeasurementRecords.Count > 3);
                    

                    LinePlotModel = StraightnessChartBuilder.ComposeStraightnessChartModel(Data, ref _verticalLineSeries, ref _horizontalLineSeries);
                    // Raises the Plots notification so the getter places the new line chart.
                    Plots = null;
                    UpdateStatistics();
                    UpdateDataPoints();

                    // Set the filepath
                    FilePath = path;
                }
            }catch(Exception e)
            {
                LogFile.PrintToLogFile("----------------- ERROR -----------------");
                LogFile.PrintToLogFile("Excpetion thrown trying to read the measurement file '" + path + "'");
                LogFile.PrintToLogFile("-----------------------------------------");
                LogFile.PrintToLogFile(e.ToString());
                LogFile.PrintToLogFile("-----------------------------------------");
                // The whole input file is copied into the log after the exception, then the user
                // sees a generic input-file error.
                LogFile.PrintFileToLogFile(path);
                LogFile.PrintToLogFile("-----------------------------------------");
                EasyLink.Extra.MessageBox.ShowMe(strings.ErrorInInputFile, "");
            }

            // Runs even after a failed load, as long as Data holds an earlier or partly loaded
            // result.
            if (Data != null)
                SetUnitSystem(Data.UnitConverter);
        }



        /// <summary>
        /// Rebinds the data points to the grid
        /// </summary>
        private void UpdateDataPoints()
        {
            // A new collection is bound instead of editing the old one, so the grid rebinds to the
            // current sample list.
            ObservableCollection<IStraightnessMeasurementPoint> points = new ObservableCollection<IStraightnessMeasurementPoint>();
            foreach(var value in Data.samples.MeasurementPoints)
            {
                points.Add(value);
            }

            DataPoints = points;

            DataPointLists.Clear();
            // For a single point the SelectedCircles setter fills DataPointLists with that point's
            // records and rebuilds the polar chart; otherwise the lists hold just the point rows.
            if (Data.samples.MeasurementPoints.Count == 1)
            {
                SelectedCircles = points;
            }
            else
                DataPointLists.Add((INotifyCollectionChanged)DataPoints);
        }

        private void UpdateStatistics()
        {
            // Rows go in insertion order, horizontal before vertical; with both axes hidden the
            // dictionary is empty. Values are formatted as small distances by Data's converter.
            Dictionary<string, string> statistics = new Dictionary<string,string>();
            if (ShowHorizontal)
            {
                statistics.Add("Horizontal avg.",Data.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, Data.samples.Statistics.HorizontalAverage));
                statistics.Add("Horizontal RMS", Data.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, Data.samples.Statistics.HorizontalRMS));
                statistics.Add("Horizontal std. dev.", Data.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, Data.samples.Statistics.HorizontalStandardDeviation));
                statistics.Add("Horizontal peak to peak.", Data.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, Data.samples.Statistics.HorizontalPeakToPeak));
                statistics.Add("Horizontal min.", Data.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, Data.samples.Statistics.HorizontalMin));
                statistics.Add("Horizontal max.", Data.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, Data.samples.Statistics.HorizontalMax));
            }
            if (ShowVertical)
            {
                statistics.Add("Vertical avg.", Data.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, Data.samples.Statistics.VerticalAverage));
                statistics.Add("Vertical RMS", Data.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, Data.samples.Statistics.VerticalRMS));
                statistics.Add("Vertical std. dev.", Data.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, Data.samples.Statistics.VerticalStandardDeviation));
                statistics.Add("Vertical peak to peak.", Data.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, Data.samples.Statistics.VerticalPeakToPeak));
                statistics.Add("Vertical min.", Data.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, Data.samples.Statistics.VerticalMin));
                statistics.Add("Vertical max.", Data.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, Data.samples.Statistics.VerticalMax));
            }
            
            Statistics = statistics;
        }

        public bool GenerateExcelReport(string path)
        {

            // The parser reports progress into the shared status box set up in the constructor.
            ExcelParser parser = new ExcelParser(StatusTextBox);
            EasyLink.Program.Summary.Straightness.StraightnessParser handler =
                new EasyLink.Program.Summary.Straightness.StraightnessParser();
            // The user is told about the file before the template replacement runs, whether it
            // then succeeds or not.
            ProgramTopWindow.ShowMessageToUser(strings.CreatedFile + " " + Path.GetFileName(path));
            handler.SetFilePath(path);
            handler.SetRecord(this.Data);


            // The parser fills placeholders in the copied template at path using the handler's
            // replacement and returns whether that worked.
            return parser.readAndReplace(handler.replace, path);
        }

        /// <summary>
        /// Returns an image with the given dimensions.
        /// </summary>
        public static Bitmap GetChartImage(PlotModel model, int width, int height)
        {
            // Renders the model at the requested pixel size and converts the WPF result to a GDI+
            // bitmap.
            PngExporter pngExporter = new PngExporter();

            pngExporter.Width = width;
            pngExporter.Height = height;

            return BitmapFromSource(pngExporter.ExportToBitmap(model));
        }

        /// <summary>
        /// Returns a bitmap image for the straightness chart with the given properties
        /// </summary>
        public static Bitmap GetStraightnessChartImage(StraightnessMeasurementPointSingleAligment data, bool showVertical, bool showHorizontal, int width, int height)
        {
            // Local series keep the requested visibility off the chart in the open window; the
            // builder assigns both through ref, and they are dereferenced right after.
            OxyPlot.Series.LineSeries _verticalLineSeries = null;
            OxyPlot.Series.LineSeries _horizontalLineSeries = null;

            PlotModel model = StraightnessChartBuilder.ComposeStraightnessChartModel(data, ref _verticalLineSeries, ref _horizontalLineSeries);
            _verticalLineSeries.IsVisible = showVertical;
            _horizontalLineSeries.IsVisible = showHorizontal;

            PngExporter pngExporter = new PngExporter();

            pngExporter.Width = width;
            pngExporter.Height = height;


            return BitmapFromSource(pngExporter.ExportToBitmap(model));
        }

        /// <summary>
        /// Returns an image of the roundness chart with the selected circle(s)
        /// </summary>
        public static Bitmap GetRoundnessChartImage(StraightnessMeasurementPointSingleAligment data, int[] circles, PlotModel model, int width, int height, bool useLocalCircleScale)
        {
            // The passed model is replaced by the updated polar chart for the given circle
            // indices, using the static record selection.
            model = StraightnessChartBuilder.UpdatePolarChart(data, _selectedMeasurementPoints, circles, model, useLocalCircleScale);
            PngExporter pngExporter = new PngExporter();

            pngExporter.Width = width;
            pngExporter.Height = height;


            return BitmapFromSource(pngExporter.ExportToBitmap(model));
        }


        /// <summary>
        /// Converts a bitmapsource to a bitmap. 
        /// </summary>
        private static Bitmap BitmapFromSource(BitmapSource source)
        {
            // The image is encoded as PNG into memory and decoded into a GDI+ Bitmap.
            using (MemoryStream outStream = new MemoryStream())
            {
                BitmapEncoder enc = new PngBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(source));
                enc.Save(outStream);
                Bitmap bitmap = new System.Drawing.Bitmap(outStream);

                // A GDI+ Bitmap built from a stream needs that stream for its lifetime, so a copy
                // is returned before the using block disposes the stream.
                return new Bitmap(bitmap);
            }
        }

        public void SetUnitSystem(Measurements.UnitConverter myUnitConverter)
        {
            //
            // Temperature system
            //
            if (EasyLink.Information.Info.get("temperature", "").Equals(strings.Fahrenheit)
                )
            {
                myUnitConverter.TemperatureUnit = Measurements.UnitConverter.TemperatureUnits.Fahrenheit;
            }
            else
            {
                myUnitConverter.TemperatureUnit = Measurements.UnitConverter.TemperatureUnits.Celsius;
            }


            //
            // Distance unit
            //
            if (EasyLink.Information.Info.get("distance", "").Equals(strings.Imperial)
                )
            {
                myUnitConverter.UnitSystem = Measurements.UnitConverter.UnitSystems.Imperial;
            }
            else
            {
                myUnitConverter.UnitSystem = Measurements.UnitConverter.UnitSystems.Metric;
            }

            double num;
            string numStr = EasyLink.Information.Info.get("resolution", "0.01");
            num = 0.01;
            try
            {
                // Commas become dots so both decimal styles parse under the invariant culture:
                // "0,05" gives 0.05, while "1,000.5" becomes "1.000.5", fails, and keeps the 0.01
                // default.
                numStr = numStr.Replace(',', '.');
                num = Double.Parse(numStr, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            {
            }
            myUnitConverter.Resolution = num;
        }
        
  }
}
