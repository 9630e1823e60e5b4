/*
 * Holds the flange measurement setup: circle diameters keyed by letter, points per circle,
 * direction, measuring order, overlap count, section count and tolerance limits. YAXLib attributes
 * choose which properties and fields go to XML and in what order. Point angles are worked out from
 * the point count and the direction. Helpers check and trim the diameters, and UpdateOverlapNumber
 * sets the overlap count from the circle count and the split angle. Clone copies every field but
 * shares the tolerance definition object.
 */
using System;
using System.Collections.Generic;
using YAXLibCE;
using System.Linq;

namespace Measurements.FlangeFlatness {
	[YAXSerializableType ( FieldsToSerialize = YAXSerializationFields.PublicPropertiesOnly )]
	public class FlangeConfig : ICloneable {
		/// <summary>
		/// Maps letter keys to diameters. CircleCount and DiaA to DiaE read from this map, and a
		/// missing letter reads as 0.
		/// </summary>
		Dictionary<string, double> _circles = new Dictionary<string, double>();

		public void AddCircle(double diameter) {
			if ( _circles.Count >= 5 ) {
				throw new Exception ( "Maximum 5 circles are allowed (A, B, C, D, E /*, F, G, H, I, J*/)." );
			}
			// The key is the first unused letter, so the first circle is "A" and the fifth is "E".
			// A removed letter is taken again by the next added circle.
			int n = 1;
			while ( _circles.ContainsKey ( GetExcelColumnName ( n ) ) )
				n += 1;
			string index = GetExcelColumnName ( n );
			_circles.Add ( index, diameter );
		}
		/// <summary>
		/// Removing a letter that is not present does nothing.
		/// </summary>
		public void RemoveCircle(string id) {
			_circles.Remove ( id );
		}
		[YAXSerializableField ()]
		[YAXSerializeAs ( "number_of_circles" )]
		[YAXOrder ( 1 )]
		public int CircleCount {
			get { return _circles.Count; }
		}
		[YAXSerializableField ()]
		[YAXSerializeAs ( "Diameter-A" )]
		[YAXOrder ( 2 )]
		public double DiaA { get { return  _circles.ContainsKey("A") ? _circles["A"]:0; } }
		[YAXSerializableField ()]
		[YAXSerializeAs ( "Diameter-B" )]
		[YAXOrder ( 3 )]
		public double DiaB { get { return _circles.ContainsKey ( "B" ) ? _circles["B"] : 0; } }
		[YAXSerializableField ()]
		[YAXSerializeAs ( "Diameter-C" )]
		[YAXOrder ( 4 )]
		public double DiaC { get { return _circles.ContainsKey ( "C" ) ? _circles["C"] : 0; } }
		[YAXSerializableField ()]
		[YAXSerializeAs ( "Diameter-D" )]
		[YAXOrder ( 5 )]
		public double DiaD { get { return _circles.ContainsKey ( "D" ) ? _circles["D"] : 0; } }
		[YAXSerializableField ()]
		[YAXSerializeAs ( "Diameter-E" )]
		[YAXOrder ( 6 )]
		public double DiaE { get { return _circles.ContainsKey ( "E" ) ? _circles["E"] : 0; } }
		/// <summary>
		/// Returns the live dictionary, so edits made through it change this config directly.
		/// </summary>
		public Dictionary<string, double> Circles {
			get { return _circles; }
		}

		[YAXSerializableField ()]
		[YAXSerializeAs ( "points_per_circle" )]
		[YAXOrder ( 0 )]
		int _pointsPerCircle = 24;
		public int PointsPerCircle {
			get { return _pointsPerCircle; }
			set {
				if ( value < 3 || value > 180 )
					throw new Exception ( "Must measure between 3 - 180 points per circle." );
				_pointsPerCircle = value;
			}
		}
		/// <summary>
		/// The setter rounds 360 / value to a point count; for example, 15° gives 24 points and 7°
		/// gives 51. A count outside 3–180 throws.
		/// </summary>
		public double SplitAngle {
			get { return 360.0 / _pointsPerCircle; }
			set {
				int ppc = (int)Math.Round ( 360.0 / value );
				if ( ppc < 3 || ppc > 180 )
					throw new Exception ( "Must choose a split angle giving between 3 - 180 points per circle." );
				_pointsPerCircle = ppc;
			}
		}
		[YAXSerializableField ()]
		[YAXSerializeAs ( "start_angle" )]
		[YAXOrder ( 15 )]
		double _startAngle;
		public double StartAngle {
			get { return _startAngle; }
			set { _startAngle = value; }
		}
		[YAXSerializableField ()]
		[YAXSerializeAs ( "anti_clockwise" )]
		[YAXOrder ( 14 )]
		bool anti_clockwise {
			get { return !_measureClockWise; }
			set { _measureClockWise = !value; }
		}
		/// <summary>
		/// A file without an order element keeps the ZigZagInnerFirst default.
		/// </summary>
		[YAXSerializableField ()]
		[YAXSerializeAs ( "order" )]
		[YAXErrorIfMissed ( YAXExceptionTypes.Ignore )]
		public MeasurementOrder Order {
			get { return _order; }
			set { _order = value; }
		}
		MeasurementOrder _order = MeasurementOrder.ZigZagInnerFirst;
		bool _measureClockWise = true;
		public bool MeasureClockWise {
			get {
				return _measureClockWise;
			}
			set {
				_measureClockWise = value;
			}
		}
		int _overlapNumber = 2;
		[YAXSerializableField ()]
		[YAXSerializeAs ( "overlap_number" )]
		[YAXErrorIfMissed ( YAXExceptionTypes.Ignore )]
		[YAXOrder ( 90 )]
		public int OverlapNumber {
			get { return _overlapNumber; }
			set {
				_overlapNumber = value;
			}
		}
		int _numberOfSections;

