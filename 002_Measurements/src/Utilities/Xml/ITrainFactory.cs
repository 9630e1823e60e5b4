/*
 * Declares a factory that creates TrainMeasurementXml instances.
 */
using Measurements.Common;
using YAXLibCE;
using Measurements.Shaft.Train;
using Measurements.Shaft;

namespace Measurements.Utilities.Xml {
    public interface ITrainFactory
    {
        TrainMeasurementXml CreateTrainMeasurementXml();
    }
}
