/*
 * Distributed switch info whose only field is the typed urn inherited from ObjectInfoBase.
 */
using System.Text.Json.Serialization;
using Daldario.Viis.Hypervisors.FusionCompute.Models.Urns;

namespace Daldario.Viis.Hypervisors.FusionCompute.Models
{
    public class DvSwitchInfoDto : ObjectInfoBase<DvSwitchUrn>
    {
    }
}
