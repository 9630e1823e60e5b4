/*
 * Models one circle of a flange as a fixed ring of points at the configured angles, plus a second
 * list of points in the order they were measured. Points raise measured and cleared events, which
 * the circle uses to keep that list current and to work out which points may be measured next.
 * Best-fit, gravity and reference calls pass the measured points to the reference plane, while the
 * waviness methods read MeasuredValues. Unmeasured points can be filled in by interpolating
 * between their angular neighbours.
 */
using System;
using System.Collections.Generic;
using Measurements.Utilities.Calculations;
using Measurements.Flatness;
using System.Linq;
namespace Measurements.FlangeFlatness {
	public class FlangeCircle : IFlatnessPoints<FlangePoint> {
		string _id;
		double _diameter;
		FlatnessStatistics<FlangePoint> _statistics;
		ReferencePlane<FlangePoint> _referenceHandler;
		ToleranceHandlerFlangeFlatness _tolHandler;
		FlangeConfig _config;
		List<FlangePoint> _points;
		List<FlangePoint> _measuredPoints;
		/// <summary>
		/// Builds a copy with a fresh reference plane and a cloned config, but with the same
		/// tolerance handler and gravity curve. Each measured record is placed on the point that
		/// has the same one-based index.
		/// </summary>
		public FlangeCircle(FlangeCircle circle) : this(circle._id, circle._diameter, new ReferencePlane<FlangePoint>(), (FlangeConfig)circle._config.Clone(), circle._tolHandler) {
			foreach(FlangePoint p in circle.MeasuredPoints) {
				this.Points[p.Index - 1].Record = p.Record;
			}
			this._referenceHandler._curve = circle._referenceHandler._curve;
		}

		public FlangeCircle ( string id, double diameter, ReferencePlane<FlangePoint> referenceHandler, FlangeConfig config, ToleranceHandlerFlangeFlatness toleranceHandler ) {
			_id = id;
			_diameter = diameter;
			_referenceHandler = referenceHandler;
			_config = config;
			_tolHandler = toleranceHandler;
			_points = new List<FlangePoint> ( config.PointsPerCircle );
			_measuredPoints = new List<FlangePoint> ( config.PointsPerCircle );
			// When any configured circle has a zero diameter, every circle lays out its points
			// with diameter 1, which is radius 0.5.
			double radius = ( config.MissingDiameter ? 1 : _diameter ) / 2;
			var angs = config.Angles;
			for ( int i = 0; i < config.PointsPerCircle; i += 1 ) {
				double ang = angs[i];
				// Angles are in degrees; point i gets index i + 1, so indices run from 1 to
				// PointsPerCircle.
				var loc = new PointD ( radius * Math.Cos ( ang * Math.PI / 180 ), radius * Math.Sin ( ang * Math.PI / 180 ) );
				var point = new FlangePoint ( i + 1, ang, loc, referenceHandler );
				point.id = id;
				point.ToleranceHandler = _tolHandler;
				_points.Add ( point );
				point.PointMeasured += OnPointMeasured;
				point.PointCleared += OnPointCleared;
			}
			_statistics = new FlatnessStatistics<FlangePoint> ( this );
			UpdateAllPointStatuses ();
		}
		public string Id {
			get { return _id; }
		}
		public double Diameter {
			get { return _diameter; }
			set { _diameter = value; }
		}
		public FlatnessStatistics<FlangePoint> Statistics {
			get { return _statistics; }
		}
		/// <summary>
		/// Points is a read-only view, while PointsRaw hands out the list itself.
		/// </summary>
		public IList<FlangePoint> Points { get { return _points.AsReadOnly (); } }
		public IList<FlangePoint> PointsRaw {
			get { return _points; }
		}
		public IList<FlangePoint> MeasuredPoints { get { return _measuredPoints.AsReadOnly (); } }
		/// <summary>
		/// Values come in measurement order, not index order, and the waviness methods see them in
		/// that order.
		/// </summary>
		public IList<double> MeasuredValues {
			get {
				var values = new List<double> ();
				foreach ( var p in _measuredPoints )
					values.Add ( p.Value );
				return values.AsReadOnly ();
			}
		}
		public GravityCurve<FlangePoint> Curve {
			get{ return _referenceHandler._curve; }
		}
		#region Point Handling
		void OnPointCleared ( object sender, EventArgs e ) {
			FlangePoint point = (FlangePoint)sender;
			this._measuredPoints.Remove ( point );
			UpdateAllPointStatuses ();
		}
		void OnPointMeasured ( object sender, EventArgs e ) {
			FlangePoint point = (FlangePoint)sender;
			this._measuredPoints.Add ( point );
			UpdateAllPointStatuses ();
		}
		FlangePoint[] PointsToArray ( IFlatnessPoints<FlangePoint> points ) {
			var fpArray = new FlangePoint[points.MeasuredPoints.Count];
			points.MeasuredPoints.CopyTo ( fpArray, 0 );
			return fpArray;
		}
		FlangePoint GetPoint ( int pointIndex ) { return _points[pointIndex - 1]; }

