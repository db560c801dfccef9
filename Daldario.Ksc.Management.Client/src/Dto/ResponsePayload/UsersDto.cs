/*
 * Response whose PxgRetVal is a list of ParamsDto-wrapped user attribute sets.
 */
namespace Daldario.Ksc.Management.Client.Dto.ResponsePayload;

using Common;
using System.Collections.Generic;

public class UsersDto : ReturnValueDto<IList<ParamsDto<UserAttributesDto>>>
{
}
