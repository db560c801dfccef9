/*
 * Describes an opaque network, built either directly through the public constructor or by
 * `Initialize`. `Initialize` reads the network's name and summary in one query.
 */
using System;
using System.Linq;
using Daldario.Viis.Hypervisors.VmWare.Extensions;
using VimApi;


namespace Daldario.Viis.Hypervisors.VmWare
{
    public sealed class OpaqueNetwork : Network
    {
        public string OpaqueNetworkId { get; }
        public string OpaqueNetworkType { get; }

        public OpaqueNetwork(ManagedObjectReference networkReference, string networkName, string opaqueNetworkId, string opaqueNetworkType)
            : base(networkReference, networkName)
        {
            OpaqueNetworkId = opaqueNetworkId;
            OpaqueNetworkType = opaqueNetworkType;
        }

        public static OpaqueNetwork Initialize(ManagedObjectReference opaqueNetworkReference, VCenterSession activeVCenterSession)
        {
            return QueryBuilder.StartFromRootObject(opaqueNetworkReference)
                .SelectPropertyValues(VmWareObjectType.OpaqueNetwork, "name", "summary")
                .PerformQueryOn(activeVCenterSession)
                .Select(objectContent =>
                {
                    // The id and type come from the summary, not from top-level properties.
                    // `Single` throws unless the query yields exactly one object content.
                    var opaqueNetworkSummary = objectContent.GetPropertyValue<OpaqueNetworkSummary>("summary");
                    return new OpaqueNetwork(opaqueNetworkReference,
                        objectContent.GetPropertyValue<string>("name"),
                        opaqueNetworkSummary.opaqueNetworkId,
                        opaqueNetworkSummary.opaqueNetworkType);
                })
                .Single();
        }
    }
}
