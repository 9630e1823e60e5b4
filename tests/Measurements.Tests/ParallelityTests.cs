/*
 * Builds flange parallelity and parallelity XML strings and loads them from temporary files or a
 * string with FlangeParallellityXml and ParalellityXml. The tests then check header values, points
 * and calculated results. ParallelityFile takes the program number, so the same document is
 * accepted as program 16 and rejected as program 13.
 */
using System;
using Measurements.FlangeParallelity;
using Measurements.Parallelity;
using Measurements.Utilities.Xml;
using Xunit;

namespace Measurements.Tests
{
    public class ParallelityTests
    {
        // Eight points reading 1, 3, 2, 5 and 0, 1, 0, 1.
        internal static string FlangeFile()
        {
            // Points 1 to 4 read 1, 3, 2, 5 and points 5 to 8 read 0, 1, 0, 1; point numbers start
            // at 1.
            double[] y = { 1, 3, 2, 5, 0, 1, 0, 1 };
            string data = "";
            for (int i = 0; i < y.Length; i++)
                data += "<data time='20200101120000'><unit><serial>6</serial><point_number>" + (i + 1) + "</point_number><y>" + y[i]
                    + "</y><point_measuered>True</point_measuered><detector_temperature>20</detector_temperature></unit></data>";
            return "<?xml version='1.0' encoding='utf-8'?><measurements><header><name>fp</name><program>7</program><flange_data>"
                + "<Distance_1_2>300</Distance_1_2><Distance_3_4>400</Distance_3_4><box_serial>12</box_serial></flange_data></header>"
                + "<measurement id='9' box_serial=''>" + data + "</measurement></measurements>";
        }

        [Fact]
        public void FlangeParallelity_LoadsRecordsAndResults()
        {
            using (var f = new TestFile(FlangeFile()))
            {
                FlangeParallellityMeasurement m = new FlangeParallellityXml().Load(f.Path);

                Assert.Equal("fp", m.MeasurementName);
                // BoxSerial expects the 12 from the header's flange_data, while the measurement's
                // box_serial attribute is empty.
                Assert.Equal("12", m.BoxSerial);
                Assert.Equal(300, m.Distance_1_2);
                // The 400 of the Distance_3_4 element is asserted through the Distance_3_2
                // property.
                Assert.Equal(400, m.Distance_3_2);
                Assert.Equal(8, m.MeasuredPoints);
                Assert.Equal((3 - 1) + (5 - 2), m.calculateresult1_2());
                // Expects 2 from points 5 to 8, which read 0, 1, 0, 1.
                Assert.Equal(2, m.calculateresult5_6());
            }
        }

        static string ParallelityFile(int program)
        {
            return "<?xml version='1.0' encoding='utf-8'?><measurements><header><name>par</name><program>" + program + "</program></header>"
                + "<measurement id='4'><data time='20200101120000'>"
                + "<unit><serial>5</serial><point_number>1</point_number><name>roll A</name><ref>True</ref><width>1000</width><y>0.25</y></unit>"
                + "<unit><serial>5</serial><point_number>2</point_number><name>roll B</name><ref>False</ref><width>1200</width><y>-0.5</y></unit>"
                + "</data></measurement></measurements>";
        }

        [Fact]
        public void Parallelity_LoadsPoints()
        {
            using (var f = new TestFile(ParallelityFile(16)))
            {
                ParalellityAligment p = new ParalellityXml().Load(f.Path);

                // MeasurementID is the measurement element's id attribute, kept as a string.
                Assert.Equal("4", p.MeasurementID);
                Assert.Equal(2, p.Count);
                Assert.True(p[0].reference);
                Assert.Equal("roll B", p[1].name);
                Assert.Equal(1200, p[1].width);
                Assert.Equal(-0.5, p[1].y);
            }
        }

        [Fact]
        public void Parallelity_LoadFromString_KeepsNonAsciiName()
        {
            // Puts ö into the name before parsing, so the string loading path must keep non-ASCII
            // characters intact.
            ParalellityAligment p = new ParalellityXml().LoadFromString(ParallelityFile(16).Replace("roll B", "r\u00f6ll B"));

            Assert.Equal("r\u00f6ll B", p[1].name);
        }

        [Fact]
        public void Parallelity_FileOfOtherProgram_IsRejected()
        {
            // Program 13 is the id the plumbline files use; here it must make the parallelity
            // reader throw.
            using (var f = new TestFile(ParallelityFile(13)))
            {
                Exception e = Assert.ThrowsAny<Exception>(() => new ParalellityXml().Load(f.Path));
                Assert.Equal("No Parallelity Measurement Data Found", e.Message);
            }
        }
    }
}
