/*
 * Holds one reading of a squareness run: a detector value taken at a distance along the line, plus
 * a reference handler shared with the other points. Raw values come straight from the reading, or
 * NaN when no reading is attached. VerticalValue and HorizontalValue pass those raw values, with
 * the distance, through the handler to remove the reference line. Setting Distance on a reference
 * point makes the handler recompute its line before DistanceChanged is raised. A handler must be
 * set, by constructor or the internal ReferenceHandler setter, before corrected values are read or
 * a reference point's distance changes.
 */
using System;
using Measurements.Common;
using Measurements.Straightness;
using YAXLibCE;

namespace Measurements.Squarness
{
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.PublicPropertiesOnly)]
    [YAXSerializeAs("squareness_point")]
    public class SquarenessPoint : IStraightnessPoint
    {
        /// <summary>
        /// Shared with the sibling points and holding the reference line, so changing one reference
        /// point's distance shifts the corrected values of all points that share it.
        /// </summary>
        private StraightnessReferenceHandler<SquarenessPoint> _referenceHandler;
        private GeoDetectorValue _detectorValue;
        private double _distance;

        public SquarenessPoint(GeoDetectorValue g, 
            StraightnessReferenceHandler<SquarenessPoint> referenceHandler)
        {
            _detectorValue = g;
            _referenceHandler = referenceHandler;
        }

        public SquarenessPoint(StraightnessReferenceHandler<SquarenessPoint> referenceHandler)
        {
            _referenceHandler = referenceHandler;
        }
        /// <summary>
        /// Leaves the handler null, so ReferenceHandler must be assigned before VerticalValue,
        /// HorizontalValue or a reference point's Distance setter is used.
        /// </summary>
        public SquarenessPoint()
        {
        }

        public event EventHandler DistanceChanged;
        private void OnDistanceChanged()
        {
            if (DistanceChanged != null)
                DistanceChanged(this, EventArgs.Empty);
        }

        [YAXSerializableField]
        [YAXSerializeAs("value")]
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public GeoDetectorValue DetectorValue { 
            get { return _detectorValue; }
            set { _detectorValue = value; }
        }

        /// <summary>
        /// Has this point been measured?
        /// </summary>
        [YAXSerializableField]
        [YAXAttributeForClass]
        [YAXSerializeAs("is_measured")]
        public bool IsMeasured { get { return _detectorValue != null && Math.Abs(_detectorValue.vertical) < 1e+6; } }
        /// <summary>
        /// Without a detector value both raw getters return NaN and IsMeasured is false; IsMeasured
        /// is also false when the vertical magnitude is 1e6 or more.
        /// </summary>
        public double VerticalRawValue { get { return _detectorValue == null ? double.NaN : _detectorValue.vertical;} }
        public double HorizontalRawValue { get { return _detectorValue == null ? double.NaN : _detectorValue.horizontal; } }
        
        /// <summary>
        /// While the handler holds no reference info this equals the raw value; otherwise the
        /// reference line's height at Distance is subtracted from it.
        /// </summary>
        public double VerticalValue { get { return _referenceHandler.GetVerticalReferenceValue(Distance,VerticalRawValue); } }
        public double HorizontalValue { get { return _referenceHandler.GetHorizontalReferenceValue(Distance, HorizontalRawValue); } }

        [YAXSerializableField]
        [YAXAttributeForClass]
        [YAXSerializeAs("distance")]
        public double Distance
        {
            get { return _distance; }
            // The distance is stored before the handler recomputes, because the handler reads this
            // point's Distance when it rebuilds the line from its two reference points.
            set { _distance = value; if (IsReferencePoint) _referenceHandler.UpdateReferencePointCalculations(); OnDistanceChanged(); }
        }

        /// <summary>
        /// Does this point serve as one of the two points used to set the vertical reference?
        /// </summary>
        /// <value>True if this point serves as one of the two points that set the vertical reference; false, otherwise</value>
        public bool IsReferencePoint { get ; set; }
        public double HorizontalReferenceOffset { get; set; }
        public double VerticalReferenceOffset { get; set; }

        internal void SetupAfterLoad(bool asTemplate)
        {
            // A template load always replaces the reading with a fresh GeoDetectorValue,
            // discarding stored values; a normal load only fills in a missing one, so later raw
            // reads never see null.
            if (DetectorValue == null || asTemplate)
                DetectorValue = new GeoDetectorValue();
        }

        public StraightnessReferenceHandler<SquarenessPoint> ReferenceHandler
        {
            get { return _referenceHandler; }
            internal set { _referenceHandler = value; }
        }
    }
   
}
