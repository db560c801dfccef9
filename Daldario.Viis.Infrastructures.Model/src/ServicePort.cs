/*
 * Port-number value object with named default ports. Instances come only from the static fields
 * and the Create and TryCreate factories, because the constructor is private. TryCreate first
 * checks that the value lies in 0 to 65535, and for text also that it parses as an
 * invariant-culture integer; Create skips those checks. Equality, hashing and ToString all use
 * AsInt.
 */
using System;
using System.Globalization;
using JetBrains.Annotations;

namespace Daldario.Viis.Infrastructures.Model
{
    public class ServicePort
    {
        /// <summary>
        /// Range bounds used by IsValid; both ends are inclusive, so 0 is accepted.
        /// </summary>
        public const int MinPortValue = 0;

        public const int MaxPortValue = 65535;

        public static readonly ServicePort HttpsPort = new ServicePort(443);

        public static readonly ServicePort DefaultProxmoxPort = new ServicePort(8006);

        public static readonly ServicePort DefaultFcPort = new ServicePort(7443);
        
        public static readonly ServicePort SshPort = new ServicePort(22);

        public static readonly ServicePort DefaultNutanixPort = new ServicePort(9440);
        
        /// <summary>
        /// The three OpenStack defaults share 5000 but are separate instances; they still compare
        /// equal, because equality uses AsInt.
        /// </summary>
        public static readonly ServicePort DefaultOpenstackPort = new ServicePort(5000);
        
        public static readonly ServicePort DefaultTionixOpenstackPort = new ServicePort(5000);

        public static readonly ServicePort DefaultVkCloudOpenstackPort = new ServicePort(5000);

        private ServicePort(int port)
        {
            AsInt = port;
        }

        public int AsInt { get; }

        public static bool TryCreate(string fromValue, out ServicePort servicePort)
        {
            if (IsValid(fromValue))
            {
                servicePort = Create(fromValue);
                return true;
            }

            servicePort = null;
            return false;
        }

        public static bool TryCreate(int fromValue, out ServicePort servicePort)
        {
            if (IsValid(fromValue))
            {
                servicePort = Create(fromValue);
                return true;
            }

            servicePort = null;
            return false;
        }

        public static ServicePort Create(string fromValue)
        {
            // Convert.ToInt32 throws FormatException for non-numeric text and OverflowException
            // beyond the int range, and no port-range check is made here.
            return new ServicePort(Convert.ToInt32(fromValue));
        }

        public static ServicePort Create(int fromValue)
        {
            return new ServicePort(fromValue);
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

            return Equals((ServicePort)obj);
        }

        public static bool operator ==(ServicePort first, ServicePort second)
        {
            return Equals(first, second);
        }

        public static bool operator !=(ServicePort first, ServicePort second)
        {
            return !(first == second);
        }

        public override int GetHashCode()
        {
            // The port number itself serves as the hash, consistent with equality on AsInt.
            return AsInt;
        }

        public override string ToString()
        {
            // The invariant culture keeps the text as plain digits, such as 8006, which
            // ServiceAddress joins into host:port.
            return AsInt.ToString(CultureInfo.InvariantCulture);
        }

        protected bool Equals(ServicePort other)
        {
            return AsInt == other.AsInt;
        }

        private static bool IsValid(string proposedPortValue)
        {
            // NumberStyles.Integer permits surrounding whitespace and a leading sign, so " 443 "
            // is accepted, while "-1" parses but fails the range check.
            return int.TryParse(proposedPortValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out var tmp)
                   && IsValid(tmp);
        }

        private static bool IsValid(int proposedPortValue)
        {
            return proposedPortValue is >= MinPortValue and <= MaxPortValue;
        }
    }
}