		/// <summary>
		/// Adopts the given lists as they are and hooks their points' events. The previous list
		/// objects are emptied first, so anyone else holding them sees them empty too.
		/// </summary>
		public void ReplacePointLists ( List<FlangePoint> points, List<FlangePoint> measuredPoints ) {
			this._points.Clear ();
			this._measuredPoints.Clear ();
			this._points = points;
			this._measuredPoints = measuredPoints;
			foreach(var p in this._points) {
				p.PointMeasured += this.OnPointMeasured;
				p.PointCleared += this.OnPointCleared;
			}
		}
		#endregion
		#region Reference Methods
		public void SetBestFit ( BestFitMode mode ) {
			_referenceHandler.SetBestFit ( PointsToArray ( this ), mode );
		}
		public void SetGravityCompensation () {
			_referenceHandler.SetGravityCompensation ( PointsToArray ( this ) );
		}
		public void SetGravityCompensation ( GravityCurve<FlangePoint> curve ) {
			_referenceHandler._curve = curve;
		}
		public void SetBestReference ( BestReferenceMode bestReferenceMode ) {
			_referenceHandler.SetBestReference ( PointsToArray(this), bestReferenceMode );
		}

		public void SetBestReference () {
			_referenceHandler.SetBestReference ( PointsToArray( this ), BestReferenceMode.Global );
		}
		#endregion

		#region Circle Handling
		public double[] CalculateMaxWaviness ( double wavinessAngle ) {
			return Measurements.Utilities.Calculations.Statistics.WavinessMeltelio ( MeasuredValues, wavinessAngle );
		}
		public double[] CalculateAngleWaviness ( double wavinessAngle ) {
			return Measurements.Utilities.Calculations.Statistics.WavinessPeakToPeak ( MeasuredValues, wavinessAngle );
		}
		public double[] LongWaviness {
			get { return CalculateMaxWaviness ( 90 ); }
		}
		public double[] ShortWaviness {
			get { return CalculateMaxWaviness ( 10 ); }
		}
		/// <summary>
		/// Reads the values from a copy built by the copy constructor rather than from this
		/// circle's own list.
		/// </summary>
		public double[] CalculateWaviness ( int length ) {
			var copy = new FlangeCircle ( this );
			return Measurements.Utilities.Calculations.Statistics.WavinessMeltelio ( copy.MeasuredValues, length );
		}

