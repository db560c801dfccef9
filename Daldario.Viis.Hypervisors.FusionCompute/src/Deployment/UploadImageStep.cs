/*
 * Uploads a disk image file to the upload lease created by an earlier VM import, then completes
 * the lease and waits for the import task so the new virtual machine can be read back. The single
 * job streams the file through a progress wrapper, and that wrapper mirrors each new progress
 * value to the job token and to the lease. The file is posted with chunked transfer encoding over
 * the configured TLS protocols. On an upload failure the lease is queried once more and the error
 * is rethrown, with a timeout replaced by a diagnostics problem code. On success the VM is exposed
 * through ResultingVm and a delete step is registered for rollback.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using Configuration;
using HttpUtilities;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Deployment.DeploymentSteps.Rollback;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.FusionCompute.Extensions;
using Daldario.Viis.Hypervisors.FusionCompute.Models;
using Daldario.Viis.Hypervisors.FusionCompute.Models.Urns;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.FusionCompute.Deployment;

public class UploadImageStep : IDeployStep
{
    private readonly IComponentLogger _logger;
    private readonly IConfigDataProvider _configDataProvider;
    private readonly FcApiClient _apiClient;
    private readonly FcHost _host;
    /// <summary>
    /// Called inside the job, not in the constructor, so the import result only has to exist once
    /// the step runs.
    /// </summary>
    private readonly Func<ImportVmResultDto> _getImportVmResult;
    /// <summary>
    /// Receives the delete step for the created VM; it is invoked only after that VM has been read
    /// back.
    /// </summary>
    private readonly Action<IDeployStep> _registerRollbackStep;

    public UploadImageStep(FcApiClient apiClient, FcHost host, Func<ImportVmResultDto> getImportVmResult, Action<IDeployStep> registerRollbackStep, IConfigDataProvider configDataProvider, IComponentLogger parentComponentLogger)
    {
        _apiClient = apiClient;
        _host = host;
        _getImportVmResult = getImportVmResult;
        _registerRollbackStep = registerRollbackStep;
        _configDataProvider = configDataProvider;
        _logger = parentComponentLogger.CreateChildLogger(GetType());
    }

    public string Name => nameof(UploadImageStep);
    public bool TreatErrorAsWarning => false;

    /// <summary>
    /// Null until Run's job has got past the import wait; it is set just before the rollback step
    /// is registered.
    /// </summary>
    public FcVirtualMachine ResultingVm { get; set; }

    public IJob Run(ISettingsProvider settingsProvider)
    {
        return TaskJob.StartNew(nameof(UploadImageStep), (progressToken, cancellationToken) =>
        {
            var imageUploadingSettings = settingsProvider.GetSettings<ImageUploadingSettings>();
            var importVmResult = _getImportVmResult();
            var serverLeaseUrn = importVmResult.ServerLeaseUrn;

            // Single throws unless the lease lists exactly one entry, so a lease with zero or
            // several entries fails the job here, outside the try and before the file is opened.
            var url = _apiClient.GetServerLeaseAsync(serverLeaseUrn).GetResult().ServerLeaseInfos.Single().Url;

            // Both streams stay open until the job delegate returns, which covers the upload and
            // the later lease and task calls.
            using var fileStream = File.OpenRead(imageUploadingSettings.ImagePath);
            using var progressStream = new global::Common.IO.ProgressStream(fileStream);
            try
            {
                progressStream.OnProgressChanged += progress =>
                {
                    // Skipping unchanged values avoids a lease API call for every progress event
                    // that carries the same value.
                    if (progressToken.Progress == progress)
                        return;

                    _logger.Trace($"Progress = {progressToken.Progress}");
                    progressToken.Progress = progress;
                    // The handler blocks on this call, so each changed progress value costs one
                    // synchronous request to the lease.
                    _apiClient.SetServerLeaseProgressAsync(serverLeaseUrn, progress).GetResult();
                };

                // Goes through the assignable UploadImageAsyncFunc and blocks until the whole body
                // is sent and a response arrives.
                UploadImageAsyncFunc(url, progressStream, _configDataProvider.Server.AvailableClientSecurityProtocols, _logger, cancellationToken.GetCancellationToken()).GetResult();
            }
            catch (TaskCanceledException tce) when (tce.InnerException is TimeoutException)
            {
                // HttpClient reports its own Timeout as a TaskCanceledException that wraps a
                // TimeoutException; the filter keeps cancellation through the job token out of
                // this branch and sends it to the general catch.
                _logger.Error(tce, "UploadSvmImage exited due to timeout.");

                LeaseServerNoThrow(serverLeaseUrn);
                // In the timeout case the original exception is replaced by a problem code rather
                // than rethrown.
                throw new DiagnosticsException(ProblemCodes.FailedToUploadImageDueToTimeout);
            }
            catch (Exception exception)
            {
                _logger.Trace($"Failed to upload image: Exception = {exception}");

                // Errors from the lease query are swallowed inside LeaseServerNoThrow, so the
                // rethrow below propagates the upload error.
                LeaseServerNoThrow(serverLeaseUrn);
                throw;
            }

            // The lease is completed before the import task is awaited; DtoExtensions.AsJob turns
            // the import result into a job through its task URN.
            _apiClient.CompleteServerLeaseAsync(serverLeaseUrn).GetResult();
            importVmResult.AsJob(_apiClient).WaitCompletion().LogAndThrowIfFailed(_logger);

            VmInfoDto vmInfo = _apiClient.GetVirtualMachineAsync(importVmResult.Urn).GetResult();
            ResultingVm = new FcVirtualMachine(_apiClient, _host, vmInfo, _logger);
            // Registering only after the VM is read means that failures earlier in the job leave
            // nothing registered for rollback.
            _registerRollbackStep(new DeleteVirtualMachineStep(_host, ResultingVm));
        }, _logger);
    }

    /// <summary>
    /// Posts the stream as the request body with a 30-minute overall timeout and throws
    /// HttpRequestException for a non-success status; the response body is never read.
    /// </summary>
    private static async Task UploadChunkedAsync(
        string url,
        Stream contentStream,
        SslProtocols sslProtocols,
        IComponentLogger? logger,
        CancellationToken cancellationToken)
    {
        IComponentLogger? loggerOrNull = logger;

        // Limits the TLS versions the handler may negotiate to those allowed by the server
        // configuration.
        using var httpClientHandler = new HttpClientHandler
        {
            SslProtocols = sslProtocols
        };
        // Requests pass through the logging handler before they reach the HttpClientHandler; the
        // pipeline adds no further handlers.
        using var loggingMessageHandler = new LoggingMessageHandler(loggerOrNull, httpClientHandler);
        using var httpClient = new HttpClient(HttpUtils.CreateMessageHandlerPipeline(loggingMessageHandler, []));
        // The timeout covers the whole request, including sending the image, so a longer upload
        // ends in Run's timeout branch.
        httpClient.Timeout = TimeSpan.FromMinutes(30);

        // Chunked encoding lets the file stream be sent without a Content-Length header.
        using var requestMessage = new HttpRequestMessage(HttpMethod.Post, url)
        {
            Headers =
            {
                TransferEncodingChunked = true
            },
            Content = new StreamContent(contentStream)
        };
        using HttpResponseMessage responseMessage = await httpClient.SendAsync(requestMessage, cancellationToken).ConfigureAwait(false);
        logger?.Trace($"{nameof(UploadChunkedAsync)}: Finished: {nameof(responseMessage.StatusCode)} = {responseMessage.StatusCode}, {nameof(responseMessage.ReasonPhrase)} = {responseMessage.ReasonPhrase}");
        // The status is logged first, so a failing response is recorded before
        // EnsureSuccessStatusCode throws.
        responseMessage.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Internal and assignable, so another delegate with the same signature can replace
    /// UploadChunkedAsync; Run always calls through this field.
    /// </summary>
    internal static Func<string, Stream, SslProtocols, IComponentLogger?, CancellationToken, Task> UploadImageAsyncFunc = UploadChunkedAsync;

    private void LeaseServerNoThrow(ServerLeaseUrn serverLeaseUrn)
    {
        try
        {
            // Only fetches the lease and discards the result; any exception is logged at Trace, so
            // the caller's original error is the one that propagates.
            _apiClient.GetServerLeaseAsync(serverLeaseUrn).GetResult();
        }
        catch (Exception exception)
        {
            _logger.Trace($"Failed to get server lease info, after failed uploading: Exception = {exception}");
        }
    }
}
