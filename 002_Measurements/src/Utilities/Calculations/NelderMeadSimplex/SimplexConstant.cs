namespace Measurements.Utilities.Calculations.NelderMeadSimplex
{
    /// <summary>
    /// Start value of one constant and the size of the first step taken along its axis.
    /// </summary>
    public class SimplexConstant
    {
        public SimplexConstant(double value, double initialPerturbation)
        {
            Value = value;
            InitialPerturbation = initialPerturbation;
        }

        public double Value { get; private set; }
        public double InitialPerturbation { get; private set; }
    }
}
