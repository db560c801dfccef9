/*
 * Defines the connect, disconnect, ping and connected-flag contract that session managers
 * implement, and builds the KSCBasic authorization value they send. Each credential part is UTF-8
 * encoded without a byte-order mark, then Base64 encoded.
 */
using System;
using System.Text;
using System.Threading.Tasks;

namespace Daldario.Ksc.Management.Client.Auth;

public abstract class KscAuthManagerBase
{
    public abstract Task Connect(string username, string password, bool isInternal, string? vKscName = null);

    public abstract Task Disconnect();
        
    public abstract Task Ping();

    public abstract bool IsConnected { get; }

    protected string GetAuthorizationStr(string username, string password, bool isInternal)
    {
        var enc = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);
        var usernameSplit = username.Split('\\');
        if (usernameSplit.Length == 2)
        {
            return $@"KSCBasic user=""{Convert.ToBase64String(enc.GetBytes(usernameSplit[1]))}"", pass=""{Convert.ToBase64String(enc.GetBytes(password))}"", domain=""{Convert.ToBase64String(enc.GetBytes(usernameSplit[0]))}"", internal=""{(isInternal ? "1" : "0")}""";
        }
        return $@"KSCBasic user=""{Convert.ToBase64String(enc.GetBytes(username))}"", pass=""{Convert.ToBase64String(enc.GetBytes(password))}"", internal=""{(isInternal ? "1" : "0")}""";
    }
}
