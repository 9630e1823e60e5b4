/*
 * Presents two IOffsetAngle sources as one, whose four values are the sums of theirs. Each sum is
 * computed on every read, so it follows later changes in either source, and instances can be
 * nested to add more than two.
 */
using Measurements.Straightness;


namespace Measurements.Shaft.Train {
    class SumOffsetAngle : IOffsetAngle {
        private IOffsetAngle A;
        private IOffsetAngle B;

        public SumOffsetAngle(IOffsetAngle A, IOffsetAngle B) {
            this.A = A;
            this.B = B;
        }

        #region IOffsetAngle Members

        public double VerticalOffset {
            get { return A.VerticalOffset + B.VerticalOffset; }
        }

        public double VerticalAngle {
            get { return A.VerticalAngle + B.VerticalAngle; }
        }

        public double HorizontalOffset {
            get { return A.HorizontalOffset + B.HorizontalOffset; }
        }

        public double HorizontalAngle {
            get { return A.HorizontalAngle + B.HorizontalAngle; }
        }
        #endregion
    }
}
