using System;
using System.Xml;
using Measurements.Utilities.Xml;

namespace EasyLink.Program.Import
{
    /// <summary>
    /// Helpers the XML writers use to build a measurement file that the Measurements loaders read
    /// back: a header, then a "measurement" element (or "train_data" for a machine train).
    /// Numbers are written with the culture the loaders parse with (XmlUtils.culture).
    /// </summary>
    public static class DCF
    {
        private static string ToXmlString(object value)
        {
            if (value == null) return "";
            return Convert.ToString(value, XmlUtils.culture);
        }

        /// <summary>
        /// Appends &lt;name&gt;value&lt;/name&gt; to parent.
        /// </summary>
        public static XmlElement AddXMLChild(XmlDocument xdoc, XmlNode parent, string name, object value)
        {
            XmlElement element = xdoc.CreateElement(name);
            element.AppendChild(xdoc.CreateTextNode(ToXmlString(value)));
            parent.AppendChild(element);
            return element;
        }

        public static void SetAttribute(XmlElement element, string name, object value)
        {
            element.SetAttribute(name, ToXmlString(value));
        }

        /// <summary>
        /// The "measurement" element the loaders read the points from; its id is the measurement
        /// time in ticks.
        /// </summary>
        public static XmlElement CreateMeasurementNode(Head myHead, XmlDocument xdoc)
        {
            XmlElement node = xdoc.CreateElement("measurement");
            node.SetAttribute("id", myHead.date.Ticks.ToString());
            return node;
        }

        /// <summary>
        /// The "train_data" element that holds the machines and couplings of a machine train.
        /// It has no namespace: only the root element carries one.
        /// </summary>
        public static XmlElement CreateTrainDataNode(Head myHead, XmlDocument xdoc)
        {
            return xdoc.CreateElement("train_data");
        }

        /// <summary>
        /// The detectors sit this far (mm) inside each measuring point; the Measurements shaft
        /// calculations (ShaftAlignment, the train's DetectorValue) take it off both ends.
        /// </summary>
        private const double PsdFixtureOffset = 23;

        /// <summary>
        /// Turns an alignment (angle as a slope, offset at the coupling centre) into the readings
        /// of the S and M detectors that the Measurements shaft calculations turn back into the
        /// same angle and offset: S lies distSC before the centre, M distCM after it, each less
        /// the fixture offset. The first pair of outputs comes from the first angle/offset pair,
        /// the second from the second. distSM and distSC2 are not needed for this; x is the PSD x
        /// reading, 0.
        /// </summary>
        public static void GetPsd(double distSM, double distSC, double distSC2, double distCM,
            double angle1, double offset1, double angle2, double offset2,
            out double s1, out double m1, out double s2, out double m2, out double x)
        {
            s1 = offset1 - angle1 * (distSC - PsdFixtureOffset);
            m1 = offset1 + angle1 * (distCM - PsdFixtureOffset);
            s2 = offset2 - angle2 * (distSC - PsdFixtureOffset);
            m2 = offset2 + angle2 * (distCM - PsdFixtureOffset);
            x = 0;
        }

        /// <summary>
        /// VB InStr with '?' matching any one character: the 1-based position of the first match
        /// at or after start (1-based), or 0 when there is none.
        /// </summary>
        public static int QInstr2(int start, string data, string pattern)
        {
            if (data == null || pattern == null) return 0;
            for (int i = Math.Max(start, 1) - 1; i + pattern.Length <= data.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && (pattern[j] == '?' || pattern[j] == data[i + j])) j++;
                if (j == pattern.Length) return i + 1;
            }
            return 0;
        }
    }
}
