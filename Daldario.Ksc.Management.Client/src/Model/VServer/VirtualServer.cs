namespace Daldario.Ksc.Management.Client.Model.VServer;

/// <summary>
/// Client-side model of a virtual server, mapped from VServerDto; the group ids refer to groups
/// inside the administration server.
/// </summary>
public class VirtualServer
{
    /// <summary>
    /// Virtual server id
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Virtual server uid
    /// </summary>
    public string Uid { get; set; }

    /// <summary>
    /// Virtual server name
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Is virtual server enabled
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Parent group id
    /// </summary>
    public int ParentGroupId { get; set; }

    /// <summary>
    /// Host uid
    /// </summary>
    public string HostUid { get; set; }

    /// <summary>
    /// Is license check enabled
    /// </summary>
    public bool LicensingEnabled { get; set; }

    /// <summary>
    /// Managed devices group id
    /// </summary>
    public int ManagedDevicesGroupId { get; set; }

    /// <summary>
    /// Super servers group id
    /// </summary>
    public int SuperServerGroupId { get; set; }

    /// <summary>
    /// Unnassigned computers group id
    /// </summary>
    public int UnnassignedComputersGroupId { get; set; }
}
