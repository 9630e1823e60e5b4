/*
 * Lays out and checks the machines and couplings of a machine train along one axis. TrainValidator
 * walks the machines in order and adds each foot distance and the FS and SM coupling distances to
 * a running position that starts at the first foot of machine 0. This gives every machine a
 * start/end range and every coupling an FS end, an SC centre and an SM end position, which are
 * then tested for overlap and coupling placement. ShaftEnd turns one side of a TrainCoupling into
 * a straightness point at the coupling's distance. TrainReferenceHandler changes how a single
 * reference point is applied.
 */
using System;
using System.Collections.Generic;
using Measurements.Straightness;

namespace Measurements.Shaft.Train
{
    public class TrainReferenceHandler : StraightnessReferenceHandler<TrainFoot>
    {
        /// <summary>
        /// In single-reference-point mode, the first reference point's values are added onto the
        /// accumulated offsets and listeners are notified; this needs at least one entry in
        /// _referencePoints. Every other mode uses the base calculation.
        /// </summary>
        public override void UpdateReferencePointCalculations()
        {
            if (_mode == StraightnessReferenceMode.SingleReferencePoint)
            {
                _verticalOffset += _referencePoints[0].VerticalValue;
                _horizontalOffset += _referencePoints[0].HorizontalValue;

                OnReferencesChanged(EventArgs.Empty);
            }
            else
            {
                base.UpdateReferencePointCalculations();
            }
        }
    }

    public class TrainValidator
    {
        /// <summary>
        /// Supplies the messages that IsValid collects. The ints passed are machine or coupling
        /// positions in the train, foot indices, and for kindof one of Machine.FS_INDEX, SC_INDEX
        /// or SM_INDEX.
        /// </summary>
        public interface ITextProvider
        {
            string overlaping_machine(int machine_a, int machine_b);
            string coupling_too_far_away(int coupling);
            string feet_value_missing(int machine, int feet);
            string coupling_value_missing(int coupling, int kindof);
            string coupling_not_well_formed(int coupling);
        }
        /// <summary>
        /// A machine's span on the train axis: A is the position of its first foot and B that of
        /// its last.
        /// </summary>
        private struct Range
        {
            private double a;
            private double b;

            public Range(double f, double l)
            {
                a = f;
                b = l;
            }

            public double A
            {
                get { return a; }
            }

            public double B
            {
                get { return b; }
            }
        }

