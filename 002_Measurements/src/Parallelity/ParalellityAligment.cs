/*
 * Collects parallelism measurement points in insertion order and exposes them by index, by count
 * and as the live list, with no calculation of its own.
 */
using System;
using System.Collections.Generic;

namespace Measurements.Parallelity
{
    public class ParalellityAligment : Measurement
    {
        public class MeasurePoint
        {
            public string name = "";
            public DateTime time;
            public string serial;
            public int pointNr;
            public double y;
            public double width;
            public bool reference;
        }

        public string MeasurementID = "";
        private List<MeasurePoint> samples = new List<MeasurePoint>();

        public void AddPoint(MeasurePoint p)
        {
            samples.Add(p);
        }

        /// <summary>
        /// Returns the internal list itself, so items added through it also show up in Count and
        /// the indexer.
        /// </summary>
        public IList<MeasurePoint> MeasurementPointsList { get { return samples; } }

        /// <summary>
        /// An index outside 0..Count−1 throws ArgumentOutOfRangeException, as List does.
        /// </summary>
        public MeasurePoint this[int i]
        {
            get { return samples[i]; }
        }

        public int Count
        {
            get { return samples.Count; }
        }

    }
}
