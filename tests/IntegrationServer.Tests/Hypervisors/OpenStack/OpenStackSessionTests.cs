using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Core.Ssh;
using Daldario.Viis.Hypervisors.Deployment.Settings.Credential;
using Daldario.Viis.Hypervisors.OpenStack;
using Daldario.Viis.Hypervisors.OpenStack.Settings;
using OpenstackClient.Model;
using Xunit;

namespace IntegrationServer.Tests.Hypervisors.OpenStack;

/// <summary>
/// An OpenStackSession as Daldario.Virtualization3.Core's Infrastructure.CreateHypervisor makes it, against the OpenStack
/// stand-in (Keystone over plain http, as the infrastructure's protocol setting allows).
/// </summary>
public sealed class OpenStackSessionTests
{
    /// <summary>
    /// One cloud for all OpenStack tests: the client keeps each endpoint's API version for the
    /// process's life, so a later cloud must not get an earlier one's ports for other services.
    /// </summary>
    internal static readonly RestStandIn Cloud = new("openstack", false, "--openstack:user=admin", "--openstack:password=secret", "--openstack:guestIp=127.0.0.1");

    /// <summary>
    /// The credentials pair the "Default" domain with admin. The protocol is "http" because Cloud
    /// was started without https.
    /// </summary>
    private OpenStackSession Session(string password = "secret") => new(
        new OpenStackConnectionSettings(Cloud.Address, "http", "RegionOne", HypervisorType.OpenStack, new CredentialSettings("Default", "admin", password)),
        new OpenStackConfigSettings
        {
            OpenstackKeystoneApiVersion = "v3", OpenstackEndpointInterfaceType = EndpointInterfaceType.Public,
            OpenstackConnectionStatusPeriod = TimeSpan.FromSeconds(30), OpenstackCreateVolumeTimeout = TimeSpan.FromMinutes(1),
            SupportedSvmVersions = new[] { new Version(6, 2) }
        },
        Cloud.Validator, new SshClientFactory(), RestStandIn.Logger);

    /// <summary>
    /// Throws unless there is exactly one domain with exactly one project.
    /// </summary>
    private static OpenStackProject Project(OpenStackSession session) =>
        (OpenStackProject)Assert.Single(Assert.Single(session.ManagedHosts).ManagedHosts);

    [Fact]
    public void ConnectsAndReadsTheInventory()
    {
        using var session = Session();
        session.Connect();

        var project = Project(session);
        // The project's name is "svm-project"; the domain above it is named "Default".
        Assert.Equal(("svm-project", "Default"), (project.Name, session.ManagedHosts.Single().Name));
        Assert.Equal(new[] { "public", "private" }, project.Networks.Select(network => network.Name));
        Assert.Equal(new[] { "svm.medium" }, project.Flavors.Where(flavor => flavor.SuitableForSvmVersions.Any()).Select(flavor => flavor.Name));
        Assert.Equal(new[] { "nova" }, project.AvailabilityZones.Select(zone => zone.ZoneName));
        var machine = Assert.Single(project.Machines);
        Assert.Equal(("web-01", VirtualMachineState.Running, false), (machine.Name, machine.State, machine.IsSvm));
        Assert.Equal(OpenstackClient.Interfaces.ConnectionState.Connected, ConnectionState(session));
    }

    /// <summary>
    /// Distinct().Single() collapses the state of every service into one value and fails if any two
    /// differ, so the assertion in ConnectsAndReadsTheInventory means every service is Connected.
    /// </summary>
    private static OpenstackClient.Interfaces.ConnectionState ConnectionState(OpenStackSession session) =>
        session.GetConnectionStatus().ServicesConnectionStatuses.Select(x => x.ConnectionState).Distinct().Single();

    [Fact]
    public void DeploysAnSvmWithUserDataChangesItsStateAndDeletesIt()
    {
        using var session = Session();
        session.Connect();
        var project = Project(session);
        // Index 1 is "private" in the network order checked in ConnectsAndReadsTheInventory;
        // StopAndDelete expects that name.
        var network = project.Networks[1];
        var image = SvmDeployment.Image();
        // No disk is passed here; the settings registered next add a flavor, a volume type, an
        // availability zone and a server group, plus one port on the chosen network.
        var settings = SvmDeployment.Settings("svm-1", network, null, image);
        settings.RegisterSettings(new OpenStackSvmSettings(project.Flavors[1], project.VolumeTypes[0], project.AvailabilityZones[0], project.ServerGroups[0]));
        settings.RegisterSettings(new OpenStackPortsSettings(new[] { new Port { NetworkId = network.Id } }));

        SvmDeployment.Run(project.CreateDeploymentToken(), settings);

        // The new server must appear among the members of the server group it was deployed into.
        Assert.Contains(project.Machines.Single(machine => machine.Name == "svm-1").Id, project.ServerGroups[0].Members);
        // The SVM is stopped with PowerOff here, whereas the Nutanix test uses Shutdown.
        SvmDeployment.StopAndDelete(project, "svm-1", "private", VirtualMachineRequest.PowerOff);
        File.Delete(image);
    }

    [Fact]
    public void RefusesAWrongPassword()
    {
        using var session = Session("wrong");
        // The wrong password fails in Connect as InvalidCredentials, and the session stays
        // disconnected.
        Assert.Equal(ProblemCodes.InvalidCredentials, Assert.Throws<DiagnosticsException>(session.Connect).Problem);
        Assert.False(session.IsConnected);
    }
}
