/*
 * Each pass sorts the simplex best first and replaces the worst vertex with its reflection through
 * the centroid of the others, an expansion or a contraction. If none of these improves enough,
 * every vertex shrinks towards the best. Move does all the geometry with one signed factor. Every
 * objective call goes through a counting wrapper except the final one, which is why the returned
 * count adds one.
 */
using System;
using System.Linq;

namespace Measurements.Utilities.Calculations.NelderMeadSimplex
{
    /// <summary>
    /// Downhill simplex minimiser. The start simplex is the start point plus one vertex per
    /// constant, moved by its perturbation along its own axis. The search stops when the spread of
    /// the objective over the simplex is below the tolerance, or after maxEvaluations calls. The
    /// objective is called a last time at the best vertex, so that whatever it keeps as a side
    /// effect belongs to the returned constants.
    /// </summary>
    public static class NelderMead
    {
        /// <summary>
        /// The callers sign these: Move with -1 and -2 reflects and expands away from the worst
        /// vertex, and 0.5 halves the distance.
        /// </summary>
        private const double Reflection = 1.0;
        private const double Expansion = 2.0;
        private const double Contraction = 0.5;
        private const double Shrink = 0.5;

        public static RegressionResult Regress(SimplexConstant[] simplexConstants, double convergenceTolerance, int maxEvaluations, ObjectiveFunctionDelegate objectiveFunction)
        {
            int n = simplexConstants.Length;
            double[][] vertices = new double[n + 1][];
            double[] values = new double[n + 1];
            int evaluations = 0;

            Func<double[], double> evaluate = x => { evaluations++; return objectiveFunction(x); };

            // With start (1, 1) and perturbations 0.1 and 0.2, the vertices are (1, 1), (1.1, 1)
            // and (1, 1.2); a zero perturbation repeats the start point.
            vertices[0] = simplexConstants.Select(c => c.Value).ToArray();
            for (int i = 0; i < n; i++)
            {
                vertices[i + 1] = (double[])vertices[0].Clone();
                vertices[i + 1][i] += simplexConstants[i].InitialPerturbation;
            }
            // These n + 1 calls count against maxEvaluations before any step is taken.
            for (int i = 0; i <= n; i++)
            {
                values[i] = evaluate(vertices[i]);
            }

            TerminationReason reason = TerminationReason.Unspecified;
            while (true)
            {
                // The ascending sort makes vertex 0 the best and vertex n the worst; OrderBy keeps
                // tied values in index order.
                int[] order = Enumerable.Range(0, n + 1).OrderBy(i => values[i]).ToArray();
                vertices = order.Select(i => vertices[i]).ToArray();
                values = order.Select(i => values[i]).ToArray();

                // Convergence is tested before the cap, and the cap is tested only here, so a pass
                // that ends in a shrink can go over maxEvaluations by up to n + 1 calls.
                if (Math.Abs(values[n] - values[0]) < convergenceTolerance)
                {
                    reason = TerminationReason.Converged;
                    break;
                }
                if (evaluations >= maxEvaluations)
                {
                    reason = TerminationReason.MaxFunctionEvaluations;
                    break;
                }

                // This is the mean of every vertex except the worst, so (0, 0) and (2, 0) give (1,
                // 0).
                double[] centroid = new double[n];
                for (int i = 0; i < n; i++)
                {
                    for (int j = 0; j < n; j++)
                    {
                        centroid[j] += vertices[i][j] / n;
                    }
                }

                // A worst vertex of (1, 2) about centroid (1, 0) reflects to (1, -2), and the
                // expansion below gives (1, -4).
                double[] reflected = Move(centroid, vertices[n], -Reflection);
                double reflectedValue = evaluate(reflected);

                if (reflectedValue < values[0])
                {
                    double[] expanded = Move(centroid, vertices[n], -Expansion);
                    double expandedValue = evaluate(expanded);
                    // The better of the expansion and the reflection replaces the worst vertex.
                    if (expandedValue < reflectedValue)
                    {
                        vertices[n] = expanded;
                        values[n] = expandedValue;
                    }
                    else
                    {
                        vertices[n] = reflected;
                        values[n] = reflectedValue;
                    }
                }
                else if (reflectedValue < values[n - 1])
                {
                    // A reflection that falls between the best and the second worst is taken as it
                    // is.
                    vertices[n] = reflected;
                    values[n] = reflectedValue;
                }
                else
                {
                    // The contraction goes halfway from the centroid to the reflection when the
                    // reflection beats the worst vertex, and halfway to the worst vertex
                    // otherwise, giving (1, -1) or (1, 1) in the example above.
                    double[] contracted = reflectedValue < values[n]
                        ? Move(centroid, reflected, Contraction)
                        : Move(centroid, vertices[n], Contraction);
                    double contractedValue = evaluate(contracted);
                    if (contractedValue < Math.Min(reflectedValue, values[n]))
                    {
                        vertices[n] = contracted;
                        values[n] = contractedValue;
                    }
                    else
                    {
                        // The shrink halves each vertex's distance to the best vertex and costs n
                        // calls.
                        for (int i = 1; i <= n; i++)
                        {
                            vertices[i] = Move(vertices[0], vertices[i], Shrink);
                            values[i] = evaluate(vertices[i]);
                        }
                    }
                }
            }

            // This extra call is outside the counter, so the count returned is evaluations + 1.
            double best = objectiveFunction(vertices[0]);
            return new RegressionResult(reason, vertices[0], best, evaluations + 1);
        }

        /// <summary>
        /// The point origin + factor * (towards - origin).
        /// </summary>
        private static double[] Move(double[] origin, double[] towards, double factor)
        {
            double[] result = new double[origin.Length];
            for (int i = 0; i < origin.Length; i++)
            {
                // A factor of 0.5 gives the midpoint, and -1 mirrors towards through origin.
                result[i] = origin[i] + factor * (towards[i] - origin[i]);
            }
            return result;
        }
    }
}
