/*
 * Represents a host paired with a mandatory port, unlike ServiceAddress, where the port is
 * optional. AsString is built once in the constructor as host:port and returned by ToString.
 * Equality and hashing compare host and port by value. Resolve turns a host into a single IP
 * address, either by parsing an IPv4 literal or through DNS, and ToIpString uses it to produce
 * ip:port.
 */
using System.Linq;
using System.Net;
using JetBrains.Annotations;

namespace Daldario.Viis.Infrastructures.Model
{
    public class ExplicitServiceAddress 
    {
        public ExplicitServiceAddress(HostAddress hostAddress, ServicePort port)
        {
            HostAddress = hostAddress;
            Port = port;
            AsString = $"{hostAddress}:{port}";
        }

        public HostAddress HostAddress { get; }

        public ServicePort Port { get; }

        public string AsString { get; }

        [Pure]
        public string ToIpString()
        {
            return $"{Resolve(HostAddress)}:{Port}";
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((ExplicitServiceAddress)obj);
        }

        public static bool operator ==(ExplicitServiceAddress first, ExplicitServiceAddress second)
        {
            return Equals(first, second);
        }

        public static bool operator !=(ExplicitServiceAddress first, ExplicitServiceAddress second)
        {
            return !(first == second);
        }
        
        public override int GetHashCode()
        {
            unchecked
            {
                // A null host or port contributes 0, so hashing never throws; both parts hash by
                // value, so equal addresses give equal hashes.
                return ((HostAddress != null ? HostAddress.GetHashCode() : 0) * 397) ^ (Port != null ? Port.GetHashCode() : 0);
            }
        }

        public override string ToString()
        {
            return AsString;
        }
        
        [Pure]
        public ServiceAddress AsServiceAddress()
        {
            return new ServiceAddress(HostAddress, Port);
        }
        
        protected bool Equals(ExplicitServiceAddress other)
        {
            return Equals(HostAddress, other.HostAddress) && Equals(Port, other.Port);
        }

        public static IPAddress Resolve(HostAddress address)
        {
            if (address.IsIPv4)
            {
                // Resolve method can't parse hostname like "8.8.8.8"
                return IPAddress.Parse(address.AsString);
            }

#pragma warning disable CA1416
            // Only the first address that DNS returns is used; an empty result makes First throw
            // InvalidOperationException, and lookup failures throw from Dns.
            return Dns.GetHostAddresses(address.AsString).First();
#pragma warning restore CA1416
        }
    }
}
