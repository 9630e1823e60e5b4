/*
 * Holds the outcome of a NelderMead.Regress run: why it stopped, the best constants, the objective
 * value at those constants and how many times the objective was called.
 */
namespace Measurements.Utilities.Calculations.NelderMeadSimplex
{
    public class RegressionResult
    {
        public RegressionResult(TerminationReason terminationReason, double[] constants, double errorValue, int evaluationCount)
        {
            TerminationReason = terminationReason;
            Constants = constants;
            ErrorValue = errorValue;
            EvaluationCount = evaluationCount;
        }

        public TerminationReason TerminationReason { get; private set; }
        public double[] Constants { get; private set; }
        public double ErrorValue { get; private set; }
        /// <summary>
        /// The count includes the final call made at the best vertex.
        /// </summary>
        public int EvaluationCount { get; private set; }
    }
}
