using YAXLibCE;

namespace Measurements.RollParallelity
{
    /// <summary>
    /// Checks angles against a ParallelismToleranceDefinition. Limits are inclusive, and a None
    /// type accepts every value.
    /// </summary>
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.PublicPropertiesOnly)]
    public class ToleranceHandlerRollParallelity
    {
        /// <summary>
        /// Tolerance definition
        /// </summary>
        public ParallelismToleranceDefinition ToleranceDefinition;

        /// <summary>
        /// Starts with both checks off, so every angle passes until a definition with a type other
        /// than None is set.
        /// </summary>
        public ToleranceHandlerRollParallelity()
        {
            ToleranceDefinition = new ParallelismToleranceDefinition(ParallelismToleranceType.None, ParallelismToleranceType.None, 0, 0, 0, 0);
        }

        #region Properties

        public double HorizontalMaxLimit { get { return ToleranceDefinition.HorizontalMaxLimit; } set { ToleranceDefinition.HorizontalMaxLimit = value; } }
        public double HorizontalMinLimit { get { return ToleranceDefinition.HorizontalMinLimit; } set { ToleranceDefinition.HorizontalMinLimit = value; } }
        public double VerticalMaxLimit { get { return ToleranceDefinition.VerticalMaxLimit; } set { ToleranceDefinition.VerticalMaxLimit = value; } }
        public double VerticalMinLimit { get { return ToleranceDefinition.VerticalMinLimit; } set { ToleranceDefinition.VerticalMinLimit = value; } }

        #endregion

        /// <summary>
        /// Checks if measurement is within allowed horizontal tolerance
        /// </summary>
        /// <param name="horizontalAngle">Horizontal detector direction value of measurement</param>
        /// <returns>True if within allowed horizontal tolerance</returns>
        public bool IsWithinHorizontalTolerance(double horizontalAngle)
        {
            if (ToleranceDefinition.HorizontalToleranceType == ParallelismToleranceType.None)
                return true;

            // Inclusive range. If min is greater than max, no value passes, and NaN always fails.
            return horizontalAngle <= ToleranceDefinition.HorizontalMaxLimit && 
                horizontalAngle >= ToleranceDefinition.HorizontalMinLimit;
        }
        /// <summary>
        /// Checks if measurement is within allowed vertical tolerance
        /// </summary>
        /// <param name="verticalAngle">Vertical detector direction value of measurement</param>
        /// <returns>True if within allowed vertical tolerance</returns>
        public bool IsWithinVerticalTolerance(double verticalAngle)
        {
            if (ToleranceDefinition.VerticalToleranceType == ParallelismToleranceType.None)
                return true;
            return verticalAngle <= ToleranceDefinition.VerticalMaxLimit &&
                verticalAngle >= ToleranceDefinition.VerticalMinLimit;
        }
    }
}
