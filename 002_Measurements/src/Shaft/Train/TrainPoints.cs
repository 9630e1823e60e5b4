/*
 * Adapts a TrainCalc's feet to the straightness point interface. Each array property reads the
 * foot array afresh on every call and copies one per-foot value into a new array, keeping the same
 * order. Index i in the distance, corrected and raw arrays, and in the indexer, therefore refers
 * to the same foot.
 */
using Measurements.Straightness;

namespace Measurements.Shaft.Train
{
    class TrainPoints : IStraightnessMeasurementPoints<TrainFoot>
    {
        TrainCalc _train;

        public TrainPoints(TrainCalc train)
        {
            _train = train;
        }

        /// <summary>
        /// Callers get a new array on every call, filled with the feet's values at that moment;
        /// writing into it does not change the feet.
        /// </summary>
        public double[] DistancesWithValues
        {
            get
            {
                var positions = _train.Feet;
                double[] d = new double[positions.Length];
                for (int i = 0; i < positions.Length; i++)
                {
                    d[i] = positions[i].Distance;
                }
                return d;
            }
        }

        public double[] HorizontalValues
        {
            get
            {
                var positions = _train.Feet;
                double[] d = new double[positions.Length];
                for (int i = 0; i < positions.Length; i++)
                {
                    d[i] = positions[i].HorizontalValue;
                }
                return d;
            }
        }


        public double[] VerticalValues
        {
            get
            {
                var positions = _train.Feet;
                double[] d = new double[positions.Length];
                for (int i = 0; i < positions.Length; i++)
                {
                    d[i] = positions[i].VerticalValue;
                }
                return d;
            }
        }


        public double[] HorizontalRawValues
        {
            get
            {
                var positions = _train.Feet;
                double[] d = new double[positions.Length];
                for (int i = 0; i < positions.Length; i++)
                {
                    d[i] = positions[i].HorizontalRawValue;
                }
                return d;
            }
        }


        public double[] VerticalRawValues
        {
            get
            {
                var positions = _train.Feet;
                double[] d = new double[positions.Length];
                for (int i = 0; i < positions.Length; i++)
                {
                    d[i] = positions[i].VerticalRawValue;
                }
                return d;
            }
        }

        /// <summary>
        /// Reads through to the current foot array, so an index valid for an array taken earlier
        /// can fail if the foot count has changed since.
        /// </summary>
        public TrainFoot this[int i]
        {
            get { return _train.Feet[i]; }
        }
    }
}
