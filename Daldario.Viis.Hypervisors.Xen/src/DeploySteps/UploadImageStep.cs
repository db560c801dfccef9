/*
 * Imports the SVM image into a Xen storage repository as a background job and keeps the resulting
 * machine for later steps. Run only checks the destination and starts a TaskJob. Inside that job,
 * a host task is registered, the file is streamed, and the code waits for the task and reads the
 * new machine from its result. UploadedSvm can be read only after that job has succeeded and
 * throws before then.
 */
using System;
using System.IO;
using System.Net.Http;
using CertificateHelper;
using Common.IO;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.Viis.Hypervisors.Xen.Extensions;
using Daldario.VIIS.Logging;
using XenAPI;

namespace Daldario.Viis.Hypervisors.Xen.DeploySteps
{
    /// <summary>
    /// Imports the SVM image (an XVA) into the destination storage: an HTTP PUT of the file to the
    /// host's /import, followed by a host task whose result names the new machine. The machine then
    /// gets the SVM's name, description, version and memory size.
    /// </summary>
    public class UploadImageStep : IDeployStep
    {
        private readonly Session _activeSession;
        private readonly IComponentLogger _logger;
        /// <summary>
        /// Set only as the last action of a successful job, so if any earlier action throws it
        /// stays null and UploadedSvm keeps throwing.
        /// </summary>
        private XenVirtualMachine _uploadedSvm;

        public UploadImageStep(Session activeSession, IComponentLogger parentComponentLogger)
        {
            _activeSession = activeSession;
            _logger = parentComponentLogger.CreateChildLogger(GetType());
        }

        public XenVirtualMachine UploadedSvm =>
            _uploadedSvm ?? throw new InvalidOperationException("The SVM image has not been imported");

        public string Name => "Upload Xen SVM image";

        public bool TreatErrorAsWarning => false;

        public IJob Run(ISettingsProvider settingsProvider)
        {
            var generalSettings = settingsProvider.GetSettings<SvmGeneralSettings>();
            var uploadSettings = settingsProvider.GetSettings<ImageUploadingSettings>();
            // Any other kind of destination fails here, before a job starts or anything is
            // uploaded.
            var storage = uploadSettings.DestinationDisk as XenStorage
                          ?? throw new InvalidOperationException("The destination disk is not a Xen storage repository");

            return TaskJob.StartNew(Name, (progressToken, cancellationToken) =>
            {
                // The task must exist before the PUT because its reference goes into the import
                // URL's query.
                var importTask = _activeSession.RegisterNewTask(Name, _logger);
                // UriBuilder keeps the scheme, host and port of the session URL and replaces only
                // the path and the query.
                var url = new UriBuilder(_activeSession.Url)
                {
                    Path = "import",
                    Query = $"session_id={_activeSession.opaque_ref}&task_id={importTask.opaque_ref}&sr_id={storage.GetReference().opaque_ref}"
                }.Uri;

                _logger.Debug($"Importing {uploadSettings.ImagePath} into storage '{storage.Name}'");
                using (var httpClient = new HttpClient(HttpClientHandlerFactory.Create()) { Timeout = TimeSpan.FromMinutes(30) })
                using (var image = new ProgressStream(File.OpenRead(uploadSettings.ImagePath)))
                using (var content = new StreamContent(image))
                {
                    image.OnProgressChanged += progress => progressToken.Progress = progress;
                    // Blocks until the PUT ends; a non-success status throws, ending the job
                    // before the host task is awaited.
                    httpClient.PutAsync(url, content, cancellationToken.GetCancellationToken()).GetResult().EnsureSuccessStatusCode();
                }

                // The PUT returning does not mean the import has finished, so the host task is
                // polled until it completes and a failed task throws here.
                var importJob = new XenTaskHandler(importTask, _activeSession).WaitCompletion().LogAndThrowIfFailed(_logger);
                var virtualMachineReference = XenRef<VM>.Create(((string)importJob.Result).GetOpaqueReferenceFromResult());

                VM.set_name_label(_activeSession, virtualMachineReference, generalSettings.Name);
                VM.set_name_description(_activeSession, virtualMachineReference, generalSettings.Description);
                VM.add_to_other_config(_activeSession, virtualMachineReference, "svm_version", generalSettings.Version.ToString());
                var memory = generalSettings.RandomAccessMemorySize;
                // All four memory limits get the same value, so the machine has one fixed memory
                // size.
                VM.set_memory_limits(_activeSession, virtualMachineReference, memory, memory, memory, memory);

                // Assigned only after the name, description, version and memory are set, so
                // UploadedSvm never exposes a machine that is only partly configured.
                _uploadedSvm = new XenVirtualMachine(virtualMachineReference, _activeSession, _logger);
                _logger.Debug($"SVM '{generalSettings.Name}' has been imported");
            }, _logger);
        }
    }
}
