/*
 * Task blueprint that sets a tenant's status to active or inactive. It holds the per-tenant lock
 * across the whole read, compare and write, so activation tasks for the same tenant do not
 * interleave. It returns true both when the status changes and when it already had the requested
 * value. Only a real change writes to the provider and raises OnTenantStatusChanged, and a missing
 * tenant ends the task with a tenant-not-found error code.
 */
using System.Threading.Tasks;
using System.Xml.Serialization;
using ErrorResponse;
using Daldario.Viis.Tasks.Interfaces;
using Daldario.Viis.Tasks.Interfaces.Exceptions;
using Daldario.Virtualization.MultiTenancy.Interfaces;
using Daldario.Virtualization.MultiTenancy.Interfaces.Exceptions;
using Daldario.Virtualization.MultiTenancy.Interfaces.Models;
using Daldario.VIIS.Logging;


namespace Daldario.Virtualization.MultiTenancy.Core.Tasks;

public class ActivateTenantBlueprint : StagedTaskBlueprintBase<ActivateTenantBlueprint.ActivateTenantParameters, bool>
{
    private readonly ITenantsDataProvider _tenantsDataProvider;
    private readonly IMultiTenancyLockService _lockService;

    private readonly IMultiTenancyImplNotificationSink _implNotificationSink;

    public ActivateTenantBlueprint(
        ITaskStageBlueprintInstantiator stageBlueprintInstantiator,
        ITenantsDataProvider tenantsDataProvider,
        IMultiTenancyLockService lockService,
        IMultiTenancyImplNotificationSink implNotificationSink,
        IComponentLogger parentLogger)
        : base(stageBlueprintInstantiator, parentLogger.CreateChildLogger(typeof(ActivateTenantBlueprint)))
    {
        _tenantsDataProvider = tenantsDataProvider;
        _lockService = lockService;
        _implNotificationSink = implNotificationSink;
    }

    protected override async Task<bool> InvokeAsyncCore(
        StagedTaskExecutionToken<ActivateTenantParameters> executionToken)
    {
        try
        {
            var parameters = executionToken.Parameter;
            // The lock is released at the end of the using block, after the notification, so event
            // subscribers run while the lock is still held.
            using (await _lockService.GetTenantIdLock(parameters.TenantId))
            {
                var activate = parameters.Activate;
                var tenant = _tenantsDataProvider.GetTenantByUid(parameters.TenantId);
                if (tenant is null)
                {
                    throw new MultiTenancyTenantNotFoundException(parameters.TenantId);
                }

                var tenantInfo = tenant.TenantToTenantInfo();
                var newStatus = activate ? TenantStatus.Active : TenantStatus.Inactive;
                // Example: Activate = true on a tenant that is already Active returns true without
                // writing or notifying.
                if (newStatus == tenantInfo.Status)
                {
                    return true;
                }

                _tenantsDataProvider.ActivateTenant(parameters.TenantId, parameters.Activate);
                // The local copy is updated so that the event carries the new status without
                // reading the tenant again.
                tenantInfo.Status = newStatus;
                _implNotificationSink.OnTenantStatusChanged(tenantInfo);
            }

            return true;
        }
        catch (MultiTenancyTenantNotFoundException e)
        {
            throw new TaskFailedException(ErrorCode.VIRMT_TenantWithSpecifiedIdNotFound, e);
        }
    }

    /// <summary>
    /// These XML names are the element names used when the task parameters are serialized.
    /// </summary>
    [XmlType("activateTenantParameters")]
    public class ActivateTenantParameters
    {
        [XmlElement("tenantId")]
        public string TenantId;

        [XmlElement("activate")]
        public bool Activate;
    }
}
