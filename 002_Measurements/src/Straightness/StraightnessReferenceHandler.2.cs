/*
 * Turns raw straightness readings into readings relative to a reference line. Two reference points
 * define, for each axis, a line through their raw values: the gradient comes from the differences,
 * and the offset makes the line meet the first point. GetVerticalReferenceValue and
 * GetHorizontalReferenceValue subtract that line at a given distance, or return the raw value when
 * no reference info is held. ReferenceTwoPoints and UpdateReferencePointCalculations recompute the
 * line; points call the latter when their distance changes, and OnDeserialized runs the same
 * steps.
 */
using System.Runtime.Serialization;
using YAXLibCE;

namespace Measurements.Straightness
{
    public enum StraightnessReferenceMode
    {
        NoBestFit,
        LeastSquares,
    }

    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.PublicPropertiesOnly)]
    public class StraightnessReferenceHandler<T> where T : class, IStraightnessPoint
    {
        double verticalReferenceGradient;
        double verticalReferenceOffset;
        double horizontalReferenceGradient;
        double horizontalReferenceOffset;

        double ResolveVerticalReferenceValue(double distance)
        {
            return distance * verticalReferenceGradient + verticalReferenceOffset; 
        }
        double ResolveHorizontalReferenceValue(double distance)
        {
            return distance * horizontalReferenceGradient + horizontalReferenceOffset; 
        }

        void UpdateGradientOffset(T startPoint, T endPoint)
        {
            verticalReferenceGradient = (endPoint.VerticalRawValue - startPoint.VerticalRawValue) / (endPoint.Distance - startPoint.Distance);
            // The offset makes the line pass through the start point: with start (0, 0.10) and end
            // (1000, 0.30) the gradient is 0.0002 and the offset 0.10, so a raw 0.25 at distance
            // 500 becomes 0.25 - 0.20 = 0.05.
            verticalReferenceOffset = -startPoint.Distance * verticalReferenceGradient + startPoint.VerticalRawValue;

            horizontalReferenceGradient = (endPoint.HorizontalRawValue - startPoint.HorizontalRawValue) / (endPoint.Distance - startPoint.Distance);
            horizontalReferenceOffset = -startPoint.Distance * horizontalReferenceGradient + startPoint.HorizontalRawValue;
        }

        class StraightnessReferenceInfo
        {
            [YAXSerializableField]
            public T point1;
            [YAXSerializableField]
            public T point2;
            [YAXSerializableField]
            public StraightnessReferenceMode mode;
            public StraightnessReferenceInfo() { }
            public StraightnessReferenceInfo(T p1, T p2, StraightnessReferenceMode mode)
            {
                this.point1 = p1;
                this.point2 = p2;
                this.mode = mode;
            }
        }

        /// <summary>
        /// Filled only from _referenceInfo, by UpdateReferencePointCalculations or OnDeserialized,
        /// and set back to null there when no info is held.
        /// </summary>
        T startPoint;
        T finalPoint;

        [YAXSerializableField]
        StraightnessReferenceInfo _referenceInfo;
        public void ClearReferences()
        {
            _referenceInfo = null;
            CurrentReferenceMode = StraightnessReferenceMode.NoBestFit;
        }

        public void ReferenceTwoPoints(T p1, T p2)
        {
            // The pair is stored before computing, so a later UpdateReferencePointCalculations can
            // rebuild the line from the same points after their distances change.
            _referenceInfo = new StraightnessReferenceInfo(p1, p2, StraightnessReferenceMode.LeastSquares);
            UpdateGradientOffset(p1,p2);
        }

        public void ReferenceAllPoints()
        {
            // Reuses the pair last resolved from _referenceInfo; if none has been resolved yet,
            // both arguments are null.
            ReferenceTwoPoints(startPoint, finalPoint);
        }

        public double GetVerticalReferenceValue(double distance, double rawValue)
        {
            if (_referenceInfo == null)
                return rawValue;
            else
                return rawValue - ResolveVerticalReferenceValue(distance);
        }

        public double GetHorizontalReferenceValue(double distance, double rawValue)
        {
            if (_referenceInfo == null)
                return rawValue;
            else
                return rawValue - ResolveHorizontalReferenceValue(distance);
        }

        /// <summary>
        /// The distance argument is not used: the result is the gradient of the current vertical
        /// reference line.
        /// </summary>
        public double GetIdealPsdVvalue(double distance)
        {
            return verticalReferenceGradient;
        }
        public double GetIdealPsdHvalue(double distance)
        {
            return horizontalReferenceGradient;
        }

        [OnDeserialized]
        void OnDeserialized(StreamingContext ctx)
        {
            if (_referenceInfo != null)
            {
                startPoint = _referenceInfo.point1;
                finalPoint = _referenceInfo.point2;
                CurrentReferenceMode = _referenceInfo.mode;
                UpdateReferencePointCalculations();
            }
        }
        public StraightnessReferenceMode CurrentReferenceMode
        {
            get;
            set;
        }

        internal void UpdateReferencePointCalculations()
        {
            if (_referenceInfo != null)
            {
                startPoint = _referenceInfo.point1;
                finalPoint = _referenceInfo.point2;
                CurrentReferenceMode = _referenceInfo.mode;
                UpdateGradientOffset(startPoint, finalPoint);
            }
            else
            {
                startPoint = null;
                finalPoint = null;
            }
        }
    }
}
