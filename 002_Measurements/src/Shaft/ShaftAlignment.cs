/*
 * Fits a shaft-alignment model to PSD readings taken at several rotation angles. It turns the
 * fitted positions into offsets and angles, then checks those against tolerance limits kept in a
 * table backed by the registry. OffsetAngle collects measurement points, and each addition runs a
 * least-squares fit of PsdY = -X·sin(a) + Y·cos(a) + Dr for both the stationary and the movable
 * side, storing the results in one ShaftAlignmentPosition. A manual position, when set, replaces
 * the fit, and the SetLive methods adjust single coordinates from one live reading. The offset and
 * angle getters combine that position with ShaftDistances and the fixture offset, and
 * ShaftTolerances compares their magnitudes with the selected limits.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Measurements.Utilities.Calculations;
using Microsoft.Win32;

namespace Measurements.Shaft
{
	/// <summary>
	/// Fitted or manual solution of the circle model for both units: X and Y are the sine and
	/// cosine coefficients and Dr the constant term, as UpdatePosition assigns them.
	/// </summary>
	public struct ShaftAlignmentPosition
	{
		public double StationaryX;
		public double StationaryY;
		public double StationaryDr;

		public double MovableX;
		public double MovableY;
		public double MovableDr;

		public string Note;


		/// <summary>
		/// Zeroes the six numeric coordinates; Note is left unchanged.
		/// </summary>
		public void Clear()
		{
			this.StationaryX = 0;
			this.StationaryY = 0;
			this.StationaryDr = 0;

			this.MovableX = 0;
			this.MovableY = 0;
			this.MovableDr = 0;
		}
	}


	/// <summary>
	/// Holds the measurement points and the current position and derives the alignment results from
	/// them; OffsetAngleChanged is raised after changes that can alter those results.
	/// </summary>
	public class OffsetAngle : IOffsetAngle
	{
		/// <summary>
		/// When true, both offset getters return the negated value; the angle getters are not
		/// affected.
		/// </summary>
		public bool MirrorResult;

		IShaftDistances _distances;

		public OffsetAngle(IShaftDistances distances)
		{
			this._distances = distances;
		}

		public IShaftDistances Distances
		{
			get { return _distances; }
		}




		#region Measurement points
		/// <summary>
		/// Appends the points and refits at once, so the position follows every addition once more
		/// than two points exist; with a manual position set, the fit is skipped.
		/// </summary>
		public void AddMeasurementPoint(params ShaftAlignmentMeasurementPoint[] point)
		{
			_measurementPoints.AddRange(point);
			UpdatePosition();
		}

		#endregion



		public event EventHandler OffsetAngleChanged;
		private void OnOffsetAngleChanged()
		{
			if (this.OffsetAngleChanged != null)
				this.OffsetAngleChanged(this, EventArgs.Empty);
		}


		/// <summary>
		/// Subtracted from DistanceSC in the offset formulas and, doubled, from DistanceSM in the
		/// angle formulas; 23 by default.
		/// </summary>
		public double PsdFixtureOffset
		{
			get { return _psdFixtureOffset; }					
			set { _psdFixtureOffset = value; }               
		}                                                    
		double _psdFixtureOffset = 23;                       
		List<ShaftAlignmentMeasurementPoint> _measurementPoints = new List<ShaftAlignmentMeasurementPoint>();



		

		/// <summary>
		/// Read-only view over the live list, so later additions show through it.
		/// </summary>
		public ReadOnlyCollection<ShaftAlignmentMeasurementPoint> MeasurementPoints
		{
			get { return _measurementPoints.AsReadOnly(); }
		}

		/// <summary>
		/// When non-null this overrides the fit: UpdatePosition returns early and HavePosition
		/// reports true.
		/// </summary>
		private ShaftAlignmentPosition? _manualPosition;
		/// <summary>
		/// Get or set a manual position
		/// </summary>
		public ShaftAlignmentPosition? ManualPosition
		{
			get { return _manualPosition; }
			set
			{
				_manualPosition = value;
				// Setting null does not restore fitted values; _position keeps the manual numbers
				// until the next successful UpdatePosition.
				if (_manualPosition != null)
					this._position = _manualPosition.Value;
				OnOffsetAngleChanged();
			}
		}

		ShaftAlignmentPosition _position;
		public ShaftAlignmentPosition Position
		{
			get { return _position; }
			set { _position = value; }
		}

		/// <summary>
		/// Spread of the residuals of the last successful fit, per side, as computed by
		/// Matrix.STDerror.
		/// </summary>
		double _STDerror_stationary;
		double _STDerror_movable;

		/// <summary>
		/// Reading this refits first, so it also raises OffsetAngleChanged whenever the fit
		/// succeeds.
		/// </summary>
		public double STDerror_S
		{
			get
			{
				/// lazy update
				this.UpdatePosition();
				return _STDerror_stationary;
			}
		}

		public double STDerror_M
		{
			get
			{
				/// lazy update
				this.UpdatePosition();
				return _STDerror_movable;
			}
		}

		/// <summary>
		/// Returns the object to its initial state, including dropping a manual position, and
		/// notifies listeners once.
		/// </summary>
		public void ClearAll()
		{
			_measurementPoints.Clear();
			_manualPosition = null;
			_position.Clear();
			_havePosition = false;
			OnOffsetAngleChanged();
		}

		/// <summary>
		/// Each point gives one row [-sin a, cos a, 1]·[X, Y, Dr] = PsdY, solved in the
		/// least-squares sense for each side. Three unknowns need at least three points; with two
		/// or fewer it returns and leaves the position as it was. Example: readings at 0°, 90°,
		/// 180° and 270° give rows [0,1,1], [-1,0,1], [0,-1,1] and [1,0,1].
		/// </summary>
		private void UpdatePosition()
		{
			if (HaveManualPosition)
				return;
			if (_measurementPoints.Count <= 2)
				return;

			try
			{
				var matrixA = new Matrix(_measurementPoints.Count, 3);
				var matrixB = new Matrix(_measurementPoints.Count, 3);
				var matrixC = new Matrix(_measurementPoints.Count, 1);
				var matrixD = new Matrix(_measurementPoints.Count, 1);

				// Both design matrices use the stationary unit's angle, so the two sides share the
				// same rows and differ only in their right-hand sides.
				for (int i = 0; i < _measurementPoints.Count; i++)
				{
					// Degrees to radians.
					double angle = (_measurementPoints[i].Stationary.Angle) * Math.PI / 180;

					matrixA[i, 0] = -Math.Sin(angle);
					matrixA[i, 1] = Math.Cos(angle);
					matrixA[i, 2] = 1;

					matrixB[i, 0] = -Math.Sin(angle);
					matrixB[i, 1] = Math.Cos(angle);
					matrixB[i, 2] = 1;

					matrixC[i, 0] = _measurementPoints[i].Stationary.PsdY;
					matrixD[i, 0] = _measurementPoints[i].Movable.PsdY;
				}



				/// regress solves the linear system. 
				/// The regress(a, b) method essentially returns the vector x that minimizes a number
				/// related to the norm of the matrix product a*x - b.
				double[] resultS = Matrix.Regress(matrixA, matrixC);
				double[] resultM = Matrix.Regress(matrixB, matrixD);

				/// After calculating the position, we calculate the deviation of the data from the 
				/// calculated position. The standard deviation of this deviation, divided by the calculated
				/// position distance, gives the error of the calculated position. 
				_STDerror_stationary = Matrix.STDerror(matrixA, resultS, matrixC);
				_STDerror_movable = Matrix.STDerror(matrixB, resultM, matrixD);


				_position.StationaryX = resultS[0];
				_position.StationaryY = resultS[1];
				_position.StationaryDr = resultS[2];

				_position.MovableX = resultM[0];
				_position.MovableY = resultM[1];
				_position.MovableDr = resultM[2];

				// Set only after both fits and both error values have been computed.
				_havePosition = true;
				OnOffsetAngleChanged();
			}
			catch (Measurements.Utilities.Calculations.SingularMatrixException)
			{
				// On a singular system the position is wiped and marked missing; no change event
				// is raised on this path.
				_position.Clear();
				_havePosition = false;
			}
		}

		/// <summary>
		/// Extrapolates from the stationary Y along the vertical slope to DistanceSC minus the
		/// fixture offset. Example with DistanceS 100, DistanceM 400, StationaryY 0.1, MovableY
		/// 0.354: the angle is 0.254 / (300 − 46) = 0.001 and the offset is 0.1 + 0.001 × (−100 −
		/// 23) = −0.023. Returns 0 until distances and a position exist.
		/// </summary>
		public double VerticalOffset
		{
			get
			{
				if (HaveAllData)
				{
					double result = _position.StationaryY + this.VerticalAngle * (_distances.DistanceSC - _psdFixtureOffset);
					if (!this.MirrorResult)
						return result;
					else
						return -result;
				}
				else
				{
					return 0;
				}
			}
		}

		/// <summary>
		/// Slope between the two units' Y values over their separation minus twice the fixture
		/// offset; 0 until HaveAllData.
		/// </summary>
		public double VerticalAngle
		{
			get
			{
				if (HaveAllData)
				{
					return (_position.MovableY - _position.StationaryY) / (this._distances.DistanceSM - 2 * _psdFixtureOffset);
				}
				else
				{
					return 0;
				}
			}
		}

		/// <summary>
		/// Same extrapolation as VerticalOffset, using the X coordinates and HorizontalAngle.
		/// </summary>
		public double HorizontalOffset
		{
			get
			{
				if (HaveAllData)
				{
					double result = _position.StationaryX + this.HorizontalAngle * (_distances.DistanceSC - _psdFixtureOffset);
					if (!this.MirrorResult)
						return result;
					else
						return -result;
				}
				else
				{
					return 0;
				}
			}
		}

		public double HorizontalAngle
		{
			get
			{
				if (HaveAllData)
				{
					return (_position.MovableX - _position.StationaryX) / (this._distances.DistanceSM - 2 * _psdFixtureOffset);
				}
				else
				{
					return 0;
				}
			}
		}

		public bool HaveManualPosition
		{
			get { return _manualPosition != null; }
		}

		/// <summary>
		/// Only checks that DistanceSM is non-zero.
		/// </summary>
		public bool HaveRequiredDistances
		{
			get { return Math.Abs(this._distances.DistanceSM) > 0; }
		}

		/// <summary>
		/// True after a successful fit; cleared by ClearAll and by a singular fit.
		/// </summary>
		bool _havePosition;
		public bool HavePosition
		{
			get { return _havePosition || HaveManualPosition; }
		}

		/// <summary>
		/// 3 and 9 o'clock readings update X, and 6 and 12 update Y; each keeps the other
		/// coordinates of the current position.
		/// </summary>
		public void SetLiveAt3(ShaftAlignmentMeasurementPoint livePoint)
		{
			SetLiveHorizontal(livePoint);
		}

		public void SetLiveAt6(ShaftAlignmentMeasurementPoint livePoint)
		{
			SetLiveVertical(livePoint);
		}

		public void SetLiveAt9(ShaftAlignmentMeasurementPoint livePoint)
		{
			SetLiveHorizontal(livePoint);
		}

		public void SetLiveAt12(ShaftAlignmentMeasurementPoint livePoint)
		{
			SetLiveVertical(livePoint);
		}

		/// <summary>
		/// Solves the circle model for X at a 3 or 9 o'clock reading, keeping Y and Dr fixed. At an
		/// angle where sin is 0, this divides by zero.
		/// </summary>
		private void SetLiveHorizontal(ShaftAlignmentMeasurementPoint livePoint)
		{
			var angle = ((livePoint.Stationary.Angle)) * Math.PI / 180;

			// Rearranges PsdY = -X·sin a + Y·cos a + Dr for X; the stationary unit's angle is used
			// for the movable side as well.
			this._position.MovableX =
				-(livePoint.Movable.PsdY
				- this._position.MovableY * Math.Cos(angle)
				- this._position.MovableDr) / Math.Sin(angle);


			this._position.StationaryX =
				-(livePoint.Stationary.PsdY
				 - this._position.StationaryY * Math.Cos(angle)
				 - this._position.StationaryDr) / Math.Sin(angle);


			// Only _position changes; whether results are shown still depends on HavePosition from
			// an earlier fit or a manual position.
			this.OnOffsetAngleChanged();
		}

		/// <summary>
		/// Solves for Y at a 6 or 12 o'clock reading, keeping X and Dr fixed. At an angle where cos
		/// is 0, this divides by zero.
		/// </summary>
		private void SetLiveVertical(ShaftAlignmentMeasurementPoint livePoint)
		{
			var angle = ((livePoint.Stationary.Angle)) * Math.PI / 180;

			// Same equation solved for Y: Y = (PsdY + X·sin a − Dr) / cos a.
			this._position.MovableY =
				(livePoint.Movable.PsdY
				+ this._position.MovableX * Math.Sin(angle)
				- this._position.MovableDr) / Math.Cos(angle);


			this._position.StationaryY =
				(livePoint.Stationary.PsdY
				 + this._position.StationaryX * Math.Sin(angle)
				 - this._position.StationaryDr) / Math.Cos(angle);

			this.OnOffsetAngleChanged();
		}

		public bool HaveAllData
		{
			get { return this.HaveRequiredDistances && this.HavePosition; }
		}



		/// <summary>
		/// Drops live adjustments by refitting from the stored points; with a manual position or
		/// two or fewer points, the live values stay. Listeners are notified either way.
		/// </summary>
		public void ClearLive()
		{
			UpdatePosition();
			OnOffsetAngleChanged();
		}
	}


	/// <summary>
	/// DistanceSM is DistanceM minus DistanceS and DistanceSC is DistanceS negated; for example, S
	/// = 100 and M = 400 give 300 and −100.
	/// </summary>
	public class ShaftDistances : IShaftDistances
	{
		#region Distances

		double _distanceS;
		double _distanceM;

		public double DistanceS
		{
			get { return _distanceS; }
			set { _distanceS = value; }
		}

		public double DistanceM
		{
			get { return _distanceM; }
			set { _distanceM = value; }
		}


		public double DistanceSM
		{
			get { return (_distanceM - _distanceS); }
		}


		public double DistanceSC
		{
			get { return -_distanceS; }
		}

		double _diameterCoupling;

		public double DiameterCoupling
		{
			get { return _diameterCoupling; }
			set { _diameterCoupling = value; }
		}
		#endregion

	}


	/// <summary>
	/// Named pair of limits; IsUserDefined marks entries loaded from the registry rather than the
	/// built-in ones.
	/// </summary>
	public struct ShaftToleranceSetting
	{
		string _name;
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public AxisToleranceLimits Tolerances;

		bool _isUserDefined;
		public bool IsUserDefined
		{
			get { return _isUserDefined; }
			set { _isUserDefined = value; }
		}

		/// <summary>
		/// Chains to this() so every field is assigned before the property setters run, which a
		/// struct constructor requires.
		/// </summary>
		public ShaftToleranceSetting(string name, double angularTolerance, double offsetTolerance, bool isUserDefined)
			: this()
		{
			this.Name = name;
			this.Tolerances = new AxisToleranceLimits(angularTolerance, offsetTolerance);
			this.IsUserDefined = isUserDefined;
		}
	}

	public struct AxisToleranceLimits
	{
		public double AngularTolerance;
		public double OffsetTolerance;

		public AxisToleranceLimits(double angularTolerance, double offsetTolerance)
		{
			AngularTolerance = angularTolerance;
			OffsetTolerance = offsetTolerance;
		}
	}

	/// <summary>
	///  Tolerances factory  
	/// </summary>
	public class ShaftTolerances
	{
		/// <summary>
		/// Checks the results of one IOffsetAngle against the selected limits; the static table
		/// lists both the built-in and the registry-stored limit sets.
		/// </summary>
		bool _enabled;

		/// <summary>
		/// Gets or sets if tolerances are checked during an measurement. Sign of measurement completed.
		/// </summary>
		public bool Enabled
		{
			get
			{
				// A zero limit turns checking off, so choosing "No tolerance" disables it even
				// after Enabled was set true.
				return _enabled
					&& (this.Tolerances.AngularTolerance != 0
					&& this.Tolerances.OffsetTolerance != 0);
			}
			set { _enabled = value; }
		}

		IOffsetAngle _offsetAngle;

		/// <summary>
		/// Get and set the  tolerances
		/// </summary>
		public AxisToleranceLimits Tolerances;

		/// <summary>
		/// Returns the angular tolerance
		/// </summary>
		public double AngularTolerance
		{
			get { return Tolerances.AngularTolerance; }
		}
		/// <summary>
		/// Returns the offset tolerance
		/// </summary>
		public double OffsetTolerance
		{
			get { return Tolerances.OffsetTolerance; }
		}

		/// <summary>
		/// Strict comparison on the absolute value, and every check passes while Enabled is false.
		/// Example: with limits 0.0009 and 0.09, a horizontal angle of −0.0005 passes and one of
		/// 0.0009 fails.
		/// </summary>
		public bool HorizontalAngleWithinTolerance
		{
			get { return Math.Abs(_offsetAngle.HorizontalAngle) < Tolerances.AngularTolerance || !Enabled; }
		}

		public bool VerticalAngleWithinTolerance
		{
			get { return Math.Abs(_offsetAngle.VerticalAngle) < Tolerances.AngularTolerance || !Enabled; }
		}

		public bool HorizontalOffsetWithinTolerance
		{
			get { return Math.Abs(_offsetAngle.HorizontalOffset) < Tolerances.OffsetTolerance || !Enabled; }
		}

		public bool VerticalOffsetWithinTolerance
		{
			get { return Math.Abs(_offsetAngle.VerticalOffset) < Tolerances.OffsetTolerance || !Enabled; }
		}

		public bool WithinAllTolerances
		{
			get { return HorizontalAngleWithinTolerance && VerticalAngleWithinTolerance && HorizontalOffsetWithinTolerance && VerticalOffsetWithinTolerance; }
		}

		/// <summary>
		/// Built once on first access: six built-in settings, then any stored user profiles
		/// appended after them. Angular limits are written as a value divided by 10.
		/// </summary>
		static List<ShaftToleranceSetting> _toleranceTable;
		public static List<ShaftToleranceSetting> ToleranceTable
		{
			get
			{
				if (_toleranceTable == null)
				{
					_toleranceTable = new List<ShaftToleranceSetting>();

					_toleranceTable.Add(new ShaftToleranceSetting("No tolerance", 0, 0, false));
					_toleranceTable.Add(new ShaftToleranceSetting("0-1000", 0.009 / 10, 0.09, false));
					_toleranceTable.Add(new ShaftToleranceSetting("1000-2000", 0.007 / 10, 0.07, false));
					_toleranceTable.Add(new ShaftToleranceSetting("2000-3000", 0.005 / 10, 0.05, false));
					_toleranceTable.Add(new ShaftToleranceSetting("3000-4000", 0.003 / 10, 0.03, false));
					_toleranceTable.Add(new ShaftToleranceSetting("4000-∞", 0.001 / 10, 0.01, false));
					LoadUserTolerances();
				}
				return _toleranceTable;
			}
		}

		public ShaftTolerances(IOffsetAngle offsetAngle)
		{
			_offsetAngle = offsetAngle;
		}

		/// <summary>
		/// Opens or creates the user-tolerance key and loads each subkey as one profile; if the key
		/// cannot be opened, only the built-in entries are present.
		/// </summary>
		public static void LoadUserTolerances()
		{
			RegistryKey userTolerances;
			try
			{
				userTolerances = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Jaldevo\\User Tolerances");
			}
			catch
			{
				return;
			}

			foreach (var toleranceName in userTolerances.GetSubKeyNames())
			{
				LoadUserProfile(userTolerances.OpenSubKey(toleranceName));
			}
			userTolerances.Close();

		}

		/// <summary>
		/// The last segment of the key's full path becomes the setting name, and a profile whose
		/// two values are missing or do not parse is skipped. It adds straight to _toleranceTable,
		/// so the table must already exist, as it does when ToleranceTable calls this.
		/// </summary>
		public static void LoadUserProfile(RegistryKey profileKey)
		{
			string[] profileTree = profileKey.Name.Split('\\');
			string toleranceName = profileTree[profileTree.Length - 1];

			double angleLimit, offsetLimit;

			try
			{
				angleLimit = double.Parse(((string)profileKey.GetValue("Angular tolerance")));
				offsetLimit = double.Parse(((string)profileKey.GetValue("Offset tolerance")));
			}
			catch
			{
				return;
			}

			_toleranceTable.Add(new ShaftToleranceSetting(toleranceName, angleLimit, offsetLimit, true));
		}

		/// <summary>
		/// Writes one subkey named after the setting; the in-memory table is not updated here, and
		/// any registry error ends the call silently.
		/// </summary>
		public static void SaveUserToleranceToRegistry(
			ShaftToleranceSetting tolerance)
		{

			try
			{
				RegistryKey p = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Jaldevo");
				if (p == null)
					return;

				RegistryKey userTolerances = p.CreateSubKey("User tolerances");
				RegistryKey key = userTolerances.CreateSubKey(tolerance.Name);

				// A double is stored as a string value (its ToString in the current culture), which
				// LoadUserProfile casts and parses back.
				key.SetValue("Angular tolerance", tolerance.Tolerances.AngularTolerance);
				key.SetValue("Offset tolerance", tolerance.Tolerances.OffsetTolerance);

				key.Close();
			}
			catch
			{
				return;
			}

		}

		public static void DeleteUserTolerance(string toleranceName)
		{
			DeleteUserToleranceInternal(toleranceName);

		}

		/// <summary>
		/// Deletes the registry subkey, then removes the first table entry with a matching name.
		/// Any exception ends the call silently, so a failed registry delete also leaves the table
		/// entry in place.
		/// </summary>
		private static void DeleteUserToleranceInternal(string toleranceName)
		{
			try
			{
				string keyName = "SOFTWARE\\Jaldevo\\User tolerances\\" + toleranceName;

				if (keyName != null)
				{
					Registry.LocalMachine.DeleteSubKeyTree(keyName);
					Registry.LocalMachine.Close();
				}

				var toleranceFound = _toleranceTable.Find(delegate (ShaftToleranceSetting s)
				{
					return s.Name == toleranceName;
				});

				_toleranceTable.Remove(toleranceFound);
			}
			catch
			{ }

		}



	}
}
