/*
 * Models a machine in a shaft alignment train: its foot values, coupling diameter and per-foot
 * soft-foot results, along with the coupling measurements taken on it. Machine keeps everything in
 * one Values dictionary, with foot indices from 0 upward and four reserved negative keys for the
 * diameter, FS, SM and SC. Foot-count checks, sub-definitions and foot pixel positions are read
 * from MachineDatabase.Instance through the machine's index. Foot pixel positions come straight
 * from the sub-definition's offsets, or are spread evenly between two stored offsets when the foot
 * count differs. Coupling measurements sort by Id, and a measurement only counts as valid once it
 * holds more than two unit pairs.
 */
using System;
using System.Collections.Generic;
using Measurements.Common;

namespace Measurements.Shaft.Train
{
    /// <summary>
    /// Holds the minimum, maximum and peak-to-peak reading for one foot's soft-foot check.
    /// </summary>
    public class SoftfootFootResult
    {
        public double PeakToPeak { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }

        public SoftfootFootResult() {}
        public SoftfootFootResult(double min, double max, double peakToPeak)
        {
            this.Min = min;
            this.Max = max;
            this.PeakToPeak = peakToPeak;
        }
    }

    public class SoftfootResultModel
    {
        public List<SoftfootFootResult> Feet { get { return _feet; } set { _feet = value; } }
        private List<SoftfootFootResult> _feet = new List<SoftfootFootResult>();
    }

    public class Machine
    {
        /// <summary>
        /// Reserved negative keys in Values, so they never collide with foot indices, which start
        /// at 0.
        /// </summary>
        public const int CD_INDEX = -4;
        public const int FS_INDEX = -3;
        public const int SM_INDEX = -2;
        public const int SC_INDEX = -1;

        /// <summary>
        /// Keys 0 and up hold per-foot values written by SetFeet, and the negative constants above
        /// hold the other measured quantities.
        /// </summary>
        public Dictionary<int, double> Values = new Dictionary<int, double>();

		
		internal ShaftAlignmentPosition? ManualPosition; 


		public Dictionary<KindOFCompensation, ThermalCompensation> Compensation = new Dictionary<KindOFCompensation, ThermalCompensation>();

        public bool HaveNoFeetValues
        {
            get
            {
                // Only CD, SM and SC entries are ignored, so an empty dictionary or one holding
                // just those keys counts as having no feet values.
                foreach (int i in Values.Keys)
					if(i>=0||i==FS_INDEX)
					{
						return false;
					}
                return true;
            }
        }

        public bool AllFeetActive = true;
        public int TotalFeetpair;
        public int ActiveFeetpair
        {
            get
            {
                // Returns 0 whenever AllFeetActive is false, not a partial count.
                if (AllFeetActive) return TotalFeetpair;
                else return 0;
            }
        }
        public int _machineindex;
        public bool _haveCouplingDiameterValue;

        public double Diameter
        {
            // Reading before any value is set throws KeyNotFoundException, since the dictionary
            // indexer is used directly; the same holds for FS, SM, SC and Feet.
            get { return Values[CD_INDEX]; }
            set
            {
                Values[CD_INDEX] = value;
                _haveCouplingDiameterValue = true;
            }
        }

        public List<CouplingMeasurement> measurements = new List<CouplingMeasurement>();

        public Dictionary<int, FootConstraint> FootConstraints = new Dictionary<int, FootConstraint>();

        public double? ToleranceAngle;
        public double? ToleranceOffset;
        public string ToleranceName;

        /// <summary>
        /// The _softfootResult field initializer runs before this body, so SoftfootResults is
        /// already non-null here; two results are added per feet pair, one for each foot.
        /// </summary>
        public Machine(int index, int feetpair)
        {
            _machineindex = index;
            TotalFeetpair = feetpair;
            for (int i = 0; i < feetpair * 2; i++)
            {
                this.SoftfootResults.Feet.Add(new SoftfootFootResult());
            }
        }

        /// <summary>
        /// Snaps TotalFeetpair to the nearest count the database allows, keeping it if it already
        /// matches or if any sub-definition accepts any count (-1) and the count is non-zero. For
        /// example, with sub-definitions of 2 and 3 pairs and TotalFeetpair 5, cf starts at 2 and 3
        /// wins because |5-3| &lt; |5-2|, so the result is 3. Ties keep the earlier candidate.
        /// </summary>
        public void UpdateFeet()
        {
            MachineDef m = MachineDatabase.Instance.machines[_machineindex];

            int cf = m._defs[0].Feetpair;
            foreach (MachineSubDef d in m._defs)
            {
                if (d.Feetpair == TotalFeetpair)
                    return;
                if (d.Feetpair == -1 && TotalFeetpair != 0)
                    return;
                if (Math.Abs(TotalFeetpair - d.Feetpair) < Math.Abs(TotalFeetpair - cf))
                    cf = d.Feetpair;
            }
            // A -1 candidate means any count is allowed, so it is turned into a concrete single
            // pair.
            if (cf == -1) cf = 1;
            TotalFeetpair = cf;
        }

