/*
 * Reasons an OVA validation can fail; None is the zero default.
 */
namespace Daldario.Viis.Hypervisors.ImageValidation.OvaValidation
{
    public enum ValidationFailureType
    {
        None = 0,
        TarCorruption,
        UnsupportedOrCorruptedManifestFile
    }
}
