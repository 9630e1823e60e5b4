/*
 * A modal dialog that collects the settings for turning one detector's series in a ValuesAligment
 * into a straightness result. These are the sample index (ChosenLine), a point range (Offset,
 * NrOfPoint) and the axis Distance. ShowMe adds one combo entry per sample and selects the first,
 * which raises SelectionChanged and fills in the full point range. The two LostKeyboardFocus
 * handlers keep start and end between 1 and NrOfPoint, with the end after the start. Convert
 * parses the boxes into the public fields and closes. The caller reads the returned button and
 * then those fields.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using EasyLink.Information;
using Measurements;
using Measurements.Values;
using Measurements.Straightness;

namespace EasyLink.Extra.ConvertXml.FromValue
{
    /// <summary>
    /// Interaction logic for ConvertToStraightnessWindow.xaml
    /// </summary>
    public partial class ConvertToStraightnessWindow : Window
    {
        public enum RESULTBUTTON { CONVERT, CANCEL };
        /// <summary>
        /// Static and shared by all instances; ShowMe resets it to CANCEL before each showing.
        /// </summary>
        private static RESULTBUTTON pressedButton = RESULTBUTTON.CANCEL;

        private Window myP = null;
        private ValuesAligment myData;
        /// <summary>
        /// Index into myData.samples of the chosen detector; it stays -1 until a sample with at
        /// least one point is matched.
        /// </summary>
        public int ChosenLine = -1;
        public int Offset = 0;
        public int NrOfPoint = 0;
        public double Distance = 0;
        public double[] data = null;


        public ConvertToStraightnessWindow()
        {
            InitializeComponent();
            this.Background = new ImageBrush(Directories.GetBackgroundImage());
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            EasyLink.Information.Default.SetPositionCenter(this, myP, true);
        }

        private void ConvertButton_Click(object sender, RoutedEventArgs e)
        {
            pressedButton = ConvertToStraightnessWindow.RESULTBUTTON.CONVERT;
            //
            try
            {
                // An unparseable start or end silently becomes 1, so two bad entries give Offset 0
                // and NrOfPoint 1.
                int startPoint = 1;
                int endPoint = 1;
                try
                {
                    startPoint = int.Parse(StartPointTextBox.Text);
                }
                catch
                {
                }
                try
                {
                    endPoint = int.Parse(EndPointTextBox.Text);
                }
                catch
                {
                }
                String distStr = DistanceAxisTextBox.Text;
                // A comma is accepted as the decimal separator by turning it into a point, which is
                // read as the decimal point whatever the culture.
                distStr = distStr.Replace(',', '.');
                // If this parse fails, control jumps to the catch, Close is skipped, and the
                // dialog stays open.
                Distance = double.Parse(distStr, System.Globalization.CultureInfo.InvariantCulture);
                // Worked example: start 3 and end 10 give Offset 2 (zero-based) and NrOfPoint 8
                // (inclusive count).
                Offset = startPoint - 1;
                NrOfPoint = endPoint - startPoint + 1;
                Close();
            }
            catch (Exception)
            {
                // In the catch, the distance goes back to its unit default and the first sample is
                // selected again; SelectionChanged only fires if the selection actually changes.
                pressedButton = ConvertToStraightnessWindow.RESULTBUTTON.CANCEL;
                MessageBox.ShowMe(strings.ValueToLarge);
                SetUpDefaultValues();
                ConvertComboBox.SelectedIndex = 0;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            pressedButton = ConvertToStraightnessWindow.RESULTBUTTON.CANCEL;
            Close();
        }

        public RESULTBUTTON ShowMe(Window newP, ValuesAligment newData)
        {
            myData = newData;
            myP = newP;
            pressedButton = ConvertToStraightnessWindow.RESULTBUTTON.CANCEL;
            // Must come after myData is assigned, because the defaults depend on its unit system.
            SetUpDefaultValues();
            //
            for (int i = 0; i < myData.samples.Count(); i++)
            {
                // SelectionChanged rebuilds this exact text to find the sample, so both places
                // must format it the same way; samples with equal serial numbers resolve to the
                // first one.
                String comboBoxContent = strings.DetectorSerial + ": " + myData.samples[i].DetectorSerialNumber;
                ConvertComboBox.Items.Add(comboBoxContent);
            }
            // Selecting index 0 raises SelectionChanged, which sets ChosenLine and the range boxes
            // before the dialog appears.
            ConvertComboBox.SelectedIndex = 0;
            this.ShowDialog();
            return pressedButton;
        }

        private void SetUpDefaultValues()
        {
            // The default axis distance is 40 inches in the imperial system and 1000 mm otherwise.
            if (myData.UnitConverter.UnitSystem == UnitConverter.UnitSystems.Imperial)
            {
                DistanceAxisUnitLabel.Content = strings.Inch;
                DistanceAxisTextBox.Text = "40";
            }
            else
            {
                DistanceAxisUnitLabel.Content = strings.Millimetre;
                DistanceAxisTextBox.Text = "1000";
            }
        }

        private void ConvertComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int j;
            ChosenLine = -1;
            // The sample is found by comparing the displayed text, not by the selected index.
            String curValue = (String)ConvertComboBox.SelectedValue;
            //
            for (int i = 0; i < myData.samples.Count(); i++)
            {
                j = -1;
                String comboBoxContent = strings.DetectorSerial + ": " + myData.samples[i].DetectorSerialNumber;
                if (comboBoxContent.Equals(curValue))
                {
                    j = ((StraightnessCalculations)myData.samples[i]).MeasurementPoints.Count;
                }
                // A matched sample with no points is skipped, so ChosenLine stays -1 and the boxes
                // keep their earlier values.
                if (j > 0)
                {
                    NrOfPoint = j;
                    ChosenLine = i;
                    //
                    StartPointTextBox.Text = "1";
                    EndPointTextBox.Text = NrOfPoint.ToString();
                    PointAxisLbael.Content = NrOfPoint.ToString();
                    // With a single point no range can be chosen, so both boxes are disabled.
                    if (NrOfPoint < 2)
                    {
                        StartPointTextBox.IsEnabled = false;
                        EndPointTextBox.IsEnabled = false;
                    }
                    SizeLabel.Content = strings.MeasurementConsistOf + " " + NrOfPoint.ToString() + " " + strings.Point;
                    return;
                }

            }
        }

        /// <summary>
        /// Clamps the start to 1..NrOfPoint-1. If the start is then not below the end, the end is
        /// reset to NrOfPoint. Example: NrOfPoint 10, start "12", end "5" gives start 9; 9 is not
        /// below 5, so the end becomes 10 and the label shows 2.
        /// </summary>
        private void StartPointTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            String s;
            int newStart;
            int newStop;
            int a;
            int b;

            try
            {
                a = int.Parse(StartPointTextBox.Text);
            }
            catch
            {
                a = 1;
            }
            try
            {
                b = int.Parse(EndPointTextBox.Text);
            }
            catch
            {
                b = 1;
            }
            newStart = a;
            newStop = b;
            if (newStart < 1)
            {
                newStart = 1;
            }
            if (newStart > (NrOfPoint - 1)) newStart = NrOfPoint - 1;
            if (!(newStart < newStop))
            {
                newStop = NrOfPoint;
                EndPointTextBox.Text = NrOfPoint.ToString();
            }
            //
            s = (newStop - newStart + 1).ToString();
            // The label shows the inclusive number of points in the range.
            PointAxisLbael.Content = s;
            //
            StartPointTextBox.Text = newStart.ToString();
            // When the start was corrected, focus moves to the other box, so its LostKeyboardFocus
            // check runs too.
            if (newStart != a) EndPointTextBox.Focus();
        }

        /// <summary>
        /// Clamps the end to 2..NrOfPoint and, when needed, pulls the start down to one below the
        /// end. Example: NrOfPoint 10, start 6, end "4" gives end 4 and start 3, and the label
        /// shows 2.
        /// </summary>
        private void EndPointTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            String s;
            int newStart;
            int newStop;
            int a;
            int b;

            try
            {
                a = int.Parse(StartPointTextBox.Text);
            }
            catch
            {
                a = 1;
            }
            try
            {
                b = int.Parse(EndPointTextBox.Text);
            }
            catch
            {
                b = 1;
            }
            newStart = a;
            newStop = b;
            if (newStop < 2)
            {
                newStop = 2;
            }
            if (newStop > NrOfPoint) newStop = NrOfPoint;
            // When the end is not after the start, the start is moved to one before the end.
            if (!(newStop > newStart))
            {
                newStart = newStop - 1;
                StartPointTextBox.Text = newStart.ToString();
            }
            //
            s = (newStop - newStart + 1).ToString();
            PointAxisLbael.Content = s;
            //
            EndPointTextBox.Text = newStop.ToString();
            // When the end was corrected, focus moves to the start box so that its check runs as
            // well.
            if (newStop != b) StartPointTextBox.Focus();
        }
    }
}
