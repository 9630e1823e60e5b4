/*
 * Builds shaft-alignment XML as strings, writes each to a temporary file through TestFile and
 * reads it back with TrainMeasurementXml.LoadFromFile. The tests then check the machine train, the
 * calculated coupling values and the load errors. File() assembles one stationary machine, one
 * coupling and one movable machine, and each test uses it as is or edits the text with Replace or
 * named arguments first. The coupling expectations are traced from the dimensions, the
 * compensation values and the single 0.2 reading, so changing any of those numbers means
 * recomputing the asserts. The save tests load, write with SaveAsXML and load the written file
 * again.
 */
using System;
using Measurements.Shaft.Train;
using Measurements.Utilities.Xml;
using Xunit;

namespace Measurements.Tests
{
    public class MachineTrainTests
    {
        /// <summary>
        /// A complete header that satisfies the schema; InvalidFile_FailsSchemaValidation deletes
        /// its operator element to make the file fail validation.
        /// </summary>
        const string Header = "<header><software_version>1.0</software_version><operator>op</operator><company>co</company>"
            + "<time>2020.01.02 03:04:05</time><program>3</program><name>train</name><unit_system>millimeter</unit_system>"
            + "<barcode></barcode><box_serial>5</box_serial></header>";

        /// <summary>
        /// Builds one detector unit element; only type, angle and the y reading vary, and the
        /// remaining attributes are fixed so the file passes the schema.
        /// </summary>
        static string Unit(string type, double angle, double y)
        {
            return "<unit type='" + type + "' internal_type='258' serial='11' detector_software_version='1.0' angle='" + angle
                + "' y='" + y + "' battery_level='4' box_temperature='20' box_battery_level='4' detector_temperature='20'/>";
        }

        /// <summary>
        /// One data element holds an S and an M unit read at the same angle, with s and m as their
        /// y readings.
        /// </summary>
        static string Data(double angle, double s, double m)
        {
            return "<data time='20200101120000'>" + Unit("S", angle, s) + Unit("M", angle, m) + "</data>";
        }

        // Stationary machine (feet 300 apart, FS 100), coupling with SC 123 and SM 246 (23 mm PSD fixture
        // offset at each end), movable machine (feet 100 and 400 on). Only M reads 0.2 at 12 o'clock.
        internal static string File(string header = Header, string ns = TrainMeasurementXml.XmlSchemaURI, string stationary = "", string tolerance = "offset='0.05' angle='0.0005'")
        {
            // stationary is placed right after the first machine tag name, so it must start with a
            // space, and tolerance becomes the tolerance element's attributes. Thermal inputs: the
            // m side has angle 0.01 and offset 0.2, and the s side has angle 0.005 and offset 0.3,
            // both horizontal.
            return "<?xml version='1.0' encoding='utf-8'?><mt:measurements xmlns:mt='" + ns + "'>" + header + "<train_data>"
                + "<machine" + stationary + "><type>0</type><feet><foot/><foot distance='300'/></feet></machine>"
                + "<coupling><type>0</type><tolerance " + tolerance + " name='t'/>"
                + "<compensation direction='horizontal' side='m' angle='0.01' offset='0.2'/>"
                + "<compensation direction='horizontal' side='s' angle='0.005' offset='0.3'/>"
                + "<dimensions fs='100' sc='123' sm='246'/>"
                + "<measurement id='1' comp='AdjustmentToTheRight' method='auto'>" + Data(-90, 0, 0) + Data(0, 0, 0.2) + Data(90, 0, 0) + "</measurement>"
                + "</coupling><machine><type>1</type><feet><foot distance='100'/><foot distance='400'/></feet></machine>"
                + "</train_data></mt:measurements>";
        }

        [Fact]
        public void LoadFromFile_CalculatesCouplingOffsetAngleAndThermalCompensation()
        {
            using (var f = new TestFile(File()))
            {
                TrainMeasurementXml tm = TrainMeasurementXml.LoadFromFile(f.Path, null);
                MachineTrain train = tm.Train;

                Assert.Equal("train", tm.MeasurementName);
                Assert.Equal(2, train.Count);
                Assert.True(train.IsStationaryMachine(0));
                Assert.Same(train.Machines[1], train.GetFirstMovableMachine());
                // (0,0) expects the 300 of the first machine's second foot and (1,1) the 400 of
                // the movable machine's second foot; (0,1) expects 100, which the file holds both
                // as fs and as the movable machine's first foot.
                Assert.Equal(300, train.GetFeetDistance(0, 0));
                Assert.Equal(100, train.GetFeetDistance(0, 1));
                Assert.Equal(400, train.GetFeetDistance(1, 1));

                // Builds the calculation object from the loaded train and takes its only coupling.
                TrainCoupling c = train.PopulateCalcObject(true).Couplings[0];

                // Vertical: angle 0.2 / (246 - 2 * 23), offset angle * (123 - 23).
                Assert.Equal(0.001, c.CouplingOffsetAngle.VerticalAngle, 9);
                Assert.Equal(0.1, c.CouplingOffsetAngle.VerticalOffset, 9);
                // Horizontal: no measured misalignment; thermal -(0.01 + 0.005) and 0.3 - 0.2.
                Assert.Equal(-0.015, c.ThermalCompensation.HorizontalAngle, 9);
                Assert.Equal(0.1, c.ThermalCompensation.HorizontalOffset, 9);
                // With no horizontal reading difference, the coupling result equals the thermal
                // compensation alone, so these values match the two asserts above.
                Assert.Equal(-0.015, c.CouplingOffsetAngle.HorizontalAngle, 9);
                Assert.Equal(0.1, c.CouplingOffsetAngle.HorizontalOffset, 9);
            }
        }

