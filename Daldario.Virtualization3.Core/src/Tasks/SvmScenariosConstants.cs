/*
 * Names the keys of a task's key/value data for SVM tasks and provides helpers that write an SVM's
 * IP addresses and name into that data, logging instead of throwing on failure. IP entries are
 * fully replaced by the current list, while the name is added only if no name entry exists yet.
 */
using Daldario.Virtualization3.Core.InventoryAdapters;

using Daldario.Viis.Tasks.Interfaces;
using Daldario.VIIS.Logging;

namespace Daldario.Virtualization3.Core.Tasks
{
    /// <summary>
    /// These values match the literal keys written when MultipleSvmScenarioBlueprintBase creates
    /// child tasks.
    /// </summary>
    public class SvmScenariosConstants
    {
        public const string SvmIpAddressKeyName = "svmIpAddress";
        public const string SvmIdKeyName = "svmId";
        public const string SvmNameKeyName = "svmName";
        public const string InfrastructureIdKeyName = "infrastructureId";
        public const string HostIdKeyName = "hostId";
    }

    public static class SvmScenariosHelper
    {
        public static void UpdateSvmIpAddressesTaskData_NoThrow(ITaskExecutionToken executionToken,
            VirtualMachineAdapter svm, IComponentLogger logger)
        {
            try
            {
                // A null IP collection leaves existing data untouched; a non-null one is copied
                // before the update callback runs.
                var svmIpAddresses = svm.VirtualMachine.IPs?.ToList();
                if (svmIpAddresses != null)
                {
                    executionToken.UpdateTaskData(oldData =>
                    {
                        // All earlier IP entries are removed first so the data holds exactly the
                        // current addresses, one entry each, rather than accumulating stale ones.
                        oldData.RemoveAll((keyValuePair) => keyValuePair.Key == SvmScenariosConstants.SvmIpAddressKeyName);
                        foreach (var svmIpAddress in svmIpAddresses)
                        {
                            oldData.Add(KeyValuePair.Create(SvmScenariosConstants.SvmIpAddressKeyName, svmIpAddress));
                        }
                    });
                }
            }
            catch (Exception exception)
            {
                logger.Warn(exception, $"Failed to update \"{SvmScenariosConstants.SvmIpAddressKeyName}\" data in task");
            }
        }

        public static void UpdateSvmNameTaskData_NoThrow(ITaskExecutionToken executionToken,
            VirtualMachineAdapter svm, IComponentLogger logger)
        {
            try
            {
                executionToken.UpdateTaskData(oldData =>
                {
                    // The case-insensitive check keeps any name already present, such as one set
                    // from SvmSettings when the task was created.
                    if (!oldData.Any(keyValuePair => string.Equals(SvmScenariosConstants.SvmNameKeyName, keyValuePair.Key, StringComparison.OrdinalIgnoreCase)))
                    {
                        oldData.Add(KeyValuePair.Create(SvmScenariosConstants.SvmNameKeyName, svm.DisplayName));
                    }
                });
            }
            catch (Exception exception)
            {
                logger.Warn(exception, $"Failed to update \"{SvmScenariosConstants.SvmNameKeyName}\" data in task");
            }
        }
    }
}
