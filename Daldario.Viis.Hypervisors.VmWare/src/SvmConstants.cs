/*
 * Holds a shared prefix for full SVM version strings.
 */
namespace Daldario.Viis.Hypervisors.VmWare
{
    public static class SvmConstants
    {
        public static readonly string SvmFullVersionPrefix = "KSV LightAgent SVM";
    }
}
