/*
 * Wraps a service URL and compares addresses by scheme, host and port only, so URLs that differ in
 * path still count as equal. The string constructor clears the path, while the Uri constructor
 * keeps the URL as given. The hash mixes the same three parts, so equal addresses hash alike.
 */
using System;

namespace OpenstackClient.Model
{
    public class EndpointAddress
    {
        public EndpointAddress(string address)
        {
            var uriBuilder = new UriBuilder(address) { Path = null };
            Url = uriBuilder.Uri;
        }
        public EndpointAddress(Uri url)
        {
            Url = url;
        }

        public Uri Url { get; }
        public string Scheme => Url.Scheme;
        public string Host => Url.Host;
        public int Port => Url.Port;

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type check means an instance of a derived type never equals a base
            // instance.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((EndpointAddress)obj);
        }
        public static bool operator ==(EndpointAddress first, EndpointAddress second)
        {
            // object.Equals returns true for two nulls and false for one null before it reaches
            // the override.
            return object.Equals(first, second);
        }
        public static bool operator !=(EndpointAddress first, EndpointAddress second)
        {
            return !(first == second);
        }
        public override int GetHashCode()
        {
            unchecked
            {
                // The host hash is scaled by 397 before the XOR; unchecked lets the multiply wrap
                // instead of throwing.
                return ((Host != null ? Host.GetHashCode() * 397 : 0) ^ Port.GetHashCode() ^ (Scheme?.GetHashCode() ?? 0));
            }
        }
        public override string ToString()
        {
            return Url.ToString();
        }
        /// <summary>
        /// Expects a non-null argument; the object overload checks for null first.
        /// </summary>
        protected bool Equals(EndpointAddress other)
        {
            return object.Equals(Host, other.Host) && object.Equals(Port, other.Port) && object.Equals(Scheme, other.Scheme);
        }
    }
}
