using CertificateHelper;
using Configuration;
using Daldario.Viis.Infrastructures.Model;
using Daldario.Viis.Infrastructures.Model.OpenStack;
using Daldario.Virtualization.Common;
using Daldario.Virtualization.Models.Inventory;
using Daldario.Virtualization.OpenStack;
using Daldario.VIIS.Logging;
using HostStandIns;
using IntegrationServer.Tests.Persistence;
using Microsoft.Extensions.Configuration;
using OpenstackClient.Model;
using Xunit;

namespace IntegrationServer.Tests.Hypervisors.OpenStack;

/// <summary>
/// The old-generation facade (055) as 046's factory makes it, against the OpenStack stand-in.
/// </summary>
public class OpenStackFacadeTests
{
    [Fact]
    public async Task ConnectsAndListsProjectHostsAndMachines()
    {
        await using var cloud = StandInHost.Start("openstack", 0, "--openstack:user=admin", "--openstack:password=secret");
        var logger = ComponentLogger.CreateEmptyLogger();
        var config = new ConfigDataProvider(new ConfigReader(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["Db:MainDatabasePath"] = "/tmp/main.db", ["Db:ProtectionPeriodsDatabasePath"] = "/tmp/periods.db",
            ["Multitenancy:ProtectionPeriodsReportsFolderPath"] = "/tmp/reports", ["Deployment:SvmImagesFolderPath"] = "/tmp/images",
            ["Logging:NLog:targets:ServiceLog:fileName"] = "/tmp/s.log", ["Logging:NLog:targets:SvmManagementLog:fileName"] = "/tmp/m.log",
            ["HypervisorSpecificSettings:Openstack:StandardAlgorithmSvmLocality"] = "Project", ["HypervisorSpecificSettings:Openstack:KeystoneApiVersion"] = "v3"
        }).Build(), logger), logger);
        using var database = new TestDatabase();
        var validator = new CertificateValidator(new SslRulesManager(
            new global::Persistence.NHibernateDatabase.TreeStorage.TreeStorage(database.SessionFactory).GetOrCreateSubStorage("Certificates"), logger), logger);
        using var facade = new OpenStackServiceFacade(OpenStackPlatformType.OpenStack, validator, config, logger);
        var address = ServiceAddress.Create(new Uri(StandInHost.Address(cloud)).Authority);
        var settings = new OpenStackSpecificSettings { Protocol = "http", RegionId = "RegionOne" };

        var refused = Assert.Throws<VirtualizationServiceFacadeException>(() => facade.Connect(address, settings, "Default", "admin", "wrong"));
        Assert.Equal(Daldario.Virtualization.Models.ConnectionError.AccessDenied, refused.Error);

        facade.Connect(address, settings, "Default", "admin", "secret");
        var inventory = facade.GetInventoryObjects();

        var project = Assert.Single(inventory, x => x.Type == InventoryObjectType.Host && x.Id == "0e3c1f4b5a6d47e8");
        var vm = Assert.Single(inventory, x => x.Type == InventoryObjectType.VirtualMachine);
        Assert.Equal(project.Id, vm.ParentId);
        Assert.Equal("web-01", vm.Properties[PropertyKey.Name]);
        facade.TryGetHostCpuInfoForVm(vm, out var sockets, out var cores);
        Assert.Equal((2, 8), (sockets, cores));
    }
}
