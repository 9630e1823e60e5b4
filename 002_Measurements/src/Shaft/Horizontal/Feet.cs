/*
 * Models the feet of a horizontally coupled machine pair and turns the machine's combined offset
 * and angle into a correction value for each foot. Distances holds the stationary and movable feet
 * in sorted lists. Feet reads those lists and evaluates the line offset + angle × distance from an
 * IOffsetAngle, optionally measured against a reference line through two locked feet.
 * HorizontalShaftAlignment creates one Distances, passes it to its offset/angle, thermal, shim and
 * feet parts, and passes itself to Feet so foot values include all three contributions.
 * ShimMachine fits a line through the shim stacks under one machine's feet, and
 * ThermalCompensationSide derives an offset and angle either directly or from two foot values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Measurements.Shaft.Horizontal   
{
    /// <summary>
    /// Holds a foot's position along the shaft and which machine it belongs to; distance and side
    /// are fixed at construction, while the contents of its shim stack can change.
    /// </summary>
    public class Foot
    {
        public Foot(double distance, bool isStationary)
        {
            _distance = distance;
            _isStationary = isStationary;
            // Every foot starts with its own empty stack, so its shim height is 0 until shims are
            // added.
            _shimStack = new ShimStack();
        }

        public double Distance { get { return _distance; } }
        public bool IsStationary { get { return _isStationary; } }

        public ShimStack ShimStack
        {
            get { return _shimStack; }
        }

        private double _distance;
        private bool _isStationary;
        private ShimStack _shimStack;
    }

    // razmak između zvijezde i zadnjeg senzora
    // razmak između zvijezde i kolektora u zvijezdi
    // razmak stopa koje se NE mogu pomicati (koje se ne miču)
    // razmak stopa koje se mogu pomicati
    public class Distances : ShaftDistances
    {            
        // listа nepomičnih stopa
        SortedList<double, Foot> _stationaryFeet = new SortedList<double, Foot>();
        // listа pomičnih stopa
        SortedList<double, Foot> _movableFeet = new SortedList<double, Foot>();
        

        /// <summary>
        /// Stationary feet are keyed by the negated distance, so StationaryFeet lists them from the
        /// largest distance to the smallest; for example, feet at 100 and 400 come out as 400, 100.
        /// SortedList.Add throws ArgumentException if a stationary foot at the same distance
        /// already exists.
        /// </summary>
        public Foot AddStationaryFoot(double distance)
        {
            Foot foot = new Foot(distance, true);
            this._stationaryFeet.Add(-distance, foot);
            return foot;
        }

        /// <summary>
        /// Looks up this exact Foot object among the values. Foot does not override Equals, so this
        /// is a reference match, and a new Foot with equal fields is not found.
        /// </summary>
        public bool IsStationaryFoot(Foot foot)
        {
            return _stationaryFeet.ContainsValue(foot);
        }

        public bool IsMovableFoot(Foot foot)
        {
            return _movableFeet.ContainsValue(foot);
        }

        /// <summary>
        /// This is a live view of the sorted values, indexed by position; the index-based getters
        /// in Feet rely on this order.
        /// </summary>
        public IList<Foot> StationaryFeet
        {
            get { return _stationaryFeet.Values; }
        }

        /// <summary>
        /// Movable feet are keyed by their plain distance, so MovableFeet runs from the smallest
        /// distance upward, the opposite order to StationaryFeet; a duplicate distance throws.
        /// </summary>
        public Foot AddMovableFoot(double distance)
        {
            Foot foot = new Foot(distance, false);
            this._movableFeet.Add(distance, foot);
            return foot;
        }

        public IList<Foot> MovableFeet
        {
            get { return _movableFeet.Values; }
        }
    }

    /// <summary>
    /// Turns the machine's offset and angle into a correction for each foot, optionally relative to
    /// a line through two locked feet. It reads the feet from the shared Distances and the offset
    /// and angle from the IOffsetAngle on every call, so results follow later changes to either.
    /// </summary>
    public class Feet 
    {
        public Feet(Distances machineCouple, IOffsetAngle offsetAngleBefore)
        {
            _distances = machineCouple;
            _offsetAngleBefore = offsetAngleBefore;
            _hasLockedFeet = false;
        }

        /// <summary>
        /// Stores both feet and sets the flag; the reference line itself is recomputed on each foot
        /// query, not here.
        /// </summary>
        public void LockFeet(Foot foot1, Foot foot2)
        {
            _lockedFoot1 = foot1;
            _lockedFoot2 = foot2;
            _hasLockedFeet = true;
        }
        /// <summary>
        /// Returns the last feet passed to LockFeet even after ClearLockedFeet, so check
        /// HasLockedFeet before using them.
        /// </summary>
        public void GetLockedFeet(out Foot foot1, out Foot foot2)
        {
            foot1 = this._lockedFoot1;
            foot2 = this._lockedFoot2;
        }

        /// <summary>
        /// Reading this can change state: if either locked foot is no longer in the stationary or
        /// movable list of the shared Distances, the flag is cleared and stays cleared until
        /// LockFeet is called again.
        /// </summary>
        public bool HasLockedFeet
        {
            get
            {
                if (_hasLockedFeet)
                {
                    if ((!_distances.IsMovableFoot(_lockedFoot1) 
                        && !_distances.IsStationaryFoot(_lockedFoot1))
                        || (!_distances.IsMovableFoot(_lockedFoot2) 
                        && !_distances.IsStationaryFoot(_lockedFoot2)))
                    {
                        _hasLockedFeet = false;
                    }
                }
                return _hasLockedFeet;
            }
        }
        
        /// <summary>
        /// Only drops the flag; the stored feet are kept, and GetLockedFeet keeps returning them.
        /// </summary>
        public void ClearLockedFeet()
        {
            _hasLockedFeet = false;
        }
        
        /// <summary>
        /// Index 0 is the stationary foot with the largest distance, because Distances uses negated
        /// keys; an index outside the list throws ArgumentOutOfRangeException.
        /// </summary>
        public double GetStationaryHorizontalFootValue(int foot)
        {
            return GetFootValue(_distances.StationaryFeet[foot], true); // horizontal
        }

        /// <summary>
        /// Index 0 is the movable foot nearest to distance 0.
        /// </summary>
        public double GetMovableHorizontalFootValue(int foot)
        {
            return GetFootValue(_distances.MovableFeet[foot], true); // horizontal
        }

        public double GetStationaryVerticalFootValue(int foot)
        {
            return GetFootValue(_distances.StationaryFeet[foot], false); // vertical
        }

        public double GetMovableVerticalFootValue(int foot)
        {
            return GetFootValue(_distances.MovableFeet[foot], false); // vertical
        }

        public double GetHorizontalFootValue(Foot foot)
        {
            return GetFootValue(foot, true); // horizontal
        }

        public double GetVerticalFootValue(Foot foot)
        {
            return GetFootValue(foot, false); // vertical
        }

        // Recalculate the reference line from the locked feet values
        private void UpdateReferenceLine()
        {
            // Each locked foot's value is computed the same way as in GetFootValue: 0 on the
            // stationary machine, and offset + angle × distance on the movable one.
            double dist1 = _lockedFoot1.Distance;
            double dist2 = _lockedFoot2.Distance;

            double val1V = _lockedFoot1.IsStationary ? 0 : _offsetAngleBefore.VerticalOffset + _offsetAngleBefore.VerticalAngle * _lockedFoot1.Distance;
            double val2V = _lockedFoot2.IsStationary ? 0 : _offsetAngleBefore.VerticalOffset + _offsetAngleBefore.VerticalAngle * _lockedFoot2.Distance;

            double val1H = _lockedFoot1.IsStationary ? 0 : _offsetAngleBefore.HorizontalOffset + _offsetAngleBefore.HorizontalAngle * _lockedFoot1.Distance;
            double val2H = _lockedFoot2.IsStationary ? 0 : _offsetAngleBefore.HorizontalOffset + _offsetAngleBefore.HorizontalAngle * _lockedFoot2.Distance;


            // These are the slope and intercept of the line through the two locked feet; the feet
            // need different distances, since equal ones divide by zero. Example: a stationary
            // foot at 500 (value 0) and a movable foot at 100 with offset 0.1 and angle 0.001
            // (value 0.2) give incline (0 − 0.2)/(500 − 100) = −0.0005 and offset 0 + 0.0005 × 500
            // = 0.25.
            _verticalIncline = (val1V - val2V) / (dist1 - dist2);
            _horizontalIncline = (val1H - val2H) / (dist1 - dist2);

            // offset = z os - kut * udaljenost
            _verticalOffset = val1V - _verticalIncline * dist1;
            _horizontalOffset = val1H - _horizontalIncline * dist1;
        }
         
        private Foot _lockedFoot1, _lockedFoot2;  // Foot locked down by operator
        /// <summary>
        /// The reference line's incline and offset are only meaningful just after
        /// UpdateReferenceLine; GetFootValue recomputes them before each use.
        /// </summary>
        private double _verticalIncline, _horizontalIncline; // Vertical & Horizontal incline angle to follow
        private double _verticalOffset, _horizontalOffset;  // Vertical & Horizontal offset
        private Distances _distances; // udaljenosti te informacije   
        /// <summary>
        /// Holds the machine's combined offset and angle. HorizontalShaftAlignment passes itself
        /// here, so the values include thermal and shim terms.
        /// </summary>
        private IOffsetAngle _offsetAngleBefore;
        private bool _hasLockedFeet;

        // Vraća vrijednost stope
        private double GetFootValue(Foot foot, bool isHorizontal)
        {
            double location = foot.Distance;

            double val = isHorizontal ? _offsetAngleBefore.HorizontalOffset : _offsetAngleBefore.VerticalOffset;
            double inc = isHorizontal ? _offsetAngleBefore.HorizontalAngle : _offsetAngleBefore.VerticalAngle;
            
            // A stationary foot always starts at 0, and a movable foot sits on the line offset +
            // angle × distance; for example, offset 0.1, angle 0.001 and distance 300 give 0.4.
            double footVal = foot.IsStationary ? 0 : val + inc * location;

            double compensationVal = 0;

            // With locked feet, the reference line is rebuilt from the current offset and angle
            // and its value at this foot is subtracted, so both locked feet come out as 0.
            // Continuing the UpdateReferenceLine example, a movable foot at 300 gives 0.4 − (0.25
            // − 0.0005 × 300) = 0.3.
            if (HasLockedFeet)
            {                
                UpdateReferenceLine();
                
                val = isHorizontal ? _horizontalOffset : _verticalOffset;
                inc = isHorizontal ? _horizontalIncline : _verticalIncline;

                compensationVal = val + inc * location;      // Floats above/below the reference line. Like a boat in the water... get it?         
            }

            return footVal - compensationVal;
        }
    }
    
    // vertikalni/horizontalni offset i kut - 6/12
    // vertikalni/horizontalni gap - 6/12
    // SoftFoot - φ2
    // ThermalCompemsation - izracun za hladenje
    public class HorizontalShaftAlignment : Measurement, IOffsetAngle
    {
        private bool _softFoot;
        private bool _mirrorview;
        private Feet _feet;
        private Distances _distances;
        private ThermalCompensation _thermalCompensation;
        private OffsetAngle _offsetAngle;
        private ShaftTolerances _tolerances;
        private Shim _shim;
        private string _MeasurementID = "";

        public string MeasurementID {
            get { return _MeasurementID; }
            set { _MeasurementID = value; }
        }
        public bool SoftFoot
        {
            get { return _softFoot; }
            set { _softFoot = value; }
        }

        public bool MirrorView
        {
            get { return _mirrorview; }
            set { _mirrorview = value; }
        }
        
        public Feet Feet {
            get { return _feet; }            
        }

        public Distances Distances {
            get { return _distances; }            
        }

        public ThermalCompensation ThermalCompensation
        {
            get { return _thermalCompensation; }
        }

        public OffsetAngle OffsetAngle
        {
            get { return _offsetAngle; }
        }

        public ShaftTolerances Tolerances
        {
            get { return _tolerances; }
        }

        public Shim Shim
        {
            get { return _shim; }
        }

        public HorizontalShaftAlignment()
        {               
            _softFoot = false;
            _mirrorview = false;
            // One Distances instance is handed to the offset/angle, thermal, shim and feet parts,
            // so feet added to it are seen by all of them.
            _distances = new Distances();
            _offsetAngle = new OffsetAngle( _distances);
            _thermalCompensation = new ThermalCompensation(_distances);
            _shim = new Shim(_distances);
            // Feet gets this object as its IOffsetAngle, so foot values use the summed offset and
            // angle below rather than the raw measurement alone.
            _feet = new Feet(_distances, this);
            

            // Create standard tolerance components            
            _tolerances = new ShaftTolerances(this);            
        }
        
        // returns offset with thermal compensation
        public double VerticalOffset {
            // The shim term is the movable shim line minus the stationary one, recomputed from the
            // current stacks on every read.
            get { return this._offsetAngle.VerticalOffset + this._thermalCompensation.VerticalOffset + this._shim.VerticalOffset; }            
        }

        // returns Angle with thermal compensation
        public double VerticalAngle {
            get { return this._offsetAngle.VerticalAngle + this._thermalCompensation.VerticalAngle + this._shim.VerticalAngle; }            
        }
        
        //returns offset with thermal compensation
        public double HorizontalOffset {
            // Shim contributes nothing here, because its horizontal offset and angle are fixed at
            // 0.
            get { return this._offsetAngle.HorizontalOffset + this._thermalCompensation.HorizontalOffset + this._shim.HorizontalOffset; }            
        }

        // returns Angle with thermal compensation
        public double HorizontalAngle {
            get { return this._offsetAngle.HorizontalAngle + this._thermalCompensation.HorizontalAngle + this._shim.HorizontalAngle; }
        }

        // returns horizontal Gap
        public double HorizontalGap
        {
            // The gap is the angle scaled by the coupling diameter; for example, an angle of
            // 0.0005 and a diameter of 100 give 0.05.
            get { return this.HorizontalAngle * this._distances.DiameterCoupling;}
        }

        // returns vertical Gap
        public double VerticalGap
        {
            get { return this.VerticalAngle * this._distances.DiameterCoupling; }
        }
                
    }

    /// <summary>
    /// Keeps the ordered list of shim thicknesses under one foot, summed into Height.
    /// </summary>
    public class ShimStack
    {
        public void AddShim(double shim)
        {
            this._shimStack.Add(shim);
        }

        /// <summary>
        /// A read-only wrapper over the live list, so later AddShim calls show through it.
        /// </summary>
        public ReadOnlyCollection<double> AddedShim
        {
            get { return this._shimStack.AsReadOnly(); }
        }

        public void ClearAll()
        {
            this._shimStack.Clear();
        }


        /// <summary>
        /// Height is the plain sum of every added shim, and 0 for an empty stack. Values are summed
        /// as given, with no check against Shim.ShimThicknesses.
        /// </summary>
        public double Height
        {
            get {
                double height = 0;
                foreach (double shim in this._shimStack)
                    height += shim;
                return height;
            }
        }

        
        private List<double> _shimStack = new List<double>();
    }

    /// <summary>
    /// Fits a line through the shim heights under one machine's feet, so that height = Offset +
    /// Angle × distance. It takes the tallest stack as one anchor and the foot whose line to it is
    /// flattest as the other, and recomputes on every read of Offset or Angle.
    /// </summary>
    public class ShimMachine
    {
        public ShimMachine(Distances distances, bool isStationary)
        {
            this._distances = distances;
            this._isStationary = isStationary;
        }

        // Daje ofset stroja
        public double Offset
        {
            get
            {
                // Recomputed from the current stacks on each read, so no call order is needed
                // after adding shims.
                UpdateAngleOffset();
                return _offset;
            }
        }

        // Daje kut stroja
        public double Angle
        {
            get
            {
                UpdateAngleOffset();
                return _angle;
            }
        }

        public void ClearAll()
        {
            foreach (Foot foot in Feet)
                foot.ShimStack.ClearAll();
        }

        // Da li je motor stacioniran ili pomičan
        private IList<Foot> Feet
        {
            // Picks the stationary or movable list from the shared Distances on every access, so
            // feet added later are included.
            get { return (this._isStationary ? _distances.StationaryFeet : _distances.MovableFeet); }
        }

        private void UpdateAngleOffset()
        {
            IList<Foot> feet = Feet;            
            // With fewer than two feet no line can be drawn, so offset and angle fall back to 0.
            if (feet.Count < 2)
            {
                this._angle = 0;
                this._offset = 0;
                return;
            }
            
            // Find the largest shim stack height
            Foot largest = feet[0], second_largest = feet[1];
            
            // Uzima najveću vrijednost sa svih shims i stavlja da je to reference #1 metoda
            for (int i = 0; i < feet.Count; i++)
            {
                // The strict comparison keeps the first foot on ties; for example, stacks of 0.5,
                // 0.2 and 0.5 select the first 0.5.
                if (feet[i].ShimStack.Height > largest.ShimStack.Height)
                    largest = feet[i];
            }           
            

            

            // A sad nadje najmanju nagibnu vrijednost        #2 metoda             
            double leastAngularIncline = double.PositiveInfinity;

            // Among all other feet, this keeps the one with the smallest absolute slope to the
            // tallest stack, and the first one wins ties. Example: the tallest stack is 0.5 at
            // 100; the others are 0.2 at 300 (slope 0.0015) and 0.4 at 500 (slope 0.00025), so the
            // foot at 500 is selected.
            foreach(Foot foot in feet)
            {
                if (foot != largest)
                {                     
                    double trenutna_vrijednost_nagiba = Math.Abs((foot.ShimStack.Height - largest.ShimStack.Height) / (foot.Distance - largest.Distance));
                    if (trenutna_vrijednost_nagiba < leastAngularIncline)
                    {
                        leastAngularIncline = trenutna_vrijednost_nagiba;
                        second_largest = foot; // zove se second largest jer prvo povezuje 
                    }
                }
            }            
            // Kut se dobiva : (shim 1 - shim 2) / (udaljenost 1 - udaljenost 2)
            // Kut se će dobiti nakon što se izmedu ove dvije promjene shims
            this._angle = (second_largest.ShimStack.Height - largest.ShimStack.Height) / (second_largest.Distance - largest.Distance);
            // This is the intercept at distance 0 of the line through both anchors. For the
            // example, the angle is (0.4 − 0.5)/(500 − 100) = −0.00025 and the offset is 0.5 +
            // 0.00025 × 100 = 0.525.
            this._offset = largest.ShimStack.Height - this._angle * largest.Distance;
        }
        
        Distances _distances;
        bool _isStationary;
        double _offset;
        double _angle;
    }

    /// <summary>
    /// Combines the shim lines of both machines into a vertical offset and angle for IOffsetAngle.
    /// Its horizontal terms are always 0.
    /// </summary>
    public class Shim : IOffsetAngle
    {
        // Dodaje shims  da bi se subtenzirala ili ugočila stopa
        /// Ovo se ne poništava sa svojim softFoot ili drugim varijablama na kraju, tako da sam treba zbrajati visinske razlike na svojem kraju        

        public Shim(Distances distances)
        {
            // Both machines read the same shared Distances and differ only in which foot list they
            // use.
            _stationaryVertical = new ShimMachine(distances, true);
            _movableVertical = new ShimMachine(distances, false);
        }

        
        // Stack up of predefined shims that can be inserted into a foot
        public static double[] ShimThicknesses
        {
            get {
                // Nine standard thicknesses in ascending order, shared by all instances.
                return _shimThicknesses;
            }
        }

        /// <summary>
        /// Empties the shim stack of every foot on both machines; the feet themselves stay in
        /// Distances.
        /// </summary>
        public void ClearAll()
        {
            this._movableVertical.ClearAll();
            this._stationaryVertical.ClearAll();
        }
        
        // Vertical and horizontal shims need to be supported, but a change of plane is necessary
        // Vertical offset must be non-symmetric so we took movable.Offset and subtracted stationary.Offset

        // returns verticalOffset from shims
        public double VerticalOffset
        {
            // Movable line minus stationary line; identical shim lines under both machines cancel
            // to 0.
            get { return this._movableVertical.Offset - this._stationaryVertical.Offset; }            
        }

        // returns verticalAngle from shims
        public double VerticalAngle
        {
            get { return this._movableVertical.Angle - this._stationaryVertical.Angle; }            
        }

        // returns Horizontal offset from shims
        public double HorizontalOffset
        {
            get { return 0; }            
        }

        // returns Horizontal angle from shims
        public double HorizontalAngle
        {
            get { return 0; }            
        }

        ShimMachine _stationaryVertical;
        ShimMachine _movableVertical;

        static readonly double[] _shimThicknesses = { 0.05, 0.1, 0.2, 0.4, 0.5, 0.7, 1, 2, 3 };
    }

    /// <summary>
    /// Holds one machine's thermal growth as an offset and angle, given either directly or as
    /// values at two feet. Setting Offset or Angle leaves feet mode and SetFootCompensation enters
    /// it; in feet mode the line is rebuilt on each read of Offset or Angle.
    /// </summary>
    public class ThermalCompensationSide
    {
        public ThermalCompensationSide(bool isStationary)
        {
            this._isStationary = isStationary;
        }

        // Returns Compensation state: none, OA or feet
        public ThermalCompensationState State
        {
            get
            {
                // Feet mode wins whenever both feet are set, even if an offset or angle was stored
                // earlier; with no feet and an offset and angle of exactly 0, the state is None.
                if (_foot1 != null && _foot2 != null)
                    return ThermalCompensationState.Feet;
                else if (_offset != 0 || _angle != 0)
                    return ThermalCompensationState.OffsetAngle;
                else
                    return ThermalCompensationState.None;
            }
        }

        public void ClearAll()
        {
            // Clears both modes, so State becomes None.
            this._angle = this._offset = 0; // {Reset offsets}
            this._foot1 = _foot2 = null; // {Reset feet}               
        }

        /// <summary>
        /// Enters feet mode without computing anything; the line is derived on the next read of
        /// Offset or Angle. Passing a null foot keeps State out of feet mode.
        /// </summary>
        public void SetFootCompensation(Foot foot1, double value1, Foot foot2, double value2)
        {
            this._foot1 = foot1;
            this._foot2 = foot2;
            this._foot1Value = value1;
            this._foot2Value = value2;            
        }

        private void Update() 
        {            
            // Only feet mode recalculates; otherwise the directly set offset and angle stand.
            if (State == ThermalCompensationState.Feet)        
                if (_isStationary)
                {
                    // On the stationary side the slope is negated, while the offset stays the
                    // intercept at distance 0. Example: 0.1 at 100 and 0.3 at 300 give angle
                    // −0.001 and offset 0.1 − 0.001 × 100 = 0.
                    this._angle = (this._foot2Value - this._foot1Value) / (this._foot2.Distance - this._foot1.Distance) * -1;
                    this._offset = _foot1Value + this._angle * _foot1.Distance;
                }
                else
                {
                    // On the movable side this is the plain line through both foot values, so the
                    // same example gives angle 0.001 and offset 0. The two feet need different
                    // distances, since equal ones divide by zero.
                    this._angle = (this._foot2Value - this._foot1Value) / (this._foot2.Distance - this._foot1.Distance);
                    this._offset = this._foot1Value - this._angle * this._foot1.Distance;
                }                            
        }

        /// <summary>
        /// Uses the stored offset and angle without calling Update, so in feet mode it reflects the
        /// last read of Offset or Angle.
        /// </summary>
        public double GetFootCompensation(Foot foot)
        {
            return this._offset + foot.Distance * this._angle;
        }

        public double Offset
        {
            get
            {
                Update();
                return this._offset;
            }
            set
            {
                // Setting a value drops the feet and switches to direct mode; the other stored
                // value (angle or offset) is kept.
                this._foot1 = this._foot2 = null;
                this._offset = value;
            }
        }
        
        public double Angle
        {
            get
            {
                Update();
                return this._angle;
            }
            set
            {
                this._foot1 = this._foot2 = null;
                this._angle = value;
            }
        }


        Foot _foot1, _foot2;
        double _foot1Value, _foot2Value;
        bool _isStationary;
        double _offset, _angle;
    }
}
