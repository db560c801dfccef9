/*
 * Builds REST paths and related URNs from the segments that Urn parsing keeps.
 */
using System.Linq;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.FusionCompute.Models.Urns;

namespace Daldario.Viis.Hypervisors.FusionCompute.Extensions;

public static class UrnExtensions
{
    public static string ToObjectUri(this Urn urn)
    {
        // Drops the leading "urn" segment and joins the rest under "/service", so
        // "urn:sites:S1:vms:V1" becomes "/service/sites/S1/vms/V1".
        return urn.Segments.Skip(1).Aggregate("/service", (current, part) => current + "/" + part);
    }

    public static string ToSubResourceUri(this Urn urn, string resourceName)
    {
        return urn.ToObjectUri() + "/" + resourceName;
    }

    public static string ToActionUri(this Urn urn, string actionName)
    {
        // For example, "stop" on that URN gives "/service/sites/S1/vms/V1/action/stop".
        return urn.ToObjectUri() + "/action/" + actionName;
    }

    public static VirtualNicUrn ToVirtualNicUrn(this NicUrn nicUrn)
    {
        string[] urnSegments = nicUrn.Segments.ToArray();
        // Replaces the second-to-last segment, which Urn reads as the type, so "urn:sites:S1:T:N1"
        // becomes "urn:sites:S1:virtualNics:N1" and passes the VirtualNicUrn type check.
        urnSegments[^2] = "virtualNics";

        return new VirtualNicUrn(urnSegments.JoinToString(Urn.SegmentSeparator.ToString()));
    }
}
