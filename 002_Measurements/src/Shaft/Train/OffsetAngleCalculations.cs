/*
 * Holds a mutable set of four doubles (vertical and horizontal offset and angle) behind
 * IOffsetAngle, and changes them field by field from any other IOffsetAngle by copying, adding or
 * subtracting, or resets them to zero. Each operation touches all four fields, so results stay
 * paired per axis.
 */
namespace Measurements.Shaft.Train
{
    public class OffsetAngleCalculations : IOffsetAngle
    {
        private double _verticalOffset;
        private double _verticalAngle;
        private double _horizontalOffset;
        private double _horizontalAngle;

        /// <summary>
        /// Leaves all four values at the double default of 0.
        /// </summary>
        public OffsetAngleCalculations()
        {

        }

        /// <summary>
        /// Fills offsets and angles alike, so new(0.5) gives 0.5 in all four.
        /// </summary>
        public OffsetAngleCalculations(double value)
        {
            _horizontalAngle = _horizontalOffset = _verticalAngle = _verticalOffset = value;
        }

        /// <summary>
        /// Copies the four values once; later changes to the source are not seen here.
        /// </summary>
        public OffsetAngleCalculations(IOffsetAngle offsetAngle)
        {
            Set(offsetAngle);
        }

        /// <summary>
        /// Subtracts per component, e.g. vertical offset 3 minus 1 leaves 2; a null argument throws
        /// NullReferenceException.
        /// </summary>
        public void Subtract(IOffsetAngle offsetAngle)
        {
            _verticalOffset -= offsetAngle.VerticalOffset;
            _horizontalOffset -= offsetAngle.HorizontalOffset;
            _verticalAngle -= offsetAngle.VerticalAngle;
            _horizontalAngle -= offsetAngle.HorizontalAngle;
        }

        public void Set(IOffsetAngle offsetAngle)
        {
            _verticalOffset = offsetAngle.VerticalOffset;
            _horizontalOffset = offsetAngle.HorizontalOffset;
            _verticalAngle = offsetAngle.VerticalAngle;
            _horizontalAngle = offsetAngle.HorizontalAngle;
        }

        public void Add(IOffsetAngle offsetAngle)
        {
            _verticalOffset += offsetAngle.VerticalOffset;
            _horizontalOffset += offsetAngle.HorizontalOffset;
            _verticalAngle += offsetAngle.VerticalAngle;
            _horizontalAngle += offsetAngle.HorizontalAngle;
        }

        public void Clear()
        {
            _horizontalAngle = _horizontalOffset = _verticalAngle = _verticalOffset = 0;
        }

        /// <summary>
        /// Setters store values unchecked, with no range limits.
        /// </summary>
        public double VerticalOffset
        {
            get { return _verticalOffset; }
            set { _verticalOffset = value; }
        }

        public double VerticalAngle
        {
            get { return _verticalAngle; }
            set { _verticalAngle = value; }
        }

        public double HorizontalOffset
        {
            get { return _horizontalOffset; }
            set { _horizontalOffset = value; }
        }

        public double HorizontalAngle
        {
            get { return _horizontalAngle; }
            set { _horizontalAngle = value; }
        }
    }
}
