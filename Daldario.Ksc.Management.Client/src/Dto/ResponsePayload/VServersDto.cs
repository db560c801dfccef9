/*
 * Response whose PxgRetVal is a list of ParamsDto-wrapped virtual server records.
 */
namespace Daldario.Ksc.Management.Client.Dto.ResponsePayload;

using Common;
using System.Collections.Generic;

public class VServersDto: ReturnValueDto<IList<ParamsDto<VServerDto>>>
{
}
