/*
 * Marks virtual machines with security tags when threats are registered and removes those tags
 * when threats are cleared. Connect must run before any other call; it creates a client from the
 * stored connection settings through a replaceable factory. The caller's BIOS UUID is turned into
 * an NSX-T external id, first from the shared cache and otherwise by listing every machine and
 * caching the match. Each tag change reads the current tags, adds or removes one tag, and posts
 * the whole list back, blocking on the async client calls.
 */
using Daldario.Viis.Infrastructures.Interfaces;
using Daldario.Viis.Infrastructures.Model.Exceptions;
using Daldario.Viis.Infrastructures.Model.Nsx;
using Daldario.Viis.Infrastructures.Model.Threat;
using Daldario.Viis.Infrastructures.NsxT.Model;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Infrastructures.NsxT;

public class NsxTFacade : INsxFacade
{
    /// <summary>
    /// Internal and static so the client can be replaced; Connect calls it once per connection.
    /// </summary>
    internal static Func<IComponentLogger, INsxTClient> NsxTClientFactory =
        (IComponentLogger logger) => new NsxTClient(logger);

    private readonly IComponentLogger _logger;

    private readonly IIdMappingsCache _idMappingsCache;

    private INsxTClient _nsxTClient;

    /// <summary>
    /// Throws NsxNotConnectedException when no client is set, that is, before Connect or after
    /// Disconnect.
    /// </summary>
    private INsxTClient NsxTClient
    {
        get => _nsxTClient ?? throw new NsxNotConnectedException();

        set => _nsxTClient = value;
    }

    public NsxConnectionSettings NsxConnectionSettings { get; }

    public NsxTFacade(
        NsxConnectionSettings nsxConnectionSettings,
        IIdMappingsCache idMappingsCache,
        IComponentLogger parentLogger)
    {
        NsxConnectionSettings = nsxConnectionSettings;
        _idMappingsCache = idMappingsCache;
        _logger = parentLogger.CreateChildLogger(GetType());
        _logger.Debug("NsxTFacade new instance created.");
    }

    public async Task Connect()
    {
        _logger.Debug("Connect started.");
        NsxTClient = NsxTClientFactory(_logger);
        await NsxTClient.Connect(NsxConnectionSettings.Address, NsxConnectionSettings.Username, NsxConnectionSettings.Password);
        _logger.Info("NSX-T connected successfully.");
    }

    public void Disconnect()
    {
        // Uses the field rather than the property, so disconnecting while unconnected does nothing
        // instead of throwing.
        _nsxTClient?.Disconnect();
        _nsxTClient = null;
    }

    public async Task<bool> CheckConnection()
    {
        try
        {
            // Any exception is logged and turned into false rather than thrown, including
            // NsxNotConnectedException when Connect never ran.
            _logger.Debug("CheckConnection started.");
            await NsxTClient.CheckConnection();
            _logger.Debug("NSX-T connection succeeded.");
            return true;
        }
        catch (Exception e)
        {
            _logger.Warn(e, "NSX-T check connection failed");
            return false;
        }
    }

    /// <summary>
    /// Blocks on async calls, including the tag update, so its failures reach the caller.
    /// </summary>
    public void RegisterThreat(string machineUuid, Threat threat)
    {
        _logger.Info($"NSX-T: Registering {threat.Type} treat for VM {machineUuid}.");
        // The threat type is mapped first, so an unsupported type throws NotSupportedException
        // before any call to NSX-T.
        Tag tagToAdd = GetNsxTTag(threat.Type);

        string externalId = GetExternalId(machineUuid);
        var currentTags = NsxTClient.GetVirtualMachineTags(externalId).GetAwaiter().GetResult();
        // A match needs both scope and name to agree; if the tag is already present, nothing is
        // posted.
        if (currentTags.Any(t => 
                t.Scope == tagToAdd.Scope && 
                t.TagName == tagToAdd.TagName))
        {
            _logger.Info(
                $"NSX-T: Tag {tagToAdd.Scope}|{tagToAdd.TagName} for VM {machineUuid} already exists.");
            return;
        }

        // Appends to the fetched list and posts it whole, so the machine keeps its other tags.
        currentTags.Add(tagToAdd);
        NsxTClient.UpdateVirtualMachineTags(externalId, currentTags).GetAwaiter().GetResult();
    }

    public void UnregisterThreat(string machineUuid, ThreatType threatType)
    {
        _logger.Info($"NSX-T: Unregistering {threatType} treat for VM {machineUuid}.");
        string externalId = GetExternalId(machineUuid);
        // Unlike RegisterThreat, the id lookup and tag read here come before the type check below.
        var currentTags = NsxTClient.GetVirtualMachineTags(externalId).GetAwaiter().GetResult();
        // Throws NotSupportedException for threat types other than File and Network.
        Tag tagToRemove = GetNsxTTag(threatType);
        // FirstOrDefault yields null when no tag matches, which ends the call without a post; only
        // the first match is removed.
        Tag tagToRemoveExisting = currentTags.FirstOrDefault(t => 
            t.Scope == tagToRemove.Scope && t.TagName == tagToRemove.TagName);
        if (tagToRemoveExisting == null)
        {
            _logger.Info(
                $"NSX-T: Tag {tagToRemove.Scope}|{tagToRemove.TagName} for VM {machineUuid} doesn't exist.");
            return;
        }

        // Removes the instance found above, so List.Remove finds it even though Tag does not
        // override equality.
        currentTags.Remove(tagToRemoveExisting);
        NsxTClient.UpdateVirtualMachineTags(externalId, currentTags).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Both types share the security scope and differ only in tag name; for example
    /// ThreatType.Network yields security|IDS_IPS.threat=high.
    /// </summary>
    private static Tag GetNsxTTag(ThreatType threatType)
    {
        switch (threatType)
        {
            case ThreatType.File:
                return new Tag { Scope = "security", TagName = "ANTI-VIRUS.VirusFound.threat=high" };
            case ThreatType.Network:
                return new Tag { Scope = "security", TagName = "IDS_IPS.threat=high" };
            default:
                throw new NotSupportedException();
        }
    }

    private string GetExternalId(string biosUuid)
    {
        string externalId = _idMappingsCache.GetExternalIdByBiosUuid(biosUuid);
        if (externalId != null)
        {
            return externalId;
        }

        // On a cache miss, every machine is listed, and Single throws if no machine or more than
        // one has this BIOS UUID.
        VirtualMachine virtualMachine = NsxTClient.GetVirtualMachines().GetAwaiter().GetResult()
            .Single(v => v.BiosUuid == biosUuid);
        // Caches the pair so the next call for the same UUID skips the full listing.
        _idMappingsCache.Add(virtualMachine.ExternalId, virtualMachine.BiosUuid);
        return virtualMachine.ExternalId;
    }
}
