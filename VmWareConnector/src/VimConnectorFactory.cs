using Daldario.VIIS.Logging;
using VmWareConnector.Model;

namespace VmWareConnector;

public static class VimConnectorFactory
{
    /// <summary>
    /// The connector is not connected yet: call ConnectAsync, then LoginAsync.
    /// </summary>
    public static IVimConnector Create(ConnectOptions options, IComponentLogger logger) => new VimConnector(options, logger);
}
