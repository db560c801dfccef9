/*
 * Response whose PxgRetVal holds a single integer, through ReturnValueDto<int>.
 */
namespace Daldario.Ksc.Management.Client.Dto.ResponsePayload;

public class IntDto : ReturnValueDto<int>
{
}
