namespace Daldario.Ksc.Management.Model;

/// <summary>
/// Where and as whom the KSC server is reached; the address may omit the scheme and the port.
/// </summary>
public class ConnectionSettings
{
    public string? Address { get; set; }

    public string? Username { get; set; }

    public string? Password { get; set; }

    /// <summary>
    /// The password is left out.
    /// </summary>
    public override string ToString()
    {
        return $"Address = '{Address}', Username = '{Username}'";
    }
}
