/*
 * Keeps straightness measurement points sorted by distance with one current point per distance,
 * and moves a replaced non-empty point into a per-distance history when a new point arrives at the
 * same distance. Each added point is given the shared reference handler and tolerance, and takes
 * over the replaced point's reference offsets and reference role. Three lazily built caches
 * (distances, non-empty points and their distances) are dropped on every add, move, removal or
 * clear, and whenever a current point raises RawValuesChanged, which MeasurementPointList
 * forwards. Structural changes then raise MeasurementPointsChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Measurements.Straightness
{
    /// <summary>
    /// A class for handling multiple straightness measurement points
    /// </summary>
    public class StraightnessMeasurementPoints : IStraightnessMeasurementPoints<IStraightnessMeasurementPoint>, ITableSizeProvider
    {
        StraightnessTolerance _tolerance;
        /// <summary>
        /// Shared with every point passed to Add; AlterDistance and Clear also call into it so the
        /// reference line follows changes to the points.
        /// </summary>
        StraightnessReferenceHandler<IStraightnessMeasurementPoint> _referencePoints;

        /// <summary>
        /// Running total of points held in all history lists; Add increments it, while Remove
        /// subtracts whole lists or single entries.
        /// </summary>
        int _historyMeasurementPointsCount;

        /// <summary>
        /// A distance key is created only when a non-empty point is replaced there; entries in each
        /// list are in the order they were replaced, since Add appends. Removing history points one
        /// by one can leave an empty list under its key.
        /// </summary>
        SortedList<double, List<IStraightnessMeasurementPoint>> _historyMeasurementPoints = new SortedList<double, List<IStraightnessMeasurementPoint>>();

        /// <summary>
        /// Holds only the current point per distance and relays raw value changes of those points,
        /// not of history points.
        /// </summary>
        private MeasurementPointList _measurementPoints = new MeasurementPointList();

        /// <summary>
        /// A null cache means stale; each is rebuilt on its next read and all three are reset
        /// together by ResetCache.
        /// </summary>
        double[] _cachedDistances;
        double[] _cachedDistancesWithValues;
        IList<IStraightnessMeasurementPoint> _cachedMeasurementPointsWithValues;

        internal StraightnessMeasurementPoints(StraightnessReferenceHandler<IStraightnessMeasurementPoint> referencePoints, StraightnessTolerance tolerance)
        {
            _referencePoints = referencePoints;
            _tolerance = tolerance;
            // Subscribed once for the lifetime of this instance, so any raw value change of a
            // current point clears the caches.
            _measurementPoints.RawValuesChanged += RawValuesChanged;
        }

        /// <summary>
        /// Add a distance for later taking of a measurement record
        /// </summary>
        /// <param name="distance"></param>
        public void AddDistance(double distance)
        {
            // Goes through Add, which throws for an empty point at an occupied distance, so a
            // placeholder can only be put at an unused distance.
            var newMeasurementPoint = new StraightnessMeasurementPointEmpty(distance);
            Add(newMeasurementPoint);
        }

        /// <summary>
        /// Add a new measurement point
        /// </summary>
        /// <param name="measurementPoint"></param>
        public void Add(IStraightnessMeasurementPoint measurementPoint)
        {
            // An empty point may never replace an existing point, so a real measurement cannot be
            // pushed into history by a placeholder. The casts below require every point to derive
            // from StraightnessMeasurementPointBase and throw otherwise.
            if (measurementPoint.IsEmptyPoint && _measurementPoints.ContainsKey(measurementPoint.Distance))
                throw new Exception("Cannot add empty point to this distance since it already contains another measurement point!");

            ((StraightnessMeasurementPointBase)measurementPoint).ReferencePoints = _referencePoints;
            ((StraightnessMeasurementPointBase)measurementPoint).Tolerance = _tolerance;

            if (_measurementPoints.ContainsKey(measurementPoint.Distance)) // Existing point - it's a repeated measurement
            {
                // The new point inherits the reference offsets before any swap so the recalculated
                // reference line uses the same offsets as before.
                IStraightnessMeasurementPoint oldMeasurementPoint = _measurementPoints[measurementPoint.Distance];
                measurementPoint.VerticalReferenceOffset = oldMeasurementPoint.VerticalReferenceOffset;
                measurementPoint.HorizontalReferenceOffset = oldMeasurementPoint.HorizontalReferenceOffset;

                // Zeroed so that only the current point at this distance carries the offsets.
                oldMeasurementPoint.VerticalReferenceOffset = 0;
                oldMeasurementPoint.HorizontalReferenceOffset = 0;

                // Must happen before the old point is removed; SwapReferencePoint puts the new
                // point in the old one's slot and recomputes the line from the new point's raw
                // values, and throws if the old point is in neither slot.
                if (oldMeasurementPoint.IsReferencePoint) // It is a reference point, need to update the reference
                    _referencePoints.SwapReferencePoint(measurementPoint, oldMeasurementPoint);

                // A replaced placeholder is dropped, not archived. Example: AddDistance(500) then
                // a measurement at 500 leaves history count 0; a second measurement at 500 moves
                // the first into history, count 1.
                if (!oldMeasurementPoint.IsEmptyPoint)
                {
                    if (!_historyMeasurementPoints.ContainsKey(measurementPoint.Distance))
                        _historyMeasurementPoints[measurementPoint.Distance] = new List<IStraightnessMeasurementPoint>();

                    _historyMeasurementPoints[measurementPoint.Distance].Add(oldMeasurementPoint);
                    _historyMeasurementPointsCount++;
                }
                // Removed before the Add below because SortedList rejects a duplicate key; removal
                // also unsubscribes the old point's raw value event.
                _measurementPoints.Remove(oldMeasurementPoint.Distance);
            }

            _measurementPoints.Add(measurementPoint.Distance, measurementPoint);

            // The cache reset comes before the event so handlers reading Distances or the value
            // arrays see the new point.
            ResetCache();
            OnChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Handles measurement point raw values changed event.
        /// </summary>
        private void RawValuesChanged(object sender, EventArgs e)
        {
            // Only the caches are reset here; MeasurementPointsChanged is not raised for raw value
            // changes.
            ResetCache();
        }

        /// <summary>
        /// Moves all measurement points from one distance to another
        /// </summary>
        /// <param name="oldDistance"></param>
        /// <param name="newDistance"></param>
        public void AlterDistance(double oldDistance, double newDistance)
        {
            // Any target already used by a current point or a history list is refused, so moving
            // never merges points; this includes passing the same distance as both arguments when
            // it is in use.
            if (_measurementPoints.ContainsKey(newDistance) || _historyMeasurementPoints.ContainsKey(newDistance))
                throw new Exception("Cannot move measurement points to a distance that already contains points.");

            if (_measurementPoints.ContainsKey(oldDistance))
            {
                // SortedList keys cannot change in place, so the point is given its new distance
                // and then re-keyed by removal and re-adding, which also re-subscribes its event.
                StraightnessMeasurementPointBase mp = (StraightnessMeasurementPointBase)_measurementPoints[oldDistance];
                mp.AlterDistance(newDistance);

                _measurementPoints.Remove(oldDistance);
                _measurementPoints.Add(newDistance, mp);
            }
            // The whole history list moves with the current point so history stays under the same
            // key as that point.
            if (_historyMeasurementPoints.ContainsKey(oldDistance))
            {
                List<IStraightnessMeasurementPoint> mps = _historyMeasurementPoints[oldDistance];
                foreach (StraightnessMeasurementPointBase mp in mps)
                    mp.AlterDistance(newDistance);

                _historyMeasurementPoints.Remove(oldDistance);
                _historyMeasurementPoints.Add(newDistance, mps);
            }

            ResetCache();
            // Recomputed because a moved reference point changes the distances the reference
            // incline and offset are derived from.
            _referencePoints.UpdateReferencePointCalculations();
            OnChanged(EventArgs.Empty);
        }

        private void ResetCache()
        {
            _cachedDistances = null;
            _cachedDistancesWithValues = null;
            _cachedMeasurementPointsWithValues = null;
        }

        /// <summary>
        /// Clear all measurement points
        /// </summary>
        public void Clear()
        {
            // Points are cleared first, then ClearReferences sets the mode to no reference and
            // zeroes the line.
            _historyMeasurementPointsCount = 0;
            _historyMeasurementPoints.Clear();
            _measurementPoints.Clear();
            _referencePoints.ClearReferences();
            ResetCache();
            OnChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Get measurement point at explicit distance
        /// </summary>
        /// <param name="distance"></param>
        /// <returns></returns>
        public IStraightnessMeasurementPoint GetMeasurementPointAtDistance(double distance)
        {
            // Requires an exact distance key; the SortedList indexer throws KeyNotFoundException
            // when no current point has that distance.
            return _measurementPoints[distance];
        }

        /// <summary>
        /// Returns a point in the measurement history
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public IList<IStraightnessMeasurementPoint> GetMeasurementPointHistoryAt(int index)
        {
            // The index counts current points in ascending distance order, as in this[int]; the
            // stored history list itself is returned, or null when the point has no history.
            double distance = _measurementPoints.Values[index].Distance;

            if (_historyMeasurementPoints.ContainsKey(distance))
                return _historyMeasurementPoints[distance];

            return null;
        }

        /// <summary>
        /// Returns the number of history points
        /// </summary>
        public int HistoryPointsCount { get { return _historyMeasurementPointsCount; } }

        /// <summary>
        /// Remove a measurement point from the list
        /// </summary>
        /// <param name="measurementPoint"></param>
        public void Remove(IStraightnessMeasurementPoint measurementPoint)
        {
            // Removing a current point also discards its whole history; no history point takes its
            // place.
            if (_measurementPoints.ContainsValue(measurementPoint))
            {
                // The reference flag is cleared before removal so the point no longer counts as a
                // reference.
                measurementPoint.IsReferencePoint = false;
                _measurementPoints.Remove(measurementPoint.Distance);
                
                // If the removed point has a history, then the history points are removed as well
                if(_historyMeasurementPoints.ContainsKey(measurementPoint.Distance))
                {
                    // The count drops by the size of the discarded list, e.g. three archived
                    // points at 500 reduce it by 3.
                    _historyMeasurementPointsCount -= _historyMeasurementPoints[measurementPoint.Distance].Count;
                    _historyMeasurementPoints.Remove(measurementPoint.Distance);
                }
            }
            else if (_historyMeasurementPoints.ContainsKey(measurementPoint.Distance))
            {
                // A point that is not current is looked up only in the history list at its own
                // distance.
                List<IStraightnessMeasurementPoint> points = _historyMeasurementPoints[measurementPoint.Distance];
                if (points.Contains(measurementPoint))
                {
                    points.Remove(measurementPoint);
                    _historyMeasurementPointsCount--;
                }
            }
            else
                return;

            // Reached only when something was removed; unknown points return above without
            // resetting caches or raising the event.
            ResetCache();
            OnChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Get the index of a measurement point
        /// </summary>
        /// <param name="measurementPoint"></param>
        /// <returns></returns>
        public int GetMeasurementPointIndex(IStraightnessMeasurementPoint measurementPoint)
        {
            // Returns -1 when no current point has that distance.
            return _measurementPoints.IndexOfKey(measurementPoint.Distance);
        }

        /// <summary>
        /// Returns a list of all measurement points
        /// </summary>
        public IList<IStraightnessMeasurementPoint> MeasurementPointsList
        {
            // The SortedList's value list in ascending distance order, empty points included.
            get { return _measurementPoints.Values; }
        }

        /// <summary>
        /// Returns the measurement point at an index
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public IStraightnessMeasurementPoint this[int i]
        {
            // Index order is ascending distance over all current points, empty ones included, so
            // it differs from indexes into MeasurementPointsWithValues.
            get { return _measurementPoints.Values[i]; }
        }

        /// <summary>
        /// Returns the number of measurement points
        /// </summary>
        public int Count
        {
            get { return _measurementPoints.Values.Count; }
        }

        /// <summary>
        /// Get enumerator for the underlying measurement point list
        /// </summary>
        /// <returns></returns>
        public IEnumerator<IStraightnessMeasurementPoint> GetEnumerator()
        {
            return _measurementPoints.Values.GetEnumerator();
        }

        #region Events

        /// <summary>
        /// Fires when the measurement points is changed
        /// </summary>
        public event EventHandler MeasurementPointsChanged;

        private void OnChanged(EventArgs e)
        {
            // The handler is read and called directly; with no subscribers nothing happens.
            if (MeasurementPointsChanged != null)
                MeasurementPointsChanged(this, e);
        }

        #endregion        

        #region Distances

        /// <summary>
        /// Gets the distance for all measurement points
        /// </summary>
        public double[] Distances
        {
            get 
            {
                // Built from the sorted keys, so ascending; every call until the next reset
                // returns the same array instance.
                if (_cachedDistances == null)
                {
                    _cachedDistances = new double[_measurementPoints.Count];
                    _measurementPoints.Keys.CopyTo(_cachedDistances, 0);
                }
                return _cachedDistances; 
            }
        }

        /// <summary>
        /// Gets the distance for all measurement points which have a valid measurment record
        /// </summary>
        public double[] DistancesWithValues
        {
            get 
            {
                if (_cachedDistancesWithValues == null)
                {
                    // Aligned index by index with MeasurementPointsWithValues, so entry i is the
                    // distance of that list's point i.
                    _cachedDistancesWithValues = new double[MeasurementPointsWithValues.Count];
                    for (int i = 0; i < MeasurementPointsWithValues.Count; i++)
                        _cachedDistancesWithValues[i] = MeasurementPointsWithValues[i].Distance;
                }
                return _cachedDistancesWithValues;
            }
        }
        #endregion

        /// <summary>
        /// Gets all measurement points which have a valid measurment record
        /// </summary>
        public IList<IStraightnessMeasurementPoint> MeasurementPointsWithValues
        {
            get
            {
                if (_cachedMeasurementPointsWithValues == null)
                {
                    // Keeps the points whose IsEmptyPoint is false; the single and two-position
                    // point types always report false, so they are included even before any record
                    // is taken.
                    _cachedMeasurementPointsWithValues = new List<IStraightnessMeasurementPoint>(_measurementPoints.Count);
                    foreach (IStraightnessMeasurementPoint point in _measurementPoints.Values)
                    {
                        if (!point.IsEmptyPoint)
                            _cachedMeasurementPointsWithValues.Add(point);
                    }
                }
                return _cachedMeasurementPointsWithValues;
            }
        }

        #region HorVer values

        /// <summary>
        /// Gets all horizontal values for all measurement points
        /// </summary>
        public double[] HorizontalValues
        {
            get
            {
                // Not cached: built on every read from the current non-empty points, in the same
                // order as DistancesWithValues.
                double[] hor = new double[MeasurementPointsWithValues.Count];
                for (int i = 0; i < MeasurementPointsWithValues.Count; i++)
                    hor[i] = MeasurementPointsWithValues[i].HorizontalValue;
                return hor;
            }
        }

        /// <summary>
        /// Gets all vertical values for all measurement points
        /// </summary>
        public double[] VerticalValues
        {
            get
            {
                // Same ordering as HorizontalValues, so the two arrays can be paired by index.
                double[] vert = new double[MeasurementPointsWithValues.Count];
                for (int i = 0; i < MeasurementPointsWithValues.Count; i++)
                    vert[i] = MeasurementPointsWithValues[i].VerticalValue;
                return vert;
            }
        }
        /// <summary>
        /// Gets all horizontal values for all measurement points
        /// </summary>
        public double[] HorizontalRawValues
        {
            get
            {
                // Raw values are read from the points directly, aligned with DistancesWithValues.
                double[] hor = new double[MeasurementPointsWithValues.Count];
                for (int i = 0; i < MeasurementPointsWithValues.Count; i++)
                    hor[i] = MeasurementPointsWithValues[i].HorizontalRawValue;
                return hor;
            }
        }

        /// <summary>
        /// Gets all vertical values for all measurement points
        /// </summary>
        public double[] VerticalRawValues
        {
            get
            {
                double[] vert = new double[MeasurementPointsWithValues.Count];
                for (int i = 0; i < MeasurementPointsWithValues.Count; i++)
                    vert[i] = MeasurementPointsWithValues[i].VerticalRawValue;
                return vert;
            }
        }

        #endregion

        /// <summary>
        /// Gets the distance from the first position to the last
        /// </summary>
        public double TableSize { get { return _measurementPoints.TableSize; } }
    }

    /// <summary>
    /// Wraps a SortedList keyed by distance and keeps exactly the held points subscribed to its raw
    /// value relay, subscribing on Add and unsubscribing on Remove and Clear.
    /// </summary>
    class MeasurementPointList : IEnumerable<KeyValuePair<double, IStraightnessMeasurementPoint>>, ITableSizeProvider
    {
        SortedList<double, IStraightnessMeasurementPoint> _measurementPoints = new SortedList<double, IStraightnessMeasurementPoint>();

        public void Add(double distance, IStraightnessMeasurementPoint measurementPoint)
        {
            // SortedList.Add throws on a duplicate distance before the handler is attached, so a
            // rejected point is never subscribed.
            _measurementPoints.Add(distance, measurementPoint);
            ((StraightnessMeasurementPointBase)measurementPoint).RawValuesChanged += OnMeasurementPointRawValuesChanged;
        }

        public int IndexOfKey(double distance)
        {
            return _measurementPoints.IndexOfKey(distance);
        }

        public bool ContainsKey(double distance)
        {
            return _measurementPoints.ContainsKey(distance);
        }

        /// <summary>
        /// The point is looked up before removal, so a missing distance throws KeyNotFoundException
        /// instead of returning false.
        /// </summary>
        public bool Remove(double distance)
        {
            ((StraightnessMeasurementPointBase)_measurementPoints[distance]).RawValuesChanged -= OnMeasurementPointRawValuesChanged;
            return _measurementPoints.Remove(distance);
        }

        /// <summary>
        /// Linear search over the values using the point type's equality.
        /// </summary>
        public bool ContainsValue(IStraightnessMeasurementPoint measurementPoint)
        {
            return _measurementPoints.ContainsValue(measurementPoint);
        }

        public IEnumerator<KeyValuePair<double, IStraightnessMeasurementPoint>> GetEnumerator()
        {
            return _measurementPoints.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _measurementPoints.GetEnumerator();
        }

        public void Clear()
        {
            // Handlers are detached before clearing so discarded points no longer reset the
            // owner's caches.
            foreach (IStraightnessMeasurementPoint point in _measurementPoints.Values)
                ((StraightnessMeasurementPointBase)point).RawValuesChanged -= OnMeasurementPointRawValuesChanged;

            _measurementPoints.Clear();
        }

        #region Properties

        public IStraightnessMeasurementPoint this[double distance]
        {
            get { return _measurementPoints[distance]; }
        }

        public IList<IStraightnessMeasurementPoint> Values
        {
            get { return _measurementPoints.Values; }
        }

        public IList<double> Keys
        {
            get { return _measurementPoints.Keys; }
        }

        public int Count
        {
            get { return _measurementPoints.Count; }
        }

        #endregion

        #region Events

        /// <summary>
        /// Fires when the raw values of a measurement point are changed
        /// </summary>
        public event EventHandler RawValuesChanged;

        /// <summary>
        /// Re-raised with this list as sender, not the point that changed.
        /// </summary>
        private void OnMeasurementPointRawValuesChanged(object sender, EventArgs e)
        {
            if (RawValuesChanged != null)
                RawValuesChanged(this, e);
        }

        #endregion

        #region ITableSizeProvider Members

        public double TableSize
        {
            get 
            {
                // Fewer than two points give 0; otherwise the last key minus the first, e.g. keys
                // 0, 250 and 1000 give 1000, empty points included.
                if (_measurementPoints.Keys.Count < 2)
                    return 0;
                else
                    return _measurementPoints.Keys[_measurementPoints.Keys.Count - 1] - _measurementPoints.Keys[0];
            }
        }

        #endregion
    }
}
