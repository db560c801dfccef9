/*
 * Holds one Xen network as read from a single Network.get_record call in the constructor, so later
 * changes on the server do not show in the properties. The name label is rewritten into a shorter
 * display form, management status is taken from the record, and equality and hashing use only the
 * uuid.
 */
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Xen.Extensions;
using System;
using XenAPI;

namespace Daldario.Viis.Hypervisors.Xen
{
    public class XenNetwork : IVirtualNetwork
    {
        private const string DefaultNetworkNameLabelPrefix = "Pool-wide network associated with eth";

        public XenNetwork(XenRef<Network> networkReference, Session currentSession)
        {
            var network = Network.get_record(currentSession, networkReference);
            Id = network.uuid;
            Name = TransformToHumanReadableNetworkName(network.name_label);
            Reference = networkReference;
            IsManagementNetwork = network.IsManagement();
        }

        public string Id { get; }
        
        public string Name { get; }
        
        public bool IsManagementNetwork { get; }
        
        public XenRef<Network> Reference { get; }

        /// <summary>
        /// Only another XenNetwork with the same uuid is equal. GetHashCode hashes the same uuid,
        /// which keeps the two consistent for use in sets and dictionaries.
        /// </summary>
        public bool Equals(IVirtualNetwork other) =>
            other is XenNetwork otherNetwork && otherNetwork.Id.Equals(Id);

        public override int GetHashCode() => Id.GetHashCode();
        
        /// <summary>
        /// The prefix check is ordinal and case-sensitive. For example, "Pool-wide network
        /// associated with eth0" becomes "Network 0", and any other label is returned unchanged.
        /// </summary>
        private static string TransformToHumanReadableNetworkName(string nameLabel)
        {
            if (nameLabel is null)
            {
                throw new NullReferenceException("Network name cannot be null");
            }
            
            return nameLabel.StartsWith(DefaultNetworkNameLabelPrefix, StringComparison.Ordinal)
                ? "Network " + nameLabel[DefaultNetworkNameLabelPrefix.Length..]
                : nameLabel;
        }
    }
}
