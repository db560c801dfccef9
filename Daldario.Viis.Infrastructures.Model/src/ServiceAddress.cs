/*
 * Parses and represents host[:port] text in which the port is optional. TryCreate checks, in
 * order, emptiness, length, the overall pattern, the host form and then the port range, and
 * reports the first failure as a ServiceAddressCreationStatus. Create does the same split without
 * those checks. Both feed the constructor, which fixes AsString. Equality and hashing compare host
 * and port by value, so two portless addresses with the same host are equal.
 */
using System;
using System.Text.RegularExpressions;
using Daldario.Viis.Hypervisors.Common;
using JetBrains.Annotations;
using Daldario.Viis.Hypervisors.Common.Extensions;

namespace Daldario.Viis.Infrastructures.Model
{
    public class ServiceAddress
    {
        private const string AddressGroupName = "address";

        private const string PortGroupName = "port";

        /// <summary>
        /// The address is one or more non-colon characters, optionally followed by one colon and
        /// digits. For hv01:8006 it captures hv01 and 8006, and hv01 alone has no port; hv01:abc,
        /// hv01: and IPv6 text such as ::1 do not match.
        /// </summary>
        private const string ServiceAddressSimplifiedPattern =
            @"^(?<" + AddressGroupName + ">[^:]+)([:](?<" + PortGroupName + @">[0-9]+)){0,1}$";

        // It does not understand zones identified by Numerical IP addresses - %eth0
        // https://linux.die.net/man/3/getaddrinfo

        private static readonly Regex ServiceAddressSimplifiedRegex = new Regex(               
            ServiceAddressSimplifiedPattern, 
            RegexOptions.CultureInvariant);
                                                                                              
        public static ServiceAddressCreationStatus TryCreate(string fromValue, out ServiceAddress serviceAddress)
        {
            serviceAddress = null;

            try
            {
                if (string.IsNullOrWhiteSpace(fromValue)) 
                {
                    return ServiceAddressCreationStatus.AddressIsEmpty;
                }

                // DoS attack protection 
                // The maximum popular browsers URL length is ~2000 symbols
                // The maximum nginx request uri is 8000 symbols.
                const int maxIpAddressLength = 8_000;
                // The length is checked before matching, so the regex never runs on arbitrarily
                // long input.
                if (fromValue.Length > maxIpAddressLength)
                {
                    return ServiceAddressCreationStatus.AddressIsTooLong;
                }

                if (!ServiceAddressSimplifiedRegex.IsMatch(fromValue))
                {
                    return ServiceAddressCreationStatus.InvalidAddressFormat;
                }

                var match = ServiceAddressSimplifiedRegex.Match(fromValue);

                if (!HostAddress.TryCreate(match.GetValueOfGroup(AddressGroupName), out var hostAddress))
                {
                    return ServiceAddressCreationStatus.InvalidHostAddressFormat;
                }

                var portGroupValue = match.GetValueOfGroup(PortGroupName);
                // An empty port group becomes an empty Maybe, so the port is parsed only when
                // digits were captured.
                var portValue = new Maybe<string>(Condition.IsNotNullOrEmpty(portGroupValue) ? portGroupValue : null);
                var maybePort = new Maybe<ServicePort>();

                if(portValue.HasValue)
                {
                    // Digits alone are not enough: 99999 matches the pattern but fails the 0 to
                    // 65535 range check, which gives InvalidPortFormat.
                    if(!ServicePort.TryCreate(portValue.Value, out var port))
                    {
                        return ServiceAddressCreationStatus.InvalidPortFormat;
                    }

                    maybePort = new Maybe<ServicePort>(port);
                }

                serviceAddress = new ServiceAddress(hostAddress, maybePort);
                return ServiceAddressCreationStatus.NoError;
            }
            catch
            {
                // unexpected exceptions will be logged on hostapi side
                return ServiceAddressCreationStatus.InvalidAddressFormat;
            }
        }

        /// <summary>
        /// Performs no validation and expects input that is already well formed; port digits
        /// outside the range are not rejected here, so hv01:70000 yields port 70000.
        /// </summary>
        public static ServiceAddress Create(string fromValue)
        {
            var match = ServiceAddressSimplifiedRegex.Match(fromValue);
            var hostAddress = new HostAddress(match.GetValueOfGroup(AddressGroupName));

            var portGroupValue = match.GetValueOfGroup(PortGroupName);
            var portValue = new Maybe<string>(Condition.IsNotNullOrEmpty(portGroupValue) ? portGroupValue : null);
            var maybePort = portValue.HasValue
                ? new Maybe<ServicePort>(ServicePort.Create((string)portValue))
                : new Maybe<ServicePort>();

            return new ServiceAddress(hostAddress, maybePort);
        }
        
        public ServiceAddress(HostAddress hostAddress, Maybe<ServicePort> maybePort)
        {
            Host = hostAddress;
            Port = maybePort;

            // The text is fixed at construction: host hv01 with port 8006 gives hv01:8006, and
            // without a port it is just hv01. Both parts are read-only, so it cannot go stale.
            var maybeAsString = hostAddress.AsString;
            maybePort.Apply(port => maybeAsString += ":" + port);

            AsString = maybeAsString;
        }

        public HostAddress Host { get; }

        public Maybe<ServicePort> Port { get; }

        public string AsString { get; }

        [Pure]
        public ServiceAddress Clone()
        {
            // Copies the host into a new HostAddress and passes the port value through as it is.
            return new ServiceAddress(Host.Clone(), this.Port);
        }

        public override string ToString()
        {
            return AsString;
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

            return obj.GetType() == GetType() && Equals((ServiceAddress)obj);
        }

        public static bool operator ==(ServiceAddress first, ServiceAddress second)
        {
            return Equals(first, second);
        }

        public static bool operator !=(ServiceAddress first, ServiceAddress second)
        {
            return !(first == second);
        }

        public override int GetHashCode()
        {
            // The host hash is multiplied by 397 and XORed with the port's hash when a port is
            // present; ServicePort hashes to its number, so a host hash h with port 8006 gives
            // h*397 ^ 8006.
            var hashCode = Host.GetHashCode() * 397;
            Port.Apply(port => hashCode ^= port.GetHashCode());
            return hashCode;
        }

        protected bool Equals(ServiceAddress other)
        {
            var isHostEquals = Host.Equals(other.Host);
            // Ports match when both are absent, or both present with equal numbers, so hv01 and
            // hv01:443 are unequal.
            var isPortEquals = !Port.HasValue && !other.Port.HasValue
                               || Port.HasValue && other.Port.HasValue && Port.Value.Equals(other.Port.Value);

            return isHostEquals && isPortEquals;
        }
    }
}
