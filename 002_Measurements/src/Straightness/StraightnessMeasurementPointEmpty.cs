/*
 * A placeholder point holding only a distance and creation timestamp; IsEmptyPoint is true and its
 * raw values stay zero.
 */
using System;

namespace Measurements.Straightness
{
    public class StraightnessMeasurementPointEmpty : StraightnessMeasurementPointBase
    {
        public StraightnessMeasurementPointEmpty(double distance)
        {
            _distance = distance;
            _timestamp = DateTime.Now.ToString();
        }

        public override bool IsEmptyPoint
        {
            get { return true; }
        }
    }
}
