/*
 * Checks horizontal shaft alignment loaded from a three-position file. Covered are coupling angle
 * and offset, thermal growth in the horizontal plane, and foot corrections with and without locked
 * feet. Also covered are converting the same file to a machine train with matching coupling
 * results, and OffsetAngle solving the horizontal plane from a live reading at 90 degrees.
 * Expected numbers are derived from the distances in File.
 */
using System;
using Measurements.Shaft;
using Measurements.Shaft.Horizontal;
using Measurements.Shaft.Train;
using Measurements.Utilities.Xml;
using Xunit;

namespace Measurements.Tests
{
    public class HorizontalShaftTests
    {
        /// <summary>
        /// A bare subclass handed out by Factory, giving HorizontalXmlToTrain an instance to fill.
        /// </summary>
        class TrainXml : TrainMeasurementXml { }

        class Factory : ITrainFactory
        {
            public TrainMeasurementXml CreateTrainMeasurementXml() { return new TrainXml(); }
        }

        static string Unit(string type, int angle, double y)
        {
            // x is the same in every unit; only y carries the reading.
            return "<unit><type>" + type + "</type><serial>11</serial><angle>" + angle + "</angle><y>" + y
                + "</y><x>1000000</x><detector_temperature>20</detector_temperature></unit>";
        }

        /// <summary>
        /// One position: S reads 0 and M reads m at the given angle.
        /// </summary>
        static string Data(int angle, double m)
        {
            return "<data time='20200101120000'>" + Unit("S", angle, 0) + Unit("M", angle, m) + "</data>";
        }

        // SM 246, SC 123 (23 mm PSD fixture offset at each end); the stored position has M 0.2 higher
        // at 12 o'clock than S. Movable feet 100 and 500 beyond M, stationary feet 100 and 400 before S.
        // Thermal growth in the horizontal plane only.
        internal static string File(string lockedFeet = "")
        {
            // m12_Vert 0.2 matches the measured data, where M reads 0.2 at 0 degrees and 0 at -90
            // and 90.
            return "<?xml version='1.0' encoding='UTF-8'?><measurements><header><name>hor</name><program>5</program>"
                + "<time>2020.01.02 03:04:05</time><has_three_feet>False</has_three_feet><mirrored_view>False</mirrored_view>"
                + "<softfoot_performed>False</softfoot_performed><flange_data><Distance_SM>246</Distance_SM>"
                + "<Distance_SC>123</Distance_SC><Distance_MF1>100</Distance_MF1><Distance_F1F2>400</Distance_F1F2>"
                + "<Diameter_coupling>0</Diameter_coupling><stationary_distance_sf1>100</stationary_distance_sf1>"
                + "<stationary_distance_f1f2>300</stationary_distance_f1f2><sRef>0</sRef><s3_Horz.>0</s3_Horz.>"
                + "<s12_Vert.>0</s12_Vert.><mRef>0</mRef><m3_Horz.>0</m3_Horz.><m12_Vert.>0.2</m12_Vert.>"
                + "<tolerance_angle>5</tolerance_angle><tolerance_offset>0.05</tolerance_offset><box_serial>5</box_serial></flange_data>"
                + lockedFeet
                + "<thermal><thermal_growth machine='M' clockposition='horizontal' hAngle='0.01' hOffset='0.2'/>"
                + "<thermal_growth machine='S' clockposition='horizontal' hAngle='0.005' hOffset='0.3'/></thermal></header>"
                + "<measurement id='7'>" + Data(-90, 0) + Data(0, 0.2) + Data(90, 0) + "</measurement></measurements>";
        }

        [Fact]
        public void HorizontalXml_OffsetAngleThermalAndFootValues()
        {
            using (var f = new TestFile(File()))
            {
                HorizontalShaftAlignment h = new HorizontalXml().Load(f.Path);

                Assert.Equal("hor", h.MeasurementName);
                Assert.Equal("7", h.MeasurementID);
                // angle 0.2 / (246 - 2 * 23), offset angle * (123 - 23)
                Assert.Equal(0.001, h.VerticalAngle, 9);
                Assert.Equal(0.1, h.VerticalOffset, 9);
                // thermal only: 0.2 - 0.3 and 0.01 + 0.005
                Assert.Equal(-0.1, h.HorizontalOffset, 9);
                Assert.Equal(0.015, h.HorizontalAngle, 9);
                // movable feet at 123 + 100 and 123 + 500 from the coupling
                Assert.Equal(0.1 + 0.001 * 223, h.Feet.GetMovableVerticalFootValue(0), 9);
                Assert.Equal(0.1 + 0.001 * 623, h.Feet.GetMovableVerticalFootValue(1), 9);
                // The horizontal value uses the same 623 lever arm with the thermal-only offset
                // -0.1 and angle 0.015, giving -0.1 + 9.345 = 9.245.
                Assert.Equal(-0.1 + 0.015 * 623, h.Feet.GetMovableHorizontalFootValue(1), 9);
                // Without locked feet the stationary foot reads 0, and all correction falls on the
                // movable feet.
                Assert.Equal(0, h.Feet.GetStationaryVerticalFootValue(0), 9);
            }
        }

