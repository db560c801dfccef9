namespace Daldario.Viis.Hypervisors.VmWare.Extensions
{
    using System;
    using System.Text.RegularExpressions;

    using Infrastructures.Model;

    public static class UriBuilderExtensions
    {
        public static UriBuilder ToHttpsPrefixedUri(this string address, ServicePort port)
        {
            if (!Regex.IsMatch(address, "^https?://", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant))
            {
                address = "https://" + address;
            }

            // The given port always overrides any port written in the address.
            return new UriBuilder(address) { Port = port.AsInt };
        }

        public static UriBuilder SetPath(this UriBuilder uriBuilder, string path)
        {
            uriBuilder.Path = path;
            return uriBuilder;
        }
    }
}