        /// <summary>
        /// Does the same walk as IsValid but returns false at the first missing foot, FS, SC or SM
        /// value instead of collecting messages, and skips the placement checks. The coupling
        /// values of machine lastMachineToCheck itself are not required. Throws
        /// ArgumentOutOfRangeException when the index lies outside the train.
        /// </summary>
        public static bool AllDistancesSet(MachineTrain train, int lastMachineToCheck)
        {
            if (lastMachineToCheck < 0 || lastMachineToCheck >= train.Count)
            {
                throw new ArgumentOutOfRangeException("lastMachineToCheck");
            }

            List<string> result = new List<string>();
            double tmp;

            if (train.Count < 2)
            {
                result.Add("Not enough machines in train");
            }
            else
            {

                double offset = 0; // move all feet to the stationary foot on the first machine and start there.
                double temp_o = 0;
                List<Range> ranges = new List<Range>();
                List<double> ref_len = new List<double>();
                List<double> ref_sc = new List<double>();
                List<double> ref_sm = new List<double>();

                for (int i = 0; i <= lastMachineToCheck; i++)
                {
                    Machine current = train[i];
                    if (current.ActiveFeetpair > 0)
                    {
                        for (int j = 0; j < current.ActiveFeetpair; j++)
                        {
                            // Foot 0 of machine 0 is the origin, so its value is never read. For
                            // every later machine, foot 0's value is the gap from the previous
                            // position, which is the last SM end, to that foot.
                            if (i != 0 || j != 0)
                            {
                                if (current.Values.TryGetValue(j, out tmp))
                                {
                                    offset += tmp;
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            if (j == 0)
                            {
                                temp_o = offset;
                            }
                        }
                    }

                    Range r = new Range(temp_o, offset);
                    ranges.Add(r);

                    // The last checked machine needs no coupling values, so its FS, SC and SM are
                    // never read.
                    if (i < lastMachineToCheck)
                    {
                        if (current.ActiveFeetpair > 0)
                        { // only if the machine itself is affecting those measurements
                            // FS is the length to the next coupling, SC the distance to the
                            // coupling centre and SM to the next machine; the centre is not added
                            // to the running offset.
                            if (current.Values.TryGetValue(Machine.FS_INDEX, out tmp))
                            {
                                offset += tmp;
                                ref_len.Add(offset);
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            // A machine with no active feet adds no FS length, so its FS end is
                            // simply the current position.
                            ref_len.Add(offset);
                        }

                        if (current.Values.TryGetValue(Machine.SC_INDEX, out tmp))
                        {
                            ref_sc.Add(offset + tmp);
                        }
                        else
                        {
                            return false;
                        }
                        if (current.Values.TryGetValue(Machine.SM_INDEX, out tmp))
                        {
                            offset += tmp;
                            ref_sm.Add(offset);
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
            return true;

        }

        /// <summary>
        /// Returns every problem found as text from v, or an empty array when the train up to
        /// lastMachineToCheck is consistent. Missing values are collected first, and the overlap
        /// and placement checks run only when none are missing. Throws ArgumentOutOfRangeException
        /// for a bad index or a null v.
        /// </summary>
        public static string[] IsValid(MachineTrain train, ITextProvider v, int lastMachineToCheck)
        {
            if (lastMachineToCheck < 0 || lastMachineToCheck >= train.Count)
            {
                throw new ArgumentOutOfRangeException("lastMachineToCheck");
            }
            if (v == null)
            {
                throw new ArgumentOutOfRangeException("v");
            }

            List<string> result = new List<string>();
            double tmp;

            if (train.Count < 2)
            {
                result.Add("Not enough machines in train");
            }
            else
            {
                int machineStart = 0;
                double offset = 0; // move all feet to the stationary foot on the first machine and start there.
                double temp_o = 0;
                List<Range> ranges = new List<Range>();
                List<double> ref_len = new List<double>();
                List<double> ref_sc = new List<double>();
                List<double> ref_sm = new List<double>();
                // When machine 0 has no active feet, the checks below start with the pair 1 and 2,
                // so machine 0 is never compared with machine 1.
                if (train[0].ActiveFeetpair == 0)
                {
                    machineStart = 1;
                }
                for (int i = 0; i <= lastMachineToCheck; i++)
                {
                    Machine current = train[i];
                    if (current.ActiveFeetpair > 0)
                    {
                        for (int j = 0; j < current.ActiveFeetpair; j++)
                        {
                            // Worked example: machine 0 with two feet and foot 1 at 400 spans
                            // (0,400). FS 100, SC 50 and SM 100 then put the FS end at 500, the
                            // centre at 550 and the SM end at 600. Machine 1 with foot 0 at 50 and
                            // foot 1 at 400 then spans (650,1050).
                            if (i != 0 || j != 0)
                            {
                                if (current.Values.TryGetValue(j, out tmp))
                                {
                                    offset += tmp;
                                }
                                else
                                {
                                    result.Add(v.feet_value_missing(i, j));
                                }
                            }
                            if (j == 0)
                            {
                                temp_o = offset;
                            }
                        }
                    }
                    else
                    {
                        // With no active feet, the range collapses to the current point, (offset,
                        // offset).
                        temp_o = offset;
                    }
                    Range r = new Range(temp_o, offset);
                    ranges.Add(r);

                    if (i < lastMachineToCheck)
                    {
                        if (current.ActiveFeetpair > 0)
                        { // only if the machine itself is affecting those measurements
                            if (current.Values.TryGetValue(Machine.FS_INDEX, out tmp))
                            {
                                offset += tmp;
                                ref_len.Add(offset);
                            }
                            else
                            {
                                result.Add(v.coupling_value_missing(i, Machine.FS_INDEX));
                            }
                        }
                        else
                        {
                            ref_len.Add(offset);
                        }

                        if (current.Values.TryGetValue(Machine.SC_INDEX, out tmp))
                        {
                            ref_sc.Add(offset + tmp);
                        }
                        else
                        {
                            result.Add(v.coupling_value_missing(i, Machine.SC_INDEX));
                        }
                        if (current.Values.TryGetValue(Machine.SM_INDEX, out tmp))
                        {
                            offset += tmp;
                            ref_sm.Add(offset);
                        }
                        else
                        {
                            result.Add(v.coupling_value_missing(i, Machine.SM_INDEX));
                        }
                    }
                }
                // The lists are appended only for values that exist, so after a missing value
                // their indices no longer match machine numbers. That is why the placement checks
                // wait for a walk with no errors.
                if (result.Count == 0)
                {
                    for (int i = machineStart; i < lastMachineToCheck; i++)
                    {
                        // Machines overlap when the next one's first foot lies before this one's
                        // last foot, for example ranges (0,400) and (350,800).
                        if (ranges[i + 1].A < ranges[i].B)
                        {
                            result.Add(v.overlaping_machine(i, i + 1));

                        }
                    }
                    for (int i = machineStart; i < lastMachineToCheck; i++)
                    {
                        ///
                        /// |-1st--|----length---| --->scope <----|--2nd-----|
                        ///        |--sm---|--sc---|
                        ///        
                        double machine_a_start = ranges[i].A;
                        double machine_b_stop = ranges[i + 1].B;

                        double len = ref_len[i];
                        double ms = ref_sm[i];
                        double cs = ref_sc[i];
                        // Since ms is len plus SM, len < ms holds exactly when SM is positive;
                        // otherwise the coupling is reported as not well formed. Next, the FS end
                        // must not lie before machine a's first foot, the SM end must not lie past
                        // machine b's last foot, and the centre must lie between those two. In the
                        // example, 0 ≤ 500, 600 ≤ 1050 and 0 ≤ 550 ≤ 1050 all pass.
                        if (len < ms)
                        {
                            if (machine_a_start <= len && ms <= machine_b_stop && machine_a_start <= cs && cs <= machine_b_stop)
                            {
                                // its ok
                            }
                            else
                            {
                                result.Add(v.coupling_too_far_away(i));
                            }

                        }
                        else
                        {
                            result.Add(v.coupling_not_well_formed(i));
                        }
                    }
                }

            }
            return result.ToArray();
        }

        /// <summary>
        /// The first machine, and any machine that is not last, must have SC, SM and FS set; a last
        /// machine that is not also first needs only feet values. Feet are checked over
        /// TotalFeetpair, starting at index 1 on the first machine because its foot 0 is the
        /// origin.
        /// </summary>
        public static bool MachineHasAllDistances(Machine machine, bool isFirst, bool isLast)
        {
            if (isFirst || !isLast)
            {
                if (!machine.HaveSC || !machine.HaveSM) { return false; }
                if (!machine.HaveFS) { return false; }
            }
            for (int i = isFirst ? 1 : 0; i < machine.TotalFeetpair; i++)
            {
                if (!machine.HaveFeetValue(i)) { return false; }
            }
            return true;
        }

    }

    /// <summary>
    /// A straightness point at one side of a TrainCoupling, placed at the coupling's DistanceC. It
    /// is never a reference point and its reference offsets stay at 0; their setters throw
    /// NotSupportedException.
    /// </summary>
    public class ShaftEnd : IStraightnessPoint
    {
        internal ShaftEnd(TrainCoupling coupling, bool stationarySide, StraightnessReferenceHandler<TrainFoot> referenceHandler)
        {
            _coupling = coupling;
            _stationarySide = stationarySide;
            _referenceHandler = referenceHandler;
        }

        #region IStraightnessPoint Members

        public double VerticalRawValue
        {
            get
            {
                // The stationary side subtracts the coupling's own offset, so the two ends of one
                // coupling differ by CouplingOffsetAngle's offset. For example, a coupling value
                // of 0.5 and a coupling offset of 0.2 give 0.3 here and 0.5 on the other side.
                if (_stationarySide)
                {
                    return _coupling.VerticalOffset - _coupling.CouplingOffsetAngle.VerticalOffset;
                }
                return _coupling.VerticalOffset;
            }
        }

        public double HorizontalRawValue
        {
            get
            {
                if (_stationarySide)
                {
                    return _coupling.HorizontalOffset - _coupling.CouplingOffsetAngle.HorizontalOffset;
                }
                return _coupling.HorizontalOffset;
            }
        }

        public double VerticalValue
        {
            // The raw value and Distance go to the shared reference handler, so the result changes
            // whenever that handler's reference points change.
            get { return _referenceHandler.GetVerticalReferenceValue(Distance, VerticalRawValue); }
        }

        public double HorizontalValue
        {
            get { return _referenceHandler.GetHorizontalReferenceValue(Distance, HorizontalRawValue); }
        }

        public double Distance
        {
            get { return _coupling.DistanceC; }
        }

        public bool IsReferencePoint
        {
            get
            {
                return false;
            }
            set
            {
                throw new NotSupportedException(); // not supported
            }
        }

        public double HorizontalReferenceOffset
        {
            get
            {
                return 0;
            }
            set
            {
                throw new NotSupportedException(); // not supported
            }
        }

        public double VerticalReferenceOffset
        {
            get
            {
                return 0;
            }
            set
            {
                throw new NotSupportedException(); // not supported
            }
        }

        #endregion

        #region Fields

        TrainCoupling _coupling;
        bool _stationarySide;
        StraightnessReferenceHandler<TrainFoot> _referenceHandler;

        #endregion
    }
}
