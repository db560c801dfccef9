namespace Daldario.Viis.Hypervisors.Deployment;

/// <summary>
/// Texts about the security virtual machine that the deployment writes to its log.
/// </summary>
public static class SvmInfoTextProvider
{
    public static string GetSvmIpAddressLogString(string ipAddresses) => $"IP addresses of the SVM: [{ipAddresses}]";
}
