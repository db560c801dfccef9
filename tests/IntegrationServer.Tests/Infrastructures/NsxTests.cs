/*
 * Exercises the NSX-T pieces in process, without HTTP: the client against an NSX-T host, encrypted
 * storage of infrastructures and NSX-T settings in a tree storage over the test database, and
 * NsxManager's register, restore, threat and remove flow. Each test builds a fresh host and
 * database and disposes both. SaveInfrastructure first writes an infrastructure record and then
 * hands NsxManager an adapter for it. The manager in the settings test is stopped and rebuilt so
 * that a restore from storage can be checked.
 */
using Daldario.Viis.Infrastructures.Core;
using Daldario.Viis.Infrastructures.Model;
using Daldario.Viis.Infrastructures.Model.Exceptions;
using Daldario.Viis.Infrastructures.Model.Nsx;
using Daldario.Viis.Infrastructures.Model.OpenStack;
using Daldario.Viis.Infrastructures.Model.Threat;
using Daldario.Viis.Infrastructures.NsxT;
using Daldario.Viis.Infrastructures.NsxT.Exceptions;
using Daldario.VIIS.Logging;
using HostStandIns;
using IntegrationServer.Tests.Persistence;
using IntegrationServer.Tests.Service;
using Microsoft.AspNetCore.Builder;
using TreeStorage.Interfaces;
using Xunit;

namespace IntegrationServer.Tests.Infrastructures;

/// <summary>
/// NSX-T settings and threats through Daldario.Viis.Infrastructures.Core's NsxManager and Daldario.Viis.Infrastructures.NsxT's facade, repository and client,
/// against the NSX-T stand-in and a tree storage over the test database.
/// </summary>
public sealed class NsxTests : IDisposable
{
    /// <summary>
    /// Shared with NsxControllerTests, whose NSX-T host lists the same machine, so that Tags works
    /// for both.
    /// </summary>
    internal const string BiosUuid = "4210a1b2-c3d4-e5f6-0718-293a4b5c6d7e";
    private static readonly IComponentLogger Logger = ComponentLogger.CreateEmptyLogger();
    /// <summary>
    /// The host lists two machines, so Tags must pick BiosUuid by value rather than take the only
    /// one.
    /// </summary>
    private readonly WebApplication _nsx = StandInHost.Start("nsxt", 0, "--nsxt:user=nsx-admin", "--nsxt:password=Nsx-pass1",
        $"--nsxt:vms=9a0e2c61-1111-2222-3333-444455556666,{BiosUuid}");
    private readonly TestDatabase _database = new();
    private readonly ITreeStorage _storage;

    /// <summary>
    /// The tree storage is built over the same session factory that TestDatabase disposes, so it
    /// lives only as long as the test.
    /// </summary>
    public NsxTests() => _storage = new global::Persistence.NHibernateDatabase.TreeStorage.TreeStorage(_database.SessionFactory);

    public void Dispose()
    {
        // The database is released before the NSX-T host; neither depends on the other here.
        _database.Dispose();
        _nsx.DisposeAsync().AsTask().Wait();
    }

    /// <summary>
    /// The default password matches the one the host was started with; any other value gives an
    /// unauthorised connection.
    /// </summary>
    private NsxConnectionSettings Settings(string password = "Nsx-pass1") =>
        new() { Type = NsxType.NsxT, Address = StandInHost.Address(_nsx), Username = "nsx-admin", Password = password };

    private InfrastructureAdapter SaveInfrastructure(InfrastructureType type)
    {
        var info = new CreateInfrastructureInfo
        {
            Id = InfrastructureId.NewId(), Type = type, Address = ServiceAddress.Create("vcenter.example.com"),
            AdminAccount = new InfrastructureAccount { Name = "admin", Password = "Adm1n" }
        };
        // Storing the record first gives the NSX-T settings a Virtualization/{id} node to nest
        // under.
        new InfrastructuresStorage(_storage, new ReversingEncryption(), Logger).SaveInfrastructure(info);
        // NsxManager reads only the adapter's id and type; the two hypervisor connections stay unset.
        return new InfrastructureAdapter(info, null, null);
    }

    /// <summary>
    /// The tags of the machine BiosUuid on the NSX-T stand-in at the address.
    /// </summary>
    internal static string[] Tags(string address)
    {
        using var client = new NsxTClient(Logger);
        client.Connect(address, "nsx-admin", "Nsx-pass1").Wait();
        return client.GetVirtualMachines().Result.Single(vm => vm.BiosUuid == BiosUuid).Tags.Select(tag => tag.Scope + "|" + tag.TagName).ToArray();
    }

    [Fact]
    public async Task TestConnectionPassesWithTheRightPasswordOnly()
    {
        using var client = new NsxTClient(Logger);
        await client.TestConnection(Settings().Address, "nsx-admin", "Nsx-pass1");
        // The same client object is reused for the second test; a wrong password raises
        // NsxTRestUnauthorizedException.
        await Assert.ThrowsAsync<NsxTRestUnauthorizedException>(() => client.TestConnection(Settings().Address, "nsx-admin", "wrong"));
    }

