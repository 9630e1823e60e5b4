/*
 * Represents one grid point of a flatness measurement: its plate coordinates, a newest-first
 * history of detector readings and an offset. Reference-plane and tolerance questions are
 * forwarded to handlers that the owning section injects. Setting Offset or a new CurrentValue
 * notifies the reference handler through PointUpdated, and clearing the value clears the point's
 * reference status. Value, IsReference, IsPendingSelection and GoodAsRef need a reference handler,
 * and IsWithinGlobalTolerance needs a tolerance handler; the parameterless constructor leaves both
 * null.
 */
using YAXLibCE;
using System.Collections.Generic;
using Measurements.Common;

namespace Measurements.Flatness
{
    /// <summary>
    /// Only attributed members are written, so XIndex, YIndex and both handlers keep their default
    /// values after loading.
    /// </summary>
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
    [YAXSerializeAs("flatness_point")]
    public class FlatnessPoint : IReferencePlanePoint
    {
        public int XIndex;
        public int YIndex;

        private double _offset;
        private ReferencePlane<FlatnessPoint> _referenceHandler;
        private ToleranceHandlerFlatness _toleranceHandler;

        [YAXSerializableField()]
        [YAXSerializeAs("x")]
        [YAXAttributeForClass]
        public double X
        {
            get;
            internal set;
        }

        [YAXSerializableField()]
        [YAXSerializeAs("y")]
        [YAXAttributeForClass]
        public double Y
        {
            get;
            internal set;
        }
        [YAXSerializableField()]
        [YAXSerializeAs("offset")]
        [YAXAttributeForClass]
        public double Offset
        {
            get
            {
                return _offset;
            }
            set
            {
                // The field is written before the handler is notified, so the handler sees the new
                // offset; a point without a handler just stores it.
                _offset = value;
                if (_referenceHandler != null)
                {
                    _referenceHandler.PointUpdated(this);
                }
            }
        }

        /// <summary>
        /// Readings are kept newest first: index 0 is the current value and later entries are older
        /// readings.
        /// </summary>
        [YAXSerializableField()]
        [YAXSerializeAs("values")]
        public List<GeoDetectorValue> Values = new List<GeoDetectorValue>();

        public  ReferencePlane<FlatnessPoint> ReferenceHandler
        {
            get
            {
                return _referenceHandler;
            }
            internal set
            {
                _referenceHandler = value;
            }
        }

        public  ToleranceHandlerFlatness ToleranceHandler
        {
            get
            {
                return _toleranceHandler;
            }
            internal set
            {
                _toleranceHandler = value;
            }
        }

        /// Returns the vertical value
        /// NaN if not measured
        public double Z
        {
            get
            {
                // Offset is added to the raw vertical reading; e.g. vertical 0.004 with Offset
                // -0.001 gives Z 0.003.
                GeoDetectorValue geo = CurrentValue;
                if (geo != null)
                {
                    return (geo.vertical + Offset);
                }

                return double.NaN;
            }
        }

        public double Value
        {
            get
            {
                // The reference plane derives this value, so it can change when the reference
                // changes even if the readings do not.
                return _referenceHandler.GetValue(this);
            }
        }

        public bool IsMeasured
        {
            get
            {
                return this.CurrentValue != null;
            }
        }

        public bool IsPendingSelection
        {
            get
            {
                return _referenceHandler.IsPendingSelection(this);
            }
        }

        public bool IsReference
        {
            get
            {
                return _referenceHandler.IsReference(this);
            }
            set
            {
                // Unmeasured points cannot become or stop being a reference; the assignment is
                // silently ignored.
                if (!IsMeasured)
                    return;

                if (value)
                {
                    _referenceHandler.SetReference(this);
                }
                else
                {
                    _referenceHandler.ClearReference(this);
                }
            }
        }

        public bool GoodAsRef
        {
            get
            {
                return _referenceHandler.GoodAsRef(this);
            }
        }

        /// <summary>
        /// Returns true if the point is within the global tolerance.
        /// Also returns true if the point has no value.
        /// </summary>
        public bool IsWithinGlobalTolerance
        {
            get
            {
                // The check is made against the reference-derived Value, not Z.
                return this._toleranceHandler.IsWithinGlobalTolerance(this);
            }
        }

        public GeoDetectorValue CurrentValue
        {
            get
            {
                // A null list is treated the same as an empty one, meaning unmeasured.
                if (Values != null)
                {
                    if (Values.Count == 0)
                    {
                        return null;
                    }

                    return Values[0];
                }

                return null;
            }
            set
            {
                if (value == null)
                {
                    // Assigning null drops the whole history, not only the newest reading, and
                    // removes the point from the reference set.
                    this.Values.Clear();
                    if (this._referenceHandler != null)
                    {
                        this._referenceHandler.ClearReference(this);
                    }
                }
                else
                {
                    // insert at position 0
                    this.Values.Insert(0, value);
                    // Older readings stay in the list behind the new one.
                    if (this._referenceHandler != null)
                    {
                        this._referenceHandler.PointUpdated(this);
                    }
                }
            }
        }

        public FlatnessPoint()
        {
        }

        /// <summary>
        /// No tolerance handler is set here, so IsWithinGlobalTolerance cannot be used on such a
        /// point.
        /// </summary>
        public FlatnessPoint(double x, double y, ReferencePlane<FlatnessPoint> referenceHandler)
        {
            X = x;
            Y = y;
            _referenceHandler = referenceHandler;
        }

        public FlatnessPoint(double x, double y, ReferencePlane<FlatnessPoint> referenceHandler, ToleranceHandlerFlatness toleranceHandler)
        {
            X = x;
            Y = y;
            _referenceHandler = referenceHandler;
            _toleranceHandler = toleranceHandler;
        }

        internal void SetupAfterLoad(bool asTemplate)
        {
            // Loading as a template discards the stored readings, keeping only the coordinates and
            // offset.
            if (Values == null || asTemplate)
            {
                Values = new List<GeoDetectorValue>();
            }
        }

    }
}
