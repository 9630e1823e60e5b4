/*
 * Holds a mill's rolls, an optional reference roll and a tolerance handler whose definition is the
 * serialized tolerance. Vertical angles are computed here as the roll's angle minus the reference
 * roll's angle, while each subclass supplies GetHorizontalAngle. The tolerance checks and the
 * min/max summaries are built on those two relative angles. The ReferenceRoll setter keeps the
 * rolls' IsRef flags in step with the chosen reference, and SetupAfterLoad sorts the loaded rolls
 * by RollIndex and recovers the reference from those flags.
 */
using System;
using Measurements.Common;
using System.Collections.Generic;
using System.Linq;
using YAXLibCE;



namespace Measurements.RollParallelity
{
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.PublicPropertiesOnly)]
    public abstract class RollingMillBase : Measurement, IRollingMill
    {

        #region Fields

        private ToleranceHandlerRollParallelity _toleranceHandler;
        IRoll _referenceRoll;
        bool _useRails;

        /// <summary>
        /// Protected so subclasses can fill it in their constructors and replace it from their
        /// typed roll lists.
        /// </summary>
        protected IList<IRoll> _rolls;
        #endregion

        #region Properties

        public ToleranceHandlerRollParallelity ToleranceHandler { get { return _toleranceHandler; } set { _toleranceHandler = value; } }
        [YAXSerializableField][YAXOrder(150)]
        [YAXSerializeAs("tolerance")]
        public ParallelismToleranceDefinition ToleranceDefinition 
        { 
            // Reads and writes go through the handler, so both constructors create the handler
            // first; replacing ToleranceHandler also changes what this property returns.
            get { return _toleranceHandler.ToleranceDefinition; }
            set { _toleranceHandler.ToleranceDefinition = value; } 
        }
        #endregion

        bool _measuredWithHyperDetectors;
        #region Constructor

        public RollingMillBase()
        {
            _rolls = new List<IRoll>();
            this._toleranceHandler = new ToleranceHandlerRollParallelity();
        }

        public RollingMillBase(int numberOfRolls)
        {
            // Negative counts are rejected. The count only sets the list's starting capacity; the
            // subclass constructors add the rolls.
            if (numberOfRolls < 0)
                throw new ArgumentOutOfRangeException("numberOfRolls", "numberOfRolls must be >= 0.");
            this._toleranceHandler = new ToleranceHandlerRollParallelity();
            this._rolls = new List<IRoll>(numberOfRolls);
        }
        #endregion

        public IRoll ReferenceRoll
        {
            get { return _referenceRoll; }
            // Clears IsRef on every roll in Rolls before flagging the new one, so at most one roll
            // of the list stays flagged; assigning null clears them all.
            set
            {
                foreach (IRoll r in Rolls)
                    r.IsRef = false;
                _referenceRoll = value;
                if (_referenceRoll != null)
                    _referenceRoll.IsRef = true;
            }
        }

        bool _useSpiritLevel = true;
        [YAXSerializableField]
        [YAXOrder(30)]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        [YAXSerializeAs("use_spirit_level")]
        public bool UseSpiritLevel { get { return _useSpiritLevel; } set { _useSpiritLevel = value; } }

        [YAXSerializableField]
        [YAXOrder(35)]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        [YAXSerializeAs("use_rails")]
        public bool UseRails { get { return _useRails; } set { _useRails = value; } }

        public IRoll GetRoll(int index)
        {
            try
            {
                return _rolls[index];
            }
            catch
            {
                // Any failure reading the list, such as an index of -1 or one equal to Count, is
                // rethrown as IndexOutOfRangeException with a fixed message.
                throw new IndexOutOfRangeException("The specified roll does not exist!");
            }
        }

        public void DeleteLastRoll()
        {
            // Does nothing when the list is null or empty.
            if (_rolls != null &&
                _rolls.Count > 0)
            {
                _rolls.RemoveAt(_rolls.Count - 1);
            }
        }

        public void DeleteAllRolls()
        {
            if (_rolls != null &&
                _rolls.Count > 0)
            {
                _rolls.Clear();
            }
        }

        public void ClearMeasurement()
        {
            // Resetting the reference first also clears IsRef on every roll, before each roll
            // clears its own measurement.
            ReferenceRoll = null;

            foreach (IRoll roll in Rolls)
                roll.ClearMeasurement();
        }

        #region Reference angles-tolerance check

        public double GetVerticalAngle(IRoll roll)
        {
            // A missing reference, or a NaN reference angle, counts as 0. For example, a roll at
            // 0.30 with a reference at 0.10 gives 0.20, and with a NaN reference gives 0.30. A NaN
            // roll angle still gives NaN.
            double refValue = 0;
            if (_referenceRoll != null)
                refValue = _referenceRoll.VerticalAngle;

            if (double.IsNaN(refValue))
                refValue = 0;

            return roll.VerticalAngle - refValue;
        }

        public double GetVerticalAngle(int index)
        {
            return GetVerticalAngle(_rolls[index]);
        }

        public double GetHorizontalAngle(int index)
        {
            return GetHorizontalAngle(_rolls[index]);
        }

        public bool VerticalToleranceIsOn
        {
            // Only the Custom type counts as on here, whereas the tolerance handler tests the
            // limits for every type except None.
            get { return ToleranceDefinition.VerticalToleranceType == ParallelismToleranceType.Custom; }
        }

        public bool HorizontallToleranceIsOn
        {
            get { return ToleranceDefinition.HorizontalToleranceType == ParallelismToleranceType.Custom; }
        }

        public bool IsWithinVerticalTolerance(IRoll roll)
        {
            // A roll with a NaN relative angle fails before the handler is asked, even when the
            // vertical type is None.
            double verticalAngle = GetVerticalAngle(roll);
            if (double.IsNaN(verticalAngle))
                return false;
            return _toleranceHandler.IsWithinVerticalTolerance(verticalAngle);
        }

        public bool IsWithinHorizontalTolerance(IRoll roll)
        {
            // There is no NaN guard here: with type None a NaN angle passes, and otherwise the NaN
            // comparisons are false, so it fails.
            double horizontalValue = GetHorizontalAngle(roll);
            return _toleranceHandler.IsWithinHorizontalTolerance(horizontalValue);
        }

        public bool IsWithinHorizontalTolerance(double horizontalValue)
        {
            return _toleranceHandler.IsWithinHorizontalTolerance(horizontalValue);
        }

        public bool AllWithinVerticalTol
        {
            get
            {
                // True for an empty roll list. After the first failing roll the && short-circuits,
                // so the remaining rolls are not checked.
                bool allWithin = true;
                foreach (IRoll r in Rolls)
                    allWithin = allWithin && IsWithinVerticalTolerance(r);

                return allWithin;
            }
        }

        public bool AllWithinHorizontalTol
        {
            get
            {
                bool allWithin = true;
                foreach (IRoll r in Rolls)
                    allWithin = allWithin && IsWithinHorizontalTolerance(r);

                return allWithin;
            }
        }


        public double MaxVerticalValue
        {
            get
            {
                // NaN angles are skipped, and NaN is returned when the list is empty or no angle
                // is measured; for example, angles 0.2, NaN and -0.1 give 0.2.
                double maxValue = double.NegativeInfinity;
                foreach (IRoll r in Rolls)
                {
                    double v = GetVerticalAngle(r);
                    if (!double.IsNaN(v) && v > maxValue)
                        maxValue = v;
                }
                if (maxValue == double.NegativeInfinity)
                    return double.NaN;
                return maxValue;
            }
        }

        public double MinVerticalValue
        {
            get
            {
                // Mirror of MaxVerticalValue: the same angles give -0.1, and NaN is returned when
                // nothing is measured.
                double minValue = double.PositiveInfinity;
                foreach (IRoll r in Rolls)
                {
                    double v = GetVerticalAngle(r);
                    if (!double.IsNaN(v) && v < minValue)
                        minValue = v;
                }
                if (minValue == double.PositiveInfinity)
                    return double.NaN;
                return minValue;
            }
        }

        public double MaxHorizontalValue
        {
            get
            {
                // NaN never compares greater, so NaN angles are passed over; with no rolls, or
                // only NaN angles, the result stays negative infinity rather than NaN.
                double maxValue = double.NegativeInfinity;
                foreach (IRoll r in Rolls)
                {
                    double v = GetHorizontalAngle(r);
                    if (v > maxValue)
                        maxValue = v;
                }
                return maxValue;
            }
        }

        public double MinHorizontalValue
        {
            get
            {
                // Reverse of MaxHorizontalValue; the result is positive infinity when nothing is
                // compared.
                double minValue = double.PositiveInfinity;
                foreach (IRoll r in Rolls)
                {
                    double v = GetHorizontalAngle(r);
                    if (v < minValue)
                        minValue = v;
                }
                return minValue;
            }
        }

        #endregion

        #region Variables

        public IList<IRoll> Rolls
        {
            get { return _rolls; }
            // Replaces the list directly; ReferenceRoll is not recomputed.
            set { _rolls = value; }
        }

        #endregion

        public abstract IRoll AddRoll();
        public abstract IRoll AddRoll(double length, string name);

        [YAXSerializableField]
        [YAXElementFor("header")]
        [YAXSerializeAs("file_format_version")]
        public override string FileFormatVersion  
        {
            get
            {
                return base.FileFormatVersion + ".1.0";
            }
        }


        public bool MeasuredWithHyperDetectors
        {
            get
            {
                return _measuredWithHyperDetectors;
            }
            set
            {
                _measuredWithHyperDetectors = value;
            }
        }

        public void SetupAfterLoad(bool asTemplate)
        {
            // Each pass replaces _rolls with a copy sorted by RollIndex. The foreach keeps
            // enumerating the list it started with, so the reassignment does not disturb it, and
            // repeated passes give the same order. OrderBy is stable, so rolls sharing an index
            // keep their file order.
            foreach (IRoll roll in _rolls)
            {
                IList<IRoll> ro = Rolls.OrderBy(o => o.RollIndex).ToList();
                _rolls = ro;
            }
            // The ReferenceRoll setter writes IsRef = false on every roll before flagging the
            // chosen one, so a later roll flagged in the file has its flag reset once an earlier
            // one is picked. As long as IsRef reads back what was written, the first flagged roll
            // in RollIndex order becomes the reference.
            foreach (IRoll roll in _rolls)
            {
                if (roll.IsRef)
                    ReferenceRoll = roll;
            }
        }

        /// <summary>
        /// Each subclass defines the horizontal angle relative to the reference roll; the
        /// horizontal checks and min/max values above depend on it.
        /// </summary>
        public abstract double GetHorizontalAngle(IRoll roll);
    }

    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.PublicPropertiesOnly)]
    public class ParallelismToleranceDefinition
    {
        [YAXSerializableField]
        [YAXSerializeAs("horizontalToleranceType")]
        [YAXOrder(10)]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public ParallelismToleranceType HorizontalToleranceType;
        [YAXSerializableField]
        [YAXSerializeAs("verticalToleranceType")]
        [YAXOrder(11)]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public ParallelismToleranceType VerticalToleranceType;
        [YAXSerializableField]
        [YAXSerializeAs("horizontalMaxLimit")]
        [YAXOrder(20)]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public double HorizontalMaxLimit;
        [YAXSerializableField]
        [YAXSerializeAs("horizontalMinLimit")]
        [YAXOrder(30)]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public double HorizontalMinLimit;
        [YAXSerializableField]
        [YAXSerializeAs("verticalMaxLimit")]
        [YAXOrder(40)]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public double VerticalMaxLimit;
        [YAXSerializableField]
        [YAXOrder(50)]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        [YAXSerializeAs("verticalMinLimit")]
        public double VerticalMinLimit;

        /// <summary>
        /// Copies all six fields into a separate definition.
        /// </summary>
        public ParallelismToleranceDefinition(ParallelismToleranceDefinition data)
        {
            this.VerticalToleranceType = data.VerticalToleranceType;
            this.HorizontalToleranceType = data.HorizontalToleranceType;
            this.HorizontalMaxLimit = data.HorizontalMaxLimit;
            this.HorizontalMinLimit = data.HorizontalMinLimit;
            this.VerticalMaxLimit = data.VerticalMaxLimit;
            this.VerticalMinLimit = data.VerticalMinLimit;
        }

        /// <summary>
        /// Argument order is horizontal max, horizontal min, vertical max, vertical min.
        /// </summary>
        public ParallelismToleranceDefinition(ParallelismToleranceType horizontalType, ParallelismToleranceType verticalType, double horizontalMax, double horizontalMin, double verticalMax, double verticalMin)
        {
            this.HorizontalToleranceType = horizontalType;
            this.VerticalToleranceType = verticalType;
            this.HorizontalMaxLimit = horizontalMax;
            this.HorizontalMinLimit = horizontalMin;
            this.VerticalMaxLimit = verticalMax;
            this.VerticalMinLimit = verticalMin;
        }
        /// <summary>
        /// Both types None and all limits 0, under which the handler accepts every value; this
        /// parameterless form is also one the serializer can construct.
        /// </summary>
        public ParallelismToleranceDefinition()
            : this(ParallelismToleranceType.None, ParallelismToleranceType.None, 0, 0, 0, 0)
        {
        }
    }
}
