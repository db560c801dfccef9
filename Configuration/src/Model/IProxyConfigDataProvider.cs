using System;

namespace Configuration.Model
{
    /// <summary>
    /// Interface for proxy configuration.
    /// </summary>
    public interface IProxyConfigDataProvider
    {
        /// <summary>
        /// Gets or sets flag whether to use proxy server settings using .NET API current proxy or environment variable HTTP_PROXY.
        /// </summary>
        /// <remarks>
        /// If the flag equals true then we use proxy settings using .NET API or environment variable HTTP_PROXY
        /// if .NET API settings does not work.
        /// If the flag equals false then we don not use .NET API proxy settings and environment variable HTTP_PROXY.
        /// </remarks>
        bool UseDefaultWebProxySettings { get; set; }

        /// <summary>
        /// Gets or sets string[] of values that specify URI addresses that should not be routed through the proxy server.
        /// </summary>
        string[] BypassList { get; set; }

        /// <summary>
        /// Gets or sets flag whether proxy server is bypass for requests on hyperivisors.
        /// </summary>
        bool BypassOnLocal { get; set; }

        /// <summary>
        /// Gets or sets proxy server address.
        /// </summary>
        Uri ProxyAddress { get; set; }
    }
}
