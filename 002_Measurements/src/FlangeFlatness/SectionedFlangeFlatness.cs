/*
 * Splits a flange's measurement points into consecutive sections and keeps track of which points
 * have been measured. It can then splice the sections into one seamless data set for flatness
 * calculation. The constructor builds one FlangeSection per configured section, numbering points
 * on from the end of the previous section and subscribing to every point's measured and cleared
 * events. The point list and the measured-point list are shared state kept current by those event
 * handlers. GetValueFromPoint averages the two readings of a seam point that appears in adjacent
 * sections, and ConvertToUnsectionedFlange hands this object to a splicer and records whether the
 * splicing succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Measurements.FlangeFlatness
{
    public class SectionedFlangeFlatness
    {
        /// <summary>
        /// Every point of every section, in section order as the constructors append them;
        /// UpdateDiameters walks this list.
        /// </summary>
        List<FlangePoint> _points;
        /// <summary>
        /// Points in the order their PointMeasured event fired. It shrinks when a point raises
        /// PointCleared.
        /// </summary>
        List<FlangePoint> _measuredPoints;
        List<FlangeSection> _sections;
        /// <summary>
        /// Replaced by UpdateDiameters, so later GetValueFromPoint calls use that config's
        /// OverlapNumber and PointsPerCircle.
        /// </summary>
        FlangeConfig _sectConfig;

        Flatness.ReferencePlane<FlangePoint> _globalReferenceHandler;
        /// <summary>
        /// Stays false until ConvertToUnsectionedFlange completes a call to PerformSplicing.
        /// </summary>
        bool _splicingPerformed = false;
        
        /// <summary>
        /// Constructor that will initialize the sections of points from previously obtained section data
        /// </summary>
        /// <param name="sectConfig">The configuration of how the flange is split up.</param>
        /// <param name="sections">The sections data that has already been configured, measured, and perhaps loaded from a file.</param>
        public SectionedFlangeFlatness(FlangeConfig sectConfig, List<FlangeSection> sections) : this(sectConfig)
        {
            // The chained constructor has already built fresh sections from the config, so they
            // are removed here and only the supplied sections remain in _sections.
            _sections.Clear();
            foreach (FlangeSection section in sections)
            {
                _sections.Add(section);
                foreach (FlangePoint point in section.Points)
                {
                    _points.Add(point);
                    // Subscribing here keeps _measuredPoints in step when points of loaded
                    // sections are later measured or cleared.
                    point.PointMeasured += new EventHandler(OnPointMeasured);
                    point.PointCleared += new EventHandler(OnPointCleared);
                }
            }
        }
        
        /// <summary>
        /// Reports true until a splice has run, after which it holds the splicer's SplicingIsGood
        /// result.
        /// </summary>
        bool _splicingIsOK = true;
        public SectionedFlangeFlatness(FlangeConfig sectConfig)
        {
            // Both counts must be at least 1, otherwise there would be nothing to build or splice;
            // a plain Exception is thrown before any field is set.
            if (sectConfig.CircleCount < 1)
            {
                throw new Exception("No circles configured");
            }
            if (sectConfig.NumberOfSections < 1)
            {
                throw new Exception("No sections configured");
            }
            _sectConfig = sectConfig;

            //create the global reference plane handler
            _globalReferenceHandler = new Flatness.ReferencePlane<FlangePoint>();
            _globalReferenceHandler.SetArbitraryPlaneMode();

            //create the sections
            _sections = new List<FlangeSection>(sectConfig.NumberOfSections);
            // Capacity is only a size hint: PointsPerCircle times CircleCount, for example 12
            // points on 2 circles reserves 24 slots.
            _points = new List<FlangePoint>(sectConfig.PointsPerCircle * sectConfig.CircleCount);
            _measuredPoints = new List<FlangePoint>(sectConfig.PointsPerCircle * sectConfig.CircleCount);
            int sectionStartPoint;
            for (int i = 0; i < sectConfig.NumberOfSections; i++)
            {
                // Each section gets its own plane handler in arbitrary-plane mode, so its
                // reference plane is fitted independently of the other sections.
                Flatness.ReferencePlane<FlangePoint> refPlaneHandler = new Flatness.ReferencePlane<FlangePoint>();
                refPlaneHandler.SetArbitraryPlaneMode();
                // The first section starts at point 1, and every later one starts just after the
                // previous section's end. If section 1 ends at index 13, section 2 starts at 14,
                // so indices run on without gaps across sections.
                if (i == 0)
                {
                    sectionStartPoint = 1;
                }
                else
                {
                    sectionStartPoint = _sections[i - 1].SectionEndPointIndex + 1;
                }
                // Section numbers are 1-based (i + 1), matching the point numbering.
                FlangeSection section = new FlangeSection(i + 1, refPlaneHandler, sectConfig, sectionStartPoint);
                _sections.Add(section);
                foreach (FlangePoint point in section.Points)
                {
                    _points.Add(point);
                    point.PointMeasured += new EventHandler(OnPointMeasured);
                    point.PointCleared += new EventHandler(OnPointCleared);
                }
            }
        }

        void OnPointCleared(object sender, EventArgs e)
        {
            // The sender is cast directly, so these handlers expect to be raised only by
            // FlangePoint instances.
            FlangePoint point = (FlangePoint)sender;
            // List.Remove takes out only the first matching entry and does nothing if the point
            // was never recorded as measured.
            _measuredPoints.Remove(point);
        }

        void OnPointMeasured(object sender, EventArgs e)
        {
            FlangePoint point = (FlangePoint)sender;
            // No duplicate check is made, so a point measured twice without a clear in between
            // appears twice.
            _measuredPoints.Add(point);
        }

        /// <summary>
        /// Updates the diameters of all the flange points and recalculates their angles and position vectors.
        /// </summary>
        /// <param name="config"></param>
        public void UpdateDiameters(FlangeConfig config)
        {
            // Stores the new config before repositioning, so the seam logic in GetValueFromPoint
            // also switches to it.
            _sectConfig = config;
            foreach (FlangePoint point in _points)
            {
                // config.Circles holds diameters indexed by point.id; halving gives the radius the
                // position is built from.
                double r = config.Circles[point.id] / 2.0;
                double angle = point.Angle;
                // Angle is in degrees and is converted to radians. For a diameter of 200 and an
                // angle of 90, r is 100 and the position is about (0, 100).
                Utilities.Calculations.PointD pos = new Utilities.Calculations.PointD(
                    r * Math.Cos(angle * Math.PI / 180.0),              //X
                    r * Math.Sin(angle * Math.PI / 180));               //Y
                
                point.SetPosition(pos);
            }
        }

        /// <summary>
        /// Every section is searched for the requested circle and point. A point found once is
        /// returned as is. A seam point found in two sections is returned as the mean of both
        /// readings. If no section holds it, ArgumentOutOfRangeException is thrown.
        /// </summary>
        public double GetValueFromPoint(int circle, int point)
        {
            double firstVal = double.NaN, secondVal = double.NaN;
            //start searching through the sections an retrieve the values
            foreach (FlangeSection section in _sections)
            {
                // GetPoint is expected to throw for a point a section does not hold; the empty
                // catch turns that into "not found here", so any exception it raises is ignored.
                try
                {
                    double v = section.GetPoint(circle, point).Value;
                    // A point whose stored value is NaN leaves firstVal unset, so the next
                    // section's match is taken as the first value instead.
                    if (double.IsNaN(firstVal))
                    {
                        firstVal = v;
                        // For a low index within the overlap, the matching reading in the next
                        // section lies one circle further on. With OverlapNumber 2 and
                        // PointsPerCircle 12, a request for point 2 searches later sections for
                        // point 14.
                        if (point <= _sectConfig.OverlapNumber)
                        {
                            //this is an overlapping point.  The second must be on the next section, not the first.
                            point += _sectConfig.PointsPerCircle;
                        }
                    }
                    else
                    {
                        // Each later match overwrites secondVal, so the value kept is from the
                        // last section that holds the point.
                        secondVal = v;
                    }
                }
                catch
                {
                    //this section does not contain the point that was requested
                }
            }

            // Both values present means a seam point. For example, readings 15.0 and 15.2 average
            // to 15.1.
            if (!(double.IsNaN(firstVal) || double.IsNaN(secondVal)))
            {
                //this point is splice-able (there was two points on the seam to retrieve)
                return (firstVal + secondVal) / 2.0;
            }
            else if (!double.IsNaN(firstVal))
            {
                //this point is not splice-able and only one value was found (not on a seam)
                return firstVal;
            }

            throw new ArgumentOutOfRangeException("The point index is out of range.");
        }

        public List<FlangeSection> Sections
        {
            get { return _sections; }
        }
        public FlangeConfig sectConfig
        {
            get { return _sectConfig; }
        }
        public bool SplicingPerformed
        {
            get { return _splicingPerformed; }
        }

        /// <summary>
        /// Gets and sets the reference planes by using a list containing the coefficients of the reference planes.
        /// One array of coefficients for each section in order.  The length of the list must equal the number of 
        /// sections.
        /// </summary>
        public List<double[]> ReferencePlaneCoefficients
        {
            get 
            {
                // One coefficient array is returned per section, in the same order as Sections.
                List<double[]> coefLists = new List<double[]>(_sectConfig.NumberOfSections);
                foreach (FlangeSection section in _sections)
                {
                    coefLists.Add(section.ReferencePlaneCoefficients);
                }
                return coefLists; 
            }
            set 
            {
                // The count must match exactly; a shorter or longer list throws before any section
                // is changed.
                if (value.Count != _sectConfig.NumberOfSections)
                {
                    throw new ArgumentException("The number of list elements must exactly equal the number of sections.");
                }
                // The loop bound comes from the config, so _sections must hold at least
                // NumberOfSections entries; element i goes to section i.
                for (int i = 0; i < _sectConfig.NumberOfSections; i++)
                {
                    _sections[i].ReferencePlaneCoefficients = value[i];
                }
            }
        }

        /// <summary>
        /// Splices the seams of the various sections together, shifting the sections up and down to account
        /// for the relative heights of the seam points.  Returns a FlangeFlatness object composed of the seamless
        /// data.  The flatness can then be calculated on the new data set.
        /// </summary>
        /// <returns></returns>
        public FlangeFlatness ConvertToUnsectionedFlange()
        {
            // A new splicer is created on every call, so no splice state carries over between
            // calls.
            SectionSplicerNew splicer = new SectionSplicerNew();
            FlangeFlatness result = splicer.PerformSplicing(this);
            // The flags are set only after PerformSplicing returns. If it throws,
            // SplicingPerformed and SplicingIsOK keep their previous values.
            _splicingPerformed = true;
            _splicingIsOK = splicer.SplicingIsGood;
            // The same SplicingIsGood result is copied onto the returned FlangeFlatness, so it
            // travels with the spliced data.
            result.SplicingOK = splicer.SplicingIsGood;

            return result;
        }

        public bool SplicingIsOK
        {
            get { return _splicingIsOK; }
        }

        #region Sample Data Methods
        /// <summary>
        /// Clears the given list and fills it with four sections built from fixed readings, then
        /// returns the same list instance. Start points chain from each previous section's end, as
        /// in the constructor.
        /// </summary>
        private static List<FlangeSection> PopulateSectionsSimulated(List<FlangeSection> sections, FlangeConfig config)
        {
            sections.Clear();
            double[] ValuesFromFileLL =
            { //Lower Left data
                13.9189, 15.4786, 
                14.0013, 15.5695, 
                14.0947, 15.6724, 
                14.197, 15.7853, 
                14.3062, 15.9057, 
                14.4201, 16.0313, 
                14.5364, 16.1596, 
                14.6526, 16.2878, 
                14.7665, 16.4134, 
                14.8758, 16.5338, 
                14.9781, 16.6467, 
                15.0714, 16.7496, 
                0.0, 16.8405
            };

            // Unlike the constructor, this builds its plane handler without calling
            // SetArbitraryPlaneMode and does not subscribe to point events.
            FlangeSection section1 = new FlangeSection(1, new Flatness.ReferencePlane<FlangePoint>(), config, 1);
            
            int index = 0;
            // Readings are assigned in PointsRaw order, one array entry per point. The array must
            // hold at least as many values as the section has points, or indexing throws
            // IndexOutOfRangeException.
            foreach (FlangePoint point in section1.PointsRaw)
            {
                // Each point gets a new MeasurementRecord, and only its ValueY is filled in.
                point.Record = new MeasurementRecord();
                    point.Record.ValueY = ValuesFromFileLL[index++];
            }

            double[] ValuesFromFileML =
            { //Upper Left data
                15.1832, 16.7564,
                15.2481, 16.828,
                15.3215, 16.909,
                15.4021, 16.9978,
                15.4881, 17.0926,
                15.5777, 17.1915,
                15.6692, 17.2924,
                15.7608, 17.3934,
                15.8504, 17.4923,
                15.9364, 17.5871,
                16.017, 17.6759,
                16.0904, 17.7569,
                0.0 , 17.8285
            };

            // Starting one past section 1's end keeps the point indices continuous into this
            // section.
            FlangeSection section2 = new FlangeSection(2, new Flatness.ReferencePlane<FlangePoint>(), config, section1.SectionEndPointIndex + 1);
            index = 0;
            foreach (FlangePoint point in section2.PointsRaw)
            {
                point.Record = new MeasurementRecord();
                    point.Record.ValueY = ValuesFromFileML[index++];
            }

            double[] ValuesFromFileMR =
            { //Lower Right data
                15.5903 , 17.2398, 
                15.5561, 17.2021, 
                15.5174, 17.1594, 
                15.475, 17.1126, 
                15.4297, 17.0627, 
                15.3824, 17.0106, 
                15.3342, 16.9574, 
                15.286, 16.9042, 
                15.2388, 16.8522, 
                15.1935, 16.8022, 
                15.1511, 16.7554, 
                15.1124, 16.7127, 
                0.0, 16.6751
            };

             // Section 3 continues the numbering from section 2 and reads its values the same way.
             FlangeSection section3 = new FlangeSection(3, new Flatness.ReferencePlane<FlangePoint>(), config, section2.SectionEndPointIndex + 1);
            index = 0;
            foreach (FlangePoint point in section3.PointsRaw)
            {
                point.Record = new MeasurementRecord();
                    point.Record.ValueY = ValuesFromFileMR[index++];
            }
            double[] ValuesFromFileUR =
            { //Upper Right data
                16.1095 , 17.7635, 
                16.0696 , 17.7194, 
                16.0243, 17.6695 , 
                15.9747, 17.6148, 
                15.9217, 17.5564 , 
                15.8665, 17.4955, 
                15.8101, 17.4333 , 
                15.7537, 17.3711, 
                15.6985, 17.3102 , 
                15.6456, 17.2518, 
                15.5959 , 17.1971, 
                15.5507, 17.1472, 
                0.0, 17.1031
            };

            // Section 4 continues from section 3, so the four sections together cover one unbroken
            // range of indices.
            FlangeSection section4 = new FlangeSection(4, new Flatness.ReferencePlane<FlangePoint>(), config, section3.SectionEndPointIndex + 1);
            index = 0;
            foreach (FlangePoint point in section4.PointsRaw)
            {
                point.Record = new MeasurementRecord();
                    point.Record.ValueY = ValuesFromFileUR[index++];
            }
            // Sections are added in numbering order, which the coefficient property and the
            // splicing rely on for index-to-section matching.
            sections.Add(section1);
            sections.Add(section2);
            sections.Add(section3);
            sections.Add(section4);
            return sections;
        }

        /// <summary>
        /// Same construction as the method above, with a different fixed set of readings per
        /// section; each array must cover that section's PointsRaw count.
        /// </summary>
        private static List<FlangeSection> PopulateSectionsFloorFlange(List<FlangeSection> sections, FlangeConfig config)
        {
            sections.Clear();
            double[] ValuesFromFileLL =
            { //Lower Left data
                2.3556,
2.5061,
2.5193,
2.684,
2.1711,
2.8968,
1.8047,
2.1719,
0.1346,
0.6189,
0.0748,
0.698,
1.1316,
1.1496,
1.2707,
1.1576,
1.6358,
1.7073,
1.7536,
2.1413,
1.5279,
1.1728,
0.7236,
1.5638,
0.3417,
0.5359,
0.8077,
0.8078
            };

            // The first section starts at point 1, as in the constructor.
            FlangeSection section1 = new FlangeSection(1, new Flatness.ReferencePlane<FlangePoint>(), config, 1);
            
            int index = 0;
            foreach (FlangePoint point in section1.PointsRaw)
            {
                point.Record = new MeasurementRecord();
                    point.Record.ValueY = ValuesFromFileLL[index++];
            }

            double[] ValuesFromFileML =
            { //Upper Left data
                2.3786,
3.039,
1.4412,
1.3839,
1.3255,
1.0444,
0.6063,
-0.1631,
-0.6594,
-1.8226,
-1.8484,
-2.8206,
-2.0501,
-3.5369,
-1.7824,
-3.8152,
-1.0082,
-3.0352,
-0.3042,
-2.2427,
0.2212,
-0.8815,
1.5156,
1.0055,
3.1309,
2.3167,
3.9669,
2.955
            };

            // Start index follows on from section 1's last point.
            FlangeSection section2 = new FlangeSection(2, new Flatness.ReferencePlane<FlangePoint>(), config, section1.SectionEndPointIndex + 1);
            index = 0;
            foreach (FlangePoint point in section2.PointsRaw)
            {
                point.Record = new MeasurementRecord();
                    point.Record.ValueY = ValuesFromFileML[index++];
            }

            double[] ValuesFromFileMR =
            { //Lower Right data
                1.4338,
1.4933,
2.6545,
2.5442,
3.1328,
2.7554,
3.723,
3.2098,
2.3039,
1.823,
0.6001,
1.0021,
-0.1807,
0.9686,
-0.2146,
0.8089,
-0.5443,
0.1982,
-1.6492,
-1.0875,
-2.703,
-2.4049,
-3.008,
-2.7143,
-2.2501,
-1.6831,
-2.1822,
-2.2828
            };

             // Start index follows on from section 2's last point.
             FlangeSection section3 = new FlangeSection(3, new Flatness.ReferencePlane<FlangePoint>(), config, section2.SectionEndPointIndex + 1);
            index = 0;
            foreach (FlangePoint point in section3.PointsRaw)
            {
                point.Record = new MeasurementRecord();
                    point.Record.ValueY = ValuesFromFileMR[index++];
            }
            double[] ValuesFromFileUR =
            { //Upper Right data
                -2.453,
-2.345,
-1.5656,
-1.1434,
-1.5064,
-1.7328,
-2.0785,
-2.6321,
-2.6668,
-3.1601,
-2.2373,
-2.6001,
-1.9773,
-2.4128,
-1.7877,
-2.1319,
-2.6235,
-2.8929,
-2.4102,
-2.3723,
-0.9863,
-1.3128,
0.2021,
0.126,
0.4259,
0.3958,
0.2315,
0.7432
            };

            // Start index follows on from section 3's last point.
            FlangeSection section4 = new FlangeSection(4, new Flatness.ReferencePlane<FlangePoint>(), config, section3.SectionEndPointIndex + 1);
            index = 0;
            foreach (FlangePoint point in section4.PointsRaw)
            {
                point.Record = new MeasurementRecord();
                    point.Record.ValueY = ValuesFromFileUR[index++];
            }
            // The list is returned in section order 1 to 4.
            sections.Add(section1);
            sections.Add(section2);
            sections.Add(section3);
            sections.Add(section4);
            return sections;
        }

        /// <summary>
        /// Builds the same four chained sections from fixed readings, with fewer values per section
        /// than the previous method.
        /// </summary>
        private static List<FlangeSection> PopulateSectionsFloorFlange1circle(List<FlangeSection> sections, FlangeConfig config)
        {
            sections.Clear();
            double[] ValuesFromFileLL =
            { //Lower Left data
                2.5061,
2.684,
2.8968,
2.1719,
0.6189,
0.698,
1.1496,
1.1576,
1.7073,
2.1413,
1.1728,
1.5638,
0.5359,
0.8078
            };

            // Numbering begins at 1 for the first section.
            FlangeSection section1 = new FlangeSection(1, new Flatness.ReferencePlane<FlangePoint>(), config, 1);
            
            int index = 0;
            foreach (FlangePoint point in section1.PointsRaw)
            {
                point.Record = new MeasurementRecord();
                    point.Record.ValueY = ValuesFromFileLL[index++];
            }

            double[] ValuesFromFileML =
            { //Upper Left data
                3.039,
1.3839,
1.0444,
-0.1631,
-1.8226,
-2.8206,
-3.5369,
-3.8152,
-3.0352,
-2.2427,
-0.8815,
1.0055,
2.3167,
2.955
            };

            // Chained from section 1's end index.
            FlangeSection section2 = new FlangeSection(2, new Flatness.ReferencePlane<FlangePoint>(), config, section1.SectionEndPointIndex + 1);
            index = 0;
            foreach (FlangePoint point in section2.PointsRaw)
            {
                point.Record = new MeasurementRecord();
                    point.Record.ValueY = ValuesFromFileML[index++];
            }

            double[] ValuesFromFileMR =
            { //Lower Right data
                1.4933,
2.5442,
2.7554,
3.2098,
1.823,
1.0021,
0.9686,
0.8089,
0.1982,
-1.0875,
-2.4049,
-2.7143,
-1.6831,
-2.2828
            };

             // Chained from section 2's end index.
             FlangeSection section3 = new FlangeSection(3, new Flatness.ReferencePlane<FlangePoint>(), config, section2.SectionEndPointIndex + 1);
            index = 0;
            foreach (FlangePoint point in section3.PointsRaw)
            {
                point.Record = new MeasurementRecord();
                    point.Record.ValueY = ValuesFromFileMR[index++];
            }
            double[] ValuesFromFileUR =
            { //Upper Right data
                -2.345,
-1.1434,
-1.7328,
-2.6321,
-3.1601,
-2.6001,
-2.4128,
-2.1319,
-2.8929,
-2.3723,
-1.3128,
0.126,
0.3958,
0.7432
            };

            // Chained from section 3's end index.
            FlangeSection section4 = new FlangeSection(4, new Flatness.ReferencePlane<FlangePoint>(), config, section3.SectionEndPointIndex + 1);
            index = 0;
            foreach (FlangePoint point in section4.PointsRaw)
            {
                point.Record = new MeasurementRecord();
                    point.Record.ValueY = ValuesFromFileUR[index++];
            }
            // Sections are appended in numbering order before the list is returned.
            sections.Add(section1);
            sections.Add(section2);
            sections.Add(section3);
            sections.Add(section4);
            return sections;
        }
        #endregion
    }
}
