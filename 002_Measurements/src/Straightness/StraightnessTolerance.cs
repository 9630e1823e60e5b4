/*
 * Checks horizontal and vertical results against either custom bounds or an ISO limit chosen by
 * table size, and raises TolerancesChanged when a setting is changed. With the Custom kind the
 * optional lower and upper bounds are compared strictly. With either ISO kind the absolute value
 * must not exceed half the limit found for SizeProvider.TableSize. Nothing is checked until
 * TolerancesSet is true, and SuspendUpdates silences the change event while several settings are
 * changed.
 */
using System;
using System.Collections.Generic;

namespace Measurements.Straightness
{
    public class StraightnessTolerance
    {
        public enum KindOfTolerance
        {
            Custom = 0,
            ISO1 = 1,
            ISO2 = 2,
        }
        /// <summary>
        /// Shared by all instances and built once, on first use; SortedList keeps its keys
        /// ascending, which the first-match search in ISOLimit relies on.
        /// </summary>
        private static SortedList<double, double> _isoLimits;
        private SortedList<double, double> IsoLimits {
            get {
                if(_isoLimits == null)
                {
                    _isoLimits = new SortedList<double, double>(4);
                    _isoLimits.Add(500, 0.010);
                    _isoLimits.Add(800, 0.015);
                    _isoLimits.Add(1250, 0.020);
                    _isoLimits.Add(2000, 0.025);
                }
                return _isoLimits;
            }
        }
        bool _useTolerances;
        public ITableSizeProvider SizeProvider;
        KindOfTolerance _kindof;

        public KindOfTolerance Kindof
        {
            get { return this._kindof; }
            set { this._kindof = value; OnTolerancesChanged(EventArgs.Empty); }
        }
        public double ISOLimit
        {
            get {
                double length = SizeProvider.TableSize;
                // Picks the first limit whose length key is at least the table size: a size of
                // 1000 skips 500 and 800 and gets 0.020, while anything above 2000 yields NaN,
                // which CheckTolerance reports as Invalid.
                foreach (var limit in IsoLimits)
                {
                    if(length <= limit.Key)
                        return limit.Value;
                }
                return double.NaN; 
            }
        }

        double? _lowerHorizontalTolerance;
        double? _upperHorizontalTolerance;
        double? _lowerVerticalTolerance;
        double? _upperVerticalTolerance;

        public double? LowerHorizontalTolerance
        {
            get { return _lowerHorizontalTolerance; }
            set { _lowerHorizontalTolerance = value; OnTolerancesChanged(EventArgs.Empty); }
        }

        public double? LowerVerticalTolerance
        {
            get { return _lowerVerticalTolerance; }
            set { _lowerVerticalTolerance = value; OnTolerancesChanged(EventArgs.Empty); }
        }

        public double? UpperHorizontalTolerance
        {
            get { return _upperHorizontalTolerance; }
            set { _upperHorizontalTolerance = value; OnTolerancesChanged(EventArgs.Empty); }
        }

        public double? UpperVerticalTolerance
        {
            get { return _upperVerticalTolerance; }
            set { _upperVerticalTolerance = value; OnTolerancesChanged(EventArgs.Empty); }
        }

        public event EventHandler TolerancesChanged;
        bool _suspendUpdates;
        public bool SuspendUpdates
        {
            get { return _suspendUpdates; }
            // Only a real change raises the event. Because the flag is stored before the event is
            // raised, switching on is silent, while switching off raises one event covering the
            // changes made in between.
            set { if (_suspendUpdates != value) { _suspendUpdates = value; OnTolerancesChanged(EventArgs.Empty); } }
        }

        public bool TolerancesSet
        {
            get { return _useTolerances; }
            set { _useTolerances = value; OnTolerancesChanged(EventArgs.Empty); }
        }

        private ToleranceResult CheckTolerance(double? low, double? high, double value)
        {
            if (!TolerancesSet)
                return ToleranceResult.NotSet;

            switch (_kindof)
            {
                case KindOfTolerance.Custom:
                    // Bounds are exclusive: with low -0.01 and high 0.01, a value of exactly 0.01
                    // is Outside. A single bound checks only its own side, and no bounds at all
                    // give NotSet.
                    if (low.HasValue && high.HasValue)
                        if (value > low.Value && value < high.Value)
                            return ToleranceResult.Within;
                        else
                            return ToleranceResult.Outside;
                    else if (low.HasValue)
                        if (value > low.Value)
                            return ToleranceResult.Within;
                        else
                            return ToleranceResult.Outside;
                    else if (high.HasValue)
                        if (value < high.Value)
                            return ToleranceResult.Within;
                        else
                            return ToleranceResult.Outside;
                    else
                        return ToleranceResult.NotSet;
                case KindOfTolerance.ISO1:
                case KindOfTolerance.ISO2:
                    // ISO checks are symmetric around zero and inclusive: with a limit of 0.020
                    // the half is 0.010, so 0.010 and -0.010 are Within and 0.011 is Outside.
                    double halfLimit = ISOLimit / 2;
                    if (double.IsNaN(halfLimit))
                        return ToleranceResult.Invalid;
                    else
                        return (Math.Abs(value) <= halfLimit) ? ToleranceResult.Within: ToleranceResult.Outside;
                default:
                    return ToleranceResult.NotSet;
            }
        }

        public ToleranceResult CheckHorizontalTolerances(double value)
        {
            return CheckTolerance(this.LowerHorizontalTolerance, this.UpperHorizontalTolerance, value);
        }

        public ToleranceResult CheckVerticalTolerances(double value)
        {
            return CheckTolerance(this.LowerVerticalTolerance, this.UpperVerticalTolerance, value);
        }

        private void OnTolerancesChanged(EventArgs e)
        {
            if (TolerancesChanged != null && !_suspendUpdates)
                TolerancesChanged(this, e);
        }
    }
}