        [Fact]
        public void HorizontalXml_LockedFeet_ValuesRelativeToLineThroughThem()
        {
            // Lock the first stationary foot and the last movable foot.
            string locked = "<locked_feet><locked_foot machine='S' foot='1'/><locked_foot machine='M' foot='2'/></locked_feet>";
            // Foot numbers in locked_foot start at 1, while the getters take indexes from 0: M
            // foot 2 is index 1.
            using (var f = new TestFile(File(locked)))
            {
                HorizontalShaftAlignment h = new HorizontalXml().Load(f.Path);

                Assert.True(h.Feet.HasLockedFeet);
                // The locked movable foot is the end point of the reference line, so its value
                // becomes 0.
                Assert.Equal(0, h.Feet.GetMovableVerticalFootValue(1), 9);
                // Line from (-223, 0) to (623, 0.723); the foot at 223 is 0.323 and the line there 0.723 * 446 / 846.
                Assert.Equal(0.323 - 0.723 * 446 / 846, h.Feet.GetMovableVerticalFootValue(0), 9);
            }
        }

        [Fact]
        public void HorizontalXmlToTrain_GivesSameCouplingResult()
        {
            using (var f = new TestFile(File()))
            {
                // Converts the same file to a train whose machine 0 is the stationary one.
                TrainMeasurementXml tm = HorizontalXmlToTrain.Load(f.Path, new Factory());
                MachineTrain train = tm.Train;

                Assert.Equal(Common.DCF_ApplicationID.AppId_ShaftHorizontal_AX3, tm.AppId);
                Assert.True(train.IsStationaryMachine(0));
                // Stationary f1f2 300 and sf1 100 become machine 0's distances 0 and 1; movable
                // MF1 100 becomes machine 1's distance 0.
                Assert.Equal(300, train.GetFeetDistance(0, 0));
                Assert.Equal(100, train.GetFeetDistance(0, 1));
                Assert.Equal(100, train.GetFeetDistance(1, 0));
                // The file's tolerance_angle of 5 comes out as 0.05 on the train, one hundredth of
                // the stored value.
                Assert.Equal(0.05, train.GetToleranceAngle(0));

                // The first coupling must give the same four numbers as the HorizontalXml load
                // above.
                TrainCoupling c = train.PopulateCalcObject(false).Couplings[0];

                Assert.Equal(0.001, c.CouplingOffsetAngle.VerticalAngle, 9);
                Assert.Equal(0.1, c.CouplingOffsetAngle.VerticalOffset, 9);
                Assert.Equal(-0.1, c.CouplingOffsetAngle.HorizontalOffset, 9);
                Assert.Equal(0.015, c.CouplingOffsetAngle.HorizontalAngle, 9);
            }
        }

        static ShaftAlignmentMeasurementPoint Point(double angle, double s, double m)
        {
            return new ShaftAlignmentMeasurementPoint { Stationary = new ShaftPoint { Angle = angle, PsdY = s }, Movable = new ShaftPoint { Angle = angle, PsdY = m } };
        }

        [Fact]
        public void OffsetAngle_LiveAt3SolvesHorizontal_ClearAllDropsPosition()
        {
            // SM 246 leaves 200 between the fixtures; the fit starts centred.
            OffsetAngle oa = new OffsetAngle(new ShaftDistances { DistanceS = -123, DistanceM = 123 });
            // Zero readings at -90, 0 and 90 give the fit its positions with no misalignment.
            oa.AddMeasurementPoint(Point(-90, 0, 0), Point(0, 0, 0), Point(90, 0, 0));

            // A reading is -X sin(a) + Y cos(a) + Dr, so M reading -0.2 at 90 degrees is X 0.2.
            oa.SetLiveAt3(Point(90, 0, -0.2));
            // X 0.2 over the 200 between the fixtures gives 0.2 / 200 = 0.001.
            Assert.Equal(0.001, oa.HorizontalAngle, 9);

            // ClearAll drops the stored positions, so HaveAllData is false until points are added
            // again.
            oa.ClearAll();
            Assert.False(oa.HaveAllData);
        }
    }
}
