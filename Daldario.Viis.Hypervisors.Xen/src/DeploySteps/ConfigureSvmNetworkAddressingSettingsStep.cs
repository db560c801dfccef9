/*
 * Appends a static IP address startup command to the kernel boot arguments (PV_args) of a
 * powered-off Xen SVM, and can later put the earlier arguments back. The add job reads the current
 * PV_args, writes them back with the command appended, and returns the string it read as its
 * result. The remove job takes a string of the same type and writes it back as the whole PV_args
 * value. Removal therefore restores the arguments by overwriting them, not by cutting the command
 * out.
 */
using System;

using Daldario.Viis.Hypervisors.Common;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Deployment;
using Daldario.Viis.Hypervisors.Deployment.DeploymentSteps;
using Daldario.Viis.Hypervisors.Deployment.SvmStartupCommands;
using Daldario.VIIS.Logging;

using XenAPI;

namespace Daldario.Viis.Hypervisors.Xen.DeploySteps
{
    public class ConfigureSvmNetworkAddressingSettingsStep : ConfigureSvmNetworkAddressingViaStartupParametersStepBase<string>
    {
        /// <summary>
        /// Kept as a factory, not a VM, so each job resolves the SVM when it needs it; the same
        /// factory is also passed to the base class.
        /// </summary>
        private readonly Func<XenVirtualMachine> _getPoweredOffSvm;
        private readonly Session _activeSession;

        public ConfigureSvmNetworkAddressingSettingsStep(
            Func<XenVirtualMachine> getPoweredOffSvm,
            Session activeSession,
            IComponentLogger parentComponentLogger)
            : base(getPoweredOffSvm, false, parentComponentLogger)
        {
            _getPoweredOffSvm = getPoweredOffSvm;
            _activeSession = activeSession;
        }

        protected override TaskJob<string> AddParametersForStaticIpAddressConfigurationRequest(SvmStartupCommand staticIpAddressConfigurationStartupCommand)
        {
            // The SVM is resolved here, when the job is built, so the job works on that VM even if
            // the factory later returns another one.
            var svm = _getPoweredOffSvm();
            return TaskJob<string>.StartNew(
                "Add SVM static IP address startup parameters",
                (progressToken, cancellationToken) =>
                {
                    var svmStartupSettings = XenAPI.VM.get_PV_args(_activeSession, svm.XenReference);
                    // With arguments A and command B the new value is "A B". Concat treats a null
                    // read as empty, so the value then starts with a space.
                    XenAPI.VM.set_PV_args(_activeSession, svm.XenReference, string.Concat(svmStartupSettings, " ", staticIpAddressConfigurationStartupCommand.AsString));
                    // Returns the arguments as they were before the append; this is the value that
                    // undoes the change.
                    return svmStartupSettings;
                });
        }

        protected override IJob RemoveParametersForStaticIpAddressConfigurationRequest(string initialSvmStartupSettings)
        {
            // Unlike the add job, this resolves the SVM only when the job runs.
            return TaskJob.StartNew(
                "Remove SVM static IP address startup parameters",
                (progressToken, cancellationToken) =>
                XenAPI.VM.set_PV_args(_activeSession, _getPoweredOffSvm().XenReference, initialSvmStartupSettings));
        }
    }
}
