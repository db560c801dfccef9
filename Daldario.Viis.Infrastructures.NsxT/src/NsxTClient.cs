/*
 * Wraps a REST client to read and change virtual machines through the fabric/virtual-machines
 * endpoint of the NSX-T API. Connect must run first: it builds a REST client through the
 * replaceable factory, stores it, and probes it with a one-item request. Every other call goes
 * through the NsxTRestClient property, which throws NsxNotConnectedException before Connect and
 * after Disconnect. Reads gather all pages and convert each record to the model. The tag update
 * posts a whole tag list for one machine.
 */
using Daldario.Viis.Infrastructures.Model.Exceptions;
using Daldario.Viis.Infrastructures.NsxT.Converters;
using Daldario.Viis.Infrastructures.NsxT.Dto;
using Daldario.Viis.Infrastructures.NsxT.Model;
using Daldario.Viis.Infrastructures.NsxT.Rest;
using Daldario.VIIS.Logging;
using static Daldario.Viis.Infrastructures.NsxT.Converters.DtoToModelConverter;
using static Daldario.Viis.Infrastructures.NsxT.Converters.ModelToDtoConverter;

namespace Daldario.Viis.Infrastructures.NsxT;

public class NsxTClient : INsxTClient, IDisposable
{
    /// <summary>
    /// Static and internal so the REST client can be replaced; both Connect and TestConnection
    /// create their client through it.
    /// </summary>
    internal static Func<IComponentLogger, INsxTRestClient> NsxTRestClientFactory =
        (IComponentLogger logger) => new NsxTRestClient(logger);

    private readonly IComponentLogger _logger;

    private INsxTRestClient _nsxTRestClient;

    /// <summary>
    /// Joined with commas into the included_fields parameter of each virtual machine query.
    /// </summary>
    private readonly string[] _vmFields = { "tags", "host_id", "display_name", "external_id", "compute_ids" };

    private INsxTRestClient NsxTRestClient
    {
        get => _nsxTRestClient ?? throw new NsxNotConnectedException();

        set => _nsxTRestClient = value;
    }
    
    public NsxTClient(IComponentLogger parentLogger)
    {
        _logger = parentLogger.CreateChildLogger(GetType());
    }

    public void Dispose()
    {
        Disconnect();
    }

    public async Task TestConnection(string address, string username, string password)
    {
        // A separate short-lived client, so testing credentials leaves the stored connection as it
        // is.
        INsxTRestClient nsxTRestClient = NsxTRestClientFactory(_logger);
        nsxTRestClient.Connect(address, username, password);
        await nsxTRestClient.GetAsync<PageDto<VirtualMachineDto>>(
            "fabric/virtual-machines", new Dictionary<string, object>
            {
                ["page_size"] = 1
            });
        nsxTRestClient.Disconnect();
    }

    public async Task Connect(string address, string username, string password)
    {
        NsxTRestClient = NsxTRestClientFactory(_logger);
        NsxTRestClient.Connect(address, username, password);
        // A probe failure reaches the caller, and the client set just above stays stored until
        // Disconnect.
        await CheckConnection();
    }

    public async Task CheckConnection()
    {
        var parameters = new Dictionary<string, object>
        {
            ["page_size"] = 1
        };
        await NsxTRestClient.GetAsync<PageDto<VirtualMachineDto>>("fabric/virtual-machines", parameters);
    }

    public void Disconnect()
    {
        // Uses the field, not the property, so calling it while unconnected does nothing instead
        // of throwing.
        _nsxTRestClient?.Disconnect();
        _nsxTRestClient = null;
    }

    public async Task<List<VirtualMachine>> GetVirtualMachines()
    {
        var parameters = new Dictionary<string, object>
        {
            ["included_fields"] = string.Join(",", _vmFields)
        };
        return (await NsxTRestClient.GetPaginatedAsync<VirtualMachineDto>("fabric/virtual-machines", parameters))
            .Select(ToVirtualMachine)
            .ToList();
    }
    public async Task<VirtualMachine> GetVirtualMachine(string externalId)
    {
        var parameters = new Dictionary<string, object>
        {
            ["included_fields"] = string.Join(",", _vmFields),
            ["external_id"] = externalId
        };

        // The external_id filter should match one machine; Single throws if the pages hold none or
        // more than one.
        return (await NsxTRestClient.GetPaginatedAsync<VirtualMachineDto>("fabric/virtual-machines", parameters))
            .Select(ToVirtualMachine)
            .Single();
    }

    public async Task<List<Tag>> GetVirtualMachineTags(string externalId)
    {
        VirtualMachine virtualMachine = await GetVirtualMachine(externalId);
        return virtualMachine?.Tags ?? new List<Tag>();
    }

    public async Task UpdateVirtualMachineTags(string externalId, List<Tag> tags)
    {
        var parameters = new Dictionary<string, object>
        {
            ["external_id"] = externalId,
            ["tags"] = tags.Select(ToTag).ToList()
        };
        // The facade posts the complete list it read and edited, so callers must pass every tag
        // the machine should keep, not only the changed one.
        await NsxTRestClient.PostAsync("fabric/virtual-machines?action=update_tags", parameters);
    }
}
