/*
 * Models a flatness measurement as a list of sections of grid points. ReferenceHandler,
 * PointsArray, Points, MeasuredPoints, MeasuredValues and SetPoint all forward to the first
 * section. Both constructors add one section, so Sections[0] exists until the Sections setter
 * replaces the list; an empty list makes those members throw. Temperature and DetectorSerial take
 * one reading per section and return the distinct values, sorted. After loading, SetupAfterLoad
 * gives every point its grid indices and the section's handlers, works out each section's extent,
 * and turns the stored Reference text into reference points or a best-fit mode.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Xml.Serialization;

using YAXLibCE;
namespace Measurements.Flatness
{
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.PublicPropertiesOnly)]
    [YAXSerializeAs("flatness")]
    public class Flatness : Measurement, IFlatnessPoints<FlatnessPoint>
    {
        #region Variables
        private List<FlatnessSection> _sections = new List<FlatnessSection>();
        #endregion

        [YAXSerializableField]
        [YAXElementFor("header")]
        [YAXSerializeAs("file_format_version")]
        public override string FileFormatVersion
        {
            get
            {
                // Appends this type's own level to the base version; for example, a base value of
                // "2" gives "2.1.0".
                return base.FileFormatVersion + ".1.0";
            }
        }

        #region Properties

        [YAXSerializableField]
        [YAXSerializeAs("sections")]
        public List<FlatnessSection> Sections 
        { 
            get { return _sections; }
            // Replaces the whole list, so the section added by a constructor is dropped and
            // Sections[0] becomes the first element of the new list.
            set { _sections = value; }
        }
#endregion

        bool _origoIsBottomLeft;
        /// <summary>
        /// With YAXErrorIfMissed set to Ignore, a file that lacks origo_is_bottom_left still loads
        /// without error.
        /// </summary>
        [YAXSerializableField]
        [YAXSerializeAs("origo_is_bottom_left")]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public bool OrigoIsBottomLeft
        {
            get { return _origoIsBottomLeft; }
            set { _origoIsBottomLeft = value; }
        }
        

        #region Templated referencing
        
        /// <summary>
        /// Reference handler containing reference system informations
        /// </summary>
        public ReferencePlane<FlatnessPoint> ReferenceHandler
        {
            get { return Sections[0].ReferenceHandler; }
        }

        /// <summary>
        /// Points of the first section
        /// </summary>
        public FlatnessPoint[,] PointsArray
        {
            get { return Sections[0].PointsArray; }
        }

        #endregion

        #region Inits

        public Flatness()
        {
            FlatnessSection sec = new FlatnessSection();
            // Adding an empty section here gives every member that forwards to Sections[0] a
            // target on a freshly built object.
            Sections.Add(sec);
        }

        public Flatness(int xCount, int yCount, double distanceX, double distanceY)
        {
            FlatnessSection sec = new FlatnessSection();
            Sections.Add(sec);
            sec.SetSize(xCount, yCount, distanceX, distanceY);
        }

        #endregion

        #region IMeasurement implementation
        /// <summary>
        /// Each section adds at most one temperature: that of the first point whose CurrentValue is
        /// set, scanning x in the outer loop and y in the inner one. The dictionary filters out
        /// repeats across sections and the list is sorted ascending. For example, first readings of
        /// 21.5, 20.0 and 21.5 in three sections give [20.0, 21.5]. A section with no set point
        /// adds nothing.
        /// </summary>
        public override List<double> Temperature
        {
            get
            {
                Dictionary<double, bool> tempsExists = new Dictionary<double, bool>();
                List<double> temps = new List<double>();
                foreach (FlatnessSection section in Sections)
                {
                    FlatnessPoint[,] pa = section.PointsArray;
                    int xMax = pa.GetUpperBound(0);
                    int yMax = pa.GetUpperBound(1);
                    bool foundTemp;
                    // Set once a value is found, which stops both loops for this section.
                    bool sectionDone = false;
                    for (int x = pa.GetLowerBound(0); x <= xMax && !sectionDone; x++)
                    {
                        for (int y = pa.GetLowerBound(1); y <= yMax && !sectionDone; y++)
                        {
                            FlatnessPoint point = pa[x, y];
                            if (point.CurrentValue != null)
                            {
                                double t = point.CurrentValue.temperature;
                                if (!tempsExists.TryGetValue(t, out foundTemp))
                                {
                                    temps.Add(t);
                                    tempsExists.Add(t, true);
                                }
                                sectionDone = true;
                            }
                        }
                    }
                }
                temps.Sort();
                return temps;
            }
        }

        /// <summary>
        /// Uses the same per-section scan as Temperature but collects serial numbers. Repeats are
        /// filtered on the integer value, and the strings are then sorted as text, so serials 99
        /// and 100 come out as "100", "99".
        /// </summary>
        public override List<string> DetectorSerial
        {
            get
            {
                Dictionary<int, bool> serialsExists = new Dictionary<int, bool>();
                List<string> serials = new List<string>();
                foreach (FlatnessSection section in Sections)
                {
                    FlatnessPoint[,] pa = section.PointsArray;
                    int xMax = pa.GetUpperBound(0);
                    int yMax = pa.GetUpperBound(1);
                    bool foundSerial;
                    bool sectionDone = false;
                    for (int x = pa.GetLowerBound(0); x <= xMax && !sectionDone; x++)
                    {
                        for (int y = pa.GetLowerBound(1); y <= yMax && !sectionDone; y++)
                        {
                            FlatnessPoint point = pa[x, y];
                            if (point.CurrentValue != null)
                            {
                                int t = point.CurrentValue.serialNumber;
                                if (!serialsExists.TryGetValue(t, out foundSerial))
                                {
                                    serials.Add(t.ToString());
                                    serialsExists.Add(t, true);
                                }
                                sectionDone = true;
                            }
                        }
                    }
                }
                serials.Sort();
                return serials;
            }
        }

        #endregion

        #region IFlatnessPoints

        /// <summary>
        /// Explicit interface members, reachable only through an
        /// IFlatnessPoints&lt;FlatnessPoint&gt; reference; they expose the first section only.
        /// </summary>
        IList<FlatnessPoint> IFlatnessPoints<FlatnessPoint>.Points
        {
            get { return Sections[0].Points; }
        }

        IList<FlatnessPoint> IFlatnessPoints<FlatnessPoint>.MeasuredPoints
        {
            get { return Sections[0].MeasuredPoints; }
        }

        /// <summary>
        /// List of measured values
        /// </summary>
        IList<double> IFlatnessPoints<FlatnessPoint>.MeasuredValues
        {
            get { return Sections[0].MeasuredValues; }
        }

        #endregion

        public bool SetPoint(int x, int y, FlatnessPoint newPoint)
        {
            return Sections[0].SetPoint(x, y, newPoint);
        }

        /// <summary>
        /// With asTemplate true, the grid is still set up, but the stored reference text is not
        /// applied.
        /// </summary>
        public void SetupAfterLoad(bool asTemplate)
        {
            char[] numericCharacters = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
            foreach (FlatnessSection section in Sections)
            {
                double minX = double.MaxValue, maxX = double.MinValue,
                minY = double.MaxValue, maxY = double.MinValue;

                // Visits indices from 0 up to section.N - 1 and section.M - 1. For each point it
                // writes the point's own indices, runs its load set-up and gives it the section's
                // handlers. The min and max of X and Y gathered here become Width and Height; for
                // example, X values from 10 to 250 give a Width of 240, and a single point gives
                // 0.
                for (int x = 0; x < section.N; x++)
                {
                    for (int y = 0; y < section.M; y++)
                    {
                        FlatnessPoint fp = section.PointsArray[x, y];
                        fp.XIndex = x;
                        fp.YIndex = y;
                        fp.SetupAfterLoad(asTemplate);
                        fp.ReferenceHandler = section.ReferenceHandler;
                        fp.ToleranceHandler = section.ToleranceHandler;
                        minX = Math.Min(minX, fp.X);
                        maxX = Math.Max(maxX, fp.X);
                        minY = Math.Min(minY, fp.Y);
                        maxY = Math.Max(maxY, fp.Y);
                    }
                }

                section.Width = maxX - minX;
                section.Height = maxY - minY;

                // The text is kept in a local, and the section's Reference is set to null on every
                // pass, whether or not it is applied below.
                string reference = section.Reference;
                section.Reference = null;
                if (!asTemplate && reference.Length > 0)
                {
                    // Any digit marks the text as a point list. For example, "0,0;4,0;2,3" flags
                    // points (0,0), (4,0) and (2,3) as references. A part without exactly one
                    // comma is skipped, and a part that fails to parse or lies outside the grid is
                    // dropped by the empty catch.
                    if (reference.IndexOfAny(numericCharacters) >= 0)
                    {    
                        // equip specified points as references
                        foreach (string refPoint in reference.Split(new char[] { ';' }))
                        {
                            string[] refPointCoords = refPoint.Split(new char[] { ',' });
                            if (refPointCoords.Length == 2)
                            {
                                try
                                {
                                    int x = int.Parse(refPointCoords[0]);
                                    int y = int.Parse(refPointCoords[1]);
                                    section.PointsArray[x, y].IsReference = true;
                                }
                                catch { }
                            }
                        }
                    }
                    else
                    {    // equip reference
                        // Text without digits is read as a BestFitMode member name, matched
                        // case-sensitively; an unknown name is swallowed by the empty catch and no
                        // best fit is set.
                        try
                        {
                            BestFitMode mode = (BestFitMode)Enum.Parse(typeof(BestFitMode), reference, false);
                            section.SetBestFit(mode);                            
                        }
                        catch { }
                    }
                }
            }
        }
    }
}