		/// <summary>
		/// For each unmeasured point, walks forward to the next measured point, wrapping past the
		/// last index, and backward to the previous one, then interpolates linearly by angle.
		/// Example at 15° steps, clockwise: a point at 30° between measured points at 45° (value 2)
		/// and 15° (value 4) gets deltas of -15 and -15 and a value of 3. If no point is measured,
		/// both neighbours default to value 0 and angle 0.
		/// </summary>
		public void InterpolateUnmeasuredPoints () {
			var pointsSorted = Points.OrderBy ( p => p.Index ).ToList ();
			for ( int n = 0; n < pointsSorted.Count; n += 1 ) {
				var currentPoint = pointsSorted[n];
				if ( !currentPoint.IsMeasured ) {
					double y1 = 0, x1 = 0;
					for ( int i = 0; i < pointsSorted.Count; i += 1 ) {
						int index = this.ModulusPositive ( n + 1 + i, _config.PointsPerCircle );
						var nextMeasuredPoint = pointsSorted[index];
						if ( nextMeasuredPoint.IsMeasured ) {
							y1 = nextMeasuredPoint.RawValue;
							x1 = nextMeasuredPoint.Angle;
							break;
						}
					}
					double y2 = 0, x2 = 0;
					for ( int i = 0; i < pointsSorted.Count; i += 1 ) {
						int index = this.ModulusPositive ( n - 1 - i, _config.PointsPerCircle );
						var lastMeasuredPoint = pointsSorted[index];
						if ( lastMeasuredPoint.IsMeasured ) {
							y2 = lastMeasuredPoint.RawValue;
							x2 = lastMeasuredPoint.Angle;
							break;
						}
					}
					// ConvertAngle keeps differences within ±180°, so a gap across 0°, such as a
					// current point at 0° and a previous one at 345°, counts as -15 rather than
					// 345.
					var deltaX1 = ConvertAngle ( currentPoint.Angle - x1 );
					var deltaX2 = ConvertAngle ( x2 - currentPoint.Angle );
					var y = LinearInterpolate ( y1, y2, deltaX1, deltaX2 );
					// The record's flag takes the point's old interpolated state before the point
					// itself is marked as interpolated.
					currentPoint.Record = new MeasurementRecord();
					currentPoint.Record.ValueY = y;
					currentPoint.Record.IsInterpolated = currentPoint.IsInterpolated;
					currentPoint.IsInterpolated = true;
				}
			}
		}

		double LinearInterpolate ( double y1, double y2, double delta1, double delta2) {
			return y1 + ( ( y2 - y1 ) / ( delta1 + delta2 ) ) * delta1;
		}

		double ConvertAngle(double angle) {
			if ( angle < -180 ) {
				return angle + 360;
			}
			else if ( angle > 180 ) {
				return angle - 360;
			}
			return angle;
		}

		/// <summary>
		/// Unlike %, the result lies in [0, b) even for negative a; for example, -1 with b = 24
		/// gives 23.
		/// </summary>
		int ModulusPositive(int a, int b) {
			var r = a % b;
			return r >= 0 ? r : b + r;
		}

		/// <summary>
		/// True only when every point, measured or not, is currently allowed to be measured.
		/// </summary>
		public bool CircleContainsEnoughPoints () {
			bool output = true;
			foreach ( var point in _points )
				output = output && point.IsAllowedToMeasure;
			return output;
		}
		void UpdateAllPointStatuses () {
			foreach ( var p in _points )
				p.IsAllowedToMeasure = PointAllowedToMeasure(p);
		}
		/// <summary>
		/// Walks back through lower indices. A measured point reached within 60° allows p, a gap
		/// over 60° met first denies it, and running out of points allows it. Example at 15° steps
		/// with nothing measured: the points at 0° to 60° are allowed, and the point at 75° is not.
		/// </summary>
		bool PointAllowedToMeasure(FlangePoint p) {
			int i = p.Index;
			if ( i == 1 )
				return true;
			for ( int j = i - 1; j >= 1; j -= 1 ) {
				FlangePoint next = GetPoint ( j );
				if ( Math.Abs ( p.Angle - next.Angle ) > 60 )
					return false;
				if ( next.IsMeasured )
					return true;
			}
			return true;
		}
		#endregion
	}
}
