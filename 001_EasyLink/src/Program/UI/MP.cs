/*
 * Holds a point's X, Y and Z coordinates, two original index values, a reference flag and an
 * untyped Parent link. Every number starts at -1 and the flag at false until a caller sets it.
 */
using System;

namespace EasyLink.Program.UI
{
    public class MP
    {
        private double _origXindex;
        private double _origYindex;
        private double _x;
        private double _y;
        private double _z;
        private bool _isref;

        /// <summary>
        /// Typed as object, so callers must cast it back to whatever they stored.
        /// </summary>
        public Object Parent = null;

        public MP()
        {
            _isref = false;
            _origXindex = -1;
            _origYindex = -1;
            _x = -1;
            _y = -1;
            _z = -1;
        }
        public double OrigXIndex { get { return _origXindex; } set { _origXindex = value; } }
        public double OrigYIndex { get { return _origYindex; } set { _origYindex= value; } }
        public double X { get { return _x; } set { _x = value; } }
        public double Y { get { return _y; } set { _y = value; } }
        public double Z { get { return _z; } set { _z = value; } }
        public bool isref { get { return _isref; } set { _isref = value; } }
    }
}
