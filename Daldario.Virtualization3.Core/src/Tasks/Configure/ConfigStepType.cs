/*
 * Lists the SVM configuration steps; values run 0 to 3 in declared order.
 */
namespace Daldario.Virtualization3.Core.Tasks.Configure
{
	public enum ConfigStepType
	{
		SvmConfiguration,
		NetworksReconfiguration,
		StartSvm,
		SvmFunctionalityValidation,
	}
}
