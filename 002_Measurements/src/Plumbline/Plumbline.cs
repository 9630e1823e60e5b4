/*
 * Sorts plumbline points into a 9–3 and a 6–12 direction, each holding a pair of point lists, and
 * computes straightness results per direction. A direction turns its lists into one series of
 * (distance, value) pairs. A single filled list is used as is; when both lists have points, the
 * value is half their difference. Depending on how many reference points the direction holds, the
 * series then stays as is, has the value at one reference subtracted, or has the line through two
 * references subtracted. The direction's own Add methods and every reference change rerun this
 * calculation and store min, max and peak-to-peak in Statistics.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Measurements.Plumbline {
	public class Plumbline : Measurement
	{

        public string MeasurementID = "";

        private PlumblineDirection _Line93 = new PlumblineDirection();
        private PlumblineDirection _Line612 = new PlumblineDirection();


        public Plumbline()
		{
		}

		/// <summary>
		/// Restores every point's working values from its raw values in both directions; points and
		/// references stay.
		/// </summary>
		public new void Reset()
		{
			_Line93.Reset();
			_Line612.Reset();
		}

		public PlumblineDirection Line93
		{
			get { return (_Line93); }
			set { _Line93 = value; }
		}


		/// <summary>
		/// Reads and replaces the direction's first or second list directly. Replacing a list does
		/// not recalculate.
		/// </summary>
		public PlumblinePointList Line9
		{
			get { return (_Line93._Line1); }
			set { _Line93._Line1 = value; }
		}

		public PlumblinePointList Line3
		{
			get { return (_Line93._Line2); }
			set { _Line93._Line2 = value; }
		}

		public PlumblineDirection Line612
		{
			get { return (_Line612); }
			set { _Line612 = value; }
		}

		public PlumblinePointList Line6
		{
			get { return (_Line612._Line1); }
			set { _Line612._Line1 = value; }
		}

		public PlumblinePointList Line12
		{
			get { return (_Line612._Line2); }
			set { _Line612._Line2 = value; }
		}

		public void AddPoint(PlumblinePoint pp)
		{
			// A null point is ignored.
			if (pp == null)
			{
				return;
			}


			// Adds to the lists only and does not recalculate. A line name matching no case is
			// ignored.
			switch (pp.line)
			{
				case "9":
					Line9.Add(pp);
					break;
				case "3":
					Line3.Add(pp);
					break;
				case "6":
					Line6.Add(pp);
					break;
				case "12":
					Line12.Add(pp);
					break;
				// A combined line puts the same point object into both lists of that direction.
				case "9-3":
					{
						Line9.Add(pp);
						Line3.Add(pp);
						break;
					}
				case "6-12":
					{
						Line6.Add(pp);
						Line12.Add(pp);
						break;
					}
			}
		}

		public void AddReference(string line, int point, bool isRef)
		{
			if (!isRef)
			{
				return;
			}

			switch (line)
			{
				case "9":
					Line93.AddReference(point);
					break;
				case "3":
					Line93.AddReference(point);
					break;
				case "6":
					Line612.AddReference(point);
					break;
				case "12":
					Line612.AddReference(point);
					break;
				case "9-3":
					Line93.AddReference(point);
					break;
				case "6-12":
					Line612.AddReference(point);
					break;
			}
		}

	}
	public class PlumblineDirection
	{

		/// <summary>
		/// Null until the first calculation, then replaced by each call to Plumbline().
		/// </summary>
		public StatisticsClass Statistics;

		public PlumblinePointList _Line1 = new PlumblinePointList();
		public PlumblinePointList _Line2 = new PlumblinePointList();
		List<int> _references = new List<int>();

		public new void Reset()
		{
			_Line1.Reset();
			_Line2.Reset();
		}

		/// <summary>
		/// Stores 0 as both x values, then recalculates once more after the six-argument overload
		/// has already recalculated.
		/// </summary>
		public void Add(int PointNumber, double Distance, double Value1Y, double Value2Y)
		{
			this.Add(PointNumber, Distance, 0, Value1Y, 0, Value2Y);
			this.Plumbline();  //Re-calculate
		}

		/// <summary>
		/// Creates one point per list with the same number and distance, and keeps each list sorted
		/// by point number.
		/// </summary>
		public void Add(int PointNumber, double Distance, double Value1X, double Value1Y, double Value2X, double Value2Y)
		{
			PlumblinePoint pp = null;

			pp = new PlumblinePoint(PointNumber, Distance, Value1X, Value1Y);
			_Line1.Add(pp);
			_Line1.Sort(new PlumblinePointComparer());

			pp = new PlumblinePoint(PointNumber, Distance, Value2X, Value2Y);
			_Line2.Add(pp);
			_Line2.Sort(new PlumblinePointComparer());

			this.Plumbline();  //Re-calculate
		}

		/// <summary>
		/// The smaller of the two list counts, which is the number of pairs the two-list branch of
		/// GetResult produces.
		/// </summary>
		public int Count
		{
			get
			{
				if (_Line1.Count < _Line2.Count)
				{
					return _Line1.Count;
				}
				else
				{
					return _Line2.Count;
				}
			}
		}

		public int Lenght
		{
			get
			{
				if (_Line1.Count < _Line2.Count)
				{
					return _Line1.Count;
				}
				else
				{
					return _Line2.Count;
				}
			}
		}

		public class StatisticsClass
		{
			public double Min;
			public double Max;
			public double PeakToPeak;

			public StatisticsClass(double[] value)
			{
				Min = Double.PositiveInfinity;
				Max = Double.NegativeInfinity;
				PeakToPeak = Double.NegativeInfinity;

				// An empty array leaves Min at +∞ and Max at −∞, so PeakToPeak becomes −∞; values
				// −3, 0, −2 give Min −3, Max 0, PeakToPeak 3.
				for (int i = 0; i < value.Length; i++)
				{
					if (value[i] < Min)
					{
						Min = value[i];
					}
					if (value[i] > Max)
					{
						Max = value[i];
					}
				}
				PeakToPeak = Max - Min;
			}
		}

		/// <summary>
		/// Picks the method by reference count. AddReference allows at most two references, so the
		/// code below runs only with none, and then the unmodified series is returned.
		/// </summary>
		public double[] Plumbline()
		{
			double[] answer = null;

			if (_references.Count == 2)
			{
				return PlumblineTwoReferences();
			}

			if (_references.Count == 1)
			{
				return PlumblineOneReferences();
			}

			ResultClass[] results = GetResult();
			answer = new double[results.Length];
			for (int i = 0; i < results.Length; i++)
			{
				answer[i] = results[i].Value;
			}
			Statistics = new StatisticsClass(answer);
			return answer;
		}

		private double[] PlumblineOneReferences()
		{
			double offset;
			double[] answer = null;

			if (_references.Count == 0)
			{
				throw new Exception("PlumbLine: No reference points set");
			}
			if (_references.Count != 1)
			{
				throw new Exception("PlumbLine: Only one reference point allowed");
			}

			// References are 1-based point positions in the result series, so the check uses >
			// Length and the lookup uses index − 1.
			ResultClass[] results = GetResult();
			if (_references[0] > results.Length)
			{
				throw new Exception("PlumbLine: Reference point out of range");
			}

			if (_references[0] > results.Length)
			{
				throw new Exception("PlumbLine: Reference point out of range");
			}
            
			// The reference point is simply a offsett we subtract from almost all datapoints. 
            // If the reference point is not zero, we subtract the value of the point from all
            // points including the referencepoint.
			offset   = results[_references[0] - 1].Value;  
			// Values 2, 5, 3 with reference 2 give an offset of 5 and results −3, 0, −2.
			answer = new double[results.Length];

            //If it was zero, then we only substract zero from all points. Nothing changes.
            for (int j = 0; j < answer.Length; j++)
			{
				answer[j] = results[j].Value - offset; 
			}
            Statistics = new StatisticsClass(answer);
			return answer;
		}

		/// <summary>
		/// The references are sorted ascending by AddReference, so the first is the smaller point
		/// number.
		/// </summary>
		private double[] PlumblineTwoReferences()
        {
            // Two referencepoints means we draw a straight line between those two points only. 
            
            double p1x, p2x, p1y, p2y, k;
            double[] answer = null;

            if (_references.Count != 2)
			{
				throw new Exception("PlumbLine: Not enough reference points have been set");
			}

			ResultClass[] results = GetResult();
			if (_references[0] > results.Length || _references[1] > results.Length)
			{
				throw new Exception("PlumbLine: Reference point out of range");
			}

			p1x = results[_references[0] - 1].Distance;
			p1y = results[_references[0] - 1].Value;
			p2x = results[_references[1] - 1].Distance;
			p2y = results[_references[1] - 1].Value;

            // k is the slope of the line through both reference points, and p1y − k·p1x is its
            // intercept. Distances 0, 50, 100 with values 1, 4, 3 and references 1 and 3 give k =
            // 0.02, intercept 1 and results 0, 2, 0.
            k = (p1y - p2y) / (p1x - p2x);

			answer = new double[results.Length];
			for (int i = 0; i < results.Length; i++)
			{
				answer[i] = results[i].Value - (k * results[i].Distance + (p1y - k * p1x));
			}
            Statistics = new StatisticsClass(answer);
            return answer;
		}

		class ResultClass
		{
			public double Distance;
			public double Value;
		}

		/// <summary>
		/// Each point is fetched by number i+1, so each list is expected to hold point numbers 1 to
		/// Count. A missing number makes GetMeasurePoint return null.
		/// </summary>
		private ResultClass[] GetResult()
		{
			int line_cnt;
			ResultClass[] answer = null;
            PlumblinePoint p = null;

			// Restores working values from raw values before reading them.
			Reset();
			
			// With exactly one list filled, that list's raw Y values form the series unchanged.
			if (_Line2.Count ==0 && _Line1.Count > 0)
			{
                answer = new ResultClass[_Line1.Count];
				for (int i=0; i<_Line1.Count; i++) 
				{  
					p = _Line1.GetMeasurePoint(i+1);
					answer[i] = new ResultClass();
					answer[i].Value = p.Y;
					answer[i].Distance = p.Distance;
				}
			}
			else if (_Line1.Count == 0 && _Line2.Count > 0)
			{
                answer = new ResultClass[_Line2.Count];
				for (int i=0; i<_Line2.Count; i++) 
				{  
					p = _Line2.GetMeasurePoint(i+1);
					answer[i] = new ResultClass();
					answer[i].Value = p.Y;
					answer[i].Distance = p.Distance;
				}
			}
			else
			{
				//if count m_Line1 != count m_Line2 
				//then return to the common length
                line_cnt = _Line1.Count;
				if (line_cnt > _Line2.Count)
					line_cnt = _Line2.Count;
				// With both lists filled, or both empty, only the common length is used; two empty
				// lists give an empty series.
				answer = new ResultClass[line_cnt];
				for (int i=0; i<line_cnt; i++) 
				{  
					answer[i] = new ResultClass();
					// Half the difference between the second and first lists; Y values 1 and 5
					// give 2. The distance comes from the first list.
					answer[i].Value =	(_Line2.GetMeasurePoint(i+1).Y - _Line1.GetMeasurePoint(i+1).Y)/2;
					answer[i].Distance = _Line1.GetMeasurePoint(i+1).Distance;
				}
			}

			return answer;
		}

		public List<int> ReferencePoint
		{
			get { return _references; }
			set
			{
				//If we do dot remove the old ones. The refpoints will be added.
				//Lets trow away the weird stuffs we may have added in the past.
				RemoveAllReference();			

				// The old references are cleared first, so this replaces rather than appends. A
				// third entry throws and leaves the first two set.
				for (int i = 0; i < value.Count; i++)
				{
					AddReference(value[i]);
				}
			}
		}

		public Boolean IsReferencePoint(int PointNumber)
		{
			for (int i = 0; i < _references.Count; i++)
			{

				if (_references[i] == PointNumber)
				{
					return true;
				}
			}
			return false;
		}

		public void RemoveAllReference()
		{
			// Recalculates with no references, so Statistics then describes the unmodified series.
			_references = new List<int>();
			this.Plumbline();  //Re-calculate
		}

		public void AddReference(int PointNumber)
		{
			if(PointNumber<1) 
			{
				throw new Exception("PlumbLine: Reference point out of range");
			}
			// A duplicate point number returns silently and does not recalculate.
			for (int i = 0; i < _references.Count; i++)
			{
				if (_references[i] == PointNumber)
				{	//The refpoint we try to add allready exist  in the refpoint list
					return;
				}
			}
			// This check runs after the duplicate check, so re-adding an existing reference while
			// two are set does not throw.
			if (_references.Count > 1)
			{
				throw new Exception("PlumbLine: To many reference points have been set");
			}

			_references.Add(PointNumber);
			// Sorting keeps the smaller point number first, which PlumblineTwoReferences relies on
			// for p1 and p2.
			_references.Sort();
			try
			{
				this.Plumbline();  //Re-calculate
			}
			catch
			{
				// If the recalculation fails, for example because the reference lies beyond the
				// series, the reference is removed again so the list stays as it was before the
				// call.
				_references.Remove(PointNumber);
				throw;
			}
		}
	}
    
	public class PlumblinePointList : List<PlumblinePoint>
	{
		/// <summary>
		/// Copies the raw values back into X, Y and Distance for every point.
		/// </summary>
		public new void Reset()
		{
			for (int i = 0; i < this.Count; i++)
			{
                this[i].X        = this[i].RawX;
				this[i].Y        = this[i].RawY;
				this[i].Distance = this[i].RawDistance;
			}
		}

		/// <summary>
		/// Searches linearly by point number and returns the first match, not the point at that
		/// index, or null when none matches.
		/// </summary>
		public PlumblinePoint GetMeasurePoint(int PointNumber)
		{
			for (int i = 0; i < this.Count; i++)
			{
				if (this[i].PointNumber == PointNumber)
				{
					return this[i];
				}
			}
			return null;
		}
	}

	/// <summary>
	/// Keeps raw values as measured next to working values. Both constructors set them equal, and
	/// the list's Reset copies raw back over working.
	/// </summary>
	public class PlumblinePoint
	{
		private int _pointNumber;
		private double _distance;
		private double _rawDistance;
		private double _rawX;
		private double _rawY;
		private double _X;
		private double _Y;

		public string line       = "";
		public string detectorType = "";
		public string MeasurementID = "";
		public DateTime time = DateTime.Now;

		public string DetectorBatteryLevel;
		public string BoxBatteryLevel = "";
		public string BoxTemperature = "";
		public string DetectorTemperature = "";
		public string DetectorSerialNumber = "";
		public string DetectorVersion = "";
        

		public int PointNumber
		{
			get { return (_pointNumber); }
			set { _pointNumber = value; }
		}

		public double Distance
		{
			get { return (_distance); }
			set { _distance = value; }
		}

		public double RawDistance
		{
			get { return (_rawDistance); }
			set { _rawDistance = value; }
		}

		public double RawY
		{
			get { return (_rawY); }
			set { _rawY = value; }
		}

		public double Y
		{
			get { return (_Y); }
			set { _Y = value; }
		}
		
		public double RawX
		{
			get { return (_rawX); }
			set { _rawX = value; }
		} 
		
		public double X
		{
			get { return (_X); }
			set { _X = value; }
		}

		public PlumblinePoint()
		{
			// Int32.MinValue and NaN mark a point whose values have not been set.
			_pointNumber	 = Int32.MinValue;
			_distance		 = double.NaN;
			_X				 = double.NaN;
			_Y				 = double.NaN;
			_rawDistance	 = double.NaN;
			_rawX			 = double.NaN;
			_rawY			 = double.NaN;
		}

		public PlumblinePoint(int measureNumber, double Distance, double RawX, double RawY)
		{
			_pointNumber	 = measureNumber;
			_distance		 = Distance;
			_X				 = RawX; 
			_Y				 = RawY;

			_rawDistance	 = Distance;
			_rawX			 = RawX; 
			_rawY			 = RawY;
		}
	}

	public class PlumblinePointComparer : IComparer<PlumblinePoint>
	{
		public int Compare(PlumblinePoint x, PlumblinePoint y)
		{
			//Handle null cases
			if (x == null)
			{
				// Null sorts before any point and equals another null. Otherwise points are
				// ordered by ascending point number.
				return y == null ? 0 : -1;
			}
			if (y == null)
			{
				return 1;
			}

			if (x.PointNumber == y.PointNumber)
				return 0;
			if (x.PointNumber > y.PointNumber)
				return 1;
			return -1;

		}
	}
}