        public int TextResource
        {
            get { return MachineDatabase.Instance.machines[_machineindex]._defaultName; }
        }

        /// <summary>
        /// Valid when p equals a sub-definition's count, or when some sub-definition accepts any
        /// count and p is positive.
        /// </summary>
        public bool IsValidNumFeet(int p)
        {
            foreach (MachineSubDef d in MachineDatabase.Instance.machines[_machineindex]._defs)
            {
                if (d.Feetpair == p)
                    return true;
                if (d.Feetpair == -1 && p > 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// With two stored offsets and more feet than that, foot p is placed proportionally between
        /// them. For example, offsets (10,20) and (40,50) with 4 pairs give p=2 at (10+30*2/3,
        /// 20+30*2/3) = (30,40). Any other mismatch falls back to the fixed point (128,128).
        /// </summary>
        public MPoint getFeetOffset(int p)
        {
            MachineSubDef subdef = SubDef(Orientation.Agnostic);
            if (subdef == null || subdef.Pixeloffsets == null)
                return new MPoint(128, 128);
            if (TotalFeetpair == subdef.Pixeloffsets.Length)
                return subdef.Pixeloffsets[p];
            else if (subdef.Pixeloffsets.Length == 2 && TotalFeetpair > 1)
            {
                // interpoloate
                return new MPoint(
                     subdef.Pixeloffsets[0].X +
                        (subdef.Pixeloffsets[1].X - subdef.Pixeloffsets[0].X) * p /
                            (TotalFeetpair - 1),
                    subdef.Pixeloffsets[0].Y +
                        (subdef.Pixeloffsets[1].Y - subdef.Pixeloffsets[0].Y) * p /
                            (TotalFeetpair - 1)
                );
            }
            else return new MPoint(128, 128);
        }

        /// <summary>
        /// Like getFeetOffset, but the sub-definition depends on the view and coupling side, and
        /// interpolated points are put on the straight line through the two stored offsets.
        /// </summary>
        public MPoint getFeetOffsetPerspective(Orientation view, bool isCouplingLeft, int p)
        {
            MachineSubDef subdef = SubDefPerspective(view, isCouplingLeft);
            if (subdef == null || subdef.Pixeloffsets == null)
                return new MPoint(128, 128);
            if (TotalFeetpair == subdef.Pixeloffsets.Length)
                return subdef.Pixeloffsets[p];
            else if (subdef.Pixeloffsets.Length == 2 && TotalFeetpair > 1)
            {
                //determinera hela linjen av D. XY=k
                float k = ((float)(subdef.Pixeloffsets[1].Y - subdef.Pixeloffsets[0].Y)) / (subdef.Pixeloffsets[1].X - subdef.Pixeloffsets[0].X);
                // The line's intercept is taken from the second offset, so y = k*x + m passes
                // through both stored points.
                float m = subdef.Pixeloffsets[1].Y - k * subdef.Pixeloffsets[1].X;
                // interpolate          
                float x;
                float y;
                // Both branches step x evenly from the first offset toward the second as p grows;
                // y then follows from the line equation.
                if (isCouplingLeft)
                {
                    //Vi utgår från X
                    x = ((subdef.Pixeloffsets[1].X - subdef.Pixeloffsets[0].X) / (TotalFeetpair - 1)) * p + subdef.Pixeloffsets[0].X;
                    y = k * x + m; //nu vet vi X och Y för fotpunkten  ========
                }
                else
                {
                    x = subdef.Pixeloffsets[0].X - ((subdef.Pixeloffsets[0].X - subdef.Pixeloffsets[1].X) / (TotalFeetpair - 1)) * p;
                    y = k * x + m;
                }
                // The casts truncate the float coordinates toward zero.
                return new MPoint((int)x, (int)y);
            }

            else return new MPoint(128, 128);
        }

        public MachineSubDef SubDef(Orientation view)
        {
            return MachineDatabase.Instance.machines[_machineindex].GetSubDef(view, TotalFeetpair);
        }
        public MachineSubDef SubDefPerspective(Orientation view, bool isCouplingLeft)
        {
            return MachineDatabase.Instance.machines[_machineindex].GetSubDefPerspective(view, TotalFeetpair, isCouplingLeft);
        }

        /// <summary>
        /// Throws if no sub-definition exists for this view, since the result of SubDef is used
        /// without a null check.
        /// </summary>
        public CouplingMode GetCouplingMode(Orientation view)
        {
            return SubDef(view).Mode;
        }

        public double Feet(int f)
        {
            return Values[f];
        }

        public void RemoveFoot()
        {
            TotalFeetpair--;
           
        }

        public void AddFoot()
        {
            TotalFeetpair++;
        }

        /// <summary>
        /// Only indices within the current pair count are accepted, which keeps the reserved
        /// negative keys out of reach of this method.
        /// </summary>
        public void SetFeet(int p, double delta_distance)
        {
            if (p < 0 || p >= TotalFeetpair)
                throw new ArgumentOutOfRangeException("p");
            Values[p] = delta_distance;
        }

        public bool HaveFeetValue(int f)
        {
            return Values.ContainsKey(f);
        }
        public bool HaveFS
        {
            get
            {
                double value_fs;
                return Values.TryGetValue(FS_INDEX, out value_fs);
            }
            // Assigning true does nothing; an FS value only appears through the FS setter.
            set
            {
                if (!value) Values.Remove(FS_INDEX);
            }
        }
        public bool HaveSC { get { return Values.ContainsKey(SC_INDEX); } }
        public bool HaveSM { get { return Values.ContainsKey(SM_INDEX); } }

        public bool HaveDiameter { get { return Values.ContainsKey(CD_INDEX); } }

        public double FS
        {
            get { return Values[FS_INDEX]; }
            set { Values[FS_INDEX] = value; }
        }

        public double SM
        {
            get { return Values[SM_INDEX]; }
            set { Values[SM_INDEX] = value; }
        }

        public double SC
        {
            get { return Values[SC_INDEX]; }
            set { Values[SC_INDEX] = value; }
        }

        public bool SoftfootIsDone { get; set; }

        public string GivenName { get; set; }

        /// <summary>
        /// A measurement counts only if it has more than two unit pairs.
        /// </summary>
        public int NumberOfMeasurements
        {
            get
            {
                if (measurements == null)
                    return 0;
                //count valid measurement results
                List<CouplingMeasurement> measurementlist = new List<CouplingMeasurement>();
                foreach (CouplingMeasurement cm in measurements)
                {
                    if (cm.Pairs.Length > 2)
                        measurementlist.Add(cm);
                }
                return measurementlist.Count;
            }
        }

        internal void AddMeasurement(CouplingMeasurement unitPair)
        {
            measurements.Add(unitPair);
            // Clearing the manual position means the stored position no longer applies once new
            // measurement data is added.
            ManualPosition = null;
        }

        public SoftfootResultModel SoftfootResults { get { return _softfootResult; } set { _softfootResult = value; } }
        private SoftfootResultModel _softfootResult = new SoftfootResultModel();
    }

    public struct ThermalCompensation
    {
        public double Offset;
        public double Angle;

        public ThermalCompensation(double Offset, double Angle)
        {
            this.Offset = Offset;
            this.Angle = Angle;
        }
    }

    public struct FootConstraint
    {
        public double? vLimit;
        public double? hLimit;

        /// <summary>
        /// vLimit is not nullable here, so this constructor always sets a vertical limit; only a
        /// default-constructed value has both limits null.
        /// </summary>
        public FootConstraint(double vLimit, double? hLimit)
        {
            this.vLimit = vLimit;
            this.hLimit = hLimit;
        }

        /// <summary>
        /// Locked only when both limits are present and both are exactly zero.
        /// </summary>
        public bool isLock { get { return vLimit.HasValue && hLimit.HasValue && vLimit.Value == 0 && hLimit.Value == 0; } }
    }

    public class CouplingMeasurement : IComparable<CouplingMeasurement>
    {
        public int Id;
        public UnitPair[] Pairs;
        public MeasurementAdjustment Adjustment;
        public Measuringmethod Method;
        public string Note;

        public CouplingMeasurement(int id, MeasurementAdjustment compensation, 
            UnitPair[] pairs, Measuringmethod method)
        {
            Id = id;
            Pairs = pairs;
            Adjustment = compensation;
            Method = method;
        }

        /// <summary>
        /// Orders measurements by Id alone, so sorting a list puts them in Id order whatever their
        /// contents.
        /// </summary>
        public int CompareTo(CouplingMeasurement other)
        {
            return Id.CompareTo(other.Id);
        }
    }
}
