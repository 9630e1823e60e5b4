/*
 * Dialog that lets the user pick one detector line, vertical or horizontal, from a ValuesAligment,
 * choose a grid shape whose two sides multiply to that line's point count, and enter X and Y
 * distances. ShowMe must be called to open it: it stores the data, fills the line list and blocks
 * in ShowDialog until Convert or Cancel closes the window, then returns the result. Picking a line
 * rebuilds the size list, and picking a size enables Convert. The caller reads the public fields
 * once ShowMe returns.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Measurements.Values;
using EasyLink.Information;

namespace EasyLink.Extra.ConvertXml.FromValue
{
    /// <summary>
    /// Interaction logic for ConvertToFlatnessWindow.xaml
    /// </summary>
    public partial class ConvertToFlatnessWindow : Window
    {
        public enum RESULTBUTTON

        {
            CONVERT,
            CANCEL
        }
        /// <summary>
        /// Static, so every instance shares it; ShowMe resets it to CANCEL, so closing from the
        /// title bar also reports CANCEL.
        /// </summary>
        private static RESULTBUTTON pressedButton = ConvertToFlatnessWindow.RESULTBUTTON.CANCEL;
        private ValuesAligment myData;
        private Window myP = null;
        /// <summary>
        /// Fields filled by the selection handlers and ConvertButton_Click for the caller to read
        /// after a CONVERT result.
        /// </summary>
        public int NrOfPoint = 0;
        /// <summary>
        /// Index into myData.samples of the matched line, or -1 while no entry matches.
        /// </summary>
        public int ChosenLine = -1;
        /// <summary>
        /// Set to 0 for the vertical values and 1 for the horizontal values.
        /// </summary>
        public int ChosenDirection = -1; //Horizontal or vertical
        public int Offset = 0;
        /// <summary>
        /// Grid sides taken from the chosen "XxY" entry; each is at least 2 once Convert is
        /// enabled.
        /// </summary>
        public int XPoint = 0;
        public int YPoint = 0;
        /// <summary>
        /// Parsed distances, in the unit shown on the axis labels (inch or millimetre).
        /// </summary>
        public double XDistance = 0.0;
        public double YDistance = 0.0;

        public ConvertToFlatnessWindow()
        {
            InitializeComponent();
            this.Background = new ImageBrush(Directories.GetBackgroundImage());
        }
        public void SetPosition()
        {
            Default.SetPositionCenter(this, myP, true);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetPosition();
        }
        private void ConvertButton_Click(object sender, RoutedEventArgs e)

        {
            pressedButton = RESULTBUTTON.CONVERT;
            ConvertButton.IsEnabled = false;
            // The size label is reset before parsing, so it shows unknown on both success and
            // failure.
            SizeLabel.Content = strings.MeasurementConsistOf + " " + strings.Unknown;
            try
            {
               // Commas become dots and the dot is read as the decimal point whatever the culture,
               // so "12,5" and "12.5" both read as 12.5.
               XDistance = 
                System.Double.Parse(DistanceXAxisTextBox.Text.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
               // If either parse fails, the catch runs and the window stays open.
               YDistance = System.Double.Parse(DistanceYAxisTextBox.Text.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                this.Close();
            }
            catch (Exception)
            {
                // The result falls back to CANCEL and the defaults return; setting index 0 reruns
                // the line handler only if the index actually changes.
                pressedButton = RESULTBUTTON.CANCEL;
                EasyLink.Extra.MessageBox.ShowMe(strings.ValueToLarge, "");
                SetUpDefaultValues();
                ConvertComboBox.SelectedIndex = 0;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            pressedButton = RESULTBUTTON.CANCEL;
            this.Close();
        }

        /// <summary>
        /// myData and myP must be set first, since SetPosition and SetUpDefaultValues read them.
        /// </summary>
        public RESULTBUTTON ShowMe(Window newP, ValuesAligment newData)
        {
            this.myData = newData;
            this.myP = newP;
            SetPosition();
            pressedButton = RESULTBUTTON.CANCEL;
            SetUpDefaultValues();
            //Fill selection
            string itemText = "";
            // Two entries per sample, vertical then horizontal; the line handler matches them by
            // this same text rather than by position.
            for (int i = 0; i < myData.samples.Count; i++)
            {
                itemText = strings.DetectorSerial + ": " + myData.samples[i].DetectorSerialNumber + " " + strings.Vertical;
                ConvertComboBox.Items.Add(itemText);
                itemText = strings.DetectorSerial + ": " + myData.samples[i].DetectorSerialNumber + " " + strings.Horizontal;
                ConvertComboBox.Items.Add(itemText);
            }
            // Selecting the first entry fires ConvertComboBox_SelectionChanged, which fills the
            // size list before the dialog appears.
            ConvertComboBox.SelectedIndex = 0;
            // Blocks until a button handler calls Close.
            this.ShowDialog();
            return pressedButton;
        }
        private void SetUpDefaultValues()
        {
            // Imperial units give inch labels and a default of 40; any other system gives
            // millimetres and 1000.
            if (myData.UnitConverter.UnitSystem == Measurements.UnitConverter.UnitSystems.Imperial)
            {
                DistanceXAxisUnitLabel.Content = strings.Inch;
                DistanceYAxisUnitLabel.Content = strings.Inch;
                DistanceXAxisTextBox.Text = "40";
                DistanceYAxisTextBox.Text = "40";
                
            }
            else
            {
                DistanceXAxisUnitLabel.Content = strings.Millimetre;
                DistanceYAxisUnitLabel.Content = strings.Millimetre;
                DistanceXAxisTextBox.Text = "1000";
                DistanceYAxisTextBox.Text = "1000";
                
            }
        }
        private void ConvertComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int  direction = 0;
            int  pointCount = 0;
            string  itemText = "";
            string  s = (string)ConvertComboBox.SelectedValue;
            // Cleared first, so ChosenLine stays -1 when the selected text matches no sample.
            ChosenLine = -1;
            for (int  i = 0; i < myData.samples.Count; i++)
            {
                // Reset for each sample, so only a sample whose text matches updates the shared
                // fields.
                pointCount = -1;
                itemText = strings.DetectorSerial + ": " + myData.samples[ i].DetectorSerialNumber + " " + strings.Vertical;
                if (itemText.Equals(s))
                {
                    direction = 0;
                    pointCount = myData.samples[ i].MeasurementPoints.VerticalValues.Count();
                }
                itemText = strings.DetectorSerial + ": " + myData.samples[ i].DetectorSerialNumber + " " + strings.Horizontal;
                if (itemText.Equals(s))
                {
                    direction = 1;
                    pointCount = myData.samples[ i].MeasurementPoints.HorizontalValues.Count();
                }
                if (pointCount > -1)
                {
                    NrOfPoint = pointCount;
                    ChosenLine = i;
                    ChosenDirection = direction;
                    SizeLabel.Content =  strings.MeasurementConsistOf + " " + pointCount.ToString() + " " + strings.Point;
                    SizeSelectionComboBox.Items.Clear();
                    //ComboBoxes
                    for (int  j = 2; j < pointCount; j++)
                    {
                        for (int  k = 2; k < pointCount; k++)
                        {
                            if ((j * k) == pointCount)
                            {
                                SizeSelectionComboBox.Items.Add(j.ToString() + "x" + k.ToString());
                            }
                        }
                    }
                    // Adds k x j only when that text is not yet in the list.
                    for (int  j = 2; j < pointCount; j++)
                    {
                        for (int  k = 2; k < pointCount; k++)
                        {
                            if ((k * j) == pointCount)
                            {
                                bool  FinnsRedan = true;
                                itemText = k.ToString() + "x" + j.ToString();
                                for (int  l = 0; l < SizeSelectionComboBox.Items.Count; l++)
                                {
                                    string  s1 = "";
                                    s1 = (string)SizeSelectionComboBox.Items.GetItemAt(l);
                                    if (s1.Equals(itemText))
                                    {
                                        FinnsRedan = false;
                                    }
                                }
                                if (FinnsRedan)
                                {
                                    SizeSelectionComboBox.Items.Add(k.ToString() + "x" + j.ToString());
                                }
                            }
                        }
                    }
                }
                // A count with no such pair, for example 7 or anything below 4, disables Convert
                // and stops checking the remaining samples.
                if (pointCount > -1 && SizeSelectionComboBox.Items.Count < 1)
                {
                    ConvertButton.IsEnabled = false;
                    SizeLabel.Content =  strings.MeasurementConsistOf + " " + strings.Unknown;
                    EasyLink.Extra.MessageBox.ShowMe(strings.InvalidPointsInMeasurement, "");
                    return;
                    //Ingen CB är tillgänglig och konvertering går inte att göra.
                }
                else if (pointCount > -1)
                {
                    SizeSelectionComboBox.SelectedIndex = 0;
                }

            }
        }

        private void SizeSelectionComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int x = 0, y = 0;
            string  s = "";
            string []  SS2 = null;
            // Disabled first, so any entry that fails the checks below leaves Convert off.
            ConvertButton.IsEnabled = false;
            s = (string)SizeSelectionComboBox.SelectedItem;
            if (s == null)
                s = "";
            if (s.Length < 1)
            {
                ConvertButton.IsEnabled = false;
            }
            else
            {
                // "3x4" splits into "3" and "4"; any other shape leaves the button disabled.
                SS2 = s.Split(new char[]  { 'x' }, System.StringSplitOptions.RemoveEmptyEntries);
                if (SS2.Length == 2)
                {
                    x = 0; y = 0;
                    try
                    {
                        x = System.Int32.Parse(SS2[0].Trim());
                        y = System.Int32.Parse(SS2[1].Trim());
                    }
                    catch { }
                    // Both sides must be at least 2 before the grid size is stored and Convert is
                    // enabled.
                    if (x >= 2 && y >= 2)
                    {
                        XPoint = x;
                        YPoint = y;
                        PointXAxisLabel.Content = x.ToString() ??
"";
                        PointYAxisLabel.Content = y.ToString() ??
"";
                        ConvertButton.IsEnabled = true;
                    }
                }
            }
        }
    }
}
