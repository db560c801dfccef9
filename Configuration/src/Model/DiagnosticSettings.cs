/*
 * Holds the diagnostics artifacts path as a raw string, not converted to a full path.
 */
namespace Configuration.Model
{
    public class DiagnosticSettings
    {
        public string ArtifactsPath { get; set; }
    }
}
