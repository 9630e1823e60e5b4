using System;
using System.Collections.Generic;
using System.Linq;
using Measurements.Common;
using YAXLibCE;
using Measurements.Straightness;

namespace Measurements.Squarness
{
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.PublicPropertiesOnly)]
    [YAXSerializeAs("squareness_points")]
    public class SquarenessPoints : IStraightnessMeasurementPoints<SquarenessPoint>, IEnumerable<SquarenessPoint>
    {
        /// <summary>
        /// Raw values of the profiles
        /// </summary>
        private List<SquarenessPoint> _rawValues;

        StraightnessReferenceHandler<SquarenessPoint> _refHandler;
        StraightnessBestFit<SquarenessPoint> _bestFitObject;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="noOfPoints">No of points</param>
        /// <param name="totalDist">total distance</param>
        public SquarenessPoints(int noOfPoints, double totalDist)
            : this()
        {
            FillWithPoints(noOfPoints, totalDist);
        }
        public SquarenessPoints()
        {
            _rawValues = new List<SquarenessPoint>();
            _refHandler = new StraightnessReferenceHandler<SquarenessPoint>();
            // Points, reference handler and best fit share one handler, so a reference change
            // affects every point's values.
            _bestFitObject = new StraightnessBestFit<SquarenessPoint>(this, _refHandler);
            
        }

        [YAXSerializableField]
        [YAXSerializeAs("points")]
        public List<SquarenessPoint> RawValues{
            get { return _rawValues; }
            set { _rawValues = value; }
        }

        /// <summary>
        /// Fill the list with N points between 0 and the total distance
        /// </summary>
        /// <param name="noOfPoints">number of points</param>
        /// <param name="totalDist">total distance</param>
        private void FillWithPoints(int noOfPoints, double totalDist)
        {
            // Both ends are included, e.g. 5 points over 400 sit every 100 from 0 to 400. One
            // point gives totalDist / 0 = infinity, and its distance becomes 0 * infinity = NaN.
            double dist = totalDist / (noOfPoints-1);
            for (int ii = 0; ii < noOfPoints; ii++)
            {
                 SquarenessPoint p = new SquarenessPoint(this._refHandler);
                 p.Distance = ii * dist;

                _rawValues.Add(p);
            }
        }

        public void SetPointDistances(double totalDist)
        {
            if (_rawValues == null)
                return;
            int noOfPoints = _rawValues.Count();
            // The same spacing rule as FillWithPoints; it also triggers reference recalculation
            // for any reference points that move.
            double dist = totalDist / (noOfPoints - 1);
            for (int ii = 0; ii < noOfPoints; ii++)
            {
                _rawValues[ii].Distance = ii * dist;
            }
        }

        public void SetBestFitLeastSquares()
        {
            // References are cleared first so the fit is computed from raw values.
            ClearBestFit();
            _bestFitObject.BestFit_LeastSquares();
        }

        public void ClearBestFit()
        {
            _refHandler.ClearReferences();
        }

        #region Properties

        /// <summary>
        /// Gets the values with distances from the zero point
        /// </summary>
        public double[] DistancesWithValues
        {
            get
            {
                double[] array = new double[_rawValues.Count];
                for (int i = 0; i < _rawValues.Count; i++)
                {
                    array[i] = _rawValues[i].Distance;
                }
                return array;
            }
        }

        /// <summary>
        /// Gets the list of the horizontal bestfit values at each point
        /// </summary>
        public double[] HorizontalValues
        {
            get
            {
                double[] array = new double[_rawValues.Count];
                for (int i = 0; i < _rawValues.Count; i++)
                {
                    array[i] = _rawValues[i].HorizontalValue;
                }
                return array;
            }
        }

        /// <summary>
        /// Gets the list of the vertical bestfit values at each point
        /// </summary>
        public double[] VerticalValues
        {
            get
            {
                double[] array = new double[_rawValues.Count];
                for (int i = 0; i < _rawValues.Count; i++)
                {
                    array[i] = _rawValues[i].VerticalValue;
                }
                return array;
            }
        }

        /// <summary>
        /// Gets the list of the horizontal raw values at each point
        /// </summary>
        public double[] HorizontalRawValues
        {
            get
            {
                double[] array = new double[_rawValues.Count];
                for (int i = 0; i < _rawValues.Count; i++)
                {
                    array[i] = _rawValues[i].HorizontalRawValue;
                }
                return array;
            }
        }

        /// <summary>
        /// Gets the list of the vertical raw values at each point
        /// </summary>
        public double[] VerticalRawValues
        {
            get
            {
                double[] array = new double[_rawValues.Count];
                for (int i = 0; i < _rawValues.Count; i++)
                {
                    array[i] = _rawValues[i].VerticalRawValue;
                }
                return array;
            }
        }
        #endregion

        public SquarenessPoint this[int i]
        {
            get { return _rawValues[i]; }
        }

        /// <summary>
        /// Gets the vertical gradient of the current reference line
        /// </summary>
        /// <param name="distance">distance from the zero point</param>
        /// <returns>final result</returns>
        public double GetIdealPSDyValueFromBestFit(double distance)
        {
            // Returns the line gradient; the distance is ignored.
            return _refHandler.GetIdealPsdVvalue(distance);
        }

        /// <summary>
        /// Gets the horizontal gradient of the current reference line
        /// </summary>
        /// <param name="distance">distance from the zero point</param>
        /// <returns>final result</returns>
        public double GetIdealPSDxValueFromBestFit(double distance)
        {
            return _refHandler.GetIdealPsdHvalue(distance);
        }

        public void Add(SquarenessPoint p)
        {
            // The caller must give the point this collection's reference handler, since it is not
            // assigned here.
            _rawValues.Add(p);
        }

        public StraightnessReferenceHandler<SquarenessPoint> ReferenceHandler { get { return _refHandler; } }
        public IEnumerator<SquarenessPoint> GetEnumerator()
        {
            return _rawValues.GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