    [Fact]
    public void InfrastructuresAreStoredEncryptedReadBackAndDeleted()
    {
        var storage = new InfrastructuresStorage(_storage, new ReversingEncryption(), Logger);
        var info = new CreateInfrastructureInfo
        {
            Id = InfrastructureId.NewId(), Type = InfrastructureType.OpenStack, Address = ServiceAddress.Create("keystone.example.com:5000"),
            SpecificSettings = new OpenStackSpecificSettings { Protocol = "https", RegionId = "RegionOne" },
            AdminAccount = new InfrastructureAccount { Domain = "Default", Name = "admin", Password = "Adm1n" },
            ReadonlyAccount = new InfrastructureAccount { Domain = "Default", Name = "reader", Password = "R3ader" }
        };
        storage.SaveInfrastructure(info);

        // The record sits in the Virtualization sub-storage under the infrastructure's id, with
        // its fields as named values on the root node.
        var node = _storage.GetSubStorage("Virtualization").GetSubStorage(info.Id.ToString()).Root;
        Assert.Equal("OpenStack", node.Values["type"]);
        // The stored password differs from the plain one, showing that it passed through the
        // encryption before storage.
        Assert.NotEqual("Adm1n", node.Values["password"]);
        var stored = Assert.Single(storage.GetInfrastructures());
        // Reading back through the storage decrypts both accounts and restores the address in its
        // text form.
        Assert.Equal(("admin", "Adm1n", "reader", "R3ader", "keystone.example.com:5000"),
            (stored.AdminAccount.Name, stored.AdminAccount.Password, stored.ReadonlyAccount.Name, stored.ReadonlyAccount.Password, stored.Address.ToString()));
        // The OpenStack-specific settings come back as their concrete type, so the cast and
        // RegionId survive the round trip.
        Assert.Equal("RegionOne", ((OpenStackSpecificSettings)stored.SpecificSettings).RegionId);

        storage.DeleteInfrastructure(info.Id);
        Assert.False(storage.InfrastructureExists(info.Id));
        // A missing infrastructure is reported as false by InfrastructureExists but as an
        // exception by GetInfrastructure.
        Assert.Throws<InfrastructureNotFoundException>(() => storage.GetInfrastructure(info.Id));
    }

    [Fact]
    public void SettingsAreSetRestoredAndDeletedAndThreatsTagTheMachine()
    {
        var infrastructure = SaveInfrastructure(InfrastructureType.VmWare);
        var repository = new NsxTRepository(_storage, new ReversingEncryption(), Logger);
        var manager = new NsxManager(repository, new IdMappingsCache(), Logger);
        manager.RegisterNsxForInfrastructure(infrastructure, Settings());

        // Stored with encrypted credentials; a new manager restores the connection from storage.
        Assert.NotEqual("Nsx-pass1", _storage.GetSubStorage("Virtualization").GetSubStorage(infrastructure.Id.ToString()).GetSubStorage("NsxT").Root.Values["password"]);
        // The first manager is stopped before the second one takes over the same repository, so
        // that only one runs at a time.
        manager.Stop();
        manager = new NsxManager(repository, new IdMappingsCache(), Logger);
        // Initialize restores the NSX-T connection from storage for each listed infrastructure
        // that has stored settings.
        manager.Initialize(new[] { infrastructure });
        Assert.Equal(Settings().Address, manager.GetNsxConnectionForInfrastructure(infrastructure.Id).NsxConnectionSettings.Address);

        var security = manager.GetSecurityServiceForInfrastructure(infrastructure.Id);
        // Registration is retried until it no longer throws, which allows for the restored
        // connection not being ready yet.
        Poll.Until(() => Record.Exception(() => security.RegisterThreat(BiosUuid, new Threat { Type = ThreatType.File, Timestamp = DateTime.UtcNow })) == null);
        Poll.Until(() => Tags(Settings().Address).SequenceEqual(new[] { "security|ANTI-VIRUS.VirusFound.threat=high" }));
        security.UnregisterThreat(BiosUuid, ThreatType.File);
        Poll.Until(() => Tags(Settings().Address).Length == 0);

        // Removing the connection also deletes the stored settings, as the repository check that
        // follows shows.
        manager.RemoveNsxConnection(infrastructure.Id);
        Assert.False(repository.TryGetConnectionInfo(infrastructure.Id, out _));
        Assert.Throws<NsxConnectionNotFoundException>(() => manager.GetNsxConnectionForInfrastructure(infrastructure.Id));
        // Only some infrastructure types take NSX-T; a Libvirt record is refused with
        // NsxInfrastructureNotSupportedException.
        Assert.Throws<NsxInfrastructureNotSupportedException>(() =>
            manager.RegisterNsxForInfrastructure(SaveInfrastructure(InfrastructureType.Libvirt), Settings()));
        manager.Stop();
    }
}
