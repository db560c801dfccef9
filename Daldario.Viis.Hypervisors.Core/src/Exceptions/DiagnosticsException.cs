/*
 * Carries a problem code, a recommendation code and a list of inner problem codes as an exception,
 * with a readable message built from them. Every public constructor chains down to the private one
 * that stores the codes. The message is given by the caller, built by CreateMessage, or built and
 * suffixed with the inner exception's message. The inner problem list is empty unless a caller
 * passes one.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Daldario.Viis.Hypervisors.Common;
using Daldario.Viis.Hypervisors.Common.Extensions;

namespace Daldario.Viis.Hypervisors.Core.Exceptions
{
    using System;

    using Daldario.Viis.Hypervisors.Common;

    public class DiagnosticsException : ApplicationException
    {
        public DiagnosticsException(
            ProblemCodes problemCode,
            RecommendationCodes recommendationCode = RecommendationCodes.NoRecommendations,
            bool forceIncludingSupportRecommendations = false)
            : this(problemCode, ReadOnlyCollectionEx.Empty<ProblemCodes>(), recommendationCode)
        {
            // Only this constructor, and the parameterless one through it, can set this flag;
            // every other path leaves it false.
            ForceIncludingSupportRecommendations = forceIncludingSupportRecommendations;
        }

        /// <summary>
        /// A problem whose cause is not known.
        /// </summary>
        public DiagnosticsException()
            : this(ProblemCodes.UnknownProblem)
        {
        }
        
        /// <summary>
        /// Message is built from the codes; for problem A, inner problems B and C and
        /// recommendation R it reads 'Exception has occured due to the following reason: A. Inner
        /// problems: B, C. Following recommendations can help fix the problem: R'.
        /// </summary>
        public DiagnosticsException(
            ProblemCodes problemCode,
            ReadOnlyCollection<ProblemCodes> innerProblems,
            RecommendationCodes recommendationCode = RecommendationCodes.NoRecommendations)
            : this(problemCode, innerProblems, recommendationCode, CreateMessage(problemCode, recommendationCode, innerProblems))
        {
        }
        
        public DiagnosticsException(
            ProblemCodes problemCode,
            ReadOnlyCollection<ProblemCodes> innerProblems,
            RecommendationCodes recommendationCode,
            string message)
            : this(problemCode, innerProblems, recommendationCode, message, null)
        {
        }

        public DiagnosticsException(ProblemCodes problemCode, Exception innerException)
            : this(problemCode, RecommendationCodes.NoRecommendations, innerException)
        {
        }

        /// <summary>
        /// innerException must not be null, because its Message is read while composing the text;
        /// the inner problem list is left empty.
        /// </summary>
        public DiagnosticsException(
            ProblemCodes problemCode,
            RecommendationCodes recommendationCode,
            Exception innerException)
            : this(problemCode,
                   ReadOnlyCollectionEx.Empty<ProblemCodes>(),
                   recommendationCode,
                   $"{CreateMessage(problemCode, recommendationCode)}. Inner exception message: {innerException.Message}",
                   innerException)
        {
        }

        private DiagnosticsException(
            ProblemCodes problemCode,
            ReadOnlyCollection<ProblemCodes> innerProblems,
            RecommendationCodes recommendationCode,
            string message,
            Exception? innerException)
            : base(message, innerException)
        {
            this.Problem = problemCode;
            this.Recommendation = recommendationCode;
            this.InnerProblems = innerProblems;
        }

        public ProblemCodes Problem { get; }

        public RecommendationCodes Recommendation { get; }

        public ReadOnlyCollection<ProblemCodes> InnerProblems { get; }

        /// <summary>
        /// Whether the report of this problem must advise contacting support.
        /// </summary>
        public bool ForceIncludingSupportRecommendations { get; }

        private static string CreateMessage(ProblemCodes problem, RecommendationCodes recommendation) =>
            CreateMessage(problem, recommendation, ReadOnlyCollectionEx.Empty<ProblemCodes>());

        private static string CreateMessage(
            ProblemCodes problem,
            RecommendationCodes recommendation,
            ReadOnlyCollection<ProblemCodes> innerProblems)
        {
            // The inner-problems slot is null when the list is empty, and the array goes through
            // WhereNonDefault before the parts are joined with '. '.
            var infoParts = new[]
                            {
                                $"Exception has occured due to the following reason: {problem.ToString()}",
                                innerProblems.Any()
                                    ? $"Inner problems: {string.Join(", ", innerProblems)}"
                                    : null,
                                $"Following recommendations can help fix the problem: {recommendation.ToString()}"
                            }.WhereNonDefault();

            return string.Join(". ", infoParts);
        }
    }
}
