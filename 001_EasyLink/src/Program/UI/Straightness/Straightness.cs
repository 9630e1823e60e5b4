/*
 * Shows one straightness measurement file in a 2D window. LoadData only stores the path;
 * WindowLoaded parses the file, builds the StraightnessVisual drawing, a hidden floating value
 * window and the side controls, and picks the stored reference points. Each radio button applies a
 * reference or best-fit mode to the shared samples. The check boxes choose which axes are drawn,
 * and mouse clicks move the two reference points. After each change UpdateInfo refreshes the
 * statistics labels and the per-point table from those samples, and ReDrawModel repaints the
 * canvas. Most handlers dereference myVisual, so they assume WindowLoaded has built it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.ComponentModel;
using System.Xml;
using System.Collections.Generic;
using System.IO;
using System.Windows.Data;
using System.Linq;

using EasyLink.Extra;
using EasyLink.Message;
using EasyLink.Information;
using Measurements;

namespace EasyLink.Program.UI.Straightness
{
  internal class Straightness : ProgramTop2DWindow
  {
    /// <summary>
    /// Drawing object built in WindowLoaded; it holds the parsed data (myData) that every handler
    /// reads and changes, and stays null if the file is missing.
    /// </summary>
    StraightnessVisual              myVisual                = null;

    /// <summary>
    /// Axis visibility toggles. CheckBoxUnChecked keeps at least one of ShowVertical and
    /// ShowHorizontal on; ShowSampleWindow only gates the floating window in ViewPortGridMouseMove.
    /// </summary>
    CheckBox                        ShowVertical            = null;
    CheckBox                        ShowHorizontal          = null;
    CheckBox                        ShowSampleWindow        = null;
    
    /// <summary>
    /// Mode buttons, all added with the same empty group name. RadioButtonChecked compares the
    /// sender against each field to choose how references or best fit are applied.
    /// </summary>
    RadioButton                     allRaw                  = null;
    RadioButton                     allReference            = null;
    RadioButton                     allNegative             = null;
    RadioButton                     allPositive             = null;
    RadioButton                     allAvaregeCenter        = null;
    RadioButton                     allZeroCentered         = null;
    RadioButton                     allHorizontalTotal      = null;
    RadioButton                     allHorizontalPositive   = null;
    RadioButton                     allHorizontalNegative   = null;
    RadioButton                     allVerticalTotal        = null;
    RadioButton                     allVerticalPositive     = null;
    RadioButton                     allVerticalNegative     = null;
    
    TabItem                         myValueTab              = null;
    
    /// <summary>
    /// Indices of up to two stored reference points, -1 when unset. OldReference1 is the most
    /// recently chosen; a click shifts it into OldReference2, and allReference restores both.
    /// </summary>
    int                             OldReference1           = -1;
    int                             OldReference2           = -1;
    /// <summary>
    /// Scale factors picked by the slider position: slider value 3 gives index 3 and factor 1.8.
    /// </summary>
    double[]                        ScaleFactorTabel        = new double[] { 1, 1.2, 1.5, 1.8, 2, 3, 4, 5, 6, 8, 10 };
    
    /// <summary>
    /// Holds one ListView, created in InitUI; UpdateInfo always writes into entry 0.
    /// </summary>
    public List<ListView>           myListView              = new List<ListView>();
    
    /// <summary>
    /// Wraps the value table so it can scroll; SetSizeChanged resizes it to the viewport.
    /// </summary>
    ScrollViewer                    myScrollViewer          = null;
    
    /// <summary>
    /// Separate top-level window that follows the mouse and shows the line, point and value under
    /// the cursor; it is created hidden and closed in WindowClosing.
    /// </summary>
    WindowValue                     mySampleWindow          = null;

    public Straightness(MainWindow newmyP)
      : base(newmyP)
    {

    }


    /// <summary>
    /// Stores the new viewport size and passes it on; either child may still be null if this runs
    /// before WindowLoaded or the file was missing.
    /// </summary>
    public override void SetSizeChanged(Size myNewViewPortSize)
    {
      myViewPortSize = myNewViewPortSize;
      if (myVisual != null)
      {
        myVisual.SetSizeChanged(myViewPortSize);
      }
      
      if (myScrollViewer != null)
      {
        // Leaves room for eight button heights and never goes negative: a 600 high viewport with a
        // 25 high CopyButton gives a 400 high table.
        myScrollViewer.Height = Math.Max(0, myNewViewPortSize.Height - CopyButton.ActualHeight * 8);
      }
    }
    
    public override void LoadData(string filePath)
    {
      // Only records the path; parsing waits until WindowLoaded, when the canvas and its size
      // exist.
      FilePath = filePath;
    }

    public virtual void Window_Loaded()
    {
      
    }
    
    public override void WindowLoaded(object sender, System.Windows.RoutedEventArgs e)
    {
      try
      {
        myAppID = Measurements.Common.DCF_ApplicationID.AppId_Straightness;
        
        // With no file at the path nothing is built, so myVisual and the sample window stay null.
        if (File.Exists(FilePath))
        {
          Measurements.Straightness.StraightnessMeasurementPointSingleAligment myData = null;
          Measurements.Utilities.Xml.StraightnessMeasurementPointSingleXml myParser = new Measurements.Utilities.Xml.StraightnessMeasurementPointSingleXml();

          EasyLink.Message.LogFile.PrintToLogFile("Straightness: Reading the measurement file '" + FilePath + "'");

          // A parse failure throws into the catch below, which logs the file and closes the
          // window.
          myData = myParser.Load(FilePath);
          myData.UnitConverter.Resolution = 0.001; // Makes sure all it will be displayed in 3 decimals (mm or Inches)

          myVisual = new StraightnessVisual(myData, myViewPortCanvas, myViewPortSize);

          // The floating window stays hidden until the mouse first comes close to a plotted value
          // with ShowSampleWindow checked.
          mySampleWindow = new WindowValue();
          mySampleWindow.Visibility = Visibility.Hidden;

          mySampleWindow.label11.Content         = strings.Line;
          mySampleWindow.label12.Content         = strings.Point;
          mySampleWindow.label13.Content         = strings.Value;

          // Only three of the label pairs are used (line, point, value), so the fourth pair is
          // collapsed.
          mySampleWindow.label14.Visibility      = Visibility.Collapsed;
          mySampleWindow.label24.Visibility      = Visibility.Collapsed;

          // InitUI needs myVisual and creates the radio buttons and check boxes used just below,
          // so it must come after the visual is built.
          InitUI();

          // Records the first two points flagged as references in the file; any further reference
          // points are not remembered. This has to run before allReference is checked, because
          // that mode clears all references and sets back only these two indices.
          for (int i = 0; i < myVisual.myData.samples.MeasurementPoints.Count; i++)
          {
            if (myVisual.myData.samples.MeasurementPoints[i].IsReferencePoint)
            {
              if (OldReference1 < 0)
                OldReference1 = i;
              else if (OldReference2 < 0)
                OldReference2 = i;
            }
          }

          // Selecting allReference goes through RadioButtonChecked when the Checked event reaches
          // it, so the window opens in reference mode with the stored points.
          allReference.IsChecked = true;

          ShowVertical.IsChecked = true;
          ShowHorizontal.IsChecked = true;
          // Set only after the modes and check boxes above are in place, then the model is drawn
          // once.
          myVisual.AllowCalc = true;
          myVisual.ReDrawModel();
        }
      }
      catch (Exception ex)
      {
        // Logs the exception and dumps the whole input file so a bad file can be inspected, then
        // tells the user and closes this window.
        EasyLink.Message.LogFile.PrintToLogFile("----------------- ERROR -----------------");
        EasyLink.Message.LogFile.PrintToLogFile("Excpetion thrown trying to read the measurement file '" + FilePath + "'");
        EasyLink.Message.LogFile.PrintToLogFile("-----------------------------------------");
        EasyLink.Message.LogFile.PrintToLogFile(ex.ToString());
        EasyLink.Message.LogFile.PrintToLogFile("-----------------------------------------");
        EasyLink.Message.LogFile.PrintFileToLogFile(FilePath);
        EasyLink.Message.LogFile.PrintToLogFile("-----------------------------------------");
        EasyLink.Extra.MessageBox.ShowMe(strings.ErrorInInputFile);

        Close();
      }
    }

    public override void WindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      // The sample window is its own top-level window, so it is closed here explicitly; it is null
      // when loading failed before it was created or the file was missing.
      if (mySampleWindow != null)
      {
        mySampleWindow.Close();
      }
    }

    /// <summary>
    /// Builds the side panel and the Value tab. It reads myVisual.myData, so myVisual must exist,
    /// and it ends with UpdateInfo, which needs the list view and allRaw created here.
    /// </summary>
    private void InitUI()
    {
      int row;
      Grid myGrid;
      GridView myGridView;
      GridViewColumn myColumn = null;
      DataTemplate myCellTemplate = new DataTemplate();
      FrameworkElementFactory myCellTextBlock = null;

      // Labels 2 to 6 are the vertical statistics and 7 to 11 the horizontal ones, coloured by
      // axis; UpdateInfo fills InfoText1 to InfoText11 in the same order, so both lists must
      // change together.
      InfoLabel1.Visibility = Visibility.Visible;
      InfoLabel1.Content  = strings.Unit;

      InfoLabel2.Visibility = Visibility.Visible;
      InfoLabel2.Content = strings.Vertical + " " + strings.Min;
      InfoLabel2.Foreground = Information.Default.GetLegendColour(Information.Default.LegendColour.Vertical);

      InfoLabel3.Visibility = Visibility.Visible;
      InfoLabel3.Content = strings.Vertical + " " + strings.Max;
      InfoLabel3.Foreground = Information.Default.GetLegendColour(Information.Default.LegendColour.Vertical);

      InfoLabel4.Visibility = Visibility.Visible;
      InfoLabel4.Content = strings.Vertical + " " + strings.PeakToPeak;
      InfoLabel4.Foreground = Information.Default.GetLegendColour(Information.Default.LegendColour.Vertical);

      InfoLabel5.Visibility = Visibility.Visible;
      InfoLabel5.Content = strings.Vertical + " " + strings.Stddev;
      InfoLabel5.Foreground = Information.Default.GetLegendColour(Information.Default.LegendColour.Vertical);

      InfoLabel6.Visibility = Visibility.Visible;
      InfoLabel6.Content = strings.Vertical + " " + strings.RMS;
      InfoLabel6.Foreground = Information.Default.GetLegendColour(Information.Default.LegendColour.Vertical);

      InfoLabel7.Visibility = Visibility.Visible;
      InfoLabel7.Content = strings.Horizontal + " " + strings.Min;
      InfoLabel7.Foreground = Information.Default.GetLegendColour(Information.Default.LegendColour.Horizontal);

      InfoLabel8.Visibility = Visibility.Visible;
      InfoLabel8.Content = strings.Horizontal + " " + strings.Max;
      InfoLabel8.Foreground = Information.Default.GetLegendColour(Information.Default.LegendColour.Horizontal);

      InfoLabel9.Visibility = Visibility.Visible;
      InfoLabel9.Content = strings.Horizontal + " " + strings.PeakToPeak;
      InfoLabel9.Foreground = Information.Default.GetLegendColour(Information.Default.LegendColour.Horizontal);

      InfoLabel10.Visibility = Visibility.Visible;
      InfoLabel10.Content = strings.Horizontal + " " + strings.Stddev;
      InfoLabel10.Foreground = Information.Default.GetLegendColour(Information.Default.LegendColour.Horizontal);

      InfoLabel11.Visibility = Visibility.Visible;
      InfoLabel11.Content = strings.Horizontal + " " + strings.RMS;
      InfoLabel11.Foreground = Information.Default.GetLegendColour(Information.Default.LegendColour.Horizontal);

      InfoText1.Visibility = Visibility.Visible;
      InfoText2.Visibility = Visibility.Visible;
      InfoText3.Visibility = Visibility.Visible;
      InfoText4.Visibility = Visibility.Visible;
      InfoText5.Visibility = Visibility.Visible;
      InfoText6.Visibility = Visibility.Visible;
      InfoText7.Visibility = Visibility.Visible;
      InfoText8.Visibility = Visibility.Visible;
      InfoText9.Visibility = Visibility.Visible;
      InfoText10.Visibility = Visibility.Visible;
      InfoText11.Visibility = Visibility.Visible;

      SetUnitSystem(myVisual.myData.UnitConverter);
      
      // Three auto-sized columns; the controls below go into column 0, one per row, with the row
      // counter advancing after each add.
      myGrid = new Grid();
      {
        // Set row template
        RowDefinition myRow = new RowDefinition();
        myRow.Height = new GridLength(1, GridUnitType.Auto);
        myGrid.RowDefinitions.Add(myRow);

        // Set column template
        ColumnDefinition myColumnDefinition = new ColumnDefinition();
        myColumnDefinition.Width = new GridLength(1, GridUnitType.Auto);
        myGrid.ColumnDefinitions.Add(myColumnDefinition);

        myColumnDefinition = new ColumnDefinition();
        myColumnDefinition.Width = new GridLength(1, GridUnitType.Auto);
        myGrid.ColumnDefinitions.Add(myColumnDefinition);

        myColumnDefinition = new ColumnDefinition();
        myColumnDefinition.Width = new GridLength(1, GridUnitType.Auto);
        myGrid.ColumnDefinitions.Add(myColumnDefinition);
      }

      // Value            
      {
        myValueTab = new TabItem();
        myValueTab.Name = strings.Value;
        myValueTab.Header = strings.Value;
        myValueTab.Foreground = Information.Default.GetLegendColour(Information.Default.LegendColour.Black);
        InfoTabControl.Items.Add(myValueTab);

        row = 0;
        // Each check box starts checked; the visual takes its flags straight from the new boxes so
        // drawing matches the UI.
        ShowVertical = AddCheckBoxButtonToUI(0, row++, myGrid, strings.Vertical, false, true);
        ShowVertical.Foreground = Information.Default.GetLegendColour(Information.Default.LegendColour.Vertical);
        myVisual.ShowVertical = ShowVertical.IsChecked.Value;
        

        ShowHorizontal = AddCheckBoxButtonToUI(0, row++, myGrid, strings.Horizontal, false, true);
        ShowHorizontal.Foreground = Information.Default.GetLegendColour(Information.Default.LegendColour.Horizontal);
        myVisual.ShowHorizontal = ShowHorizontal.IsChecked.Value;

        // Empty labels take up a row and act as spacers between groups.
        AddLabelToUI(0, row++, myGrid, "", Brushes.Black, false, true);
        ShowSampleWindow = AddCheckBoxButtonToUI(0, row++, myGrid, strings.ShowFloatingWindow, false, true);
        AddLabelToUI(0, row++, myGrid, "", Brushes.Black, false, true);

        allRaw = AddRadioButtonToUI(0, row++, myGrid, strings.Raw, "", false, true);
        allReference = AddRadioButtonToUI(0, row++, myGrid, strings.OnlyReference, "", false, true);
        allNegative = AddRadioButtonToUI(0, row++, myGrid, strings.Negative, "", false, true);
        allPositive = AddRadioButtonToUI(0, row++, myGrid, strings.Positive, "", false, true);
        allAvaregeCenter = AddRadioButtonToUI(0, row++, myGrid, strings.AverageCentered, "", false, true);
        allZeroCentered = AddRadioButtonToUI(0, row++, myGrid, strings.ZeroCentered, "", false, true);

        AddLabelToUI(0, row++, myGrid, "", Brushes.Black, false, true);

        // The horizontal-only and vertical-only groups each hold Negative, Positive and Total,
        // mapped in RadioButtonChecked to the matching StraightnessBestReferenceType.
        AddLabelToUI(0, row++, myGrid, strings.OnlyHorizontalReference, Brushes.Black, false, true);
        allHorizontalNegative = AddRadioButtonToUI(0, row++, myGrid, strings.Negative, "", false, true);
        allHorizontalPositive = AddRadioButtonToUI(0, row++, myGrid, strings.Positive, "", false, true);
        allHorizontalTotal = AddRadioButtonToUI(0, row++, myGrid, strings.Total, "", false, true);

        AddLabelToUI(0, row++, myGrid, "", Brushes.Black, false, true);

        AddLabelToUI(0, row++, myGrid, strings.OnlyVerticalReference, Brushes.Black, false, true);
        allVerticalNegative = AddRadioButtonToUI(0, row++, myGrid, strings.Negative, "", false, true);
        allVerticalPositive = AddRadioButtonToUI(0, row++, myGrid, strings.Positive, "", false, true);
        allVerticalTotal = AddRadioButtonToUI(0, row++, myGrid, strings.Total, "", false, true);


        // The control grid goes into row 1, column 0 of CommandoGrid.
        Grid.SetColumn(myGrid, 0);
        Grid.SetRow(myGrid, 1);
        CommandoGrid.Children.Add(myGrid);

        // Runs once, so myListView gets exactly one entry and myScrollViewer refers to that
        // table's viewer.
        for (int i = 0; i < 1; i++)
        {
          ListView myline = new ListView();
          
          myScrollViewer = new ScrollViewer();
          myScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
          myScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
          myScrollViewer.Content = myline;

          myValueTab.Content = myScrollViewer;
          myListView.Add(myline);
          myListView[i].Background = new ImageBrush(Directories.GetBackgroundImage());
          // The Binding paths in the cell templates below ("Point", "REF", "D", "V", "H") must
          // match the ValueData property names; a WPF binding to a missing property fails silently
          // and leaves an empty column.
          myGridView = new GridView();
          myListView[i].View = myGridView;

          // Point column
          myColumn = new GridViewColumn();
          myColumn.Header = strings.Point;
          myCellTemplate = new DataTemplate();
          myCellTextBlock = new FrameworkElementFactory(typeof(TextBlock));
          myCellTextBlock.SetValue(TextBlock.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Right);
          myCellTextBlock.SetBinding(TextBlock.TextProperty, new Binding("Point"));
          myCellTemplate.VisualTree = myCellTextBlock;
          myColumn.CellTemplate = myCellTemplate;
          myGridView.Columns.Add(myColumn);


          // REF column
          myColumn = new GridViewColumn();
          myColumn.Header = strings.Reference;
          myCellTemplate = new DataTemplate();
          myCellTextBlock = new FrameworkElementFactory(typeof(TextBlock));
          myCellTextBlock.SetValue(TextBlock.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Right);
          myCellTextBlock.SetBinding(TextBlock.TextProperty, new Binding("REF"));
          myCellTemplate.VisualTree = myCellTextBlock;
          myColumn.CellTemplate = myCellTemplate;
          myGridView.Columns.Add(myColumn);


          // Distance column
          myColumn = new GridViewColumn();
          myColumn.Header = strings.Distance;
          myCellTemplate = new DataTemplate();
          myCellTextBlock = new FrameworkElementFactory(typeof(TextBlock));
          myCellTextBlock.SetValue(TextBlock.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Right);
          myCellTextBlock.SetBinding(TextBlock.TextProperty, new Binding("D"));
          myCellTemplate.VisualTree = myCellTextBlock;
          myColumn.CellTemplate = myCellTemplate;
          myGridView.Columns.Add(myColumn);



          // Vertical column
          myColumn = new GridViewColumn();
          myColumn.Header = strings.Vertical;
          myCellTemplate = new DataTemplate();
          myCellTextBlock = new FrameworkElementFactory(typeof(TextBlock));
          myCellTextBlock.SetValue(TextBlock.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Right);
          // Vertical and horizontal value columns take the same legend colours as the plot and the
          // statistics labels.
          myCellTextBlock.SetValue(TextBlock.ForegroundProperty, Default.GetLegendColour(Default.LegendColour.Vertical));
          myCellTextBlock.SetBinding(TextBlock.TextProperty, new Binding("V"));
          myCellTemplate.VisualTree = myCellTextBlock;
          myColumn.CellTemplate = myCellTemplate;
          myGridView.Columns.Add(myColumn);

          // Horisontal column
          myColumn = new GridViewColumn();
          myColumn.Header = strings.Horizontal;
          myCellTemplate = new DataTemplate();
          myCellTextBlock = new FrameworkElementFactory(typeof(TextBlock));
          myCellTextBlock.SetValue(TextBlock.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Right);
          myCellTextBlock.SetValue(TextBlock.ForegroundProperty, Default.GetLegendColour(Default.LegendColour.Horizontal));
          myCellTextBlock.SetBinding(TextBlock.TextProperty, new Binding("H"));
          myCellTemplate.VisualTree = myCellTextBlock;
          myColumn.CellTemplate = myCellTemplate;
          myGridView.Columns.Add(myColumn);

        }

        SlideBarGrid.Visibility = Visibility.Visible;
        ScaleSliderText.Visibility = Visibility.Visible;
        ScaleSlider.Visibility = Visibility.Visible;
        // Slider runs from 0 to the table length (11); ScaleSliderValueChanged clamps the top end
        // to the last index, so values 10 and 11 both give factor 10. It starts at 0, factor 1.
        ScaleSlider.Minimum = 0;
        ScaleSlider.Maximum = ScaleFactorTabel.Length;
        ScaleSlider.Value = 0;
      }
      
      UpdateInfo();
    }
    
    /// <summary>
    /// Builds a tab whose grid has six auto columns and the given number of auto rows, with Point,
    /// REF and Value headers in row 0 and the text coloured by the given brush.
    /// </summary>
    private TabItem getTabItem(string Name, string Header, int rows, Brush mb)
    {
      TabItem nyTab = new TabItem();
      Grid myGrid = new Grid();

      nyTab.Name = Name;
      nyTab.Header = Header;
      nyTab.Foreground = mb;


      ColumnDefinition myColumn = new ColumnDefinition();
      myColumn.Width = new GridLength(1, GridUnitType.Auto);
      myGrid.ColumnDefinitions.Add(myColumn);

      myColumn = new ColumnDefinition();
      myColumn.Width = new GridLength(1, GridUnitType.Auto);
      myGrid.ColumnDefinitions.Add(myColumn);

      myColumn = new ColumnDefinition();
      myColumn.Width = new GridLength(1, GridUnitType.Auto);
      myGrid.ColumnDefinitions.Add(myColumn);

      myColumn = new ColumnDefinition();
      myColumn.Width = new GridLength(1, GridUnitType.Auto);
      myGrid.ColumnDefinitions.Add(myColumn);

      myColumn = new ColumnDefinition();
      myColumn.Width = new GridLength(1, GridUnitType.Auto);
      myGrid.ColumnDefinitions.Add(myColumn);

      myColumn = new ColumnDefinition();
      myColumn.Width = new GridLength(1, GridUnitType.Auto);
      myGrid.ColumnDefinitions.Add(myColumn);


      for (int i = 0; i < rows; i++)
      {
        RowDefinition myRow = new RowDefinition();
        myRow.Height = new GridLength(1, GridUnitType.Auto);
        myGrid.RowDefinitions.Add(myRow);
      }
      
      AddLabelToUI(0, 0, myGrid, strings.Point, Default.GetLegendColour(Default.LegendColour.Black), false, false);
      AddLabelToUI(1, 0, myGrid, strings.REF, Default.GetLegendColour(Default.LegendColour.Black), false, false);
      AddLabelToUI(2, 0, myGrid, strings.Value, Default.GetLegendColour(Default.LegendColour.Black), false, false);

      nyTab.Content = myGrid;
      return nyTab;
    }

    public override void RadioButtonUnChecked(object sender, System.Windows.RoutedEventArgs e)
    {
      RadioButton newSender = (RadioButton)sender;
    }

    /// <summary>
    /// Applies the chosen mode to the shared samples, then refreshes the table and redraws. Raw
    /// clears all references and marks the data as raw, so UpdateInfo shows raw values. Every other
    /// mode clears the raw flag before acting.
    /// </summary>
    public override void RadioButtonChecked(object sender, System.Windows.RoutedEventArgs e)
    {
      RadioButton newSender = (RadioButton)sender;
      if (newSender.Equals(allRaw))
      {
        myVisual.myData.samples.ReferenceHandler.ClearReferences();
        myVisual.IsRawData = true;
        ReDrawModel();
        UpdateInfo();
      }
      else
      {
        myVisual.IsRawData = false;
        
        if (newSender.Equals(allReference))
        {
          // Goes back to the remembered pair: all references are cleared, then only the saved
          // indices (if set) are flagged again.
          myVisual.myData.samples.ReferenceHandler.ClearReferences();
          if (OldReference1 > -1)
            myVisual.myData.samples.MeasurementPoints[OldReference1].IsReferencePoint = true;
          if (OldReference2 > -1)
            myVisual.myData.samples.MeasurementPoints[OldReference2].IsReferencePoint = true;
        }
        else if (newSender.Equals(allNegative))
        {
          // The four best-fit modes call BestFit directly without clearing references first,
          // unlike the axis-only modes below.
          myVisual.myData.samples.BestFit.BestFitAllNegative();
        }
        else if (newSender.Equals(allPositive))
        {
          myVisual.myData.samples.BestFit.BestFitAllPositive();
        }
        else if (newSender.Equals(allAvaregeCenter))
        {
          myVisual.myData.samples.BestFit.BestFitAroundAverage();
        }
        else if (newSender.Equals(allZeroCentered))
        {
          myVisual.myData.samples.BestFit.BestFitAroundZero();
        }
        else if (newSender.Equals(allHorizontalTotal))
        {
          // The axis-only modes clear existing references and let BestFit choose new ones for one
          // axis, using Total, AllPositive or AllNegative.
          myVisual.myData.samples.ReferenceHandler.ClearReferences();
          myVisual.myData.samples.BestFit.BestHorizontalReference(Measurements.Straightness.StraightnessBestReferenceType.Total);
        }
        else if (newSender.Equals(allHorizontalPositive))
        {
          myVisual.myData.samples.ReferenceHandler.ClearReferences();
          myVisual.myData.samples.BestFit.BestHorizontalReference(Measurements.Straightness.StraightnessBestReferenceType.AllPositive);
        }
        else if (newSender.Equals(allHorizontalNegative))
        {
          myVisual.myData.samples.ReferenceHandler.ClearReferences();
          myVisual.myData.samples.BestFit.BestHorizontalReference(Measurements.Straightness.StraightnessBestReferenceType.AllNegative);
        }
        else if (newSender.Equals(allVerticalTotal))
        {
          myVisual.myData.samples.ReferenceHandler.ClearReferences();
          myVisual.myData.samples.BestFit.BestVerticalReferences(Measurements.Straightness.StraightnessBestReferenceType.Total);
        }
        else if (newSender.Equals(allVerticalPositive))
        {
          myVisual.myData.samples.ReferenceHandler.ClearReferences();
          myVisual.myData.samples.BestFit.BestVerticalReferences(Measurements.Straightness.StraightnessBestReferenceType.AllPositive);
        }
        else if (newSender.Equals(allVerticalNegative))
        {
          myVisual.myData.samples.ReferenceHandler.ClearReferences();
          myVisual.myData.samples.BestFit.BestVerticalReferences(Measurements.Straightness.StraightnessBestReferenceType.AllNegative);
        }

        UpdateInfo();
        ReDrawModel();
      }
    }

    /// <summary>
    /// Keeps at least one axis visible. Both boxes on, vertical unchecked: vertical = false ||
    /// !true = false, horizontal = true || !false = true, so only horizontal remains. Unchecking
    /// horizontal as well gives true for both, so both boxes are checked again. ShowSampleWindow is
    /// ignored because it does not affect drawing.
    /// </summary>
    public override void CheckBoxUnChecked(object sender, System.Windows.RoutedEventArgs e)
    {
      CheckBox newSender = (CheckBox)sender;
      if (sender.Equals(ShowSampleWindow))
        return;
      myVisual.ShowVertical = ShowVertical.IsChecked.Value || !ShowHorizontal.IsChecked.Value;
      myVisual.ShowHorizontal = ShowHorizontal.IsChecked.Value || !ShowVertical.IsChecked.Value;

      // Writes the corrected flags back so the boxes show what is drawn.
      ShowVertical.IsChecked = myVisual.ShowVertical;
      ShowHorizontal.IsChecked = myVisual.ShowHorizontal;


      UpdateInfo();
      ReDrawModel();
    }

    /// <summary>
    /// Checking a box cannot leave both axes off, so the flags are copied without correction.
    /// </summary>
    public override void CheckBoxChecked(object sender, System.Windows.RoutedEventArgs e)
    {
      CheckBox newSender = (CheckBox)sender;
      if (sender.Equals(ShowSampleWindow))
        return;

      myVisual.ShowVertical = ShowVertical.IsChecked.Value;
      myVisual.ShowHorizontal = ShowHorizontal.IsChecked.Value;
      UpdateInfo();
      ReDrawModel();
    }
    
    /// <summary>
    /// Redraws first and then refreshes the labels and table; the click handler uses this after it
    /// moves the references.
    /// </summary>
    public override void SetUpModel()
    {
      myVisual.ReDrawModel();
      UpdateInfo();
    }

    /// <summary>
    /// One table row, all preformatted strings; the property names are the binding paths used by
    /// the GridView columns in InitUI.
    /// </summary>
    public class ValueData
    {
      public string Point { get; set; }
      public string REF { get; set; }
      public string D { get; set; }
      public string V { get; set; }
      public string H { get; set; }
    }
    
    /// <summary>
    /// Fills the unit label, ten statistics and one table row per measurement point from the
    /// current samples. Returns early only if the visual has no data.
    /// </summary>
    public override void UpdateInfo()
    {
      Label                  myLabel             = new Label();
      ValueData              myValue             = null;

      if (myVisual.myData == null)
        return;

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

      // Statistics are formatted as small distances, the same unit type as the per-point V and H
      // values.
      InfoText2.Content = myVisual.myData.UnitConverter.ToOutputString(UnitType.SmallDistance, myVisual.myData.samples.Statistics.VerticalMin);
      InfoText3.Content = myVisual.myData.UnitConverter.ToOutputString(UnitType.SmallDistance, myVisual.myData.samples.Statistics.VerticalMax);
      InfoText4.Content = myVisual.myData.UnitConverter.ToOutputString(UnitType.SmallDistance, myVisual.myData.samples.Statistics.VerticalPeakToPeak);
      InfoText5.Content = myVisual.myData.UnitConverter.ToOutputString(UnitType.SmallDistance, myVisual.myData.samples.Statistics.VerticalStandardDeviation);
      InfoText6.Content = myVisual.myData.UnitConverter.ToOutputString(UnitType.SmallDistance, myVisual.myData.samples.Statistics.VerticalRMS);

      InfoText7.Content = myVisual.myData.UnitConverter.ToOutputString(UnitType.SmallDistance, myVisual.myData.samples.Statistics.HorizontalMin);
      InfoText8.Content = myVisual.myData.UnitConverter.ToOutputString(UnitType.SmallDistance, myVisual.myData.samples.Statistics.HorizontalMax);
      InfoText9.Content = myVisual.myData.UnitConverter.ToOutputString(UnitType.SmallDistance, myVisual.myData.samples.Statistics.HorizontalPeakToPeak);
      InfoText10.Content = myVisual.myData.UnitConverter.ToOutputString(UnitType.SmallDistance, myVisual.myData.samples.Statistics.HorizontalStandardDeviation);
      InfoText11.Content = myVisual.myData.UnitConverter.ToOutputString(UnitType.SmallDistance, myVisual.myData.samples.Statistics.HorizontalRMS);

      for (int index = 0; index < myVisual.myData.samples.MeasurementPoints.Count; index++)
      {
        // Points are numbered from 1 for display; the list index is 0-based.
        string Point = (index+1).ToString() ?? "";
        string REF = "";
        if (myVisual.myData.samples.MeasurementPoints[index].IsReferencePoint)
          REF = strings.REF;
        string D = myVisual.myData.UnitConverter.ToOutputString(UnitType.LargeDistance, myVisual.myData.samples.MeasurementPoints[index].Distance) ?? "";
        string V, H;
        // The Raw mode shows the raw readings. All other modes show the values after the current
        // reference or best fit.
        if (allRaw.IsChecked.Value)
        {
          V = myVisual.myData.UnitConverter.ToOutputString(UnitType.SmallDistance, myVisual.myData.samples.MeasurementPoints[index].VerticalRawValue) ?? "";
          H = myVisual.myData.UnitConverter.ToOutputString(UnitType.SmallDistance, myVisual.myData.samples.MeasurementPoints[index].HorizontalRawValue) ?? "";
        }
        else
        {
          V = myVisual.myData.UnitConverter.ToOutputString(UnitType.SmallDistance, myVisual.myData.samples.MeasurementPoints[index].VerticalValue) ?? "";
          H = myVisual.myData.UnitConverter.ToOutputString(UnitType.SmallDistance, myVisual.myData.samples.MeasurementPoints[index].HorizontalValue) ?? "";
        }
        myValue = new ValueData() { Point = Point, REF = REF, D = D, V = V, H = H };
        // Rows already in the table are replaced in place and missing ones are appended. The table
        // is not cleared first, so rows beyond the current point count would stay.
        if (index < myListView[0].Items.Count)
          myListView[0].Items[index] = myValue;
        else
          myListView[0].Items.Add(myValue);
      }

    }

    public override void ResetUI()
    {
    }

    public override void ResetModel()
    {
      myVisual.ResetModel();
    }

    public override void ReDrawModel()
    {
      myVisual.ReDrawModel();
    }

    /// <summary>
    /// Only active in reference mode. The clicked point becomes the newest reference and the
    /// previous newest becomes the second, dropping the older one: with references 2 and 7
    /// (OldReference1 = 2), a click on point 4 leaves 4 and 2. Clicking the point already in
    /// OldReference1 puts the same index in both, so only one point is marked.
    /// </summary>
    public override void ViewPortGridMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      int myRef = -1;
      if (allReference.IsChecked.Value == false)
        return;

      // The cursor is converted to ViewPortGrid coordinates before the hit test; a negative myRef
      // means no point was hit.
      myVisual.GetReferenceOfPosition(this.TranslatePoint(Mouse.GetPosition(this), ViewPortGrid), out myRef);
      if (myRef < 0)
        return;

      OldReference2 = OldReference1;
      OldReference1 = myRef;

      // Every flag is cleared first, so only the two tracked indices stay references.
      for (int i = 0; i < myVisual.myData.samples.MeasurementPoints.Count; i++)
      {
        myVisual.myData.samples.MeasurementPoints[i].IsReferencePoint = false;
      }
      if (OldReference1 > -1)
        myVisual.myData.samples.MeasurementPoints[OldReference1].IsReferencePoint = true;
      if (OldReference2 > -1)
        myVisual.myData.samples.MeasurementPoints[OldReference2].IsReferencePoint = true;

      SetUpModel();
    }

    /// <summary>
    /// Updates and moves the floating value window while the mouse is over the plot. Nothing
    /// happens unless ShowSampleWindow is checked, the visual reports a nearest value, and that
    /// value lies within four origin steps (myHorVerOrigoDX) of the cursor.
    /// </summary>
    public override void ViewPortGridMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
    {
      if (myViewPortCanvas != null)
      {
        Default.LegendColour legend;
        int                 index;
        double              mealValue, mealDistance;
        System.Windows.Point mousePos; 

        if (ShowSampleWindow.IsChecked == true)
        {
          mousePos = Mouse.GetPosition(this);

          if (myVisual.GetDistance(out legend, out index, out mealValue, out mealDistance))
          {
            if (Math.Abs(mealDistance) < 4 * myVisual.myHorVerOrigoDX)
            {
              // Only the vertical and horizontal legends set the line name; for any other legend
              // the label keeps its last text, while the colour still follows the legend.
              switch (legend)
              {
                case Default.LegendColour.Vertical:
                  mySampleWindow.label21.Content = strings.Vertical;
                  break;
                case Default.LegendColour.Horizontal:
                  mySampleWindow.label21.Content = strings.Horizontal;
                  break;
                default:
                  break;
              }
              mySampleWindow.label21.Foreground = Default.GetLegendColour(legend);
              mySampleWindow.label22.Content = (index + 1).ToString() ?? "";
              mySampleWindow.label23.Content = mySampleWindow.label23.Content = myVisual.myData.UnitConverter.ToOutputString(UnitType.SmallDistance, mealValue);


              // The window is placed 10 to the right of and 30 below the cursor. When not
              // maximized, the window's own Left and Top are added as well.
              if (WindowState == System.Windows.WindowState.Maximized)
              {
                mousePos = Mouse.GetPosition(null);
                mySampleWindow.Left = mousePos.X + 10;
                mySampleWindow.Top = mousePos.Y + 30;
              }
              else
              {
                mousePos = Mouse.GetPosition(null);
                mySampleWindow.Left = mousePos.X + this.Left + 10;
                mySampleWindow.Top = mousePos.Y + this.Top + 30;
              }

              // Once visible, the window is not hidden again here; it stays at its last value
              // until the next hit.
              if (mySampleWindow.Visibility != Visibility.Visible)
                mySampleWindow.Visibility = Visibility.Visible;
            }
          }
        }
      }
    }


    /// <summary>
    /// Turns the slider position into a table index by truncation, clamped to 0 and the last index:
    /// 2.7 becomes 2, factor 1.5.
    /// </summary>
    public override void ScaleSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
      int index = (int)e.NewValue;
      if (index < 0)
        index = 0;
      if (index > ScaleFactorTabel.Count() - 1)
        index = ScaleFactorTabel.Count() - 1;
      
      myVisual.ScaleFactor = ScaleFactorTabel[index];
      ReDrawModel();
    }

    /// <summary>
    /// Each wheel notch moves the slider a tenth of its range, clamped to the ends. Wheel down
    /// (negative Delta) raises the value and wheel up lowers it: with range 0 to 11, one notch down
    /// from 0 gives 1.1, index 1, factor 1.2. Setting ScaleSlider.Value lets the slider's change
    /// handler apply the scale.
    /// </summary>
    public override void ViewPortGridMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
    {
      double value = ScaleSlider.Value;
      if (e.Delta < 0)
      {
        value = ScaleSlider.Value + (ScaleSlider.Maximum - ScaleSlider.Minimum) / 10;
        if (value > ScaleSlider.Maximum)
          value = ScaleSlider.Maximum;
      }
      else if (e.Delta > 0)
      {
        value = ScaleSlider.Value - (ScaleSlider.Maximum - ScaleSlider.Minimum) / 10;
        if (value < ScaleSlider.Minimum)
          value = ScaleSlider.Minimum;
      }

      ScaleSlider.Value = value;
    }

    #region Write report
    /// <summary>
    /// Writes a report for the loaded data. StraightnessParser gets the output path, the record and
    /// the template, and its replace method is passed to ExcelParser.readAndReplace, which works on
    /// sourceF; the result of that call is returned.
    /// </summary>
    public override bool GenerateReport(String sourceF, String templatePath)
    {
      EasyLink.Program.Summary.ExcelParser parser = new Program.Summary.ExcelParser(StatusTextBox);
      EasyLink.Program.Summary.Straightness.StraightnessParser straightnessParser = new Program.Summary.Straightness.StraightnessParser();

      ShowMessageToUser(strings.CreatedFile + " " + System.IO.Path.GetFileName(sourceF));
      straightnessParser.SetFilePath(sourceF);
      straightnessParser.SetRecord(myVisual.myData);
      straightnessParser.SetTemplate(templatePath);

      return parser.readAndReplace(straightnessParser.replace, sourceF);
    }

    #endregion
  }
}
