/*
 * Describes how a machine is drawn. A MachineDef holds an id number and several MachineSubDef
 * variants, each with a view orientation, a feet-pair count, an image resource, a coupling side
 * and pixel offsets. The two lookups pick the first variant that fits a request.
 */
using Measurements.Common;

namespace Measurements.Shaft.Train
{
    public class MachineSubDef
    {
        public int Feetpair { get; set; }
        public Orientation View { get; set; }
        public string Resource { get; set; }
        public CouplingMode Mode { get; set; }
        public MPoint[] Pixeloffsets { get; set; }

        public MachineSubDef(Orientation view, int feetpair, string resource, CouplingMode mode, params MPoint[] pixeloffsets)
        {
            this.View = view;
            this.Feetpair = feetpair;
            this.Resource = resource;
            Mode = mode;

            this.Pixeloffsets = pixeloffsets;
        }
    }

    public class MachineDef
    {
        public MachineSubDef[] _defs;
        public int _defaultName;

        public MachineDef(int name, params MachineSubDef[] defs)
        {
            _defaultName = name;
            this._defs = defs;
        }

        /// <summary>
        /// Shorthand for a single vertical, two-feet-pair, left-coupled variant with no pixel
        /// offsets, since the empty params list gives an empty array.
        /// </summary>
        public MachineDef(int name, string image)
        {
            _defaultName = name;
            this._defs = new MachineSubDef[]{
                new MachineSubDef(Orientation.Vertical,2,image,CouplingMode.Left)
            };
        }

        /// <summary>
        /// Returns the first match in array order, or null. A variant with Feetpair -1 matches any
        /// positive requested count. The view matches when the variant is Both, equals the request,
        /// or the request is Agnostic.
        /// </summary>
        public MachineSubDef GetSubDef(Orientation view, int _feetpair)
        {
            foreach (var def in _defs)
            {
                if (def.Feetpair == _feetpair || (def.Feetpair == -1 && _feetpair > 0))
                {
                    if (def.View == Orientation.Both || view == def.View || view == Orientation.Agnostic)
                    {
                        return def;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Stricter than GetSubDef: the view must equal the variant's view exactly, with no special
        /// case for Both or Agnostic. The variant's Mode must also be Left when isCouplingLeft is
        /// set and Right otherwise. Returns null when nothing fits.
        /// </summary>
        public MachineSubDef GetSubDefPerspective(Orientation view, int _feetpair, bool isCouplingLeft)
        {
            foreach (var def in _defs)
            {
                if (def.Feetpair == _feetpair || (def.Feetpair == -1 && _feetpair > 0))
                {
                    if (view == def.View)
                    {
                        if (isCouplingLeft)
                        {
                            if (def.Mode == CouplingMode.Left)
                            {
                                return def;
                            }
                        }
                        else
                        {
                            if (def.Mode == CouplingMode.Right)
                            {
                                return def;
                            }
                        }
                    }
                }
            }
            return null;
        }
    }
}
