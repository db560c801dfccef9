/*
 * Request body for registering an image from a manifest URL, with the hypervisor entries it should
 * be registered for.
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Image
{
    public class RegisterSvmImageRequestDto
    {
        [JsonPropertyName("manifestUrl")]
        public string ManifestUrl { get; set; }
        [JsonPropertyName("hypervisors")]
        public SvmImageRegisterForHypervisorDto[] RegisterForHypervisors { get; set; }
    }
}
