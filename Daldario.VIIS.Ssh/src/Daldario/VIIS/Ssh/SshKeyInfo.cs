/*
 * Carries a server's host key bytes, the key name and the address text.
 */
using Daldario.Viis.Infrastructures.Model;

namespace Daldario.VIIS.Ssh;

public class SshKeyInfo
{
    #region Public Properties

    public string Address { get; set; }
    public byte[] HostKey { get; set; }
    public string HostKeyName { get; set; }
    #endregion
}
