/*
 * Covers SVM images through the management API. Register builds an OVA in a new folder, writes an
 * svm.xml description beside it with the OVA's size and SHA-256 hash, and posts the description's
 * path for VMware. Validate starts the validation task and waits for it to finish. Register is
 * public and static so that the SVM scenario tests can register an image too.
 */
using System.Net;
using System.Security.Cryptography;
using System.Text.Json;
using Daldario.Viis.Tasks.Interfaces;
using IntegrationServer.Tests.Hypervisors.VmWare;
using Xunit;

namespace IntegrationServer.Tests.Infrastructures;

/// <summary>
/// SVM images through api/3.0/management/deployment/svm/images: an image description file naming an
/// OVA, registered, validated by a task, listed and deleted.
/// </summary>
public sealed class SvmImageTests : IDisposable
{
    private const string Images = "api/3.0/management/deployment/svm/images";
    private readonly InfrastructureApi _api = new();

    public void Dispose() => _api.Dispose();

    /// <summary>
    /// Writes an image description of the OVA (of version 6.2.0.200 unless given) and registers it for
    /// VMware; the answer's image id.
    /// </summary>
    public static async Task<string> Register(InfrastructureApi api, string hash = null, string version = "6.2.0.200", HttpStatusCode expected = HttpStatusCode.Accepted)
    {
        var ova = Ova.Create(Directory.CreateDirectory(Path.Combine(api.Folder, Guid.NewGuid().ToString("N"))).FullName);
        hash ??= Convert.ToHexStringLower(SHA256.HashData(File.ReadAllBytes(ova)));
        var manifest = Path.Combine(Path.GetDirectoryName(ova)!, "svm.xml");
        File.WriteAllText(manifest,
            $"""
             <SvmImageDescription version="{version}" imageSize="{new FileInfo(ova).Length}">
               <VendorInfo language="en-US" vendorName="Daldario" publisher="Daldario" productName="Light Agent" description="Light Agent SVM"/>
               <ImageFile type="Ova" path="svm.ova" hash="{hash}"/>
             </SvmImageDescription>
             """);
        var (status, image) = await api.Json(HttpMethod.Post, $"{Images}/register/manifest", new { manifestUrl = manifest, hypervisors = new[] { new { type = "VMWARE" } } });
        Assert.Equal(expected, status);
        return status == HttpStatusCode.Accepted ? image.GetProperty("id").GetString() : image.GetProperty("Code").GetString();
    }

    /// <summary>
    /// The validate request only starts a task (202); its id is passed to Host.Finished, whose
    /// TaskInfo result gives the final state.
    /// </summary>
    private async Task<TaskInfo> Validate(string id)
    {
        var (status, task) = await _api.Json(HttpMethod.Put, $"{Images}/{id}/validate");
        Assert.Equal(HttpStatusCode.Accepted, status);
        return await _api.Host.Finished(task.GetProperty("id").GetString());
    }

    [Fact]
    public async Task AnImageIsRegisteredValidatedListedAndDeleted()
    {
        var id = await Register(_api);
        var (_, image) = await _api.Json(HttpMethod.Get, $"{Images}/{id}");
        var manifest = image.GetProperty("manifest");
        Assert.Equal(("6.2.0.200", "Light Agent"), (manifest.GetProperty("svmVersion").GetString(),
            manifest.GetProperty("vendorInfo").GetProperty("en-US").GetProperty("productName").GetString()));
        // Validation checks the files against the description and completes when the hash matches.
        Assert.Equal(TaskState.Completed, (await Validate(id)).State);
        Assert.Equal(id, (await _api.Json(HttpMethod.Get, Images)).Body.GetProperty("images").EnumerateArray().Single().GetProperty("id").GetString());

        Assert.Equal(HttpStatusCode.Accepted, (await _api.Json(HttpMethod.Delete, $"{Images}/{id}")).Status);
        var (status, error) = await _api.Json(HttpMethod.Get, $"{Images}/{id}");
        Assert.Equal((HttpStatusCode.NotFound, "VIRINF_SvmImageNotFound"), (status, error.GetProperty("Code").GetString()));
    }

    [Fact]
    public async Task AWrongHashFailsValidationAndAnUnsupportedVersionRegistration()
    {
        // A 64-character hash that does not match the OVA is still accepted at registration; the
        // mismatch only fails the validation task, with DEPLOY_SvmImageInvalidFileHash.
        var failed = await Validate(await Register(_api, hash: new string('0', 64)));
        Assert.Equal((TaskState.Failed, "DEPLOY_SvmImageInvalidFileHash"), (failed.State, failed.ErrorInfo.Code));
        // An unsupported version is refused at once with 400, so Register returns the error code
        // instead of an id.
        Assert.Equal("DEPLOY_SvmVersionIsNotSupported", await Register(_api, version: "4.0.0.1", expected: HttpStatusCode.BadRequest));
    }
}
