/*
 * Defines the task type names for deploying, configuring and deleting SVMs, singly or in batches,
 * with separate OpenStack variants.
 */
namespace Daldario.Virtualization3.Core
{
	/// <summary>
	/// Internal, so these names are visible only within this assembly.
	/// </summary>
	internal static class SvmTaskTypes
	{
		public const string DeployMultipleSvm = "DeployMultipleSvm";
		public const string DeploySvm = "DeploySvm";
		public const string DeployMultipleOpenStackSvm = "DeployMultipleOpenStackSvm";
		public const string DeployOpenStackSvm = "DeployOpenStackSvm";
		/// <summary>
		/// Only the deploy group has a per-step type; each constant's string equals its own
		/// identifier.
		/// </summary>
		public const string DeploySvmStep = "DeploySvmStep";

		public const string ConfigMultipleSvm = "ConfigMultipleSvm";
		public const string ConfigSvm = "ConfigSvm";
		public const string ConfigMultipleOpenStackSvm = "ConfigMultipleOpenStackSvm";
		public const string ConfigOpenStackSvm = "ConfigOpenStackSvm";

		public const string DeleteMultipleSvm = "DeleteMultipleSvm";
		public const string DeleteSvm = "DeleteSvm";
		public const string DeleteMultipleOpenStackSvm = "DeleteMultipleOpenStackSvm";
		public const string DeleteOpenStackSvm = "DeleteOpenStackSvm";
	}
}
