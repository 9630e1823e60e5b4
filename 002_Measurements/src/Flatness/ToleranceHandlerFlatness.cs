/*
 * Chooses the global flatness tolerance for one section. The value is a custom value, 1e9 for
 * None, or an entry from a shared static table of ISO definitions, selected by the tolerance type
 * and the section's table size. UpdateTolerances(width, height) stores the size, which is reused
 * when the type changes. The result is cached in ValidGlobalTolDef, and IsWithinGlobalTolerance
 * compares each point's Value against it. The static constructor fills the table once per process
 * with two ISO types.
 */
using Measurements.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using YAXLibCE;

namespace Measurements.Flatness
{
    public class ToleranceHandlerFlatness
    {
        /// <summary>
        /// Smaller side of the section. It stays 0 until UpdateTolerances(width, height) runs, so
        /// the 500 entry (0.020) applies before any size is known.
        /// </summary>
        double _tableSize;
        /// <summary>
        /// Static and public, so every handler and section shares this one table.
        /// </summary>
        public static List<FlatnessToleranceIsoDefinition> _definitions;
        private ToleranceType _validToleranceType;

        private double _validGlobalTolDef;
        private FlatnessTolerance _validLocalTolDef;

        public static List<FlatnessToleranceIsoDefinition> Definitions
        {
            get { return _definitions; }
        }

        /// <summary>
        /// Used only in Custom mode; the local default below pairs reference length 1000 with
        /// 0.010.
        /// </summary>
        private double _customGlobalTolerance = 0.020;

        public double CustomGlobalTolerance
        {
            get
            {
                return _customGlobalTolerance;
            }
            set
            {
                this._customGlobalTolerance = value;
            }
        }

        private FlatnessTolerance _customLocalTolerance = new FlatnessTolerance(1000, 0.010);

        public FlatnessTolerance CustomLocalTolerance
        {
            get
            {
                return _customLocalTolerance;
            }
            set
            {
                this._customLocalTolerance = value;
            }
        }

        public ToleranceType ValidToleranceType
        {
            get
            {
                return _validToleranceType;
            }
            set
            {
                // Setting the type recomputes the global tolerance at once from the last stored
                // table size.
                this._validToleranceType = value;
                this.UpdateTolerances();
            }
        }

        public double ValidGlobalTolDef
        {
            get
            {
                return _validGlobalTolDef;
            }
            internal set
            {
                this._validGlobalTolDef = value;
            }
        }

        public FlatnessTolerance ValidLocalTolDef
        {
            get
            {
                return this._validLocalTolDef;
            }
            internal set
            {
                this._validLocalTolDef = value;
            }
        }
        static ToleranceHandlerFlatness()
        {
            _definitions = new List<FlatnessToleranceIsoDefinition>();

            // Both ISO types get the same table: global 0.020 up to 500, 0.025 up to 800, 0.030 up
            // to 1250 and 0.040 up to 2000, and local 0.012 over 300.
            FlatnessToleranceIsoDefinition iso15 = new FlatnessToleranceIsoDefinition(ToleranceType.ISO_10791_1_G15, 500, 0.020,
                300, 0.012);
            iso15.GlobalToleranceList.Add(new FlatnessTolerance(800, 0.025));
            iso15.GlobalToleranceList.Add(new FlatnessTolerance(1250, 0.030));
            iso15.GlobalToleranceList.Add(new FlatnessTolerance(2000, 0.040));
            _definitions.Add(iso15); 

            FlatnessToleranceIsoDefinition iso15_2 = new FlatnessToleranceIsoDefinition(ToleranceType.ISO_10791_2_G15, 500, 0.020,
                300, 0.012);
            iso15_2.GlobalToleranceList.Add(new FlatnessTolerance(800, 0.025));
            iso15_2.GlobalToleranceList.Add(new FlatnessTolerance(1250, 0.030));
            iso15_2.GlobalToleranceList.Add(new FlatnessTolerance(2000, 0.040));
            _definitions.Add(iso15_2);
        }

        public bool IsWithinGlobalTolerance(FlatnessPoint point)
        {
            double tol = ValidGlobalTolDef;
            if (!double.IsNaN(point.Value))
            {
                // The band is centred on zero, so half the tolerance is allowed each way; e.g.
                // 0.020 accepts |Value| below 0.010, and exactly 0.010 fails.
                return (Math.Abs(point.Value) < tol / 2);
            }
            else
            {
                // A NaN value is treated as within tolerance.
                return true;
            }
        }

        private FlatnessTolerance GetValidGlobalTolerance(FlatnessToleranceIsoDefinition flatTol, double tableSize)
        {
            List<FlatnessTolerance> refLengthValues = flatTol.GlobalToleranceList;
            refLengthValues.Sort();
            if (refLengthValues.Count > 0)
            {
                for (int i = 0; i < refLengthValues.Count; ++i)
                {
                    if (tableSize <= refLengthValues[i].ReferenceLength)
                    {
                        return refLengthValues[i];
                    }
                }
                return new FlatnessTolerance(1e9, 1e9);
            }
            return new FlatnessTolerance();
        }

        public void UpdateTolerances(double width, double height)
        {
            // Only the smaller side drives the ISO lookup; e.g. 1500 by 700 uses 700, which
            // selects the 800 entry, 0.025.
            _tableSize = Math.Min(width, height);
            UpdateTolerances();
        }

        private void UpdateTolerances()
        {
            // Custom mode copies CustomGlobalTolerance, so a later change to that property takes
            // effect only after another update.
            if (this.ValidToleranceType == ToleranceType.Custom)
            {
                ValidGlobalTolDef = CustomGlobalTolerance;

                return;
            }

            switch (this.ValidToleranceType)
            {
                case ToleranceType.None:
                    // With None set to 1e9, IsWithinGlobalTolerance allows values up to 5e8 in
                    // size.
                    ValidGlobalTolDef = 1e9; 
                    break;
                default:
                    {
                            // Any other type needs an entry in the static table, because Find
                            // returns null when no definition matches and the result is used
                            // directly.
                            FlatnessToleranceIsoDefinition isoDef = _definitions.Find(x => x.ToleranceType == this.ValidToleranceType);
                            ValidGlobalTolDef = isoDef.GetValidGlobalTolerance(_tableSize);
                            break;

                    }
            }

        }
    }
}
