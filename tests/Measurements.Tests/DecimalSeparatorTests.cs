/*
 * Loads and saves measurement files while the thread runs under different cultures. Decimals in
 * files must parse the same under en-US and de-DE, where ',' is the decimal separator, and a time
 * stamp must survive a save and load under th-TH. The file builders come from other test classes,
 * with single values edited by string replace.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Measurements.Common;
using Measurements.Twist;
using Measurements.Utilities.Xml;
using Xunit;

namespace Measurements.Tests
{
    /// <summary>
    /// Files always use '.' as decimal separator; the program runs in the user's language culture.
    /// </summary>
    public class DecimalSeparatorTests
    {
        /// <summary>
        /// The finally block puts the saved culture back even if load throws, so later tests on
        /// this thread don't inherit de-DE or th-TH.
        /// </summary>
        static T InCulture<T>(string name, Func<T> load)
        {
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo(name);
            try { return load(); }
            finally { Thread.CurrentThread.CurrentCulture = saved; }
        }

        [Theory]
        [InlineData("en-US")]
        [InlineData("de-DE")]
        public void VerticalShaft_FlangeDiameter(string culture)
        {
            // The search text includes the following '<', so only the flange diameter becomes
            // 200.5; the expected radius is half of that, 100.25.
            string xml = SpindleSquarenessVerticalVibrometerTests.VerticalFile().Replace("<Diameter_flange>200<", "<Diameter_flange>200.5<");
            using (var f = new TestFile(xml))
            {
                Assert.Equal(100.25, InCulture(culture, () => VerticalShaftXml.Load(f.Path)).FlangeRadius, 6);
            }
        }

        [Theory]
        [InlineData("en-US")]
        [InlineData("de-DE")]
        public void FlangeFlatness_OldVersionStartAngleIsTurnedHalfARound(string culture)
        {
            // An older version string with a 270 start angle; the expected 90 is 270 turned half a
            // round.
            string xml = FlangeFlatnessTests.File().Replace("Version 8.1", "Version 7.5").Replace("<start_angle>0<", "<start_angle>270<");
            using (var f = new TestFile(xml))
            {
                Assert.Equal(90, InCulture(culture, () => new FlangeFlatnessXml().Load(f.Path)).Config.StartAngle);
            }
        }

        [Theory]
        [InlineData("en-US")]
        [InlineData("de-DE")]
        public void Flatness_DetectorTemperature(string culture)
        {
            using (var f = new TestFile(FlatnessTests.File()))
            {
                // Parsing "21.5" with de-DE rules would not give 21.5, so this value shows the
                // file is read with '.' as the separator.
                Assert.Equal(new[] { 21.5 }, InCulture(culture, () => new FlatnessXml().Load(f.Path)).Temperature);
            }
        }

        [Fact]
        public void DetectorTimeStamp_SavedAndLoadedUnderThaiCalendar()
        {
            // th-TH uses the Thai Buddhist calendar, so a year written or read through culture
            // formatting would shift; the assertion requires the exact DateTime back.
            DateTime time = new DateTime(2020, 1, 2, 3, 4, 5);
            // Used as a factory so each axis gets its own detector objects; only the first
            // detector of each axis carries the time stamp.
            Func<TwistAxis> axis = () => new TwistAxis { first = new GeoDetectorValue { timeStamp = time }, middle = new GeoDetectorValue(), last = new GeoDetectorValue() };
            Twist.Twist twist = new Twist.Twist { FirstAxis = axis(), SecondAxis = axis() };
            // GetTempFileName creates the file, and the finally block deletes it whatever the
            // outcome.
            string path = Path.GetTempFileName();
            try
            {
                Twist.Twist read = InCulture("th-TH", () => { TwistXml.SaveToFile(twist, path); return TwistXml.LoadFromFile(path); });
                Assert.Equal(time, read.FirstAxis.first.timeStamp);
            }
            finally { File.Delete(path); }
        }
    }
}
