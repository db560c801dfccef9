/*
 * State checks and state-change shortcuts for virtual machines, plus composite jobs built from
 * them. Start and Stop send enable and disable requests. Reboot queues stop, wait, start and wait
 * steps. EnsureIsStopped wraps a conditional stop in a task job that reports progress, reacts to
 * cancellation and fails when the stop fails.
 */
using System;
using Daldario.Viis.Hypervisors.Common;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Core.Extensions
{
    public static class VirtualMachineExtensions
    {
        public static bool IsRunning(this IVirtualMachine virtualMachine)
        {
            var state = virtualMachine.State;
            // Starting counts as running, so the final wait of a reboot ends as soon as the
            // machine is starting.
            return state == VirtualMachineState.Enabled || state == VirtualMachineState.Starting;
        }

        public static bool IsStopped(this IVirtualMachine virtualMachine) =>
            virtualMachine.State == VirtualMachineState.Disabled;

        public static IJob Start(this IVirtualMachine virtualMachine) =>
            virtualMachine.ChangeState(VirtualMachineRequest.EnableRequest);

        public static IJob Reboot(this IVirtualMachine virtualMachine, IComponentLogger withLogger)
        {
            // The steps are factories, so no job starts while the array is built; the timeout
            // exceptions carry no message.
            var jobs = new Func<IJob>[] {
                () => virtualMachine.ChangeState(VirtualMachineRequest.DisableRequest),
                () => WaitForConditionJob.Start( "Wait for virtual machine is stopped",
                    checkCondition: virtualMachine.IsStopped,
                    getExceptionToThrowOnTimeout: () => new Exception()),
                () => virtualMachine.ChangeState(VirtualMachineRequest.EnableRequest),
                () => WaitForConditionJob.Start( "Wait for virtual machine is started",
                    checkCondition: virtualMachine.IsRunning,
                    getExceptionToThrowOnTimeout: () => new Exception())
            }.ToReadOnlyCollection();
            
            return JobQueueProcessor.Start(jobs, withLogger, false);
        }

        public static IJob EnsureIsStopped(this IVirtualMachine virtualMachine, IComponentLogger logger) =>
            TaskJob.StartNew("Stop virtual machine if needed", (progressToken, cancellationToken) => {
                // A machine that is already stopped finishes the task at once with no stop
                // request.
                if ( !virtualMachine.IsStopped())
                {
                    // A failed stop job is logged and rethrown, so the enclosing TaskJob fails.
                    virtualMachine.Stop()
                                  .WaitCompletion()
                                  .SendProgressTo(progressToken)
                                  .HandleCancellationRequestFrom(cancellationToken)
                                  .LogAndThrowIfFailed(logger);
                }
            });

        public static IJob Stop(this IVirtualMachine virtualMachine) =>
            virtualMachine.ChangeState(VirtualMachineRequest.DisableRequest);

        public static Maybe<string> GetMacAddressOfAdapter(
            this IVirtualMachine virtualMachine,
            IVirtualNetwork attachedToNetwork) =>
            virtualMachine.NetworkAdapters
                 .MaybeFirst(adapter => adapter.AttachedNetwork.Equals(attachedToNetwork))
                 .Apply(requestedAdapter => requestedAdapter.MacAddress!);
    }
}
