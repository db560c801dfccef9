/*
 * Uploads the SVM disk image from a leased OVA package to the host over HTTPS, using the device
 * URL from an NFC lease, and then completes or aborts that lease. Run resolves the lease info, the
 * vCenter service and the source stream right away, then starts a task job that posts the stream
 * and reports its progress both to the job and to the lease. The started job is kept in a field
 * and returned, and an upload timeout is turned into a diagnostics error with its own problem
 * code.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

using Common.IO;

using Configuration;

using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.ExceptionHandling;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Deployment;
using Daldario.Viis.Hypervisors.ImageValidation.OvaValidation;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.VIIS.Logging;
using JetBrains.Annotations;

using VimApi;

namespace Daldario.Viis.Hypervisors.VmWare.Deployment;

/// <summary>
/// The step to upload SVM image to vmware Host.
/// </summary>
[UsedImplicitly]
public class UploadImageStep : IDeployStep
{
    private readonly Func<HttpNfcLeaseInfo> _getLeaseInfo;
    private readonly Func<OvaPackage> _getLeasedOvaPackage;
    private readonly Func<VCenterSession> _getVCenterSession;
    private readonly Func<Host> _getHost;
    private readonly IConfigDataProvider _configDataProvider;
    private readonly IComponentLogger _logger;

    private const int CopyBufferSize = 4096;
    private const string UploadImageJobName = "Upload Image";

    /// <summary>
    /// Holds a placeholder job that cannot be started until Run replaces it with the real upload
    /// job.
    /// </summary>
    private IStartableJob _uploadImageJob = new NotStartableJob(UploadImageJobName);

    public UploadImageStep(
        Func<VCenterSession> getVCenterSession,
        Func<Host> getHost,
        Func<HttpNfcLeaseInfo> getLeaseInfo,
        Func<OvaPackage> getLeasedOvaPackage,
        IConfigDataProvider configDataProvider,
        IComponentLogger parentComponentLogger)
    {
        _getVCenterSession = getVCenterSession;
        _getHost = getHost;
        _getLeaseInfo = getLeaseInfo;
        _getLeasedOvaPackage = getLeasedOvaPackage;
        _configDataProvider = configDataProvider;
        _logger = parentComponentLogger.CreateChildLogger(GetType());
    }

    public IJob Run(ISettingsProvider settingsProvider)
    {
        // The lease info is fetched and checked here, before the job exists, so a missing lease
        // fails Run itself rather than the upload job.
        var httpNcfLeaseInfo = ThrowHelper.GetNotNull(_getLeaseInfo, "Can't get HttpNcfLeaseInfo from functor");

        var vimService = _getVCenterSession().Service;

        var ovaPackage = _getLeasedOvaPackage();
        var sourceStream = ovaPackage.DiskImageFile.ContentStream;

        _uploadImageJob = new TaskJob(
            UploadImageJobName,
            (progressToken, cancellationToken) =>
            {
                var uploaded = false;
                try
                {
                    // Only the first device URL is used, and First throws when the lease lists
                    // none.
                    var deviceUrl = httpNcfLeaseInfo
                        .deviceUrl
                        .First();
                    var url = deviceUrl
                        .url
                        .Replace("://*", "://" + _getHost().Name);
                    var expectedThumbprint = deviceUrl.sslThumbprint;

                    // Certificate checks go through IsServerCertificateAccepted, which can fall
                    // back to the thumbprint that the lease reports for this device.
                    using var handler = new HttpClientHandler
                    {
                        ServerCertificateCustomValidationCallback = (_, certificate, _, sslPolicyErrors) =>
                            IsServerCertificateAccepted(certificate, sslPolicyErrors, expectedThumbprint),
                        SslProtocols = _configDataProvider.Server.AvailableClientSecurityProtocols
                    };

                    using var httpClient = new HttpClient(handler);
                    using var uploadStream = new ProgressStream(sourceStream);

                    // Each progress change updates the job and sends the same value to the lease
                    // through HttpNfcLeaseProgress, waiting synchronously on that call.
                    uploadStream.OnProgressChanged += progress =>
                    {
                        progressToken.Progress = progress;
                        vimService.HttpNfcLeaseProgressAsync(httpNcfLeaseInfo.lease, progress).GetResult();
                    };

                    // Replaces HttpClient's default timeout for large images. When it expires,
                    // HttpClient throws a TaskCanceledException whose inner exception is a
                    // TimeoutException, which the catch below matches.
                    httpClient.Timeout = TimeSpan.FromMinutes(30);

                    using var requestMessage = new HttpRequestMessage(HttpMethod.Post, url)
                    {
                        Content = new StreamContent(uploadStream)
                        {
                            Headers =
                            {
                                ContentType =
                                    new MediaTypeHeaderValue(
                                        "application/x-vnd.vmware-streamVmdk")
                            }
                        }
                    };

                    using var response = httpClient
                        .SendAsync(requestMessage, cancellationToken.GetCancellationToken())
                        .GetResult();
                    // A non-success status throws here, before uploaded is set, so the finally
                    // block aborts the lease.
                    response.EnsureSuccessStatusCode();

                    _logger.Debug("Uploading successfully completed.");
                    uploaded = true;
                }
                catch (TaskCanceledException e) when (e.InnerException is TimeoutException)
                {
                    _logger.Error(e, "UploadSvmImage exited due to timeout.");

                    throw new DiagnosticsException(ProblemCodes.SvmImageUploadingTimeoutReached);
                }
                finally
                {
                    // The lease is completed when the upload succeeds and aborted when it times out or fails.
                    if (uploaded)
                    {
                        vimService.HttpNfcLeaseCompleteAsync(httpNcfLeaseInfo.lease).GetResult();
                    }
                    else
                    {
                        // Abort failures are only logged, so they do not replace the exception
                        // that caused the abort.
                        try
                        {
                            vimService.HttpNfcLeaseAbortAsync(httpNcfLeaseInfo.lease, null).GetResult();
                        }
                        catch (Exception abortException)
                        {
                            _logger.Error(abortException, "Aborting the lease failed.");
                        }
                    }
                }
            },
            _logger);
        
        // The job is started before it is returned, so callers receive a running job.
        _uploadImageJob.Start();

        _logger.Debug($"{_uploadImageJob.Name} has been started");

        return _uploadImageJob;
    }

    public string Name => GetType().Name;

    public bool TreatErrorAsWarning => false;

    /// <summary>
    /// Accepts a certificate that passes normal validation. Otherwise it is accepted only when its
    /// SHA-1 hash string matches the lease thumbprint, compared case-insensitively after colons are
    /// removed; for example, a thumbprint of AB:cd:12 matches the hash string ABCD12.
    /// </summary>
    private static bool IsServerCertificateAccepted(
        X509Certificate2 certificate,
        SslPolicyErrors sslPolicyErrors,
        string expectedThumbprint)
    {
        if (sslPolicyErrors == SslPolicyErrors.None)
        {
            return true;
        }

        if (certificate == null || string.IsNullOrEmpty(expectedThumbprint))
        {
            return false;
        }

        return string.Equals(
            certificate.GetCertHashString(),
            expectedThumbprint.Replace(":", string.Empty),
            StringComparison.OrdinalIgnoreCase);
    }
}
