/*
 * Contract for response DTOs that carry a KSC error object.
 */
namespace Daldario.Ksc.Management.Client.Dto.ResponsePayload
{
    public interface IKscErrorDto
    {
        /// <summary>
        /// Error
        /// </summary>
        PxgErrorDto Error { get; set; }


    }
}
