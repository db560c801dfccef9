/*
 * Diagnostics exception whose details live in properties rather than in its message: a
 * parametrized problem code, a culture-invariant parameter string and a recommendation code.
 */
namespace Daldario.Viis.Hypervisors.Core.Exceptions
{
    using System;

    public class ParametrizedDiagnosticsException : Exception
    {
        /// <summary>
        /// The base message is always the empty string, so readers must use Problem,
        /// CultureInvariantParameter and Recommendation instead.
        /// </summary>
        public ParametrizedDiagnosticsException(
            ParametrizedProblemCodes problem,
            string cultureInvariantParameter,
            RecommendationCodes recommendation = RecommendationCodes.NoRecommendations)
            : this(problem, cultureInvariantParameter, recommendation, string.Empty)
        {
        }

        private ParametrizedDiagnosticsException(
            ParametrizedProblemCodes problem,
            string cultureInvariantParameter,
            RecommendationCodes recommendation,
            string message)
            : base(message)
        {
            this.Problem = problem;
            this.CultureInvariantParameter = cultureInvariantParameter;
            this.Recommendation = recommendation;
        }

        public ParametrizedProblemCodes Problem { get; }

        public string CultureInvariantParameter { get; }

        public RecommendationCodes Recommendation { get; }
    }
}
