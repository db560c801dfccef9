/*
 * Holds a host string (IPv4, host name or FQDN) that is compared by its exact text. TryCreate is
 * the validating path: it rejects null or empty input and anything that NetworkAddressChecker does
 * not accept as one of those three forms. The public constructor accepts any string without
 * checking it. Cloning, equality, hashing and ordering all work on AsString alone.
 */
using System;
using Common;
using Daldario.Viis.Hypervisors.Common;
using JetBrains.Annotations;

namespace Daldario.Viis.Infrastructures.Model
{
    public class HostAddress : IComparable
    {
        public static bool TryCreate(string proposedServerAddress, out HostAddress hostAddress)
        {
            hostAddress = null;

            try
            {
                if (!IsValidHostAddress(proposedServerAddress))
                {
                    return false;
                }

                hostAddress = new HostAddress(proposedServerAddress);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public HostAddress(string serverAddress)
        {
            AsString = serverAddress;
        }

        public string AsString { get; }

        /// <summary>
        /// These properties recheck AsString on every access rather than caching a result.
        /// </summary>
        public bool IsIPv4 => NetworkAddressChecker.IsIPv4(AsString);
        public bool IsFqdn => NetworkAddressChecker.IsFqdn(AsString);
        public bool IsHostName => NetworkAddressChecker.IsHostName(AsString);

        [Pure]
        public HostAddress Clone()
        {
            return new HostAddress(this.AsString);
        }

        public override string ToString()
        {
            return AsString;
        }

        public override bool Equals(object other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The comparison is ordinal and case-sensitive, so HV01 and hv01 are different
            // addresses, and an instance of a subclass never equals a base instance.
            return other.GetType() == GetType() && Equals((HostAddress)other);
        }

        public static bool operator ==(HostAddress first, HostAddress second)
        {
            return Equals(first, second);
        }

        public static bool operator !=(HostAddress first, HostAddress second)
        {
            return !(first == second);
        }

        public override int GetHashCode()
        {
            return AsString?.GetHashCode() ?? 0;
        }

        public int CompareTo(object other)
        {
            // Orders by ordinal string comparison; a null or non-HostAddress argument falls back
            // to 1, which sorts this instance after it.
            return new Maybe<HostAddress>(other as HostAddress)        
                .ResultOr((otherHostAddress) => string.Compare(AsString, otherHostAddress.AsString, StringComparison.Ordinal), 
                    1);
        }

        private bool Equals(HostAddress other)
        {
            return string.Equals(AsString, other.AsString);
        }

        [Pure]
        private static bool IsValidHostAddress(string proposedServerAddress)
        {
            if (string.IsNullOrEmpty(proposedServerAddress))
            {
                return false;
            }

            return NetworkAddressChecker.IsIPv4(proposedServerAddress) ||
                   NetworkAddressChecker.IsHostName(proposedServerAddress) ||
                   NetworkAddressChecker.IsFqdn(proposedServerAddress);
        }
    }
}
