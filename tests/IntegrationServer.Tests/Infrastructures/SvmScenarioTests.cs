/*
 * Deploys, configures and deletes an SVM through the SVM deployment scenario routes, each request
 * starting a task that Run waits on. Scenario wraps one SVM's settings and target in the request
 * shape. The test takes the host, storage and network ids from the infrastructure's object tree,
 * and checks what the deployment ran on the SSH host by reading the klconfig log. A second test
 * shows that an unknown infrastructure fails the task instead of the request.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using Daldario.Viis.Tasks.Interfaces;
using IntegrationServer.Tests.Hypervisors;
using Xunit;

namespace IntegrationServer.Tests.Infrastructures;

/// <summary>
/// SVM deploy, configure and delete through api/3.0/management/deployment/svm, run as tasks on a clone
/// of the registered infrastructure's deploy connection, against the vCenter stand-in. The deployed
/// SVM is reached at 127.0.0.1 over SSH: the SSH test host's klconfig account, which has no password
/// until the deployment sets one.
/// </summary>
public sealed class SvmScenarioTests : IDisposable
{
    private const string Svm = "api/3.0/management/deployment/svm";
    private readonly InfrastructureApi _api = new();

    /// <summary>
    /// The klconfig account is reset for every test instance, so each deployment starts with no
    /// password set.
    /// </summary>
    public SvmScenarioTests() => KvmHost.ResetKlconfig();

    public void Dispose() => _api.Dispose();

    /// <summary>
    /// Passwords go into the scenarios as Base64 of their UTF-8 bytes.
    /// </summary>
    private static string Base64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

    /// <summary>
    /// Passes the task JSON as the assertion message, so a refused request shows the server's
    /// answer; it then waits for the task, passing 120 to Finished.
    /// </summary>
    private async Task<TaskInfo> Run(HttpMethod method, object scenario)
    {
        var (status, task) = await _api.Json(method, Svm, scenario);
        Assert.True(HttpStatusCode.Accepted == status, task.ToString());
        var id = task.GetProperty("id").GetString();
        return await _api.Host.Finished(id, 120);
    }

    /// <summary>
    /// Always a single SVM with threadsCount 1; deploy, configure and delete differ only in
    /// settings, deploymentInfo and HTTP method.
    /// </summary>
    private static object Scenario(string imageId, object settings, object deploymentInfo) => new
    {
        threadsCount = 1, image = new { id = imageId, localization = "en-US" }, svms = new[] { new { svmSettings = settings, deploymentInfo } }
    };

    private async Task<JsonElement[]> Svms(string id, string hostId) =>
        (await _api.Json(HttpMethod.Get, $"api/3.0/infrastructures/{id}/objects?parentId={hostId}&objectTypes=SVM")).Body.GetProperty("vms").EnumerateArray().ToArray();

    [Fact]
    public async Task AnSvmIsDeployedConfiguredAndDeleted()
    {
        var id = await _api.AddVCenter();
        var imageId = await SvmImageTests.Register(_api);
        var hostId = (await _api.Json(HttpMethod.Get, $"api/3.0/infrastructures/{id}/objects?objectTypes=Host")).Body
            .GetProperty("locations").EnumerateArray().Single().GetProperty("id").GetString();
        // The host's resources supply the storage and network ids; the first of each is used.
        var resources = (await _api.Json(HttpMethod.Get, $"api/3.0/infrastructures/{id}/objects/{hostId}")).Body.GetProperty("resources");
        var ksc = new { address = "ksc.example", port = 14000, sslPort = 13000, language = "en-US" };
        var target = new { infrastructureId = id, location = new { id = hostId } };
        var deployed = await Run(HttpMethod.Post, Scenario(imageId,
            new { name = "svm-2", ksc, users = new { klconfig = new { password = Base64("Kl-pass1") }, root = new { allowSshAccess = false, password = Base64("R00t-pass") } } },
            new
            {
                type = "host", target, settings = new
                {
                    storageId = resources.GetProperty("storages")[0].GetProperty("id").GetString(),
                    networks = new[] { new { id = resources.GetProperty("networks")[0].GetProperty("id").GetString(), isPrimary = true, type = "dynamic" } }
                }
            }));
        Assert.Equal(TaskState.Completed, deployed.State);
        var svm = (await Svms(id, hostId)).Single(vm => vm.GetProperty("name").GetString() == "svm-2");
        Assert.Equal("6.2.0.200", svm.GetProperty("svmVersion").GetString());
        // The log line shows the SSL port 13000 written before the port 14000.
        Assert.Contains("klconfig nagent ksc.example 13000 14000", KvmHost.Run("cat ~klconfig/klconfig.log", sudo: true));

        // Configure and delete name the existing SVM by svmId in addition to the host.
        var svmTarget = new { infrastructureId = id, svmId = svm.GetProperty("id").GetString(), location = new { id = hostId } };
        var configured = await Run(HttpMethod.Put, Scenario(imageId, new { password = Base64("Kl-pass1"), dns = new { main = "10.0.0.53" } },
            new { type = "host", target = svmTarget }));
        Assert.Equal(TaskState.Completed, configured.State);
        Assert.Contains("klconfig dns 10.0.0.53", KvmHost.Run("cat ~klconfig/klconfig.log", sudo: true));

        // Deleting sends null SVM settings; only the target matters.
        Assert.Equal(TaskState.Completed, (await Run(HttpMethod.Delete, Scenario(imageId, null, new { type = "host", target = svmTarget }))).State);
        // The registered deploy connection keeps the tree it has read until it is refreshed.
        Assert.Equal(HttpStatusCode.OK, (await _api.Json(HttpMethod.Post, $"api/3.0/infrastructures/{id}/refresh")).Status);
        // The pattern match requires a 200 before the names are read, so a failed read during the
        // refresh just retries.
        Poll.Until(async () => (await _api.Json(HttpMethod.Get, $"api/3.0/infrastructures/{id}/objects?parentId={hostId}&objectTypes=SVM")) is
            { Status: HttpStatusCode.OK } svms && svms.Body.GetProperty("vms").EnumerateArray().All(vm => vm.GetProperty("name").GetString() != "svm-2"));
    }

    [Fact]
    public async Task ADeployToAnUnknownInfrastructureFails()
    {
        var imageId = await SvmImageTests.Register(_api);
        // A random GUID matches no registered infrastructure. The request is still accepted, and
        // the task fails.
        var failed = await Run(HttpMethod.Post, Scenario(imageId,
            new { name = "svm-3", ksc = new { address = "ksc.example", port = 14000, sslPort = 13000, language = "en-US" },
                users = new { klconfig = new { password = Base64("Kl-pass1") }, root = new { password = Base64("R00t-pass") } } },
            new
            {
                type = "host", target = new { infrastructureId = Guid.NewGuid().ToString(), location = new { id = "host-1" } },
                settings = new { storageId = "datastore-1", networks = new[] { new { id = "network-1", isPrimary = true, type = "dynamic" } } }
            }));
        Assert.Equal(TaskState.Failed, failed.State);
        // The overall task fails, and its single child task carries the
        // DEPLOY_InfrastructureNotFound code.
        Assert.Equal("DEPLOY_InfrastructureNotFound", Assert.Single(failed.ChildTasks).ErrorInfo.Code);
    }
}
