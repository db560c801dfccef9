/*
 * Pairs a warning kind, either an NSX connection problem or an NSX certificate problem, with the
 * time it was recorded.
 */
using System;

namespace Daldario.Viis.Infrastructures.Model
{
    public class InfrastructureWarning
    {
        public InfrastructureWarningType WarningType { get; set; }

        public DateTime Timestamp { get; set; }
    }

    public enum InfrastructureWarningType
    {
        NsxConnectionProblem,
        NsxCertificateProblem
    }
}
