/*
 * Holds eight public distance values as plain fields, with no methods and no defaults beyond zero.
 */
namespace Measurements.Utilities.Xml
{
    class FeetDistances
    {
        public double Distance_SM;
        public double Distance_SC;
        public double Distance_MMF1;
        public double Distance_MF1F2;
        public double Distance_MF2F3;
        public double Distance_SSF1;
        public double Distance_SF1F2;
        public double Distance_SF2F3;
    }
}
