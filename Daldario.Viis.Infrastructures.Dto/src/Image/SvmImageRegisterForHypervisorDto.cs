/*
 * Names one hypervisor entry for image registration. Its only field is the infrastructure type,
 * held as a string that WrappingEnum ties to the InfrastructureType enum.
 */
using Common.Attributes;
using Daldario.Viis.Infrastructures.Model;

using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Image
{
    [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global", Justification = "Model class. Unit tests should pass")]
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global", Justification = "Model class. Unit tests should pass")]
    public class SvmImageRegisterForHypervisorDto
    {
        /// <summary>
        /// Kept as a string rather than the enum type; the attribute names InfrastructureType as
        /// its value set.
        /// </summary>
        [JsonPropertyName("type")]
        [WrappingEnum(typeof(InfrastructureType))]
        public string Type { get; set; }
    }
}
