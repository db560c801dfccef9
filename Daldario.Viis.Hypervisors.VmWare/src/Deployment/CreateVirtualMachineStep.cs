/*
 * Deploys a virtual machine from an OVA image onto a VMware host as one deployment step. Run
 * starts a background job, and all the work happens inside it. The job reads the general, disk
 * provisioning and upload settings, checks the image file and the datastore's free space, and
 * builds an import specification from the OVA descriptor. It then imports the vApp and polls the
 * returned lease until it reports ready or error. Finally it publishes the lease info, the OVA
 * package and a VirtualMachine wrapper through properties; CreatedVirtualMachine is readable only
 * after that job has succeeded.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.ExceptionHandling;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.ImageValidation.OvaValidation;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.Viis.Hypervisors.VmWare.Settings;
using Daldario.VIIS.Logging;
using VimApi;

namespace Daldario.Viis.Hypervisors.VmWare.Deployment
{
	public class CreateVirtualMachineStep : IDeployStep
	{
		private readonly IComponentLogger _logger;
		/// <summary>
		/// A delegate rather than a Host, so the host is resolved each time the Host property is
		/// read instead of once at construction.
		/// </summary>
		private readonly Func<Host> _getHost;
		private IJob _virtualMachineCreationJob;
		private VirtualMachine _createdVirtualMachine;

		public CreateVirtualMachineStep(Func<Host> getHost, IComponentLogger logger)
		{
			_getHost = getHost;
			_logger = logger.CreateChildLogger(GetType());
			// Placeholder so the job field is never null before Run replaces it; the
			// CreatedVirtualMachine getter depends on this.
			_virtualMachineCreationJob = new NewJob("Not started virtual mach");
		}

		/// <summary>
		/// Settings are read inside the job's delegate rather than here, so missing settings
		/// surface as a job failure.
		/// </summary>
		public IJob Run(ISettingsProvider settingsProvider)
		{
			_virtualMachineCreationJob = TaskJob.StartNew("VmWare virtual machine creation", (progressToken, cancellationToken) =>
			{
				var generalSettings = settingsProvider.GetSettings<SvmGeneralSettings>();
				var diskProvisioningSettings = settingsProvider.GetSettings<DiskProvisioningSettings>();
				var uploadSettings = settingsProvider.GetSettings<ImageUploadingSettings>();

				_logger.Debug("All necessary settings for virtual machine creation were acquired");

				_logger.Debug($"Check existance of image file:{uploadSettings.ImagePath}");
				// Fails early with a diagnostics code before OvaPackage is built from the path.
				if (File.Exists(uploadSettings.ImagePath) == false)
				{
					throw new DiagnosticsException(ProblemCodes.SourceImageDoesNotExist, RecommendationCodes.CheckImageIsValid);
				}
				var ovaPackage = new OvaPackage(uploadSettings.ImagePath, new FileExistanceDetector());
				var destinationDatastore = uploadSettings.DestinationDisk as Datastore;
				// The free-space check runs only when DestinationDisk is a Datastore. For any
				// other value, CreateImportSpecification later throws NullReferenceException.
				// Example: FreeSpace 100 with ImageSize 120 throws HostDoesNotHaveEnoughSpace.
				if (destinationDatastore != null)
				{
					_logger.Debug($"Datastore free space = {destinationDatastore.FreeSpace}, Image size = {uploadSettings.ImageSize}");
					if (destinationDatastore.FreeSpace < uploadSettings.ImageSize)
					{
						throw new DiagnosticsException(ProblemCodes.HostDoesNotHaveEnoughSpace, RecommendationCodes.CheckDestinationHasEnoughStorageSpace);
					}
				}
				var host = Host;

				_logger.Debug("Creating import specification...");
				var resourcePoolReference = host.RootResourcePoolReference;
				var importSpecification = CreateImportSpecification(resourcePoolReference, generalSettings, diskProvisioningSettings, uploadSettings, ovaPackage);

				_logger.Debug("Start importing VApp");
				// GetResult blocks until the call returns. The returned reference is the lease,
				// not the VM, and WaitForImportComplete waits on it.
				var virtualMachineReference = host.Session.Service.ImportVAppAsync(resourcePoolReference, importSpecification, host.VmFolder, host.ManagedObjectReference).GetResult();
				// Lease info and package are stored before the VM is wrapped; the cancellation
				// branch below aborts through HttpNfcLeaseInfo.lease.
				HttpNfcLeaseInfo = WaitForImportComplete(virtualMachineReference);
				LeasedOvaPackage = ovaPackage;

				_logger.Debug("Import complete!");

				// The lease info's entity is the newly imported VM.
				CreatedVirtualMachine = new VirtualMachine(host.Session, host, HttpNfcLeaseInfo.entity, generalSettings.Version, _logger);

				// do not progress if job was canceled
				if (cancellationToken.IsCancellationRequested)
				{
					// Cancellation is checked only after the import is ready. So the lease is
					// aborted first, and then PerformCancellationIfRequested ends the job as
					// cancelled.
					host.Session.Service.HttpNfcLeaseAbortAsync(HttpNfcLeaseInfo.lease, null).GetResult();
					cancellationToken.PerformCancellationIfRequested();
				}
			},
				_logger);

			return _virtualMachineCreationJob;
		}

		public string Name => GetType().Name;

		public bool TreatErrorAsWarning => false;

		/// <summary>
		/// Set only from inside the creation job; null until it has reached these assignments.
		/// </summary>
		public HttpNfcLeaseInfo HttpNfcLeaseInfo { get; private set; }

		public OvaPackage LeasedOvaPackage { get; private set; }

		public VirtualMachine CreatedVirtualMachine
		{
			get
			{
				// Guards against handing out a VM from a failed, cancelled or unfinished job.
				if (_virtualMachineCreationJob.IsSucceeded() == false)
				{
					throw new InvalidOperationException("Cannot provide created virtual machine in case when creation task has not completed successfully");
				}

				return _createdVirtualMachine;
			}
			private set => _createdVirtualMachine = value;
		}

		/// <summary>
		/// Watches the lease's state, error and info properties through an ObjectStateMonitor until
		/// the state becomes ready or error, or until 60 minutes pass.
		/// </summary>
		private HttpNfcLeaseInfo WaitForImportComplete(ManagedObjectReference nfcLease)
		{
			HttpNfcLeaseInfo resultLeaseInfo;
			var nfcLeasePropertyFilterSpec = new PropertySpec
			{
				type = nameof(HttpNfcLease),
				pathSet = new[] { "state", "error", nameof(HttpNfcLease.info) }
			};

			var timeout = TimeSpan.FromMinutes(60);
			var progressInterval = 1;

			var timeoutChecker = new Stopwatch();
			timeoutChecker.Start();

			using (var objectStateMonitor = new ObjectStateMonitor(Host.Session, nfcLease, nfcLeasePropertyFilterSpec))
			{
				while (true)
				{
					// The timeout is checked at the top of each pass, so one last WaitForChanges
					// may run past the limit.
					if (timeoutChecker.Elapsed >= timeout)
					{
						throw new TimeoutException($"Http lease failed on timeout of '{timeout.TotalMinutes:0.##}' minutes.");
					}

					// No change within the interval means loop again; only the timeout ends a
					// quiet lease.
					if (objectStateMonitor.WaitForChanges(progressInterval) == false)
					{
						continue;
					}

					var stateProperty = objectStateMonitor.GetChangedProperty<XmlNode[]>(nameof(HttpNfcLease.state));
					// State arrives as an XmlNode array, and its text is taken from the second
					// node. Fewer than two nodes gives null, which matches neither branch, so
					// polling continues.
					var currentState = stateProperty != null && stateProperty.Length >= 2
						? stateProperty[1].InnerText
						: null;

					if (currentState == "ready")
					{
						var leaseInfo = objectStateMonitor.GetChangedProperty<HttpNfcLeaseInfo>(nameof(HttpNfcLease.info));
						if (leaseInfo is null)
						{
							// A ready state without info is treated as a failure rather than
							// returning null.
							throw new InvalidOperationException("Http lease failed. Despite 'ready' state the lease info was null.");
						}

						resultLeaseInfo = leaseInfo;
						break;
					}
					else if (currentState == "error")
					{
						var error = objectStateMonitor.GetChangedProperty<LocalizedMethodFault>(nameof(HttpNfcLease.error));
						_logger.Error("Http lease failed: " + (error?.localizedMessage ?? "Unknown error"));
						// A DuplicateName fault maps to a diagnostics code asking for a unique VM
						// name. Any other fault, or a missing error, becomes
						// InvalidOperationException with "Unknown error".
						if (error?.fault is DuplicateName)
						{
							throw new DiagnosticsException(ProblemCodes.DuplicateNameOfVirtualMachineInVirtualInfrastructure,
								RecommendationCodes.SetUniqueVmNameForSvm);
						}
						else
						{
							throw new InvalidOperationException("Http lease failed:" + (error?.localizedMessage ?? "Unknown error"));
						}
					}
				}
			}
			return resultLeaseInfo;
		}

		/// <summary>
		/// Reads the OVA descriptor text and asks the OVF manager to turn it into an ImportSpec for
		/// the given pool and datastore.
		/// </summary>
		private ImportSpec CreateImportSpecification(ManagedObjectReference resourcePoolReference,
													SvmGeneralSettings svmGeneralSettings,
													DiskProvisioningSettings diskProvisioningSettings,
													ImageUploadingSettings uploadSettings,
													OvaPackage ovaPackage)
		{
			var host = Host;

			var destinationDatastore = uploadSettings.DestinationDisk as Datastore ?? throw new NullReferenceException("Can't get destination datastore");

			var session = host.Session;

			var firstDescriptorFileReader = new StreamReader(ovaPackage.DescriptorFile.ContentStream);
			var ovfDescriptor = firstDescriptorFileReader.ReadToEnd();

			_logger.Debug("Parsing ovf descriptor...");
			var importSpecParams = CreateImportSpecParams(host, svmGeneralSettings, diskProvisioningSettings);
			var importSpecResult = session.Service.CreateImportSpecAsync(
				session.Content.ovfManager,
				ovfDescriptor,
				resourcePoolReference,
				destinationDatastore.ManagedObjectReference,
				importSpecParams).GetResult();

			// When error is non-null, the localized messages are joined with ";" into both the log
			// and the exception.
			if (importSpecResult.error != null)
			{
				var errors = importSpecResult.error.Select(fault => fault.localizedMessage).JoinToString(";");
				_logger.Error("CreateImportSpec failed." + errors);
				throw new InvalidOperationException("Can't create import specification." + errors);
			}
			return importSpecResult.importSpec;
		}

		/// <summary>
		/// The property mapping and the provisioning string come from the helpers below. The locale
		/// is fixed to "en" and deploymentOption is empty.
		/// </summary>
		private static OvfCreateImportSpecParams CreateImportSpecParams(Host host,
																		SvmGeneralSettings svmGeneralSettings,
																		DiskProvisioningSettings diskProvisioningSettings)
		{
			// Now we have to parse OVF descriptor information and 'convert' it to ImportSpec object.
			var diskProvisioning = ConvertDiskProvisioningPolicyToString(diskProvisioningSettings.ProvisioningPolicy);
			var importSpecParams = new OvfCreateImportSpecParams
			{
				diskProvisioning = diskProvisioning,
				entityName = svmGeneralSettings.Name,
				hostSystem = host.ManagedObjectReference,
				locale = "en",
				propertyMapping = CreatePropertiesMapping(svmGeneralSettings),
				deploymentOption = string.Empty,
			};

			return importSpecParams;
		}

		private static string ConvertDiskProvisioningPolicyToString(DiskProvisioningPolicy diskProvisioningPolicy)
		{
			// Maps Thick to "thick" and Thin to "thin". Undefined, or any other value, throws
			// ArgumentOutOfRangeException.
			return diskProvisioningPolicy switch
			{
				DiskProvisioningPolicy.Thick => "thick",
				DiskProvisioningPolicy.Thin => "thin",
				_ => throw new ArgumentOutOfRangeException(nameof(diskProvisioningPolicy), diskProvisioningPolicy, null)
			};
		}

		/// <summary>
		/// Keys come from nameof, so they are the literal names "Description" and "Version";
		/// Version is sent as its ToString text.
		/// </summary>
		private static KeyValue[] CreatePropertiesMapping(SvmGeneralSettings deploymentSettings)
		{
			return new[]
			{
				new KeyValue { key = nameof(deploymentSettings.Description), value = deploymentSettings.Description },
				new KeyValue { key = nameof(deploymentSettings.Version), value = deploymentSettings.Version.ToString() },
			};
		}

		/// <summary>
		/// Every read goes through _getHost via ThrowHelper.GetNotNull, so separate reads within
		/// one run may each resolve the host anew.
		/// </summary>
		private Host Host => ThrowHelper.GetNotNull(_getHost, "Host is null");
	}
}
