// Client of the vim25 SOAP service (VimPortType) over WCF: each operation is sent on the channel.
#nullable disable
namespace VimApi
{
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    public partial class VimPortTypeClient : ClientBase<VimPortType>, VimPortType
    {
        /// <summary>
        /// ClientBase builds the channel from this binding and address. Each member below forwards
        /// to Channel unchanged, so server faults surface as exceptions from the returned Task.
        /// </summary>
        public VimPortTypeClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        /// <summary>
        /// This removes a filter created by CreateFilterAsync once its updates are no longer
        /// wanted.
        /// </summary>
        public System.Threading.Tasks.Task DestroyPropertyFilterAsync(VimApi.ManagedObjectReference _this) => Channel.DestroyPropertyFilterAsync(_this);

        /// <summary>
        /// This registers, on the collector named by _this, the objects and properties to watch.
        /// With partialUpdates true, the server reports only the properties that changed.
        /// </summary>
        public System.Threading.Tasks.Task<VimApi.ManagedObjectReference> CreateFilterAsync(VimApi.ManagedObjectReference _this, VimApi.PropertyFilterSpec spec, bool partialUpdates) => Channel.CreateFilterAsync(_this, spec, partialUpdates);

        public System.Threading.Tasks.Task<VimApi.RetrievePropertiesResponse> RetrievePropertiesAsync(VimApi.RetrievePropertiesRequest request) => Channel.RetrievePropertiesAsync(request);

        /// <summary>
        /// Pass the version from the previous UpdateSet to get only later changes.
        /// options.maxWaitSeconds bounds how long the call waits.
        /// </summary>
        public System.Threading.Tasks.Task<VimApi.UpdateSet> WaitForUpdatesExAsync(VimApi.ManagedObjectReference _this, string version, VimApi.WaitOptions options) => Channel.WaitForUpdatesExAsync(_this, version, options);

        /// <summary>
        /// This takes and returns message wrappers. The caller fills a RetrievePropertiesExRequest
        /// and reads the RetrieveResult from returnval.
        /// </summary>
        public System.Threading.Tasks.Task<VimApi.RetrievePropertiesExResponse> RetrievePropertiesExAsync(VimApi.RetrievePropertiesExRequest request) => Channel.RetrievePropertiesExAsync(request);

        /// <summary>
        /// This fetches the next batch for the token from the previous RetrieveResult. Repeat it
        /// with each new token until no token is returned.
        /// </summary>
        public System.Threading.Tasks.Task<VimApi.RetrieveResult> ContinueRetrievePropertiesExAsync(VimApi.ManagedObjectReference _this, string token) => Channel.ContinueRetrievePropertiesExAsync(_this, token);

        /// <summary>
        /// A separate collector keeps its own filters, so watching through it does not disturb the
        /// filters on ServiceContent.propertyCollector.
        /// </summary>
        public System.Threading.Tasks.Task<VimApi.ManagedObjectReference> CreatePropertyCollectorAsync(VimApi.ManagedObjectReference _this) => Channel.CreatePropertyCollectorAsync(_this);

        /// <summary>
        /// With modify true, the spec is merged into the current configuration, and with false it
        /// replaces it. Like the other _Task calls, this returns a server task whose TaskInfo
        /// reports state, progress and error.
        /// </summary>
        public System.Threading.Tasks.Task<VimApi.ManagedObjectReference> ReconfigureComputeResource_TaskAsync(VimApi.ManagedObjectReference _this, VimApi.ComputeResourceConfigSpec spec, bool modify) => Channel.ReconfigureComputeResource_TaskAsync(_this, spec, modify);

        public System.Threading.Tasks.Task<VimApi.ManagedObjectReference> DeleteDatastoreFile_TaskAsync(VimApi.ManagedObjectReference _this, string name, VimApi.ManagedObjectReference datacenter) => Channel.DeleteDatastoreFile_TaskAsync(_this, name, datacenter);

        /// <summary>
        /// This ends a lease after every device URL has been uploaded, whereas
        /// HttpNfcLeaseAbortAsync ends it with a fault instead.
        /// </summary>
        public System.Threading.Tasks.Task HttpNfcLeaseCompleteAsync(VimApi.ManagedObjectReference _this) => Channel.HttpNfcLeaseCompleteAsync(_this);

        public System.Threading.Tasks.Task HttpNfcLeaseAbortAsync(VimApi.ManagedObjectReference _this, VimApi.LocalizedMethodFault fault) => Channel.HttpNfcLeaseAbortAsync(_this, fault);

        /// <summary>
        /// This reports upload progress on the lease as a percentage.
        /// </summary>
        public System.Threading.Tasks.Task HttpNfcLeaseProgressAsync(VimApi.ManagedObjectReference _this, int percent) => Channel.HttpNfcLeaseProgressAsync(_this, percent);

        public System.Threading.Tasks.Task<VimApi.ManagedObjectReference> Destroy_TaskAsync(VimApi.ManagedObjectReference _this) => Channel.Destroy_TaskAsync(_this);

        public System.Threading.Tasks.Task<VimApi.OvfCreateImportSpecResult> CreateImportSpecAsync(VimApi.ManagedObjectReference _this, string ovfDescriptor, VimApi.ManagedObjectReference resourcePool, VimApi.ManagedObjectReference datastore, VimApi.OvfCreateImportSpecParams cisp) => Channel.CreateImportSpecAsync(_this, ovfDescriptor, resourcePool, datastore, cisp);

        /// <summary>
        /// This returns the HttpNfcLease reference for the import, whose info lists the device URLs
        /// to upload to.
        /// </summary>
        public System.Threading.Tasks.Task<VimApi.ManagedObjectReference> ImportVAppAsync(VimApi.ManagedObjectReference _this, VimApi.ImportSpec spec, VimApi.ManagedObjectReference folder, VimApi.ManagedObjectReference host) => Channel.ImportVAppAsync(_this, spec, folder, host);

        public System.Threading.Tasks.Task<System.DateTime> CurrentTimeAsync(VimApi.ManagedObjectReference _this) => Channel.CurrentTimeAsync(_this);

        /// <summary>
        /// This is the first call of a session. Its ServiceContent supplies the session manager,
        /// property collector and other references used as _this in the calls here.
        /// </summary>
        public System.Threading.Tasks.Task<VimApi.ServiceContent> RetrieveServiceContentAsync(VimApi.ManagedObjectReference _this) => Channel.RetrieveServiceContentAsync(_this);

        /// <summary>
        /// _this is ServiceContent.sessionManager, and the password goes into the message body as
        /// given.
        /// </summary>
        public System.Threading.Tasks.Task<VimApi.UserSession> LoginAsync(VimApi.ManagedObjectReference _this, string userName, string password, string locale) => Channel.LoginAsync(_this, userName, password, locale);

        public System.Threading.Tasks.Task LogoutAsync(VimApi.ManagedObjectReference _this) => Channel.LogoutAsync(_this);

        public System.Threading.Tasks.Task CancelTaskAsync(VimApi.ManagedObjectReference _this) => Channel.CancelTaskAsync(_this);

        public System.Threading.Tasks.Task<VimApi.ManagedObjectReference> ReconfigVM_TaskAsync(VimApi.ManagedObjectReference _this, VimApi.VirtualMachineConfigSpec spec) => Channel.ReconfigVM_TaskAsync(_this, spec);

        public System.Threading.Tasks.Task<VimApi.ManagedObjectReference> PowerOnVM_TaskAsync(VimApi.ManagedObjectReference _this, VimApi.ManagedObjectReference host) => Channel.PowerOnVM_TaskAsync(_this, host);

        public System.Threading.Tasks.Task<VimApi.ManagedObjectReference> PowerOffVM_TaskAsync(VimApi.ManagedObjectReference _this) => Channel.PowerOffVM_TaskAsync(_this);

        public System.Threading.Tasks.Task<VimApi.ManagedObjectReference> SuspendVM_TaskAsync(VimApi.ManagedObjectReference _this) => Channel.SuspendVM_TaskAsync(_this);

        /// <summary>
        /// This returns no task reference, so completion of the call does not mean the guest has
        /// stopped.
        /// </summary>
        public System.Threading.Tasks.Task ShutdownGuestAsync(VimApi.ManagedObjectReference _this) => Channel.ShutdownGuestAsync(_this);

        public System.Threading.Tasks.Task<VimApi.ManagedObjectReference> CustomizeVM_TaskAsync(VimApi.ManagedObjectReference _this, VimApi.CustomizationSpec spec) => Channel.CustomizeVM_TaskAsync(_this, spec);

        public System.Threading.Tasks.Task<VimApi.DVSManagerDvsConfigTarget> QueryDvsConfigTargetAsync(VimApi.ManagedObjectReference _this, VimApi.ManagedObjectReference host, VimApi.ManagedObjectReference dvs) => Channel.QueryDvsConfigTargetAsync(_this, host, dvs);

        public System.Threading.Tasks.Task ReconfigureAutostartAsync(VimApi.ManagedObjectReference _this, VimApi.HostAutoStartManagerConfig spec) => Channel.ReconfigureAutostartAsync(_this, spec);

        /// <summary>
        /// This takes the QueryOptions message wrapper, and the results are in returnval.
        /// </summary>
        public System.Threading.Tasks.Task<VimApi.QueryOptionsResponse> QueryOptionsAsync(VimApi.QueryOptionsRequest request) => Channel.QueryOptionsAsync(request);

        public System.Threading.Tasks.Task DestroyViewAsync(VimApi.ManagedObjectReference _this) => Channel.DestroyViewAsync(_this);

        /// <summary>
        /// This takes the message wrapper, and the new view reference is in returnval.
        /// </summary>
        public System.Threading.Tasks.Task<VimApi.CreateContainerViewResponse> CreateContainerViewAsync(VimApi.CreateContainerViewRequest request) => Channel.CreateContainerViewAsync(request);
    }
}
