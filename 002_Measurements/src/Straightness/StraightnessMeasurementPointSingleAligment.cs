using YAXLibCE;

namespace Measurements.Straightness
{
    //Single measurement point when aligment is used.
    public class StraightnessMeasurementPointSingleAligment : Measurement
    {
        public StraightnessCalculations samples = new StraightnessCalculations();
        public StraightnessMeasurementPointSingleAligment()
        {
        }
    }
}