        [Fact]
        public void StationaryAttribute_SetsStationaryMachine()
        {
            // Adds the stationary type attribute to the second machine only; the first machine has
            // none, so it becomes the first movable machine.
            string xml = File().Replace("<machine><type>1</type>", "<machine type='stationary'><type>1</type>");
            using (var f = new TestFile(xml))
            {
                MachineTrain train = TrainMeasurementXml.LoadFromFile(f.Path, null).Train;

                Assert.True(train.IsStationaryMachine(1));
                Assert.Same(train.Machines[0], train.GetFirstMovableMachine());
            }
        }

        [Fact]
        public void OtherNamespace_IsRejected()
        {
            // Only the namespace URI differs from File(), and the exact message shows the
            // rejection comes from the namespace check.
            using (var f = new TestFile(File(ns: "http://www.jaldevo.se/machinetrain")))
            {
                Exception e = Assert.ThrowsAny<Exception>(() => TrainMeasurementXml.LoadFromFile(f.Path, null));
                Assert.Equal("wrong namespace URI", e.Message);
            }
        }

        /// <summary>
        /// Each case edits File() with one Replace; the second pattern matches only the S unit at 0
        /// degrees, because the M unit there reads 0.2.
        /// </summary>
        [Theory]
        [InlineData("<operator>op</operator>", "")]                             // required header element
        [InlineData("angle='0' y='0'", "angle='0' y='zero'")]                   // reading that is not a number
        public void InvalidFile_FailsSchemaValidation(string from, string to)
        {
            using (var f = new TestFile(File().Replace(from, to)))
            {
                Exception e = Assert.ThrowsAny<Exception>(() => TrainMeasurementXml.LoadFromFile(f.Path, null));
                Assert.StartsWith("XML not valid", e.Message);
            }
        }
    
        [Fact]
        public void SaveAsXML_WritesFileThatLoadsAndValidatesAgain()
        {
            using (var f = new TestFile(File()))
            using (var saved = new TestFile(""))
            {
                TrainMeasurementXml tm = TrainMeasurementXml.LoadFromFile(f.Path, null);
                tm.SaveAsXML("tag", saved.Path, "copy", Common.DCF_ApplicationID.AppId_ShaftHorizontal_AX3);

                // Loading the written file runs the same validation as the first load, so a save
                // that broke the schema would throw here.
                TrainMeasurementXml copy = TrainMeasurementXml.LoadFromFile(saved.Path, null);

                Assert.Equal("copy", copy.MeasurementName);
                Assert.Equal(0.1, copy.Train.PopulateCalcObject(false).Couplings[0].CouplingOffsetAngle.VerticalOffset, 9);
            }
        }
    
        [Fact]
        public void SaveAsXML_KeepsClockAnglesWhenALaterMeasurementIsNotClock()
        {
            // Measurement 1 is a clock reading with inclinometer angles; measurement 2, read last, is auto.
            string xml = File().Replace("method='auto'", "method='clock'").Replace("angle='90' y=", "angle='90' inc_angle='88.5' y=")
                .Replace("</measurement></coupling>", "</measurement><measurement id='2' comp='NoAdjustment' method='auto'>" + Data(0, 0, 0) + "</measurement></coupling>");
            // The first Replace turns the only measurement into a clock reading, the second adds
            // inc_angle to both units at 90 degrees, and the third appends measurement 2 with one
            // auto reading.
            using (var f = new TestFile(xml))
            using (var saved = new TestFile(""))
            {
                TrainMeasurementXml.LoadFromFile(f.Path, null).SaveAsXML("tag", saved.Path, "copy");

                // Pairs[2] is the third data element, read at 90 degrees, so its M unit must still
                // carry the 88.5 inclinometer angle after the save.
                CouplingMeasurement clock = TrainMeasurementXml.LoadFromFile(saved.Path, null).Train.Machines[0].measurements[0];
                Assert.Equal(88.5, clock.Pairs[2].MUnit.inc_angle);
            }
        }

        /// <summary>
        /// The calculated values are offsets of 0.1 in both planes, a vertical angle of 0.001 and a
        /// horizontal angle of -0.015; the first case fits every one of them under 0.2 and 0.02.
        /// </summary>
        [Theory]
        [InlineData("offset='0.2' angle='0.02'", true)]
        [InlineData("offset='0.05' angle='0.02'", false)]      // offsets 0.1 exceed 0.05
        [InlineData("offset='0.2' angle='0.01'", false)]       // horizontal angle -0.015 exceeds 0.01
        public void CouplingTolerance_PassOrFail(string tolerance, bool within)
        {
            using (var f = new TestFile(File(tolerance: tolerance)))
            {
                TrainCoupling c = TrainMeasurementXml.LoadFromFile(f.Path, null).Train.PopulateCalcObject(false).Couplings[0];

                Assert.True(c.Tolerances.Enabled);
                Assert.Equal(within, c.Tolerances.WithinAllTolerances);
            }
        }
    }
}