		[YAXSerializableField ()]
		[YAXSerializeAs ( "number_of_sections" )]
		[YAXOrder ( 100 )]
		public int NumberOfSections {
			get { return _numberOfSections; }
			set {
				switch ( value ) {
					case 0:
					case 4: _numberOfSections = value; break;
					default: throw new Exception ( "Must measure between 0 or 4 sections." );
				}
			}
		}
		bool _isPartialFlange;
		[YAXSerializableField ()]
		[YAXSerializeAs ( "part_of_flange" )]
		[YAXErrorIfMissed ( YAXExceptionTypes.Ignore )]
		[YAXOrder ( 101 )]
		public bool IsPartialFlange {
			get { return _isPartialFlange; }
			set { _isPartialFlange = value; }
		}

		[YAXSerializableField ()]
		[YAXSerializeAs ( "tolerance_definition" )]
		[YAXOrder ( 150 )]
		FlangeFlatnessToleranceDefinition _toleranceDefinition = new FlangeFlatnessToleranceDefinition ();
		public FlangeFlatnessToleranceDefinition ToleranceDefinition {
			get {
				return _toleranceDefinition;
			}
			set {
				_toleranceDefinition = value;
			}
		}

		/// <summary>
		/// Angles start at 0° and step by SplitAngle, positive when measuring clockwise and
		/// negative otherwise; 24 points clockwise give 0, 15, …, 345. A new array is built on each
		/// read.
		/// </summary>
		public double[] Angles {
			get {
				double[] angs = new double[this._pointsPerCircle];
				for ( int i = 0; i < this._pointsPerCircle; i += 1 ) {
					if ( this.MeasureClockWise )
						angs[i] = this.SplitAngle * i;
					else
						angs[i] = -this.SplitAngle * i;
				}
				return angs;
			}
		}

		#region Factory methods
		public virtual object Clone () {
			var clone = new FlangeConfig ();
			this.FillClone ( clone );
			return clone;
		}
		/// <summary>
		/// The circle dictionary is copied, but the tolerance definition is the same object, so
		/// edits to its limits show in both configs.
		/// </summary>
		protected void FillClone(FlangeConfig clone) {
			clone._circles = new Dictionary<string, double> ( this._circles );
			clone._measureClockWise = this._measureClockWise;
			clone._pointsPerCircle = this._pointsPerCircle;
			clone._startAngle = this._startAngle;
			clone._numberOfSections = this._numberOfSections;
			clone._overlapNumber = this._overlapNumber;
			clone._toleranceDefinition = this._toleranceDefinition;
			clone._order = this._order;
			clone._isPartialFlange = this._isPartialFlange;
		}
		#endregion

		/// <summary>
		/// Turns 1-based numbers into letter names: 1 gives "A", 26 gives "Z" and 27 gives "AA".
		/// </summary>
		private string GetExcelColumnName ( int columnNumber ) {
			int dividend = columnNumber;
			string columnName = string.Empty;
			while ( dividend > 0 ) {
				int modulo = ( dividend - 1 ) % 26;
				columnName = Convert.ToChar ( 65 + modulo ) + columnName;
				dividend = ( dividend - modulo ) / 26;
			}
			return columnName;
		}
		/// <summary>
		/// True if any circle has a diameter of exactly 0.
		/// </summary>
		public bool MissingDiameter {
			get {
				foreach ( var kvp in _circles )
					if ( kvp.Value == 0 )
						return true;
				return false;
			}
		}
		/// <summary>
		/// Valid when the first circleCount entries in key order are named "A", "B" and so on in
		/// sequence, the first diameter is positive, and each diameter is strictly larger than the
		/// one before. Example: A = 100, B = 120 passes for a count of 2, while A = 100, B = 100
		/// fails.
		/// </summary>
		public bool DiametersValid ( int circleCount ) {
			if ( circleCount > _circles.Count )
				return false;
			var sorted = from c in _circles orderby c.Key select new KeyValuePair<string, double> ( c.Key, c.Value );
			for ( int i = 0; i < circleCount; i += 1 ) {
				if ( i == 0 )
					if ( sorted.ToList()[i].Value <= 0 )
						return false;
				if ( ( i <= 0 || !( sorted.ToList()[i].Value <= sorted.ToList()[i - 1].Value ) )&& sorted.ToList()[i].Key == ( (char)( i + 65 ) ).ToString () ) 
					continue;
				else
					return false;
			}
			return true;
		}
		/// <summary>
		/// Drops circles whose first letter lies at or past circleCount; for example, a count of 3
		/// removes "D" and "E".
		/// </summary>
		public void RemoveUnsusedDiameters(int circleCount) {
			List<string> keysToRemove = new List<string>();
			foreach ( var c in _circles )
				if ( ( c.Key.ToCharArray()[0] - 65 ) >= circleCount )
					keysToRemove.Add ( c.Key );
			foreach ( var k in keysToRemove )
				_circles.Remove ( k );
		}
		/// <summary>
		/// The overlap is ceil(15° / split) + 1 for fewer than two circles and ceil(12° / split) +
		/// 1 otherwise, with at least 3 in the first case. Example at 24 points (15°): fewer than
		/// two circles gives 2, which is raised to 3, and several circles give 2.
		/// </summary>
		public void UpdateOverlapNumber() {
			if ( CircleCount < 2 )
				this._overlapNumber = (int)Math.Ceiling ( 15.0 / SplitAngle ) + 1;
			else
				this._overlapNumber = (int)Math.Ceiling ( 12.0 / SplitAngle ) + 1;
			if ( CircleCount < 2 && _overlapNumber < 3 )
				_overlapNumber = 3;
		}
	}
}
