/*
 * Turns exceptions from the infrastructure controller's actions into HTTP error responses by
 * overriding CreateErrorContent, picking a status code and, for most cases, a specific error code.
 * The controller is bound to it through a service filter, so its logger comes from the container
 * as a child of the parent component logger.
 */
using System;
using System.Net;
using System.Net.Http;
using Daldario.Virtualization.Models.Exceptions;
using Daldario.VIIS.Logging;
using Daldario.VIIS.Logging.Filters.Attributes;
using Common.Exceptions;
using Daldario.Viis.Infrastructures.Model.Exceptions;
using Daldario.Virtualization3.Interfaces.Exceptions;
using ErrorResponse;
using AspNet.WebApi.Core.Extension.Json;

namespace Daldario.Viis.Infrastructures.WebApi.Controllers.V3.Infrastructures;

/// <summary>
/// Фильтр, постобработка результатов работы <see cref="ApiV3InfrastructuresController"/>
/// </summary>
[SvmManagementLogTarget]
[ServiceLogTarget]
public sealed class ApiV3InfrastructuresControllerExceptionFilterAttribute :
	JsonViisExceptionFilterAttribute
{
	/// <summary>
	/// Конструктор фильтра
	/// </summary>
	/// <param name="parentLogger"> Логгер </param>
	public ApiV3InfrastructuresControllerExceptionFilterAttribute(IComponentLogger parentLogger)
		: base(parentLogger.CreateChildLogger(typeof(ApiV3InfrastructuresControllerExceptionFilterAttribute)))
	{
	}

	/// <inheritdoc />
	protected override HttpResponseMessage CreateErrorContent(Exception e)
	{
		// The tuple's second element is never inspected; every case discards it and matches on the
		// exception alone. Cases are tried top to bottom, so an exception matching several types
		// gets the first one.
		switch ((ex: e, typeof(InfrastructureAlreadyExistsException)))
		{
			case (InfrastructureAlreadyExistsException, _):
				return ErrorContent(HttpStatusCode.Conflict, ErrorCode.VIRINF_InfrastuctureAlreadyExists, e);

			case (InfrastructureNotFoundException, _):
				return ErrorContent(HttpStatusCode.NotFound, ErrorCode.VIRINF_InfrastructureNotFound, e);

			// GetInventoryObject throws this for the inventory root, so asking for the root by id
			// yields 404.
			case (InventoryObjectNotFoundException, _):
				return ErrorContent(HttpStatusCode.NotFound, ErrorCode.VIRINF_InventoryObjectNotFound, e);
			
			case (MandatoryParameterIsNotSpecifiedException, _):
				return ErrorContent(HttpStatusCode.BadRequest, ErrorCode.ERR_MandatoryParameterIsNotSpecified, e);
				
			case (InvalidParameterFormatException, _):
				return ErrorContent(HttpStatusCode.BadRequest, ErrorCode.VIRINF_InvalidParameterFormat, e);
			
			case (InfrastructureTypeChangeException, _):
				return ErrorContent(HttpStatusCode.BadRequest, ErrorCode.VIRINF_ExistedInfrastructureTypeChanging, e);
				
			// This exception carries its own error code, which is passed through instead of a
			// fixed one.
			case (HandlerException typedException, _):
				return ErrorContent(HttpStatusCode.BadRequest, typedException.Code, typedException);
			
			// Raised by GetInventoryObject when an object's type has no mapping, giving 400.
			case (InventoryObjectTypeNotFoundException, _):
				return ErrorContent(HttpStatusCode.BadRequest, ErrorCode.VIRINF_InventoryObjectTypeNotFound, e);
			
			case (Virtualization3.Interfaces.Exceptions.InfrastructureNotConnectedException, _):
				return ErrorContent(HttpStatusCode.BadRequest, ErrorCode.VIRINF_InfrastructureNotConnected, e);
			
			// This case comes after the more specific ones and sends 400 with no explicit error
			// code.
			case (VirtualizationException, _):
				return ErrorContent(HttpStatusCode.BadRequest, e);
				
			// Any other exception becomes a 500.
			default:
				return ErrorContent(HttpStatusCode.InternalServerError, e);
		}
	}
}
